using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Diagnostics;

namespace ZalnoLio
{
    /// <summary>
    /// Wraps one plug-in communication library instance and the nodes reached through it. Every
    /// library call goes through reflection on m_instance, so each function field may be null until
    /// it is set, and callers get null or false back instead of an exception in that case.
    /// </summary>
    public class Channel
    {
        // Private variables
        private OPCToolKitWrapper.OPCWrapper m_toolkit;
        
        /// <summary>
        /// Set only by a successful Connect and cleared by Disconnect. Transmit and status calls
        /// check it and refuse to reach the library while it is false.
        /// </summary>
        private bool m_connected;
        
        // Instance of the channel
        private object m_instance;

        // initialization settings 
        private String[] m_settings;

        // Functions in the library to call when handling tags

        private System.Reflection.MethodInfo m_connectFunction;


        private System.Reflection.MethodInfo m_disconnectFunction;

        private System.Reflection.MethodInfo m_batchTransmitFunction;

        private System.Reflection.MethodInfo m_batchStatusFunction;

        private System.Reflection.MethodInfo m_transmitCommandFunction;

        // Version of the library that created the channel.
        private string m_version = "";

        // The channel name.
        private string m_name = "";

        private string m_type = "";

        /// <summary>
        /// Images are kept in the order they were added. The getters hand back this same list, not
        /// a copy.
        /// </summary>
        private List<ConfigurationIO.TagImage> m_tagImages = new List<ConfigurationIO.TagImage>();

        private List<ConfigurationIO.CommandImage> m_commandImages = new List<ConfigurationIO.CommandImage>();

        // Nodes that belong to this channel
        private Dictionary<string, Node> m_nodes = new Dictionary<string, Node>();
        

        /// <summary>
        /// The four constructors differ only in which of version and type they set. Whatever is
        /// left out stays as an empty string.
        /// </summary>
        public Channel(OPCToolKitWrapper.OPCWrapper tk, object instance)
        {
            m_toolkit = tk;
            
            m_instance = instance;
        }

        public Channel(OPCToolKitWrapper.OPCWrapper tk, object instance, string type)
        {
            m_toolkit = tk;
         
            m_instance = instance;

            m_type = type;
        }

        public Channel(OPCToolKitWrapper.OPCWrapper tk, string ver, object instance)
        {
            m_toolkit = tk;
            
            m_version = ver;

            m_instance = instance;
        }

        public Channel(OPCToolKitWrapper.OPCWrapper tk, string ver, object instance, string type)
        {
            m_toolkit = tk;

            m_version = ver;
            
            m_instance = instance;

            m_type = type;
        }

        /// <summary>
        /// Connect to a physical device through a communication library
        /// </summary>
        /// <returns>Connection successful?</returns>
        public bool Connect()
        {
            // Only TargetInvocationException is caught, which is what Invoke throws when the
            // library's own connect throws. A wrong signature or a result that does not cast to
            // bool still escapes to the caller.
            try
            {
                // If the settings string array isn't null, try to connect to the channel.
                if (m_connectFunction != null && m_settings != null)
                {
                    // invoke the library's connect() function
                    if ((bool)m_connectFunction.Invoke(m_instance, new object[] { m_settings }) == true)
                    {
                        // The flag is raised only on a true return, so a library that returns
                        // false leaves the channel disconnected and every transmit refuses to run.
                        m_connected = true;
                        return true;
                    }
                    return false;
                }
                // If the connection function doesn't exist, log a warning that we're unable to connect.
                else if (m_connectFunction == null)
                {
                    OPCServer.LogEntry("No connection function exists! Can't connect to channel " + m_name + ".", EventLogEntryType.Warning, (int)EventLogCategory.COMMUNICATION);
                    return false;
                }
                // The settings array is null; we couldn't connect, so generate a warning that default setting will be used.
                else
                {
                    // Nothing here tries a default connection; the method only logs and returns
                    // false.
                    OPCServer.LogEntry("Failed to connect to channel " + m_name + "; no connection settings configured! Attempting default connection.", EventLogEntryType.Warning, (int)EventLogCategory.CONFIGURATION);

                    return false;
                }
            }
            catch (TargetInvocationException)
            {
                return false;
            }
        }
        /// <summary>
        /// The arguments are stored before connecting, so later calls to Connect() with no
        /// arguments reuse them.
        /// </summary>
        public bool Connect(string[] arguments)
        {
            m_settings = arguments;

            return Connect();
        }

