// Stand-in for the radios that the FHE, FHS and IFHS channel plug-ins talk to: a simulated radio
// that answers the FHE text protocol on loopback TCP ports (one radio per port) and the FHS text and
// IFHS binary protocols on serial ports (the far ends of pty pairs made with socat; one radio per
// address). Each radio keeps its own values; writes and commands change them.
//
//   mono RadioSim.exe fhe:<tcp port> ... fhs:<serial device> ... ifhs:<serial device> ...
//
// Lines on standard input control it: "mute [radio]" stops answering (all radios, or one),
// "unmute [radio]" answers again, "set <radio> <name> <value>" changes a value. A radio is named
// "fhe/<port>", "fhs/<address>" or "ifhs/<address>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace RadioSim
{
    public static class Program
    {
        /// <summary>
        /// Text radios (FHE, FHS): each read command and the reply it gives, with {name} replaced by
        /// the radio's value of that name.
        /// </summary>
        private static readonly Dictionary<string, string> s_textReplies = new Dictionary<string, string>
        {
            { "PWR", "{PWR}" },
            { "STAT", "RSSI={RSSI} SNR={SNR}" },
            { "ERR", "CRC={CRC} SYNC={SYNC}" },
            { "LINK", "RX {GOOD}/{TOTAL}" },
            { "ID", "MODEL {MODEL} FW {FW}" },
            { "TXP", "TX {TXP}" },
            { "RXP", "RX {RXP}" }
        };

        private const string TEXT_VALUES = "PWR=30 RSSI=-72 SNR=25 CRC=3 SYNC=2 GOOD=950 TOTAL=1000 MODEL=FH900 FW=2.1 TXP=1200 RXP=1150";

        /// <summary>
        /// IFHS radios: one byte value per command code. Codes 20-23 hold an Int32, 24-25 the supply
        /// voltage count and 30-37 a Double, low byte first.
        /// </summary>
        private const string CODE_VALUES = "1=2 2=1 3=2 4=1 5=0 6=5 7=3 8=85 9=77 10=4 11=42 12=17 13=60 14=90 " +
            "20=69 21=35 22=1 23=0 24=96 25=0 30=0 31=0 32=0 33=0 34=0 35=0 36=248 37=63";

        public static readonly Dictionary<string, Dictionary<string, string>> Radios = new Dictionary<string, Dictionary<string, string>>();
        public static readonly HashSet<string> Muted = new HashSet<string>();

        public static void Main(string[] args)
        {
            Start(args);
            Console.WriteLine("ready");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Control(line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            }
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens every port named in args and answers on each in its own thread.
        /// </summary>
        public static void Start(string[] args)
        {
            foreach (string arg in args)
            {
                string kind = arg.Substring(0, arg.IndexOf(':'));
                string where = arg.Substring(kind.Length + 1);
                if (kind == "fhe")
                {
                    TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(where));
                    listener.Start();
                    Run(delegate
                    {
                        while (true)
                        {
                            Socket client = listener.AcceptSocket();
                            NetworkStream stream = new NetworkStream(client, true);
                            Run(delegate { ServeText(stream, stream, "fhe/" + where, '\r', "\r"); });
                        }
                    });
                }
                else
                {
                    // Separate streams for each direction, so a read-ahead never holds up a reply.
                    Stream input = new FileStream(where, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    Stream output = new FileStream(where, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
                    if (kind == "fhs")
                        Run(delegate { ServeText(input, output, null, '\n', "\r\n"); });
                    else
                        Run(delegate { ServeCodes(input, output); });
                }
            }
        }

        public static void Control(string[] words)
        {
            lock (Radios)
            {
                string radio = words.Length > 1 ? words[1] : "*";
                if (words[0] == "mute")
                    Muted.Add(radio);
                else if (words[0] == "unmute")
                    Muted.RemoveWhere(delegate(string r) { return radio == "*" || r == radio; });
                else if (words[0] == "set")
                    GetRadio(radio)[words[2]] = words[3];
            }
        }

        private static void Run(ThreadStart work)
        {
            Thread thread = new Thread(work);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Returns the values of a radio, made with its type's defaults on first use.
        /// </summary>
        private static Dictionary<string, string> GetRadio(string radio)
        {
            Dictionary<string, string> values;
            if (!Radios.TryGetValue(radio, out values))
            {
                values = new Dictionary<string, string>();
                foreach (string pair in (radio.StartsWith("ifhs") ? CODE_VALUES : TEXT_VALUES).Split(' '))
                {
                    values.Add(pair.Substring(0, pair.IndexOf('=')), pair.Substring(pair.IndexOf('=') + 1));
                }
                Radios.Add(radio, values);
            }
            return values;
        }

        /// <summary>
        /// FHE and FHS: one command per line, one reply line. FHS lines end in ";address"; a TCP
        /// radio has no address.
        /// </summary>
        private static void ServeText(Stream input, Stream output, string radio, char end, string replyEnd)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = input.ReadByte()) >= 0)
            {
                if (b != end)
                {
                    line.Append((char)b);
                    continue;
                }
                string command = line.ToString().Trim('\r', '\n');
                line.Length = 0;
                string name = radio;
                if (name == null)
                {
                    int spacer = command.LastIndexOf(';');
                    name = "fhs/" + command.Substring(spacer + 1);
                    command = command.Remove(Math.Max(spacer, 0));
                }
                string reply;
                lock (Radios)
                {
                    if (Muted.Contains("*") || Muted.Contains(name))
                        continue;
                    reply = Answer(GetRadio(name), command);
                }
                byte[] bytes = Encoding.ASCII.GetBytes(reply + replyEnd);
                output.Write(bytes, 0, bytes.Length);
                output.Flush();
            }
        }

        /// <summary>
        /// A read command gets its reply; "PWR=n" sets the power and "CLR=1" clears the error
        /// counters, both answered with OK. Anything else is answered with ERROR.
        /// </summary>
        private static string Answer(Dictionary<string, string> values, string command)
        {
            string template;
            int power;
            if (s_textReplies.TryGetValue(command, out template))
                return Regex.Replace(template, @"\{(\w+)\}", delegate(Match m) { return values[m.Groups[1].Value]; });
            if (command.StartsWith("PWR=") && int.TryParse(command.Substring(4), out power))
                values["PWR"] = power.ToString();
            else if (command == "CLR=1")
                values["CRC"] = values["SYNC"] = "0";
            else
                return "ERROR";
            return "OK";
        }

        /// <summary>
        /// IFHS: a frame of count (bytes after itself), address high, address low, 0x14 and one byte
        /// per command code is answered with the same header and a code/value pair per code. Codes
        /// the radio does not know are left out of the reply.
        /// </summary>
        private static void ServeCodes(Stream input, Stream output)
        {
            int count;
            while ((count = input.ReadByte()) >= 0)
            {
                byte[] frame = new byte[count + 1];
                for (int read = 1; read < frame.Length; )
                {
                    read += input.Read(frame, read, frame.Length - read);
                }
                List<byte> reply = new List<byte>(new byte[] { 0, frame[1], frame[2], frame[3] });
                lock (Radios)
                {
                    string name = "ifhs/" + (frame[1] * 256 + frame[2]);
                    if (Muted.Contains("*") || Muted.Contains(name) || frame[3] != 0x14)
                        continue;
                    Dictionary<string, string> values = GetRadio(name);
                    for (int i = 4; i < frame.Length; i++)
                    {
                        string value;
                        if (values.TryGetValue(frame[i].ToString(), out value))
                        {
                            reply.Add(frame[i]);
                            reply.Add(byte.Parse(value));
                        }
                    }
                }
                reply[0] = (byte)(reply.Count - 1);
                output.Write(reply.ToArray(), 0, reply.Count);
                output.Flush();
            }
        }
    }
}
