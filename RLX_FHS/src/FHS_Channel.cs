using System;
using ZalnoLio;
using System.IO.Ports;
using PELRITRO;
using ConfigurationIO;

namespace RLX_FHS
{
    /// <summary>
    /// This class provides the interface to access the radio using a standard serial port on the host device. This
    /// interface is based on the existing functionality of the legacy applications, and it adds the ability to protect
    /// transmissions in a multi-threaded environment and the ability to send a list of commands. Although some error checking
    /// and standard passback is available, many methods within this class throw exceptions if the command fails. This interface
    /// also does not support any sophisticated communication to confirm that the serial device connected to the radio is in fact
    /// a RalreTo device. The user must take responsibility for ensuring proper channel type and communication settings.
    /// </summary>
    public class FHS_Channel : IDisposable
    {
        /// <summary>
        /// The character used to separate the command from the radio address in the serial transmission.
        /// </summary>
        private const char ADDRESS_SPACER = ';';

        /// <summary>
        /// The character used to terminate the serial transmission.
        /// </summary>
        private const char COMMAND_END = '\r';

        /// <summary>
        /// The channel label that is added to the beginning of the log entry for all log messages. 
        /// </summary>
        private const string CHANNEL_LABEL = "FHS Channel: ";

        /// <summary>
        /// The expected reply to an improperly constructed command to the radio.
        /// </summary>
        private const string ERROR_RESPONSE = "ERROR\r";

        /// <summary>
        /// The character sequence used to test the Serial Port when establishing the connection.
        /// </summary>
        private const string TEST_COMMAND = "ATI";

        /// <summary>
        /// The default COM port used when no alternative has been specified.
        /// </summary>
        private const string DEFAULT_COM_NAME = "COM1";

        /// <summary>
        /// The default baud rate used when no alternative has been specified.
        /// </summary>
        private const int DEFAULT_BPS = 115200;

        /// <summary>
        /// The default parity used when no alternative has been specified.
        /// </summary>
        private const Parity DEFAULT_PARITY = Parity.None;

        /// <summary>
        /// The default number of data bits used when no alternative has been specified.
        /// </summary>
        private const int DEFAULT_DATA_BITS = 8;

        /// <summary>
        /// The default number of stop bits used when no alternative has been specified.
        /// </summary>
        private const StopBits DEFAULT_STOP_BITS = StopBits.One;

        /// <summary>
        /// The default handshake type used when no alternative has been specified.
        /// </summary>
        private const Handshake DEFAULT_HANDSHAKE = Handshake.None;

        /// <summary>
        /// The default number of milliseconds to wait for a response from the Serial Port when no alternative has been specified.
        /// </summary>
        private const int DEFAULT_TIMEOUT = 5000;
        
        /// <summary>
        /// The number of the COM port that serial communication will run over.
        /// </summary>
        private string m_COMName;
        
        /// <summary>
        /// The speed of communication in bits per second.
        /// </summary>
        private int m_bps;

        /// <summary>
        /// The type of parity used for checking the accuracy of the communication data.
        /// </summary>
        private Parity m_parity;

        /// <summary>
        /// The number of bits used for communication.
        /// </summary>
        private int m_dataBits;

        /// <summary>
        /// The number of unused gaps between signals that are allowed.
        /// </summary>
        private StopBits m_stopBits;
        
        /// <summary>
        /// The port control signal that is to be used to prevent errors.
        /// </summary>
        private Handshake m_handshake;

        /// <summary>
        /// The number of milliseconds to wait for a response before timing out.
        /// </summary>
        private int m_timeout;

        /// <summary>
        /// The actual port object that the connection will use.
        /// </summary>
        private SerialPort m_sp;

        /// <summary>
        /// A list containing the up to date state of every command sent in the last transmission.
        /// </summary>
        private bool[] m_completed;

