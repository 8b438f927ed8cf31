/*
 * Registers, at install time, a Windows service that runs under the LocalSystem account with no
 * username or password and starts automatically once installed.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace DorviNix
{
	[RunInstaller(true)]
	public class ServiceInstaller : Installer
	{
		private IContainer components = null;
		private ServiceProcessInstaller m_serviceProcessInstaller;
		private System.ServiceProcess.ServiceInstaller m_serviceInstaller;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Both child installers must be added to Installers, or installation would leave out the
		/// account settings or the service entry.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
			this.m_serviceInstaller = new System.ServiceProcess.ServiceInstaller();
			// 
			// m_serviceProcessInstaller
			// 
			this.m_serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.m_serviceProcessInstaller.Password = null;
			this.m_serviceProcessInstaller.Username = null;
			// 
			// m_serviceInstaller
			// 
			this.m_serviceInstaller.Description = "Presents configured ralreto data to OPC clients.";
			this.m_serviceInstaller.DisplayName = "ZalnoLio";
			this.m_serviceInstaller.ServiceName = "ZalnoLio";
			this.m_serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
				this.m_serviceProcessInstaller,
				this.m_serviceInstaller});
		}

		public ServiceInstaller()
		{
			InitializeComponent();
		}
	}
}
