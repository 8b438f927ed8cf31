/*
 * Creates, at install time, a custom event log and an event source that writes to it; no message,
 * category or parameter resource files are registered.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;

namespace ZalnoLio
{
	
	[RunInstaller(true)]
	public class EventLogInstall : Installer
	{
		private IContainer components = null;
		private EventLogInstaller m_eventLogInstaller;

		public EventLogInstall()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            this.m_eventLogInstaller = new System.Diagnostics.EventLogInstaller();
            // 
            // m_eventLogInstaller
            // 
            this.m_eventLogInstaller.CategoryCount = 0;
            this.m_eventLogInstaller.CategoryResourceFile = null;
            this.m_eventLogInstaller.Log = "OPC_BelveVik";
            this.m_eventLogInstaller.MessageResourceFile = null;
            this.m_eventLogInstaller.ParameterResourceFile = null;
            this.m_eventLogInstaller.Source = "RalreTo_OPC_Source";

            // 
            // EventLogInstall
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.m_eventLogInstaller});

		}
	}
}
