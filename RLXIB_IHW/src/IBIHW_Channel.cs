using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SnmpSource;
using ZalnoLio;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using ConfigurationIO;

namespace RLXIB_IHW
{
    // main communication class for raw IBIHW transmission
    // doesn't implement any extra funciton calls for more precise functionality
    // but provides batching funcitonality
    public class IBIHW_Channel : IDisposable
    {
        private const string CHANNEL_LABEL = "IBIHW Channel: ";
        // SNMP session setup security parameters
        private const bool DEFAULT_LOGGING = false;
        private const string DEFAULT_LOG_FILE = "";
        private const SnmpVersion DEFAULT_VERSION = SnmpVersion.Version1;
        private const int DEFAULT_TIMEOUT = 3000;
        // holds the settings for the channel
        protected struct IBIHWSettings
        {
            public bool logging;
            public string logFile;
            public SnmpVersion version;
            public int timeout;
        }

        /// <summary>
        /// A struct, but both fields are references, so copies handed out by GetSession share the
        /// cached session and pdu.
        /// </summary>
        protected struct IPSession
        {
            public SnmpSource.SnmpSession session;
            public SnmpSource.SnmpPdu pdu;
        };

        private IBIHWSettings m_settings;
        private Dictionary<string, IPSession> m_sessions = new Dictionary<string,IPSession>();
        private bool[] m_completed;

        public IBIHW_Channel() { }

        public virtual void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// Applies defaults without parsing arguments: no logging, SNMP version 1, 3000 ms timeout.
        /// </summary>
        public bool DefaultConnect()
        {
            m_settings.logging = DEFAULT_LOGGING;
            m_settings.logFile = DEFAULT_LOG_FILE;
            m_settings.version = DEFAULT_VERSION;
            m_settings.timeout = DEFAULT_TIMEOUT;
            return true;
        }

        // connect the channel by setting the parameters and setting up communications
        // this is called after the user configuration parsers have handled their business
        public bool Connect(string[] arguments)
        {
            try
            {
                int index = 0;
                /// parse and setup command arguments to the channel ///
                m_settings.logging = bool.Parse(arguments[index++]);
                if (m_settings.logging)
                {
                    m_settings.logFile = arguments[index++];
                }
                m_settings.version = GetVersion(arguments[index++]);
                // Without a timeout argument the default of 3000 ms is used.
                if (index < arguments.Length)
                {
                    // Numbers are parsed with the configuration document's culture, not the
                    // machine culture.
                    m_settings.timeout = int.Parse(
                        arguments[index++],
                        CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat
                    );
                }
                else
                {
                    m_settings.timeout = DEFAULT_TIMEOUT;
                }
                // Cached sessions were built with the old settings, so they are discarded and
                // rebuilt on next use.
                m_sessions.Clear();
            }
            catch (FormatException exc)
            {
                OPCServer.LogEntry(CHANNEL_LABEL + "Some configuration settings were not formatted properly. Details: " + exc.Message, EventLogEntryType.Warning, 1);
                return false;
            }
            return true;
        }


        // disconnect communications and teardown any disposable objects
        public void Disconnect()
        {

        }

        /////////////////////////////////////////////////////////////////////
        /////////////////////////SEND COMMPANDS///////////////////////////
        /////////////////////////////////////////////////////////////////////

        // send a command through the channel, providing the access IP node of the transaction layer partners
        // use a specialized 'as' class to process the response
        public object SendCommand(object[] commands, bool read, NodeContactInfo contactInfo)
        {   
            IPSession session = GetSession(contactInfo);
            return IBIHWTransmit(commands, read, contactInfo, session);
        }

        // Handles batch requests of either all read or all write commands 
        // should be called when the batcher can guarentee the commands are either read or write
        // read should be assigned to the commands being read
        public object[] SendCommands(object[][] commands, bool[] read, NodeContactInfo contactInfo)
        {
            // differentiate which type of request to form
            IPSession session = GetSession(contactInfo);
            // read must be non-empty and index-aligned with commands. The first entry sets the
            // expected type.
            bool type = read[0];
            for (int i = 1; i < read.Length; i++)
            {
                if (read[i] != type)    // determine the hard way
                {
                    // Mixed batches are split into two requests and then merged back into the
                    // original order.
                    return IBIHWBatchCombined(commands, read, contactInfo, session);
                }
            }
            if (type)   // optimized... all batches are read
            {
                return IBIHWBatchRead(commands, contactInfo, session);
            }
            else        // optimized... all batches are write
            {
                return IBIHWBatchWrite(commands, contactInfo, session);
            }
        }

