/*
 * Holds one client-side connection to a server through two proxies: a duplex control proxy whose
 * callbacks go to the object given to the constructor, and a configuration proxy. TryConnect
 * (silent), Connect (local, with dialogs) and ConnectRemote (address from a dialog) each build
 * both proxies, start a session on each with an optional password, call NotifyState and only then
 * mark the connection as up. Every Server_ method forwards one call to one of the proxies. On a
 * CommunicationException it runs ResetConnection, which rebuilds both proxies from their old
 * endpoints and replays the cached password, and then it retries the call. The proxies, the cached
 * password, the connected flag and the optional log writer are shared by all of these methods, and
 * the wrappers assume a connect method has already created both proxies.
 */
using System;
using System.ServiceModel;
using System.Windows.Forms;
using ZalnoLio;
using System.Threading;
using System.IO;

namespace RalreTo_Common
{
    /// <summary>
    /// Wraps server connection access with exception handling.
    /// </summary>
    public class ServerConnection
    {
        #region Fields
        /// <summary>
        /// Every InstanceContext created in the connect methods and in ResetConnection wraps this
        /// same object, so callbacks keep going to it after a reconnect or a reset.
        /// </summary>
        IOPCControlCallback m_callback;
        /// <summary>
        /// Control proxy used by Server_Start, Server_Pause, Server_Stop and Server_SetPassword. It
        /// is null until a connect method runs and becomes null again only when Disconnect
        /// completes without an exception.
        /// </summary>
        OPCControlClient m_server;
        /// <summary>
        /// Configuration proxy behind every channel, radio, tag, log, refresh-rate and event
        /// wrapper. It has the same null lifecycle as the control proxy.
        /// </summary>
        OPCConfigurationClient m_configureServer;
        /// <summary>
        /// Declared readonly rather than const because a TimeSpan cannot be a constant.
        /// ResetConnection waits this long once before rebuilding the proxies and again after each
        /// failed session attempt.
        /// </summary>
        readonly TimeSpan RETRY_TIMEOUT = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Used in two places: a wrapper allows this many resets before it rethrows, and
        /// ResetConnection uses it as its loop bound. With 3, a wrapper makes at most four calls:
        /// attempt, reset, attempt, reset, attempt, reset, attempt, and then rethrows when resets
        /// equals 3.
        /// </summary>
        const int CONNECTION_RETRIES = 3;
        /// <summary>
        /// Names of endpoint configurations looked up in the application's WCF configuration. The
        /// local connect paths use these names with their configured addresses, and the plain
        /// remote path uses them with an address built from the dialog.
        /// </summary>
        const string CONTROL_ENDPOINT_NAME = "TCPControl";
        const string CONFIGURATION_ENDPOINT_NAME = "TCPConfiguration";
        /// <summary>
        /// Password replayed by ResetConnection without prompting. StartSessions sets it from the
        /// dialog, TryConnect sets it to null, and Server_SetPassword updates it. Disconnect does
        /// not clear it, so it remains until one of those methods runs again.
        /// </summary>
        string m_password;
        /// <summary>
        /// Becomes true only after both sessions have started and NotifyState has returned. The
        /// finally block in Disconnect sets it back to false.
        /// </summary>
        bool m_connected = false;
        /// <summary>
        /// Optional writer. When null, WriteEvent writes nothing. This class writes to it and
        /// flushes it but never closes or disposes it.
        /// </summary>
        StreamWriter m_logger;
        #endregion

