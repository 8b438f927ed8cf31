/*
 * Tests the RLX channel plug-ins against simulated radios. RadioFixture starts socat pty pairs and
 * the RadioSim simulator once for the class and builds each channel type's settings array. Each
 * test loads a channel through ConfigIO.InstantiateChannel, connects it, and then drives reads,
 * writes and commands. These go through the MethodInfo functions and tag or command images the
 * plug-in returns, with the radio's reply passed as the first argument of the parse function.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using ConfigurationIO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Simulated radios: FHE on two TCP ports (47201/47202 unless given), FHS and IFHS on the far ends
    /// of socat pty pairs. Serial ports need bin/libptymodem.so in LD_PRELOAD.
    /// </summary>
    public class RadioFixture : IDisposable
    {
        /// <summary>
        /// A unique directory per fixture, so parallel runs do not share pty links.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "radios" + Guid.NewGuid().ToString("N"));
        private readonly List<Process> m_socat = new List<Process>();

        public RadioFixture() : this(47201) { }

        protected RadioFixture(int fhePort)
        {
            Directory.CreateDirectory(Dir);
            foreach (string port in new[] { "fhs", "ifhs" })
            {
                // The plug-in opens Dir/fhs or Dir/ifhs, and the simulator opens the .radio end.
                // The loop waits up to 5 s for socat to create the link.
                m_socat.Add(Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={Dir}/{port} pty,raw,echo=0,link={Dir}/{port}.radio") { UseShellExecute = false }));
                for (int i = 0; i < 50 && !File.Exists($"{Dir}/{port}.radio"); i++)
                    Thread.Sleep(100);
            }
            // Two FHE radios on fhePort and fhePort + 1, and one serial radio on each pty.
            RadioSim.Program.Start(new[] { $"fhe:{fhePort}", $"fhe:{fhePort + 1}", $"fhs:{Dir}/fhs.radio", $"ifhs:{Dir}/ifhs.radio" });
        }

        /// <summary>
        /// Channel settings: the timeout for FHE; the pty, serial settings and timeout for FHS and IFHS.
        /// </summary>
        public string[] Settings(string type, string timeout = "1000")
        {
            // FHE takes only the timeout. The serial types take seven values in the same order the
            // FHS settings dialog produces.
            if (type == "RLX_FHE")
                return new[] { timeout };
            return new[] { $"{Dir}/{(type == "RLX_FHS" ? "fhs" : "ifhs")}", "115200", "None", "8", "One", "None", timeout };
        }

        public void Dispose()
        {
            m_socat.ForEach(p => p.Kill());
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// Drives the channel plug-ins as the service does: InstantiateChannel on the shipped channel
    /// file, then the functions and tag images it returns.
    /// </summary>
    public class PluginTests : IClassFixture<RadioFixture>
    {
        private readonly RadioFixture m_radios;
        public PluginTests(RadioFixture radios) { m_radios = radios; }

        /// <summary>
        /// The id serves as both TCP port and serial address, so one object can reach either kind
        /// of radio.
        /// </summary>
        private static NodeContactInfo Radio(int id) { return new NodeContactInfo { ip = "127.0.0.1", port = id, address = (uint)id }; }

        private static CreateChannelParameters Load(string type, string[] settings, bool connects = true)
        {
            CreateChannelParameters p;
            List<string> messages;
            // The channel definition comes from the Configuration Files folder beside the test
            // binaries.
            new ConfigIO().InstantiateChannel(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configuration Files", type + ".xml"), out p, out messages);
            Assert.Empty(messages);
            // The settings array is wrapped as connect's single argument. The bool result is
            // compared, so a failed connect can be expected too.
            Assert.Equal(connects, p.functions.connect.Invoke(p.channelObject, new object[] { settings }));
            return p;
        }

        private static object Call(MethodInfo f, object[] parameters, object response, object channel)
        {
            // Clones the template so the image's shared parameter array is never changed; slot 0
            // takes the radio's reply.
            object[] args = (object[])parameters.Clone();
            args[0] = response;
            try { return f.Invoke(channel, args); }
            catch (TargetInvocationException e) { return e.InnerException.GetType().Name; }
        }

        /// <summary>
        /// One batch of every tag's read command; a tag without a reply reads as null.
        /// </summary>
        private static Dictionary<string, object> ReadAll(CreateChannelParameters p, NodeContactInfo radio)
        {
            // Sends every tag's read command in one batch, all marked as reads. batch_status then
            // gives one flag per command, and a false flag yields null without parsing.
            object[][] commands = p.tagImages.ConvertAll(t => t.readCommand).ToArray();
            bool[] read = Array.ConvertAll(commands, c => true);
            object[] responses = (object[])p.functions.batch_transmit.Invoke(p.channelObject, new object[] { commands, read, radio });
            bool[] status = (bool[])p.functions.batch_status.Invoke(p.channelObject, null);
            Dictionary<string, object> values = new Dictionary<string, object>();
            for (int i = 0; i < commands.Length; i++)
            {
                TagImage t = p.tagImages[i];
                values[t.name] = status[i] ? Call(t.read, t.readParams, responses[i], p.channelObject) : null;
            }
            return values;
        }

        private static object Write(CreateChannelParameters p, string tag, object value, NodeContactInfo radio)
        {
            TagImage t = p.tagImages.Find(x => x.name == tag);
            // The "%value" placeholder in the write command is replaced by the value; every other
            // element is sent as it is.
            object[] command = Array.ConvertAll(t.writeCommand, a => "%value".Equals(a) ? value : a);
            return Call(t.write, t.writeParams, p.functions.transmit_command.Invoke(p.channelObject, new object[] { command, false, radio }), p.channelObject);
        }

        private static object Command(CreateChannelParameters p, string name, NodeContactInfo radio)
        {
            CommandImage c = p.commandImages.Find(x => x.name == name);
            object response = p.functions.transmit_command.Invoke(p.channelObject, new object[] { c.send, false, radio });
            return Call(c.receiveFunction, c.receiveParams, response, p.channelObject);
        }

        [Theory]
        [InlineData("RLX_FHE")]
        [InlineData("RLX_FHS")]
        public void TextRadioTagsReadWriteAndCommand(string type)
        {
            CreateChannelParameters p = Load(type, m_radios.Settings(type));
            NodeContactInfo radio = Radio(47201);
            Assert.Equal(new Dictionary<string, object> { { "TxPower", 30 }, { "RSSI", -72 }, { "SNR", 25 }, { "ErrorCount", 5 },
                { "LinkQuality", 0.95 }, { "Model", "FH900" }, { "PacketCount", 2350 } }, ReadAll(p, radio));

            // Writes go to the second FHE radio, so the first keeps the values the read check
            // above expects.
            radio = Radio(47202);
            Assert.Equal(true, Write(p, "TxPower", 17, radio));
            Assert.Equal(true, Command(p, "ClearErrors", radio));
            Dictionary<string, object> values = ReadAll(p, radio);
            Assert.Equal(17, values["TxPower"]);
            Assert.Equal(0, values["ErrorCount"]);

            // The radio answers ERROR to a value it can't take and to an unknown command.
            Assert.Equal(false, Write(p, "TxPower", "high", radio));
            TagImage power = p.tagImages[0];
            // "PWX" is a command the radio rejects, and the read function turns that reply into
            // CommandFailedException.
            Assert.Equal("CommandFailedException", Call(power.read, power.readParams,
                p.functions.transmit_command.Invoke(p.channelObject, new object[] { new object[] { "PWX" }, true, radio }), p.channelObject));
            p.functions.disconnect.Invoke(p.channelObject, null);
        }

        [Fact]
        public void BinaryRadioTagsAndCommand()
        {
            CreateChannelParameters p = Load("RLX_IFHS", m_radios.Settings("RLX_IFHS"));
            Assert.Equal(new Dictionary<string, object> { { "OperationMode", "Slave" }, { "RepeatersInSystem", "Yes" }, { "LinkRate", 172800 },
                { "NetworkType", "Point-to-Point" }, { "ChannelMode", "RS-232 interface" }, { "BaudRate", 19200 }, { "DataFormat", "8E1" },
                { "RSSI", "85 dBm" }, { "Temperature", "77°F" }, { "HopPattern", 4 }, { "SystemID", 42 }, { "FirmwareBuild", "17" },
                { "ErrorCount", 60 }, { "LinkState", 1.0 }, { "Uptime", 0x12345 }, { "SupplyVoltage", 96 * 36194.0 / 256 / 1000 },
                { "FrequencyOffset", 1.5 } }, ReadAll(p, Radio(3)));
            Assert.Equal(true, Command(p, "CheckPort", Radio(3)));

            // A code the radio does not know is left out of its reply, so that command gets no status.
            p.tagImages[0] = new TagImage { name = "Unknown", readCommand = new object[] { "99" } };
            Assert.Null(ReadAll(p, Radio(3))["Unknown"]);
            p.functions.disconnect.Invoke(p.channelObject, null);
        }

        [Theory]
        [InlineData("RLX_FHE")]
        [InlineData("RLX_FHS")]
        [InlineData("RLX_IFHS")]
        public void SilentRadioGivesNoReadingsUntilItAnswersAgain(string type)
        {
            // A 300 ms timeout keeps the reads against the silent radio short.
            CreateChannelParameters p = Load(type, m_radios.Settings(type, "300"));
            string name = type == "RLX_FHE" ? "fhe/47201" : type == "RLX_FHS" ? "fhs/4" : "ifhs/4";
            NodeContactInfo radio = Radio(type == "RLX_FHE" ? 47201 : 4);
            RadioSim.Program.Control(new[] { "mute", name });
            try
            {
                if (type == "RLX_IFHS")
                    Assert.Throws<TargetInvocationException>(() => ReadAll(p, radio));
                else
                    Assert.All(ReadAll(p, radio).Values, Assert.Null);
            }
            finally { RadioSim.Program.Control(new[] { "unmute", name }); }
            Assert.DoesNotContain(null, ReadAll(p, radio).Values);
            p.functions.disconnect.Invoke(p.channelObject, null);
        }

        [Theory]
        [InlineData("RLX_FHE", "fast", true)]
        [InlineData("RLX_FHS", "fast", false)]
        [InlineData("RLX_IFHS", "fast", false)]
        [InlineData("RLX_FHS", "/dev/nonexistent", false)]
        [InlineData("RLX_IFHS", "/dev/nonexistent", false)]
        public void WrongSettingsAreReportedByConnect(string type, string setting, bool connects)
        {
            string[] settings = m_radios.Settings(type, setting);
            if (setting.StartsWith("/"))
                settings = new[] { setting, "115200", "None", "8", "One", "None" };
            Load(type, settings, connects);
        }
    }
}
