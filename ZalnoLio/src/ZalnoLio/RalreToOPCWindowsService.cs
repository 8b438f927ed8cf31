using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceProcess;

namespace ZalnoLio
{
	/// <summary>
	/// The Windows service "ZalnoLio": runs one OPCServer and hosts it as the WCF configuration and
	/// control service, with the endpoints from the service's .config file.
	/// </summary>
	public class RalreToOPCWindowsService : ServiceBase
	{
		private static readonly object s_eventLogLock = new object();
		private OPCServer m_server;
		private ServiceHost m_host;

		public RalreToOPCWindowsService()
		{
			this.ServiceName = "ZalnoLio";
		}

		/// <summary>
		/// The server's event log, with the server's source registered in it.
		/// </summary>
		public static EventLog GetEventLog()
		{
			lock (s_eventLogLock)
			{
				if (!EventLog.SourceExists(CommonOPCServer.SOURCE))
				{
					EventLog.CreateEventSource(CommonOPCServer.SOURCE, CommonOPCServer.LOG_NAME);
				}
			}
			return new EventLog(CommonOPCServer.LOG_NAME, ".", CommonOPCServer.SOURCE);
		}

		protected override void OnStart(string[] args)
		{
			m_server = new OPCServer();
			try
			{
				m_server.Configure();
			}
			catch (Exception e)
			{
				OPCServer.LogEntry("Failed to load the last configuration. Details: " + e.Message, EventLogEntryType.Warning, (int)EventLogCategory.CONFIGURATION);
			}
			m_host = new ServiceHost(m_server);
			m_host.Open();
		}

		protected override void OnStop()
		{
			m_server.Disconnect();
			m_host.Close();
		}
	}
}
