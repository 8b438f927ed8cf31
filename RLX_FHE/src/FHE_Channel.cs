#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Net.Sockets;
using System.Net;
using ZalnoLio;
using ConfigurationIO;
using System.Diagnostics;
using PELRITRO;

namespace RLX_FHE
{
    /// <summary>
    /// Represents data channels that allow the server to communicate with the FHE
    /// radios.
    /// </summary>
    public class FHE_Channel : IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Represents a constant used to separate addresses in some numeric input
        /// strings.
        /// </summary>
        private const char ADDRESS_SPACER = ';';

        /// <summary>
        /// Represents a constant character that terminates each command sent to
        /// a radio.
        /// </summary>
        private const char COMMAND_END = (char)0x0D;

        /// <summary>
        /// Represents a constant string that begins the logging entries.
        /// </summary>
        private const string CHANNEL_LABEL = "FHE Channel: ";

        /// <summary>
        /// Represents a constant string that indicates that the command contains an
        /// error.
        /// </summary>
        private const string ERROR_RESPONSE = "ERROR\r";

        /// <summary>
        /// Represents the size of the response buffer.
        /// </summary>
        private const int BUFFER_SIZE = 256;

        /// <summary>
        /// Represents the default timeout when trying to get a response from a
        /// radio.
        /// </summary>
        private const int DEFAULT_TIMEOUT = 2000;

        //Fields
        /// <summary>
        /// Represents the response timeout in milliseconds.
        /// </summary>
        private int m_timeout;

        /// <summary>
        /// Cache of open channels with radios.
        /// </summary>
        private Dictionary<string, Socket> m_internalChannels =
            new Dictionary<string, Socket>();

        /// <summary>
        /// Written only through the out argument in SendCommands. It stays null until the first
        /// SendCommands call.
        /// </summary>
        private bool[] m_completed;

        /// <summary>
        /// Encoding for transmission/response.
        /// </summary>
        private Encoding m_ASCII = Encoding.ASCII;

        #endregion
        //-----------------------------------------------------------------------------
        #region Constructor

        /// <summary>
        /// Instantiates a single data channel object.
        /// </summary>
        public FHE_Channel()
        {
        }

        #endregion
        //-----------------------------------------------------------------------------
        #region Public Methods

        /// <summary>
        /// Clears all open data connections.
        /// </summary>
        public virtual void Dispose()
        {
            // Dispose closes the cached sockets through Disconnect.
            this.Disconnect();
        }

        /// <summary>
        /// Set timeout to default
        /// </summary>
        public virtual bool DefaultConnect()
        {
            m_timeout = DEFAULT_TIMEOUT;
            // Closing and emptying the cache forces new sockets that use the reset timeout.
            this.Disconnect();

            return true;
        }

        /// <summary>
        /// Connects to the remote device through this data channel object.
        /// </summary>
        /// <param name="arguments">Communications arguments list.</param>
        /// <returns>True if the connection was successfully made.</returns>
        public virtual bool Connect (string[] arguments)
        {
            if (arguments.Length > 0)
            {
                try
                {
                    // The timeout is in milliseconds and is parsed with the configuration
                    // document's culture. Any parse failure is logged and falls back to
                    // DEFAULT_TIMEOUT.
                    m_timeout = int.Parse(arguments[0],
                        CultureInfo.GetCultureInfo(
                        ConfigurationIO.ConfigIO.DocCultureName)
                        .NumberFormat);
                }
                catch (Exception)
                {
                    OPCServer.LogEntry(
                        CHANNEL_LABEL +
                        "Bad timeout argument. Setting timeout to default value of " +
                        DEFAULT_TIMEOUT + " milliseconds.",
                        EventLogEntryType.Warning, 1);
                    m_timeout = DEFAULT_TIMEOUT;
                }
            }
            else
            {
                m_timeout = DEFAULT_TIMEOUT;
            }

            // The cached sockets are closed; sockets created after this point use the timeout set
            // above.
            this.Disconnect();

            return true;
        }

        /// <summary>
        /// Closes all open data connections.
        /// </summary>
        public virtual void Disconnect()
        {
            foreach (Socket channel in m_internalChannels.Values)
            {
                if (channel.Connected)
                {
                    // A socket disconnected with false cannot be reused, so it is closed right
                    // after.
                    channel.Disconnect(false);
                    channel.Close();
                }
            }

            // After clearing, the next command to any radio opens a new connection.
            m_internalChannels.Clear();
        }

