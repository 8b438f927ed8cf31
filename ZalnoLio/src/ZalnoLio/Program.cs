using System.Windows.Forms;
using DorviNix;
using System.ServiceProcess;

namespace ZalnoLio
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main()
		{
			// Must be launched by the service control manager. ServiceBase.Run blocks until the
			// service stops.
			ServiceBase[] ServicesToRun;
			ServicesToRun = new ServiceBase[] 
			{ 
				new RalreToOPCWindowsService() 
			};
			ServiceBase.Run(ServicesToRun);
		}
	}
}
