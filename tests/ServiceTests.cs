/*
 * Tests the service's two WCF contracts directly. On the configuration side it covers sessions,
 * server settings, saving and the event list; on the control side, sessions and their start, pause
 * and stop notifications; and it checks a password that survives a service restart. Callback
 * records the notifications a duplex control channel delivers, implementing the callback contract
 * of both the referenced assembly and the one aliased as tool. Server builds net.tcp channels to
 * the two endpoints and aborts them afterwards. All tests share one running service from
 * ServiceFixture in the "Service" collection. Each therefore ends the sessions it opens and leaves
 * the service stopped with no password, which the next test's session start depends on.
 */
extern alias tool;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Xunit;
using ZalnoLio;

namespace Tests
{
    /// <summary>
    /// A client of the running service's WCF interface, through the contracts the client
    /// programs use.
    /// </summary>
    public class Callback : IOPCControlCallback, tool::ZalnoLio.IOPCControlCallback
    {
        /// <summary>
        /// Locked because WCF delivers notifications on its own threads while the test reads the
        /// list.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        public void NotifyStart() { lock (Calls) Calls.Add("Start"); }
        public void NotifyPause() { lock (Calls) Calls.Add("Pause"); }
        public void NotifyStop() { lock (Calls) Calls.Add("Stop"); }
        public void NotifyDisconnect() { lock (Calls) Calls.Add("Disconnect"); }

        public void WaitFor(params string[] calls)
        {
            // Waits up to 10 s, but only until the count reaches the expected length; then the
            // whole list must match in order. WaitFor("Start", "Stop") after a seen Start waits
            // for one more entry, which must be Stop.
            for (int i = 0; i < 100 && Calls.Count < calls.Length; ++i)
                Thread.Sleep(100);
            lock (Calls) Assert.Equal(calls, Calls.ToArray());
        }
    }

