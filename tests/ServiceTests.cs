using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Threading;
using Xunit;
using ZalnoLio;
using ZalnoLio1;

namespace Tests
{
    /// <summary>
    /// A client of the running service's WCF interface, through the contracts the client
    /// programs use.
    /// </summary>
    public class Callback : IOPCControlCallback
    {
        public readonly List<string> Calls = new List<string>();
        public void NotifyStart() { lock (Calls) Calls.Add("Start"); }
        public void NotifyPause() { lock (Calls) Calls.Add("Pause"); }
        public void NotifyStop() { lock (Calls) Calls.Add("Stop"); }
        public void NotifyDisconnect() { lock (Calls) Calls.Add("Disconnect"); }

        public void WaitFor(params string[] calls)
        {
            for (int i = 0; i < 100 && Calls.Count < calls.Length; ++i)
                Thread.Sleep(100);
            lock (Calls) Assert.Equal(calls, Calls.ToArray());
        }
    }

    public static class Server
    {
        public static IOPCConfiguration Configuration()
        {
            return new ChannelFactory<IOPCConfiguration>(new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:8251/ZalnoLio/Configuration").CreateChannel();
        }

        public static IOPCControl Control(Callback callback)
        {
            return new DuplexChannelFactory<IOPCControl>(new InstanceContext(callback), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:8252/ZalnoLio/Control").CreateChannel();
        }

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

        private string ConfigFile { get { return Path.Combine(m_service.InstallDir, "Configuration Files", "Configuration.xml"); } }

        [Fact]
        public void ConfigurationSessionSavesConfigurationWhenItEnds()
        {
            IOPCConfiguration config = Server.Configuration();
            Assert.True(config.StartConfigurationSession(null));
            Assert.False(config.StartConfigurationSession(null));
            string previous = config.ChangeServerName("Saved Server");
            config.EndConfigurationSession();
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
            Assert.Equal(700u, config.ChangeRefreshRate(800));
            config.ChangeOfflineRefreshRate(900);
            Assert.Equal('.', config.ChangeQualifier('/'));
            Assert.Equal('/', config.ChangeQualifier('.'));
            Assert.Equal(logPath, config.GetLogPath());
            Assert.Equal(1500u, config.GetLogRate());
            Assert.Equal(800u, config.GetRefreshRate());
            Assert.Equal(900u, config.GetOfflineRefreshRate());
            config.StoreConfiguration();
            string saved = File.ReadAllText(ConfigFile);
            Assert.Contains("<log_size>2048</log_size>", saved);
            Assert.Contains("<log_path>" + logPath + "</log_path>", saved);

            Callback callback = new Callback();
            IOPCControl control = Server.Control(callback);
            Assert.True(control.StartControlSession(null));
            control.Start();
            callback.WaitFor("Start");
            Assert.Null(config.ChangeServerName("Running"));
            Assert.False(config.SetLogRate(1));
            control.Stop();
            callback.WaitFor("Start", "Stop");
            Server.Close(control);
            config.EndConfigurationSession();
            Server.Close(config);
        }
    }
}