        /// <summary>
        /// Disconnect from a physical device through a communication library
        /// </summary>
        public void Disconnect()
        {
            // Waits for a batch or command underway on another thread.
            lock (m_instance)
            if (m_connected)
            {
                // if disconnect function exists, invoke it.
                if (m_disconnectFunction != null)
                {
                    // Invoke exceptions are not caught here, so m_connected stays true if the
                    // library's disconnect throws.
                    m_disconnectFunction.Invoke(m_instance, null);
                }
                else
                {
                    OPCServer.LogEntry("Failed to disconnect channel " + m_name + "... no disconnect function configured.", EventLogEntryType.Warning, (int)EventLogCategory.COMMUNICATION);
                }

                // The flag is cleared even when no disconnect function exists, so the channel
                // counts as disconnected afterwards either way.
                m_connected = false;
            }
        }


        /// <summary>
        /// Batch_Transmit a command to a channel
        /// </summary>
        /// <param name="commands">Commands to send. Data strings 
        /// to send over the network</param>
        /// <param name="read">Is each command a read command (give a response?).</param>
        /// <returns>
        /// The responses returned by the library, one per command. 
        /// Returns null if the channel can't transmit."
        /// </returns>
        public object[] BatchTransmit(object[][] commands, bool[] read, ConfigurationIO.NodeContactInfo contactInfo)
        {

            // If the transmit_commands function exists, invoke it.
            if (m_batchTransmitFunction != null)
            {
                // Invoke the transmit function, as long as we're connected to the channel.
                if (m_connected)
                    return (object[])m_batchTransmitFunction.Invoke(m_instance, new object[] { commands, read, contactInfo });
                else
                    OPCServer.LogEntry("Can't transmit commands... not connected to channel " + m_name + ".", EventLogEntryType.Warning, (int)EventLogCategory.COMMUNICATION);

            }
            else
                OPCServer.LogEntry("Failed to perform batch transmit... no batch transmit function configured for channel " + m_name + ".", EventLogEntryType.Warning, (int)EventLogCategory.COMMUNICATION);
            

            // A null here covers both "no function" and "not connected". Callers that index into
            // the result have to check for null first.
            return null;
        }

        /// <summary>
        /// Returns one flag per command from the last batch, in the same order the commands were
        /// sent, or null when the call cannot be made.
        /// </summary>
        public bool [] GetBatchStatus()
        {
            if (m_batchStatusFunction != null)
            {
                if (m_connected)
                    return (bool [])m_batchStatusFunction.Invoke(m_instance, null);
                else
                    OPCServer.LogEntry("Could not get batch status; no channel connection established for channel " + m_name + ".", EventLogEntryType.Warning, (int)EventLogCategory.COMMUNICATION);
            }
            else
                OPCServer.LogEntry("Can't get batch status; batch status function not configured for channel " + m_name + ".", EventLogEntryType.Warning, (int)EventLogCategory.COMMUNICATION);

            return null;
           
        }

        /// <summary>
        /// Transmit a command to a channel
        /// </summary>
        /// <param name="commands">Command to send. Data string 
        /// to send over the network</param>
        /// <param name="read">Is the command a read command (give a response?).</param>
        /// <returns>
        /// The response returned by the library. 
        /// Returns null if the channel can't transmit."
        /// </returns>
        public object TransmitCommand(object[] commands, bool read, ConfigurationIO.NodeContactInfo contactInfo)
        {

