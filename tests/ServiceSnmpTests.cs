/*
 * Drives both SNMP channel types end to end. Each test adds channels and a radio inside a
 * configuration session and starts the service through the control contract. It then checks three
 * things: what an OPC client sees on the line protocol, what the test's own snmpd holds, and what
 * reaches the log files and the event list. The constructor opens the session and Dispose stops
 * the service, clears the configuration, ends the session and kills the agent, so every test hands
 * the shared service on empty and stopped. The helpers poll for up to 5 s because the service
 * updates values, logs and qualities on its own timers.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using SnmpSource;
using Xunit;
using ZalnoLio;

namespace Tests
{
    /// <summary>
    /// The SNMP channels IFHE and IBIHW through the running service, against the radio that
    /// stubs/snmpd plays (one snmpd per test), seen by an OPC client over the toolkit's line protocol.
    /// </summary>
    [Collection("Service")]
    public class ServiceSnmpTests : IDisposable
    {
        /// <summary>
        /// OID prefixes; a suffix such as "1.0" completes an OID for direct agent requests. For
        /// example, IF + "1.0" is the object the service lists as "Ifhe.R.Network ID".
        /// </summary>
        const string IF = "1.3.6.1.4.1.8072.9999.1.3.2.", IB = "1.3.6.1.4.1.8072.9999.2.1.";
        readonly ServiceFixture m_service;
        /// <summary>
        /// Each test instance starts its own snmpd on a fresh port through the SnmpTests
        /// constructor; the radio's contact info points at m_agent.m_port.
        /// </summary>
        readonly SnmpTests m_agent = new SnmpTests();
        /// <summary>
        /// A second configuration session fails while one is open, so every test must end the one
        /// the constructor starts or the next test's constructor assert fails.
        /// </summary>
        readonly IOPCConfiguration m_config = Server.Configuration();
        /// <summary>
        /// Records the service's notifications; Dispose expects exactly Start then Stop.
        /// </summary>
        readonly Callback m_callback = new Callback();
        /// <summary>
        /// Set only by Start, so null tells Dispose that the service was never started and needs no
        /// stop.
        /// </summary>
        IOPCControl m_control;

        public ServiceSnmpTests(ServiceFixture service)
        {
            m_service = service;
            // The null password only works while the service has none set; the password test
            // clears its password again for this reason.
            Assert.True(m_config.StartConfigurationSession(null));
        }

        public void Dispose()
        {
            if (m_control != null)
            {
                m_control.Stop();
                // WaitFor compares the whole notification list, so any extra notification since
                // Start fails the test here.
                m_callback.WaitFor("Start", "Stop");
                Server.Close(m_control);
            }
            // Configuration only changes while the service is stopped, so this must follow the
            // stop above; it removes the channels so the next test starts from none.
            Assert.True(m_config.ClearConfiguration());
            m_config.EndConfigurationSession();
            Server.Close(m_config);
            // Last, so the service has stopped polling before the agent goes away. A test that
            // already disposed the agent gets a second call here, which only waits on the exited
            // process.
            m_agent.Dispose();
        }

        /// <summary>
        /// Adds a channel of the type with its settings, radio "R" on snmpd and the tags.
        /// </summary>
        void Add(string channel, string type, string[] settings, string community, bool log, params string[] tags)
        {
            string status;
            string[] tagStats;
            // The service's status text is the assert message, so a failure shows its reason.
            Assert.True(m_config.AddChannel(out status, new ChannelData { name = channel, type = type, settings = settings }), status);
            // The radio is always "R" on loopback at this test's agent port, so OPC tag names read
            // "channel.R.tag". The community decides how the agent treats requests: "wrong" is
            // ignored, and "private" is needed for sets.
            Assert.True(m_config.AddRadio(out status, new RadioData { channel = channel, name = "R", contactInfo = new ServiceConfigurationIO.NodeContactInfo { ip = "127.0.0.1", port = m_agent.m_port, community = community } }));
            // One logging flag per tag, in the tags' order, all set to the same value; the per-tag
            // statuses are not checked.
            Assert.True(m_config.AddTags(out tagStats, channel, "R", tags, tags.Select(t => log).ToArray()));
        }

        void Start()
        {
            // The duplex channel delivers the service's notifications to m_callback.
            m_control = Server.Control(m_callback);
            // A control session is required: without one, Start leaves the service stopped.
            Assert.True(m_control.StartControlSession(null));
            m_control.Start();
            // Blocks up to 10 s until the service reports running, and fails if anything else was
            // notified first.
            m_callback.WaitFor("Start");
        }

        object Agent(string oid)
        {
            // Reads one object straight from snmpd with a v2 GET, bypassing the service, and
            // returns the typed value (int, string) so tests can confirm that the service's sets
            // arrived.
            return m_agent.Request(SnmpVersion.Version2, "public", EnumPduType.Get, 2000, SnmpVariable.CreateSnmpVariable(oid)).InnerVariables[0].Data;
        }

        /// <summary>
        /// One request of an OPC client (fields separated by TABs); LIST answers all its lines.
        /// </summary>
        static string Ask(params string[] request)
        {
            // One new TCP connection per request, to the port the fixture gave the service's OPC
            // listener.
            using (TcpClient client = new TcpClient("127.0.0.1", ServiceFixture.OpcPort))
            {
                // AutoFlush sends the line before the reader blocks; the writer closes with the
                // client.
                new StreamWriter(client.GetStream()) { AutoFlush = true }.Write(string.Join("\t", request) + "\n");
                StreamReader reader = new StreamReader(client.GetStream());
                // Any request but LIST answers in this one line, such as "OK" or "OK 0".
                string answer = reader.ReadLine();
                // For LIST, each line read in the body is appended by the iterator, "END"
                // included. Lines "a", "b", "END" give "a\nb\nEND", and an immediate "END" gives
                // just "END". If the stream ends, a trailing "\n" is appended.
                for (string line = answer; request[0] == "LIST" && line != "END" && line != null; answer += "\n" + line)
                    line = reader.ReadLine();
                return answer;
            }
        }

        /// <summary>
        /// Waits up to 5 s for an OPC client to list the tag with "value TAB quality".
        /// </summary>
        static void AssertListed(string tag, string expected)
        {
            string found = null;
            // Retries every 100 ms for up to 50 rounds. It keeps what lies between the tag name
            // and the line's last TAB, so "Ifhe.R.Network ID\t1234\t192\tx" yields "1234\t192".
            // Single throws at once if the tag is missing or listed twice, ending the wait without
            // a retry.
            for (int i = 0; i < 50 && found != expected; ++i, Thread.Sleep(100))
                found = Ask("LIST").Split('\n').Where(l => l.StartsWith(tag + "\t")).Select(l => l.Substring(tag.Length + 1, l.LastIndexOf('\t') - tag.Length - 1)).Single();
            Assert.Equal(expected, found);
        }

        /// <summary>
        /// Waits up to 5 s for the text in the files of the fixture's folder that match the pattern.
        /// </summary>
        void AssertLogged(string pattern, string text)
        {
            string logged = "";
            for (int i = 0; i < 50 && !logged.Contains(text); ++i, Thread.Sleep(100))
                logged = string.Concat(Directory.GetFiles(m_service.Root, pattern).Select(File.ReadAllText));
            Assert.Contains(text, logged);
        }

        [Fact]
        public void ChannelsTakeTheirSettingsAndValidateRadiosWithTheAgentsValues()
        {
            string status;
            // Connect rejects "version3", so AddChannel fails with the message below and adds
            // nothing.
            Assert.False(m_config.AddChannel(out status, new ChannelData { name = "Bad", type = "RLX_IFHE", settings = new[] { "false", "version3" } }));
            Assert.Equal("Could not connect to channel Bad of type RLX_IFHE", status);
            // The settings are a logging flag (followed by the log path when it is "true"), the
            // SNMP version and an optional timeout in ms.
            Add("Ifhe", "RLX_IFHE", new[] { "false", "version2", "2000" }, "public", false, "Network ID", "MAC Address", "Reset Statistics");
            Add("Ib", "RLXIB_IHW", new[] { "false", "version1" }, "public", false, "Radio Name", "Uptime");
            bool[] tagStatus;
            object[] values;
            // SendARP finds no MAC address for 127.0.0.1: the code's message box throws in the
            // service, which has no desktop, and the tag is bad.
            Assert.True(m_config.ValidateRadio(out tagStatus, out values, "Ifhe", "R"));
            // Values come in tag order: Network ID as the agent's int, MAC Address empty with a
            // false status, and null with a true status for the command tag Reset Statistics.
            Assert.Equal(new object[] { 1234, "", null }, values);
            Assert.Equal(new[] { true, false, true }, tagStatus);
            Assert.True(m_config.ValidateRadio(out tagStatus, out values, "Ib", "R"));
            // Uptime arrives as an unsigned value; the radio name comes from the agent's stub
            // configuration.
            Assert.Equal(new object[] { "IBIHW radio", 7200u }, values);
            Assert.Equal(new[] { true, true }, tagStatus);
        }

        [Fact]
        public void StartPresentsTheTagsAndPollsWhatClientsSubscribe()
        {
            // Each channel type runs once on v1 and once on v2, here and in the tests below.
            Add("Ifhe", "RLX_IFHE", new[] { "false", "version1" }, "public", false, "Network ID");
            Add("Ib", "RLXIB_IHW", new[] { "false", "version2", "2000" }, "public", false, "Radio Name");
            Start();
            // Before any subscription the tag is listed with 0 and quality 64.
            AssertListed("Ifhe.R.Network ID", "0\t64");
            Assert.Equal("OK", Ask("SUBSCRIBE", "Ifhe.R.Network ID", "200"));
            Assert.Equal("OK", Ask("SUBSCRIBE", "Ib.R.Radio Name", "200"));
            // Once subscribed, the agent's 1234 shows with quality 192.
            AssertListed("Ifhe.R.Network ID", "1234\t192");
            // Changes both objects behind the service's back in one SET through "private"; the new
            // values must show up, so the service keeps polling rather than keeping its first
            // read.
            m_agent.Request(SnmpVersion.Version2, "private", EnumPduType.Set, 2000, SnmpVariable.CreateSnmpVariable(IF + "1.0", 777, SnmpVarType.Integer), SnmpVariable.CreateSnmpVariable(IB + "3.0", "Changed", SnmpVarType.OctetString));
            AssertListed("Ifhe.R.Network ID", "777\t192");
            AssertListed("Ib.R.Radio Name", "Changed\t192");
        }

        [Fact]
        public void LoggedTagsAndTheChannelsSnmpTrafficGoToTheirFiles()
        {
            // Both paths lie under the fixture root, where AssertLogged searches; tagLog is a
            // prefix, and the service writes files matching "snmptags_*.log".
            string snmpLog = Path.Combine(m_service.Root, "snmp.log"), tagLog = Path.Combine(m_service.Root, "snmptags");
            Add("Ifhe", "RLX_IFHE", new[] { "true", snmpLog, "version1", "2000" }, "public", true, "Network ID");
            Add("Ib", "RLXIB_IHW", new[] { "false", "version2" }, "public", true, "Radio Name");
            // Log path and rate must be set in the session before Start, because settings only
            // change while the service is stopped.
            Assert.True(m_config.SetLogPath(tagLog));
            Assert.True(m_config.SetLogRate(200));
            Start();
            // The channel's traffic log records each response with agent port, version, community,
            // OID and value; no client subscribed, so logged tags are polled anyway.
            AssertLogged("snmp.log", "Response from 127.0.0.1:" + m_agent.m_port + ": Response Version1 community \"public\", " + IF + "1.0 = 1234");
            AssertLogged("snmptags_*.log", ": Ifhe.R.Network ID = 1234");
            // The Ib channel's traffic log is off, yet its tag still reaches the tag log: the two
            // logs are independent.
            AssertLogged("snmptags_*.log", ": Ib.R.Radio Name = IBIHW radio");
        }

        [Fact]
        public void ClientWritesGoToTheAgentAsSnmpSets()
        {
            // Writes go to the agent as SETs, which the agent refuses through "public", so both
            // radios use "private".
            Add("Ifhe", "RLX_IFHE", new[] { "false", "version2" }, "private", false, "Network ID");
            Add("Ib", "RLXIB_IHW", new[] { "false", "version2" }, "private", false, "Radio Name");
            Start();
            // The value arrives as text and reaches the agent in the tag's type: 4321 as an int,
            // "Tower 2" as a string.
            Assert.Equal("OK 0", Ask("WRITE", "Ifhe.R.Network ID", "4321"));
            Assert.Equal("OK 0", Ask("WRITE", "Ib.R.Radio Name", "Tower 2"));
            Assert.Equal(new object[] { 4321, "Tower 2" }, new[] { Agent(IF + "1.0"), Agent(IB + "3.0") });
            AssertListed("Ifhe.R.Network ID", "4321\t192");
        }

        [Fact]
        public void WritingOneToACommandRunsIt()
        {
            Add("Ifhe", "RLX_IFHE", new[] { "false", "version2" }, "private", false, "Reset Statistics");
            Add("Ib", "RLXIB_IHW", new[] { "false", "version1" }, "private", false, "Restart Link");
            Start();
            Assert.Equal("OK 0", Ask("WRITE", "Ifhe.R.Reset Statistics", "1"));
            Assert.Equal("OK 0", Ask("WRITE", "Ib.R.Restart Link", "1"));
            // After a 1 is written, the agent objects behind the two commands hold 1.
            Assert.Equal(new object[] { 1, 1 }, new[] { Agent(IF + "9.0"), Agent(IB + "7.0") });
            // 0: the command worked.
            AssertListed("Ib.R.Restart Link", "0\t192");
        }

        [Fact]
        public void WrongCommunityAndStoppedAgentGiveBadQualityAndWarnings()
        {
            // The 300 ms timeout keeps failures quick. The agent ignores the wrong community, so
            // Ifhe never gets an answer; Ib uses the right one and reads once before the agent
            // stops.
            Add("Ifhe", "RLX_IFHE", new[] { "false", "version2", "300" }, "wrong", false, "Network ID");
            Add("Ib", "RLXIB_IHW", new[] { "false", "version2", "300" }, "public", false, "Radio Name");
            Start();
            Ask("SUBSCRIBE", "Ifhe.R.Network ID", "200");
            Ask("SUBSCRIBE", "Ib.R.Radio Name", "200");
            // Waiting for a real value first makes the agent's string Ib's last known value.
            AssertListed("Ib.R.Radio Name", "IBIHW radio\t192");
            m_agent.Dispose();
            // Bad quality, last known value.
            AssertListed("Ifhe.R.Network ID", "0\t20");
            AssertListed("Ib.R.Radio Name", "IBIHW radio\t20");
            Thread.Sleep(300); // the channel logs its warning after it updates the qualities
            string[] events = m_config.GetEvents().Select(e => e.message).ToArray();
            // The message carries the agent's port and the 300 ms from the settings. The Ifhe
            // failure is a timeout, while the Ib one is a refused connection after the agent
            // stopped.
            Assert.Contains("IFHE Channel: Failed to connect to channel. Check power supply to radio and configuration settings. Additional information: No response from 127.0.0.1:" + m_agent.m_port + " within 300 ms.", events);
            Assert.Contains("IBIHW Channel: Communication with radio failed! Cause: Connection refused", events);
            // Lists each failed tag name followed by "\n".
            Assert.Contains("The following tags had errors while communicating over channel Ib: \nRadio Name\n", events);
        }
    }
}
