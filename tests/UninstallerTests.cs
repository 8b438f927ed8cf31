using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using OPCUninstaller;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The uninstaller against the service installed by the fixture, which is installed again
    /// afterwards.
    /// </summary>
    [Collection("Service")]
    public class UninstallerTests
    {
        private readonly ServiceFixture m_service;

        public UninstallerTests(ServiceFixture service)
        {
            m_service = service;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UninstallStopsTheServiceRemovesItAndEmptiesItsFolder(bool running)
        {
            if (!running)
                m_service.StopService();
            // A question from the uninstaller (a failed stop) is closed and fails the test.
            bool asked = false;
            Timer timer = new Timer { Interval = 500 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
                {
                    asked = true;
                    f.Close();
                }
            };
            timer.Start();
            try
            {
                UninstallScreen screen = new UninstallScreen();
                foreach (string handler in new[] { "UninstallScreen_Shown", "btnUninstall_Click" })
                    typeof(UninstallScreen).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, new object[] { screen, EventArgs.Empty });

                Assert.False(asked);
                ListBox log = (ListBox)typeof(UninstallScreen).GetField("lbOPCLog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
                Assert.Equal(running, log.Items.Contains("INFO: Server was stopped."));
                Assert.Contains("SERVICE SUCCESSFULLY UN-INSTALLED.", log.Items.Cast<string>());
                Assert.False(ServiceFixture.Listening(8252));
                Assert.Null(Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\ZalnoLio"));
                Assert.Empty(Directory.GetFileSystemEntries(m_service.InstallDir));
            }
            finally
            {
                timer.Dispose();
                m_service.Install();
            }
        }
    }
}