            // If the transmit_command function exists, invoke it and return its value to the client.
            if (m_transmitCommandFunction != null)
            {
                // Invoke the transmit function, as long as we're connected to the correct channel.
                if (m_connected)
                    lock (m_instance) return m_transmitCommandFunction.Invoke(m_instance, new object[] { commands, read, contactInfo });
                else
                    OPCServer.LogEntry("Can't transmit command; not connected to channel " + m_name + ".", EventLogEntryType.Warning, (int)EventLogCategory.COMMUNICATION);
            }
            else
                OPCServer.LogEntry("Failed to transmit command; no batch transmit function configured for channel " + m_name + ".", EventLogEntryType.Warning, (int)EventLogCategory.COMMUNICATION);
            
            // The warning text names the batch function, but this path is only reached when the
            // single-command function is missing.
            return null;
        }

        /// <summary>
        /// Update all of the items on the channel with latest data from the devices.
        /// </summary>
        public bool UpdateNodes(bool updateOPC)
        {
            // One failed node does not stop the rest from being read; the result is false if any
            // node fails.
            bool success = true;

            foreach (Node n in m_nodes.Values)
            {
                // only return false if there is a failure.
                if (!UpdateNode(n, updateOPC))
                    success = false;
            }


          
            return success;
        }

        public bool UpdateNode(string nodeName, bool updateOPC)
        {
            Node n;

            if (m_nodes.TryGetValue(nodeName, out n))
            {
                return UpdateNode(n, updateOPC);
            }

            return false;
        }

        public bool UpdateNode(uint nodeAddress, bool updateOPC)
        {
            // GetNode returns null when no node has this address, and nothing is updated then.
            Node n = GetNode(nodeAddress);
            return (n != null) && UpdateNode(n, updateOPC);
        }

        /// <summary>
        /// Only Tag items are read; commands on the node are skipped.
        /// </summary>
        public bool UpdateNode(Node node, bool updateOPC)
        {
            // Get the list of generic items, build array of tag items
            List<Item> genericItemList = node.GetConfiguredItems();
            List<Tag> tagList = new List<Tag>();

            foreach (Item i in genericItemList)
            {
                if (i is Tag)
                {
                    tagList.Add(i as Tag);
                }
            }

            return UpdateTags(tagList, node.ContactInfo, updateOPC);
        }

        public bool UpdateTags(List<Tag> tags, ConfigurationIO.NodeContactInfo contactInfo, bool updateOPC)
        {

            bool communicationError = false;
            bool processError = false;
            bool updateError = false;

            StringBuilder communicationErrorString = new StringBuilder("The following tags had errors while communicating over channel " + m_name + ": \n");
            StringBuilder processErrorString = new StringBuilder("The following tags on channel " + m_name + " had errors while processing the radio response: \n");
            StringBuilder updateErrorString = new StringBuilder("The following tags on channel " + m_name + " could not be updated on the OPC server: \n");

            bool[] batchStatus;
            object[] batchResponses;

            // An empty list counts as success and makes no library call.
            if (tags.Count <= 0)
            {
                return true;
            }

            // Every tag is marked bad, and pushed to the server when updateOPC is set, so clients
            // see stale data as bad rather than as a good old value.
            if (!m_connected)
            {
                OPCServer.LogEntry("Failed to update tags; channel " + m_name + " is not connected.", EventLogEntryType.Warning, (int)EventLogCategory.COMMUNICATION);

                foreach (Tag t in tags)
                {
                    t.SetBadQuality();
                    
                    if (updateOPC)
                        m_toolkit.DoUpdateTag(t.Handle, t.Value, t.Quality);
                }

                return false;
            }

            // Get the items from the tag list and add the read commands to the command list
            object[][] commands = new object[tags.Count][];
            bool[] read = new bool[tags.Count];
            int idx = 0;

            foreach (Tag t in tags)
            {

                commands[idx] = t.ReadCommand;
                read[idx] = true;

                idx++;
            }

            //  Perform a batch transmit of the commands; polling threads of other rates and client
            // writes share this library instance, so each batch and its status are taken together.
            lock (m_instance)
            {
            try
            {
              
                    batchResponses = BatchTransmit(commands, read, contactInfo);
               
            }
            catch (Exception)
            {
                // The bad qualities go through the list-based toolkit path and are closed with
                // DoEndUpdateTags, when updateOPC is set.
                foreach (Tag t in tags)
                {
                    t.SetBadQuality();
                    if (updateOPC)
                        m_toolkit.DoUpdateTagToList(t.Handle, t.Value, t.Quality);
                }

                if (updateOPC)
                    m_toolkit.DoEndUpdateTags();

                return false;
            }
             // The status is read right after the batch, so it describes this batch. If it is
             // null, every tag below counts as a communication failure.
             batchStatus = GetBatchStatus();
            }
               
            idx = 0;

            // Process each of the tags by their response
            foreach (Tag t in tags)
            {
                // were we able to communicate this item successfully?
                if (batchStatus == null || !batchStatus[idx])
                {
                    communicationError = true;
                    communicationErrorString.Append(t.ItemName + '\n');
                    t.SetBadQuality();
                }
                else
                {
                    // The raw response is put into the read parameters before the read function
                    // runs. The read function gets its input only through this array.
                    Item.InsertCommandResponse(batchResponses[idx], t.GetReadParameters());


                    try
                    {
                        // Any exception from the read function, including a failed cast, marks
                        // only this tag bad and processing moves on.
                        t.Value = t.GetReadFunction().Invoke(m_instance, t.GetReadParameters());
                        t.Quality = OPCToolKitWrapper.OPC_Quality.Good;
                    }
                    catch (Exception)
                    {
                        processError = true;
                        processErrorString.Append(t.ItemName + '\n');
                        t.SetBadQuality();
                    }
                }

                if (updateOPC)
                {
                    // A failed server update is logged but does not change the tag's own value or
                    // quality.
                    if (!m_toolkit.DoUpdateTag(t.Handle, t.Value, t.Quality))
                    {
                        updateError = true;
                        updateErrorString.Append(t.ItemName + '\n');
                    }
                }


                ++idx;
            }


            if (communicationError)
                OPCServer.LogEntry(communicationErrorString.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.COMMUNICATION);

            if (processError)
                OPCServer.LogEntry(processErrorString.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.COMMUNICATION);

            if (updateError)
                OPCServer.LogEntry(updateErrorString.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.OPC);

            // True even when some tags failed. Those failures only show up in the log and in tag
            // quality.
            return true;
        }

