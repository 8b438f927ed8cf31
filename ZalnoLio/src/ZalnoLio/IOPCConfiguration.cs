/*
 * Declares the WCF contracts a client uses to reach the OPC server. IOPCConfiguration covers
 * channels, radios, tags, logging, server settings and the event list. IOPCControl covers control
 * sessions and run state, and IOPCControlCallback holds the notifications the server pushes back
 * to each control client. Clients open a session with StartConfigurationSession or
 * StartControlSession before the other calls; the tests pass null when no password is set and get
 * true. One-way operations return before the server acts, so a caller that needs the outcome asks
 * a getter or waits for a callback.
 */
using System;
using System.ServiceModel;

namespace ZalnoLio
{
	/// <summary>
	/// Configuration interface of the server (OPCServer). Out parameters come last here; the
	/// client proxies put them first, which the message layout does not depend on.
	/// </summary>
	[ServiceContract(Namespace = "http://ZalnoLio")]
	public interface IOPCConfiguration
	{
		[OperationContract]
		bool IsConfigurationPassword();
		[OperationContract]
		bool StartConfigurationSession(string password);
		/// <summary>
		/// One-way: the call returns without waiting for the server, and a server-side failure is
		/// not reported to the caller.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void EndConfigurationSession();
		[OperationContract]
		bool ClearConfiguration();
		/// <summary>
		/// The out status travels in the reply message alongside the bool result.
		/// </summary>
		[OperationContract]
		bool AddChannel(ChannelData newChannel, out String status);
		[OperationContract]
		bool ModifyChannel(string channelName, ChannelData newSettings);
		[OperationContract]
		bool RemoveChannel(string name);
		[OperationContract]
		ChannelData[] GetChannels();
		[OperationContract]
		bool ValidateRadio(string channelName, string radioName, out bool[] tagStatus, out object[] tagValues);
		[OperationContract]
		bool AddRadio(RadioData newRadio, out String status);
		[OperationContract]
		bool ModifyRadio(string channel, string radioName, RadioData newSettings);
		[OperationContract]
		bool RemoveRadio(string channelName, string radioName);
		[OperationContract]
		RadioData[] GetRadios(string channel);
		[OperationContract]
		TagData[] GetAvailableTags(string channel, string radio);
		/// <summary>
		/// Tags are named by channel and radio here, with the names and log flags in two separate
		/// arrays; AddTag takes a single TagData instead.
		/// </summary>
		[OperationContract]
		bool AddTags(string channel, string radio, string[] newTags, bool[] tagLogSettings, out String[] tagStats);
		[OperationContract]
		bool AddTag(TagData newTag, out String status);
		[OperationContract]
		bool RemoveTags(string channel, string radio, string[] removeTags);
		[OperationContract]
		bool RemoveTag(TagData tag);
		[OperationContract]
		TagData[] GetTags(string channelName, string radioName);
		[OperationContract]
		bool SetLogTag(TagData tag);
		[OperationContract]
		string GetLogPath();
		[OperationContract]
		bool SetLogPath(string path);
		[OperationContract]
		bool SetLogRate(uint newRate);
		[OperationContract]
		UInt32 GetLogRate();
		[OperationContract]
		bool SetMaxLogSize(uint bytes);
		[OperationContract]
		string ChangeServerName(string newName);
		[OperationContract]
		string GetServerName();
		[OperationContract]
		UInt32 ChangeRefreshRate(UInt32 newRate);
		[OperationContract]
		UInt32 GetRefreshRate();
		[OperationContract]
		UInt32 ChangeOfflineRefreshRate(UInt32 newRate);
		[OperationContract]
		UInt32 GetOfflineRefreshRate();
		[OperationContract]
		Char ChangeQualifier(Char newQualifier);
		[OperationContract]
		Char GetQualifier();
		[OperationContract]
		void StoreConfiguration();
		[OperationContract]
		int GetNumEvents();
		[OperationContract]
		EventData[] GetEvents();
		/// <summary>
		/// endIndex is returned in the reply with the page, so a client can read the list in parts
		/// instead of as one GetEvents message.
		/// </summary>
		[OperationContract]
		EventData[] GetSomeEvents(int startIndex, int count, out int endIndex);
		[OperationContract]
		int GetNumCurrentEvents(DateTime threshold);
		[OperationContract]
		EventData[] GetCurrentEvents(DateTime threshold);
		[OperationContract]
		EventData[] GetSomeCurrentEvents(DateTime threshold, int startIndex, int count, out int endIndex);
		[OperationContract]
		void ClearEvents();
	}

	/// <summary>
	/// Control interface of the server; each client keeps a session and gets the state changes
	/// through its callback.
	/// </summary>
	[ServiceContract(Namespace = "http://ZalnoLio", SessionMode = SessionMode.Required, CallbackContract = typeof(IOPCControlCallback))]
	public interface IOPCControl
	{
		/// <summary>
		/// The contract requires a session and names a callback contract, so only a sessionful
		/// duplex binding can host it. A client supplies an IOPCControlCallback instance when it
		/// opens its proxy, as the tests do with Server.Control(callback).
		/// </summary>
		[OperationContract]
		bool IsControlPassword();
		[OperationContract]
		void SetServerPassword(string password);
		[OperationContract]
		bool StartControlSession(string password);
		[OperationContract(IsOneWay = true)]
		void EndControlSession();
		[OperationContract]
		ServerState GetCurrentState();
		/// <summary>
		/// One-way, like Start, Pause, Stop and CloseServer below. The caller does not learn
		/// whether the change happened; MonitorTests poll the menu check marks afterward.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void NotifyState();
		[OperationContract(IsOneWay = true)]
		void Start();
		[OperationContract(IsOneWay = true)]
		void Pause();
		[OperationContract(IsOneWay = true)]
		void Stop();
		[OperationContract(IsOneWay = true)]
		void CloseServer();
	}

	/// <summary>
	/// Every notification is one-way, so the server's send does not wait for the client to handle
	/// it.
	/// </summary>
	public interface IOPCControlCallback
	{
		[OperationContract(IsOneWay = true)]
		void NotifyStart();
		[OperationContract(IsOneWay = true)]
		void NotifyPause();
		[OperationContract(IsOneWay = true)]
		void NotifyStop();
		[OperationContract(IsOneWay = true)]
		void NotifyDisconnect();
	}
}
