using System;
using System.Runtime.Serialization;

namespace ZalnoLio
{
	/// <summary>
	/// Operational state of the server; CommonOPCServer indexes its notify functions by it. The
	/// contract name is the one the clients read as ZalnoLio1.ServerState.
	/// </summary>
	[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ZalnoLio1")]
	public enum ServerState
	{
		[EnumMember]
		STOPPED = 0,
		[EnumMember]
		PAUSED = 1,
		[EnumMember]
		RUNNING = 2
	}

	/// <summary>
	/// Event log categories; the contract name is the one the clients read as
	/// ZalnoLio1.EventLogCategory.
	/// </summary>
	[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ZalnoLio1")]
	public enum EventLogCategory
	{
		[EnumMember]
		GENERAL = 0,
		[EnumMember]
		CONFIGURATION = 1,
		[EnumMember]
		COMMUNICATION = 2,
		[EnumMember]
		OPC = 3
	}

	public enum ItemTypes
	{
		ITEM,
		TAG,
		COMMAND
	}

	/// <summary>
	/// Thrown when an item is used before its OPC tag is created.
	/// </summary>
	public class UninitializedItemException : Exception
	{
		public UninitializedItemException(string message) : base(message)
		{
		}
	}
}