        // return sa boolean array to indicate which commands had failure/valid responses
        // in the order which they were specified in the batch requests
        public bool[] GetCommandsStatus()
        {
            // Returns the live array from the most recent batch, not a copy. It is null until a
            // batch has run, and SendCommand never updates it.
            return m_completed;
        }

        /////////////////////////////////////////////////////////////////////
        ///////////////////////////////GETTERS///////////////////////////////
        /////////////////////////////////////////////////////////////////////

        // return a number from the responses of the transmit command
        // throws a communication exception if the response was not correct
        public int ExtractNumber_AddOffset(object response, object[] offsets)
        {
            SnmpVariable svar = response as SnmpVariable;
            if (svar == null)
            {
                throw new CommandFailedException("Attempting to process an invalid command response!");
            }
            int value;
            if (svar.Data is int)
            {
                value = (int)svar.Data;
            }
            else
            {
                // for some reason, getting integers out of the snmp variable returns a string format integer.
                // convert to a number
                try
                {
                    value = int.Parse(
                        svar.Data.ToString(),
                        CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat
                    );
                }
                catch (FormatException exc)
                {
                    OPCServer.LogEntry(CHANNEL_LABEL + "Radio response was not an integer value as expected.", EventLogEntryType.Warning, 2);
                    throw exc;
                }
            }
            // The cast keeps only the low byte as signed, so the result is always in -128..127,
            // e.g. 200 becomes -56.
            return (sbyte)(value);
        }

        // return a number from the responses of the transmit command
        // throws a communication exception if the response was not correct
        public int GetNumber(object response)
        {
            SnmpVariable svar = response as SnmpVariable;
            if (svar == null)
            {
                throw new CommandFailedException("Attempting to process invalid command response!");
            }
            if (svar.Data is int)
            {
                return (int)svar.Data;
            }
            // for some reason, getting integers out of the snmp variable returns a string format integer.
            // convert to a number
            try
            {
                return int.Parse(
                    svar.Data.ToString(),
                    CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat
                );
            }
            catch (FormatException exc)
            {
                OPCServer.LogEntry(CHANNEL_LABEL + "Radio response was not an integer value as expected.", EventLogEntryType.Warning, 2);
                throw exc;
            }
        }

        // return a checksum in the form of a hexadecimal string
        // throws a communication exception if the response was not correct
        public string GetHexSequence(object response)
        {
            SnmpVariable svar = response as SnmpVariable;
            if (svar == null)
            {
                throw new CommandFailedException("Attempting to process invalid command response!");
            }

            StringBuilder sb = null;
            byte[] binData = svar.BinData;
            if (binData == null)
            {
                throw new FormatException(CHANNEL_LABEL + "Radio response was not in the expected formt.");
            }
            if (binData.Length > 0)
            {
                // Bytes become two-digit uppercase hex joined by " . ", e.g. {0x0A, 0xFF} gives
                // "0A . FF". An empty array leaves sb null and yields an empty string.
                sb = new StringBuilder(binData[0].ToString("X2"));
            }
            for (int i = 1; i < binData.Length; ++i)
            {
                sb.Append(" . "+binData[i].ToString("X2"));
            }
            return sb == null ? string.Empty : sb.ToString();
        }

        // return a string from the response.
        // throws a communication exception if the response was not acceptable
        public string GetString(object response)
        {
            SnmpVariable svar = response as SnmpVariable;
            if (svar == null)
            {
                throw new CommandFailedException("Attempting to process invalid command response!");
            }
            return svar.Data.ToString();
        }

        // return a reading of time from integer readings.
        // throws a generic format exception because it is not critical for the channel management and could be considered an idiosyncratic feature
        public uint GetTime(object response, double scaleFactor)
        {
            SnmpVariable svar = response as SnmpVariable;
            if (svar == null)
            {
                throw new CommandFailedException("Attempting to process invalid command response!");
            }

            // Unboxing requires Data to be a boxed uint; any other type throws
            // InvalidCastException. Math.Round rounds halves to even, e.g. 12345 / 100 = 123.45
            // gives 123 and 2.5 gives 2. A zero or negative scaleFactor leads Convert.ToUInt32 to
            // throw OverflowException.
            return Convert.ToUInt32(System.Math.Round(((uint)svar.Data) / scaleFactor));
        }