        /// <summary>
        /// Sends this command to the remote device through this data
        /// channel, and attempts to receive a response.
        /// </summary>
        /// <param name="commands">Commands to send.
        /// </param>
        /// <param name="readCommand">Indicates if the command is a type of
        /// read command.</param>
        /// <param name="contactInfo">The contact information of the node with
        /// which to communicate.</param>
        /// <returns>Response to the query as an object.</returns>
        public virtual object SendCommand(
            object[] commands,
            bool readCommand,
            NodeContactInfo contactInfo)
        {
            // Opening or fetching the channel here means a connect failure throws before any
            // command is built. Transmit fetches the same cached socket.
            GetInternalChannel(contactInfo);

            return CommonFHInterface.SendCommand(commands, readCommand,
                contactInfo, CreateReadCommand,
                CreateWriteCommand, Transmit);
        }

        public virtual object[] SendCommands(object[][] commands,
            bool[] read,
            NodeContactInfo contactInfo)
        {
            GetInternalChannel(contactInfo);

            // m_completed is passed as out, so whatever array CommonFHInterface stores becomes
            // what GetCommandsStatus returns.
            return CommonFHInterface
                .SendCommands(commands, read, contactInfo,
                    CreateReadCommand, CreateWriteCommand,
                    Transmit, out m_completed);
        }

        /// <summary>
        /// Returns null if SendCommands has never run.
        /// </summary>
        public virtual bool[] GetCommandsStatus()
        {
            return m_completed;
        }

        /// <summary>
        /// Extracts the desired data from the query response received from
        /// the radio. The data is contained in each preface's value.
        /// </summary>
        /// <param name="response">Response from the radio.</param>
        /// <param name="prefaces">Preface objects from which to extract
        /// numbers.</param>
        /// <returns>Number extracted from the response.</returns>
        public virtual int ExtractNumber(object response, object[] prefaces)
        {
            string queryResponse = response as string;
            TestResponse(queryResponse);
            return CommonFHInterface.ExtractInt32(queryResponse, prefaces, false);
        }

        /// <summary>
        /// Returns the command response as a number.
        /// </summary>
        /// <param name="response">Response to be converted.</param>
        /// <returns>Number extracted from the response.</returns>
        public virtual int GetNumber(object response)
        {
            string queryResponse = response as string;
            TestResponse(queryResponse);
            // The whole response must be a single integer. Surrounding text makes int.Parse throw.
            // Leading and trailing white space, including a carriage return, is accepted.
            return int.Parse(queryResponse, CultureInfo
                .GetCultureInfo(ConfigurationIO.ConfigIO.DocCultureName)
                .NumberFormat );
        }

        /// <summary>
        /// Extracts the desired num/denom rate data from the query response
        /// received from the remote device.  The num/denom is contained in
        /// each preface's value.
        /// </summary>
        /// <param name="response">Response from the radio.</param>
        /// <param name="prefaces1">Numerator preface objects.</param>
        /// <param name="prefaces2">Denominator preface objects.</param>
        /// <returns>Number indicating the num/denom rate in the response.</returns>
        public virtual double ExtractRate(object response, object[] prefaces1, 
            object[] prefaces2)
        {
            string queryResponse = response as string;
            TestResponse(queryResponse);
            // Example: a numerator of 30 and a denominator of 40 give 0.75. A zero denominator
            // gives infinity or NaN from double division, not an exception.
            return Convert.ToDouble(CommonFHInterface.ExtractInt32(
                    queryResponse, prefaces1, true))
                / Convert.ToDouble(CommonFHInterface.ExtractInt32(
                    queryResponse, prefaces2, true));
        }

        /// <summary>
        /// Extracts the desired string data from the query response received from
        /// the remote device. The data is contained in each preface's value.
        /// </summary>
        /// <param name="response">Response from the radio.</param>
        /// <param name="prefaces">Preface objects from which to extract
        /// numbers.</param>
        /// <returns>String extracted from the response.</returns>
        public virtual string ExtractString(object response, object[] prefaces)
        {
            string queryResponse = response as string;
            TestResponse(queryResponse);
            return CommonFHInterface.ExtractString(queryResponse, prefaces, false);
        }

