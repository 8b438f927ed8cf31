/*
 * Tests the tray monitor against the running service. Private menu handlers are invoked by
 * reflection with a null sender, and the dialogs they open are answered through the
 * ServerConnectionTests.Answer helper. The resulting menu check marks, which change through
 * service callbacks on the UI thread, are polled with WaitFor. Some tests open a second client
 * through Server to change or inspect the service behind the monitor's back. Each test gets a
 * fresh monitor that starts connected with the server stopped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ConfigurationIO;
using RalreTo_OPC_Monitor;
using Xunit;
using ZalnoLio;

namespace Tests
{
    /// <summary>
    /// The tray monitor against the running service: menu handlers called as the tray menu calls
    /// them, each dialog they open answered as a person would (endpoints: the monitor's App.config).
    /// </summary>
    [Collection("Service")]
    public class MonitorTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own form, connected in
        /// the constructor and disposed in Dispose.
        /// </summary>
        private readonly OPCServerApp m_app = new OPCServerApp();

        public MonitorTests()
        {
            // Shown connects, as at the monitor's start.
            m_app.Show();
            // Connected and Stop checked is the state every test starts from.
            Assert.True(WaitFor(() => Checked("m_connectionStatusItem") && Checked("m_stopItem")));
        }

        /// <summary>
        /// Polls up to 100 times, 50 ms apart (about 5 s). DoEvents runs so callbacks posted to
        /// this thread's message loop can update the menu. The final check is returned, so a
        /// success on the last poll still counts.
        /// </summary>
        private static bool WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); ++i)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return done();
        }

        /// <summary>
        /// Reads a private instance field by name. A wrong name gives a null FieldInfo and a
        /// NullReferenceException.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private bool Checked(string item) { return Field<ToolStripMenuItem>(m_app, item).Checked; }

        /// <summary>
        /// Runs a menu handler; each modal dialog it opens is handed to answer once it is shown.
        /// </summary>
        private void Menu(string handler, Action<Form> answer)
        {
            // Passes null and EventArgs.Empty, as the handler's (sender, e) signature needs. With
            // a null answer, the wrapper does nothing with any dialog that opens.
            ServerConnectionTests.Answer(() => typeof(OPCServerApp).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_app, new object[] { null, EventArgs.Empty }), f => answer?.Invoke(f));
        }

        [Fact]
        public void LoadPutsAConfigurationFileIntoTheServerAndClearEmptiesIt()
        {
            string file = Path.GetTempFileName();
            ChannelConfig channel = new ChannelConfig { Name = "Line1", Type = "RLX_FHE", Settings = new[] { "1000" } };
            RadioConfig radio = new RadioConfig(channel) { Name = "R1", ContactInfo = new NodeContactInfo { ip = "127.0.0.1", port = 47610 } };
            radio.Tags.Add(new TagConfig { name = "TxPower" });
            // TxPower and Nope are saved on R1; Line2 uses a type name no plug-in is expected to
            // have.
            radio.Tags.Add(new TagConfig { name = "Nope" });
            channel.Nodes.Add(radio);
            new ConfigIO().Save(file, new OPCServerSettings { qualifier = '.', updateTime = 2000, offlineUpdateTime = 9000, logRate = 100, maxLogByteSize = 1000 },
                new List<ChannelConfig> { channel, new ChannelConfig { Name = "Line2", Type = "NoSuchType", Settings = new string[0] } });

            List<string> results = new List<string>();
            // Picks the file, records each line of the results list as "name status", and answers
            // Yes to any other prompt.
            Menu("OnLoadConfiguration", dialog =>
            {
                if (dialog.Text == "Select Configuration")
                {
                    ServerConnectionTests.Find(dialog, c => c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                    ServerConnectionTests.Click(dialog, "Open");
                }
                else if (dialog.Text == "Load Results")
                {
                    foreach (ListViewItem item in ((ListView)ServerConnectionTests.Find(dialog, c => c is ListView)).Items)
                        results.Add(item.Text + " " + item.SubItems[1].Text);
                    dialog.Close();
                }
                else
                    ServerConnectionTests.Click(dialog, "Yes");
            });
            // Nope and Line2 are reported as Failed while the rest load; the failures do not stop
            // the other entries.
            Assert.Equal(new[] { "Line1 Succeeded", "Line1.R1 Succeeded", "Line1.R1.TxPower Succeeded", "Line1.R1.Nope Failed", "Line2 Failed" }, results);

            IOPCConfiguration config = Server.Configuration();
            // null is accepted because no configuration password is set.
            Assert.True(config.StartConfigurationSession(null));
            Assert.Equal(new[] { "TxPower" }, config.GetTags("Line1", "R1").Select(t => t.name));
            // The file's updateTime of 2000 became the server's refresh rate.
            Assert.Equal(2000u, config.GetRefreshRate());

            // The configuration session stays open, so the same proxy can see the channels are
            // gone after Clear.
            Menu("OnClearConfiguration", dialog => ServerConnectionTests.Click(dialog, "Yes"));
            Assert.Empty(config.GetChannels());
            Server.Close(config);
            File.Delete(file);
        }

        [Fact]
        public void MenuRunsPausesAndStopsTheServerAndFollowsAnotherClient()
        {
            // Start is one-way, so the check marks are polled rather than read at once.
            Menu("OnRun", null);
            Assert.True(WaitFor(() => Checked("m_runItem") && !Checked("m_stopItem")));
            // The tray menu opens while the server runs.
            Menu("MNotify_Opened", null);

            // A second client pauses the server; the monitor must follow through its own callback.
            Callback callback = new Callback();
            IOPCControl other = Server.Control(callback);
            Assert.True(other.StartControlSession(null));
            other.Pause();
            Assert.True(WaitFor(() => Checked("m_pauseItem") && !Checked("m_runItem")));

            Menu("OnStop", dialog => ServerConnectionTests.Click(dialog, "Yes"));
            Assert.True(WaitFor(() => Checked("m_stopItem") && !Checked("m_pauseItem")));
            // The stop made from the menu is also what the other client reads from the server.
            Assert.Equal(ZalnoLio1.ServerState.STOPPED, other.GetCurrentState());
            Server.Close(other);
        }

        [Fact]
        public void BackgroundServiceStartLeavesLoadAndClearToTheStoppedServer()
        {
            // The service runs already, so Start only marks it running.
            Menu("m_bgServiceStartItem_Click", null);
            ContextMenuStrip menu = Field<ContextMenuStrip>(m_app, "MNotify");
            // Showing the menu runs its Opened handler, which sets the items' Enabled state and
            // text read below.
            menu.Show();
            Assert.True(Field<ToolStripMenuItem>(m_app, "m_loadConfigurationItem").Enabled);
            Assert.True(Field<ToolStripMenuItem>(m_app, "m_clearConfigurationItem").Enabled);
            Assert.Equal("(Service Running)", Field<ToolStripMenuItem>(m_app, "m_backGroundServiceItem").Text);
            menu.Close();
        }

        [Fact]
        public void ConnectAfterDisconnectReconnectsToTheRunningService()
        {
            // The first toggle disconnects; the check mark clears without waiting.
            Menu("OnConnectDisconnect", null);
            Assert.False(Checked("m_connectionStatusItem"));
            // The service reports Running, so it is not started again and the monitor connects.
            Menu("OnConnectDisconnect", null);
            Assert.True(Checked("m_connectionStatusItem"));
        }

        [Fact]
        public void PasswordIsSetAndClearedFromTheMenu()
        {
            IOPCControl other = Server.Control(new Callback());
            // "secret" sets a password and the empty string then clears it; the second client sees
            // both changes through IsControlPassword.
            foreach (string password in new[] { "secret", "" })
            {
                Menu("OnPasswordProtectServer", dialog =>
                {
                    if (dialog.Text == "Set Server Password")
                    {
                        Field<TextBox>(dialog, "m_password").Text = password;
                        Field<TextBox>(dialog, "m_confirm").Text = password;
                        ServerConnectionTests.Click(dialog, "OK");
                    }
                    else
                        ServerConnectionTests.Click(dialog, "OK");
                });
                Assert.Equal(password != "", other.IsControlPassword());
            }
            Server.Close(other);
        }

        /// <summary>
        /// Closes the form created for this test.
        /// </summary>
        public void Dispose()
        {
            m_app.Dispose();
        }
    }
}
