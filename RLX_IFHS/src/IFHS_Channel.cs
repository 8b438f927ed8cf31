/*
 * Drives a radio device over a serial port: it opens the port from default or caller-supplied
 * settings, packs command byte values into a binary request frame, writes it, waits, and reads
 * back a reply whose bytes are paired into key/value strings and mapped back onto the original
 * commands. The remaining public methods decode those response values into numbers, labels or unit
 * strings, throwing CommandFailedException on an error reply. State shared across calls is the
 * single SerialPort and the per-command completion flags, so GetCommandsStatus is only meaningful
 * after SendCommands. Failures are logged through OPCServer.LogEntry, and the exception is then
 * rethrown or turned into a false return.
 */
using System;
using System.Collections.Generic;
using ZalnoLio;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;
using ConfigurationIO;
using System.Globalization;
using PELRITRO;

namespace RLX_IFHS
{
    /// <summary>
    /// One RLX_FHS channel represents a single serial COM port and a device connected to this COM.
    /// </summary>
    public class IFHS_Channel : IDisposable
    {
        private const char ADDRESS_SPACER = ';';
        private const char COMMAND_END = '\r';
        private const string CHANNEL_LABEL = "IFHS Channel: ";
        /// <summary>
        /// Exact reply text, including the trailing carriage return, that TestResponse and
        /// CheckStatus treat as an error; "ERROR" without the "\r" does not match.
        /// </summary>
        private const string ERROR_RESPONSE = "ERROR\r";
        private const string TEST_COMMAND = "ATI";

        /// <summary>
        /// Size of the frame prefix: count byte, high address, low address and flag byte. Transmit
        /// strips the same number of bytes from the front of the reply.
        /// </summary>
        private const int HEADER_LENGTH = 4;
        
        /// <summary>
        /// Defaults give COM1 at 115200 bps, 8 data bits, no parity, one stop bit and no handshake.
        /// The 5000 ms timeout is applied to both reads and writes in InitChannel.
        /// </summary>
        private const string DEFAULT_COM_NAME = "COM1";
        private const int DEFAULT_BPS = 115200;
        private const Parity DEFAULT_PARITY = Parity.None;
        private const int DEFAULT_DATA_BITS = 8;
        private const StopBits DEFAULT_STOP_BITS = StopBits.One;
        private const Handshake DEFAULT_HANDSHAKE = Handshake.None;
        private const int DEFAULT_TIMEOUT = 5000;

        private string       m_COMName;
        private int          m_bps;
        private Parity       m_parity;
        private int          m_dataBits;
        private StopBits     m_stopBits;
        private Handshake    m_handshake;
        private int          m_timeout;
        private SerialPort   m_serialPort;
        /// <summary>
        /// One flag per command from the most recent SendCommands call, replaced on every call;
        /// stays null until SendCommands has run once.
        /// </summary>
        private bool[]       m_completed;

        /// <summary>
        /// Only stores the defaults; no port is created or opened until a connect method or a send
        /// method calls InitChannel.
        /// </summary>
        public IFHS_Channel()
        {
            m_COMName    = DEFAULT_COM_NAME   ;
            m_bps        = DEFAULT_BPS        ;
            m_parity     = DEFAULT_PARITY     ;
            m_dataBits   = DEFAULT_DATA_BITS  ;
            m_stopBits   = DEFAULT_STOP_BITS  ;
            m_handshake  = DEFAULT_HANDSHAKE  ;
            m_timeout    = DEFAULT_TIMEOUT    ;
        }

