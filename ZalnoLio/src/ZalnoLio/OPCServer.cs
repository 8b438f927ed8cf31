/*
 * Exposes one shared server object for two kinds of client: control clients, which start, pause,
 * stop and close the server and receive state notifications, and configuration clients, which edit
 * channels, radios, tags and logging settings. Both kinds of session pass the same password check
 * and are recorded per instance, in m_callbacks for control and in the sorted
 * m_configurationClients for configuration. Configuration edits act on the live channel objects.
 * They are persisted only when SaveConfiguration rebuilds the ChannelConfig tree, which happens
 * when a configuration session ends or StoreConfiguration is called. State changes go out through
 * the Notify overrides to every control callback, dropping any that throw, and then to locally
 * registered delegates, while the event queries read the service's event log.
 */
using System;
using System.Security;
using System.Diagnostics;
using System.Collections.Generic;

using ConfigurationIO;
using System.ServiceModel;

namespace ZalnoLio
{
    // OPCServerClass
    // Custom OPC server implementation allowing a user to configure reading of tags and reporting them as
    // OPC data. Additionally, allows configuring the logging of tags.

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class OPCServer : CommonOPCServer, IOPCConfiguration, IOPCControl
    {
        /// <summary>
        /// Callbacks of clients holding a control session. Start, Pause, Stop, CloseServer,
        /// NotifyState and SetServerPassword test membership here, and the Notify overrides send to
        /// every entry. A caller without a WCF operation context has a null Callback, and List
        /// accepts null, so such a session is stored as a null entry.
        /// </summary>
        private List<IOPCControlCallback> m_callbacks = new List<IOPCControlCallback>();
        /// <summary>
        /// Session IDs of clients holding a configuration session. Every check uses BinarySearch,
        /// so the list must stay sorted with the default string comparer. StartConfigurationSession
        /// re-sorts after each Add, and any other insertion has to do the same or later lookups can
        /// miss an ID that is present.
        /// </summary>
        private List<String> m_configurationClients = new List<string>();

        /// <summary>
        /// Local listeners that run after the control clients in the matching Notify override. They
        /// are multicast delegates built up by the SetNotify methods and stay null until one is
        /// added.
        /// </summary>
        private NotifyFunction m_notifyStart;
        private NotifyFunction m_notifyPause;
        private NotifyFunction m_notifyStop;
        private NotifyFunction m_notifyDisconnect;

        /*******************************
         * Public Functions: OPCServer *
         *******************************/
		public OPCServer() :
            base()
		{}
        /**************************
         * SaveConfiguration
         **************************/
        public override void SaveConfiguration()
        {
            // Convert all data to XML representation
            if (m_channelConfiguration == null)
                m_channelConfiguration = new List<ChannelConfig>();
            // The list is rebuilt from scratch on every save, so channels, radios or tags deleted
            // since the last save drop out of the saved tree instead of lingering.
            m_channelConfiguration.Clear();
            ChannelConfig currentChannel;
            RadioConfig currentRadio;
            TagConfig currentTag;
            // Walks the live objects channel, then node, then configured item, copying only what
            // the ConfigurationIO types hold; unconfigured items on a radio are not saved.
            foreach (Channel channel in m_channels)
            {
                currentChannel = new ChannelConfig();
                currentChannel.Name = channel.Name;
                currentChannel.Type = channel.Type;
                currentChannel.Settings = channel.Settings;
                foreach (Node radio in channel.GetNodeList())
                {
                    currentRadio = new RadioConfig();
                    // Each RadioConfig points back to its ChannelConfig, so the saved tree can be
                    // walked upward as well as down.
                    currentRadio.Parent = currentChannel;
                    currentRadio.Name = radio.Name;
                    currentRadio.ContactInfo = radio.ContactInfo;
                    foreach (Item tag in radio.GetConfiguredItems())
                    {
                        // Only the itemName part of the item's Name is stored for each tag.
                        currentTag = new TagConfig();
                        currentTag.name = tag.Name.itemName;
                        currentTag.type = tag.DataType;
                        // Only Tag items carry a log flag; any other configured Item is saved with
                        // logging off.
                        currentTag.log = (tag is Tag) ? ((tag as Tag).Log) : (false);
                        currentRadio.Tags.Add(currentTag);
                    }
                    currentChannel.Nodes.Add(currentRadio);
                }
                // The channel is added only after all its radios and tags are filled in. The base
                // save that follows must come after this loop because it writes whatever
                // m_channelConfiguration holds at that moment.
                m_channelConfiguration.Add(currentChannel);
            }

            // Call original version of method
            base.SaveConfiguration();
        }

        /**************************
         * IsControlPassword
         **************************/
        // Returns true if a password is set to initiate a control session
        public bool IsControlPassword()
        {
            // The same m_password guards both control and configuration sessions, so this always
            // answers the same as IsConfigurationPassword.
            return (m_password != null);
        }

        /********************
         * SetServerPassword
         ********************/
        public void SetServerPassword(string password)
        {
            // Only callers with a control session may set it (COM callers have no callback)
            if ((this.Callback != null) && !m_callbacks.Contains(this.Callback))
                return;

            // A copy of the current password is kept so that it can be put back into m_password if
            // building or applying the new one throws.
            SecureString previousPassword = null;
            if (m_password != null)
                previousPassword = m_password.Copy();

            try
            {
                // Decrypt the password (ug)
                SecureString newPassword = new SecureString();
                // A null password clears it
                CharEnumerator passwordEnum = (password ?? "").GetEnumerator();
                // Each character is bitwise complemented and inserted at index 0, so the stored
                // value holds the complemented characters in the reverse order of the argument.
                // Null and empty input both produce an empty SecureString.
                while (passwordEnum.MoveNext())
                    newPassword.InsertAt(0, (char)~passwordEnum.Current);
                // Made read-only before it is handed on, so the value cannot be changed in place
                // afterwards.
                newPassword.MakeReadOnly();

                // Set the password using the base class method
                base.SetPassword(newPassword);
            }
            catch (Exception e)
            {
                // Failures are logged rather than thrown, so the caller gets no indication that
                // the password was left unchanged.
                LogEntry("Failed to set password. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
                // Restores the copy taken before the attempt. When no password was set before,
                // this puts m_password back to null.
                m_password = previousPassword;
            }
        }

        /********************
         * StartControlSession
         ********************/
        public bool StartControlSession(string password)
        {
            // Reading Callback creates and records a wrapper for a new WCF session, so this same
            // object is what Start, Stop and the other control methods compare against on every
            // later call from that session.
            IOPCControlCallback callback = this.Callback;

            // If the session has not been started, start it now
            if (!m_callbacks.Contains(callback))
            {
                // Add the new callback (password is not required)
                if ((m_password == null) || CheckPassword(password))
                {
                    // A client that is already registered gets false even with the right password,
                    // so false does not always mean the password was wrong.
                    m_callbacks.Add(callback);

                    return true;
                }
            }

            // A session was already started by this client or the password was invalid.
            return false;
        }

        /********************
         * EndControlSession
         ********************/
        // Ends the control session for the current client
        public void EndControlSession()
        {
            // Removing a callback that is not in the list does nothing, so calling this without a
            // session has no effect. The wrapper stays in m_sessionCallbacks, and a later
            // StartControlSession in the same WCF session registers that same object again.
            m_callbacks.Remove(this.Callback);
        }
        /********************
         * GetCurrentState
         ********************/
        public ServerState GetCurrentState()
        {
            // Needs no session, so any caller can read the state.
            return m_state;
        }

        /********************
         * NotifyState
         ********************/
        public override void NotifyState()
        {
            // Ignore requests from clients without a control session
            if ((this.Callback != null) && !m_callbacks.Contains(this.Callback))
                return;

            // Notify the subscribed clients
            base.NotifyState();
        }

        /********************
         * Start
         ********************/
        public void Start()
        {
            try
            {
                // A control session is required. A caller without one gets no error and no effect.
                if (!m_callbacks.Contains(this.Callback))
                    return;

                // Start the server
                StartServer();
            }
            catch (Exception e)
            {
                // Start returns void, so a failure inside StartServer is visible only in the event
                // log.
                LogEntry("Failed to start server. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
            }
        }

        /********************
         * Pause
         ********************/
        public void Pause()
        {
            try
            {
                // Same control-session gate as Start; a caller without a session is silently
                // ignored.
                if (!m_callbacks.Contains(this.Callback))
                    return;

                // Pause the server
                PauseServer();
            }
            catch (Exception e)
            {
                // PauseServer failures are logged as warnings and not reported to the caller.
                LogEntry("Failed to pause server. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
            }
        }

        /********************
         * Stop
         ********************/
        public void Stop()
        {
            try
            {
                // Same control-session gate as Start and Pause.
                if (!m_callbacks.Contains(this.Callback))
                    return;

                // Stop the server
                StopServer();
            }
            catch (Exception e)
            {
                LogEntry("Failed to stop server. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
            }
        }

        /********************
         * CloseServer
         ********************/
        public void CloseServer()
        {
            try
            {
                // Same control-session gate; ShutDown failures are only logged.
                if (!m_callbacks.Contains(this.Callback))
                    return;

                // Stop the server
                ShutDown();
            }
            catch (Exception e)
            {
                LogEntry("Failed to close server. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
            }
        }

        // Gets the callback channel for the current client if the server is running as a WCF service. Each
        // session keeps one callback object, so that m_callbacks finds it again (Mono's callback channels are
        // new objects on every call and do not compare equal, even to themselves).
        private Dictionary<string, IOPCControlCallback> m_sessionCallbacks = new Dictionary<string, IOPCControlCallback>();
        /// <summary>
        /// Each read may add an entry to m_sessionCallbacks, so even a read made only for a
        /// membership test records the session's wrapper.
        /// </summary>
        private IOPCControlCallback Callback
        {
            get
            {
                IOPCControlCallback callback = null;
                // TryGetValue in the condition both tests and fetches: an existing session gets
                // its stored wrapper through the out parameter, and only a session with no entry
                // reaches the body. Without an operation context, callback stays null.
                if (OperationContext.Current != null &&
                    !m_sessionCallbacks.TryGetValue(OperationContext.Current.SessionId, out callback))
                {
                    // The raw channel is wrapped once per SessionId, and later calls return this
                    // stored wrapper instead of the channel object of that call.
                    callback = new SessionCallback(OperationContext.Current.GetCallbackChannel<IOPCControlCallback>());
                    m_sessionCallbacks[OperationContext.Current.SessionId] = callback;
                }
                return callback; // null when COM is used, no callback
            }
        }

        /// <summary>
        /// Forwards each notification to the WCF channel it was built with. It keeps the default
        /// reference equality, so List.Contains and Remove match only this exact wrapper instance.
        /// </summary>
        private class SessionCallback : IOPCControlCallback
        {
            private IOPCControlCallback m_channel;
            public SessionCallback(IOPCControlCallback channel) { m_channel = channel; }
            public void NotifyStart() { m_channel.NotifyStart(); }
            public void NotifyPause() { m_channel.NotifyPause(); }
            public void NotifyStop() { m_channel.NotifyStop(); }
            public void NotifyDisconnect() { m_channel.NotifyDisconnect(); }
        }

        /************************
         * Configuration Functions
         ************************/

        /********************
         * IsConfigurationPassword
         ********************/
        public bool IsConfigurationPassword()
        {
            // Shares m_password with the control side; there is no separate configuration
            // password.
            return (m_password != null);
        }

        /********************
         * StartConfigurationSession
         ********************/
        public bool StartConfigurationSession(string password)
        {
            // The WCF SessionId is the key, so OperationContext.Current must be present; this
            // method has no try, so without a context the exception reaches the caller. A session
            // that is already registered gets false whatever the password.
            if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
            {
                if ((m_password == null) || CheckPassword(password))
                {
                    m_configurationClients.Add(OperationContext.Current.SessionId);
                    // Re-sorting after every Add keeps the list ordered for the BinarySearch
                    // checks in every configuration method.
                    m_configurationClients.Sort();
                    return true;
                }
            }

            return false;
        }

        /********************
         * EndConfigurationSession
         ********************/
        public void EndConfigurationSession()
        {
            // BinarySearch returns a negative value when the ID is absent, so only a registered
            // session is removed and saved.
            int index = m_configurationClients.BinarySearch(OperationContext.Current.SessionId);
            if (index >= 0)
            {
                m_configurationClients.RemoveAt(index);
                // Ending a configuration session is what persists the live configuration. If
                // SaveConfiguration throws here, the session has already been removed and the
                // exception reaches the caller.
                SaveConfiguration();
            }
        }

        /********************
         * ClearConfiguration
         ********************/
        // Clears the server of all channels
        public bool ClearConfiguration()
        {
            try
            {
                // Check for a valid SOAP header
                if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                    return false;

                // Verify that the server is stopped
                if (m_state != ServerState.STOPPED)
                    return false;
                // Reached only with a configuration session and a stopped server. Any exception,
                // including a missing operation context, is logged and reported as false.
                DeleteConfiguration();
                return true;
            }
            catch (Exception e)
            {
                LogEntry("An error occurred while clearing existing configuration. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
                return false;
            }
        }

        /********************
         * AddChannel
         ********************/
        // Configures a new channel using the supplied settings and returns true if the channel can be configured,
        // false otherwise. Upon failure, the provided status contains information regarding the cause.
        public bool AddChannel(ChannelData newChannel, out String status)
        {
            try
            {
                // Check for a valid SOAP header
                if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                {
                    status = "Can't modify configuration without first starting session.";
                    return false;
                }

                // Verify that the server is offline
                if (m_state != ServerState.STOPPED)
                {
                    status = "Server must be stopped before attempting to modify configuration.";
                    return false;
                }

                // Create the channel entry to attempt to configure the channel
                ConfigurationIO.ChannelConfig channelEntry = new ConfigurationIO.ChannelConfig();
                // The incoming ChannelData is copied into a ChannelConfig because CreateChannel
                // takes that type. CreateChannel reports its outcome in channelEntry.Status, which
                // is passed back whether or not a channel was created.
                channelEntry.Name = newChannel.name;
                channelEntry.Type = newChannel.type;
                channelEntry.Settings = newChannel.settings;
                Channel createdChannel = CreateChannel(channelEntry);
                status = channelEntry.Status;
                // Only a non-null channel is added to m_channels, so a rejected channel leaves the
                // live configuration unchanged.
                if (createdChannel == null)
                    return false;

                // Append the channel to the channel configuration
                m_channels.Add(createdChannel);
                return true;
            }
            catch (Exception e)
            {
                // The client gets only the exception message, while the event log gets the full
                // ToString with its stack trace.
                status = "Channel could not be configured. " + e.Message;
                LogEntry("An error occurred while configuring channel. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
                return false;
            }
        }

        /// <summary>
        /// Requires a configuration session and a stopped server; false also covers an unknown
        /// channel name and any exception.
        /// </summary>
        public bool ModifyChannel(string channelName, ChannelData newSettings)
        {
            try
            {
                // Check for a valid SOAP header
                if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                    return false;

                // Verify that the server is offline
                if (m_state != ServerState.STOPPED)
                    return false;

                // Find the requested channel and rename it if it can be found
                foreach (Channel currentChannel in m_channels)
                {
                    // The first channel whose name equals channelName exactly, by ordinal string
                    // equality, is changed and the search stops there.
                    if (currentChannel.Name == channelName)
                    {
                        // The rename is applied before the settings are compared, so it stays even
                        // when the reconnect below fails and false is returned.
                        currentChannel.Name = newSettings.name; // Always rename
                        // Settings are compared with their type's != operator; when they are equal
                        // no reconnect happens and true is returned.
                        if (currentChannel.Settings != newSettings.settings)
                        {
                            // Reconnect to the channel
                            if (currentChannel.IsConnected())
                                currentChannel.Disconnect();
                            // An existing connection is dropped first so Connect starts from a
                            // disconnected channel, and Connect's result becomes the method's
                            // result.
                            return currentChannel.Connect(newSettings.settings);
                        }

                        return true;
                    }
                }

                // The provided channel name could not be found
                return false;
            }
            catch (Exception e)
            {
                LogEntry("An error occurred while modifying channel configuration. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
                return false;
            }
        }

        /********************
         * RemoveChannel
         ********************/
        public bool RemoveChannel(string name)
        {
            // DeleteChannel is reached only with a configuration session and a stopped server; its
            // false result and any exception both come back as false.
            try
            {
                // Check for a valid SOAP header
                if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                    return false;

                // Verify that the server is stopped
                if (m_state != ServerState.STOPPED)
                    return false;

                // Attempt to delete the channel
                if (DeleteChannel(name))
                {
                    // If the server was running, refresh all clients
                    if (m_state != ServerState.STOPPED)
                        m_OPCInterface.DoRefreshAllClients();
                    return true;
                }
            }
            catch (Exception e)
            {
                LogEntry("Failed to remove channel. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
            }

            // The channel could not be deleted
            return false;
        }

        /********************
         * GetChannels
         ********************/
        // Returns an array of all configured channels (configured if stopped, configured/created if
        // started/paused).
        public ChannelData[] GetChannels()
        {
            if (m_channels.Count < 0)
                return null;

            // No session is needed to read the list. Entries are captured in m_channels order and
            // written through the array index, so ChannelData must be a value type for these field
            // assignments to land in the array.
            List<Channel>.Enumerator channelIterator = m_channels.GetEnumerator();
            ChannelData[] channelData = new ChannelData[m_channels.Count];
            int index = 0;

            // Capture the current values of all existing channels
            while (channelIterator.MoveNext())
            {
                channelData[index].name = channelIterator.Current.Name;
                channelData[index].type = channelIterator.Current.Type;
                channelData[index].settings = channelIterator.Current.Settings;
                ++index;
            }

            return channelData;
        }

        /********************
         * ValidateRadio
         ********************/
        public bool ValidateRadio(string channelName, string radioName, out bool[] tagStatus, out object[] tagValues)
        {
            // Check that the server is stopped
            if (GetState() != ServerState.STOPPED)
            {
                // Validation runs only on a stopped server, and no configuration session is
                // needed. Both outputs are nulled on every false path because out parameters must
                // be assigned before the method returns.
                tagStatus = null;
                tagValues = null;
                return false;
            }

            try
            {
                // Find the specified channel
                Channel channelEntry = FindChannel(channelName);
                if (channelEntry != null)
                {
                    // Check if the radio already exists
                    Node radioEntry = channelEntry.GetNode(radioName);
                    // Only an existing radio is validated; an unknown channel or radio falls
                    // through to the null outputs at the end.
                    if (radioEntry != null)
                    {
                        // Validate the radio and gather the results
                        bool result = channelEntry.ValidateNode(radioEntry, out tagStatus);
                        List<Item> configuredTags = radioEntry.GetConfiguredItems();
                        List<Item>.Enumerator tagIterator = configuredTags.GetEnumerator();
                        // Sized from the configured list, so a radio with no configured tags gives
                        // an empty array rather than null.
                        tagValues = new object[configuredTags.Count];
                        int tagNum = 0;
                        while (tagIterator.MoveNext())
                        {
                            tagValues[tagNum] = tagIterator.Current.Value;
                            ++tagNum;
                        }
                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception also ends at the null outputs and false below.
                LogEntry("An error occurred while trying to validating radio. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
            }

            tagStatus = null;
            tagValues = null;
            return false ; // Always clear the output param on failure
        }

        /********************
         * AddRadio
         ********************/
        // Configures a new radio using the supplied settings and returns true if the radio can be configured,
        // false otherwise. Upon failure, the provided status contains information regarding the cause.
        public bool AddRadio(RadioData newRadio, out String status)
        {
            try
            {
                // Check for a valid SOAP header
                if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                {
                    status = "Can't modify configuration without first starting session.";
                    return false;
                }

                // Verify that the server is offline
                if (m_state != ServerState.STOPPED)
                {
                    status = "Server must be stopped before attempting to modify configuration.";
                    return false;
                }

                // Find the specified channel
                Channel parent = FindChannel(newRadio.channel);
                // AddNode receives the current qualifier from m_settings and writes its own
                // status. True is returned whenever the channel exists, so a client has to read
                // status to learn whether the radio was actually added.
                if (parent != null)
                {
                    // Create the radio and append it to the parent channel
                    parent.AddNode(newRadio.name, newRadio.contactInfo, m_settings.qualifier, out status);
                    return true;
                }
                else // Invalid channel
                    status = "Radio could not be configured. The specified channel does not exist.";
            }
            catch (Exception e)
            {
                // The client sees the exception message prefixed with the same wording used for a
                // missing channel.
                status = "Radio could not be configured. " + e.Message;
                LogEntry("An error occurred while trying to configure radio. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
            }

            return false;
        }

        /********************
         * ModifyRadio
         ********************/
        public bool ModifyRadio(string channel, string radioName, RadioData newSettings)
        {
            try
            {
                // Check for a valid SOAP header
                if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                    return false;

                // Verify that the server is stopped
                if (m_state != ServerState.STOPPED)
                    return false;

                // Find the specified channel, and the new parent channel before the radio leaves it (will not
                // exist if just renamed)
                Channel parent = FindChannel(channel);
                // Both channels are looked up before the radio is removed, so a missing target
                // channel returns false with the radio still in place. When only the name changes,
                // both lookups find the same channel.
                Channel newParent = FindChannel(newSettings.channel);
                if ((parent != null) && (newParent != null))
                {
                    // Remove the radio from its current channel then rename it
                    Node radio = parent.RemoveNode(radioName);
                    // Name and contact info change while the radio is detached; it is then added
                    // to the target channel, so a rename and a move are both done as one remove
                    // and add.
                    radio.Name = newSettings.name;
                    radio.ContactInfo = newSettings.contactInfo;

                    // If the new parent channel is different from the original parent channel, move the radio
                    if (parent.Name != newSettings.channel)
                    {
                        // ParentChannel is repointed before AddNode so the radio refers to the
                        // channel that now holds it.
                        radio.ParentChannel = newParent;
                        newParent.AddNode(radio);
                    }
                    else // Just add back to original parent
                        parent.AddNode(radio);

                    return true;
                }
            }
            catch (Exception e)
            {
                LogEntry("Failed to modify radio configuration. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
            }

            return false; // Failed to rename the specified radio
        }


        /********************
         * RemoveRadio
         ********************/
        public bool RemoveRadio(string channelName, string radioName)
        {
            try
            {
                // Check for a valid SOAP header
                if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                    return false;

                // Verify that the server is stopped
                if (m_state != ServerState.STOPPED)
                    return false;

                // Find the specified channel
                Channel channel = FindChannel(channelName);
                // The short-circuit means DeleteNode runs only for an existing channel; an unknown
                // channel and a failed delete both give false.
                if ((channel != null) && DeleteNode(channel, radioName))
                {
                    // Update all clients if the server is running
                    if (m_state != ServerState.STOPPED)
                        m_OPCInterface.DoRefreshAllClients();
                    return true;
                }
            }
            catch (Exception e)
            {
                LogEntry("Failed to remove radio. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
            }
            return false;
        }

        /********************
         * GetRadios
         ********************/
        // Retrieves the current configuration for all radios in the specified channel if the channel exists,
        // returns null otherwise.
        public RadioData[] GetRadios(string channel)
        {
            // Read-only and needs no session. The channel argument is echoed into each entry
            // rather than read back from the radio.
            Channel selectedChannel = FindChannel(channel);
            if (selectedChannel != null)
            {
                // Iterate through all configured radios and save their configuration
                List<Node> radioList = selectedChannel.GetNodeList();
                List<Node>.Enumerator radioIterator = radioList.GetEnumerator();
                // Filled in place through the index, as in GetChannels. An existing channel with
                // no radios gives an empty array, while an unknown channel gives null.
                RadioData[] radioConfigs = new RadioData[radioList.Count];
                int index = 0;
                while (radioIterator.MoveNext())
                {
                    radioConfigs[index].channel = channel;
                    radioConfigs[index].name = radioIterator.Current.Name;
                    radioConfigs[index].contactInfo = radioIterator.Current.ContactInfo;
                    ++index;
                }

                return radioConfigs;
            }

            // Specified channel doesn't exist
            return null;
        }

        /********************
         * GetAvailableTags
         ********************/
        // Returns a list of all unconfigured tags on the specified radio. On failure,
        // null is returned.
        public TagData[] GetAvailableTags(string channel, string radio)
        {
            // Find the specified channel and verify the radio exists within it
            Channel selectedChannel = FindChannel(channel);
            if (selectedChannel != null)
            {
                Node selectedRadio = selectedChannel.GetNode(radio);
                if (selectedRadio != null)
                {
                    // Get the list of all tags on the radio and add them to the result list
                    List<Item> availableTags = selectedRadio.GetUnconfiguredItems();
                    // Sized from the unconfigured list, so a radio whose items are all configured
                    // gives an empty array, while an unknown channel or radio gives null.
                    TagData[] result = new TagData[availableTags.Count];
                    List<Item>.Enumerator tagIterator = availableTags.GetEnumerator();
                    int tagNum = 0;
                    while (tagIterator.MoveNext())
                    {
                        result[tagNum].channel = channel;
                        result[tagNum].radio = radio;
                        // Only the itemName part of the item's Name is returned.
                        result[tagNum].name = tagIterator.Current.Name.itemName;
                        result[tagNum].type = tagIterator.Current.DataType;
                        // Every entry reports log false because these items are not configured and
                        // carry no log setting.
                        result[tagNum].log = false;
                        ++tagNum;
                    }
                    return result;
                }
            }

            return null; // Specified radio doesn't exist
        }

        /********************
         * AddTags
         ********************/
        public bool AddTags(string channel, string radio, string[] newTags, bool[] tagLogSettings, out String[] tagStats)
        {
            // Prepare tag status
            tagStats = new string[newTags.Length];

            // tagStats is created before the try, one slot per requested tag, so every exit,
            // including the catch, can fill it. A null newTags throws before this point and
            // reaches the caller.
            try
            {
                // Check for a valid SOAP header
                if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                {
                    // Without a session every slot gets the same message. There is no
                    // stopped-server check here, so tags may be added while the server runs.
                    for (int i = 0; i < tagStats.Length; ++i)
                        tagStats[i] = "Can't modify configuration without first starting session.";
                    return false;
                }

                // Find the specified channel and verify the radio exists within it
                Channel selectedChannel = FindChannel(channel);
                if (selectedChannel != null)
                {
                    Node selectedRadio = selectedChannel.GetNode(radio);
                    if (selectedRadio != null)
                    {
                        // Iterate through all tags and configure each one
                        bool serverRunning = (m_state != ServerState.STOPPED);
                        // result turns false if any tag fails to configure, but the loop goes on,
                        // so one bad name does not stop the rest from being added.
                        bool result = true;
                        List<Tag> subscribeTags = new List<Tag>();
                        // tagLogSettings is indexed in step with newTags, so it must be at least
                        // as long. A shorter array throws partway through, and the catch then
                        // overwrites every status, including those of tags already added.
                        for (int i = 0; i < newTags.Length; ++i)
                        {
                            // The running state is passed to ConfigureItem, which writes this
                            // tag's status straight into its slot.
                            Item currentTag = selectedRadio.ConfigureItem(newTags[i], serverRunning, out tagStats[i]);
                            // A tag whose log flag could not be set keeps its configuration and is
                            // still exposed, but its status is replaced and it is not queued for a
                            // subscription update.
                            if (currentTag != null)
                            {
                                // Set log setting
                                if (!selectedRadio.LogTag(newTags[i], tagLogSettings[i]))
                                    tagStats[i] = "Failed to set log setting for tag '" + newTags[i] + "'.";
                                else if (serverRunning && (currentTag is Tag))
                                    subscribeTags.Add(currentTag as Tag);

                                // Update the item container
                                m_exposedItems.Add(currentTag);
                            }
                            else
                                result = false;
                        }

                        // If the server is running, refresh all clients, then update the tag subscriptions; this replaces the
                        // subscriptions removed when refreshing all clients
                        if (serverRunning)
                            m_OPCInterface.DoRefreshAllClients();
                        // The refresh has to come before these updates so the subscriptions it
                        // removes are re-created. subscribeTags is empty when stopped.
                        // Convert.ToInt32 throws OverflowException for a logRate above
                        // int.MaxValue, for example 3000000000, and the catch turns that into
                        // failure statuses.
                        foreach (Tag tag in subscribeTags)
                            UpdateSubscription(tag, Convert.ToInt32(m_settings.logRate));
                        // Returning here skips the not-found messages below, so tagStats holds
                        // only the per-tag statuses.
                        return result;
                    }

                    // Couldn't configure tag, radio not found
                    for (int i = 0; i < tagStats.Length; ++i)
                        tagStats[i] = "Tag could not be configured. The specified radio does not exist!";
                }
                else // Couldn't configure tag, channel not found
                {
                    for (int i = 0; i < tagStats.Length; ++i)
                        tagStats[i] = "Tag could not be configured. The specified channel does not exist!";
                }
            }
            catch (Exception e)
            {
                // An exception anywhere overwrites all statuses with its message, even for tags
                // that were configured before it.
                for (int i = 0; i < tagStats.Length; ++i)
                    tagStats[i] = "Tag could not be configured. " + e.Message;
                LogEntry("An error occurred while trying to configure tags. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
            }

            return false;
        }

        /********************
         * AddTag
         ********************/
        public bool AddTag(TagData newTag, out String status)
        {
            try
            {
                // Check for a valid SOAP header
                if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                {
                    status = "Can't modify configuration without first starting session.";
                    return false;
                }

                // Find the specified channel and verify the radio exists within it
                Channel selectedChannel = FindChannel(newTag.channel);
                if (selectedChannel != null)
                {
                    Node selectedRadio = selectedChannel.GetNode(newTag.radio);
                    if (selectedRadio != null)
                    {
                        // Like AddTags, this works on a running server. The running state goes to
                        // ConfigureItem, which fills status.
                        bool serverRunning = (m_state != ServerState.STOPPED);
                        Item currentTag = selectedRadio.ConfigureItem(newTag.name, serverRunning, out status);
                        // If the log flag fails to set, status is overwritten, but the tag stays
                        // configured, still gets the refresh and subscription update, and true is
                        // still returned.
                        if (currentTag != null)
                        {
                            // Set log setting
                            if (!selectedRadio.LogTag(newTag.name, newTag.log))
                                status = "Failed to set log setting for tag '" + newTag.name + "'.";

                            // Update all clients if the server is running
                            if (serverRunning)
                            {
                                m_OPCInterface.DoRefreshAllClients();

                                // Update the tag subscription if the server is running, this replaces the subscription removed when
                                // refreshing all clients
                                if (currentTag is Tag)
                                    UpdateSubscription(currentTag as Tag, Convert.ToInt32(m_settings.logRate));
                            }

                            // Update the item container
                            m_exposedItems.Add(currentTag);

                            // Exposed items are added only on success; a failed ConfigureItem
                            // leaves its own status and falls through to false.
                            return true;
                        }
                        // else the string message is already set
                    }
                    else // Couldn't configure tag, radio not found
                        status = "Tag could not be configured. The specified radio does not exist!";
                }
                else // Couldn't configure tag, channel not found
                    status = "Tag could not be configured. The specified channel does not exist!";
            }
            catch (Exception e)
            {
                // The caller sees the exception message, and the full details go to the event log.
                status = "Tag could not be configured. " + e.Message;
                LogEntry("An error occurred while trying to configure tag. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
            }

            return false;
        }

        /********************
         * RemoveTags
         ********************/
        public bool RemoveTags(string channel, string radio, string[] removeTags)
        {
            try
            {
                // Check for a valid SOAP header
                if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                    return false;

                // Verify that the server is stopped
                if (m_state != ServerState.STOPPED)
                    return false;

                // Find the specified channel and verify the radio exists within it
                Channel selectedChannel = FindChannel(channel);
                if (selectedChannel != null)
                {
                    Node selectedRadio = selectedChannel.GetNode(radio);
                    if (selectedRadio != null)
                    {
                        // Every name is attempted even after one fails. result reports whether all
                        // deletions succeeded, and an empty removeTags gives true.
                        bool result = true;
                        foreach (string tagName in removeTags)
                        {
                            if (!DeleteItem(selectedRadio, tagName))
                                result = false;
                        }

                        // If the server is running, refresh all clients
                        if (m_state != ServerState.STOPPED)
                            m_OPCInterface.DoRefreshAllClients();
                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                LogEntry("Failed to remove tags. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
            }
            return false;
        }

        /********************
         * RemoveTag
         ********************/
        public bool RemoveTag(TagData tag)
        {
            try
            {
                // Check for a valid SOAP header
                if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                    return false;

                // Verify that the server is stopped
                if (m_state != ServerState.STOPPED)
                    return false;

                // Find the specified channel and verify the radio exists within it
                Channel channel = FindChannel(tag.channel);
                if (channel != null)
                {
                    Node radio = channel.GetNode(tag.radio);
                    // DeleteItem runs only when the radio exists; an unknown radio and a failed
                    // delete both give false.
                    if ((radio != null) && DeleteItem(radio, tag.name))
                    {
                        // Update all clients if the server is running
                        if (m_state != ServerState.STOPPED)
                            m_OPCInterface.DoRefreshAllClients();
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                LogEntry("Failed to remove tag. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
            }
            return false;
        }

        /********************
         * GetTags
         ********************/
        // Returns a list of all configured tags on the specified radio. On failure,
        // null is returned.
        public TagData[] GetTags(string channelName, string radioName)
        {
            // Find the specified channel and verify the radio exists within it
            Channel channel = FindChannel(channelName);
            if (channel != null)
            {
                // Verify the specified radio exists
                Node radio = channel.GetNode(radioName);
                // An unknown channel and an unknown radio both give null, while an existing radio
                // with no configured tags gives an empty array. No session is needed.
                if (radio == null)
                    return null; // Specified radio doesn't exist

                // Get the list of all tags on the radio and add them to the result list
                List<Item> configuredTags = radio.GetConfiguredItems();
                TagData[] result = new TagData[configuredTags.Count];
                List<Item>.Enumerator tagIterator = configuredTags.GetEnumerator();
                int tagNum = 0;
                while (tagIterator.MoveNext())
                {
                    result[tagNum].channel = channelName;
                    result[tagNum].radio = radioName;
                    result[tagNum].name = tagIterator.Current.Name.itemName;
                    result[tagNum].type = tagIterator.Current.DataType;
                    // Non-Tag items report log false, matching how SaveConfiguration records them.
                    result[tagNum].log = (tagIterator.Current is Tag) ? ((tagIterator.Current as Tag).Log) : (false);
                    ++tagNum;
                }
                return result;
            }

            return null; // Specified channel doesn't exist
        }

        /********************
         * SetLogTag
         ********************/
        // Sets the log setting for the specified tag. Returns true if the tag was found, false otherwise. If the server
        // is running, the tag's logging subscription is updated.
        public bool SetLogTag(TagData tag)
        {
            try
            {
                // Check for a valid SOAP header
                if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                    return false;

                // Find the specified channel and verify the radio exists within it
                Channel channel = FindChannel(tag.channel);
                if (channel != null)
                {
                    Node node = channel.GetNode(tag.radio);
                    if (node != null)
                    {
                        // Get the specified tag
                        Item newTag = node.GetItem(tag.name);
                        // The is test is false for null, so a missing tag skips this block. An
                        // Item that is not a Tag also skips it, yet still makes the method return
                        // true.
                        if (newTag is Tag)
                        {
                            // Set the tag to be logged and update the logging subscription if the server is running
                            (newTag as Tag).Log = tag.log;
                            // This also works while running: the subscription is updated at once
                            // with the current log rate converted to int.
                            if (m_state != ServerState.STOPPED)
                                UpdateSubscription(newTag as Tag, Convert.ToInt32(m_settings.logRate));
                        }

                        // Return the result (true on success)
                        return (newTag != null);
                    }
                }
            }
            catch (Exception e)
            {
                // The tag name goes into the entry so the logged failure identifies which request
                // it came from.
                LogEntry("An error occurred while trying to set logging for tag '" + tag.name + "'. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
            }

            // Invalid channel, radio, or tag.
            return false;
        }

        /********************
         * GetLogPath
         ********************/
        // Returns the absolute path of the log file
        public string GetLogPath()
        {
            // Returns the path as stored in m_settings; no session is needed.
            return m_settings.logPath;
        }

        /********************
         * SetLogPath
         ********************/
        public bool SetLogPath(string path)
        {
            try
            {
                // Check for a valid SOAP header
                if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                    return false;

                // Make sure server is stopped before attempting to change the path
                if (m_state != ServerState.STOPPED)
                    return false;

                // Set the log path
                m_settings.logPath = path;
                // Closing and clearing the current stream means nothing more is written through it
                // to the old file; m_logStream is left null.
                if (m_logStream != null)
                {
                    m_logStream.Close();
                    m_logStream = null;
                }
                return true;
            }
            catch (Exception e)
            {
                LogEntry("Failed to set log path. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
            }
            return false;
        }

        /********************
         * SetLogRate
         ********************/
        public bool SetLogRate(uint newRate)
        {
            // Check for a valid SOAP header
            if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                return false;

            // Make sure server is stopped before attempting to change the log rate
            if (m_state != ServerState.STOPPED)
                return false;

            // Set the new rate
            m_settings.logRate = newRate;
            if (m_state != ServerState.STOPPED)
            {
                // Server is running or paused, update all tag subscriptions
                foreach (Channel channel in m_channels)
                {
                    foreach (Node node in channel.GetNodeList())
                    {
                        foreach (Item tag in node.GetConfiguredItems())
                        {
                            if (tag is Tag)
                            {
                                Tag itemTag = tag as Tag;
                                UpdateSubscription(itemTag, Convert.ToInt32(newRate));
                            }
                        }
                    }
                }
            }
            // True is returned once the rate is stored. This method has no try, so a missing
            // operation context throws to the caller instead of returning false.
            return true;
        }

        /********************
         * GetLogRate
         ********************/
        // Returns the tag logging rate
        public UInt32 GetLogRate()
        {
            // The stored value is unsigned; the code that subscribes tags with it converts it with
            // Convert.ToInt32.
            return m_settings.logRate;
        }

        /********************
         * SetMaxLogSize
         ********************/
        public bool SetMaxLogSize(uint bytes)
        {
            // Check for a valid SOAP header
            if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                return false;

            // Make sure server is stopped before attempting to change the size
            if (m_state != ServerState.STOPPED)
                return false;

            // Set the maximum log size
            m_settings.maxLogByteSize = bytes;
            // Only the setting changes here; this method neither checks nor trims any existing
            // log.
            return true;
        }

        /********************
         * ChangeServerName
         ********************/
        // Changes the server name as it appears in the OPC registry to the new provided name
        public string ChangeServerName(string newName)
        {
            // Check for a valid SOAP header
            if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                return null;

            // Make sure server is stopped before attempting to change the name
            if (m_state != ServerState.STOPPED)
                return null;

            // Rename the server
            string prevName = m_settings.serverName;
            // The previous name is returned so the caller can see what was replaced, and null
            // means the request was refused. The new name is only stored in m_settings here.
            m_settings.serverName = newName;
            return prevName;
        }

        /********************
         * GetServerName
         ********************/
        // Returns the server name as it appears in the OPC registry
        public string GetServerName()
        {
            return m_settings.serverName;
        }

        /********************
         * ChangeRefreshRate
         ********************/
        // Changes the server update rate to the provided rate and returns the previous setting if successful, returns 0 if not
        public UInt32 ChangeRefreshRate(UInt32 newRate)
        {
            // Check for a valid SOAP header
            if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                return 0;

            // Make sure server is stopped before attempting to change the rate
            if (m_state != ServerState.STOPPED)
                return 0;

            // Change the rate
            UInt32 previousRate = m_settings.updateTime;
            // A refusal returns 0, so a previous rate of 0 looks the same as a refused request.
            // Example: with updateTime 500, ChangeRefreshRate(1000) returns 500 and stores 1000.
            m_settings.updateTime = newRate;
            return previousRate;
        }

        /********************
         * GetRefreshRate
         ********************/
        // Returns the refresh rate for all connected clients
        public UInt32 GetRefreshRate()
        {
            return m_settings.updateTime;
        }

        /********************
         * ChangeOfflineRefreshRate
         ********************/
        // Changes the server's offline refresh rate to the provided rate and returns the previous setting if successful,
        // returns 0 if not
        public UInt32 ChangeOfflineRefreshRate(UInt32 newRate)
        {
            // Check for a valid SOAP header
            if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                return 0;

            // Make sure server is stopped before attempting to change the rate
            if (m_state != ServerState.STOPPED)
                return 0;

            // Change the rate
            UInt32 previousRate = m_settings.offlineUpdateTime;
            // Same contract as ChangeRefreshRate, but for offlineUpdateTime: the previous value on
            // success, 0 when refused.
            m_settings.offlineUpdateTime = newRate;
            return previousRate;
        }

        /********************
         * GetOfflineRefreshRate
         ********************/
        // Returns the offline refresh rate for all connected clients
        public UInt32 GetOfflineRefreshRate()
        {
            return m_settings.offlineUpdateTime;
        }

        /********************
         * ChangeQualifier
         ********************/
        // Changes the delimeter used for defining different parts of an OPC tag's real name and returns the previous qualifier
        // if successful, '\0' if not.
        public Char ChangeQualifier(Char newQualifier)
        {
            // Check for a valid SOAP header
            if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                return '\0';

            // Make sure server is stopped before attempting to change the qualifier
            if (m_state != ServerState.STOPPED)
                return '\0';

            // Change the qualifier
            Char previousQualifier = m_settings.qualifier;
            // The setting is changed first and then assigned to NameQualifier on every existing
            // radio; radios added later receive m_settings.qualifier through AddRadio. Example:
            // changing from '.' to ':' returns '.'.
            m_settings.qualifier = newQualifier;

            // Iterate through all channels and replace the delimeter
            foreach (Channel channel in m_channels)
            {
                List<Node> radioList = channel.GetNodeList();
                foreach (Node radio in radioList)
                    radio.NameQualifier = newQualifier;
            }
            return previousQualifier;
        }

        /********************
         * GetQualifier
         ********************/
        // Returns the server's current tag qualifier
        public Char GetQualifier()
        {
            return m_settings.qualifier;
        }

        /********************
         * StoreConfiguration
         ********************/
        public void StoreConfiguration()
        {
            // Unlike EndConfigurationSession, this needs no session; SaveConfiguration failures
            // are caught and go only to the event log.
            try { SaveConfiguration(); }
            catch (Exception e) { LogEntry("An error occurred while storing current configuration. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL); }
        }

        /********************
         * GetNumEvents
         ********************/
        public int GetNumEvents()
        {
            // Get the event log
            EventLog eventLog = RalreToOPCWindowsService.GetEventLog();

            // Return the number of events in the log
            return eventLog.Entries.Count;
        }

        /********************
         * GetEvents
         ********************/
        public EventData[] GetEvents()
        {
            try
            {
                // Get the event log
                EventLog eventLog = RalreToOPCWindowsService.GetEventLog();

                // Scan all events and capture those posted by the service
                EventLogEntryCollection eventEntries = eventLog.Entries;
                List<EventData> radioEvents = new List<EventData>();
                // EventData must be a struct, since its fields are set on an unassigned local, so
                // each Add stores a copy and one variable can be reused. Every field must be
                // assigned before Add, so a new field on EventData has to be set in each event
                // method here.
                EventData currentEvent;
                // All entries are scanned, but only those whose Source equals SOURCE are kept, so
                // the result can be shorter than GetNumEvents, which counts every entry in the
                // log.
                foreach (EventLogEntry currentEntry in eventEntries)
                {
                    // Check that the event was posted by this server
                    if (currentEntry.Source == SOURCE)
                    {
                        // Record the event and add it to the list of events
                        currentEvent.source = SOURCE; 
                        currentEvent.message = currentEntry.Message;
                        currentEvent.time = currentEntry.TimeWritten;
                        currentEvent.type = currentEntry.EntryType;
                        // LogEntry passes its category as the third argument of WriteEntry, which
                        // is the event ID in that overload, so it comes back as InstanceId and is
                        // cast back to the category enum here.
                        currentEvent.category = (EventLogCategory)currentEntry.InstanceId;
                        radioEvents.Add(currentEvent);
                    }
                }

                // Return an array representation of the captured events
                return radioEvents.ToArray();
            }
            catch (Exception e)
            {
                LogEntry("An error occurred while getting events. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
                // null signals failure, distinct from the empty array returned when no entries
                // match.
                return null;
            }
        }

        /********************
         * GetSomeEvents
         ********************/
        public EventData[] GetSomeEvents(int startIndex, int count, out int endIndex)
        {
            // endIndex starts at startIndex and grows by one for every entry examined in the
            // capture loop, matching or not, so passing it back as the next startIndex continues
            // where this call stopped. If the log is shorter than startIndex, both loops end at
            // once, giving an empty array with endIndex equal to startIndex.
            endIndex = startIndex;
            try
            {
                // Get the event log
                EventLog eventLog = RalreToOPCWindowsService.GetEventLog();

                // Get the event log enumerator, find the starting event and add the service's events to the provided list,
                // return when the provided count is reached
                EventLogEntryCollection eventEntries = eventLog.Entries;
                List<EventData> radioEvents = new List<EventData>();
                // A single raw enumerator is used so the skip loop and the capture loop share one
                // position.
                System.Collections.IEnumerator entryIterator = eventEntries.GetEnumerator();
                // Skip to the desired starting event
                for (int i = 0; (i < startIndex) && entryIterator.MoveNext(); ++i)
                {}
                // startIndex counts raw entries of every source, and entries from other sources
                // decrement i, so count is the number of this server's events returned. Example:
                // startIndex 10, count 2, entry 10 from another source and entries 11 and 12 from
                // SOURCE; both of the latter are returned and endIndex ends at 13.
                for (int i = 0; (i < count) && entryIterator.MoveNext(); ++i)
                {
                    // Get the current entry
                    EventLogEntry currentEntry = entryIterator.Current as EventLogEntry;
                    // Entries that are not EventLogEntry objects or come from another source do
                    // not use up count.
                    if ((currentEntry != null) && (currentEntry.Source == SOURCE))
                    {
                        // Record the event and add it to the list of events
                        EventData currentEvent;
                        currentEvent.source = SOURCE; 
                        currentEvent.message = currentEntry.Message;
                        currentEvent.time = currentEntry.TimeWritten;
                        currentEvent.type = currentEntry.EntryType;
                        currentEvent.category = (EventLogCategory)currentEntry.InstanceId;
                        radioEvents.Add(currentEvent);
                    }
                    else
                        --i;
                    ++endIndex;
                }

                // Return an array representation of the captured events
                return radioEvents.ToArray();
            }
            catch (Exception e)
            {
                LogEntry("An error occurred while getting events. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
                return null;
            }
        }

        /********************
         * GetNumCurrentEvents
         ********************/
        public int GetNumCurrentEvents(DateTime threshold)
        {
            try
            {
                // Get the event log
                EventLog eventLog = RalreToOPCWindowsService.GetEventLog();

                // Scan all events and count those written after the threshold
                EventLogEntryCollection eventEntries = eventLog.Entries;
                EventLogEntry currentEntry;
                System.Collections.IEnumerator entryIterator = eventEntries.GetEnumerator();
                // Every entry written strictly after threshold is counted, whatever its source, so
                // this can exceed the length of GetCurrentEvents for the same threshold.
                int numEvents = 0;
                while (entryIterator.MoveNext())
                {
                    currentEntry = entryIterator.Current as EventLogEntry;
                    if ((currentEntry != null) && (currentEntry.TimeWritten > threshold))
                        ++numEvents;
                }

                // Return the number of captured events
                return numEvents;
            }
            catch (Exception e)
            {
                LogEntry("An error occurred while counting current events. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
                // -1 marks failure, since a real count is never negative.
                return -1;
            }
        }

        /********************
         * GetCurrentEvents
         ********************/
        public EventData[] GetCurrentEvents(DateTime threshold)
        {
            try
            {
                // Get the event log
                EventLog eventLog = RalreToOPCWindowsService.GetEventLog();

                // Find all events whose timestamp is greater than the provided threshold, add the service's events to the provided list
                EventLogEntryCollection eventEntries = eventLog.Entries;
                EventLogEntry currentEntry;
                List<EventData> radioEvents = new List<EventData>();
                System.Collections.IEnumerator entryIterator = eventEntries.GetEnumerator();
                // Find the start of all new events; the iterator stays on the first of them
                bool more = false;
                // The loop stops right after the MoveNext that found the first entry newer than
                // threshold, leaving Current on that entry for the capture loop. If none is newer,
                // more stays false and the result is empty.
                while (!more && entryIterator.MoveNext())
                {
                    currentEntry = entryIterator.Current as EventLogEntry;
                    more = (currentEntry != null) && (currentEntry.TimeWritten > threshold);
                }
                // Capture the remaining events
                for (; more; more = entryIterator.MoveNext())
                {
                    // Check that the event was posted by this server
                    currentEntry = entryIterator.Current as EventLogEntry;
                    // Every entry from the first newer one to the end is taken without re-checking
                    // its time, so the result depends on the log being in time order; of those,
                    // only SOURCE entries are kept.
                    if ((currentEntry != null) && (currentEntry.Source == SOURCE))
                    {
                        // Record the event and add it to the list of events
                        EventData currentEvent;
                        currentEvent.source = SOURCE; 
                        currentEvent.message = currentEntry.Message;
                        currentEvent.time = currentEntry.TimeWritten;
                        currentEvent.type = currentEntry.EntryType;
                        currentEvent.category = (EventLogCategory)currentEntry.InstanceId;
                        radioEvents.Add(currentEvent);
                    }
                }

                // Return an array representation of the captured events
                return radioEvents.ToArray();
            }
            catch (Exception e)
            {
                LogEntry("An error occurred while getting current events. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
                return null;
            }
        }

        /********************
         * GetSomeCurrentEvents
         ********************/
        public EventData[] GetSomeCurrentEvents(DateTime threshold, int startIndex, int count, out int endIndex)
        {
            // endIndex, like startIndex, counts entries from the first one newer than threshold,
            // not from the start of the log.
            endIndex = startIndex;
            try
            {
                // Get the event log
                EventLog eventLog = RalreToOPCWindowsService.GetEventLog();

                // Get the event log enumerator, find the starting event, find X interested events, provide them to the caller as a native array.
                EventLogEntryCollection eventEntries = eventLog.Entries;
                EventLogEntry currentEntry;
                List<EventData> radioEvents = new List<EventData>();
                System.Collections.IEnumerator entryIterator = eventEntries.GetEnumerator();
                // Find the start of all new events; the iterator stays on the first of them
                bool more = false;
                // Same positioning as GetCurrentEvents: Current is left on the first entry newer
                // than threshold, or more stays false.
                while (!more && entryIterator.MoveNext())
                {
                    currentEntry = entryIterator.Current as EventLogEntry;
                    more = (currentEntry != null) && (currentEntry.TimeWritten > threshold);
                }
                // Skip to the desired starting event
                for (int i = 0; (i < startIndex) && more; ++i)
                    more = entryIterator.MoveNext();
                // Capture up to the desired count of events
                for (int i = 0; (i < count) && more; ++i, more = entryIterator.MoveNext())
                {
                    // Get the current entry
                    currentEntry = entryIterator.Current as EventLogEntry;
                    // Count and endIndex behave as in GetSomeEvents: other sources do not use up
                    // count but do advance endIndex. Example: with the first new entry at log
                    // position 5, startIndex 0 and count 1, a SOURCE entry at position 5 is
                    // returned and endIndex becomes 1.
                    if ((currentEntry != null) && (currentEntry.Source == SOURCE))
                    {
                        // Record the event and add it to the list of events
                        EventData currentEvent;
                        currentEvent.source = SOURCE; 
                        currentEvent.message = currentEntry.Message;
                        currentEvent.time = currentEntry.TimeWritten;
                        currentEvent.type = currentEntry.EntryType;
                        currentEvent.category = (EventLogCategory)currentEntry.InstanceId;
                        radioEvents.Add(currentEvent);
                    }
                    else
                        --i;
                    ++endIndex;
                }

                // Return an array representation of the captured events
                return radioEvents.ToArray();
            }
            catch (Exception e)
            {
                LogEntry("An error occurred while getting current events. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
                return null;
            }
        }

        /********************
         * ClearEvents
         ********************/
        public void ClearEvents()
        {
            try
            {
                // Check for a valid SOAP header
                if (m_configurationClients.BinarySearch(OperationContext.Current.SessionId) < 0)
                    return;
                EventLog eventLog = RalreToOPCWindowsService.GetEventLog();
                // Clear empties the whole event log, including entries from other sources, not
                // only this server's events; a configuration session is required.
                eventLog.Clear();
            }
            catch (Exception e)
            {
                LogEntry("Failed to clear event log. Details: " + e.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.GENERAL);
            }
        }

        /********************
         * NotifyStarted
         ********************/
        protected override void NotifyStarted()
        {
            // Failed callbacks are collected and removed after the loop, because removing from
            // m_callbacks inside its foreach would make the enumerator throw. Any exception from a
            // client marks it as stale, so that client loses its control session.
            List<IOPCControlCallback> staleConnections = new List<IOPCControlCallback>();
            foreach (IOPCControlCallback callback in m_callbacks)
            {
                try
                {
                    // Try to notify the client
                    callback.NotifyStart();
                }
                catch (Exception)
                {
                    // Failed to notify the client, this is a stale connection (and likely WCF)
                    staleConnections.Add(callback);
                }
            }

            // Remove the stale connections
            foreach (IOPCControlCallback callback in staleConnections)
                m_callbacks.Remove(callback);

            // Local listeners run only after every client has been told and stale ones have been
            // dropped. This call is not wrapped, so an exception from a listener reaches the
            // caller of NotifyStarted.
            if (m_notifyStart != null)
                m_notifyStart();
        }

        /********************
         * NotifyPaused
         ********************/
        protected override void NotifyPaused()
        {
            // Same stale-callback sweep as NotifyStarted, sending NotifyPause instead.
            List<IOPCControlCallback> staleConnections = new List<IOPCControlCallback>();
            foreach (IOPCControlCallback callback in m_callbacks)
            {
                try
                {
                    // Try to notify the client
                    callback.NotifyPause();
                }
                catch (Exception)
                {
                    // Failed to notify the client, this is a stale connection (and likely WCF)
                    staleConnections.Add(callback);
                }
            }

            // Remove the stale connections
            foreach (IOPCControlCallback callback in staleConnections)
                m_callbacks.Remove(callback);

            // Local pause listeners run last; an exception from them is not caught here.
            if (m_notifyPause != null)
                m_notifyPause();
        }

        /********************
         * NotifyStopped
         ********************/
        protected override void NotifyStopped()
        {
            // Same sweep for the stop notification; any client that throws loses its control
            // session.
            List<IOPCControlCallback> staleConnections = new List<IOPCControlCallback>();
            foreach (IOPCControlCallback callback in m_callbacks)
            {
                try
                {
                    // Try to notify the client
                    callback.NotifyStop();
                }
                catch (Exception)
                {
                    // Failed to notify the client, this is a stale connection (and likely WCF)
                    staleConnections.Add(callback);
                }
            }

            // Remove the stale connections
            foreach (IOPCControlCallback callback in staleConnections)
                m_callbacks.Remove(callback);

            // Local stop listeners run after the clients, without a try.
            if (m_notifyStop != null)
                m_notifyStop();
        }

        /********************
         * NotifyDisconnect
         ********************/
        protected override void NotifyDisconnect()
        {
            // Same sweep for the disconnect notification.
            List<IOPCControlCallback> staleConnections = new List<IOPCControlCallback>();
            foreach (IOPCControlCallback callback in m_callbacks)
            {
                try
                {
                    // Try to notify the client
                    callback.NotifyDisconnect();
                }
                catch (Exception)
                {
                    // Failed to notify the client, this is a stale connection (and likely WCF)
                    staleConnections.Add(callback);
                }
            }

            // Remove the stale connections
            foreach (IOPCControlCallback callback in staleConnections)
                m_callbacks.Remove(callback);

            // Local disconnect listeners run last, without a try.
            if (m_notifyDisconnect != null)
                m_notifyDisconnect();
        }

        public void SetNotifyStart(NotifyFunction function)
        {
            // Uses +=, so each call adds another listener instead of replacing one. Registering
            // the same function twice makes it run twice, and nothing here removes listeners.
            m_notifyStart += function;
        }

        public void SetNotifyPause(NotifyFunction function)
        {
            // Adds to the pause listeners in the same way.
            m_notifyPause += function;
        }

        public void SetNotifyStop(NotifyFunction function)
        {
            // Adds to the stop listeners in the same way.
            m_notifyStop += function;
        }

        public void SetNotifyDisconnect(NotifyFunction function)
        {
            // Adds to the disconnect listeners in the same way.
            m_notifyDisconnect += function;
        }
        /*******************************
        * Public Calls: OPCServerLogger
                        *******************************/

        // Log an event
        public static void LogEntry(string message, EventLogEntryType entryType, int category)
        {
            // *** Hack to get Windows service to write to event log
            EventLog eventLog = RalreToOPCWindowsService.GetEventLog();
            // Static, so it works without a server instance, and it fetches the log from
            // RalreToOPCWindowsService on each call. The third argument lands in the event ID
            // overload of WriteEntry, which the event readers turn back into a category through
            // InstanceId. An exception here is not caught, not even when LogEntry is called from a
            // catch block.
            eventLog.WriteEntry(message, entryType, category);
        }
    }
}
