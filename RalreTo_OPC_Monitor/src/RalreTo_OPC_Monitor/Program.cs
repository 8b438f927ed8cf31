/*
 * Runs the WinForms message loop on an STA thread until the OPCServerApp form it creates is
 * closed.
 */
using System;
using System.Windows.Forms;

namespace RalreTo_OPC_Monitor
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new OPCServerApp());
		}
	}
}