        public bool UpdateTag(Tag tag, bool updateOPC)
        {
            bool transmitError = false;

            bool updateSuccess = true;

            try
            {
                // When the channel is unusable TransmitCommand returns null instead of throwing,
                // and that null response is still handed to the read function.
                Object response = TransmitCommand(tag.ReadCommand, true, tag.ParentNode.ContactInfo);

                Item.InsertCommandResponse(response, tag.GetReadParameters());

                MethodInfo read = tag.GetReadFunction();

                tag.Value = read.Invoke(m_instance, tag.GetReadParameters());

                tag.Quality = OPCToolKitWrapper.OPC_Quality.Good;
            }
            catch (TargetInvocationException)
            {

                tag.SetBadQuality();

                transmitError = true;
            }
            finally
            {
                // The finally block sends the result to the server whether the read succeeded or
                // failed.
                if (updateOPC)
                    updateSuccess = m_toolkit.DoUpdateTag(tag.Handle, tag.Value, tag.Quality);
            }

            if (transmitError)
                return false;

            return updateSuccess;
        }

        public bool WriteTag(Tag tag)
        {
            // Just ignore it if there's no write command.
            if (tag.WriteCommand == null)
            {
                return false;
            }

            // Get the write paramters
            object[] parameters = tag.ReplaceRuntimeParameters(tag.GetWriteParameters());

            // Get the write command
            object[] commandString = tag.ReplaceRuntimeParameters(tag.WriteCommand);

            try
            {
                Object response = TransmitCommand(commandString, false, tag.ParentNode.ContactInfo);
                Item.InsertCommandResponse(response, parameters);
                // The library's write function decides success. A non-bool result throws
                // InvalidCastException, which is not caught here.
                return (bool)tag.GetWriteFunction().Invoke(m_instance, parameters);
            }
            catch (TargetInvocationException)
            {
                tag.SetBadQuality();

                return false;
            }
        }

