using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.Windows.Forms;

namespace ZalnoLio
{
    /// <summary>
    /// Helper class that provides quick access to configuration and control API
    /// of RalreTo OPC server.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class OPCConfigurationClient : ClientBase<IOPCConfiguration>, IOPCConfiguration
    {

        public OPCConfigurationClient()
        {
        }

        public OPCConfigurationClient(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public OPCConfigurationClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public OPCConfigurationClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public OPCConfigurationClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Get whether the server is protecting configuration settings with a password.
        /// </summary>
        /// <returns>True if configuration password is set.</returns>
        public bool IsConfigurationPassword()
        {
            return base.Channel.IsConfigurationPassword();
        }

        /// <summary>
        /// Try to start a session with the configuration password.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <returns>True if configuration password is accepted, false otherwise.</returns>
        public bool StartConfigurationSession(string password)
        {
            return base.Channel.StartConfigurationSession(password);
        }

        /// <summary>
        /// End the configuration session.
        /// </summary>
        public void EndConfigurationSession()
        {
            base.Channel.EndConfigurationSession();
        }

        /// <summary>
        /// Clears the configuration.
        /// </summary>
        public bool ClearConfiguration()
        {
            return base.Channel.ClearConfiguration();
        }

        public bool AddChannel(out string status, ChannelData newChannel)
        {
            return base.Channel.AddChannel(out status, newChannel);
        }

        public bool ModifyChannel(string channelName, ChannelData newSettings)
        {
            return base.Channel.ModifyChannel(channelName, newSettings);
        }

        public bool RemoveChannel(string name)
        {
            return base.Channel.RemoveChannel(name);
        }

        public ChannelData[] GetChannels()
        {
            return base.Channel.GetChannels();
        }

        public bool ValidateRadio(out bool[] tagStatus, out object[] tagValues, string channelName, string radioName)
        {
            return base.Channel.ValidateRadio(out tagStatus, out tagValues, channelName, radioName);
        }

        public bool AddRadio(out string status, RadioData newRadio)
        {
            return base.Channel.AddRadio(out status, newRadio);
        }

        public bool ModifyRadio(string channel, string radioName, RadioData newSettings)
        {
            return base.Channel.ModifyRadio(channel, radioName, newSettings);
        }

        public bool RemoveRadio(string channelName, string radioName)
        {
            return base.Channel.RemoveRadio(channelName, radioName);
        }

        public RadioData[] GetRadios(string channel)
        {
            return base.Channel.GetRadios(channel);
        }

        public TagData[] GetAvailableTags(string channel, string radio)
        {
            return base.Channel.GetAvailableTags(channel, radio);
        }

        public bool AddTags(out string[] tagStats, string channel, string radio, string[] newTags, bool[] tagLogSettings)
        {
            return base.Channel.AddTags(out tagStats, channel, radio, newTags, tagLogSettings);
        }

        public bool AddTag(out string status, TagData newTag)
        {
            return base.Channel.AddTag(out status, newTag);
        }

        public bool RemoveTags(string channel, string radio, string[] removeTags1)
        {
            return base.Channel.RemoveTags(channel, radio, removeTags1);
        }

        public bool RemoveTag(TagData tag)
        {
            return base.Channel.RemoveTag(tag);
        }

        public TagData[] GetTags(string channelName, string radioName)
        {
            return base.Channel.GetTags(channelName, radioName);
        }

        public bool SetLogTag(TagData tag)
        {
            return base.Channel.SetLogTag(tag);
        }

        public string GetLogPath()
        {
            return base.Channel.GetLogPath();
        }

        public bool SetLogPath(string path)
        {
            return base.Channel.SetLogPath(path);
        }

        public bool SetLogRate(uint newRate)
        {
            return base.Channel.SetLogRate(newRate);
        }

        public uint GetLogRate()
        {
            return base.Channel.GetLogRate();
        }

        public bool SetMaxLogSize(uint bytes)
        {
            return base.Channel.SetMaxLogSize(bytes);
        }

        public string ChangeServerName(string newName)
        {
            return base.Channel.ChangeServerName(newName);
        }

        public string GetServerName()
        {
            return base.Channel.GetServerName();
        }

        public uint ChangeRefreshRate(uint newRate)
        {
            return base.Channel.ChangeRefreshRate(newRate);
        }

        public uint GetRefreshRate()
        {
            return base.Channel.GetRefreshRate();
        }

        public uint ChangeOfflineRefreshRate(uint newRate)
        {
            return base.Channel.ChangeOfflineRefreshRate(newRate);
        }

        public uint GetOfflineRefreshRate()
        {
            return base.Channel.GetOfflineRefreshRate();
        }

        public char ChangeQualifier(char newQualifier)
        {
            return base.Channel.ChangeQualifier(newQualifier);
        }

        public char GetQualifier()
        {
            return base.Channel.GetQualifier();
        }

        public void StoreConfiguration()
        {
            base.Channel.StoreConfiguration();
        }

        public int GetNumEvents()
        {
            return base.Channel.GetNumEvents();
        }

        public EventData[] GetEvents()
        {
            return base.Channel.GetEvents();
        }

        public EventData[] GetSomeEvents(out int endIndex, int startIndex, int count)
        {
            return base.Channel.GetSomeEvents(out endIndex, startIndex, count);
        }

        public int GetNumCurrentEvents(System.DateTime threshold)
        {
            return base.Channel.GetNumCurrentEvents(threshold);
        }

        public EventData[] GetCurrentEvents(System.DateTime threshold)
        {
            return base.Channel.GetCurrentEvents(threshold);
        }

        public EventData[] GetSomeCurrentEvents(out int endIndex, System.DateTime threshold, int startIndex, int count)
        {
            return base.Channel.GetSomeCurrentEvents(out endIndex, threshold, startIndex, count);
        }

        public void ClearEvents()
        {
            base.Channel.ClearEvents();
        }
    }

    /// <summary>
    /// Provides a helper class for quick access to the control API of the RalreTo OPC server.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class OPCControlClient : System.ServiceModel.DuplexClientBase<IOPCControl>, IOPCControl
    {

        public OPCControlClient(System.ServiceModel.InstanceContext callbackInstance) :
            base(callbackInstance)
        {
        }

        public OPCControlClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) :
            base(callbackInstance, endpointConfigurationName)
        {
        }

        public OPCControlClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) :
            base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }

        public OPCControlClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }

        public OPCControlClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(callbackInstance, binding, remoteAddress)
        {
        }

        public bool IsControlPassword()
        {
            return base.Channel.IsControlPassword();
        }

        public void SetServerPassword(string password)
        {
            base.Channel.SetServerPassword(password);
        }

        public bool StartControlSession(string password)
        {
            return base.Channel.StartControlSession(password);
        }

        public void EndControlSession()
        {
            base.Channel.EndControlSession();
        }

        public ZalnoLio1.ServerState GetCurrentState()
        {
            return base.Channel.GetCurrentState();
        }

        public void NotifyState()
        {
            base.Channel.NotifyState();
        }

        public void Start()
        {
            base.Channel.Start();
        }

        public void Pause()
        {
            base.Channel.Pause();
        }

        public void Stop()
        {
            base.Channel.Stop();
        }

        public void CloseServer()
        {
            base.Channel.CloseServer();
        }

    }
}
