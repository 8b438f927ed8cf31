using System.Runtime.Serialization;

namespace ZalnoLio
{
	/// <summary>
	/// Client copies of the structs the server sends over WCF. The contract namespace and member
	/// names must stay those of the server's.
	/// </summary>
	[DataContract(Namespace = "http://ZalnoLio")]
	public struct ChannelData
	{
		[DataMember]
		public string name;

		[DataMember]
		public string type;

		[DataMember]
		public string[] settings;
	};
	[DataContract(Namespace = "http://ZalnoLio")]
	public struct RadioData
	{
		[DataMember]
		public string channel;

		[DataMember]
		public string name;

		[DataMember]
		public ServiceConfigurationIO.NodeContactInfo contactInfo;
	};
	[DataContract(Namespace = "http://ZalnoLio")]
	public struct TagData
	{
		[DataMember]
		public string channel;

		[DataMember]
		public string radio;

		[DataMember]
		public string name;

		[DataMember]
		public string type;

		[DataMember]
		public bool log;
	};
	[DataContract(Namespace = "http://ZalnoLio")]
	public struct EventData
	{
		[DataMember]
		public string source;

		[DataMember]
		public string message;

		[DataMember]
		public System.DateTime time;

		[DataMember]
		public System.Diagnostics.EventLogEntryType type;

		[DataMember]
		public ZalnoLio1.EventLogCategory category;
	};
}