        public bool SendCommand(Command command, bool updateOPC)
        {
            // The receive function's result is stored here, and false marks a failure.
            bool commandSucceeded = true;

            // Quality is set to Good before anything is sent and is lowered only if the library
            // throws.
            command.Quality = OPCToolKitWrapper.OPC_Quality.Good;


            if (command.GetReceiveParameters() == null || command.SendCommand == null)
                return false;

            //Pass the receive_function any parameters it needs to handle the request.
            object[] receiveParameters = command.ReplaceRuntimeParameters(command.GetReceiveParameters());

            // Get the send command
            object[] commandToSend = command.ReplaceRuntimeParameters(command.SendCommand);

            try
            {
                // transmit the send command to the device
                Object response = TransmitCommand(commandToSend, false, command.ParentNode.ContactInfo);

                // if there's a receive command, send that too
                if (command.ReceiveCommand != null && command.ReceiveCommand.Length > 0)
                {
                    //Pass the send_function any parameters it needs to handle the request.
                    object[] sendParameters = command.ReplaceRuntimeParameters(command.ReceiveCommand);

                    // transmit the receive command to the device
                    response = this.TransmitCommand(sendParameters, true, command.ParentNode.ContactInfo);
                }

                // Insert the response from the receive command to the processing parameters
                Item.InsertCommandResponse(response, receiveParameters);

                // Do the processing of the command
                commandSucceeded =(bool) command.GetReceiveFunction().Invoke(m_instance, receiveParameters);

            }
            catch (TargetInvocationException)
            {
                command.Quality = OPCToolKitWrapper.OPC_Quality.Bad;
                commandSucceeded = false;
            }
            finally
            {
                // Write the command back to its correct state... this depends on if we were able to transmit the command or not.
                if (commandSucceeded)
                {
                    // Value 0 means the command worked and -1 means it failed. ValidateNode reads
                    // -1 as "command no longer valid".
                    command.Value = 0;
                }
                else
                {
                    command.Value = -1;
                }

                if (updateOPC)
                    command.Write(false);
            }

            // Returns true whenever the command was attempted; the outcome is in Value and
            // Quality.
            return true;
        }

        public bool ValidateNode(string nodeName, out bool[] tagStats)
        {
            Node theNode;

            if (!m_nodes.TryGetValue(nodeName, out theNode))
            {
                tagStats = null;
                return false;
            }

            return ValidateNode(theNode, out tagStats);

        }