        // looks at the octets of the response and converts into a 16-bit binary string of the parameters
        public int GetMultipleOIDOctetSum(object response)
        {
            Object[] svars = response as Object[];
            int returnVal = 0;
            if (svars == null)
            {
                throw new CommandFailedException("Attempting to process invalid command response!");
            }
            for (int j = 0; j < svars.Length; ++j)
            {
                int temp = 0;
                SnmpVariable svar = svars[j] as SnmpVariable;
                // Bytes are read with the last byte as the most significant, e.g. {0x01, 0x02}
                // gives 0x0201 = 513. Beyond four bytes the earliest bytes are shifted out. The
                // per-variable values are added together.
                for (int i = svar.BinData.Length - 1; i >= 0; --i)
                {
                    temp <<= 8;
                    temp |= svar.BinData[i];
                }
                returnVal += temp;
            }
            return returnVal;
        }

        // determine if the response as good enough (if one of them failed, the OID is empty)
        public bool GetResponseStatus(object response)
        {
            SnmpVariable svar = response as SnmpVariable;
            // A variable the radio could not answer comes back with an empty OID.
            return ((svar != null) && (svar.OID != ""));
        }

        ////////////////////////////////////////////////////////////////////////
        ///////////////////////////////////////ND OF GETTERS
        ///////////////////////////////////////////////////////////////////////

        // ACTUAL TRANSMISSION AT SNMP LAYER
        protected virtual object IBIHWTransmit(object[] commands, bool read, NodeContactInfo contactInfo, IPSession session)
        {
            // The pdu is shared by every request on this session; the struct copy still points at
            // the cached object. Variables from the previous request must be cleared first.
            session.pdu.InnerVariables.Clear();
            // format the request PDU 'read' or 'write'
            if (read)
            {
                session.pdu.PduType = EnumPduType.GetRequest;
                for (int i = 0; i < commands.Length; i++)
                {
                    session.pdu.AddRequestVariables(
                        SnmpVariable.CreateSnmpVariable(commands[i] as string)
                    );
                }
            }
            else
            {
                session.pdu.PduType = EnumPduType.SetRequest;

                // A single write is laid out in triples of OID, value and SnmpVarType, e.g.
                // {"oidA", 5, type} is one variable. Leftover elements short of a triple are
                // skipped.
                for (int i = 0; (i + 2) < commands.Length; i += 3)
                {
                    SnmpVariable svar = SnmpVariable.CreateSnmpVariable(commands[i] as string, commands[i + 1], (SnmpVarType)commands[i + 2]);
                    session.pdu.AddRequestVariables(svar);
                }
            }

            SnmpPdu response = session.session.SyncRequest(contactInfo.ip, contactInfo.port, session.pdu);
            // Several variables come back as an object[] copy in reply order; a single variable
            // comes back unwrapped.
            if (response.InnerVariables.Count > 1)
            {
                // multiple variable response (should be used for bulk setting/reading)
                object[] returnValues = new object[response.InnerVariables.Count];
                (response.InnerVariables).CopyTo(returnValues, 0);
                return returnValues;
            }
            return response.InnerVariables[0];
        }

