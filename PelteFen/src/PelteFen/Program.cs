/*
 * Starts the application by running a ConfigApp form until it closes.
 */
using System;
using System.Windows.Forms;

namespace PelteFen
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new ConfigApp());
		}
	}
}
