/*
 * Drives the configuration tool's ServerConnection and its dialogs against the running service
 * shared by the "Service" collection. The constructor gives each test a fresh connection and
 * asserts that it connected, and each test disconnects at its end so the service's sessions are
 * free for the next one. Reflection helpers read private fields and call private handlers of the
 * tool's forms. Answer answers the modal dialogs from a WinForms timer so that blocking ShowDialog
 * calls return. Saved reads the configuration file that the service writes under the fixture's
 * install directory.
 */
extern alias tool;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using tool::PelteFen;
using tool::RalreTo_Common;
using tool::ServiceConfigurationIO;
using tool::ZalnoLio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The configuration tool's server calls, through its ServerConnection and the endpoints of its
    /// configuration file (the test assembly's), against the running service.
    /// </summary>
    [Collection("Service")]
    public class ServerConnectionTests
    {
        /// <summary>
        /// Shared fixture of the collection; supplies InstallDir for the saved configuration and
        /// Root for log paths.
        /// </summary>
        private readonly ServiceFixture m_service;
        /// <summary>
        /// Both connections a test makes report here; the tests pass WaitFor the whole sequence
        /// received so far, e.g. Stop then Start.
        /// </summary>
        private readonly Callback m_callback = new Callback();
        private readonly ServerConnection m_server;
        /// <summary>
        /// Receives the status text of calls that return one; no test inspects it.
        /// </summary>
        private string m_status;

        public ServerConnectionTests(ServiceFixture service)
        {
            m_service = service;
            m_server = new ServerConnection(m_callback);
            // Asserted here so every test starts connected; tests that need the tool or a second
            // connection disconnect this one first.
            Assert.True(m_server.Connect());
        }

        /// <summary>
        /// Builds a radio on the loopback address; the port picks the simulated radio, e.g. 47203
        /// or 47205.
        /// </summary>
        private static RadioData Radio(string channel, string name, int port)
        {
            return new RadioData { channel = channel, name = name, contactInfo = new NodeContactInfo { ip = "127.0.0.1", port = port } };
        }

        private string Saved()
        {
            // The service writes its saved configuration here; ConnectGetsTheState polls this file
            // because saving finishes after Disconnect returns.
            return File.ReadAllText(Path.Combine(m_service.InstallDir, "Configuration Files", "Configuration.xml"));
        }

        internal static T Field<T>(object owner, string name)
        {
            // GetField with NonPublic | Instance finds only fields declared on the runtime type;
            // an unknown name returns null, and GetValue then throws NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        internal static Control Find(Control parent, Func<Control, bool> match)
        {
            // Depth-first and lazy: the first child that matches, or that has a match in its
            // subtree, wins, so a deep match in an earlier child beats a matching later sibling;
            // null when nothing matches.
            return parent.Controls.Cast<Control>().Select(c => match(c) ? c : Find(c, match)).FirstOrDefault(c => c != null);
        }

        /// <summary>
        /// Runs show; each modal form it opens is handed to answer once shown. Forms still open
        /// after 30 s are closed and the test fails.
        /// </summary>
        internal static void Answer(Action show, Action<Form> answer)
        {
            // Set once before show runs, so the 30 s limit covers the whole call and not each
            // dialog separately.
            DateTime deadline = DateTime.Now.AddSeconds(30);
            bool late = false;
            // A Forms timer ticks through the UI thread's message loop, which a modal ShowDialog
            // keeps pumping, so ticks arrive while show is blocked.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            // Remembers the forms already answered, so a form that stays open over several ticks
            // is answered only once.
            System.Collections.Generic.HashSet<Form> answered = new System.Collections.Generic.HashSet<Form>();
            timer.Tick += (s, e) =>
            {
                // ToArray takes a snapshot, because closing a form changes Application.OpenForms
                // during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray())
                    if (DateTime.Now > deadline)
                    {
                        late = true;
                        // Past the deadline, every modal form still open is closed rather than
                        // answered, so that show can return; late then fails the assertion below.
                        f.Close();
                    }
                    else if (answered.Add(f))
                        f.BeginInvoke(new Action(() => answer(f)));
            };
            timer.Start();
            try { show(); }
            finally { timer.Dispose(); }
            Assert.False(late, "a dialog was left open");
        }

        internal static void Click(Form dialog, string button)
        {
            ((Button)Find(dialog, c => c is Button && c.Text.Replace("&", "") == button)).PerformClick();
        }

        [Fact]
        public void RemoteConnectionKeepsItsServerThroughResetsAndACallThatKeepsFailingEnds()
        {
            // A second connection, made through the remote path, whose dialog asks for a host
            // name.
            ServerConnection remote = new ServerConnection(m_callback);
            Answer(() => Assert.True(remote.ConnectRemote()), dlg =>
            {
                // Types the host into the first text box in the dialog and confirms it with OK.
                Find(dlg, c => c is TextBox).Text = "localhost";
                Click(dlg, "OK");
            });
            // A message past the service's size limit fails each time the call is made again.
            Task<Exception> call = Task.Run(() =>
            {
                try { remote.Server_AddChannel(new ChannelData { name = new string('C', 100000), type = "RLX_FHE", settings = new string[0] }, out m_status); }
                catch (Exception ex) { return ex; }
                return null;
            });
            // The call must end within 60 s, and must end with a CommunicationException rather
            // than with no exception.
            Assert.True(call.Wait(TimeSpan.FromSeconds(60)), "the call is still being retried");
            Assert.IsAssignableFrom<CommunicationException>(call.Result);
            // Even after the failed retries, both private clients still point at localhost, the
            // host entered in the dialog.
            Assert.Equal("localhost", Field<OPCConfigurationClient>(remote, "m_configureServer").Endpoint.Address.Uri.Host);
            Assert.Equal("localhost", Field<OPCControlClient>(remote, "m_server").Endpoint.Address.Uri.Host);
            remote.Disconnect();
            m_server.Disconnect();
        }

        [Fact]
        public void ViewDialogIsShownAndRepaintsWhenItsServerCallsFail()
        {
            // Disconnecting first makes every server call that the dialog makes fail.
            m_server.Disconnect();
            ViewConfigDlg dlg = new ViewConfigDlg(m_server);
            TreeView tree = Field<TreeView>(dlg, "m_configurationViewer");
            bool shown = false, repaints = false;
            dlg.Shown += (s, e) =>
            {
                shown = true;
                // Deferred with BeginInvoke so these steps run inside the dialog's own modal loop
                // after Shown has returned.
                dlg.BeginInvoke(new Action(() =>
                {
                    tree.Nodes.Add("C").Nodes.Add("R");
                    Click(dlg, "Validate");
                    // A new node that is visible shows the tree still lays out after the failed
                    // Validate call.
                    repaints = tree.Nodes.Add("D").IsVisible;
                    dlg.Close();
                }));
            };
            Answer(() => dlg.ShowDialog(), f =>
            {
                // The view dialog is itself modal and visible, so Answer also hands it over; only
                // the dialogs it opens get No.
                if (f != dlg)
                    Click(f, "No");
            });
            Assert.True(shown);
            Assert.True(repaints);
        }

        internal static void Call(object owner, string method, params object[] args)
        {
            // DeclaredOnly limits the search to handlers declared on the form's own type; a name
            // that is not found makes Invoke throw NullReferenceException.
            owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).Invoke(owner, args);
        }

        [Fact]
        public void ToolListsEachEventOnceWhenItRefreshes()
        {
            // Cleared first so the event count reflects only this test.
            m_server.Server_ClearEvents();
            // 50 events: the last page of the tool's fetch is empty.
            for (int i = 0; i < 50; ++i)
                Assert.False(m_server.Server_AddChannel(new ChannelData { name = "X", type = "NoSuchType", settings = new string[0] }, out m_status));
            // Frees the sessions so the tool's own local connection can open them.
            m_server.Disconnect();
            ConfigApp app = null;
            Answer(() => app = new ConfigApp(), f => f.Close());
            ListView events = Field<ListView>(app, "m_eventViewer");
            // Connecting fills the event list; any dialog it shows is closed.
            Answer(() => Call(app, "OnConnectLocal", null, EventArgs.Empty), f => f.Close());
            Assert.Equal(50, events.Items.Count);
            // A refresh must not append the same events again, so the count stays at 50.
            Call(app, "OnRefreshEvents", null, EventArgs.Empty);
            Assert.Equal(50, events.Items.Count);
            Call(app, "OnDisconnect", null, EventArgs.Empty);
        }

        [Fact]
        public void ConnectGetsTheStateAndDisconnectEndsBothSessions()
        {
            // Connecting alone should report the stopped state as the first notification.
            m_callback.WaitFor("Stop");
            m_server.Server_ChangeRefreshRate(4321);
            Assert.Equal(4321u, m_server.Server_GetRefreshRate());
            m_server.Disconnect();
            // Ending the configuration session saves the configuration.
            for (int i = 0; i < 50 && !Saved().Contains("<refresh_rate>4321<"); ++i)
                Thread.Sleep(100);
            Assert.Contains("<refresh_rate>4321<", Saved());
        }

        [Fact]
        public void ChannelsRadiosAndTagsAreAddedChangedLoggedAndRemoved()
        {
            Assert.True(m_server.Server_AddChannel(new ChannelData { name = "C", type = "RLX_FHE", settings = new[] { "1000" } }, out m_status));
            Assert.True(m_server.Server_AddRadio(Radio("C", "R", 47203), out m_status));
            Assert.Contains(m_server.Server_GetAvailableTags("C", "R"), t => t.name == "RSSI");
            string[] results;
            // Neither tag is logged, because new bool[2] is all false.
            Assert.True(m_server.Server_AddTags("C", "R", new[] { "TxPower", "RSSI" }, new bool[2], out results));
            Assert.True(m_server.Server_ModifyChannel("C", new ChannelData { name = "C", type = "RLX_FHE", settings = new[] { "1500" } }));
            // Renames R to R2 and moves it to port 47204; later calls must use the new name.
            Assert.True(m_server.Server_ModifyRadio("C", "R", Radio("C", "R2", 47204)));
            Assert.True(m_server.Server_SetLogTag(new TagData { channel = "C", radio = "R2", name = "RSSI", type = "Int32", log = true }));
            // Only RSSI remains, logged through SetLogTag, which the Single and log checks below
            // depend on.
            Assert.True(m_server.Server_RemoveTags("C", "R2", new[] { "TxPower" }));

            Assert.Equal(new[] { "1500" }, Assert.Single(m_server.Server_GetChannels()).settings);
            Assert.Equal(47204, Assert.Single(m_server.Server_GetRadios("C")).contactInfo.port);
            Assert.True(Assert.Single(m_server.Server_GetTags("C", "R2")).log);
            Assert.True(m_server.Server_RemoveRadio("C", "R2"));
            Assert.True(m_server.Server_RemoveChannel("C"));
            Assert.Empty(m_server.Server_GetChannels());
            m_server.Disconnect();
        }

        [Fact]
        public void LoadedConfigurationIsValidatedAgainstTheRadioAndSerialized()
        {
            // Starts a simulated FHE radio on port 47205 so that ValidateRadio has something to
            // reach.
            RadioSim.Program.Start(new[] { "fhe:47205" });
            Assert.True(m_server.Server_ClearConfiguration());
            Assert.True(m_server.Server_SetLogPath(Path.Combine(m_service.Root, "DataLog")));
            Assert.True(m_server.Server_SetLogRate(2500));
            Assert.True(m_server.Server_AddChannel(new ChannelData { name = "C", type = "RLX_FHE", settings = new[] { "1000" } }, out m_status));
            Assert.True(m_server.Server_AddRadio(Radio("C", "R", 47205), out m_status));
            Assert.True(m_server.Server_AddTag(new TagData { channel = "C", radio = "R", name = "TxPower" }, out m_status));
            // An unknown tag name is refused.
            Assert.False(m_server.Server_AddTag(new TagData { channel = "C", radio = "R", name = "NoSuchTag" }, out m_status));

            bool[] read;
            object[] values;
            Assert.True(m_server.Server_ValidateRadio(out read, out values, "C", "R"));
            // Holds the value of the one configured tag, TxPower, as read from the simulated
            // radio.
            Assert.Equal(new object[] { 30 }, values);
            m_server.Server_SaveConfiguration();
            Assert.Contains("<tag name=\"TxPower\"", Saved());
            Assert.Equal(2500u, m_server.Server_GetLogRate());
            // Cleared again so the next test starts with an empty configuration.
            Assert.True(m_server.Server_ClearConfiguration());
            m_server.Disconnect();
        }

        [Fact]
        public void ServerStartsPausesAndStopsAndKeepsItsConfigurationWhileRunning()
        {
            m_server.Server_Start();
            // Stop from connecting, then Start.
            m_callback.WaitFor("Stop", "Start");
            // Clearing is refused while the server runs.
            Assert.False(m_server.Server_ClearConfiguration());
            m_server.Server_Pause();
            m_server.Server_Stop();
            m_callback.WaitFor("Stop", "Start", "Pause", "Stop");
            m_server.Disconnect();
        }

        [Fact]
        public void EventsAreFetchedFromTheLastOneSeenAndCleared()
        {
            int end;
            m_server.Server_ClearEvents();
            Assert.False(m_server.Server_AddChannel(new ChannelData { name = "X", type = "NoSuchType", settings = new string[0] }, out m_status));
            EventData last = Assert.Single(m_server.Server_GetSomeEvents(out end, 0, 50));
            // Asking for events after the last one's time gives none, so that time itself is
            // excluded.
            Assert.Empty(m_server.Server_GetSomeCurrentEvents(out end, last.time, 0, 50));
            m_server.Server_ClearEvents();
            Assert.Empty(m_server.Server_GetSomeEvents(out end, 0, 50));
            m_server.Disconnect();
        }
    }
}