        protected virtual object[] IBIHWBatchCombined(object[][] commands, bool[] read, NodeContactInfo contactInfo, IPSession session)
        {
            List<object[]> readCommands = new List<object[]>();
            List<object[]> writeCommands = new List<object[]>();
            object[] completeResponse = new object[commands.Length];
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
            object[][] separatedReadCommands = readCommands.ToArray();
            object[][] separatedWriteCommands = writeCommands.ToArray();


            // perform the read batch
            object[] readResponses = IBIHWBatchRead(separatedReadCommands, contactInfo, session);
            bool[] readCompleted = m_completed;

            // perform the write batch
            object[] writeResponses = IBIHWBatchWrite(separatedWriteCommands, contactInfo, session);
            bool[] writeCompleted = m_completed;
            m_completed = new bool[commands.Length];

            // Walks the original order and takes the next response and status from the matching
            // subset, e.g. read = {true, false, true} places read responses 0 and 1 into slots 0
            // and 2.
            int readIndex = 0, writeIndex = 0;
            for (int i = 0; i < read.Length; i++)
            {
                if (read[i])
                {
                    m_completed[i] = readCompleted[readIndex];
                    completeResponse[i] = readResponses[readIndex++];
                }
                else
                {
                    m_completed[i] = writeCompleted[writeIndex];
                    completeResponse[i] = writeResponses[writeIndex++];
                }
            }

            return completeResponse;
        }
        // batches the readings of the channel's unilateral commands!!!
        protected virtual object[] IBIHWBatchRead(object[][] commands, NodeContactInfo contactInfo, IPSession session)
        {
            session.pdu.InnerVariables.Clear();
            List<string> SNMPCommands = new List<string>();
            Dictionary<string, SnmpVariable> responses = new Dictionary<string,SnmpVariable>();
            SnmpPdu response = null;
            object[] returnVal = new object[commands.Length];
            m_completed = new bool[commands.Length];
            for (int i = 0; i < commands.Length; i++)
            {
                for (int j = 0; j < commands[i].Length; ++j)
                {
                    // Records the OIDs in request order for the positional pairing with the reply.
                    SNMPCommands.Add(commands[i][j] as string);
                    session.pdu.AddRequestVariables(
                        SnmpVariable.CreateSnmpVariable(commands[i][j] as string)
                    );

                }
            }
            session.pdu.PduType = EnumPduType.GetRequest;
            try
            {
                response = session.session.SyncRequest(contactInfo.ip, contactInfo.port, session.pdu);
            }
            catch (Exception exc)
            {
                OPCServer.LogEntry(CHANNEL_LABEL + "Communication with radio failed! Cause: " + exc.Message, EventLogEntryType.Warning, 2);
                // Drops the cached session so the next GetSession call runs Setup again. The
                // caller gets an all-null result, and m_completed stays all false.
                m_sessions.Remove(CreatePortIPString(contactInfo));
                return returnVal;
            }

            List<string>.Enumerator oidEnumerator;
            int i2;
            // Pairs each returned variable with the requested OID at the same position, so this
            // relies on the reply keeping request order. An OID that appears twice in one batch
            // keeps its later answer.
            for (oidEnumerator = SNMPCommands.GetEnumerator(), i2 = 0, oidEnumerator.MoveNext(); i2 < response.InnerVariables.Count; ++i2, oidEnumerator.MoveNext())
            {
                responses[oidEnumerator.Current] = response.InnerVariables[i2];
            }
            for (i2 = 0; i2 < returnVal.Length; ++i2)
            {
                // A command with one OID yields the variable itself. A command with several OIDs
                // yields an object[] whose slots after the first missing OID stay null, and its
                // status is then false.
                if (commands[i2].Length > 1)
                {
                    object[] subResponse = new object[commands[i2].Length];
                    for (int j = 0; j < commands[i2].Length; ++j)
                    {
                        SnmpVariable responseFetched;
                        if (!responses.TryGetValue(commands[i2][j] as string, out responseFetched))
                        {
                            // A FAILED COMMAND!!!! ABSENT
                            m_completed[i2] = false;
                            break;
                        }
                        m_completed[i2] = true;
                        subResponse[j] = responseFetched;

                    }
                    returnVal[i2] = subResponse;
                }
                else
                {
                    SnmpVariable singleResponse;
                    if (responses.TryGetValue(commands[i2][0] as string, out singleResponse))
                    {
                        m_completed[i2] = true;
                        returnVal[i2] = singleResponse;
                    }
                }
            }
            return returnVal;
        }