        /*
         * This function will set the values of each item in the given node array, following these rules:
         * 
         *  1) If a tag exists for an index, try to update it from the device.
         *      a) If an error occurs in doing so, mark it in the tagStats array.
         *      
         *  2) If a command exists, mark it in the tagStats array depending on whether its value is still valid.
         *      
         *  return true if at least one tag was read successfully, or if the node has no tags.
         */
        public bool ValidateNode(Node node, out bool[] tagStats)
        {
            int i;

            // Indicator of the command index in the generic items list.  -1 means there is no command in the list
            int commandIndex = -1;

            // initialize return value
            tagStats = new bool[node.GetConfiguredItems().Count];

            // Get the generic items from the node, and build a tag list
            List<Item>  genericItemList = node.GetConfiguredItems();
            List<Tag> tagList = new List<Tag>();

            foreach (Item item in genericItemList)
            {
                if (item is Tag)
                {
                    tagList.Add(item as Tag);
                }
                else
                {
                    // Only the last command position is remembered; the responses are lined up by
                    // each item's type, so every command is skipped there.
                    commandIndex = genericItemList.IndexOf(item);
                }
            }

            if (tagList.Count <= 0)
            {
                return true;
            }
            
                // Try to connect to the selected channel if we're not already and update the channel range and number of tags in that range.
                if (!m_connected)
                {
                    //Try to connect to the channel; return false if we can't (there was an error).
                    try
                    {
                        // ValidateNode connects on its own and always disconnects at the end, so
                        // it should not be called on a channel that is meant to stay connected.
                        if (!Connect())
                        {
                            OPCServer.LogEntry("Failed to connect to channel " + this.Name + ".", EventLogEntryType.Warning, (int)EventLogCategory.COMMUNICATION);

                            for (i = 0; i < tagStats.Length; ++i)
                            {
                                tagStats[i] = false;
                            }

                            return false;
                        }
                    }
                    catch (Exception exc)
                    {
                        OPCServer.LogEntry("Failed to connect to channel " + this.Name + ". Details: \n" + exc.ToString(), EventLogEntryType.Warning, (int)EventLogCategory.COMMUNICATION);

                        for (i = 0; i < tagStats.Length; ++i)
                        {
                            tagStats[i] = false;
                        }

                        return false;
                    }
                }

                // build a list of commands to send to the device
                // Get the items from the tag list and add the read commands to the command list
                object[][] commands = new object[tagList.Count][];
                bool[] read = new bool[tagList.Count];
                int idx = 0;

                foreach (Tag t in tagList)
                {
                    commands[idx] = t.ReadCommand;
                    read[idx] = true;

                    idx++;
                }

                object[] batchResponses;

                // Send the list of commands to the device
                try
                {
                    batchResponses = BatchTransmit(commands, read, node.ContactInfo);
                }
                catch (Exception)
                {
                    idx = 0;

                    foreach (Tag t in tagList)
                    {
                        t.SetBadQuality();
                        tagStats[idx] = false;

                        idx++;
                    }
                    // The channel is disconnected on this failure path too, to match the normal
                    // exit below.
                    Disconnect();
                    return false;
                }

                bool[] batchStatus = GetBatchStatus();
                object[] responses = new object[genericItemList.Count];
                bool[] statuses = new bool[genericItemList.Count];

                // batchResponses has null for the command item. create a list that includes that nulls
                // by copying the single return statuses
                int responseIndex = 0;

                for (i = 0; i < genericItemList.Count; i++)
                {
                    if (!(genericItemList[i] is Tag))
                    {
                        statuses[i] = true;
                        responses[i] = null;
                    }
                    else
                    {
                        // A null batchStatus marks every tag as failed. The null check further down
                        // tests the rebuilt array, which is never null.
                        statuses[i] = (batchStatus != null) && batchStatus[responseIndex];
                        responses[i] = batchResponses[responseIndex];
                        responseIndex++;
                    }
                }

                bool tagSuccess = false;

                // Process the individual items using the gathered responses
                i = 0;
                foreach (Item genericItem in genericItemList)
                {
                    // See if this is a tag; if so, update the generic item, tagStats, and read_success variables directly
                    if (genericItem is Tag)
                    {
                        Tag tagItem =  genericItem as Tag;

                        if (statuses == null || !statuses[i])
                        {
                            tagStats[i] = false;
                            tagItem.SetBadQuality();
                        }
                        else
                        {
                            // Items that are Tags but have the COMMAND type get no read. Their
                            // tagStats entry stays false and tagSuccess is not raised.
                            if (tagItem.Type != ItemTypes.COMMAND)
                            {
                                Item.InsertCommandResponse(responses[i], tagItem.GetReadParameters());

                                try
                                {
                                    tagItem.Value = tagItem.GetReadFunction().Invoke(m_instance, tagItem.GetReadParameters());
                                    tagItem.Quality = OPCToolKitWrapper.OPC_Quality.Good;
                                    tagStats[i] = true;

                                    tagSuccess = true;
                                }
                                catch (Exception)
                                {
                                    tagItem.SetBadQuality();
                                    tagStats[i] = false;
                                }
                            }



                        }

                    }
                    // or a command; this isn't important for the return value or the tag status, just the configuration.
                    else
                    {
                        // in this case, no transmit error = command still in node still valid. transmit error = command is now invalid.
                        if (Convert.ToInt32(genericItem.Value) != -1)
                        {
                            tagStats[i] = true;
                        }
                        else
                        {
                            tagStats[i] = false;
                        }
                    }

                    i++;
                }

                Disconnect();

                // True if at least one tag read succeeded; an empty tag list returned true
                // earlier.
                return tagSuccess;
  
        }

        // Handle items function for building the items for each channel
        public void AddTagImages(List<ConfigurationIO.TagImage> tImages)
        {
            m_tagImages.AddRange(tImages);
        }

