#pragma warning disable 1591

namespace ZalnoLio {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://ZalnoLio", ConfigurationName="ZalnoLio.IOPCConfiguration")]
    public interface IOPCConfiguration {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/IsConfigurationPassword", ReplyAction="http://ZalnoLio/IOPCConfiguration/IsConfigurationPasswordResponse")]
        bool IsConfigurationPassword();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/StartConfigurationSession", ReplyAction="http://ZalnoLio/IOPCConfiguration/StartConfigurationSessionResponse")]
        bool StartConfigurationSession(string password);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://ZalnoLio/IOPCConfiguration/EndConfigurationSession")]
        void EndConfigurationSession();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/ClearConfiguration", ReplyAction="http://ZalnoLio/IOPCConfiguration/ClearConfigurationResponse")]
        bool ClearConfiguration();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/AddChannel", ReplyAction="http://ZalnoLio/IOPCConfiguration/AddChannelResponse")]
        bool AddChannel(out string status, ChannelData newChannel);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/ModifyChannel", ReplyAction="http://ZalnoLio/IOPCConfiguration/ModifyChannelResponse")]
        bool ModifyChannel(string channelName, ChannelData newSettings);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/RemoveChannel", ReplyAction="http://ZalnoLio/IOPCConfiguration/RemoveChannelResponse")]
        bool RemoveChannel(string name);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/GetChannels", ReplyAction="http://ZalnoLio/IOPCConfiguration/GetChannelsResponse")]
        ChannelData[] GetChannels();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/ValidateRadio", ReplyAction="http://ZalnoLio/IOPCConfiguration/ValidateRadioResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(bool[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TagData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EventData[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TagData[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ServiceConfigurationIO.NodeContactInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ZalnoLio1.EventLogCategory))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ZalnoLio1.ServerState))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(string[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Diagnostics.EventLogEntryType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EventData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ChannelData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ChannelData[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RadioData))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RadioData[]))]
        bool ValidateRadio(out bool[] tagStatus, out object[] tagValues, string channelName, string radioName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/AddRadio", ReplyAction="http://ZalnoLio/IOPCConfiguration/AddRadioResponse")]
        bool AddRadio(out string status, RadioData newRadio);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/ModifyRadio", ReplyAction="http://ZalnoLio/IOPCConfiguration/ModifyRadioResponse")]
        bool ModifyRadio(string channel, string radioName, RadioData newSettings);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/RemoveRadio", ReplyAction="http://ZalnoLio/IOPCConfiguration/RemoveRadioResponse")]
        bool RemoveRadio(string channelName, string radioName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/GetRadios", ReplyAction="http://ZalnoLio/IOPCConfiguration/GetRadiosResponse")]
        RadioData[] GetRadios(string channel);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/GetAvailableTags", ReplyAction="http://ZalnoLio/IOPCConfiguration/GetAvailableTagsResponse")]
        TagData[] GetAvailableTags(string channel, string radio);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/AddTags", ReplyAction="http://ZalnoLio/IOPCConfiguration/AddTagsResponse")]
        bool AddTags(out string[] tagStats, string channel, string radio, string[] newTags, bool[] tagLogSettings);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/AddTag", ReplyAction="http://ZalnoLio/IOPCConfiguration/AddTagResponse")]
        bool AddTag(out string status, TagData newTag);

        [System.ServiceModel.OperationContractAttribute(Action = "http://ZalnoLio/IOPCConfiguration/RemoveTags", ReplyAction = "http://ZalnoLio/IOPCConfiguration/RemoveTagsResponse")]
        bool RemoveTags(string channel, string radio, [System.ServiceModel.MessageParameterAttribute(Name = "removeTags")] string[] removeTags1);

        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/RemoveTag", ReplyAction="http://ZalnoLio/IOPCConfiguration/RemoveTagResponse")]
        bool RemoveTag(TagData tag);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/GetTags", ReplyAction="http://ZalnoLio/IOPCConfiguration/GetTagsResponse")]
        TagData[] GetTags(string channelName, string radioName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/SetLogTag", ReplyAction="http://ZalnoLio/IOPCConfiguration/SetLogTagResponse")]
        bool SetLogTag(TagData tag);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/GetLogPath", ReplyAction="http://ZalnoLio/IOPCConfiguration/GetLogPathResponse")]
        string GetLogPath();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/SetLogPath", ReplyAction="http://ZalnoLio/IOPCConfiguration/SetLogPathResponse")]
        bool SetLogPath(string path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/SetLogRate", ReplyAction="http://ZalnoLio/IOPCConfiguration/SetLogRateResponse")]
        bool SetLogRate(uint newRate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/GetLogRate", ReplyAction="http://ZalnoLio/IOPCConfiguration/GetLogRateResponse")]
        uint GetLogRate();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/SetMaxLogSize", ReplyAction="http://ZalnoLio/IOPCConfiguration/SetMaxLogSizeResponse")]
        bool SetMaxLogSize(uint bytes);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/ChangeServerName", ReplyAction="http://ZalnoLio/IOPCConfiguration/ChangeServerNameResponse")]
        string ChangeServerName(string newName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/GetServerName", ReplyAction="http://ZalnoLio/IOPCConfiguration/GetServerNameResponse")]
        string GetServerName();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/ChangeRefreshRate", ReplyAction="http://ZalnoLio/IOPCConfiguration/ChangeRefreshRateResponse")]
        uint ChangeRefreshRate(uint newRate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/GetRefreshRate", ReplyAction="http://ZalnoLio/IOPCConfiguration/GetRefreshRateResponse")]
        uint GetRefreshRate();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/ChangeOfflineRefreshRate", ReplyAction="http://ZalnoLio/IOPCConfiguration/ChangeOfflineRefreshRateResponse")]
        uint ChangeOfflineRefreshRate(uint newRate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/GetOfflineRefreshRate", ReplyAction="http://ZalnoLio/IOPCConfiguration/GetOfflineRefreshRateResponse")]
        uint GetOfflineRefreshRate();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/ChangeQualifier", ReplyAction="http://ZalnoLio/IOPCConfiguration/ChangeQualifierResponse")]
        char ChangeQualifier(char newQualifier);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/GetQualifier", ReplyAction="http://ZalnoLio/IOPCConfiguration/GetQualifierResponse")]
        char GetQualifier();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/StoreConfiguration", ReplyAction="http://ZalnoLio/IOPCConfiguration/StoreConfigurationResponse")]
        void StoreConfiguration();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/GetNumEvents", ReplyAction="http://ZalnoLio/IOPCConfiguration/GetNumEventsResponse")]
        int GetNumEvents();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/GetEvents", ReplyAction="http://ZalnoLio/IOPCConfiguration/GetEventsResponse")]
        EventData[] GetEvents();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/GetSomeEvents", ReplyAction="http://ZalnoLio/IOPCConfiguration/GetSomeEventsResponse")]
        EventData[] GetSomeEvents(out int endIndex, int startIndex, int count);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/GetNumCurrentEvents", ReplyAction="http://ZalnoLio/IOPCConfiguration/GetNumCurrentEventsResponse")]
        int GetNumCurrentEvents(System.DateTime threshold);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/GetCurrentEvents", ReplyAction="http://ZalnoLio/IOPCConfiguration/GetCurrentEventsResponse")]
        EventData[] GetCurrentEvents(System.DateTime threshold);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/GetSomeCurrentEvents", ReplyAction="http://ZalnoLio/IOPCConfiguration/GetSomeCurrentEventsResponse")]
        EventData[] GetSomeCurrentEvents(out int endIndex, System.DateTime threshold, int startIndex, int count);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCConfiguration/ClearEvents", ReplyAction="http://ZalnoLio/IOPCConfiguration/ClearEventsResponse")]
        void ClearEvents();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://ZalnoLio", ConfigurationName="ZalnoLio.IOPCControl", CallbackContract=typeof(IOPCControlCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IOPCControl {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCControl/IsControlPassword", ReplyAction="http://ZalnoLio/IOPCControl/IsControlPasswordResponse")]
        bool IsControlPassword();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCControl/SetServerPassword", ReplyAction="http://ZalnoLio/IOPCControl/SetServerPasswordResponse")]
        void SetServerPassword(string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCControl/StartControlSession", ReplyAction="http://ZalnoLio/IOPCControl/StartControlSessionResponse")]
        bool StartControlSession(string password);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://ZalnoLio/IOPCControl/EndControlSession")]
        void EndControlSession();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZalnoLio/IOPCControl/GetCurrentState", ReplyAction="http://ZalnoLio/IOPCControl/GetCurrentStateResponse")]
        ZalnoLio1.ServerState GetCurrentState();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://ZalnoLio/IOPCControl/NotifyState")]
        void NotifyState();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://ZalnoLio/IOPCControl/Start")]
        void Start();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://ZalnoLio/IOPCControl/Pause")]
        void Pause();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://ZalnoLio/IOPCControl/Stop")]
        void Stop();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://ZalnoLio/IOPCControl/CloseServer")]
        void CloseServer();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public interface IOPCControlCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://ZalnoLio/IOPCControl/NotifyStart")]
        void NotifyStart();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://ZalnoLio/IOPCControl/NotifyPause")]
        void NotifyPause();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://ZalnoLio/IOPCControl/NotifyStop")]
        void NotifyStop();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://ZalnoLio/IOPCControl/NotifyDisconnect")]
        void NotifyDisconnect();
    }
}

namespace ZalnoLio1 {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute()]
    public enum EventLogCategory {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GENERAL,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CONFIGURATION,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        COMMUNICATION,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OPC,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute()]
    public enum ServerState {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        STOPPED,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PAUSED,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RUNNING,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        NUM_STATES,
    }
}

namespace System.Diagnostics {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    public enum EventLogEntryType {

        Error = 1,

        Warning = 2,

        Information = 4,

        SuccessAudit = 8,

        FailureAudit = 16,
    }
}