        /// <summary>
        /// The basic constructor for the FHS_Channel interface. All fields are initialized to appropriate default values.
        /// </summary>
        public FHS_Channel()
        {
            // Nothing is opened here. The first SendCommand or SendCommands call opens the port
            // with these settings.
            m_COMName = DEFAULT_COM_NAME;
            m_bps = DEFAULT_BPS;
            m_parity = DEFAULT_PARITY;
            m_dataBits = DEFAULT_DATA_BITS;
            m_stopBits = DEFAULT_STOP_BITS;
            m_handshake = DEFAULT_HANDSHAKE;
            m_timeout = DEFAULT_TIMEOUT;
        }

        /// <summary>
        /// Required by IDisposable.
        /// </summary>
        public virtual void Dispose()
        {
            // This only closes the port and leaves m_sp set, so a later SendCommand reopens it
            // with the stored settings.
            Disconnect();
        }

        /// <summary>
        /// This method initializes all the communication variables to the defaults defined
        /// and then attempts to initialize communication with the radio at that location. This 
        /// method would only work if all other settings (except the COM port) were already
        /// defaults.
        /// </summary>
        /// <returns>True if the communication is successful. Otherwise false.</returns>
        public virtual bool DefaultConnect()
        {
            // Every setting is reset, including the port name. Values from an earlier Connect call
            // are discarded.
            m_COMName = DEFAULT_COM_NAME;
            m_bps = DEFAULT_BPS;
            m_parity = DEFAULT_PARITY;
            m_dataBits = DEFAULT_DATA_BITS;
            m_stopBits = DEFAULT_STOP_BITS;
            m_handshake = DEFAULT_HANDSHAKE;
            m_timeout = DEFAULT_TIMEOUT;

            // InitChannel logs and rethrows every failure. Only IOException becomes false here;
            // other errors, such as a port already in use, reach the caller.
            try
            {
                return InitChannel();
            }
            catch (System.IO.IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// This method opens up a serial communication port with the radio. The details of this communication are defined
        /// in the string array parameter, which is assumed to have the COM port as the first value, the baud rate as the second
        /// value, hte parity as the third value, the number of data bits as the fourth value, the stop bit configuration as the
        /// fifth value, and the handshake type as the sixth value. If there is a seventh value, it is
        /// interpreted as the time in MILLISECONDS to wait for a serial command to be echoed to this node. 
        /// The "Connect" method initializes the class with these parameters and then tests the connection
        /// to the radio. If the test registers no response (also in MILLISECONDS), it throws an exception and
        /// returns;
        /// </summary>
        /// <param name="arguments">An array of required data to communicate with the radio.</param>
        /// <returns>True if the communication is successful. Otherwise false.</returns>
        public virtual bool Connect(string[] arguments)
        {
            try
            {
                // Values are read by fixed position and each field is assigned as soon as it
                // parses. If a later value fails, the earlier fields keep their new values and the
                // current port stays as it was.
                m_COMName = arguments[0];
                // Numbers are parsed with the configuration document's culture, not the machine's,
                // so the format follows the saved file.
                m_bps = int.Parse(arguments[1], System.Globalization.CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat);
                m_parity = GetParityFromString(arguments[2]);
                m_dataBits = int.Parse(arguments[3], System.Globalization.CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat);
                m_stopBits = GetStopBitsFromString(arguments[4]);
                m_handshake = GetHandshakeFromString(arguments[5]);
                // The seventh value is optional. The same timeout is used for both reads and
                // writes.
                if (arguments.Length >= 7)
                {
                    m_timeout = int.Parse(arguments[6], System.Globalization.CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat);
                }
                else
                {
                    m_timeout = DEFAULT_TIMEOUT;
                }
                // Only IOException is mapped to false. The outer handlers catch only missing or
                // malformed arguments, so any other failure from InitChannel propagates.
                try
                {
                    return InitChannel();
                }
                catch (System.IO.IOException)
                {
                    return false;
                }
            }
            catch (IndexOutOfRangeException)
            {
                OPCServer.LogEntry(CHANNEL_LABEL + "Not enough arguments for serial connection.", System.Diagnostics.EventLogEntryType.Warning, 2); 
                return false; 
            }
            catch (FormatException fe)
            {
                OPCServer.LogEntry(CHANNEL_LABEL + "One of the serial connection parameters is invalid. Details: " + fe.Message, System.Diagnostics.EventLogEntryType.Warning, 2);
                return false;
            }
        }

        /// <summary>
        /// This method closes the serial port if nescesary.
        /// </summary>
        public virtual void Disconnect()
        {
            // Close leaves m_sp non-null with IsOpen false. The send methods treat that as a
            // signal to reopen.
            if((m_sp != null) && (m_sp.IsOpen == true))
            {
                m_sp.Close();
            }
        }

        /// <summary>
        /// This method passes the commands of a single node along to the CommonFHInterface Universal Channel Method.
        /// See the CommonFHInterface class for details but uses the serial port transmit function for radio communication.
        /// </summary>
        /// <param name="commands">The commands to process.</param>
        /// <param name="readCommand">True if this is a read operation or false if a write.</param>
        /// <param name="contactInfo">The contact information to use (A serial port does not use this). </param>
        /// <returns>The responses from the commands.</returns>
        public virtual object SendCommand(object[] commands, bool readCommand, NodeContactInfo contactInfo)
        {
            // This reopens lazily, for example after Transmit closed the port on a failure.
            // InitChannel throws on most errors, so this exception is reached only when Open
            // returned but the port reports closed.
            if (m_sp == null || !m_sp.IsOpen)
            {
                if (!InitChannel())
                {
                    throw new Exception("Failed to init channel!");
                }
            }
            // CommonFHInterface does the sequencing. This channel supplies only the command
            // formatting and the single-line transmit.
            return CommonFHInterface.SendCommand(commands, readCommand, contactInfo, new CommonFHInterface.CreateReadCommandFunction(this.CreateReadCommand),
                new CommonFHInterface.CreateWriteCommandFunction(this.CreateWriteCommand), new CommonFHInterface.TransmitFunction(this.Transmit));
        }

        /// <summary>
        /// This method returns a list of responses from a list of commands and a list of corresponding read booleans. It just passes the parameters
        /// along to the good old common functions to take care of the heavy lifting.
        /// </summary>
        /// <param name="commands">The list of sub command lists to execute for each node.</param>
        /// <param name="read">The list of corresponding read booleans.</param>
        /// <param name="contactInfo">The contact information to use for every command (in the serial port's case, this is not used).</param>
        /// <returns>The list of responses for each node command set.</returns>
        public virtual object[] SendCommands(object[][] commands, bool[] read, NodeContactInfo contactInfo)
        {
            if (m_sp == null || !m_sp.IsOpen)
            {
                if (!InitChannel())
                {
                    throw new Exception("Failed to init channel!");
                }
            }
            // m_completed is passed by reference and refilled for each batch. It stays null until
            // the first SendCommands call.
            return CommonFHInterface.SendCommands(commands, read, contactInfo, new CommonFHInterface.CreateReadCommandFunction(this.CreateReadCommand),
                new CommonFHInterface.CreateWriteCommandFunction(this.CreateWriteCommand), new CommonFHInterface.TransmitFunction(this.Transmit), out m_completed);
        }

        /// <summary>
        /// This method get the command status data from the last transmission. Command data is the completion state of every command sent
        /// in the last transmission, corresponding to the index number of the list of commands.
        /// </summary>
        /// <returns>This method returns a list of all successfully completed commands, corresponding to the index of commands sent in the last transmission.</returns>
        public virtual bool[] GetCommandsStatus()
        {
            // The field itself is returned, not a copy, so the next batch changes what an earlier
            // caller holds.
            return m_completed;
        }

        /// <summary>
        /// This method extracts an integer that is not separated by spacer characters from the response data. For example, it might extract 11 from a command containing
        /// the data [someText somemoreText ... 11]. The valid parameters are defined by the method ExtractInt32DifferentPrefaces().
        /// This method uses location criteria (see cmdSig xml documentation) to extract the number and then converts it to an integer.
        /// This method will throw an exception in the event of failure (failure to parse or if the command is an error response ERROR\r).
        /// </summary>
        /// <param name="response">The response to extract from.</param>
        /// <param name="prefaces">The list of location sets of prefaces.</param>
        /// <returns>The extracted integer.</returns>
        public virtual int ExtractNumber(object response, object[] prefaces)
        {
            // ToString is called before TestResponse, so a null response throws
            // NullReferenceException instead of CommandFailedException.
            string r = response.ToString();
            TestResponse(r);
            return CommonFHInterface.ExtractInt32(r, prefaces, false);
        }

        /// <summary>
        /// This method converts a string containing a number to an integer. A response that is not sent to this method may cause a crash exception
        /// if it contains a string ERROR\r.
        /// </summary>
        /// <param name="response">The response to extract from.</param>
        /// <returns>The extracted integer.</returns>
        public virtual int GetNumber(object response)
        {
            string r = response.ToString();
            TestResponse(r);
            // ReadLine strips only the default "\n" NewLine, so replies keep a trailing '\r'.
            // int.Parse accepts it as trailing white space, so "42\r" gives 42.
            return (int.Parse(r, System.Globalization.CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat));
        }

        /// <summary>
        /// This method extracts a rate value from a response. A rate value is expressed by two integers (usually two integers separated
        /// by spacing characters) where the float rate value is the result of dividing the first integer by the second integer. For example,
        /// if the two integers extracted were 4 and 5 the rate would be 4 / 5, or 0.8. This corresponds to the bandwidth rate and interference rate of a channel.
        /// The valid parameters of are defined by the method ExtractInt32DifferentPrefaces().
        /// This method will throw an exception in the event of failure (failure to parse, disivion by zero, or if the command is an error response ERROR\r.
        /// </summary>
        /// <param name="response">The response to extract from.</param>
        /// <param name="prefaces1">The list of location sets of prefaces for the first integer.</param>
        /// <param name="prefaces2">The list of location sets of prefaces for the second integer.</param>
        /// <returns>The result of the division of the two numbers.</returns>
        public virtual double ExtractRate(object response, object[] prefaces1, object[] prefaces2)
        {
            string r = response.ToString();
            TestResponse(r);
            // Both values are cast to double before dividing, so 4 and 5 give 0.8 rather than the
            // integer result 0.
            return ((double)CommonFHInterface.ExtractInt32(r, prefaces1, true)) / ((double)CommonFHInterface.ExtractInt32(r, prefaces2, true));
        }

        /// <summary>
        /// This method extracts a string from the response. This method uses location criteria to extract the string.
        /// </summary>
        /// <param name="response">The response to extract from.</param>
        /// <param name="prefaces">The list of location sets of prefaces.</param>
        /// <returns>The extracted string.</returns>
        public virtual string ExtractString(object response, object[] prefaces)
        {
            string r = response.ToString();
            TestResponse(r);
            return CommonFHInterface.ExtractString(r, prefaces, false);
        }

        /// <summary>
        /// This method extracts multiple integers from one string and adds them together. This can be used to extract sums of signal levels for diversity nodes.
        /// The valid parameters of are defined by the method ExtractInt32DifferentPrefaces().
        /// This method will throw an exception in the event of failure (failure to parse, disivion by zero, or if the command is an error response ERROR\r.
        /// </summary>
        /// <param name="response">The response to extract from.</param>
        /// <param name="prefaces">The list of location sets of prefaces.</param>
        /// <returns>The sum of the extracted numbers.</returns>
        public virtual int ExtractSum(object response, object[] prefaces)
        {
            string r = response.ToString();
            int sum = 0;
            TestResponse(r);
            // Each entry of prefaces is its own location set. For example, sets yielding 12 and 15
            // return 27. An entry that is not an object[] is passed as null. An empty list returns
            // 0 once the response passes TestResponse.
            foreach (object ob in prefaces)
            {
                sum += CommonFHInterface.ExtractInt32(r, ob as object[], true);
            }
            return sum;
        }

        /// <summary>
        /// This method extracts multiple integers from a multiple commmand response. This can be used to extract sums of signal levels for diversity nodes.
        /// The valid parameters of are defined by the method ExtractInt32DifferentPrefaces().
        /// This method will throw an exception in the event of failure (failure to parse, disivion by zero, or if the command is an error response ERROR\r.
        /// Note that this method assumes the ith command in the distributor list is the ith command of the main c&c, and therefore its corresponding preface
        /// should also correlate.
        /// </summary>
        /// <param name="response">The responses to extract from.</param>
        /// <param name="prefaces">The corresponding lists of locations sets of prefaces.</param>
        /// <returns>The sum of the extracted numbers.</returns>
        public virtual int MultiCommandExtractSum(object response, object[] prefaces)
        {
            object[] responses = response as object[];
            int sum = 0;
            if (responses == null)
            {
                throw new CommandFailedException("Attempting to process invalid command response!");
            }
            else
            {
                // Responses are paired with prefaces by index. There must be at least
                // prefaces.Length responses and any extra ones are ignored. A non-string entry
                // becomes null and TestResponse rejects it.
                for (int i = 0; i < prefaces.Length; i++)
                {
                    TestResponse(responses[i] as string);
                    sum += CommonFHInterface.ExtractInt32(responses[i] as string, prefaces[i] as object[], true);
                }
                return sum;
            }
        }

        /// <summary>
        /// This method checks the validity of a command. Command validity is defined as any command response not being the ERROR\r signal.
        /// </summary>
        /// <param name="response">The response to check.</param>
        /// <returns>True if the response is valid, else false.</returns>
        public virtual bool CheckStatus(object response)
        {
            // A non-array response throws instead of returning false. Non-string entries are
            // skipped. An empty array counts as valid.
            object[] responses = response as object[];
            if (responses == null)
            {
                throw new CommandFailedException("Attempting to process invalid command response!");
            }
            else
            {
                    foreach(object ob in responses)
                    {
                        string s = ob as string;
                        // Only an exact match with "ERROR\r" counts as an error, since ReadLine
                        // leaves the '\r' in place. A bare "ERROR" passes.
                        if(s == ERROR_RESPONSE)
                        {
                            return false;
                        }
                    }
                    return true;
            }
        }

        /// <summary>
        /// This method creates a valid read command from the user and the node information given.
        /// </summary>
        /// <param name="command">The base command, without address information or command endings.</param>
        /// <param name="contactInfo">The radio node contact information.</param>
        /// <returns>The formatted command.</returns>
        protected virtual string CreateReadCommand(string command, NodeContactInfo contactInfo)
        {
            // For example, command "CMD" with address 12 becomes "CMD;12\r". WriteLine then
            // appends NewLine.
            return (command + ADDRESS_SPACER + contactInfo.address + COMMAND_END);
        }

        /// <summary>
        /// This method creates a valid write command from the user and the node information given.
        /// </summary>
        /// <param name="command">The base command, without value, address information or command endings.</param>
        /// <param name="contactInfo">The radio node contact information.</param>
        /// <returns>The formatted command.</returns>
        protected virtual string CreateWriteCommand(string command, object value, NodeContactInfo contactInfo)
        {
            // The value follows the command with no separator: "CMD", 7 and address 12 give
            // "CMD7;12\r". A null value throws here.
            return (command + value.ToString() + ADDRESS_SPACER + contactInfo.address + COMMAND_END);
        }

        /// <summary>
        /// This method writes a single command to a radio node over the serial port connection and returns the
        /// line read back as the response. If the communication fails, the failure is logged, the port is closed
        /// and the exception is rethrown.
        /// </summary>
        /// <param name="command">A command string to process.</param>
        /// <param name="contactInfo">The contact information for the node. This represents the node info for local transmission
        /// on serial ports</param>
        /// <returns>The command response to the given command.</returns>
        protected virtual string Transmit(string command, NodeContactInfo contactInfo)
        {
            try
            {
                // Exactly one reply line is read per command, and replies are matched to commands
                // only by order. ReadLine blocks until NewLine arrives or ReadTimeout expires with
                // a TimeoutException.
                m_sp.WriteLine(command);

                return m_sp.ReadLine();
            }
            catch(Exception exc)
            {
                OPCServer.LogEntry(CHANNEL_LABEL + "Communication with radio failed! Details: " + exc.ToString(), System.Diagnostics.EventLogEntryType.Warning, 2);
                // Closing discards the port's buffers, so a late reply cannot be paired with the
                // next command. The next send reopens the port.
                Disconnect();
                throw exc;
            }
        }

        /// <summary>
        /// This method tests the response to a command for the standard response signal defining no valid command. It throws an exception in the event of a failue.
        /// </summary>
        /// <param name="response">The response to test.</param>
        protected virtual void TestResponse(string response)
        {
            // A null response, such as a non-string entry cast with as, is rejected the same way
            // as the radio's error reply.
            if ((response == null) || (response == ERROR_RESPONSE))
            {
                OPCServer.LogEntry("Radio replied with an error response signal! The command sent may be invalid.",
                    System.Diagnostics.EventLogEntryType.Warning, 2);
                throw new CommandFailedException("FHS Channel: Command responded with ERROR\r!");
            }
        }

        /// <summary>
        /// This method extracts a parity type from a serialization of that type.
        /// </summary>
        /// <param name="s">The string containing the parity type.</param>
        /// <returns>The extracted parity type.</returns>
        protected static Parity GetParityFromString(string s)
        {
            // Matching ignores case, so "None" and "NONE" both work. Unknown text throws
            // FormatException, which Connect logs and turns into false.
            s = s.ToLower();
            switch (s)
            {
                case "none":
                    return Parity.None;
                case "even":
                    return Parity.Even;
                case "mark":
                    return Parity.Mark;
                case "odd":
                    return Parity.Odd;
                case "space":
                    return Parity.Space;
                default:
                    throw new FormatException("Invalid Parity value!");
            }
        }

        /// <summary>
        /// This method extracts a stop bit setting from a serialized value.
        /// </summary>
        /// <param name="s">The serialized value.</param>
        /// <returns>The extracted stop bit value.</returns>
        protected static StopBits GetStopBitsFromString(string s)
        {
            // StopBits.None parses here, but SerialPort rejects it when the port is built. That
            // error comes out of InitChannel, not as a FormatException.
            s = s.ToLower();
            switch (s)
            {
                case "none":
                    return StopBits.None;
                case "one":
                    return StopBits.One;
                case "onepointfive":
                    return StopBits.OnePointFive;
                case "two":
                    return StopBits.Two;
                default:
                    throw new FormatException("Invalid StopBits value!");
            }
        }

        /// <summary>
        /// This method extracts a handshake value from a serialized value.
        /// </summary>
        /// <param name="s">The serialized value.</param>
        /// <returns>The extracted handshake value.</returns>
        protected static Handshake GetHandshakeFromString(string s)
        {
            // The accepted names are the Handshake enum names in lower case.
            s = s.ToLower();
            switch (s)
            {
                case "none":
                    return Handshake.None;
                case "requesttosend":
                    return Handshake.RequestToSend;
                case "requesttosendxonxoff":
                    return Handshake.RequestToSendXOnXOff;
                case "xonxoff":
                    return Handshake.XOnXOff;
                default:
                    throw new FormatException("Invalid Handshake value!");
            }
        }

        /// <summary>
        /// This method disconnects from any open serial port and initializes a new connection.
        /// </summary>
        /// <returns>True if the connection is successful, false otherwise.</returns>
        private bool InitChannel()
        {
            //open serial port:
            try
            {
                // The old port must release the COM name before a new object opens the same name,
                // or Open fails with the port in use.
                Disconnect();
                m_sp = new SerialPort(m_COMName, m_bps, m_parity, m_dataBits, m_stopBits);
                // All settings are applied before Open.
                m_sp.Handshake = m_handshake;
                m_sp.ReadTimeout = m_timeout;
                m_sp.WriteTimeout = m_timeout;
                m_sp.Open();
                // Open throws on most failures, so a false return is uncommon.
                return m_sp.IsOpen;
            }
            catch(Exception exc)
            {
                OPCServer.LogEntry(CHANNEL_LABEL + "Failed to communicate to channel. Verify COM port is not in use. Check power supply to radio and configuration settings. " +
                    "Additional information: " + exc.ToString(), System.Diagnostics.EventLogEntryType.Warning, 2);
                // Every failure is logged here and rethrown. Each caller decides which exception
                // types become a false result.
                throw exc;
            }
        }
    }
}
