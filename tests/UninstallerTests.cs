/*
 * Drives the uninstaller screen in-process against the service that the shared "Service" fixture
 * installs, then checks the screen's log, the service's registry key and the install folder.
 * Uninstall calls the screen's private Shown and click handlers by reflection. Meanwhile a timer
 * answers the modal questions those handlers raise. Afterwards it reads the private log list box.
 * Each test changes the fixture's state by stopping or suspending the service or locking a file.
 * It undoes that in finally and ends with Install, so the next test in the collection finds the
 * service in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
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
        /// <summary>
        /// Shared by every test in the "Service" collection, so any change a test makes to it must
        /// be undone before the test returns.
        /// </summary>
        private readonly ServiceFixture m_service;

        public UninstallerTests(ServiceFixture service)
        {
            m_service = service;
        }

        /// <summary>
        /// Shows the uninstaller and clicks Start Uninstall. Its questions are answered with the
        /// given buttons in turn; one asked beyond them is closed and fails the test. Returns the log.
        /// </summary>
        private static string[] Uninstall(params string[] answers)
        {
            // Counts the answers handed out; it jumps to int.MaxValue once an unplanned question
            // is closed, so the Assert.Equal below fails even though the count was otherwise
            // right.
            int asked = 0;
            Dictionary<Form, string> given = new Dictionary<Form, string>();
            Timer timer = new Timer { Interval = 500 };
            timer.Tick += (s, e) =>
            {
                // A question keeps its answer, clicked again on each tick until it closes: a click
                // that comes before the box is ready is lost.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
                {
                    // With answers "Yes","No","Yes", the first three boxes get those in turn and
                    // asked reaches 3; a fourth box gets null and is closed.
                    if (!given.ContainsKey(f))
                        given[f] = asked < answers.Length ? answers[asked++] : null;
                    if (given[f] == null)
                    {
                        asked = int.MaxValue;
                        f.Close();
                    }
                    else
                        f.BeginInvoke(new Action<string>(answer => ((Button)f.Controls.Cast<Control>().FirstOrDefault(c => c.Text == answer))?.PerformClick()), given[f]);
                }
            };
            // Started before the handlers run, because they block inside their modal boxes, whose
            // message loops are what deliver the ticks.
            timer.Start();
            try
            {
                UninstallScreen screen = new UninstallScreen();
                // Called in the order the form raises them: Shown first, then the Start Uninstall
                // click.
                foreach (string handler in new[] { "UninstallScreen_Shown", "btnUninstall_Click" })
                    typeof(UninstallScreen).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screen, new object[] { screen, EventArgs.Empty });
                Assert.Equal(answers.Length, asked);
                return ((ListBox)typeof(UninstallScreen).GetField("lbOPCLog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen)).Items.Cast<string>().ToArray();
            }
            finally
            {
                timer.Dispose();
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UninstallStopsTheServiceRemovesItAndEmptiesItsFolder(bool running)
        {
            // Stopping first lets the same assertion require the stop message only when the
            // service was running.
            if (!running)
                m_service.StopService();
            try
            {
                string[] log = Uninstall();
                Assert.Equal(running, log.Contains("INFO: Server was stopped."));
                Assert.Contains("SERVICE SUCCESSFULLY UN-INSTALLED.", log);
                Assert.False(ServiceFixture.Listening(8252));
                Assert.Null(Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\ZalnoLio"));
                Assert.Empty(Directory.GetFileSystemEntries(m_service.InstallDir));
            }
            finally
            {
                m_service.Install();
            }
        }

        [Fact]
        public void AFolderThatCannotBeEmptiedIsLeftAndTheRestRemoved()
        {
            string locked = Path.Combine(m_service.InstallDir, "Locked");
            Directory.CreateDirectory(locked);
            File.WriteAllText(Path.Combine(locked, "held.txt"), "");
            // The immutable flag makes held.txt undeletable, so its folder cannot be emptied.
            m_service.Run("chattr", "+i \"" + Path.Combine(locked, "held.txt") + "\"");
            try
            {
                string[] log = Uninstall();
                Assert.Contains("INFO: held.txt was not able to be deleted", log);
                Assert.Contains(" - - - UNINSTALL COMPLETED - - - ", log);
                // Only the locked folder survives, and the uninstall still reports completion.
                Assert.Equal(new[] { locked }, Directory.GetFileSystemEntries(m_service.InstallDir));
            }
            finally
            {
                // The flag must be cleared before Directory.Delete, or that call throws and
                // Install never runs.
                m_service.Run("chattr", "-i \"" + Path.Combine(locked, "held.txt") + "\"");
                Directory.Delete(locked, true);
                m_service.Install();
            }
        }

        [Fact]
        public void CancellingAfterAFailedRetryKeepsTheServiceAndItsFiles()
        {
            // A hung service takes no stop signal, so each stop fails after its 30 s wait.
            string pid = File.ReadAllText("/tmp/RalreTo OPC Server.exe.lock").Trim();
            m_service.Run("kill", "-STOP " + pid);
            try
            {
                // Exactly three questions must appear; a fourth is closed and fails the test
                // through the counter in Uninstall.
                string[] log = Uninstall("Yes", "No", "Yes");
                Assert.DoesNotContain(" - - - UNINSTALL COMPLETED - - - ", log);
                Assert.NotNull(Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\ZalnoLio"));
                Assert.True(File.Exists(Path.Combine(m_service.InstallDir, "RalreTo OPC Server.exe")));
            }
            finally
            {
                // The process must be resumed before StopService, or that stop would wait on a
                // process that cannot answer.
                m_service.Run("kill", "-CONT " + pid);
                m_service.StopService();
                m_service.Install();
            }
        }
    }
}