        // Batch write 
        protected virtual object[] IBIHWBatchWrite(object[][] commands, NodeContactInfo contactInfo, IPSession session)
        {
            session.pdu.InnerVariables.Clear();
            List<string> SNMPCommands = new List<string>();
            Dictionary<string, SnmpVariable> responses = new Dictionary<string,SnmpVariable>();
            SnmpPdu response = null;
            object[] returnVal = new object[commands.Length];
            m_completed = new bool[commands.Length];
            for (int i = 0; i < commands.Length; i++)
            {
                // A write command is a flat list of OID, value pairs, e.g. {"oidA", 5, "oidB",
                // "x"} gives two variables. A trailing odd element is ignored.
                for (int j = 0; j + 1 < commands[i].Length; j += 2)
                {
                    SNMPCommands.Add(commands[i][j] as string);
                    SnmpVariable svar = SnmpVariable.CreateSnmpVariable(commands[i][j] as string);
                    svar.Data = commands[i][j+1];
                    session.pdu.AddRequestVariables(svar);

                }
            }
            session.pdu.PduType = EnumPduType.SetRequest;
            try
            {
                response = session.session.SyncRequest(contactInfo.ip, contactInfo.port, session.pdu);
            }
            catch (Exception exc)
            {
                OPCServer.LogEntry(CHANNEL_LABEL + "Communication with radio failed! Cause: " + exc.Message, EventLogEntryType.Warning, 2);
                m_sessions.Remove(CreatePortIPString(contactInfo));
                return returnVal;
            }

            List<string>.Enumerator oidEnumerator;
            int i2;
            // Same positional pairing as the read batch, so the reply must keep request order; a
            // repeated OID keeps its later answer.
            for (oidEnumerator = SNMPCommands.GetEnumerator(), i2 = 0, oidEnumerator.MoveNext(); i2 < response.InnerVariables.Count; ++i2, oidEnumerator.MoveNext())
            {
                responses[oidEnumerator.Current] = response.InnerVariables[i2];
            }
            for (i2 = 0; i2 < returnVal.Length; ++i2)
            {
                // More than one pair yields an object[] of Length / 2 responses; a trailing odd
                // element is skipped, as above. The status starts true and is cleared at the first
                // OID missing from the reply, leaving later slots null.
                if (commands[i2].Length > 2)
                {
                    m_completed[i2] = true;
                    object[] subResponse = new object[commands[i2].Length / 2];
                    int j, subindex;
                    for (j = 0, subindex = 0; j + 1 < commands[i2].Length; j += 2)
                    {
                        SnmpVariable responseFetched;
                        if (!responses.TryGetValue(commands[i2][j] as string, out responseFetched))
                        {
                            // A FAILED COMMAND!!!! ABSENT
                            m_completed[i2] = false;
                            break;
                        }
                        subResponse[subindex] = responseFetched;
                        subindex++;
                    }
                    returnVal[i2] = subResponse;
                }
                else
                {
                    SnmpVariable singleResponse;
                    if (responses.TryGetValue(commands[i2][0] as string, out singleResponse))
                    {
                        m_completed[i2] = true;
                        returnVal[i2] = singleResponse;
                    }
                }
            }

            return returnVal;
        }

        // return a version object
        // returns the radio specific snmp version given a string format
        private SnmpVersion GetVersion(string str)
        {
            // Matching is case-insensitive, so "Version1" is accepted.
            string argument = str.ToLower();
            switch (argument)
            {
                case "version1":
                    return SnmpVersion.Version1;
                case "version2":
                    return SnmpVersion.Version2;
                default:
                    throw new FormatException("Invalid Version string!");
            }
        }

        // gets (or setups if first time) a SNMP session for transactions
        protected virtual IPSession GetSession(NodeContactInfo contactInfo)
        {
            IPSession session;
            // Sessions are cached per "ip:port" key, so two radios sharing an IP on different
            // ports get separate sessions.
            string key = CreatePortIPString(contactInfo);
            if (!m_sessions.TryGetValue(key, out session))
            {
                session = Setup(contactInfo);
                m_sessions.Add(key, session);
            }
            return session;
        }

        // setup the session of the snmp -- will be used once and mostly
        protected virtual IPSession Setup(NodeContactInfo contactInfo)
        {
            IPSession session = new IPSession();
            try
            {
                // settup and connect to the radio node
                session.session = new SnmpSession();
                session.session.Timeout = m_settings.timeout;
                session.session.IsLogging = m_settings.logging;
                if (session.session.IsLogging)
                {
                    session.session.LogFileName = m_settings.logFile;
                }
                session.pdu = new SnmpPdu();
                session.pdu.Community = contactInfo.community;
                session.pdu.Version = m_settings.version;
                session.pdu.V1remoteipaddress = contactInfo.ip;
                session.pdu.PduType = EnumPduType.GetRequest;

                // A GetRequest with no variables serves as a reachability check. On failure the
                // exception is logged and rethrown, so GetSession never caches the session.
                session.session.SyncRequest(contactInfo.ip, contactInfo.port, session.pdu);
            }
            catch (Exception exc)
            {
                // determine the cause of the problem
                OPCServer.LogEntry(CHANNEL_LABEL + "Failed to connect to channel. Check power supply to radio and configuration settings. Additional information: " + exc.Message, EventLogEntryType.Warning, 2);
                throw exc;
            }
            return session;
        }

        private string CreatePortIPString(NodeContactInfo contactInfo)
        {
            return contactInfo.ip + ':' + contactInfo.port;
        }
        
    }
}
