/*
 * Serializable structs that describe a channel, a radio, a tag and a logged event, all under one
 * data-contract namespace. Only fields marked DataMember are serialized. Each ToString prints just
 * the identifying fields.
 */
using System;
using System.Runtime.Serialization;

namespace ZalnoLio
{
	[DataContract(Namespace = "http://ZalnoLio")]
	public struct ChannelData
	{
		[DataMember]
		public string name;

		[DataMember]
		public string type;

		[DataMember]
		public string[] settings;

		/// <summary>
		/// Leaves out settings, so two channels that differ only in settings print the same.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Name = {0}, type = {1}",
				name, type);
		}
	};
	[DataContract(Namespace = "http://ZalnoLio")]
	public struct RadioData
	{
		[DataMember]
		public string channel;

		[DataMember]
		public string name;

		/// <summary>
		/// Contact details come from the ConfigurationIO type that Node also stores.
		/// </summary>
		[DataMember]
		public ConfigurationIO.NodeContactInfo contactInfo;

		public override string ToString()
		{
			return string.Format("Channel = {0}, name = {1}",
				channel, name);
		}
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

		/// <summary>
		/// Leaves out the log flag.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Channel = {0}, radio = {1}, name = {2}, type = {3}",
				channel, radio, name, type);
		}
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
		public EventLogCategory category;

		/// <summary>
		/// Leaves out time, type and category, so events with the same source and message print the
		/// same.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Source = {0}, message = {1}",
				source, message);
		}
	};
}