        #region Constructor
        /// <summary>
        /// The constructor only stores the callback. No proxy exists until TryConnect, Connect or
        /// ConnectRemote runs.
        /// </summary>
        public ServerConnection(IOPCControlCallback callbackObject)
        {
            m_callback = callbackObject;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Write-only. Assigning null turns logging off again, because both WriteEvent overloads
        /// test for null before writing.
        /// </summary>
        public StreamWriter Log
        {
            set { m_logger = value; }
        }
        public bool Connected
        {
            get { return m_connected; }
            // Setting this to true connects locally through Connect, which may show dialogs.
            // Setting it to false always ends with not connected, even if Disconnect fails.
            set
            {
                // Assigning the value it already has does nothing, so setting true while connected
                // does not reconnect and setting false while disconnected does not call
                // Disconnect.
                if (value != m_connected)
                {
                    if (value)
                    {
                        // Connect already stores its result in m_connected and returns that field,
                        // so this assignment writes the same value again.
                        m_connected = this.Connect();
                    }
                    else
                    {
                        Disconnect();
                        m_connected = false;
                    }
                }
            }
        }
        #endregion

        #region Connection Methods
        /// <summary>
        /// Connect and return true if success, no message boxes.
        /// </summary>
        /// <returns></returns>
        public bool TryConnect()
        {
            // This is the silent variant used for a local connect. It succeeds only when no
            // control password is set. A protected server makes it disconnect and return false, so
            // the caller has to use Connect or ConnectRemote to prompt for one.
            try
            {
                // A new pair of proxies is built on every call. Both use the named endpoint
                // configurations with their configured addresses, and the control proxy gets a
                // fresh InstanceContext around the shared callback.
                m_server = new OPCControlClient(new InstanceContext(m_callback), CONTROL_ENDPOINT_NAME);
                m_configureServer = new OPCConfigurationClient(CONFIGURATION_ENDPOINT_NAME);

                // InnerChannel exposes the underlying channel as IContextChannel, and that is
                // where OperationTimeout is set for a proxy.
                IContextChannel channel = m_configureServer.InnerChannel;
                // Only the configuration proxy gets the 8-second operation timeout. The control
                // proxy keeps its binding default, and Connect and ConnectRemote do not set this
                // timeout at all.
                channel.OperationTimeout = new TimeSpan(0, 0, 0, 8, 0);

                // Only the control password is checked here. StartSessions also treats a
                // configuration password as requiring a prompt.
                if (m_server.IsControlPassword() == false)
                {
                    // Clearing the cached password here means that a later ResetConnection starts
                    // both sessions with null.
                    m_password = null;
                    // The results of both session starts are ignored on this path, so the
                    // connection is marked as up even if the server refused a session.
                    m_server.StartControlSession(null);
                    m_configureServer.StartConfigurationSession(null);
                    // NotifyState is called only after both sessions have started, so callbacks
                    // arrive on the already-open control session.
                    m_server.NotifyState();
                    m_connected = true;
                    return true;
                }
                else
                {
                    // Tears down the proxies just built so that no half-open connection is left,
                    // and the method then falls through to return false.
                    Disconnect();
                }
            }
            catch (Exception ex)
            {
                // Every exception, including a communication failure, is only logged here, and
                // only if Log was set. No message box is shown on this path.
                WriteEvent(ex);
                Disconnect();
            }
            return false;
        }

        /// <summary>
        /// Connect to the local computer and return success.
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            // CommunicationException is caught before Exception because C# requires the more
            // specific catch clause to come first. Communication failures get a short retry
            // message, and anything else offers the full details.
            try
            {
                // The same local endpoint configurations as TryConnect, but here StartSessions
                // decides whether the user is asked for a password.
                m_server = new OPCControlClient(new InstanceContext(m_callback), CONTROL_ENDPOINT_NAME);
                m_configureServer = new OPCConfigurationClient(CONFIGURATION_ENDPOINT_NAME);

                // A cancelled password dialog also returns false here, so "Invalid password." is
                // shown even when the user cancelled. A wrong password gets a second message as
                // well.
                if (StartSessions() == false)
                {
                    MessageBox.Show("Invalid password.");
                    Disconnect();
                    return false;
                }
                // NotifyState is reached only when StartSessions returned true, so both sessions
                // are open before any state callback can arrive.
                m_server.NotifyState();
                m_connected = true;
            }
            catch (CommunicationException ce)
            {
                WriteEvent(ce);
                MessageBox.Show("Failed to communicate to server. Please reconnect.", "Could Not Communicate");
                Disconnect();
            }
            catch (Exception ex)
            {
                WriteEvent(ex);
                // Clicking Yes shows the full exception text in a second box. Either way
                // Disconnect runs afterwards and the method returns false.
                if (MessageBox.Show("An unknown error occurred while connecting to the server.\n" +
                                    "Verify that Microsoft .NET Framework 3.0 is installed.\n" +
                                    "Show details?", "Failed to Configure Server",
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Stop) == DialogResult.Yes)
                {
                    MessageBox.Show(ex.ToString(), "Details");
                }
                Disconnect();
            }
            // Each failure path runs Disconnect, which sets m_connected to false, so this returns
            // true only when the try block completed.
            return m_connected;
        }
        
