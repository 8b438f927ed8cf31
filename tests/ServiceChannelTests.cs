/*
 * Drives the service through its WCF configuration and control contracts and watches its published
 * tags over a line-based TCP protocol on ServiceFixture.OpcPort, with radios simulated by
 * RadioSim. Each test opens a configuration session and builds channels of the three FH types,
 * each with radios R1 and R2, through AddChannel. Tests that need the server running call Start
 * and end with Stop, which clears the configuration so the next test in the collection begins
 * empty. SetFirst changes a radio's value in the simulator, Watch polls the published listing
 * until a condition on a tag's fields holds, and Describe flattens the configuration into one
 * string so that whole states can be compared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using ServiceConfigurationIO;
using Xunit;
using ZalnoLio;

namespace Tests
{
    public class ServiceRadios : RadioFixture
    {
        /// <summary>
        /// Passes 47203 to RadioFixture; the test class uses this fixture's Settings to build each
        /// channel's settings.
        /// </summary>
        public ServiceRadios() : base(47203) { }
    }

    /// <summary>
    /// The FH channels through the running service: configured over WCF, polled while it runs, seen
    /// and written by an OPC client over the toolkit stand-in's line protocol. Radio Rn of a channel
    /// is the simulated radio fhe/(47202+n), fhs/(10+n) or ifhs/(10+n).
    /// </summary>
    [Collection("Service")]
    public class ServiceChannelTests : IClassFixture<ServiceRadios>
    {
        /// <summary>
        /// Tags added for each channel type; the first of each is the one SetFirst drives, and the
        /// last is the command that validates with no value.
        /// </summary>
        private static readonly Dictionary<string, string[]> s_tags = new Dictionary<string, string[]>
        {
            { "RLX_FHE", new[] { "TxPower", "RSSI", "ErrorCount", "ClearErrors" } },
            { "RLX_FHS", new[] { "TxPower", "RSSI", "ErrorCount", "ClearErrors" } },
            { "RLX_IFHS", new[] { "OperationMode", "LinkRate", "CheckPort" } }
        };
        private readonly ServiceFixture m_service;
        private readonly ServiceRadios m_radios;

        public ServiceChannelTests(ServiceFixture service, ServiceRadios radios)
        {
            m_service = service;
            m_radios = radios;
        }

        /// <summary>
        /// Builds the simulator's key for a radio: FHE radios by TCP port, e.g. ("FHE", 1) →
        /// "fhe/47203", the serial types by address, e.g. ("FHS", 2) → "fhs/12".
        /// </summary>
        private static string Radio(string channel, int n) { return channel == "FHE" ? "fhe/" + (47202 + n) : channel.ToLower() + "/" + (10 + n); }

        /// <summary>
        /// Sets the value behind the channel's first tag on radio Rn and returns how the tag shows it.
        /// </summary>
        private static string SetFirst(string channel, int n, int value)
        {
            // IFHS writes the value to key "1" as given; the others write 20 + value to PWR, e.g.
            // value 1 → "21".
            RadioSim.Program.Control(new[] { "set", Radio(channel, n), channel == "IFHS" ? "1" : "PWR", (channel == "IFHS" ? value : 20 + value).ToString() });
            // IFHS shows a mode name, 0 → "Master" and 1 → "Repeater", so for IFHS only 0 or 1 can
            // be passed without an index exception.
            return channel == "IFHS" ? new[] { "Master", "Repeater" }[value] : (20 + value).ToString();
        }

        /// <summary>
        /// Adds a channel of the type, named without "RLX_", with radios R1 and R2 and their tags; log
        /// marks R1's tags for logging.
        /// </summary>
        private string AddChannel(IOPCConfiguration config, string type, string timeout, params bool[] log)
        {
            // Substring(4) drops the "RLX_" prefix, e.g. "RLX_IFHS" → "IFHS".
            string name = type.Substring(4), status;
            string[] stats;
            Assert.True(config.AddChannel(out status, new ChannelData { name = name, type = type, settings = m_radios.Settings(type, timeout) }), status);
            for (int n = 1; n <= 2; n++)
            {
                // Each radio gets both port 47202 + n and address 10 + n, so one contact serves
                // the TCP type and the serial types alike.
                NodeContactInfo contact = new NodeContactInfo { ip = "127.0.0.1", port = 47202 + n, address = (uint)(10 + n) };
                Assert.True(config.AddRadio(out status, new RadioData { channel = name, name = "R" + n, contactInfo = contact }), status);
                // The radio must offer at least every tag this test adds for its type.
                Assert.Subset(new HashSet<string>(config.GetAvailableTags(name, "R" + n).Select(t => t.name)), new HashSet<string>(s_tags[type]));
                // A tag is logged only on R1, and only where log has true at its index, e.g. log =
                // { true } logs just R1's first tag.
                Assert.True(config.AddTags(out stats, name, "R" + n, s_tags[type], s_tags[type].Select((t, i) => n == 1 && i < log.Length && log[i]).ToArray()));
            }
            return name;
        }

        /// <summary>
        /// The configuration as the service reports it: each channel's type and last setting, each
        /// radio's port and address, and its tags (* when logged).
        /// </summary>
        private static string Describe(IOPCConfiguration config)
        {
            // Format: "name:type:lastSetting" per channel, then " radio@port/address=tag,tag*" per
            // radio, as in the expected string further down.
            return string.Join(" ", config.GetChannels().Select(c => c.name + ":" + c.type + ":" + c.settings.Last() + string.Concat(config.GetRadios(c.name).Select(r =>
                " " + r.name + "@" + r.contactInfo.port + "/" + r.contactInfo.address + "=" + string.Join(",", config.GetTags(c.name, r.name).Select(t => t.name + (t.log ? "*" : "")))))));
        }

        private static string Opc(string request)
        {
            // A new connection for each request; the service answers one line, except for LIST.
            using (TcpClient client = new TcpClient("127.0.0.1", ServiceFixture.OpcPort))
            {
                byte[] line = Encoding.UTF8.GetBytes(request + "\n");
                client.GetStream().Write(line, 0, line.Length);
                StreamReader reader = new StreamReader(client.GetStream());
                string reply = reader.ReadLine(), more = reply;
                // LIST replies are read up to and including "END"; null stops the loop if the
                // stream closes first.
                while (request == "LIST" && more != "END" && more != null)
                    reply += "\n" + (more = reader.ReadLine());
                return reply;
            }
        }

        /// <summary>
        /// The tag's line in the OPC address space (name, value, quality, writable), read until it
        /// passes or 15 s have gone by.
        /// </summary>
        private static string[] Watch(string tag, Func<string[], bool> until)
        {
            string[] fields = null;
            // Up to 75 reads 200 ms apart, about 15 s; the sleep comes first, so even an immediate
            // match costs 200 ms, and fields stays null if the tag never appears.
            for (int i = 0; i < 75 && (fields == null || !until(fields)); i++)
            {
                Thread.Sleep(200);
                // Lines are tab-separated: [0] name, [1] value, [2] quality; the tests take [1]
                // and [2] with Skip(1).Take(2).
                fields = Opc("LIST").Split('\n').Select(l => l.Split('\t')).FirstOrDefault(f => f[0] == tag);
            }
            return fields;
        }

        private static IOPCControl Start(Callback callback)
        {
            IOPCControl control = Server.Control(callback);
            // The control session must start before Start is called, and the test waits for the
            // Start notification.
            Assert.True(control.StartControlSession(null));
            control.Start();
            callback.WaitFor("Start");
            return control;
        }

        private static void Stop(IOPCControl control, Callback callback, IOPCConfiguration config)
        {
            control.Stop();
            // The callback was created just before Start, so its sequence is Start then Stop.
            callback.WaitFor("Start", "Stop");
            Server.Close(control);
            // Cleared after the server stops, since clearing is refused while it runs.
            Assert.True(config.ClearConfiguration());
            config.EndConfigurationSession();
            Server.Close(config);
        }

        [Fact]
        public void ChannelsAreValidatedReloadedModifiedAndPresentedUnderTheirNewNames()
        {
            IOPCConfiguration config = Server.Configuration();
            Assert.True(config.StartConfigurationSession(null));
            foreach (string type in s_tags.Keys)
            {
                // Only FHS logs, and only R1's TxPower, which appears as TxPower* in the expected
                // description.
                string name = AddChannel(config, type, "1000", type == "RLX_FHS");
                for (int n = 1; n <= 2; n++)
                {
                    bool[] stats;
                    object[] values;
                    // R1 gets value 0 and R2 gets 1, so the two radios read back differently.
                    string shown = SetFirst(name, n, n - 1);
                    Assert.True(config.ValidateRadio(out stats, out values, name, "R" + n));
                    Assert.DoesNotContain(false, stats);
                    Assert.Equal(shown, values[0].ToString());
                    // The last tag of each type, ClearErrors or CheckPort, validates with a null
                    // value.
                    Assert.Null(values.Last());
                }
            }
            string configured = Describe(config);
            // Stored and then restarted, so the reloaded description must equal the one before.
            config.StoreConfiguration();
            Server.Close(config);
            // Taken before the restart; only events after it are checked for polling below.
            DateTime restarted = DateTime.Now;
            m_service.StopService();
            m_service.StartService();

            config = Server.Configuration();
            Assert.True(config.StartConfigurationSession(null));
            Assert.Equal(configured, Describe(config));
            // Logging changes only in a session, and a radio stays where it is when the channel named
            // for it does not exist.
            IOPCConfiguration outsider = Server.Configuration();
            // A client without a session is refused a logging change.
            Assert.False(outsider.SetLogTag(new TagData { channel = "FHE", radio = "R1", name = "TxPower", log = true }));
            Server.Close(outsider);
            // Moving a radio to a channel that does not exist fails and changes nothing.
            Assert.False(config.ModifyRadio("FHE", "R1", new RadioData { channel = "None", name = "R1", contactInfo = new NodeContactInfo { ip = "127.0.0.1", port = 47203, address = 11 } }));
            Assert.Equal(configured, Describe(config));
            Assert.True(config.ModifyChannel("FHE", new ChannelData { name = "FHE2", type = "RLX_FHE", settings = new[] { "500" } }));
            // Renames R1 to R9 in the renamed channel and moves it to port 47204 and address 13,
            // as the expected R9@47204/13 shows.
            Assert.True(config.ModifyRadio("FHE2", "R1", new RadioData { channel = "FHE2", name = "R9", contactInfo = new NodeContactInfo { ip = "127.0.0.1", port = 47204, address = 13 } }));
            Assert.True(config.RemoveTag(new TagData { channel = "FHE2", radio = "R9", name = "RSSI" }));
            Assert.True(config.RemoveTags("FHS", "R1", new[] { "RSSI", "ClearErrors" }));
            Assert.True(config.RemoveRadio("FHS", "R2"));
            Assert.True(config.RemoveChannel("IFHS"));
            // FHE2's R9 has lost RSSI, FHS has lost R2 and R1's RSSI and ClearErrors, IFHS is
            // gone, and R1's TxPower is still logged.
            Assert.Equal("FHE2:RLX_FHE:500 R9@47204/13=TxPower,ErrorCount,ClearErrors R2@47204/12=TxPower,RSSI,ErrorCount,ClearErrors " +
                "FHS:RLX_FHS:1000 R1@47203/11=TxPower*,ErrorCount", Describe(config));
            // Nothing is polled until the server starts; then the logged tag is.
            Assert.DoesNotContain(config.GetCurrentEvents(restarted), e => e.category == ZalnoLio1.EventLogCategory.OPC);

            Callback callback = new Callback();
            IOPCControl control = Start(callback);
            // The listing names every configured tag as channel.radio.tag, in configuration order,
            // and ends with END.
            Assert.Equal(config.GetChannels().SelectMany(c => config.GetRadios(c.name).SelectMany(r => config.GetTags(c.name, r.name).Select(t => c.name + "." + r.name + "." + t.name))).Concat(new[] { "END" }),
                Opc("LIST").Split('\n').Select(l => l.Split('\t')[0]));
            // SetFirst("FHS", 1, 0) set 20; the value is read once its quality reaches 192.
            Assert.Equal(new[] { "20", "192" }, Watch("FHS.R1.TxPower", f => f[2] == "192").Skip(1).Take(2));
            Stop(control, callback, config);
        }

        [Fact]
        public void RunningServerPollsLogsAndPresentsRadioValuesAndMarksASilentRadioBad()
        {
            IOPCConfiguration config = Server.Configuration();
            Assert.True(config.StartConfigurationSession(null));
            // The log files appear in Root as radios_*.log, so the path's last part is used as a
            // file-name prefix.
            Assert.True(config.SetLogPath(Path.Combine(m_service.Root, "radios")));
            Assert.True(config.SetLogRate(300));
            // A small size limit makes the log roll over into several files, which is checked at
            // the end.
            Assert.True(config.SetMaxLogSize(200));
            Dictionary<string, string[]> shown = new Dictionary<string, string[]>();
            foreach (string type in s_tags.Keys)
            {
                // log = { true } logs the first tag of R1 on every channel.
                string name = AddChannel(config, type, "300", true);
                // Expected value and quality of each first tag: R1 shows value 0 and R2 shows
                // value 1.
                shown[name + ".R1." + s_tags[type][0]] = new[] { SetFirst(name, 1, 0), "192" };
                shown[name + ".R2." + s_tags[type][0]] = new[] { SetFirst(name, 2, 1), "192" };
            }
            Callback callback = new Callback();
            IOPCControl control = Start(callback);

            // R1's tags are polled for the log, R2's once a client subscribes (IFHS at a rate of its
            // own, so its 2 s exchanges stay out of the text radios' polling thread).
            foreach (string tag in shown.Keys.Where(t => t.Contains(".R2.")))
                Assert.Equal("OK", Opc("SUBSCRIBE\t" + tag + "\t" + (tag.StartsWith("IFHS") ? 250 : 200)));
            foreach (string tag in shown.Keys)
                Assert.Equal(shown[tag], Watch(tag, f => f[1] == shown[tag][0]).Skip(1).Take(2));
            foreach (string tag in shown.Keys.Where(t => t.Contains(".R2.")))
                Assert.Equal("OK", Opc("REMOVE\t" + tag));
            Thread.Sleep(600);
            // Sets PWR to 22 on the FHE and FHS R2 radios.
            SetFirst("FHE", 2, 2);
            SetFirst("FHS", 2, 2);
            Thread.Sleep(1000);
            // The first read must still show the value from before the change, 21, because R2 is
            // no longer polled.
            Assert.Equal(shown["FHE.R2.TxPower"][0], Watch("FHE.R2.TxPower", f => true)[1]);
            Assert.Equal(shown["FHS.R2.TxPower"][0], Watch("FHS.R2.TxPower", f => true)[1]);

            // A silent radio keeps its last value, of last-known quality.
            foreach (string name in new[] { "FHE", "FHS", "IFHS" })
                RadioSim.Program.Control(new[] { "mute", Radio(name, 1) });
            foreach (string tag in shown.Keys.Where(t => t.Contains(".R1.")))
                Assert.Equal(new[] { shown[tag][0], "20" }, Watch(tag, f => f[2] != "192").Skip(1).Take(2));
            foreach (string name in new[] { "FHE", "FHS", "IFHS" })
                RadioSim.Program.Control(new[] { "unmute", Radio(name, 1) });
            Stop(control, callback, config);

            string[] logs = Directory.GetFiles(m_service.Root, "radios_*.log");
            // More than one file, all but at most one over 200 bytes; the one left may be the file
            // still being written.
            Assert.True(logs.Length > 1 && logs.Count(f => new FileInfo(f).Length > 200) >= logs.Length - 1);
            string logged = string.Concat(logs.Select(File.ReadAllText));
            // Each tag appears as "tag = value" in the logs exactly when it belongs to R1, the
            // only logged radio.
            Assert.All(shown.Keys, t => Assert.Equal(t.Contains(".R1."), logged.Contains(t + " = " + shown[t][0])));
        }

        [Fact]
        public void ClientWritesReachTheRadiosAndRunCommands()
        {
            IOPCConfiguration config = Server.Configuration();
            Assert.True(config.StartConfigurationSession(null));
            foreach (string type in s_tags.Keys)
                AddChannel(config, type, "1000");
            Callback callback = new Callback();
            IOPCControl control = Start(callback);
            foreach (string name in new[] { "FHE", "FHS" })
            {
                // Sets CRC to 4 so that writing ClearErrors can be seen bringing it back to 0.
                RadioSim.Program.Control(new[] { "set", Radio(name, 2), "CRC", "4" });
                // "OK 0" answers a write that the radio accepted; "OK 1" below answers one that it
                // did not.
                Assert.Equal("OK 0", Opc("WRITE\t" + name + ".R2.TxPower\t17"));
                Assert.Equal("OK 0", Opc("WRITE\t" + name + ".R2.ClearErrors\t1"));
                // The simulator's own registers confirm that the writes reached the radio.
                Assert.Equal("17", RadioSim.Program.Radios[Radio(name, 2)]["PWR"]);
                Assert.Equal("0", RadioSim.Program.Radios[Radio(name, 2)]["CRC"]);
                Assert.Equal(new[] { "17", "192" }, Watch(name + ".R2.TxPower", f => true).Skip(1).Take(2));
                Assert.Equal(new[] { "0", "192" }, Watch(name + ".R2.ClearErrors", f => true).Skip(1).Take(2));
            }
            // A write the radio does not take fails, and the tag keeps its value.
            RadioSim.Program.Control(new[] { "mute", Radio("FHE", 2) });
            Assert.Equal("OK 1", Opc("WRITE\tFHE.R2.TxPower\t18"));
            // The muted radio rejected the write, so the tag still shows 17.
            Assert.Equal("17", Watch("FHE.R2.TxPower", f => true)[1]);
            RadioSim.Program.Control(new[] { "unmute", Radio("FHE", 2) });
            Assert.Equal("OK 0", Opc("WRITE\tIFHS.R2.CheckPort\t1"));
            // Writing the CheckPort command reads back 0 with quality 192.
            Assert.Equal(new[] { "0", "192" }, Watch("IFHS.R2.CheckPort", f => true).Skip(1).Take(2));
            Stop(control, callback, config);
        }

        [Fact]
        public void RadioIsValidatedWithTwoCommandsOnAChannelWithoutBatchStatus()
        {
            // FHE's channel file with a second command and without its batch status function, as a
            // channel type of its own, which the service reads when it starts.
            string dir = Path.Combine(m_service.InstallDir, "Configuration Files");
            // Singleline lets .* span lines, so the whole batch_status element is removed.
            string fhe = Regex.Replace(File.ReadAllText(Path.Combine(dir, "RLX_FHE.xml")), "<batch_status>.*</batch_status>", "", RegexOptions.Singleline);
            // The non-greedy match takes only the first command element.
            string command = Regex.Match(fhe, "<command name=.*?</command>", RegexOptions.Singleline).Value;
            // The copy replaces ClearErrors with ClearAll inside the command text and is appended
            // before </channel> in a new file.
            File.WriteAllText(Path.Combine(dir, "FHE_TWO.xml"), fhe.Replace("</channel>", command.Replace("ClearErrors", "ClearAll") + "</channel>"));
            // Registers the new type in Channels.xml so the service finds it.
            File.WriteAllText(Path.Combine(dir, "Channels.xml"), File.ReadAllText(Path.Combine(dir, "Channels.xml")).Replace("</channels>", "<channel name=\"FHE_TWO\" filepath=\"FHE_TWO.xml\"/></channels>"));
            m_service.StopService();
            // The restart makes the service read the new channel type.
            m_service.StartService();

            IOPCConfiguration config = Server.Configuration();
            Assert.True(config.StartConfigurationSession(null));
            string status;
            string[] stats;
            Assert.True(config.AddChannel(out status, new ChannelData { name = "Two", type = "FHE_TWO", settings = m_radios.Settings("RLX_FHE") }), status);
            Assert.True(config.AddRadio(out status, new RadioData { channel = "Two", name = "R1", contactInfo = new NodeContactInfo { ip = "127.0.0.1", port = 47203, address = 11 } }), status);
            Assert.True(config.AddTags(out stats, "Two", "R1", new[] { "ClearErrors", "TxPower", "ClearAll" }, new bool[3]));
            // With no batch status the tag counts as unread; both commands stay valid.
            bool[] tagStats;
            object[] values;
            Assert.False(config.ValidateRadio(out tagStats, out values, "Two", "R1"));
            // TxPower, at index 1, counts as unread, while both commands at indexes 0 and 2 stay
            // valid.
            Assert.Equal(new[] { true, false, true }, tagStats);
            Assert.True(config.ClearConfiguration());
            config.EndConfigurationSession();
            Server.Close(config);
        }

        [Fact]
        public void WrongChannelSettingsAreReportedAsEachChannelReportsThem()
        {
            IOPCConfiguration config = Server.Configuration();
            Assert.True(config.StartConfigurationSession(null));
            // Cleared so that GetEvents lists only the three events this test causes.
            config.ClearEvents();
            string status;
            // FHE takes its default timeout; the serial channels do not connect.
            Assert.True(config.AddChannel(out status, new ChannelData { name = "FHE", type = "RLX_FHE", settings = m_radios.Settings("RLX_FHE", "fast") }));
            Assert.Equal("Channel created successfully!", status);
            Assert.False(config.AddChannel(out status, new ChannelData { name = "FHS", type = "RLX_FHS", settings = m_radios.Settings("RLX_FHS", "fast") }));
            Assert.Equal("Could not connect to channel FHS of type RLX_FHS", status);
            Assert.False(config.AddChannel(out status, new ChannelData { name = "IFHS", type = "RLX_IFHS", settings = new[] { "/dev/nonexistent", "115200", "None", "8", "One", "None" } }));
            Assert.Equal("Could not connect to channel IFHS of type RLX_IFHS", status);
            Assert.Equal(new[] { "FHE Channel: Bad timeout argument", "FHS Channel: One of the serial connection parameters is invalid", "IFHS Channel: Failed to communicate to channel" },
                config.GetEvents().Select(e => e.message.Substring(0, e.message.IndexOfAny(new[] { '.', ',' }))));
            // Only FHE was created; the two failed channels are not kept.
            Assert.Equal(new[] { "FHE" }, config.GetChannels().Select(c => c.name));
            Assert.True(config.ClearConfiguration());
            config.EndConfigurationSession();
            Server.Close(config);
        }
    }
}
