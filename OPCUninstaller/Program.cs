/*
 * Starts the uninstaller with UninstallScreen as its main window.
 */
using System;
using System.Windows.Forms;

namespace OPCUninstaller
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new UninstallScreen());
        }
    }
}
