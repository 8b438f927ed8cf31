using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace ConfigurationIO
{
    /// <summary>
    /// Global values for the OPC server, read and written by ConfigIO.Load and ConfigIO.Save.
    /// </summary>
    public struct OPCServerSettings
    {
        public char qualifier;
        public string serverName;
        public string vendorString;
        public string docCultureName;
        public string logPath;
        public UInt32 updateTime;
        public UInt32 offlineUpdateTime;
        public UInt32 logRate;
        public UInt32 maxLogByteSize;
        public DateTime logCreationDate;
    }

    /// <summary>
    /// How a radio is reached. It travels over WCF inside RadioData, under the contract name the
    /// clients read as ServiceConfigurationIO.NodeContactInfo.
    /// </summary>
    [DataContract(Name = "NodeContactInfo", Namespace = "http://schemas.datacontract.org/2004/07/ServiceConfigurationIO")]
    public struct NodeContactInfo
    {
        [DataMember]
        public UInt32 address;

        [DataMember]
        public string ip;

        [DataMember]
        public int port;

        [DataMember]
        public string community;
    }

    /// <summary>
    /// A configured or available tag. A value type: copies do not share changes.
    /// </summary>
    public struct TagConfig
    {
        public string name;
        public string type;
        public bool log;
    }

    public class ChannelConfig
    {
        public string Name;
        public string Type;
        public string Status;
        public string[] Settings = new string[0];
        public List<RadioConfig> Nodes = new List<RadioConfig>();
    }

    public class RadioConfig
    {
        public string Name;
        public string Status;
        public NodeContactInfo ContactInfo;
        public ChannelConfig Parent;
        public List<TagConfig> Tags = new List<TagConfig>();
        public List<string> TagStatus = new List<string>();

        public RadioConfig()
        {
        }

        public RadioConfig(ChannelConfig parent)
        {
            Parent = parent;
        }
    }

    /// <summary>
    /// A tag as a channel file describes it: its initial value and the library functions and
    /// command arguments that read and write it.
    /// </summary>
    public struct TagImage
    {
        public string name;
        public string type;
        public object value;
        public MethodInfo read;
        public object[] readParams;
        public object[] readCommand;
        public MethodInfo write;
        public object[] writeParams;
        public object[] writeCommand;
    }

    /// <summary>
    /// A command as a channel file describes it: what is sent and how the reply is read.
    /// </summary>
    public struct CommandImage
    {
        public string name;
        public object[] send;
        public object[] receive;
        public MethodInfo receiveFunction;
        public object[] receiveParams;
    }

    /// <summary>
    /// The channel functions a channel file names.
    /// </summary>
    public struct ChannelFunctions
    {
        public MethodInfo connect;
        public MethodInfo disconnect;
        public MethodInfo batch_transmit;
        public MethodInfo batch_status;
        public MethodInfo transmit_command;
    }

    /// <summary>
    /// What ConfigIO.InstantiateChannel builds from a channel file.
    /// </summary>
    public struct CreateChannelParameters
    {
        public string version;
        public object channelObject;
        public ChannelFunctions functions;
        public List<TagImage> tagImages;
        public List<CommandImage> commandImages;
    }

    /// <summary>
    /// Thrown by a channel plug-in when a radio reports that a command failed.
    /// </summary>
    public class CommandFailedException : Exception
    {
        public CommandFailedException(string message) : base(message)
        {
        }
    }
}