        /// <summary>
        /// Closes the port through Disconnect, so a disposed channel can be reopened by a later
        /// send call.
        /// </summary>
        public virtual void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// Connect using the default serial settings.
        /// </summary>
        /// <returns></returns>
        public virtual bool DefaultConnect()
        {
            // Resets every setting, including the timeout, so values stored by an earlier Connect
            // call are discarded.
            m_COMName    = DEFAULT_COM_NAME   ;
            m_bps        = DEFAULT_BPS        ;
            m_parity     = DEFAULT_PARITY     ;
            m_dataBits   = DEFAULT_DATA_BITS  ;
            m_stopBits   = DEFAULT_STOP_BITS  ;
            m_handshake  = DEFAULT_HANDSHAKE  ;
            m_timeout    = DEFAULT_TIMEOUT  ;

            try
            {
                // InitChannel logs and rethrows whatever Open throws, but only IOException becomes
                // false here; other exceptions, such as UnauthorizedAccessException for a port in
                // use, reach the caller.
                return InitChannel();
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Connect using an assigned set of serial settings.
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public virtual bool Connect(string[] arguments)
        {
            try
            {
                // Expected layout: [0] port name, [1] bits per second, [2] parity, [3] data bits,
                // [4] stop bits, [5] handshake, [6] optional timeout in ms. Fields are assigned
                // one by one, so a failure partway leaves the earlier fields already changed; for
                // example, a bad parity word leaves the new port name and speed stored.
                m_COMName = arguments[0];
                // Numbers are parsed with the culture named by ConfigIO.DocCultureName, so group
                // separators follow that culture rather than the machine's.
                m_bps = int.Parse(arguments[1], CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat);
                m_parity = GetParityFromString(arguments[2]);
                m_dataBits = int.Parse(arguments[3], CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat);
                m_stopBits = GetStopBitsFromString(arguments[4]);
                m_handshake = GetHandshakeFromString(arguments[5]);
                // With only six arguments, the timeout falls back to the default instead of
                // keeping a value from an earlier Connect call.
                if (arguments.Length >= 7)
                {
                    m_timeout = int.Parse(arguments[6], CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat);
                }
                else
                {
                    m_timeout = DEFAULT_TIMEOUT;
                }

                try
                {
                    return InitChannel();
                }
                catch (IOException)
                {
                    return false;
                }
            }
            catch (IndexOutOfRangeException)
            {
                // Raised when fewer than six arguments are supplied, because indexing arguments[5]
                // or lower goes past the end of the array.
                OPCServer.LogEntry("IFHS Channel: Not enough arguments for serial connection.", EventLogEntryType.Warning, 2);
                return false;
            }
            catch (FormatException ex)
            {
                // Covers non-numeric speeds or data bits and unknown parity, stop bit or handshake
                // words, since the Get...FromString helpers throw FormatException.
                OPCServer.LogEntry("IFHS Channel: One of the serial connection parameters is invalid. Details: " + ex.Message, EventLogEntryType.Warning, 2);
                return false;
            }
        }

        /// <summary>
        /// Dispose of any allocated resources used in communications.
        /// </summary>
        public virtual void Disconnect()
        {
            // Does nothing when no port has been created or it is already closed, which lets both
            // Dispose and InitChannel call it unconditionally.
            if (m_serialPort != null && m_serialPort.IsOpen) {
                m_serialPort.Close();
            }
        }

        /// <summary>
        /// Make sure the channel is open and return the commands unchanged.
        /// </summary>
        /// <param name="commands"></param>
        /// <returns>Response</returns>
        public virtual object SendCommand(object[] commands, bool readCommand, NodeContactInfo contactInfo)
        {
            // Opens the port lazily. A false return from InitChannel becomes a plain Exception,
            // while exceptions thrown inside InitChannel pass through as they are.
            if (m_serialPort == null || !m_serialPort.IsOpen)
            {
                if (!InitChannel())
                {
                    throw new Exception("Failed to init channel!");
                }
            }
            // No bytes are written here; only the open-port check runs before the argument is
            // handed back.
            return commands;
        }

        /// <summary>
        /// Send multiple messages simultaneously to one or more nodes.
        /// </summary>
        /// <param name="commands"></param>
        /// <param name="read"></param>
        public virtual object[] SendCommands(object[][] commands, bool[] read, NodeContactInfo contactInfo)
        {
            // Test to be sure channel is initialized:
            if (m_serialPort == null || !m_serialPort.IsOpen)
            {
                if (!InitChannel())
                {
                    throw new Exception("Failed to init channel!");
                }
            }

            // The "longest" length is the total number of elements across all commands, because
            // every element becomes one byte of a single combined frame.
            int maxMsgLength = 0; int i, j;
            // Determine longest possible command length:
            for (i = 0; i < commands.Length; i++)
            {
                for (j = 0; j < commands[i].Length; j++) { maxMsgLength++; }
            }

            object[] response = new object[commands.Length];
            // The flags array is sized before transmission, so if Transmit throws,
            // GetCommandsStatus returns an all-false array of this length.
            m_completed = new bool[commands.Length];

            // Frame example: commands {{"5"},{"7","8"}} give 3 payload bytes, a 7-byte frame [6,
            // 0, addr, 0x14, 5, 7, 8], and count = 3 + 4 - 1 = 6. The count is cast to byte, so
            // 253 or more elements wrap around (253 gives 0).
            byte[] command = new byte[maxMsgLength + HEADER_LENGTH];
            // Construct length and address bytes and flag byte:
            byte count = (byte)(maxMsgLength + HEADER_LENGTH - 1);
            byte highAddress = 0;
            // Keeps only the address's low 8 bits, so 0x1234 is sent as 0x34; the high address
            // byte is always 0.
            byte lowAddress = (byte)(contactInfo.address & 255);
            command[0] = count;
            command[1] = highAddress;
            command[2] = lowAddress;
            command[3] = 0x14;

            // Add command message to command
            int cmdPos = HEADER_LENGTH;
            for (i = 0; i < commands.Length; i++)
            {
                for (j = 0; j < commands[i].Length; j++)
                {
                    // Each element must print as a decimal value from 0 to 255; anything else
                    // makes byte.Parse throw FormatException or OverflowException before anything
                    // is sent.
                    command[cmdPos++] = byte.Parse(commands[i][j].ToString());
                }
            }
            // Transmit the command and wait until the response completes or failure encountered:
            string[] responseStrings = Transmit(command, contactInfo);
            // Transmit returns twice as many strings as payload bytes, read as consecutive
            // key/value pairs. In the example above, 6 strings give the pairs (r0,r1), (r2,r3) and
            // (r4,r5).
            Dictionary<string, object> responseSet = new Dictionary<string, object>();
            for (int k = 0; k < responseStrings.Length; k++)
            {
                // The k++ inside the call takes the key at the even index and the value at the
                // following odd index. A repeated key makes Add throw, which is logged, and the
                // first value for that key is kept.
                try { responseSet.Add(responseStrings[k++], responseStrings[k]); }
                catch (Exception ex)
                {
                    OPCServer.LogEntry("IFHS Channel: Invalid response data. Additional information: " + ex.ToString(), EventLogEntryType.Warning, 2);
                }
            }
            // Map responses back onto commands
            for (int k = 0; k < response.Length; k++)
            {
                object tempResponse;
                // Multi-element commands produce an array with one slot per element;
                // single-element commands produce the bare value.
                if (commands[k].Length > 1)
                {
                    object[] combinedResponse = new object[commands[k].Length];
                    for (int l = 0; l < commands[k].Length; l++)
                    {
                        // Lookup uses the element as a string, so it must exactly match the
                        // decimal text Transmit produced: "5" matches but "05" does not. At the
                        // first element without a reply, the loop stops and the remaining slots
                        // stay null.
                        if (!responseSet.TryGetValue(commands[k][l] as string, out tempResponse)) { break; }
                        // Set as soon as the first element is found, so a multi-element command
                        // counts as completed even when later elements had no reply.
                        m_completed[k] = true;
                        combinedResponse[l] = tempResponse;
                    }
                    response[k] = combinedResponse;
                }
                else
                {
                    // A single command with no matching key leaves its response slot null and its
                    // flag false.
                    if (responseSet.TryGetValue(commands[k][0] as string, out tempResponse))
                    {
                        m_completed[k] = true;
                        response[k] = tempResponse;
                    }
                }
            }
            // Result slots line up with the commands array by index, as do the flags returned by
            // GetCommandsStatus.
            return response;
        }

        /// <summary>
        /// Get the status of each command complete or not. Call after a call to SendCommands.
        /// </summary>
        /// <returns></returns>
        public virtual bool[] GetCommandsStatus()
        {
            // Returns the live array, not a copy, and it is replaced by the next SendCommands
            // call.
            return m_completed;
        }

        /// <summary>
        /// Extract an int value from a response set. Handle all response conversions to the proper data type.
        /// </summary>
        /// <param name="response"></param>
        /// <param name="prefaces"></param>
        /// <returns></returns>
        public virtual int ExtractNumber(object response, object[] prefaces)
        {
            string res = response.ToString();
            // TestResponse runs on the text form first, so an exact "ERROR\r" reply becomes
            // CommandFailedException before any parsing.
            TestResponse(res);
            // Delegates the preface-based search to CommonFHInterface.ExtractInt32 with its flag
            // set to false, unlike ExtractRate and ExtractSum, which pass true.
            return PELRITRO.CommonFHInterface.ExtractInt32(res, prefaces, false);
        }

        /// <summary>
        /// Convert a string int response to an actual int
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public virtual int GetNumber(object response)
        {
            string res = response.ToString();
            TestResponse(res);
            // Expects the whole reply to be an integer in the configured culture; anything else
            // throws FormatException or OverflowException uncaught.
            return int.Parse(res, CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat);
        }

        /// <summary>
        /// Get the operation mode as a string
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public virtual string GetOperationMode(object response)
        {
            string res = response.ToString();
            TestResponse(res);
            // Make string lookup
            switch (res)
            {
                // Codes outside the table are returned unchanged, so "5" comes back as "5". The
                // other label lookups below follow the same rule.
                case "0": res = "Master"; break;
                case "1": res = "Repeater"; break;
                case "2": res = "Slave"; break;
            }
            return res;
        }

        /// <summary>
        /// Get whether repeaters are in the system as a string
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public virtual string GetRepeatersInSystem(object response)
        {
            string res = response.ToString();
            TestResponse(res);
            // Make string lookup
            switch (res)
            {
                // Maps "0" and "1" to "No" and "Yes"; any other text passes through as received.
                case "0": res = "No"; break;
                case "1": res = "Yes"; break;
            }
            return res;
        }

        /// <summary>
        /// Get the link rate as an int
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public virtual int GetLinkRate(object response)
        {
            string res = response.ToString();
            TestResponse(res);
            // Make value lookup
            switch (res)
            {
                // Codes 1 to 3 are link rate indexes. Any other reply is parsed as a literal
                // number, so "9600" gives 9600 and "4" gives 4.
                case "1": return 115200;
                case "2": return 172800;
                case "3": return 230400;
            }
            // Try to convert to integer:
            int resI;
            // Only FormatException is logged and rethrown; an out-of-range number raises
            // OverflowException without a log entry.
            try { resI = int.Parse(res, CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat); }
            catch (FormatException ex) {
                OPCServer.LogEntry("IFHS Channel: Radio response was not an integer value as expected.",
                    EventLogEntryType.Warning, 2);
                throw ex;
            }
            return resI;
        }

        /// <summary>
        /// Get the network type as a string
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public virtual string GetNetworkType(object response)
        {
            string res = response.ToString();
            TestResponse(res);
            // Make string lookup
            switch (res)
            {
                // Code "2" maps to a combined label; codes other than 0 to 2 are returned as
                // received.
                case "0": res = "Point-to-Multipoint"; break;
                case "1": res = "Point-to-Point"; break;
                case "2" : res = "P2P or E2E"; break;
            }
            return res;
        }

        /// <summary>
        /// Get the channel mode as a string
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public virtual string GetChannelMode(object response)
        {
            string res = response.ToString();
            TestResponse(res);
            // Make string lookup
            switch (res)
            {
                // Translates the serial interface code into its electrical interface name; unknown
                // codes pass through.
                case "0": res = "RS-232 interface"; break;
                case "1": res = "RS-485 half-duplex"; break;
                case "2": res = "RS-485 full-duplex"; break;
            }
            return res;
        }

        public virtual int GetBaudRate(object response)
        {
            string res = response.ToString();
            TestResponse(res);
            // Make value lookup
            switch (res)
            {
                // Codes run in reverse, from 14 (300 bps) down to 0 (230400 bps). Literal rates
                // such as "115200" fall through to the integer parse below, but a literal "1" is
                // read as code 1 and gives 115200.
                case "14": return 300; 
                case "13": return 600; 
                case "12": return 1200; 
                case "11": return 2400; 
                case "10": return 3600; 
                case "9": return 4800; 
                case "8": return 7200; 
                case "7": return 9600; 
                case "6": return 14400; 
                case "5": return 19200; 
                case "4": return 28800; 
                case "3": return 38400; 
                case "2": return 57600; 
                case "1": return 115200; 
                case "0": return 230400;
            }
            // Try to convert to integer:
            int resI;
            try { resI = int.Parse(res, CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat); }
            catch (FormatException ex)
            {
                OPCServer.LogEntry("IFHS Channel: Radio response was not an integer value as expected.",
                    EventLogEntryType.Warning, 2);
                throw ex;
            }
            return resI;
        }

        public virtual string GetDataFormat(object response)
        {
            string res = response.ToString();
            TestResponse(res);
            switch (res)
            {
                // Each label is data bits, parity letter (N, E or O) and stop bits; for example,
                // code 3 is 8 data bits, even parity, 1 stop bit. "0" and codes above 10 are
                // returned unchanged.
                case "1": res = "8N1"; break;
                case "2": res = "8N2"; break;
                case "3": res = "8E1"; break;
                case "4": res = "8O1"; break;
                case "5": res = "7N1"; break;
                case "6": res = "7N2"; break;
                case "7": res = "7E1"; break;
                case "8": res = "7O1"; break;
                case "9": res = "7E2"; break;
                case "10": res = "7O2"; break;
            }
            return res;
        }

        /// <summary>
        /// Get the DBmString
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public virtual string GetDBmNumber(object response)
        {
            string res = response.ToString();
            TestResponse(res);
            // Appends the unit to the raw text without parsing it, so "-72" becomes "-72 dBm".
            res += " dBm";
            return res;
        }

        public string GetTemperature(object response)
        {
            string res = response.ToString();
            TestResponse(res);
            // Like GetDBmNumber, this only appends a unit: "75" becomes "75°F".
            return res + "°F";
        }
        
        /// <summary>
        /// Extract a rate from a string.
        /// Extract integers from two response string sections. Divide the former by the latter.
        /// Return that result as a double.
        /// </summary>
        /// <param name="response"></param>
        /// <param name="prefaces1"></param>
        /// <param name="prefaces2"></param>
        /// <returns></returns>
        public virtual double ExtractRate(object response, object[] prefaces1, object[] prefaces2)
        {
            string res = response.ToString();
            TestResponse(res);
            // Both integers come from the same reply text, each located by its own preface list.
            int numerator = PELRITRO.CommonFHInterface.ExtractInt32(res, prefaces1, true);
            int denominator = PELRITRO.CommonFHInterface.ExtractInt32(res, prefaces2, true);
            // Division is done in double, so 3 and 4 give 0.75, and a zero denominator gives
            // infinity or NaN instead of throwing.
            return Convert.ToDouble(numerator) / Convert.ToDouble(denominator);
        }

        /// <summary>
        /// Extract string from the response with preface test.
        /// </summary>
        /// <param name="response"></param>
        /// <param name="prefaces"></param>
        /// <returns></returns>
        public virtual string ExtractString(object response, object[] prefaces)
        {
            string res = response.ToString();
            TestResponse(res);
            return PELRITRO.CommonFHInterface.ExtractString(res, prefaces, false);
        }

        public virtual int ExtractSum(object response, object[] prefaces)
        {
            string res = response.ToString();
            int sum = 0;
            TestResponse(res);
            // Each element of prefaces is itself a preface list for one section of the reply, and
            // the integers found are added together; for example, sections holding 10 and 5 give
            // 15.
            foreach (object o in prefaces)
            {
                sum += CommonFHInterface.ExtractInt32(res, o as object[], true);
            }
            return sum;
        }

        public virtual int MultiCommandExtractSum(object response, object[] prefaces)
        {
            // Expects the object[] that SendCommands builds for a multi-element command; a single
            // value or null is rejected with CommandFailedException.
            object[] rArr = response as object[];
            if (rArr == null) { throw new CommandFailedException("Attempting to process invalid command response!"); }
            byte[] packedNums = new byte[4];
            // Each reply entry is a byte value from 0 to 255. More than four entries overflow the
            // buffer with IndexOutOfRangeException, and fewer than four leave the high bytes zero.
            for (int i = 0; i < rArr.Length; i++) { packedNums[i] = byte.Parse(rArr[i].ToString()); }
            // BitConverter uses the machine's byte order; on little-endian hardware, entries {1,
            // 2} give 1 + 2×256 = 513.
            return BitConverter.ToInt32(packedNums, 0);
        }

        public virtual double MultiCommandExtractFloat(object response, object[] prefaces)
        {
            object[] rArr = response as object[];
            if (rArr == null) { throw new CommandFailedException("Attempting to process invalid command response!"); }
            byte[] packedNums = new byte[8];
            for (int i = 0; i < rArr.Length; i++) { packedNums[i] = byte.Parse(rArr[i].ToString()); }
            // Packs up to eight reply bytes and reinterprets them as an IEEE-754 double in machine
            // byte order; missing bytes stay zero.
            return BitConverter.ToDouble(packedNums, 0);
        }

        public virtual double GetVoltage(object response, object[] prefaces)
        {
            object[] rArr = response as object[];
            if (rArr == null) { throw new CommandFailedException("Attempting to process invalid command response!"); }
            byte[] packedNums = new byte[4];
            for (int i = 0; i < rArr.Length; i++) { packedNums[i] = byte.Parse(rArr[i].ToString()); }
            int intV = BitConverter.ToInt32(packedNums, 0);
            // Raw integer times 36194, divided by 256 and then by 1000; for example, a raw value
            // of 256 gives 36.194.
            return intV * 36194.0 / 256.0 / 1000.0;
        }

        public virtual bool CheckStatus(object response)
        {
            object[] rArr = response as object[];
            if (rArr == null) { throw new CommandFailedException("Attempting to process invalid command response!"); }
            // Elements that are not strings become null and never match. One matching element is
            // enough to return false.
            foreach (object o in rArr)
            {
                string oS = o as string;
                if (oS == ERROR_RESPONSE) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Transmit a command and receive a response.
        /// </summary>
        /// <param name="fullRequest"></param>
        /// <returns></returns>
        protected virtual string[] Transmit(byte[] fullRequest, NodeContactInfo contactInfo)
        {
            // Reply size is derived from the payload: for 3 payload bytes, Transmit reads 3 × 2 +
            // 4 = 10 bytes and yields 6 strings, two per payload byte.
            int responseLength = fullRequest.Length - HEADER_LENGTH;
            int messageLength = responseLength * 2;
            int serialCmdLength = responseLength * 2 + HEADER_LENGTH;
            string[] response = new string[messageLength];
            byte[] serialResponse = new byte[serialCmdLength];
            try
            {
                // Clearing both buffers first keeps stale bytes from an earlier exchange from
                // being read as part of this reply.
                m_serialPort.DiscardOutBuffer();
                m_serialPort.DiscardInBuffer();
                m_serialPort.Write(fullRequest, 0, fullRequest.Length);
                // Fixed two-second pause to let the device assemble its reply before reading;
                // every call takes at least this long.
                Thread.Sleep(2000);
                
                // A single Read call returns whatever bytes are available, up to the requested
                // length. Bytes it leaves unfilled stay 0 and are reported as "0". If nothing
                // arrives within ReadTimeout, it throws TimeoutException.
                m_serialPort.Read(serialResponse, 0, serialCmdLength);

                // Skips the reply's header bytes and stores each remaining byte as its decimal
                // text, such as 20 becoming "20"; SendCommands matches keys against this form.
                for (int i = HEADER_LENGTH; i < serialResponse.Length; i++)
                {
                    response[i - HEADER_LENGTH] = serialResponse[i].ToString();
                }
                return response;
            }
            catch (Exception ex)
            {
                OPCServer.LogEntry("IFHS Channel: Communication with radio failed! Details: " + ex.ToString(),
                    EventLogEntryType.Warning, 2);
                // Closing the port on any failure makes the next SendCommand or SendCommands call
                // reopen it through InitChannel.
                Disconnect();
                throw ex;
            }
        }

        protected virtual void TestResponse(string response)
        {
            // Only null or the exact error text is rejected; other replies are accepted as they
            // are.
            if (response == null || response == ERROR_RESPONSE)
            {
                OPCServer.LogEntry("Radio replied with an error response signal! The command sent may be invalid.", 
                    EventLogEntryType.Warning, 2);
                throw new CommandFailedException("IFHS Channel: Command responded with ERROR\r!");
            }
        }

        protected static Parity GetParityFromString(string s)
        {
            // Lower-casing makes the match case-insensitive, so "Even" and "EVEN" both give
            // Parity.Even. Unrecognised words end in FormatException, which Connect catches.
            s = s.ToLower();
            switch (s)
            {
                case ("none"): return Parity.None;
                case ("even"): return Parity.Even;
                case ("mark"): return Parity.Mark;
                case ("odd"): return Parity.Odd;
                case ("space"): return Parity.Space;
            }
            // Uh.... shouldn't be here....
            throw new FormatException("Invalid Parity value!");
        }

        protected static StopBits GetStopBitsFromString(string s)
        {
            // Same lower-case matching as parity; accepted words are none, one, onepointfive and
            // two.
            s = s.ToLower();
            switch (s)
            {
                case ("none"): return StopBits.None;
                case ("one"): return StopBits.One;
                case ("onepointfive"): return StopBits.OnePointFive;
                case ("two"): return StopBits.Two;
            }
            // Uh.... shouldn't be here....
            throw new FormatException("Invalid StopBits value!");
        }

        protected static Handshake GetHandshakeFromString(string s)
        {
            // Handshake words are matched with internal capitals removed, so "RequestToSend"
            // lower-cases to "requesttosend".
            s = s.ToLower();
            switch (s)
            {
                case ("none"): return Handshake.None;
                case ("requesttosend"): return Handshake.RequestToSend;
                case ("requesttosendxonxoff"): return Handshake.RequestToSendXOnXOff;
                case ("xonxoff"): return Handshake.XOnXOff; 
            }
            // Uh.... shouldn't be here....
            throw new FormatException("Invalid Handshake value!");
        }

        /// <summary>
        /// Initialize a channel.
        /// </summary>
        /// <returns></returns>
        private bool InitChannel()
        {
            try
            {   // Dispose of any open connection:
                // Closes any previously opened port first, so repeated connects don't leave the
                // old port holding the COM name.
                Disconnect();
                // Create new serial port connection:
                m_serialPort = new SerialPort(m_COMName, m_bps, m_parity, m_dataBits, m_stopBits);
                m_serialPort.Handshake = m_handshake;
                // The same timeout value limits both reads and writes, and it is taken from the
                // settings stored by the last connect call.
                m_serialPort.ReadTimeout = m_timeout;
                m_serialPort.WriteTimeout = m_timeout;
                // Open it:
                m_serialPort.Open();
                // Open throws on failure rather than returning, so the catch below handles errors;
                // the return value reports the port's state after a successful Open.
                return m_serialPort.IsOpen;
            }
            catch (Exception ex)
            {   // On issue, log event and rethrow;
                // Alert user of failed intialization check:
                OPCServer.LogEntry("IFHS Channel: Failed to communicate to channel. Check power supply to radio and configuration settings. Additional information: " +
                    ex.ToString(), EventLogEntryType.Warning, 2);
                // Logs with advice about power and settings, then rethrows, leaving the decision
                // to catch or convert to false to the callers.
                throw ex;
            }
        }
    }

    /// <summary>
    /// Base type for channel errors, so callers can catch this one type to handle both generic
    /// channel faults and failed commands.
    /// </summary>
    public class IFHSChannelException : Exception
    {
        public IFHSChannelException()
            : base("Generic IFHE channel exception.")
        {
        }
        public IFHSChannelException(string message)
            : base(message)
        {
        }
        public IFHSChannelException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        public IFHSChannelException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown when the radio replies with the error text, or when a multi-byte decoder receives
    /// something other than an object[].
    /// </summary>
    public class CommandFailedException : IFHSChannelException
    {
        public CommandFailedException()
            : base("Radio command failed.")
        {
        }
        public CommandFailedException(string message)
            : base(message)
        {
        }
        public CommandFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        public CommandFailedException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