        public void AddTagImages(ConfigurationIO.TagImage [] tImages)
        {
            m_tagImages.AddRange(tImages);
        }

        public void AddTagImage(ConfigurationIO.TagImage ti)
        {
            m_tagImages.Add(ti);
        }

        public List<ConfigurationIO.TagImage>GetTagImages()
        {
            return m_tagImages;
        }

        public void AddCommandImages(ConfigurationIO.CommandImage [] cImages)
        {
            m_commandImages.AddRange(cImages);
        }

        public void AddCommandImage(ConfigurationIO.CommandImage ci)
        {
            m_commandImages.Add(ci);
        }

        public List<ConfigurationIO.CommandImage> GetCommandImages()
        {
            return m_commandImages;
        }
        
        public void AddNode(String nodeName, ConfigurationIO.NodeContactInfo contactInfo, char qualifier, out string result)
        {
            // Add a new node to the list
            Node newNode = new Node(m_toolkit, nodeName, contactInfo, this, qualifier, out result);
       
            // Dictionary.Add throws on a duplicate name, after the Node has already been built.
            m_nodes.Add(nodeName, newNode);
        }

        public void AddNode(Node newNode)
        {
            m_nodes.Add(newNode.Name, newNode);
        }

        public List<Node> GetNodeList()
        {
            Dictionary<string, Node>.ValueCollection values = m_nodes.Values;
            // Returns a copy, so callers can change the list without affecting the channel.
            return new List<Node>(values);
        }


        public Dictionary<string, Node> GetNodeDictionary()
        {
            return new Dictionary<string, Node>(m_nodes);
        }

        public Node GetNode(string nodeName)
        {
            Node node;

            if (m_nodes.TryGetValue(nodeName, out node))
                return node;
            

            return null;
        }

        public Node GetNode(uint address)
        {
            // A linear scan that returns the first node with a matching address. Addresses are not
            // required to be unique.
            foreach (Node n in m_nodes.Values)
            {
                if (n.ContactInfo.address == address)
                    return n;
            }

            return null;
        }

        public Node RemoveNode(string name)
        {
            Node removeNode;

            if (m_nodes.TryGetValue(name, out removeNode))
            {
                m_nodes.Remove(name);
                return removeNode;
            }

            return null;
        }

        public int GetNumNodes()
        {
            return m_nodes.Count;
        }

        #region Public Properties
        //Retrieve the string version of the channel
        public string Version
        {
            get { return m_version; }
        }

        internal object Instance
        {
            get { return m_instance; }
        }

        // The name of the channel
        public string Name
        {

            get
            {
                return m_name;
            }
            set
            {
                m_name = value;

                // When changing the channel name, need to update all item names!
                foreach (Node thisNode in m_nodes.Values)
                {
                    thisNode.UpdateItemNames();
                }
            }
        }

        // channel type
        public string Type
        {
            get
            {
                return m_type;
            }
        }

        internal String[] Settings
        {
            get
            {
                return m_settings;
            }
            set
            {
                m_settings = value;
            }
        }

       

        internal MethodInfo ConnectFunction
        {
            set
            {
                m_connectFunction = value;
            }
        }

        internal MethodInfo DisconnectFunction
        {
            set
            {
                m_disconnectFunction = value;
            }
        }

        internal MethodInfo BatchTransmitFunction
        {
            set
            {
                m_batchTransmitFunction = value;
            }
        }

        internal MethodInfo BatchStatusFunction
        {
            set 
            {
                m_batchStatusFunction = value;
            }
        }

        internal MethodInfo TransmitCommandFunction
        {
            set
            {
                m_transmitCommandFunction = value;
            }
        }

        #endregion

        #region Public Functions
        /// <summary>
        /// Try to retrieve the connection status.
        /// </summary>
        /// <returns>
        /// True if the channel is connected, false otherwise.
        /// </returns>
        public bool IsConnected()
        {
            return m_connected;
        }


        public override String ToString()
        {
            return String.Format("Name = {0}, type = {1}, version = {2}, nodeCount = {3}", m_name, m_type, m_version, m_nodes.Count);
        }

        #endregion
    }
}
