namespace RLX_IFHE
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Text;
    using System.Diagnostics;
    
    using SnmpSource;
    using ConfigurationIO;
    using ZalnoLio;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The main interface of our channel for the OPC Server. Holds the channel configuration and sends SNMP requests to the radios.
    /// </summary>
    public class IFHE_Channel : IDisposable
    {
        /// <summary>
        /// Message label to be logged in the event viewer when an error/debugging information happens related to this module
        /// </summary>
        private const string CHANNEL_LABEL = "IFHE Channel: ";
        /// <summary>
        /// Default setting for logging
        /// </summary>
        private const bool DEFAULT_LOGGING = false;
        /// <summary>
        /// Default log file
        /// </summary>
        private const string DEFAULT_LOG_FILE = "";
        /// <summary>
        /// Default SNMP version for this connection
        /// </summary>
        private const SnmpVersion DEFAULT_VERSION = SnmpVersion.Version1;
        /// <summary>
        /// Default message timeout for this connection in milliseconds
        /// </summary>
        private const int DEFAULT_TIMEOUT = 3000;

        /// <summary>
        /// Local structure that holds all the configuration options determined by the user for this connection.
        /// </summary>
        protected struct IFHESettings
        {
            /// <summary>
            /// value determining if we're logging (determined in the Connect function through an xml file)
            /// </summary>
            public bool logging;
            /// <summary>
            /// where the results of said logs should be outputted to.(determined at the same place as logging)
            /// </summary>
            public string logFile;
            /// <summary>
            /// The version of the SNMP protocol used for this connection
            /// </summary>
            public SnmpVersion version;
            /// <summary>
            /// message timeout value in milliseconds
            /// </summary>
            public int timeout;
        };

        /// <summary>
        /// Holds our settings as determined by the xml configuration writer and the default "connect" (if selected) function.
        /// </summary>
        private IFHESettings m_settings;

        /// <summary>
        /// Keeps track of the status/progress of the last command
        /// </summary>
        private bool[] m_completed;

        protected struct IPSession
        {
            public SnmpSession session;
            public SnmpPdu pdu;
        }

        private Dictionary<string, IPSession> m_sessions = new Dictionary<string, IPSession>();

        public IFHE_Channel( )
        {
        }

        public virtual void Dispose( )
        {
            this.Disconnect();
        }
		
        public bool DefaultConnect( )
        {
            this.m_settings.logging = DEFAULT_LOGGING;
            this.m_settings.logFile = DEFAULT_LOG_FILE;
            this.m_settings.version = DEFAULT_VERSION;
            this.m_settings.timeout = DEFAULT_TIMEOUT;
            return true;
        }
        
        /// <summary>
        /// Sets the configuration values determined from the xml writer: logging, log file, SNMP version and
        /// an optional timeout.
        /// </summary>
        /// <param name="arguments">The arguments from the xml file to set the module</param>
        /// <returns> Wether connect was successful or not</returns>
        public bool Connect(string[] arguments )
        {
            /* Example code for parsing the connection configuration defined in the xml. */
            try {
          		int i = 0;
                // The expected argument order is: logging flag, log file (only present when
                // logging is true), version, and optionally a timeout. For example
                // ["true","a.log","version2","5000"] or ["false","version1"]. Too few arguments
                // throw IndexOutOfRangeException, which the FormatException catch does not handle.
                this.m_settings.logging = bool.Parse( arguments[i++] );
                if( this.m_settings.logging )
                {
                    this.m_settings.logFile = arguments[i++];
                }

                this.m_settings.version = GetVersion( arguments[i++] );

                if (i < arguments.Length)
                {
                    // The timeout is parsed with the configuration document's culture so that it
                    // matches how the XML writer formatted it.
                    this.m_settings.timeout = Int32.Parse(arguments[i++], System.Globalization.CultureInfo.GetCultureInfo( ConfigIO.DocCultureName ).NumberFormat );
                }
                else
                {
                    //Use default timeout
                    this.m_settings.timeout = DEFAULT_TIMEOUT;
                }

                // Sessions built under the old settings are discarded so that they get rebuilt
                // with the new timeout, version and logging.
                m_sessions.Clear();
			} catch( FormatException ex) {
                //This is just an example of error reporting. Feel free to treat warnings/errors however you please.
                OPCServer.LogEntry(CHANNEL_LABEL + "Some configuration settings were not formatted properly. Details: " + ex.Message, EventLogEntryType.Warning, 1);
                return false;
            }

            //Assume we're good everything seems fine.
            return true;
        }

        /// <summary>
        /// Closes the channel. Nothing needs to be released here.
        /// </summary>
        public void Disconnect( )
        {
        }

        public object SendCommand( object[] commands, bool read, NodeContactInfo contactInfo )
        {
            IPSession session = GetSession(contactInfo);
            return IFHETransmit(commands, read, contactInfo, session);
        }

        public object[] SendCommands( object[][] commands, bool[] read, NodeContactInfo contactInfo )
        {
            // Recorded before the session lookup, so GetMacAddress refers to this batch's radio
            // even if the session setup fails.
            currentIp = contactInfo.ip;
            // store current ip address for MAC address pulling
            IPSession session = GetSession(contactInfo);
            // read[0] requires at least one command. Only when all the flags agree is a single
            // request used; any mix goes through the combined path.
            bool isRead = read[0];
            for( int i = 1; i < read.Length; ++i )
            {
                if( read[i] != isRead )
                    return IFHEBatchCombined( commands, read, contactInfo, session );
            }

            if( isRead )
                return IFHEBatchRead( commands, contactInfo, session );

            return IFHEBatchWrite( commands, contactInfo, session );
        }

        public bool[] GetCommandsStatus()
        {
            return m_completed;
        }

        /// <summary>
        /// Extracts the integer result after verifying the correct format of the command response. The offsets are not applied.
        /// </summary>
        public int ExtractNumber_AddOffset(object response, object[] offsets)
        {
            SnmpVariable var = response as SnmpVariable;
            if( var == null )
                throw new CommandFailedException( "Attempting to process an invalid command response!" );

            int result;
            // A non-int value is parsed from its text using the configuration document's culture.
            // The offsets argument is not used.
            if( var.Data is int )
                result = (int)(var.Data);
            else {
                try {
                    result = int.Parse(var.Data.ToString(),System.Globalization.CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat);
                } catch (FormatException e) {
                    OPCServer.LogEntry(CHANNEL_LABEL + "Radio response was not an integer value as expected.", EventLogEntryType.Warning , 2);
                    throw e;
                }
            }
            return result;
        }

        /// <summary>
        /// Extracts the format response and verifies integer correctness
        /// </summary>
        public int GetNumber(object response)
        {
            SnmpVariable var = response as SnmpVariable;
            if( var == null )
                throw new CommandFailedException( "Attempting to process invalid command response!" );

            if( var.Data is int )
                return (int)(var.Data);

            try {
                return int.Parse(var.Data.ToString(), System.Globalization.CultureInfo.GetCultureInfo( ConfigIO.DocCultureName ).NumberFormat);
            } catch (FormatException e) {
                OPCServer.LogEntry(CHANNEL_LABEL + "Radio response was not an integer value as expected.", EventLogEntryType.Warning, 2);
                throw e;
            }
        }

        [DllImport("Iphlpapi.dll", EntryPoint = "SendARP")]
        internal static extern Int32 SendArp(Int32 destIpAddress, Int32 srcIpAddress, Byte[] macAddress, ref Int32 macAddressLength);

        public string currentIp = "";
        /// <summary>
        /// Returns the MAC address of the radio last contacted through SendCommands, formatted with colons.
        /// </summary>
        public string GetMacAddress(object response)
        {
            
            // Throws if SendCommands has not yet run, because currentIp is still empty. The
            // response argument is not used.
            IPAddress ip = IPAddress.Parse(currentIp);
            PhysicalAddress macAddr = GetMacFromIP(ip);

            string macText = macAddr.ToString();
            // Inserts a colon after every two hex digits. Each insertion shifts the text, hence
            // the step of 3: for example "001122334455" becomes "00:11:22:33:44:55".
            for (int position = 2; position < macText.Length; position += 3)
            {
                macText = macText.Insert(position, ":");
            }
            return macText;
        }

        public static PhysicalAddress GetMacFromIP(IPAddress IP)
        {
            if (IP.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                throw new ArgumentException("supports just IPv4 addresses");
            // SendARP takes the address in network byte order. IpToInt keeps the bytes in their
            // original order for this reason.
            Int32 dest = IpToInt(IP);
            byte[] mac = new byte[6];
            int len = mac.Length;
            Int32 result = SendArp(dest, 0, mac, ref len);

            // On failure this returns a 12-byte all-zero address and shows a modal message box,
            // which blocks the calling thread until someone dismisses it.
            byte[] zeroMac = new byte[12];
            if (result != 0)
            {
                MessageBox.Show("No MAC Address found for IP Address: " + IP.ToString());
                return new PhysicalAddress(zeroMac);
            }
            else
                return new PhysicalAddress(mac);
        }

        private static int IpToInt(IPAddress IP)
        {
            byte[] address = IP.GetAddressBytes();
            return BitConverter.ToInt32(address, 0);
        }

        /// <summary>
        /// Gets the flow control setting found on the command:
        ///     rlxIFHERadioChannel3.1.6.<Channel Number>.1.0
        /// </summary>
        /// <returns>String indicating the current setting for the flow control</returns>
        public string GetFlowControl(object response)
        {
            SnmpVariable var = response as SnmpVariable;
            if (var == null)
                throw new CommandFailedException("Attempting to process invalid command response!");
            if (var.Data is int) {
                // A code with no known name is returned as its number. A response that is not an
                // int is returned as its plain text.
                switch ((int)(var.Data))
                {
                    case 0: return "None";
                    case 1: return "Hardware";
                    case 2: return "CTS Framing";
                    default: return var.Data.ToString();
                    }
            }
            try {
                return var.Data.ToString();
            } catch (FormatException e) {
                OPCServer.LogEntry(CHANNEL_LABEL + "Radio response was not an integer value as expected.", EventLogEntryType.Warning, 2);
                throw e;
            }
        }

        /// <summary>
        /// Processes the response from the data format command so that it may be output as the corresponding text for the value.
        /// </summary>
        /// <param name="response">The unprocessed repsonse from the radio</param>
        /// <returns>A text string indicating the current setting of the radio.</returns>
        public string GetDataFormat(object response)
        {
            SnmpVariable var = response as SnmpVariable;
            if (var == null)
                throw new CommandFailedException("Attempting to process invalid command response!");
            if (var.Data is int)
            {
                switch ((int)(var.Data))
                {
                    case 0: return "8N1";
                    case 1: return "8N2";
                    case 2: return "8E1";
                    case 3: return "8O1";
                    case 4: return "7N1";
                    case 5: return "7N2";
                    case 6: return "7E1";
                    case 7: return "7O1";
                    case 8: return "7E2";
                    case 9: return "7O2";
                    default: return var.Data.ToString();
                }
            }
            try
            {
                return var.Data.ToString();
            }
            catch (FormatException e)
            {
                OPCServer.LogEntry(CHANNEL_LABEL + "Radio response was not an integer value as expected.", EventLogEntryType.Warning, 2);
                throw e;
            }
        }

        /// <summary>
        /// OperationMode of radio
        ///     rlxIFHERadioChannel3.1.12.<Channel number>.1.0
        ///     0=Master, 1=Repeater, 2=Remote (MIB: Operation mode)
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public string GetOperationMode(object response)
        {
            SnmpVariable var = response as SnmpVariable;
            if (var == null)
                throw new CommandFailedException("Attempting to process invalid command response!");
            if (var.Data is int)
            {
                switch ((int)(var.Data))
                {
                    case 0: return "Master";
                    case 1: return "Repeater";
                    case 2: return "Remote";
                    default: return var.Data.ToString();
                }
            }
            try
            {
                return var.Data.ToString();
            }
            catch (FormatException e)
            {
                OPCServer.LogEntry(CHANNEL_LABEL + "Radio response was not an integer value as expected.", EventLogEntryType.Warning, 2);
                throw e;
            }
        }

        /// <summary>
        /// Processes the response from the channel mode command so that it may be output as the corresponding text for the value.
        /// rlxIFHERadioChannel.3.1.9.<Channel number>.1.0
        /// 0=RS232, 1=RS485, 2=RS422 (Enumerated in MIB)
        /// </summary>
        /// <param name="response">The unprocessed repsonse from the radio</param>
        /// <returns>A text string indicating the current setting of the radio.</returns>
        public string GetChannelMode(object response)
        {
            SnmpVariable var = response as SnmpVariable;
            if (var == null)
                throw new CommandFailedException("Attempting to process invalid command response!");
            if (var.Data is int)
            {
                switch ((int)(var.Data))
                {
                    case 0: return "RS232";
                    case 1: return "RS485";
                    case 2: return "RS422";
                    default: return var.Data.ToString();
                }
            }
            try
            {
                return var.Data.ToString();
            }
            catch (FormatException e)
            {
                OPCServer.LogEntry(CHANNEL_LABEL + "Radio response was not an integer value as expected.", EventLogEntryType.Warning, 2);
                throw e;
            }
        }

        /// <summary>
        /// Processes the response from the link rate command so that it may be output as the corresponding text for the value.
        /// rlxIFHERadioChannel 3.1.4.<Channel number>.1.0
        /// 0=345K, 1=1.1M (Enumerated in MIB)
        /// </summary>
        /// <param name="response">The unprocessed repsonse from the radio</param>
        /// <returns>A text string indicating the current setting of the radio.</returns>
        public string GetLinkRate(object response)
        {
            SnmpVariable var = response as SnmpVariable;
            if (var == null)
                throw new CommandFailedException("Attempting to process invalid command response!");
            if (var.Data is int)
            {
                switch ((int)(var.Data))
                {
                    case 0: return "345K";
                    case 1: return "1.1M";
                    default: return var.Data.ToString();
                }
            }
            try
            {
                return var.Data.ToString();
            }
            catch (FormatException e)
            {
                OPCServer.LogEntry(CHANNEL_LABEL + "Radio response was not an integer value as expected.", EventLogEntryType.Warning, 2);
                throw e;
            }
        }

        /// <summary>
        /// Processes the response from the network type command so that it may be output as the corresponding text for the value.
        ///rlxIFHERadioChannel.3.8.13.<Channel number>.1.0
        ///0=Point to Multi-Point, 1=Point to Point, 2=Peer to Peer,3= Everyone to Everyone (Enumerated in MIB)
        /// </summary>
        /// <param name="response">The unprocessed repsonse from the radio</param>
        /// <returns>A text string indicating the current setting of the radio.</returns>
        public string GetNetworkType(object response)
        {
            SnmpVariable var = response as SnmpVariable;
            if (var == null)
                throw new CommandFailedException("Attempting to process invalid command response!");
            if (var.Data is int)
            {
                switch ((int)(var.Data))
                {
                    case 0: return "Point to Multi-Point";
                    case 1: return "Point to Point";
                    case 2: return "Peer to Peer";
                    case 3: return "Everyone to Everyone";
                    default: return var.Data.ToString();
                }
            }
            try
            {
                return var.Data.ToString();
            }
            catch (FormatException e)
            {
                OPCServer.LogEntry(CHANNEL_LABEL + "Radio response was not an integer value as expected.", EventLogEntryType.Warning, 2);
                throw e;
            }
        }

        /// <summary>
        /// Processes the response from the RF output power command so that it may be output as the corresponding text for the value.
        /// rlxIFHERadioChannel3.1.8.<Channel Number>.1.0
        /// Values 0-10 for 20-30dBm, values 11-20 for 10-19dBm
        /// </summary>
        /// <param name="response">The unprocessed repsonse from the radio</param>
        /// <returns>A text string indicating the current setting of the radio.</returns>
        public string GetRFOutputPower(object response)
        {
            SnmpVariable var = response as SnmpVariable;
            if (var == null)
                throw new CommandFailedException("Attempting to process invalid command response!");
            if (var.Data is int)
            {
                // Codes 0–10 map to 20–30 dBm and codes 11–20 map to 10–19 dBm. Any other code is
                // passed back as its number.
                switch ((int)(var.Data))
                {
                    case 0: return "20dBm";
                    case 1: return "21dBm";
                    case 2: return "22dBm";
                    case 3: return "23dBm";
                    case 4: return "24dBm";
                    case 5: return "25dBm";
                    case 6: return "26dBm";
                    case 7: return "27dBm";
                    case 8: return "28dBm";
                    case 9: return "29dBm";
                    case 10: return "30dBm";
                    case 11: return "10dBm";
                    case 12: return "11dBm";
                    case 13: return "12dBm";
                    case 14: return "13dBm";
                    case 15: return "14dBm";
                    case 16: return "15dBm";
                    case 17: return "16dBm";
                    case 18: return "17dBm";
                    case 19: return "18dBm";
                    case 20: return "19dBm";
                    default: return var.Data.ToString();
                }
            }
            try
            {
                return var.Data.ToString();
            }
            catch (FormatException e)
            {
                OPCServer.LogEntry(CHANNEL_LABEL + "Radio response was not an integer value as expected.", EventLogEntryType.Warning, 2);
                throw e;
            }
        }

        /// <summary>
        /// Gets the message from the hex sequence command, returns a string of " . " separated hex values corresponding to the value that is currently in the
        /// register for the enumerated value.
        /// </summary>
        /// <param name="response">Unprocessed response from the radio for this command</param>
        /// <returns>Correctly processed response string</returns>
        public string GetHexSequence(object response)
        {
            SnmpVariable var = response as SnmpVariable;
            StringBuilder builder = null;
            if (var == null)
                throw new CommandFailedException("Attempting to process invalid command response!");
            byte[] data = var.BinData;

            if (data == null)
                throw new FormatException( "IFHE Channel: Radio response was not in the expected formt.");

            if (data.Length > 0)
            {
                builder = new StringBuilder(data[0].ToString("X2"));
            }
            else
            {
                return "";
            }
            for (int i = 1; i < data.Length; ++i)
            {
                // Bytes are written as two-digit uppercase hex separated by " . ". For example
                // {0x0A,0xFF} becomes "0A . FF". An empty array gives "".
                builder.Append(" . " + data[i].ToString("X2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Processes the Baud Rate command responses
        /// Gets the baud data for the given channel
        /// rlxIFHERadioChannel.3.1.15.<Channel number>.1.0
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public int GetBaudRate(object response)
        {
            SnmpVariable var = response as SnmpVariable;
            if (var == null)
                throw new CommandFailedException("Attempting to process invalid command response!");
            if (var.Data is int)
            {
                // Maps the radio's baud index to the rate. A code outside 0–14 is returned
                // unchanged, so the caller cannot tell it apart from a real rate.
                switch ((int)(var.Data))
                {
                    case 14: return 230400;
                    case 13: return 115200;
                    case 12: return 57600;
                    case 11: return 38400;
                    case 10: return 28800;
                    case 9: return 19200;
                    case 8: return 14400;
                    case 7: return 9600;
                    case 6: return 7200;
                    case 5: return 4800;
                    case 4: return 3600;
                    case 3: return 2400;
                    case 2: return 1200;
                    case 1: return 600;
                    case 0: return 300;
                    default: return (int)(var.Data);
                }
            }
            try {
                return int.Parse(var.Data.ToString(), System.Globalization.CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat);
            } catch (FormatException e) {
                OPCServer.LogEntry(CHANNEL_LABEL + "Radio response was not an integer value as expected.", EventLogEntryType.Warning, 2);
                throw e;
            }
        }

        /// <summary>
        /// Processes the Factory Reset COM1 Baud Rate which is a String response.
        /// rlxIFHERadioChannel3.4.7.1.0
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public string GetString(object response)
        {
            SnmpVariable var = response as SnmpVariable;
            if (var == null)
                throw new CommandFailedException("Attempting to process invalid command response!");
            return var.Data.ToString();
        }

        public double GetFloat(object response)
        {
            SnmpVariable var = response as SnmpVariable;
            if (var == null)
                throw new CommandFailedException("Attempting to process invalid command response!");
            // This uses the current culture, unlike the integer parsers, which use the document
            // culture.
            return double.Parse(var.Data.ToString(), System.Globalization.CultureInfo.CurrentCulture.NumberFormat);
        }

        public int GetCOM1Number(object response)
        {
            SnmpVariable var = response as SnmpVariable;
            if (var == null)
                throw new CommandFailedException("Attempting to process invalid command response!");
            string tempValue = var.Data.ToString();
            // Only the part after the last newline is removed. For example "9600\n" becomes
            // "9600".
            int index = tempValue.LastIndexOf("\n");
            if (index != -1)
                tempValue = tempValue.Remove(index);
            return int.Parse(tempValue);
        }

        public string GetTemperature(object response)
        {
            SnmpVariable var = response as SnmpVariable;
            if (var == null)
                throw new CommandFailedException("Attempting to process invalid command response!");
            return var.Data.ToString() + "°C";
        }

        public uint GetTime(object response, double scaleFactor)
        {
            SnmpVariable var = response as SnmpVariable;
            if (var == null)
                throw new CommandFailedException("Attempting to process invalid command response!");
            // The Data must be boxed as a uint, or the cast throws InvalidCastException. The
            // result is rounded to the nearest whole number: for example 1050 with scaleFactor 100
            // gives 10.
            return System.Convert.ToUInt32(Math.Round(((uint)var.Data) / scaleFactor));
        }

        public int GetMultipleOIDOctetSum(object response)
        {
            object[] respArr = response as object[];
            int sum = 0;
            if (respArr == null)
                throw new CommandFailedException("Attempting to process invalid command response!");
            for (int i = 0; i < respArr.Length; ++i)
            {
                int octVal = 0;
                SnmpVariable snmpVar = respArr [i] as SnmpVariable;
                    // Octets are read from last to first, so the first byte ends up least
                    // significant. For example bytes {0x01,0x02} give 0x0201 = 513. More than four
                    // bytes overflow the int. A null entry throws NullReferenceException.
                    for (int j = snmpVar.BinData.Length - 1; j >= 0; --j)
                    {
                        octVal <<= 8;
                        octVal |= snmpVar.BinData [j];
                    }
                sum += octVal;

            }
            return sum;
        }

        public bool GetResponseStatus(object response) {
            //won't work for batched OIDs but that's okay since we don't need it for them
            SnmpVariable var = response as SnmpVariable;
            // A response counts as successful only when a variable came back with a non-empty OID.
            return var != null && var.OID != "";
        }
        #region SNMP specific functions (feel free to add your own below)

        /// <summary>
        /// Sends the commands as one SNMP GET (read) or SET (write) request and BLOCKS until a response is received.
        /// For a read the commands are OIDs; for a write they come in triples of OID, value and variable type.
        /// Returns the response variable, or an array of them when the response holds more than one.
        /// </summary>
        protected virtual object IFHETransmit(object[] commands, bool read, NodeContactInfo contactInfo, IPSession session )
        {
            // The PDU is shared per ip:port session and reused. Clearing it stops variables from
            // an earlier request from being resent.
            session.pdu.InnerVariables.Clear();
            if( read )
            {
                session.pdu.PduType = EnumPduType.Get;
                for (int i = 0; i < commands.Length; ++i)
                {
                    session.pdu.AddRequestVariables(SnmpVariable.CreateSnmpVariable(commands[i] as string));
                }
            }
            else
            {
                session.pdu.PduType = EnumPduType.Set;
                // Write commands are triples of OID, value and SnmpVarType. Trailing elements that
                // do not form a full triple are skipped.
                for (int i = 0; i + 2 < commands.Length; i += 3)
                {
                    SnmpVariable temp = SnmpVariable.CreateSnmpVariable( commands[i] as string, commands[i+1], (SnmpVarType)commands[i+2] );
                    session.pdu.AddRequestVariables(temp);
                }
            }

            SnmpPdu responsePdu = session.session.SyncRequest(contactInfo.ip, contactInfo.port, session.pdu);
            // A response with a single variable is returned unwrapped. A response with no
            // variables makes the [0] index throw.
            if (responsePdu.InnerVariables.Count > 1)
            {
                object[] ret = new object[responsePdu.InnerVariables.Count];
                responsePdu.InnerVariables.CopyTo(ret, 0);
                return ret;
            }
            return responsePdu.InnerVariables[0];
        }

        /// <summary>
        /// Handles a batch that mixes reads and writes. The commands are split into one read request and one write request, both sent
        /// syncronously, and the results are put back in the original order. The result output is a vector containing the return value of
        /// every command processed, this vector CAN contain Null's representing commands that failed. 
        /// The boolean array provided contains the flag of whether that specific piece of the vector of messages is a read or not (it follows the same
        /// order that the vector does).
        /// </summary>
        protected virtual object[] IFHEBatchCombined(object[][] commands, bool[] read, NodeContactInfo contactInfo, IPSession session)
        {
            List<object[]> readCommands = new List<object[]>();
            List<object[]> writeCommands = new List<object[]>();

            for (int i = 0; i < read.Length; i++)
            {
                if (read[i])
                {
                    readCommands.Add(commands[i]);
                }
                else
                {
                    writeCommands.Add(commands[i]);
                }
            }

            //Now convert the 2 lists to arrays for easier handling.
            object[][] read_commands = readCommands.ToArray();
            object[][] write_commands = writeCommands.ToArray();

            // The read is sent before the write, so a value read in the same batch shows the state
            // from before the write. The read and write cursors below depend on each sub-batch
            // returning exactly one slot per command, in order.
            object[] readResponse = IFHEBatchRead(read_commands, contactInfo, session);
            bool[] readCompleted = m_completed;
            object[] writeResponse = IFHEBatchWrite(write_commands, contactInfo, session);
            bool[] writeCompleted = m_completed;
            object[] results = new object[commands.Length];
            m_completed = new bool[commands.Length];

            int read_i = 0;
            int write_i = 0;

            for (int i = 0; i < read.Length; ++i)
            {
                if (read[i])
                {
                    results[i] = readResponse[read_i];
                    m_completed[i] = readCompleted[read_i];
                    read_i += 1;
                }
                else
                {
                    results[i] = writeResponse[write_i];
                    m_completed[i] = writeCompleted[write_i];
                    write_i += 1;
                }
            }

            return results;
        }

        protected virtual object[] IFHEBatchRead(object[][] commands, NodeContactInfo contactInfo, IPSession session)
        {
            session.pdu.InnerVariables.Clear();
            List<string> keys = new List<string>();
            Dictionary<string, SnmpVariable> returns = new Dictionary<string, SnmpVariable>();
            SnmpPdu response = null;
            object[] result = new object[commands.Length];

            // Replaced on every batch, so GetCommandsStatus only ever describes the most recent
            // batch. A combined batch puts the read's and the write's statuses back in its order.
            m_completed = new bool[commands.Length];

            for (int i = 0; i < commands.Length; ++i)
            {
                for (int j = 0; j < commands[i].Length; ++j)
                {
                    keys.Add(commands[i][j] as string);
                    session.pdu.AddRequestVariables(SnmpVariable.CreateSnmpVariable(commands[i][j] as string));
                }
            }

            session.pdu.PduType = EnumPduType.Get;
            // The cached session waits up to the configured timeout, for reads as for writes.
            session.session.Timeout = m_settings.timeout;
            try
            {
                //Syncronous read
                response = session.session.SyncRequest(contactInfo.ip, contactInfo.port, session.pdu);
            }
            catch (Exception e)
            {
                // Reset session
                OPCServer.LogEntry(CHANNEL_LABEL + "Communication with radio failed! Cause: " + e.Message, EventLogEntryType.Warning, 2);
                m_sessions.Remove(CreatePortIPString(contactInfo));
                // The session is dropped here so the next call to GetSession builds a fresh one.
                // Every slot is returned null and every m_completed entry stays false.
                return result;
            }

            {
                List<string>.Enumerator keyEnumerator = keys.GetEnumerator();
                keyEnumerator.MoveNext();

                // Pairs each response variable with its request OID in the order the OIDs were
                // added. This relies on the radio answering in request order, one variable per
                // OID. If the same OID appears twice in the batch, it keeps its later answer.
                for (int i = 0; i < response.InnerVariables.Count; returns[keyEnumerator.Current] = response.InnerVariables[i++], keyEnumerator.MoveNext()) ;

                //Parse everything.
                for (int i = 0; i < result.Length; ++i)
                {
                    if (commands[i].Length > 1)
                    {
                        object[] tempResult = new object[commands[i].Length];
                        for (int j = 0; j < commands[i].Length; ++j)
                        {
                            SnmpVariable value;
                            // If an OID has no paired response, the loop stops. The remaining
                            // slots of tempResult stay null, and m_completed[i] is false.
                            if (!returns.TryGetValue(commands[i][j] as string, out value))
                            {
                                m_completed[i] = false;
                                break;
                            }
                            else {
                                // With several OIDs in one command, m_completed[i] ends up
                                // reflecting only the last OID that was looked up, not all of
                                // them.
                                if (value != null) {
                                    // Set response boolean to true if recieved is not null
                                    m_completed[i] = true;
                                }
                                else {
                                    // Set response boolean to false if null packet is recieved
                                    m_completed[i] = false;

                                }
                            }
                            tempResult[j] = value;
                        }
                        result[i] = tempResult;
                    }
                    else
                    {
                        SnmpSource.SnmpVariable tempResult;
                        if (returns.TryGetValue(commands[i][0] as string, out tempResult))
                        {
                            if (tempResult != null) {
                                // Set response boolean to true if recieved is not null
                                m_completed[i] = true;
                            }
                            else {
                                // Set response boolean to false if null packet is recieved
                                m_completed[i] = false;

                            }
                        result[i] = tempResult;}
                    }
                }
            }
            return result;
        }

        protected virtual object[] IFHEBatchWrite(object[][] commands, NodeContactInfo contactInfo, IPSession session )
        {
            session.pdu.InnerVariables.Clear();
            List<string> keys = new List<string>();
            Dictionary<string, SnmpVariable> returns = new Dictionary<string, SnmpSource.SnmpVariable>();
            SnmpPdu response = null;
            object[] result = new object[commands.Length];

            m_completed = new bool[commands.Length];

            for (int i = 0; i < commands.Length; ++i)
            {
                // Write commands come as pairs of OID and value. A trailing unpaired element is
                // ignored. Unlike IFHETransmit, there is no variable-type element here.
                for (int j = 0; j + 1 < commands[i].Length; j += 2)
                {
                    keys.Add(commands[i][j] as string);
                    SnmpVariable temp = SnmpVariable.CreateSnmpVariable(commands[i][j] as string);
                    temp.Data = commands[i][j + 1];
                    session.pdu.AddRequestVariables(temp);
                }
            }
            session.pdu.PduType = EnumPduType.Set;

            try {
                //Syncronous write
                response = session.session.SyncRequest(contactInfo.ip, contactInfo.port, session.pdu);
            } catch (Exception e) {
                // Reset session
                OPCServer.LogEntry(CHANNEL_LABEL + "Communication with radio failed! Cause: " + e.Message, EventLogEntryType.Warning, 2);
                // Same reset as in the batch read. Callers see a result array that is entirely
                // null.
                m_sessions.Remove(CreatePortIPString(contactInfo));
                return result;
            }
            
            {
                List<string>.Enumerator keyEnumerator = keys.GetEnumerator();
                keyEnumerator.MoveNext();

                // Same pairing of responses to OIDs by position as in the batch read. A repeated
                // OID in the batch keeps its later answer.
                for (int i = 0; i < response.InnerVariables.Count; returns[keyEnumerator.Current] = response.InnerVariables[i++], keyEnumerator.MoveNext());

                //Parse everything.
                for (int i = 0; i < result.Length; ++i)
                {
                    // A command longer than one pair, for example [oid1, v1, oid2, v2], yields an
                    // array of Length/2 = 2 variables. A single pair yields the variable itself.
                    if( commands[i].Length > 2 )
                    {
                        // This starts as true and is cleared if any OID in the command got no
                        // paired response.
                        m_completed[i] = true;
                        object[] tempResult = new object[commands[i].Length / 2];
                        int j = 0, wrIdx = 0;
                        while( j + 1 < commands[i].Length)
                        {
                            SnmpVariable value;
                            if( !returns.TryGetValue( commands[i][j] as string, out value ) )
                            {
                                m_completed[i] = false;
                                break;
                            }
                            j += 2;
                            tempResult[wrIdx++] = value;
                        }
                        result[i] = tempResult;
                    }
                    else
                    {
                        SnmpSource.SnmpVariable tempResult;
                        // When there is no response for the OID, result[i] stays null and
                        // m_completed[i] stays false.
                        if( returns.TryGetValue( commands[i][0] as string, out tempResult ) )
                        {
                            m_completed[i] = true;
                            result[i] = tempResult;
                        }
                    }
                }
            }
        
            return result;
        }
        #endregion

        private SnmpVersion GetVersion(string str)
        {
            string value = str.ToLower();
            switch (value)
            {
                case "version1": return SnmpVersion.Version1;
                case "version2": return SnmpVersion.Version2;
                default: break;
            }
            throw new FormatException( "Invalid Version string!" );
        }

        protected virtual IPSession GetSession(NodeContactInfo contactInfo )
        {
            IPSession session;
            string ipstr = CreatePortIPString( contactInfo );
            // Sessions are keyed by "ip:port", so two nodes at the same ip but on different ports
            // get separate sessions and PDUs.
            if( !m_sessions.TryGetValue( ipstr, out session ) )
            {
                session = Setup(contactInfo);
                m_sessions.Add(ipstr, session );
            }
            return session;
        }

        protected virtual IPSession Setup(NodeContactInfo contactInfo)
        {
            IPSession session = new IPSession();
            try
            {
                session.session = new SnmpSession();
                session.session.Timeout = m_settings.timeout;
                session.session.IsLogging = m_settings.logging;
                if (session.session.IsLogging) {
                    session.session.LogFileName = m_settings.logFile;
                }
                session.pdu = new SnmpPdu();
                session.pdu.Community = contactInfo.community;
                session.pdu.Version = m_settings.version;
                session.pdu.V1remoteipaddress = contactInfo.ip;
                session.pdu.PduType = EnumPduType.Get;

                // A probe GET with an empty PDU. If the radio cannot be reached, this throws, so
                // an unreachable radio is never cached in m_sessions.
                session.session.SyncRequest(contactInfo.ip, contactInfo.port, session.pdu);
            }
            catch (Exception e)
            {
                OPCServer.LogEntry(CHANNEL_LABEL + "Failed to connect to channel. Check power supply to radio and configuration settings. Additional information: " + e.Message, EventLogEntryType.Warning, 2);
                throw e;
            }
            return session;
        }

        private string CreatePortIPString( NodeContactInfo contactInfo )
        {
            return contactInfo.ip + ':' + contactInfo.port;
        }
    }
}