    public static class Server
    {
        public static IOPCConfiguration Configuration()
        {
            // A new channel per call; the binding has no security, so it must match the service's
            // endpoint binding.
            return new ChannelFactory<IOPCConfiguration>(new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:8251/ZalnoLio/Configuration").CreateChannel();
        }

        public static IOPCControl Control(Callback callback)
        {
            // The InstanceContext routes the service's callbacks to this Callback over the same
            // connection.
            return new DuplexChannelFactory<IOPCControl>(new InstanceContext(callback), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:8252/ZalnoLio/Control").CreateChannel();
        }

        /// <summary>
        /// Abort tears the channel down at once without a closing handshake; tests end their
        /// sessions explicitly first where the service must see it.
        /// </summary>
        public static void Close(object channel)
        {
            ((ICommunicationObject)channel).Abort();
        }
    }

    [Collection("Service")]
    public class ServiceTests
    {
        private readonly ServiceFixture m_service;

        public ServiceTests(ServiceFixture service)
        {
            m_service = service;
        }

        /// <summary>
        /// The file the service saves its configuration to, under its install folder.
        /// </summary>
        private string ConfigFile { get { return Path.Combine(m_service.InstallDir, "Configuration Files", "Configuration.xml"); } }

        [Fact]
        public void ConfigurationSessionSavesConfigurationWhenItEnds()
        {
            IOPCConfiguration config = Server.Configuration();
            Assert.True(config.StartConfigurationSession(null));
            // A second start on the same channel fails while the session is open.
            Assert.False(config.StartConfigurationSession(null));
            // Returns the previous name, which is used below to show that a change outside a
            // session is refused.
            string previous = config.ChangeServerName("Saved Server");
            config.EndConfigurationSession();
            // Saving follows EndConfigurationSession on the service's side, so the file is polled
            // for up to 5 s.
            for (int i = 0; i < 50 && !File.ReadAllText(ConfigFile).Contains("Saved Server"); ++i)
                Thread.Sleep(100);
            Assert.Contains("<server_name>Saved Server</server_name>", File.ReadAllText(ConfigFile));
            // Without a session the settings stay as they are.
            Assert.Null(config.ChangeServerName(previous));
            Server.Close(config);
        }

        [Fact]
        public void ServerSettingsChangeOnlyInASessionWhileStopped()
        {
            IOPCConfiguration config = Server.Configuration();
            Assert.True(config.StartConfigurationSession(null));
            string logPath = Path.Combine(m_service.Root, "tags");
            Assert.True(config.SetLogPath(logPath));
            Assert.True(config.SetLogRate(1500));
            Assert.True(config.SetMaxLogSize(2048));
            config.ChangeRefreshRate(700);
            // Each Change call returns the value it replaces: 700 set first, then 800 returns 700.
            Assert.Equal(700u, config.ChangeRefreshRate(800));
            config.ChangeOfflineRefreshRate(900);
            Assert.Equal('.', config.ChangeQualifier('/'));
            // Restored at once, because other tests address tags as "channel.radio.tag" with '.'.
            Assert.Equal('/', config.ChangeQualifier('.'));
            Assert.Equal(logPath, config.GetLogPath());
            Assert.Equal(1500u, config.GetLogRate());
            Assert.Equal(800u, config.GetRefreshRate());
            Assert.Equal(900u, config.GetOfflineRefreshRate());
            // Unlike ending the session, StoreConfiguration writes the file before returning, so
            // it is read without waiting.
            config.StoreConfiguration();
            string saved = File.ReadAllText(ConfigFile);
            Assert.Contains("<log_size>2048</log_size>", saved);
            Assert.Contains("<log_path>" + logPath + "</log_path>", saved);

            Callback callback = new Callback();
            IOPCControl control = Server.Control(callback);
            Assert.True(control.StartControlSession(null));
            control.Start();
            callback.WaitFor("Start");
            // While running, a rename returns null and SetLogRate false: settings change only
            // while stopped.
            Assert.Null(config.ChangeServerName("Running"));
            Assert.False(config.SetLogRate(1));
            // The stop comes before the session ends, leaving the service stopped for the next
            // test.
            control.Stop();
            callback.WaitFor("Start", "Stop");
            Server.Close(control);
            config.EndConfigurationSession();
            Server.Close(config);
        }
    

        [Fact]
        public void EventsAreCountedListedPagedAndCleared()
        {
            IOPCConfiguration config = Server.Configuration();
            Assert.True(config.StartConfigurationSession(null));
            // The count and the full list agree on whatever events earlier tests left.
            Assert.Equal(config.GetNumEvents(), config.GetEvents().Length);
            config.ClearEvents();
            Assert.Equal(0, config.GetNumEvents());

            DateTime threshold = DateTime.Now;
            // The pause makes the two events below later than threshold.
            Thread.Sleep(50);
            string status;
            // An unknown type fails and logs a configuration event naming the channel in quotes.
            Assert.False(config.AddChannel(out status, new ChannelData { name = "A", type = "NoSuchType", settings = new string[0] }));
            Assert.False(config.AddChannel(out status, new ChannelData { name = "B", type = "NoSuchType", settings = new string[0] }));
            int endIndex;
            // Over the events [A, B], starting at 1 with 5 returns [B] with endIndex 2, the
            // position after the last event returned.
            EventData[] page = config.GetSomeEvents(out endIndex, 1, 5);
            Assert.Equal(2, endIndex);
            Assert.Contains("\"B\"", Assert.Single(page).message);
            Assert.Equal(ZalnoLio1.EventLogCategory.CONFIGURATION, page[0].category);

            // The first event after the threshold counts, and paging starts from it.
            Assert.Equal(2, config.GetNumCurrentEvents(threshold));
            Assert.Equal(2, config.GetCurrentEvents(threshold).Length);
            // Starting at 0 with 1 returns [A] and endIndex 1.
            page = config.GetSomeCurrentEvents(out endIndex, threshold, 0, 1);
            Assert.Contains("\"A\"", Assert.Single(page).message);
            Assert.Equal(1, endIndex);
            Assert.Empty(config.GetCurrentEvents(DateTime.Now));
            config.EndConfigurationSession();
            Server.Close(config);
        }

        [Fact]
        public void ControlSessionsStartPauseStopAndAreNotified()
        {
            Callback first = new Callback(), second = new Callback(), outsider = new Callback();
            IOPCControl a = Server.Control(first), b = Server.Control(second), c = Server.Control(outsider);
            Assert.True(a.StartControlSession(null));
            // Separate channels may each hold a control session, but the same channel cannot start
            // a second one.
            Assert.True(b.StartControlSession(null));
            Assert.False(a.StartControlSession(null));
            // Without a session, Start is ignored and c gets no notifications.
            c.Start();
            Assert.Equal(ZalnoLio1.ServerState.STOPPED, c.GetCurrentState());

            a.Start();
            first.WaitFor("Start");
            // Any channel can query the state, even one that did not start the service.
            Assert.Equal(ZalnoLio1.ServerState.RUNNING, b.GetCurrentState());
            a.Pause();
            // NotifyState re-sends the current state to every session's callback, so both first
            // and second see Pause twice.
            b.NotifyState();
            second.WaitFor("Start", "Pause", "Pause");
            Assert.Equal(ZalnoLio1.ServerState.PAUSED, c.GetCurrentState());
            b.EndControlSession();
            b.GetCurrentState(); // one-way calls of a session are handled in order: the session has ended
            a.Stop();
            // After b ended its session, only first is told of Stop.
            first.WaitFor("Start", "Pause", "Pause", "Stop");
            a.Start();
            // CloseServer right after Start produces a Stop notification, so the test ends with
            // the service stopped.
            a.CloseServer();
            first.WaitFor("Start", "Pause", "Pause", "Stop", "Start", "Stop");
            // second's list never grew after its session ended.
            Assert.Equal(new[] { "Start", "Pause", "Pause" }, second.Calls.ToArray());
            Assert.Empty(outsider.Calls);
            Server.Close(a);
            Server.Close(b);
            Server.Close(c);
        }

        [Fact]
        public void PasswordIsSetKeptOverARestartAndCleared()
        {
            string dataFile = Path.Combine(m_service.InstallDir, "Server.dat");
            Callback callback = new Callback();
            IOPCControl control = Server.Control(callback);
            Assert.True(control.StartControlSession(null));
            // Setting the password writes it to Server.dat.
            control.SetServerPassword("secret");
            Assert.True(new FileInfo(dataFile).Length > 0);
            Server.Close(control);

            m_service.StopService();
            // The restart shows that the password is read back from the file.
            m_service.StartService();
            IOPCControl outsider = Server.Control(callback);
            Assert.True(outsider.IsControlPassword());
            Assert.False(outsider.StartControlSession("wrong"));
            // Without a session this does not clear the password: the configuration side still
            // reports one below.
            outsider.SetServerPassword(null);
            IOPCConfiguration config = Server.Configuration();
            Assert.True(config.IsConfigurationPassword());
            Assert.False(config.StartConfigurationSession("wrong"));
            // One password guards both contracts.
            Assert.True(config.StartConfigurationSession("secret"));
            config.EndConfigurationSession();

            control = Server.Control(callback);
            Assert.True(control.StartControlSession("secret"));
            // Cleared within a session, the password leaves Server.dat empty, so the other tests'
            // null password works again.
            control.SetServerPassword(null);
            Assert.False(control.IsControlPassword());
            Assert.Equal(0, new FileInfo(dataFile).Length);
            Server.Close(outsider);
            Server.Close(control);
            Server.Close(config);
        }
    }
}
