/*
 * Tests the SNMP client library and both channel plug-ins against a real snmpd started with the
 * stub configuration for each test instance, on a port no other instance uses. The constructor
 * waits until the agent answers an empty GET, and Dispose kills it; tests call Dispose early to
 * see what the client and plug-ins do against a stopped agent. Plug-ins load from their XML
 * channel definitions through ConfigIO and run only by reflection, through the functions the
 * service calls: connect, batch_transmit, batch_status and transmit_command. The helpers pair each
 * tag's command with its read or write function, filling placeholders and response slots the way
 * the service does. ServiceSnmpTests reuses the agent's lifecycle, m_port and Request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ConfigurationIO;
using SnmpSource;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SnmpSource and the SNMP plug-ins against the radio that stubs/snmpd plays; each test starts
    /// its own snmpd, so values a test sets don't reach the next.
    /// </summary>
    public class SnmpTests : IDisposable
    {
        /// <summary>
        /// Paths of the channel definitions, relative to Root.
        /// </summary>
        const string IFHE = "RLX_IFHE/Configuration Files/RLX_IFHE.xml";
        const string IBIHW = "RLXIB_IHW/Configuration Files/RLXIB_IHW.xml";
        const string IB = "1.3.6.1.4.1.8072.9999.2.1.";
        /// <summary>
        /// Interlocked.Increment hands every instance the next port from 47301, even when instances
        /// are created in parallel, so concurrently running agents never share a port.
        /// </summary>
        static int s_port = 47300;
        /// <summary>
        /// Two levels above the test binaries; it is snmpd's working directory, so the relative -c
        /// path resolves from it.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
        internal readonly int m_port = Interlocked.Increment(ref s_port);
        readonly Process m_snmpd;

        public SnmpTests()
        {
            // -f keeps snmpd in the foreground, so m_snmpd is the daemon itself and Kill stops it.
            // -C reads only the file given by -c, and the agent listens only on loopback at
            // m_port.
            m_snmpd = Process.Start(new ProcessStartInfo("/usr/sbin/snmpd", "-f -Ln -C -I -smux -c stubs/snmpd/snmpd.conf udp:127.0.0.1:" + m_port) { UseShellExecute = false, WorkingDirectory = Root });
            // Up to 50 empty GETs with a 100 ms timeout, each failure followed by a 100 ms sleep:
            // roughly 10 s at most. If the agent never answers, the constructor still returns, and
            // the first real request fails.
            for (int i = 0; i < 50; ++i)
            {
                try { Request(SnmpVersion.Version2, "public", EnumPduType.Get, 100); return; }
                catch (Exception) { Thread.Sleep(100); }
            }
        }

        public void Dispose()
        {
            // After an early Dispose the process has exited, so a second call skips Kill and
            // WaitForExit returns at once.
            if (!m_snmpd.HasExited)
                m_snmpd.Kill();
            m_snmpd.WaitForExit();
        }

        internal SnmpPdu Request(SnmpVersion version, string community, EnumPduType type, int timeout, params SnmpVariable[] variables)
        {
            // Variables go into the PDU in the order given, which is the order the answers are
            // checked in.
            SnmpPdu pdu = new SnmpPdu { Version = version, Community = community, PduType = type };
            foreach (SnmpVariable variable in variables)
                pdu.AddRequestVariables(variable);
            // A new session per call; SyncRequest blocks for up to timeout ms, throwing
            // TimeoutException without an answer and SocketException once the agent is gone.
            return new SnmpSession { Timeout = timeout }.SyncRequest("127.0.0.1", m_port, pdu);
        }

        [Fact]
        public void GetAndSetAnswerInRequestOrderWithTypedValuesInBothVersions()
        {
            foreach (SnmpVersion version in new[] { SnmpVersion.Version1, SnmpVersion.Version2 })
            {
                // v1 writes a negative value and v2 writes 300, so signed integers round-trip and
                // each pass sees a value differing from the previous one.
                int channel = version == SnmpVersion.Version1 ? -7 : 300;
                SnmpPdu set = Request(version, "private", EnumPduType.SetRequest, 2000,
                    SnmpVariable.CreateSnmpVariable(IB + "2.0", channel, SnmpVarType.Integer),
                    SnmpVariable.CreateSnmpVariable(IB + "3.0", "Tower " + version, SnmpVarType.OctetString));
                Assert.Equal(new[] { IB + "2.0", IB + "3.0" }, set.InnerVariables.Select(v => v.OID));

                // The OIDs are asked out of order, and the answers follow the request order with
                // typed Data: string, uint, int, int.
                SnmpVariableCollection get = Request(version, "public", EnumPduType.GetRequest, 2000,
                    new[] { "3.0", "5.0", "2.0", "1.0", "4.0" }.Select(o => SnmpVariable.CreateSnmpVariable(IB + o)).ToArray()).InnerVariables;
                Assert.Equal(new object[] { "Tower " + version, 720000u, channel, 190 }, get.Take(4).Select(v => v.Data));
                // The fifth object is an octet string, compared as raw bytes through BinData.
                Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, get[4].BinData);
                Assert.Equal(IB + "1.0", get[3].OID);

                // The empty GET (reachability probe) gets an empty answer; a SET through the read-only
                // community is refused; an unknown OID is unanswered (v1: the whole request fails).
                Assert.Empty(Request(version, "public", EnumPduType.Get, 2000).InnerVariables);
                // A refused SET answers a variable with an empty OID.
                Assert.Equal("", Request(version, "public", EnumPduType.Set, 2000, SnmpVariable.CreateSnmpVariable(IB + "2.0", 1, SnmpVarType.Integer)).InnerVariables[0].OID);
                // With one unknown OID, v1 empties both answers, while v2 empties only the unknown
                // one.
                Assert.Equal(version == SnmpVersion.Version1 ? new[] { "", "" } : new[] { "", IB + "2.0" },
                    Request(version, "public", EnumPduType.Get, 2000, SnmpVariable.CreateSnmpVariable(IB + "9.0"), SnmpVariable.CreateSnmpVariable(IB + "2.0")).InnerVariables.Select(v => v.OID));
            }
        }

        [Fact]
        public void SyncRequestThrowsOnTimeoutAndOnStoppedAgent()
        {
            // The agent ignores the wrong community, so the request waits out its 300 ms.
            Assert.Throws<TimeoutException>(() => Request(SnmpVersion.Version2, "wrong", EnumPduType.Get, 300));
            Dispose();
            // Against the closed port the request throws SocketException rather than waiting out
            // the timeout.
            Assert.Throws<SocketException>(() => Request(SnmpVersion.Version1, "public", EnumPduType.Get, 2000));
        }

        [Fact]
        public void IfheReadsEveryTagWritesAndRunsItsCommand()
        {
            // A temporary file for the channel's traffic log; the settings are "true", the log
            // path, the version and a timeout.
            string log = Path.GetTempFileName();
            // "Version2" with a capital V is accepted as well as "version2".
            CreateChannelParameters ch = Load(IFHE, "true", log, "Version2", "2000");
            // Octet values come back as hex pairs joined by " . ", as Hop Pattern shows; numeric
            // tags keep their types (int, double, uint).
            Assert.Equal(new Dictionary<string, object> {
                { "Link Rate", "1.1M" }, { "Flow Control", "Hardware" }, { "Data Format", "8E1" }, { "RF Output Power", "30dBm" },
                { "Channel Mode", "RS485" }, { "Operation Mode", "Remote" }, { "Network Type", "Point to Point" },
                { "Factory COM1 Baud Rate", "115200" }, { "Hop Pattern", "0A . FF . 12" },
                { "Temperature", "41°C" }, { "Baud Rate", 115200 }, { "COM1 Baud Rate", 9600 }, { "Network ID", 1234 }, { "RSSI", -67 },
                { "Error Count", 0x0201 + 3 }, { "Supply Voltage", 12.5 }, { "Uptime", 3600u } }, ReadAll(ch, Radio("private")));

            // The write goes through "private" and is read back with a fresh GET.
            Assert.True(Write(ch, "Network ID", 4321, Radio("private")));
            Assert.Equal(4321, Read(ch, "Network ID", Radio("private")));
            // The command's read-back value after it ran.
            Assert.Equal(1, RunCommand(ch, Radio("private")));
            Assert.Contains("Response from 127.0.0.1:" + m_port, File.ReadAllText(log));
            File.Delete(log);
        }

        [Fact]
        public void IbihwReadsEveryTagWritesAndRunsItsCommand()
        {
            // v1 without a timeout setting.
            CreateChannelParameters ch = Load(IBIHW, "false", "version1");
            Assert.Equal(new Dictionary<string, object> {
                { "RSSI", -66 }, { "RF Channel", 5 }, { "Radio Name", "IBIHW radio" }, { "Firmware Checksum", "DE . AD . BE . EF" },
                { "Uptime", 7200u }, { "Packet Errors", 0x0010 + 2 } }, ReadAll(ch, Radio("private")));

            Assert.True(Write(ch, "Radio Name", "Tower 2", Radio("private")));
            Assert.Equal("Tower 2", Read(ch, "Radio Name", Radio("private")));
            Assert.Equal(1, RunCommand(ch, Radio("private")));
        }

        [Fact]
        public void WrongCommunityReadOnlyCommunityAndStoppedAgentFail()
        {
            // A 500 ms timeout keeps the timeout cases quick.
            CreateChannelParameters[] channels = { Load(IFHE, "false", "version2", "500"), Load(IBIHW, "false", "version2", "500") };
            foreach (CreateChannelParameters ch in channels)
            {
                // Connect rejects "version3" and accepts valid settings again; the batches below
                // use the second connect's settings.
                Assert.False((bool)ch.functions.connect.Invoke(ch.channelObject, new object[] { new[] { "false", "version3" } }));
                Assert.True((bool)ch.functions.connect.Invoke(ch.channelObject, new object[] { new[] { "false", "version2", "500" } }));
                // The agent ignores a wrong community: the session's probe times out and the batch throws.
                Assert.IsType<TimeoutException>(Assert.Throws<TargetInvocationException>(() => Batch(ch, Radio("wrong"))).InnerException);
                // The read-only community's SET is refused.
                Assert.False(Write(ch, ch.tagImages.First(t => t.write != null).name, 1, Radio("public")));
            }
            // Stops the agent partway through; xunit's own Dispose later only waits on the exited
            // process.
            Dispose();
            // With the session already set up, a stopped agent gives an empty batch and false statuses.
            foreach (CreateChannelParameters ch in channels)
            {
                Assert.All(Batch(ch, Radio("public")), Assert.Null);
                Assert.All((bool[])ch.functions.batch_status.Invoke(ch.channelObject, null), Assert.False);
            }
        }

        [Fact]
        public void MixedBatchesAndBatchesWithAnOidTwiceAnswerAndReportEveryCommand()
        {
            foreach (CreateChannelParameters ch in new[] { Load(IFHE, "false", "version2"), Load(IBIHW, "false", "version2") })
            {
                // a and b are the read OIDs of the first two tags, the first element of each read
                // command.
                string a = (string)ch.tagImages[0].readCommand[0], b = (string)ch.tagImages[1].readCommand[0];
                string written = (string)ch.tagImages.First(t => t.write != null).writeCommand[0];
                // Read a, write 7 to the writable OID, then read b: the responses come back in the
                // same order, one per command, and every status is true.
                object[] responses = Batch(ch, Radio("private"), new[] { new object[] { a }, new object[] { written, 7 }, new object[] { b } }, new[] { true, false, true });
                Assert.Equal(new[] { a, written, b }, responses.Select(r => ((SnmpVariable)r).OID));
                Assert.Equal(new[] { true, true, true }, (bool[])ch.functions.batch_status.Invoke(ch.channelObject, null));
                // Two tags on one OID in the same read.
                responses = Batch(ch, Radio("private"), new[] { new object[] { a }, new object[] { a } }, new[] { true, true });
                // An OID asked twice in one batch is answered twice, in order.
                Assert.Equal(new[] { a, a }, responses.Select(r => ((SnmpVariable)r).OID));
                Assert.Equal(new[] { true, true }, (bool[])ch.functions.batch_status.Invoke(ch.channelObject, null));
            }
        }

        NodeContactInfo Radio(string community)
        {
            // Loopback at this instance's agent port; the community decides what the agent allows.
            return new NodeContactInfo { ip = "127.0.0.1", port = m_port, community = community };
        }

        static CreateChannelParameters Load(string file, params string[] settings)
        {
            CreateChannelParameters ch;
            List<string> messages;
            // Builds the plug-in object with its tag and command images from the XML; any message
            // means the definition failed to load.
            new ConfigIO().InstantiateChannel(Path.Combine(Root, file), out ch, out messages);
            Assert.Empty(messages);
            // Connects with the given settings, as the service does when a channel is added.
            Assert.True((bool)ch.functions.connect.Invoke(ch.channelObject, new object[] { settings }));
            return ch;
        }

        static object[] Batch(CreateChannelParameters ch, NodeContactInfo radio)
        {
            // Reads every tag, with one read command and one true read flag per tag, in tag order.
            return Batch(ch, radio, ch.tagImages.Select(t => t.readCommand).ToArray(), ch.tagImages.Select(t => true).ToArray());
        }

        static object[] Batch(CreateChannelParameters ch, NodeContactInfo radio, object[][] commands, bool[] read)
        {
            // Returns one response per command, in the order given; batch_status afterwards gives
            // one status per command.
            return (object[])ch.functions.batch_transmit.Invoke(ch.channelObject, new object[] { commands, read, radio });
        }

        /// <summary>
        /// Reads every tag in one batch, as the service polls a radio; a read function that throws
        /// gives the name of the exception's cause.
        /// </summary>
        static Dictionary<string, object> ReadAll(CreateChannelParameters ch, NodeContactInfo radio)
        {
            object[] responses = Batch(ch, radio);
            // Every command must succeed before any value is converted.
            Assert.All((bool[])ch.functions.batch_status.Invoke(ch.channelObject, null), Assert.True);
            Dictionary<string, object> values = new Dictionary<string, object>();
            for (int i = 0; i < responses.Length; ++i)
            {
                TagImage tag = ch.tagImages[i];
                // SendARP finds no MAC address for 127.0.0.1, and the code then shows a message box;
                // ServiceSnmpTests reads the tag in the service, which has no desktop.
                if (tag.name == "MAC Address")
                    continue;
                // The clone leaves the tag's parameter template untouched: slot 0 takes the
                // response, and the rest stay the tag's configured arguments.
                object[] parameters = (object[])tag.readParams.Clone();
                parameters[0] = responses[i];
                try { values[tag.name] = tag.read.Invoke(ch.channelObject, parameters); }
                catch (TargetInvocationException e) { values[tag.name] = e.InnerException.GetType().Name; }
            }
            return values;
        }

        static object Send(CreateChannelParameters ch, object[] command, bool read, NodeContactInfo radio)
        {
            // Sends one command; read chooses a GET over a SET.
            return ch.functions.transmit_command.Invoke(ch.channelObject, new object[] { command, read, radio });
        }

        static object Read(CreateChannelParameters ch, string name, NodeContactInfo radio)
        {
            TagImage tag = ch.tagImages.Single(t => t.name == name);
            object[] parameters = (object[])tag.readParams.Clone();
            parameters[0] = Send(ch, tag.readCommand, true, radio);
            return tag.read.Invoke(ch.channelObject, parameters);
        }

        static bool Write(CreateChannelParameters ch, string name, object value, NodeContactInfo radio)
        {
            TagImage tag = ch.tagImages.Single(t => t.name == name);
            object[] command = (object[])tag.writeCommand.Clone();
            // The write command carries a "%value" placeholder, replaced by the value in a copy; a
            // command without one makes IndexOf return -1 and the assignment throw.
            command[Array.IndexOf(command, "%value")] = value;
            // The write function turns the SET's response into success or failure.
            return (bool)tag.write.Invoke(ch.channelObject, new[] { Send(ch, command, false, radio) });
        }

        static object RunCommand(CreateChannelParameters ch, NodeContactInfo radio)
        {
            // Single requires exactly one command per channel. send issues the SET, receive reads
            // the result back, and receiveFunction must accept that response.
            CommandImage command = ch.commandImages.Single();
            Send(ch, command.send, false, radio);
            object response = Send(ch, command.receive, true, radio);
            Assert.True((bool)command.receiveFunction.Invoke(ch.channelObject, new[] { response }));
            // The read-back variable's typed value, which is 1 for both channels after the
            // command.
            return ((SnmpVariable)response).Data;
        }
    }
}