        /// <summary>
        /// Extracts the desired data from the query response received from
        /// the radio, sums these numbers, and returns the result.  The data is
        /// contained in each preface's value.
        /// </summary>
        /// <param name="response">Query response from the radio.</param>
        /// <param name="prefaces">Preface objects from which to extract numbers.
        /// </param>
        /// <returns>Sum of extracted numbers from the response.</returns>
        public virtual int ExtractSum(object response, object[] prefaces)
        {
            string queryResponse = response as string;
            int sum = 0;
            TestResponse(queryResponse);

            // Each entry of prefaces is itself a preface array. A non-array entry is passed on as
            // null.
            foreach (object preface in prefaces)
                sum += CommonFHInterface.ExtractInt32(queryResponse,
                    preface as object[], true);

            return sum;
        }

        /// <summary>
        /// Extracts the desired data from each query response received from
        /// the radio, sums these numbers, and returns the result.  The data is
        /// contained in each preface's value.
        /// </summary>
        /// <param name="response">Query responses from the radio.</param>
        /// <param name="prefaces">Preface objects from which to extract numbers.
        /// </param>
        /// <returns>Sum of extracted numbers from the responses.</returns>
        public virtual int MultiCommandExtractSum(object response, object[] prefaces)
        {
            object[] queryResponses = response as object[];
            int sum = 0;
            string current;

            if (queryResponses == null)
            {
                throw new ConfigurationIO.CommandFailedException(
                    "Attempting to process invalid command response!");
            }

            // Responses and prefaces are paired by index, and the loop bound comes from prefaces.
            // There must be at least as many responses. Example: responses [r0, r1] with prefaces
            // [p0, p1] sums the value from r0 with p0 and the value from r1 with p1.
            for (int i = 0; i < prefaces.Length; i++)
            {
                current = queryResponses[i] as string;
                TestResponse(current);

                sum += CommonFHInterface.ExtractInt32(current,
                        prefaces[i] as object[], true);
            }

            return sum;
        }

        public virtual bool CheckStatus(object response)
        {
            object[] queryResponses = response as object[];
            if (queryResponses == null)
                throw new ConfigurationIO.CommandFailedException(
                    "Attempting to process invalid command response!");

            string current;

            // Only an exact match with ERROR_RESPONSE counts as failure. Null entries and other
            // text pass, and an empty array returns true.
            foreach (object x in queryResponses)
            {
                current = x as string;
                if (current == ERROR_RESPONSE)
                    return false;
            }

            return true;
        }

        #endregion
        //-----------------------------------------------------------------------------
        #region Protected Methods

        /// <summary>
        /// Builds a valid read command from the input string value.
        /// </summary>
        /// <param name="command">String to create command from.</param>
        /// <returns>Command as a string.</returns>
        protected virtual string CreateReadCommand(string command, NodeContactInfo contactInfo)
        {
            // Every command must end with the carriage return COMMAND_END.
            return command + COMMAND_END;
        }

        /// <summary>
        /// Builds a valid write command from the input string value and
        /// number.
        /// </summary>
        /// <param name="command">String to create command from.</param>
        /// <param name="value">Number to create command from.</param>
        /// <returns>Command as a string.</returns>
        protected virtual string CreateWriteCommand(string command, object value,
            NodeContactInfo contactInfo)
        {
            // Example: "ABC" with the value 12 gives "ABC12" followed by a carriage return.
            return command + value.ToString() + COMMAND_END;
        }

        /// <summary>
        /// Attempts to transmit the input command through the input data
        /// channel and get a response.
        /// </summary>
        /// <param name="command">Command to transmit.</param>
        /// <param name="contactInfo">Contact information for the node to
        /// transmit to.</param>
        /// <returns>Response to the query.</returns>
        protected virtual string Transmit(string command,
            NodeContactInfo contactInfo)
        {
            Socket channel = GetInternalChannel(contactInfo);

            try
            {
                byte[] response = new byte[BUFFER_SIZE];
                byte[] cmd = m_ASCII.GetBytes(command);
                channel.Send(cmd);

                // Only one Receive call is made, so a reply longer than BUFFER_SIZE (256 bytes) is
                // cut short. A read of zero bytes is mapped to ERROR_RESPONSE, so callers treat it
                // as a failed command through TestResponse.
                int received = channel.Receive(response);
                if (received > 0)
                    return m_ASCII.GetString(response, 0, received);
                else
                    return ERROR_RESPONSE;
            }
            catch (SocketException exc)
            {
                OPCServer.LogEntry(CHANNEL_LABEL +
                    "Communication with radio failed! Cause: " + exc.Message,
                    EventLogEntryType.Warning, 2);

                // The socket is closed before removal so the cache never holds a closed socket.
                if (channel.Connected)
                    channel.Disconnect(false);

                channel.Close();

                // This uses the same key that GetInternalChannel builds. Removing the broken
                // socket makes the next command to this radio open a fresh connection instead of
                // reusing a closed one.
                m_internalChannels.Remove(CreatePortIPString(contactInfo));

                throw exc;
            }
        }