        /// <summary>
        /// Connect to a remote server and return success.
        /// </summary>
        /// <returns></returns>
        public bool ConnectRemote()
        {
            // A new dialog is created on each call. Its IP and Secure values are read only after
            // it was closed with OK.
            RemoteConnectionDlg dlg = new RemoteConnectionDlg();

            // When the dialog is cancelled nothing is built or torn down, and the method returns
            // the current m_connected. For example, if an earlier Connect succeeded, a cancelled
            // dialog returns true and keeps the old proxies.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // One InstanceContext is shared by whichever control proxy, secure or plain,
                    // is built below.
                    InstanceContext context = new InstanceContext(m_callback);
                    // The remote ports are fixed: 8252 for control and 8251 for configuration. The
                    // IP is inserted as typed into the URI.
                    EndpointAddress controlAddress = new EndpointAddress("net.tcp://" + dlg.IP + ":8252/ZalnoLio/Control");
                    EndpointAddress configurationAddress = new EndpointAddress("net.tcp://" + dlg.IP + ":8251/ZalnoLio/Configuration");

                    // The secure path uses separate named endpoint configurations but the same
                    // addresses as the plain path.
                    if (dlg.Secure)
                    {
                        // These two endpoint configuration names select different bindings, while
                        // the addresses built above override whatever address those configurations
                        // carry.
                        m_server = new OPCControlClient(context, "SecureTCPControl", controlAddress);
                        m_configureServer = new OPCConfigurationClient("SecureTCPConfiguration", configurationAddress);
                    }
                    else
                    {
                        m_server = new OPCControlClient(context, CONTROL_ENDPOINT_NAME, controlAddress);
                        m_configureServer = new OPCConfigurationClient(CONFIGURATION_ENDPOINT_NAME, configurationAddress);
                    }

                    // Failure handling is the same as in Connect: a refused or cancelled password
                    // leads to a message, then Disconnect, then false.
                    if (StartSessions() == false)
                    {
                        MessageBox.Show("Invalid password.");
                        Disconnect();
                        return false;
                    }
                    // As in Connect, the connection is marked as up only after NotifyState has
                    // returned.
                    m_server.NotifyState();
                    m_connected = true;
                }
                catch (CommunicationException ce)
                {
                    WriteEvent(ce);
                    MessageBox.Show("Failed to communicate to server. Please reconnect.",
                        "Could Not Communicate");
                    Disconnect();
                }
                catch (Exception ex)
                {
                    WriteEvent(ex);
                    // Unlike the local path, this message leaves out the framework hint and only
                    // offers the exception details.
                    if (MessageBox.Show("An unknown error occurred while connecting to the server.\n" +
                                        "Show details?", "Failed to Configure Server",
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Stop) == DialogResult.Yes)
                    {
                        MessageBox.Show(ex.ToString(), "Details");
                    }
                    Disconnect();
                }
            }
            // When the dialog was confirmed, this is true only if the try block completed. When it
            // was cancelled, this is the connection state from before the call.
            return m_connected;
        }
        /// <summary>
        /// Disconnect from the server.
        /// </summary>
        public void Disconnect()
        {
            // Each session is ended before its proxy is closed, because the end call needs an open
            // channel. If either call throws, the rest is skipped and the proxy fields keep their
            // old values, but the state still becomes disconnected.
            try
            {
                // Each proxy is null-checked, so calling Disconnect again after a successful
                // Disconnect only sets the flag.
                if (m_server != null)
                {
                    m_server.EndControlSession();
                    // A faulted WCF channel throws on Close, and Close of Mono's duplex channel
                    // waits out its timeout and throws, so the control proxy is aborted.
                    m_server.Abort();
                    m_server = null;
                }
                if (m_configureServer != null)
                {
                    m_configureServer.EndConfigurationSession();
                    // Close shuts the proxy down gracefully, but a faulted communication object
                    // can only be aborted, so the state decides which one is called.
                    if (m_configureServer.State == CommunicationState.Faulted)
                    {
                        m_configureServer.Abort();
                    }
                    else
                    {
                        m_configureServer.Close();
                    }
                    m_configureServer = null;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from ending sessions or closing proxies are logged and not rethrown,
                // so callers of Disconnect never see them.
                WriteEvent(ex);
            }
            finally
            {
                m_connected = false;
            }
        }

        /// <summary>
        /// Abort and reset the connection to the server.   
        /// </summary>
        /// <returns>Returns true if the server was connected</returns>
        public bool ResetConnection()
        {
            // The pause comes before closing the old proxies, so every reset adds at least two
            // seconds. Each retry below adds two more, so a reset that never gets through blocks
            // the calling thread for about ten seconds.
            Thread.Sleep(RETRY_TIMEOUT);
            // Exceptions from aborting or closing the old proxies are swallowed, so the rebuild
            // below is attempted in any case.
            try
            {
                // Reset assumes both proxies were created by an earlier connect. If either is
                // null, the exception is logged here and the rebuild below fails.
                m_server.Abort();
                // The configuration proxy is closed gracefully unless it has faulted, the same
                // rule Disconnect uses. The control proxy is always aborted.
                if (m_configureServer.State == CommunicationState.Faulted)
                {
                    m_configureServer.Abort();
                }
                else
                {
                    m_configureServer.Close();
                }
            }
            catch (Exception ex)
            {
                // A failed close does not end the reset. The old objects are still needed below to
                // read their endpoints.
                WriteEvent(ex);
                // ignore
            }
            try
            {
                // Reset rebuilds each proxy with the binding and address of the one it replaces,
                // so after ConnectRemote the new proxies keep the remote IP and the secure
                // bindings.
                m_server = new OPCControlClient(new InstanceContext(m_callback), m_server.Endpoint.Binding, m_server.Endpoint.Address);
                m_configureServer = new OPCConfigurationClient(m_configureServer.Endpoint.Binding, m_configureServer.Endpoint.Address);
            }
            catch (Exception ex)
            {
                WriteEvent(ex);
                // This return skips the message box and Disconnect, so m_connected keeps its
                // earlier value. The calling wrapper then rethrows its CommunicationException
                // because this call returned false.
                return false;
            }

            // The loop uses <= and so makes CONNECTION_RETRIES + 1 attempts, which is four
            // attempts with the value 3. The messages count only the retries and always say 3
            // whatever the attempt number.
            for (int i = 0; i <= CONNECTION_RETRIES; i++)
            {
                // The && stops at the first false, so a refused control session means no
                // configuration session is attempted. Only CommunicationException is retried. Any
                // other exception leaves ResetConnection and, because it is thrown inside a
                // wrapper's catch clause, it also leaves the wrapper.
                try
                {
                    // The password saved by the last successful StartSessions or
                    // Server_SetPassword is replayed here without asking the user again. It is
                    // null when the server needed none. A refused start ends the reset as failed.
                    if (m_server.StartControlSession(m_password) &&
                        m_configureServer.StartConfigurationSession(m_password))
                        return true;
                    // Reached when the server answered but refused a session. A refusal is not
                    // retried, because repeating the same cached password would get the same
                    // answer.
                    break;
                }
                catch (CommunicationException cex)
                {
                    // The attempt's exception goes to the log. No message box is shown until every
                    // attempt has failed.
                    WriteEvent(cex.ToString() + "\nRetrying " + CONNECTION_RETRIES.ToString() + 
                        " more times...");
                    // This wait also follows the last failed attempt, before the loop exits.
                    Thread.Sleep(RETRY_TIMEOUT);
                    continue;
                }
            }
            // Reached both after a refused session and after the last communication failure, so a
            // refused password also produces this communication message.
            MessageBox.Show("Failed to contact server after " + CONNECTION_RETRIES + 
                " retries.", "Could Not Communicate to Server");
            // Disconnect runs before returning false, so the wrapper that called this rethrows
            // with m_connected already false and the proxies possibly null.
            Disconnect();
            return false;
        }

        /// <summary>
        /// Requires both proxies to exist. Connect and ConnectRemote call it right after building
        /// them and treat false as a failed connect.
        /// </summary>
        private bool StartSessions()
        {
            // A prompt is shown if either side needs a password. The same password is then sent to
            // both sessions.
            if (m_server.IsControlPassword() || m_configureServer.IsConfigurationPassword())
            {
                // A new dialog is created for each prompt, so nothing the user typed earlier is
                // pre-filled.
                GetPasswordDlg dlg = new GetPasswordDlg();
                // Cancelling returns false without touching m_password, so the previous cached
                // value stays.
                if (dlg.ShowDialog() != DialogResult.OK)
                    return false;

                // The entered password is cached before the server has checked it. If it is
                // refused, it stays in m_password until the next prompt, TryConnect or
                // Server_SetPassword.
                m_password = dlg.Password;
                // Because of ||, the configuration session is started only if the control session
                // accepted the password. The caller's Disconnect then ends whichever session was
                // opened.
                if (m_server.StartControlSession(m_password) == false ||
                    m_configureServer.StartConfigurationSession(m_password) == false)
                {
                    // The caller also shows its own "Invalid password." box when this returns
                    // false, so a wrong password produces two messages.
                    MessageBox.Show("Invalid password.", null, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            else
            {
                // With no password required, the session start results are ignored and the method
                // always returns true.
                m_server.StartControlSession(null);
                m_configureServer.StartConfigurationSession(null);
            }
            return true;
        }
        #endregion

        #region Error Handling
        /// <summary>
        /// Both overloads do nothing until Log has been assigned. Each line is flushed at once, so
        /// the log survives a crash.
        /// </summary>
        public void WriteEvent(Exception ex)
        {
            if (m_logger != null)
            {
                // DateTime.Now gives local time, and ToString formats it with the current culture,
                // so the timestamp format depends on the machine's settings.
                m_logger.WriteLine(DateTime.Now.ToString() + ": " + ex.ToString());
                m_logger.Flush();
            }
        }
        /// <summary>
        /// The string overload is used for messages built by the caller, such as the retry notice
        /// from ResetConnection.
        /// </summary>
        public void WriteEvent(string message)
        {
            if (m_logger != null)
            {
                m_logger.WriteLine(DateTime.Now.ToString() + ": " + message);
                m_logger.Flush();
            }

        }
        #endregion

        #region Server Access
        /// <summary>
        /// Every Server_ wrapper follows the same pattern. A CommunicationException triggers
        /// ResetConnection and then the call is retried. If the reset fails, the exception is
        /// thrown again, after Disconnect has already run inside ResetConnection. After
        /// CONNECTION_RETRIES resets the exception is thrown again without another reset.
        /// </summary>
        public void Server_Start()
        {
            // The loop ends on success, on a failed reset, after CONNECTION_RETRIES resets, or on
            // a non-communication exception, which is shown to the user and then swallowed.
            for (int resets = 0; ; ++resets)
            {
                // If no connect has run, m_server is null. The resulting NullReferenceException is
                // not a CommunicationException, so it goes to the general catch below and is shown
                // as an unknown exception.
                try
                {
                    // Sent on the control proxy. A successful call breaks out of the loop, and the
                    // method returns nothing.
                    m_server.Start();
                    break;
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    // Because || short-circuits, ResetConnection is not called once resets has
                    // reached CONNECTION_RETRIES. Example with 3: failures at resets 0, 1 and 2
                    // each cause a reset, and a fourth failure at resets 3 rethrows at once.
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        // Writing throw cex replaces the stack trace with this line. The full
                        // trace was logged just above.
                        throw cex;
                    }
                }
                catch (Exception ex)
                {
                    // Any other exception is logged, offered to the user and then swallowed by the
                    // break below, so the caller cannot tell that Start failed.
                    WriteEvent(ex);
                    if (MessageBox.Show("An unknown exception occurred.\n" +
                            "Show details?", "Unknown Exception",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        MessageBox.Show(ex.ToString(), "Details");
                    }
                    break;
                }
            }
        }

        public void Server_Pause()
        {
            // Same loop as Server_Start, sent as Pause on the control proxy. Non-communication
            // failures are swallowed after the prompt.
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // A reset in the loop rebuilds the control proxy, so a retried Pause goes to
                    // the new proxy through the same field.
                    m_server.Pause();
                    break;
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
                catch (Exception ex)
                {
                    WriteEvent(ex);
                    if (MessageBox.Show("An unknown exception occurred.\n" +
                            "Show details?", "Unknown Exception",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        MessageBox.Show(ex.ToString(), "Details");
                    }
                    break;
                }
            }
        }

        public void Server_Stop()
        {
            // Same loop again, sent as Stop on the control proxy, with the same reset limit and
            // the same swallowed unknown errors.
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // Stop is sent on the control proxy, so it does not depend on the
                    // configuration session.
                    m_server.Stop();
                    break;
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
                catch (Exception ex)
                {
                    WriteEvent(ex);
                    if (MessageBox.Show("An unknown exception occurred.\n" +
                            "Show details?", "Unknown Exception",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        MessageBox.Show(ex.ToString(), "Details");
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Set the server password.
        /// </summary>
        /// <param name="password">null to clear password</param>
        public void Server_SetPassword(string password)
        {
            // Sent on the control proxy. Both the confirmation box and updating the cache happen
            // only after the server call returned.
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // The cached password is updated only after the server accepts the change.
                    // Later resets then start sessions with the new value.
                    m_server.SetServerPassword(password);
                    // An empty string and null both count as clearing the password in this
                    // message.
                    if (!string.IsNullOrEmpty(password))
                    {
                        // Any string that is not null and not empty counts as setting a password
                        // for the purpose of this message.
                        MessageBox.Show("Server is now password protected.");
                    }
                    else
                    {
                        MessageBox.Show("Server is no longer password protected.");
                    }
                    // If SetServerPassword throws a CommunicationException, the reset replays the
                    // old cached password and the change is then sent again. The new value is
                    // cached only when a retry succeeds.
                    m_password = password;
                    break;
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
                catch (Exception ex)
                {
                    WriteEvent(ex);
                    if (MessageBox.Show("An unknown exception occurred.\n" +
                            "Show details?", "Unknown Exception",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        MessageBox.Show(ex.ToString(), "Details");
                    }
                    // An unknown error leaves m_password as it was, so later resets go on using
                    // the previous password.
                    break;
                }
            }
        }

        /// <summary>
        /// Wrappers without a catch-all let non-communication exceptions reach the caller. The out
        /// parameters are set only when the server call completes.
        /// </summary>
        public bool Server_AddChannel(ChannelData channel, out string status)
        {
            // The for loop has no condition and no break, so the only ways out are the return and
            // the throw. That is why no return statement follows the loop and why status needs no
            // default value.
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // The proxy's out parameter comes first, so the argument order here differs
                    // from the wrapper's. The returned bool is passed back unchanged.
                    return m_configureServer.AddChannel(out status, channel);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public bool Server_ModifyChannel(string existingName, ChannelData newData)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // Both arguments go to the server as given, and its bool is returned
                    // unchanged. A communication failure follows the same reset-and-retry rule as
                    // every wrapper.
                    return m_configureServer.ModifyChannel(existingName, newData);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public bool Server_RemoveChannel(string channelName)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // Only the name is sent. Every exception except CommunicationException goes
                    // straight to the caller.
                    return m_configureServer.RemoveChannel(channelName);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }

        public bool Server_AddRadio(RadioData radio, out string status)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // As with channels, status is filled by the server and the proxy takes the out
                    // parameter first.
                    return m_configureServer.AddRadio(out status, radio);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public bool Server_ModifyRadio(string channelName, string existingName, RadioData newData)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // Passes the channel name, the existing radio name and the new data through
                    // unchanged.
                    return m_configureServer.ModifyRadio(channelName, existingName, newData);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public bool Server_RemoveRadio(string channelName, string radioName)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // A radio is addressed by its channel name and its radio name together.
                    return m_configureServer.RemoveRadio(channelName, radioName);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }

        public bool Server_AddTags(string channelName, string radioName, string[] tagNames, bool[] tagLogSettings, out string[] results)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // The two arrays are passed in the order given and are not checked for equal
                    // length here, so any mismatch is left to the server. results comes back from
                    // the server and is set only when the call completes.
                    return m_configureServer.AddTags(out results, channelName, radioName, tagNames, tagLogSettings);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public bool Server_RemoveTags(string channelName, string radioName, string[] tagNames)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // Removes the named tags under one channel and radio. The bool result comes
                    // straight from the server.
                    return m_configureServer.RemoveTags(channelName, radioName, tagNames);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }

        public bool Server_AddTag(TagData tag, out string status)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // The single-tag form takes a whole TagData, unlike the array form above,
                    // which uses names plus a channel and a radio.
                    return m_configureServer.AddTag(out status, tag);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public bool Server_RemoveTag(TagData data)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // Identifies the tag by the TagData object passed in, and forwards it
                    // unchanged.
                    return m_configureServer.RemoveTag(data);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public bool Server_SetLogTag(TagData data)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // Sends the tag's data for the server's logging setting and returns the
                    // server's bool.
                    return m_configureServer.SetLogTag(data);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public string Server_GetLogPath()
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // Because the loop can only return or throw, callers never receive a fallback
                    // path from this wrapper.
                    return m_configureServer.GetLogPath();
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public bool Server_SetLogPath(string path)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // The path string is sent as given, with no check on the client side.
                    return m_configureServer.SetLogPath(path);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public bool Server_SetLogRate(uint rate)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // The rate is sent as an unsigned value as given, so this class does not
                    // range-check it.
                    return m_configureServer.SetLogRate(rate);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public uint Server_GetLogRate()
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // Returns the server's rate directly. A failure raises an exception and never
                    // yields a default value.
                    return m_configureServer.GetLogRate();
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public bool Server_SetMaxLogSize(uint bytes)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // The size is passed through unchanged as an unsigned byte count.
                    return m_configureServer.SetMaxLogSize(bytes);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }

        /// <summary>
        /// This is one of the few configuration wrappers with a catch-all, so a non-communication
        /// failure while storing is shown to the user and swallowed rather than thrown.
        /// </summary>
        public void Server_SaveConfiguration()
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // After a reset the store request is sent again on the rebuilt configuration
                    // proxy.
                    m_configureServer.StoreConfiguration();
                    break;
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
                catch (Exception ex)
                {
                    WriteEvent(ex);
                    if (MessageBox.Show("An unknown exception occurred.\n" +
                            "Show details?", "Unknown Exception",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        MessageBox.Show(ex.ToString(), "Details");
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Returns false both when the server refuses and when a non-communication exception was
        /// swallowed below.
        /// </summary>
        public bool Server_ClearConfiguration()
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // A successful call returns the server's answer from inside the loop. Only the
                    // catch-all path reaches the return false after the loop.
                    return m_configureServer.ClearConfiguration();
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
                catch (Exception ex)
                {
                    WriteEvent(ex);
                    if (MessageBox.Show("An unknown exception occurred.\n" +
                            "Show details?", "Unknown Exception",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        MessageBox.Show(ex.ToString(), "Details");
                    }
                    // Leaving the loop through break leads to the return false below, which the
                    // caller cannot tell apart from a refusal by the server.
                    break;
                }
            }
            return false;
        }

        public ChannelData[] Server_GetChannels()
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // The array comes straight from the proxy, and this class keeps no copy of it.
                    return m_configureServer.GetChannels();
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public RadioData[] Server_GetRadios(string channelName)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // The channel name is forwarded unchanged to select which radios are listed.
                    return m_configureServer.GetRadios(channelName);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public TagData[] Server_GetTags(string channelName, string radioName)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // Channel and radio names together select the tags that are returned.
                    return m_configureServer.GetTags(channelName, radioName);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }

        public bool Server_ValidateRadio(out bool[] stats, out object[] values, string channelName, string radioName)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // stats and values are filled by the server and come back together with the
                    // bool result. This wrapper does not check whether their lengths match.
                    return m_configureServer.ValidateRadio(out stats, out values, channelName, radioName);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }

        public void Server_ChangeRefreshRate(uint updateTime)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // Void wrapper without a catch-all: success breaks out of the loop, and a
                    // non-communication exception reaches the caller.
                    m_configureServer.ChangeRefreshRate(updateTime);
                    break;
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public void Server_ChangeOfflineRefreshRate(uint offlineUpdateTime)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // Same form as the online refresh-rate change, with the offline value passed
                    // through unchanged.
                    m_configureServer.ChangeOfflineRefreshRate(offlineUpdateTime);
                    break;
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }

        public char Server_GetQualifier()
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // Returns the server's character directly, and this class does not cache it.
                    return m_configureServer.GetQualifier();
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public string Server_GetServerName()
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // Each call asks the server again, so after a reset the name comes from the
                    // rebuilt proxy.
                    return m_configureServer.GetServerName();
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }

        public uint Server_GetRefreshRate()
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // Read directly from the server on each call, with the same reset-and-retry
                    // rule as the setters.
                    return m_configureServer.GetRefreshRate();
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public uint Server_GetOfflineRefreshRate()
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // Counterpart of the offline setter above. The value is read from the server
                    // on each call.
                    return m_configureServer.GetOfflineRefreshRate();
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }

        public TagData[] Server_GetAvailableTags(string channelName, string radioName)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // Same parameters as Server_GetTags, but a different server call. The array is
                    // returned as received.
                    return m_configureServer.GetAvailableTags(channelName, radioName);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }

        public void Server_ClearEvents()
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // Void call with no result to return, so success simply breaks out of the
                    // loop.
                    m_configureServer.ClearEvents();
                    break;
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public EventData[] Server_GetSomeEvents(out int outIndex, int inIndex, int count)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // inIndex and count are forwarded unchanged, and outIndex is whatever the
                    // server sets.
                    return m_configureServer.GetSomeEvents(out outIndex, inIndex, count);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        public EventData[] Server_GetSomeCurrentEvents(out int outIndex, DateTime lastUpdate, int index, int count)
        {
            for (int resets = 0; ; ++resets)
            {
                try
                {
                    // lastUpdate is sent as the DateTime given, with no conversion of its Kind.
                    // index and count are forwarded unchanged.
                    return m_configureServer.GetSomeCurrentEvents(out outIndex, lastUpdate, index, count);
                }
                catch (CommunicationException cex)
                {
                    WriteEvent(cex.ToString());
                    if (resets == CONNECTION_RETRIES || ResetConnection() == false)
                    {
                        throw cex;
                    }
                }
            }
        }
        
        #endregion
    }
}