        /// <summary>
        /// Tests for failed response from command.
        /// </summary>
        /// <param name="response">Response to test.</param>
        protected virtual void TestResponse(string response)
        {
            // A response that was not a string arrives here as null from the "as string" cast, so
            // it is reported like an error reply.
            if (response == null || response == ERROR_RESPONSE)
            {
                OPCServer.LogEntry(CHANNEL_LABEL +
                    "Radio replied with an error response signal! The command " +
                    "sent may be invalid.", EventLogEntryType.Warning, 2);

                throw (new ConfigurationIO.CommandFailedException(
                    "Command responded with " + ERROR_RESPONSE + "!"));
            }
        }

        /// <summary>
        /// Returns an open socket for the input node. Creates a new connection
        /// if necessary.
        /// </summary>
        /// <param name="contactInfo">The node to create the channel for.</param>
        /// <returns>Open network channel that connects to the node.</returns>
        protected virtual Socket GetInternalChannel(NodeContactInfo contactInfo)
        {
            Socket internalChannel;
            string portIPstring = CreatePortIPString(contactInfo);

            if (!m_internalChannels.TryGetValue(portIPstring, out internalChannel))
            {
                // The socket is cached only after CreateChannel returns. A failed connect leaves
                // no entry, so the next call tries again.
                internalChannel = CreateChannel(contactInfo);
                m_internalChannels.Add(portIPstring, internalChannel);
            }

            return internalChannel;
        }

        /// <summary>
        /// Creates a network channel to the input node.
        /// </summary>
        /// <param name="contactInfo">The node to create the channel for.</param>
        /// <returns>Open network channel that connects to the node.</returns>
        protected virtual Socket CreateChannel(NodeContactInfo contactInfo)
        {
            Socket internalChannel = null;
            byte[] bytes = new byte[4];
            // This split only handles dotted IPv4 text. With fewer than four parts, elements[i]
            // throws. With more than four, the last element keeps the rest: "10.0.0.5.6" gives
            // "5.6", which byte.Parse rejects. Each part must be 0 to 255.
            string[] elements = contactInfo.ip.Split(new char[] { '.' }, 4);

            for (int i = 0; i < 4; i++)
            {
                bytes[i] = byte.Parse(elements[i],
                    CultureInfo.GetCultureInfo(
                    ConfigurationIO.ConfigIO.DocCultureName).NumberFormat);
            }

            IPAddress address = new IPAddress(bytes);
            IPEndPoint endPoint = new IPEndPoint(address, contactInfo.port);
            try
            {
                internalChannel = new Socket(endPoint.AddressFamily,
                    SocketType.Stream, ProtocolType.Tcp);
                
                // The timeout is applied only when a socket is created. This is why Connect and
                // DefaultConnect empty the cache, so that later sockets pick up the new value.
                // These settings bound Send and Receive, not Connect.
                internalChannel.ReceiveTimeout = m_timeout;
                internalChannel.SendTimeout = m_timeout;
                // Send and receive timeouts take effect only on blocking sockets.
                internalChannel.Blocking = true;

                internalChannel.Connect(endPoint);
            }
            catch (SocketException exc)
            {
                OPCServer.LogEntry(CHANNEL_LABEL +
                    "Failed to connect to channel. Check power supply to " +
                    "radio and configuration settings. Additional information: "
                    + exc.Message, EventLogEntryType.Warning, 2);

                if (internalChannel != null) internalChannel.Close();

                // The failure is logged here and then passed to the caller.
                throw (exc);
            }

            return internalChannel;
        }

        #endregion
        //-----------------------------------------------------------------------------
        #region Private Methods

        private string CreatePortIPString(NodeContactInfo contactInfo)
        {
            return contactInfo.ip + ':' + contactInfo.port;
        }

        #endregion
    }
}
#pragma warning restore 1591
