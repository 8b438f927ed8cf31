/*
 * Reads and writes XML configuration for a server made of channels, radio nodes and tags, and
 * turns channel definition files into callable reflection handles. Load walks the station file's
 * root children into an OPCServerSettings value and a ChannelConfig list, passing the channels
 * element down through LoadChannels, LoadChannel, LoadSettings, LoadNodes and LoadTags; Save
 * writes the same layout back in the order Load expects. InstantiateChannel loads the assemblies a
 * channel file names and indexes their methods with LoadOverloadedLibraryMethods and
 * LoadLibraryMethods. It then resolves function, tag and command elements through ParseFunction,
 * ParseParameters, MatchFunctions and the value converters. The static DocCultureName is shared
 * state: Load replaces it from a culture element, and every later number parse in any instance
 * uses it.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Reflection;
using System.Runtime.Serialization;

namespace ConfigurationIO
{
    /// <summary>
    /// Each public method builds and parses its own XmlDocument, so the methods can be called in
    /// any order. The only state kept between calls is the version text and qualifier captured by
    /// the last Load, plus the static DocCultureName.
    /// </summary>
    public class ConfigIO
    {
        #region Constants

        //Culture info name
        public static string DocCultureName = "en-US";

        //Default values
        public const string DEFAULT_SERVER_NAME = "BelveVik OPC Server";
        public const string DEFAULT_VENDOR_STRING = "OPC server for presenting BelveVik Radios to clients.";
        /// <summary>
        /// These seeds are copied into the settings at the start of Load. An element in the file
        /// replaces each one, and a missing element leaves its seed in place.
        /// </summary>
        public const UInt32 DEFAULT_UPDATE_TIME = 10000;
        public const UInt32 DEFAULT_OFFLINE_UPDATE_TIME = 30000;

        /// <summary>
        /// Seeds settings.logRate in Load when the file has no log_rate element.
        /// </summary>
        public const UInt32 DEFUALT_LOG_RATE = 15000;
        /// <summary>
        /// 5 × 1024 × 1024 = 5242880, the seed for settings.maxLogByteSize when no log_size element
        /// is present.
        /// </summary>
        public const UInt32 DEFAULT_LOG_BYTE_SIZE = 5242880; //5MB
        /// <summary>
        /// Seeds both settings.qualifier in Load and the m_qualifier field before any Load has run.
        /// </summary>
        public const char DEFAULT_QUALIFIER = '.';
        /// <summary>
        /// Load seeds settings.docCultureName from the static DocCultureName, not from this
        /// constant. A culture read by one Load therefore carries into the next Load when the
        /// second file has no culture element.
        /// </summary>
        public const string DEFAULT_CULTURE_NAME = "en-US";

        /// <summary>
        /// Prefix joined to a type name to find a static conversion method by name. For example,
        /// "ConvertTo" + "Int32" gives the key "ConvertToInt32" in the conversion table.
        /// </summary>
        public const string CONVERSION_LABEL = "ConvertTo";

        /// <summary>
        /// Save writes this value as the file version whatever version Load read, so saving a file
        /// always stamps it with this value.
        /// </summary>
        public const string CURRENT_VERSION = "1.1";

        /// <summary>
        /// These element names are shared by Load and Save. Changing one alters both the format
        /// that is read and the format that is written, and files written before the change stop
        /// loading that value.
        /// </summary>
        public const string FILE_VERSION_LABEL = "file_version";
        public const string SERVER_NAME_LABEL = "server_name";
        public const string VENDOR_LABEL = "vendor_string";
        public const string REFRESH_LABEL = "refresh_rate";
        public const string OFFLINE_REFRESH_LABEL = "offline_refresh_rate";
        public const string QUALIFIER_LABEL = "qualifier";

        /// <summary>
        /// A channel element needs both name and type attributes to survive LoadChannels.
        /// GetAvailableChannels reads name together with a filepath attribute instead.
        /// </summary>
        public const string CHANNELS_LABEL = "channels";
        public const string CHANNEL_LABEL = "channel";
        public const string NAME_LABEL = "name";
        public const string TYPE_LABEL = "type";

        /// <summary>
        /// The arg children of this element become ChannelConfig.Settings strings, in document
        /// order.
        /// </summary>
        public const string SETTINGS_LABEL = "settings";

        /// <summary>
        /// Under nodes, each node element becomes a RadioConfig. Its contact details are
        /// attributes, and its tags sit in a tags element that must be its first child.
        /// </summary>
        public const string NODES_LABEL = "nodes";
        public const string NODE_LABEL = "node";

        public const string TAGS_LABEL = "tags";
        public const string TAG_LABEL = "tag";

        /// <summary>
        /// Used both for channel settings in the station file and for command arguments in channel
        /// files. In command arguments an optional type attribute selects a conversion.
        /// </summary>
        public const string ARGUMENT_LABEL = "arg";
        /// <summary>
        /// Save omits address when it is 0 and omits ip or community when they are empty. It writes
        /// port whenever it is zero or more.
        /// </summary>
        public const string ADDRESS_LABEL = "address";
        public const string IP_LABEL = "ip";
        public const string PORT_LABEL = "port";
        public const string COMMUNITY_LABEL = "community";

        public const string LOG_PATH_LABEL = "log_path";
        /// <summary>
        /// Per-tag boolean attribute. Save writes it from bool.ToString and LoadTags reads it back
        /// with bool.Parse.
        /// </summary>
        public const string LOG_LABEL = "log";
        public const string LOG_RATE_LABEL = "log_rate";
        public const string LOG_SIZE_LABEL = "log_size";
        public const string LOG_DATE_LABEL = "log_date";
        /// <summary>
        /// When Load meets this element it replaces the process-wide DocCultureName. That changes
        /// number parsing for every later parse, in any instance.
        /// </summary>
        public const string CULTURE_LABEL = "culture";

        #endregion

        #region Public Methods

        /// <summary>
        /// Parses the provided file to return all channels that the file references. Does not load in 
        /// the nodes and tags associated with each channel. 
        /// </summary>
        /// <param name="filePath">
        /// String that specifies the location of the file to query.
        /// </param>
        /// 
        /// <returns>
        /// Returns a Dictionary<string, string> containing the name of the channel and the path 
        /// to its configuration file.
        /// </returns>
        /// 
        /// <exception cref="XmlException">
        /// </exception>
        public Dictionary<string, string> GetAvailableChannels(string filePath)
        {
            // Channel paths are built relative to the folder this yields; a bare file name gives
            // the current folder.
            int slash = filePath.LastIndexOfAny(new char[] { '\\', '/' });
            // For "cfg/channels.xml", slash is 3 and parentPath is "cfg"; for "channels.xml",
            // slash is -1 and parentPath is ".".
            string parentPath = slash < 0 ? "." : filePath.Remove(slash);

            Dictionary<string, string> channels = new Dictionary<string,string>();
            XmlReaderSettings readerSettings;
            XmlReader reader = null;
            XmlDocument document = new XmlDocument();

            //Set up the XML reader settings
            readerSettings = new XmlReaderSettings();
            // No schema or DTD validation is done, so the file only needs to be well-formed XML.
            readerSettings.ValidationType = ValidationType.None;
            readerSettings.IgnoreComments = true;

            //Load the configuration document
            try
            {
                // Only InvalidOperationException is rewrapped here; any other exception type from
                // Create leaves the method unchanged.
                reader = XmlReader.Create(filePath, readerSettings);
            }
            catch (InvalidOperationException e)
            {
                throw new XmlException("The channels file does not exist.", e);
            }
            try
            {
                // A parse failure is rewrapped with the original as its inner exception. The
                // finally block closes the reader whether or not the load succeeds; reader is
                // non-null there because Create either returned a reader or threw before this try.
                document.Load(reader);
            }
            catch (XmlException e)
            {
                throw new XmlException("The available channels file has been corrupted.", e);
            }
            finally
            {
                reader.Close();
            }

            //Advances to the next element in the document.
            XmlAttributeCollection attributes;
            XmlNode attribute;
            string name;
            string path;
            // With comments ignored and insignificant whitespace dropped by XmlDocument, the last
            // top-level node is the root element. Only its direct children are scanned, nothing
            // deeper.
            XmlNode node = document.LastChild;
            for (XmlNode child = node.FirstChild; child != null; child = child.NextSibling)
            {
                switch (child.Name)
                {
                    // An entry is kept only when it has both a name and a filepath attribute.
                    // Entries missing either are skipped without any error.
                    case CHANNEL_LABEL:
                        {
                            attributes = child.Attributes;
                            attribute = attributes.GetNamedItem(NAME_LABEL);
                            if (attribute != null)
                            {
                                name = attribute.Value;
                                attribute = attributes.GetNamedItem("filepath");
                                if (attribute != null)
                                {
                                    // A filepath of "radio.xml" under parentPath "cfg" gives
                                    // "cfg\radio.xml". A backslash is always the joiner, even when
                                    // the input path used '/'.
                                    path = parentPath + '\\' + attribute.Value;
                                    // Dictionary.Add throws ArgumentException when two channel
                                    // entries share a name, so the whole call fails and no partial
                                    // result comes back.
                                    channels.Add(name, path);
                                }
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            // A root with no qualifying channel entries yields an empty dictionary, not null.
            return channels;
        }

        /// <summary>
        /// Lists the tag and command entries of a channel file as TagConfig values that carry only
        /// a name and a type. It loads no library and parses no read or write functions, unlike
        /// InstantiateChannel, so it works even when the channel assemblies are absent.
        /// </summary>
        public List<TagConfig> GetAvailableTags(string filePath)
        {
            XmlReader reader = null;
            XmlReaderSettings readerSettings;
            XmlDocument document = new XmlDocument();

            //Set up the XML reader settings
            readerSettings = new XmlReaderSettings();
            // ValidationType is left at its default of None, so this reader also skips schema
            // validation.
            readerSettings.IgnoreComments = true;

            //Load the configuration document
            try
            {
                // As in GetAvailableChannels, only InvalidOperationException from Create is
                // rewrapped.
                reader = XmlReader.Create(filePath, readerSettings);
            }
            catch (InvalidOperationException e)
            {
                throw new XmlException("GetAvailableTags could not open channel file.", e);
            }
            try
            {
                document.Load(reader);
            }
            catch (XmlException e)
            {
                throw new XmlException("The channel configuration file has been corrupted.", e);
            }
            finally
            {
                reader.Close();
            }
            
            XmlNode childNode;
            XmlNode node = document.LastChild;
            XmlNode element = node.FirstChild;

            List<TagConfig> tags = new List<TagConfig>();

            // A leading version entry is skipped; if the root has no children, element is null here
            // and Name throws.
            if (element.Name == "version") element = element.NextSibling;
            for (; element != null; element = element.NextSibling)
            { //Advances to the next element in the document.
                TagConfig tag;
                switch (element.Name)
                {
                    // Command entries and tag entries both become TagConfig values, so the
                    // returned list does not say which kind each entry was.
                    case "command":
                    case TAG_LABEL:
                        {
                            tag = new TagConfig();
                            // The type attribute is optional and stays at its default when absent.
                            // The name attribute is required: an entry without one is dropped even
                            // if it has a type.
                            childNode = element.Attributes.GetNamedItem(TYPE_LABEL);
                            if (childNode != null)
                            {
                                tag.type = childNode.Value;
                            }
                            childNode = element.Attributes.GetNamedItem(NAME_LABEL);
                            if (childNode != null)
                            {
                                tag.name = childNode.Value;
                                tags.Add(tag);
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            return tags;
        }

        /// <summary>
        /// Loads a station configuration file from the specified file path and returns the results as a list of
        /// ChannelConfig objects.
        /// 
        /// <paramref name="path"/>Path must represent a valid station configuration file that adheres to the 
        /// official configuration XML schema as published by BelveVik.
        /// 
        /// All values are default initialized and can be overwritten by explicitly defining the values in your 
        /// configuration file. Please see the following list of default values.
        /// 
        /// Server name: BelveVik OPC Server
        /// Vendor string: OPC server for presenting BelveVik Radios to clients.
        /// Update time: 10000
        /// Offline update time: 30000
        /// Log rate: 15000
        /// Perodic log size: 5242880
        /// Qualifier: '.'
        /// Culture: en-US
        /// </summary>
        /// <param name="path">The path of the XML configuration file to load.</param>
        /// <param name="settings">An out parameter that houses the global values for the OPC server.</param>
        /// <param name="xml">An out parameter that holds the XML configuration file that was just read.</param>
        /// <returns>Returns a list of ChannelConfig objects that can be used to create 
        /// a station with the CreateChannel function.</returns>
        public List<ChannelConfig> Load(string path, out OPCServerSettings settings, out string xml)
        {
            // settings is an out value assigned field by field, so every field gets a value here
            // before any reading starts. These are the results for any element the file leaves
            // out, and logCreationDate defaults to the moment of the call.
            settings.qualifier = DEFAULT_QUALIFIER;
            settings.serverName = DEFAULT_SERVER_NAME;
            settings.updateTime = DEFAULT_UPDATE_TIME;
            settings.offlineUpdateTime = DEFAULT_OFFLINE_UPDATE_TIME;
            settings.vendorString = DEFAULT_VENDOR_STRING;
            settings.logRate = DEFUALT_LOG_RATE;
            settings.maxLogByteSize = DEFAULT_LOG_BYTE_SIZE;
            settings.logCreationDate = DateTime.Now;
            settings.docCultureName = DocCultureName;
            settings.logPath = null;
            // Stays null when the file has no channels element, so callers receive null rather
            // than an empty list in that case.
            List<ChannelConfig> channels = null; //The list to return back to the caller
            XmlReaderSettings readerSettings;
            XmlReader reader = null;
            XmlDocument document = new XmlDocument();

            //Set up the XML reader settings
            readerSettings = new XmlReaderSettings();
            readerSettings.ValidationType = ValidationType.None;
            readerSettings.IgnoreComments = true;

            //Load the configuration document
            try
            {
                // Unlike the other readers, every exception from Create is turned into an
                // XmlException here, including ones unrelated to a missing file.
                reader = XmlReader.Create(path, readerSettings);
            }
            catch (Exception e)
            {
                throw new XmlException("The default configuration file does not exist.", e);
            }
            try
            {
                document.Load(reader);

            }
            catch (XmlException e)
            {
                throw new XmlException("The configuration file has been corrupted.", e);
            }
            finally
            {
                reader.Close();
            }

            // InnerXml serialises the document as loaded. Comments were already dropped by the
            // reader settings, so the caller's copy does not contain them.
            xml = document.InnerXml;

            //Advances to the next element in the document.
            XmlNode node = document.LastChild;
            XmlNode element = node.FirstChild;

            //The first node MUST be a version specifier
            if (element.Name != FILE_VERSION_LABEL)
            {
                throw new XmlException("No version defined in configuration file.");
            }

            //Save the file version to be written out later
            m_version = element.InnerText;
            element = element.NextSibling;

            // Children are handled in document order and a later duplicate overwrites an earlier
            // one. A culture element only affects numbers parsed after it: a refresh_rate placed
            // before culture is parsed with the previous DocCultureName.
            while (element != null)
            {
                switch (element.Name)
                {
                    case SERVER_NAME_LABEL:
                        {
                            settings.serverName = element.InnerText;
                            break;
                        }
                    case VENDOR_LABEL:
                        {
                            settings.vendorString = element.InnerText;
                            break;
                        }
                    case REFRESH_LABEL:
                        {
                            // A FormatException or OverflowException from UInt32.Parse is not
                            // caught, so text such as "-5" or "abc" aborts the whole Load. The
                            // same rule holds for the other three numeric settings.
                            settings.updateTime = UInt32.Parse(element.InnerText, CultureInfo.GetCultureInfo(DocCultureName).NumberFormat);
                            break;
                        }
                    case OFFLINE_REFRESH_LABEL:
                        {
                            settings.offlineUpdateTime = UInt32.Parse(element.InnerText, CultureInfo.GetCultureInfo(DocCultureName).NumberFormat);
                            break;
                        }
                    case QUALIFIER_LABEL:
                        {
                            // Only the first character is used, so "::" gives ':'. Empty text
                            // makes the index throw IndexOutOfRangeException. The value is also
                            // copied into m_qualifier for this instance.
                            settings.qualifier = element.InnerText[0];
                            m_qualifier = settings.qualifier;
                            break;
                        }
                    case LOG_RATE_LABEL:
                        {
                            settings.logRate = UInt32.Parse(element.InnerText, CultureInfo.GetCultureInfo(DocCultureName).NumberFormat);
                            break;
                        }
                    case LOG_PATH_LABEL:
                        {
                            settings.logPath = element.InnerText;
                            break;
                        }
                    case LOG_SIZE_LABEL:
                        {
                            settings.maxLogByteSize = UInt32.Parse(element.InnerText, CultureInfo.GetCultureInfo(DocCultureName).NumberFormat);
                            break;
                        }
                    case CULTURE_LABEL:
                        {
                            settings.docCultureName = element.InnerText;
                            // This writes the static field, so the new culture applies to all
                            // later parses in the process. A name that GetCultureInfo does not
                            // recognise makes the next numeric parse throw.
                            DocCultureName = element.InnerText;
                            break;
                        }
                    case LOG_DATE_LABEL:
                        {
                            // DateTime.Parse uses the thread's current culture, not
                            // DocCultureName. Save likewise formats the date with the current
                            // culture.
                            settings.logCreationDate = DateTime.Parse(element.InnerText);
                            break;
                        }
                    case CHANNELS_LABEL:
                        {
                            // The channel tree is parsed as soon as this element is reached, so
                            // its node numbers use the DocCultureName in effect at that point. A
                            // second channels element replaces the list from the first.
                            channels = LoadChannels(element);
                            break;
                        }
                    default:
                        {
                            //Ignored
                            break;
                        }
                }
                element = element.NextSibling;
            }

            return channels;
        }

        /// <summary>
        /// Saves a collection of ChannelConfig objects to an XML configuration file at the location 
        /// specified by filePath. 
        /// </summary>
        /// <param name="filePath">The path to place the configuration file.</param>
        /// <param name="settings">The global OPC server settings.</param>
        /// <param name="channels">A collection of channel configurations to be saved to the file.</param>
        public void Save(string filePath, OPCServerSettings settings, List<ChannelConfig> channels)
        {
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;
            // Create sits outside the try, so its failures propagate without the "Failed to save"
            // wrapper. The target file is replaced when it is opened.
            XmlWriter writer = XmlWriter.Create(filePath, writerSettings);

            try
            {
                // These comments are written before the root element; the readers drop them on
                // load because IgnoreComments is set.
                writer.WriteComment("Copyright (c) " + DateTime.Today.Year + " BelveVik Technology");
                writer.WriteComment("Last modified: " + DateTime.Today.ToShortDateString());
                writer.WriteComment("Configuration data for BelveVik OPC Server");

                writer.WriteStartElement("configuration");

                writer.WriteComment("Version information");
                // file_version is written as the root's first element child, which is exactly what
                // Load requires. culture follows before every numeric element, so a reload sets
                // DocCultureName before those numbers are parsed.
                writer.WriteElementString(FILE_VERSION_LABEL, CURRENT_VERSION);
                writer.WriteComment("OPC server settings");
                writer.WriteElementString(SERVER_NAME_LABEL, settings.serverName);
                writer.WriteElementString(VENDOR_LABEL, settings.vendorString);
                // The culture written comes from InstalledUICulture, not from
                // settings.docCultureName. The numbers below are formatted by ToString with the
                // thread's current culture.
                writer.WriteElementString(CULTURE_LABEL, CultureInfo.InstalledUICulture.Name);
                writer.WriteElementString(REFRESH_LABEL, settings.updateTime.ToString());
                writer.WriteElementString(OFFLINE_REFRESH_LABEL, settings.offlineUpdateTime.ToString());
                writer.WriteElementString(QUALIFIER_LABEL, settings.qualifier.ToString());
                writer.WriteElementString(LOG_RATE_LABEL, settings.logRate.ToString());
                writer.WriteElementString(LOG_SIZE_LABEL, settings.maxLogByteSize.ToString());
                writer.WriteElementString(LOG_DATE_LABEL, settings.logCreationDate.ToString());
                // A null log path is left out entirely, and Load then leaves logPath null on
                // reload.
                if (settings.logPath != null)
                {
                    writer.WriteElementString(LOG_PATH_LABEL, settings.logPath);
                }
                writer.WriteComment("Configured channels:");
                // The channels element is always written, even for a null list. A reload of such a
                // file therefore returns an empty list rather than null.
                writer.WriteStartElement(CHANNELS_LABEL);
                if (channels != null)
                {
                    foreach (ChannelConfig channel in channels)
                    {
                        writer.WriteStartElement(CHANNEL_LABEL);
                        writer.WriteAttributeString(NAME_LABEL, channel.Name);
                        // Name and type are the two attributes LoadChannels requires before it
                        // keeps a channel.
                        writer.WriteAttributeString(TYPE_LABEL, channel.Type);

                        writer.WriteComment("Settings for connecting to channel");
                        writer.WriteStartElement(SETTINGS_LABEL);
                        // LoadChannel always sets Settings to an array, possibly empty, so
                        // configurations that came from Load pass this loop.
                        string[] settingArgs = channel.Settings;
                        foreach (string settingArg in settingArgs)
                        {
                            writer.WriteElementString(ARGUMENT_LABEL, settingArg);
                        }
                        writer.WriteEndElement();

                        writer.WriteStartElement(NODES_LABEL);
                        // This comment lands inside the nodes element; it is discarded on load and
                        // does not disturb node parsing.
                        writer.WriteComment("Radios connected to channel");
                        foreach (RadioConfig node in channel.Nodes)
                        {
                            NodeContactInfo contactInfo = node.ContactInfo;
                            writer.WriteStartElement(NODE_LABEL);
                            writer.WriteAttributeString(NAME_LABEL, node.Name);

                            // An address of 0 is omitted and LoadNodes restores it as 0. A
                            // negative port is omitted and reloads as 0; for example, -1 saved
                            // then loaded becomes 0.
                            if (contactInfo.address > 0)
                            {
                                writer.WriteAttributeString(ADDRESS_LABEL, contactInfo.address.ToString());
                            }
                            if (contactInfo.ip != null && contactInfo.ip != string.Empty)
                            {
                                writer.WriteAttributeString(IP_LABEL, contactInfo.ip);
                            }
                            if (contactInfo.port >= 0)
                            {
                                writer.WriteAttributeString(PORT_LABEL, contactInfo.port.ToString());
                            }
                            if (contactInfo.community != null && contactInfo.community != string.Empty)
                            {
                                writer.WriteAttributeString(COMMUNITY_LABEL, contactInfo.community);
                            }

                            List<TagConfig> tags = node.Tags;
                            // The tags element is the node's only element child and is written
                            // after a comment. Load discards that comment, so LoadTags finds tags
                            // as the node's first child. A node with no tags gets no tags element.
                            if (tags.Count > 0)
                            {
                                writer.WriteComment("Tags configured for node.");
                                writer.WriteStartElement(TAGS_LABEL);
                                foreach (TagConfig tag in tags)
                                {
                                    writer.WriteStartElement(TAG_LABEL);
                                    writer.WriteAttributeString(NAME_LABEL, tag.name);
                                    // bool.ToString writes "True" or "False", which bool.Parse in
                                    // LoadTags reads back. The tag type is not written, and
                                    // LoadTags does not read one.
                                    writer.WriteAttributeString(LOG_LABEL, tag.log.ToString());
                                    writer.WriteEndElement();
                                }
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }
                        // Closes the nodes element; the next call closes the channel element.
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                }
                // Closes the channels element; the next call closes the root configuration
                // element.
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.Flush();
            }
            catch (Exception e)
            {
                // Any failure while writing is wrapped with the cause as its inner exception. The
                // finally block still closes the writer.
                throw new Exception("Failed to save configuration.", e);
            }
            finally
            {
                if(writer != null) writer.Close();
            }
        }

        /// <summary>
        /// Reads a channel definition file and builds the data a channel needs: its library object,
        /// resolved function handles, tag images and command images. Fatal problems throw
        /// XmlException. Problems with optional functions and with single tags or commands are
        /// added to messages instead, and that part is left null or skipped.
        /// </summary>
        public void InstantiateChannel(string filePath, out CreateChannelParameters data, out List<string> messages)
        {
            messages = new List<string>();
            // data is an out value, so each field starts at null or an empty list. A function
            // whose parsing fails later then stays null rather than unassigned.
            data.functions.connect = null;
            data.functions.disconnect = null;
            data.functions.batch_transmit = null;
            data.functions.batch_status = null;
            data.functions.transmit_command = null;
            data.tagImages = new List<TagImage>();
            data.commandImages = new List<CommandImage>();
            XmlReader reader = null;
            XmlReaderSettings readerSettings;
            XmlDocument document = new XmlDocument();

            //Set up the XML reader settings
            readerSettings = new XmlReaderSettings();
            readerSettings.IgnoreComments = true;

            //Load the configuration document
            try
            {
                reader = XmlReader.Create(filePath, readerSettings);
            }
            catch (Exception e)
            {
                throw new XmlException("Could not load channel file.", e);
            }
            try
            {
                document.Load(reader);
            }
            catch (XmlException e)
            {
                throw new XmlException("The channel configuration file has been corrupted.", e);
            }
            finally
            {
                reader.Close();
            }

            XmlNode node = document.LastChild;
            XmlNode element = node.FirstChild;

            // A version element is read here and passed over; any other first child is parsed by
            // the loop below.
            if (element.Name == "version")
            {
                data.version = element.InnerText;
                element = element.NextSibling;
            }
            else
            {
                data.version = "";
            }

            //Variables to hold the to be parsed function images for the channel
            Dictionary<string, MethodInfo> conversionLib = null;
            Assembly library;
            Dictionary<string, List<MethodInfo>> functions;
            string libName = null;
            string instanceName = null;
            XmlNode connect = null;
            XmlNode disconnect = null;
            XmlNode batch_transmit = null;
            XmlNode batch_status = null;
            XmlNode transmit_command = null;
            List<XmlNode> tags = new List<XmlNode>();
            List<XmlNode> commands = new List<XmlNode>();

            // For single-valued elements such as name, instance or connect, the last occurrence
            // wins. Tag and command elements are only collected here and are parsed after the
            // assemblies load, because parsing them needs the method tables.
            for (; element != null; element = element.NextSibling)
            { //Advances to the next element in the document.
                switch (element.Name)
                {
                    case NAME_LABEL:
                        {
                            libName = element.InnerText;
                            break;
                        }
                    case "instance":
                        {
                            instanceName = element.InnerText;
                            break;
                        }
                    case "conversion_library":
                        {
                            // The conversion assembly is loaded as soon as this element is seen,
                            // and failures are not wrapped. LoadLibraryMethods also throws
                            // ArgumentException when two public static methods in that assembly
                            // share a name.
                            conversionLib = LoadLibraryMethods(Assembly.Load(element.InnerText));
                            break;
                        }
                    case "connect":
                        {
                            // Only the first child is kept, so the function description must be
                            // the first child of connect. The same holds for the other four
                            // function elements.
                            connect = element.FirstChild;
                            break;
                        }
                    case "disconnect":
                        {
                            disconnect = element.FirstChild;
                            break;
                        }
                    case "batch_transmit":
                        {
                            batch_transmit = element.FirstChild;
                            break;
                        }
                    case "batch_status":
                        {
                            batch_status = element.FirstChild;
                            break;
                        }
                    case "transmit_command":
                        {
                            transmit_command = element.FirstChild;
                            break;
                        }
                    case TAG_LABEL:
                        {
                            tags.Add(element);
                            break;
                        }
                    case "command":
                        {
                            commands.Add(element);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            //Load the assembly libary for the specified library
            if (libName == null)
            {
                throw new XmlException("No library name declared in channel file!");
            }
            try
            {
                // The library is loaded by assembly name, not by path. A failure to load it or to
                // read its types becomes an XmlException.
                library = Assembly.Load(libName);
                functions = LoadOverloadedLibraryMethods(library);
            }
            catch (Exception e)
            {
                throw new XmlException("No channel DLL file could be found for declared channel type!", e);
            }

            //Create an instance of the object specified by the name and library
            if (instanceName == null)
            {
                throw new XmlException("No class name declared in channel file!");
            }
            // With name "RadioLib" and instance "Channel", the full type name is
            // "RadioLib.Channel". CreateInstance returns null when the assembly has no type with
            // that name, which the check below turns into an XmlException.
            instanceName = libName + '.' + instanceName;
            data.channelObject = library.CreateInstance(instanceName);
            if (data.channelObject == null)
            {
                throw new XmlException("Instance object declared in channel file does not exist!");
            }

            //Parse the channel functions
            object[] args;
            try
            {
                // connect is the only function whose failure aborts the call. A missing connect
                // element or a missing conversion_library both make ParseFunction throw, so both
                // are fatal here. With hasValues false, args comes back null and is discarded.
                data.functions.connect = ParseFunction(functions, conversionLib, connect, false, out args);
            }
            catch (Exception e)
            {
                throw new XmlException("Could not parse connection function in channel file.", e);
            }
            try
            {
                data.functions.disconnect = ParseFunction(functions, conversionLib, disconnect, false, out args);
            }
            catch (Exception e)
            {
                // For disconnect and the three functions after it, a failure is only recorded as a
                // message and that field stays null.
                messages.Add("Could not parse disconnect function. Details: " + e.Message);
            }
            try
            {
                data.functions.batch_transmit = ParseFunction(functions, conversionLib, batch_transmit, false, out args);
            }
            catch (Exception e)
            {
                messages.Add("Could not parse batch transmit function. Details: " + e.Message);
            }
            try
            {
                data.functions.batch_status = ParseFunction(functions, conversionLib, batch_status, false, out args);
            }
            catch (Exception e)
            {
                messages.Add("Could not parse batch status function. Details: " + e.Message);
            }
            try
            {
                data.functions.transmit_command = ParseFunction(functions, conversionLib, transmit_command, false, out args);
            }
            catch (Exception e)
            {
                messages.Add("Could not parse transmit command function. Details: " + e.Message);
            }

            //Parse the two tag types checking for errors
            XmlNode tagName;
            // Each tag is handled on its own. A missing name adds a message and skips the tag, and
            // a missing type leaves tagDetails.type at its default.
            foreach (XmlNode tag in tags)
            {
                tagName = null;
                try
                {
                    TagConfig tagDetails = new TagConfig();

                    tagName = tag.Attributes.GetNamedItem(NAME_LABEL);
                    if (tagName != null)
                    {
                        tagDetails.name = tagName.Value;
                    }
                    else
                    {
                        messages.Add("A tag in the channel file did not have a name.");
                        continue;
                    }

                    tagName = tag.Attributes.GetNamedItem(TYPE_LABEL);
                    if (tagName != null)
                    {
                        tagDetails.type = tagName.Value;
                    }

                    // An XmlException from ParseTagImage becomes a message and drops only this
                    // tag. Exceptions of other types, such as the plain Exception thrown by
                    // MatchFunctions, leave InstantiateChannel.
                    data.tagImages.Add(ParseTagImage(functions, conversionLib, tagDetails, tag));
                }
                catch (XmlException e)
                {
                    if (tagName != null)
                        messages.Add("Could not parse \"" + tagName.Value + "\" tag in channel file. Details: " + e.Message);
                    else
                        messages.Add("Could not parse a tag in channel file. Details: " + e);
                }
            }

            XmlNode commandName;
            // Commands follow the same rule: a name is required, and only an XmlException is
            // turned into a message.
            foreach (XmlNode command in commands)
            {
                commandName = null;
                try
                {
                    commandName = command.Attributes.GetNamedItem(NAME_LABEL);
                    if (commandName == null)
                    {
                        messages.Add("A tag in the channel file did not have a name.");
                        continue;
                    }

                    data.commandImages.Add(ParseCommandImage(functions, conversionLib, commandName.Value, command));
                }
                catch (XmlException e)
                {
                    messages.Add("Could not parse \"" + commandName.Value + "\" tag in channel file. Details: " + e.Message);
                }
            }
        }
        #endregion
        #region Helper Methods
        /// <summary>
        /// Builds ChannelConfig objects from the channel children of the channels element. A
        /// channel is kept only when it has both name and type attributes. Any exception from
        /// LoadChannel drops just that channel: for example, a port of "99999999999" overflows
        /// Int32.Parse, escapes LoadNodes and is swallowed here.
        /// </summary>
        private List<ChannelConfig> LoadChannels(XmlNode parentElement)
        {
            List<ChannelConfig> channels = new List<ChannelConfig>();

            for (XmlNode element = parentElement.FirstChild; element != null; element = element.NextSibling)
            {
                switch (element.Name)
                {
                    case CHANNEL_LABEL:
                        {
                            try
                            {
                                ChannelConfig channel = LoadChannel(element);
                                XmlAttributeCollection attributes = element.Attributes;
                                XmlNode attribute = attributes.GetNamedItem(NAME_LABEL);
                                if (attribute != null)
                                {
                                    channel.Name = attribute.Value;
                                    attribute = attributes.GetNamedItem(TYPE_LABEL);
                                    if (attribute != null)
                                    {
                                        channel.Type = attribute.Value;
                                        channels.Add(channel);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                //Channels that fail to load are skipped
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            return channels;
        }

        /// <summary>
        /// Keeps the last settings and nodes children it sees. It parses them after the scan, so
        /// their order inside the channel does not matter.
        /// </summary>
        private ChannelConfig LoadChannel(XmlNode parentElement)
        {
            XmlNode settingsElement = null;
            XmlNode nodesElement = null;
            ChannelConfig channel = new ChannelConfig();

            for (XmlNode element = parentElement.FirstChild; element != null; element = element.NextSibling)
            {
                switch (element.Name)
                {
                    case SETTINGS_LABEL:
                        {
                            settingsElement = element;
                            break;
                        }
                    case NODES_LABEL:
                        {
                            nodesElement = element;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            if (settingsElement == null)
            {
                // An empty array rather than null, so Save can enumerate Settings without a null
                // check.
                channel.Settings = new string[0];
            }
            else
            {
                channel.Settings = LoadSettings(settingsElement);
            }

            // Without a nodes element, channel.Nodes keeps whatever the ChannelConfig constructor
            // put in it.
            if (nodesElement != null)
            {
                LoadNodes(nodesElement, channel);
            }

            return channel;
        }

        /// <summary>
        /// Returns the text of each arg child in order and ignores any other child; an empty arg
        /// gives "".
        /// </summary>
        private string[] LoadSettings(XmlNode parentElement)
        {
            List<string> settingArgs = new List<string>();

            for (XmlNode element = parentElement.FirstChild; element != null; element = element.NextSibling)
            {
                switch (element.Name)
                {
                    case ARGUMENT_LABEL:
                        {
                            settingArgs.Add(element.InnerText);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            return settingArgs.ToArray();
        }

        /// <summary>
        /// Appends RadioConfig objects to channel.Nodes itself rather than to a copy, and each
        /// radio is constructed with a reference to the channel.
        /// </summary>
        private void LoadNodes(XmlNode parentElement, ChannelConfig channel)
        {
            List<RadioConfig> nodes = channel.Nodes;

            for (XmlNode element = parentElement.FirstChild; element != null; element = element.NextSibling)
            {
                switch (element.Name)
                {
                    case NODE_LABEL:
                        {
                            XmlAttributeCollection attributes = element.Attributes;
                            RadioConfig radio = new RadioConfig(channel);
                            NodeContactInfo contactInfo;
                            XmlNode attribute;

                            // contactInfo is a value assigned field by field, so each field must
                            // be set before the assignment below. The defaults are address 0, port
                            // 0 and null strings, and a node without a name attribute keeps a null
                            // Name.
                            radio.Name = null;
                            contactInfo.address = 0;
                            contactInfo.ip = null;
                            contactInfo.port = 0;
                            contactInfo.community = null;

                            attribute = attributes.GetNamedItem(NAME_LABEL);
                            if (attribute != null)
                            {
                                radio.Name = attribute.Value;
                            }

                            try
                            {
                                attribute = attributes.GetNamedItem(ADDRESS_LABEL);
                                if (attribute != null)
                                {
                                    // Unreadable text falls back to 0. An out-of-range value such
                                    // as "-1" or one above 4294967295 raises OverflowException
                                    // instead, which is not caught here and drops the whole
                                    // channel in LoadChannels.
                                    contactInfo.address = UInt32.Parse(attribute.Value, CultureInfo.GetCultureInfo(DocCultureName).NumberFormat);
                                }
                            }
                            catch (FormatException)
                            {
                                contactInfo.address = 0;
                            }

                            attribute = attributes.GetNamedItem(IP_LABEL);
                            if (attribute != null)
                            {
                                contactInfo.ip = attribute.Value;
                            }

                            try
                            {
                                attribute = attributes.GetNamedItem(PORT_LABEL);
                                if (attribute != null)
                                {
                                    // The port is signed, so "-1" parses here. Save omits negative
                                    // ports, so such a value reloads as 0.
                                    contactInfo.port = Int32.Parse(attribute.Value, CultureInfo.GetCultureInfo(DocCultureName).NumberFormat);
                                }
                            }
                            catch (FormatException)
                            {
                                contactInfo.port = 0;
                            }

                            attribute = attributes.GetNamedItem(COMMUNITY_LABEL);
                            if (attribute != null)
                            {
                                contactInfo.community = attribute.Value;
                            }

                            radio.ContactInfo = contactInfo;
                            // Only the node's first child is passed, so any tags element that is
                            // not the first child is ignored.
                            LoadTags(element.FirstChild, radio.Tags);
                            nodes.Add(radio);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Fills tagList from a tags element. It returns without adding anything when given null or
        /// an element of another name.
        /// </summary>
        private void LoadTags(XmlNode element, List<TagConfig> tagList)
        {
            if (element == null || element.Name != TAGS_LABEL)
            {
                return;
            }

            for (element = element.FirstChild; element != null; element = element.NextSibling)
            {
                switch (element.Name)
                {
                    case TAG_LABEL:
                        {
                            TagConfig tag = new TagConfig();
                            // A tag needs a name to be added; duplicate names are all kept. An
                            // unreadable log value leaves log as the new TagConfig had it.
                            XmlNode attribute = element.Attributes.GetNamedItem(NAME_LABEL);
                            if (attribute != null)
                            {
                                tag.name = attribute.Value;
                                attribute = element.Attributes.GetNamedItem(LOG_LABEL);
                                try
                                {
                                    if (attribute != null)
                                    {
                                        tag.log = bool.Parse(attribute.Value);
                                    }
                                }
                                catch (FormatException)
                                {
                                    //Logging stays disabled for unreadable values
                                }
                                tagList.Add(tag);
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Turns one tag element into a TagImage. An optional value child gives a converted initial
        /// value, and read and write children each give a command argument array and a resolved
        /// function with its argument values.
        /// </summary>
        private TagImage ParseTagImage(Dictionary<string, List<MethodInfo>> libraryFunctions, Dictionary<string, MethodInfo> conversionFunctions, TagConfig tagDetails, XmlNode tag)
        {
            TagImage image;

            // TagImage is assigned field by field, so every field starts null here and anything
            // the element omits stays null.
            image.name = tagDetails.name;
            image.type = tagDetails.type;
            image.value = null;
            image.read = null;
            image.readParams = null;
            image.readCommand = null;
            image.write = null;
            image.writeParams = null;
            image.writeCommand = null;

            for (XmlNode element = tag.FirstChild; element != null; element = element.NextSibling)
            {
                MethodInfo method;
                object [] arguments;
                switch (element.Name)
                {
                    case "value":
                        {
                            XmlNode attribType = element.Attributes.GetNamedItem(TYPE_LABEL);
                            // A missing type or the type "String" keeps the raw text. Any other
                            // type, such as "Int32", looks up "ConvertToInt32" and throws
                            // XmlException when no such method exists.
                            if (attribType != null && attribType.Value != "String")
                            {
                                string methodName = CONVERSION_LABEL + attribType.Value;
                                if (conversionFunctions.TryGetValue(methodName, out method))
                                {
                                    // The static conversion method is invoked with a null target.
                                    // An exception it throws arrives wrapped in
                                    // TargetInvocationException, not XmlException.
                                    image.value = method.Invoke(null, new object[] { element.InnerText });
                                    // This break leaves the switch, so the raw-text assignment
                                    // below is skipped once the converted value is stored.
                                    break;
                                }
                                else
                                {
                                    throw new XmlException("No conversion method found for converting from xml string to type " + attribType.Value + ".");
                                }
                            }
                            image.value = element.InnerText;
                            break;
                        }
                    case "read":
                        {
                            // A read element may carry both a command and a function; a repeated
                            // command or function child overwrites the earlier one.
                            for (XmlNode child = element.FirstChild; child != null; child = child.NextSibling)
                            {
                                switch (child.Name)
                                {
                                    case "command":
                                        {
                                            image.readCommand = ParseCommand(conversionFunctions, child);
                                            break;
                                        }
                                    case "function":
                                        {
                                            // hasValues is true, so the values parsed from the
                                            // parameters element come back in arguments and are
                                            // stored alongside the method.
                                            method = ParseFunction(libraryFunctions, conversionFunctions, child, true, out arguments);
                                            image.read = method;
                                            image.readParams = arguments;
                                            break;
                                        }
                                    default:
                                        {
                                            break;
                                        }
                                }
                            }
                            break;
                        }
                    case "write":
                        {
                            for (XmlNode child = element.FirstChild; child != null; child = child.NextSibling)
                            {
                                switch (child.Name)
                                {
                                    case "command":
                                        {
                                            image.writeCommand = ParseCommand(conversionFunctions, child);
                                            break;
                                        }
                                    case "function":
                                        {
                                            method = ParseFunction(libraryFunctions, conversionFunctions, child, true, out arguments);
                                            image.write = method;
                                            image.writeParams = arguments;
                                            break;
                                        }
                                    default:
                                        {
                                            break;
                                        }
                                }
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            return image;
        }

        /// <summary>
        /// Builds a CommandImage. The send child gives an argument array, and the receive child
        /// gives both its own argument array and an optional response-handling function.
        /// </summary>
        private CommandImage ParseCommandImage(Dictionary<string, List<MethodInfo>> libraryFunctions, Dictionary<string, MethodInfo> conversionFunctions, string commandName, XmlNode element)
        {
            CommandImage image;

            image.name = commandName;
            image.send = null;
            image.receive = null;
            image.receiveParams = null;
            image.receiveFunction = null;

            for (element = element.FirstChild; element != null; element = element.NextSibling)
            {
                object[] arguments = null;
                switch (element.Name)
                {
                    case "send":
                        {
                            image.send = ParseCommand(conversionFunctions, element);
                            break;
                        }
                    case "receive":
                        {
                            // The arg children of receive become image.receive, and the same
                            // element's first function child becomes receiveFunction.
                            image.receive = ParseCommand(conversionFunctions, element);
                            for (XmlNode child = element.FirstChild; child != null; child = child.NextSibling)
                            {
                                if (child.Name == "function")
                                {
                                    image.receiveFunction = ParseFunction(libraryFunctions, conversionFunctions, child, true, out arguments);
                                    image.receiveParams = arguments;
                                    // This break ends the child loop, so only the first function
                                    // child of receive is parsed.
                                    break;
                                }
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            return image;
        }
        /// <summary>
        /// Resolves a function element to one overload. The identifier attribute selects the
        /// candidates by name, the parameters child supplies type names and optionally values, and
        /// the return child's type attribute supplies the return type name. MatchFunctions then
        /// picks the overload whose signature matches those names.
        /// </summary>
        private MethodInfo ParseFunction(Dictionary<string, List<MethodInfo>> libraryFunctions, Dictionary<string, MethodInfo> conversionFunctions, XmlNode functionElement, bool hasValues, out object[] arguments)
        {
            arguments = null;

            // These tables are null when the assembly passed to the loaders was null; in
            // InstantiateChannel the conversion table is also null when no conversion_library
            // element appeared.
            if (libraryFunctions == null)
            {
                throw new XmlException("Invalid type designated for channel!");
            }
            if (conversionFunctions == null)
            {
                throw new XmlException("No conversion library designated for channel type!");
            }

            //Functions to match
            List<MethodInfo> functions;
            List<string> argTypes = new List<string>();
            List<object> argValues = new List<object>();
            XmlNode nextElement;
            XmlNode returnTypeElement = null;

            //Get the function identifier
            nextElement = functionElement.Attributes.GetNamedItem("identifier");
            if (nextElement != null)
            {
                // The identifier must equal a method name exactly, with case, because it is the
                // key of the overload table.
                if (!libraryFunctions.TryGetValue(nextElement.Value, out functions))
                    throw new XmlException("The specified function does not exist!");
            }
            else
            {
                throw new XmlException("A function in the channel configuration is missing an identifier.");
            }

            //Get the function arguments and return type
            nextElement = functionElement.FirstChild;
            for (; nextElement != null; nextElement = nextElement.NextSibling)
            {
                switch (nextElement.Name)
                {
                    case "parameters":
                        {
                            // A repeated parameters element replaces the type and value lists from
                            // the earlier one.
                            ParseParameters(conversionFunctions, out argTypes, out argValues, nextElement, hasValues);
                            break;
                        }
                    case "return":
                        {
                            returnTypeElement = nextElement;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            //Match the function
            if (returnTypeElement == null)
            {
                // Without a return element the expected return type is "Void", which matches
                // methods returning void because typeof(void).Name is "Void".
                if (hasValues)
                {
                    arguments = argValues.ToArray();
                }
                // argTypes holds the type-only parameters as well as the ones with values, so both
                // count toward matching an overload.
                return MatchFunctions("Void", functions, argTypes);
            }
            else
            {
                XmlNode returnType = returnTypeElement.Attributes.GetNamedItem(TYPE_LABEL);
                if (hasValues)
                {
                    arguments = argValues.ToArray();
                }

                // A return element without a type attribute is treated the same as having no
                // return element.
                if (returnType != null)
                    return MatchFunctions(returnType.Value, functions, argTypes);
                else
                    return MatchFunctions("Void", functions, argTypes);
            }
        }

        /// <summary>
        /// Fills the type and value lists from the children of a parameters element, in document
        /// order.
        /// </summary>
        private bool ParseParameters(Dictionary<string, MethodInfo> conversionFunctions, out List<string> types, out List<object> values, XmlNode parameters, bool hasValues)
        {
            List<string> argTypes = new List<string>();
            List<object> argValues = new List<object>();
            types = argTypes;
            values = argValues;

            for (XmlNode child = parameters.FirstChild; child != null; )
            {
                // A child with its own type attribute only declares a type, so types grows while
                // values does not. For example, a type-only "String" child followed by a child
                // holding value type "Int32" with text 5 gives types ["String", "Int32"] and
                // values [5].
                XmlNode typeAttribute = child.Attributes.GetNamedItem(TYPE_LABEL);
                if (typeAttribute != null)
                {
                    argTypes.Add(typeAttribute.Value);
                    child = child.NextSibling;
                    continue;
                }

                object valueArg = null;
                string type = null;
                // When a child holds several typed value or values elements, the last one wins.
                for (XmlNode arg = child.FirstChild; arg != null; arg = arg.NextSibling)
                {
                    // Text or whitespace children have null Attributes and give no type.
                    typeAttribute = arg.Attributes == null ? null : arg.Attributes.GetNamedItem(TYPE_LABEL);
                    if (typeAttribute != null)
                    {
                        type = typeAttribute.Value;
                        switch (arg.Name)
                        {
                            case "value":
                                {
                                    valueArg = GetValue(conversionFunctions, arg, type);
                                    break;
                                }
                            case "values":
                                {
                                    valueArg = GetArrayValues(conversionFunctions, arg, type);
                                    break;
                                }
                            default:
                                {
                                    break;
                                }
                        }
                    }
                }

                // A child whose inner elements carry no type attribute adds nothing to either
                // list.
                if (valueArg != null)
                {
                    argValues.Add(valueArg);
                    argTypes.Add(type);
                }
                child = child.NextSibling;
            }

            types = argTypes;
            values = argValues;
            // The result is always true; callers learn about problems only through exceptions from
            // the value converters.
            return true;
        }
        /// <summary>
        /// Turns the arg children of an element into an argument array, in order. Typed args are
        /// converted and untyped ones stay strings: an arg typed "Byte" holding 7 followed by an
        /// untyped "GET" gives [ConvertToByte("7"), "GET"]. Non-arg children, such as a function,
        /// are skipped.
        /// </summary>
        private object[] ParseCommand(Dictionary<string, MethodInfo> conversionFunctions, XmlNode commandElement)
        {
            List<Object> commandParams = new List<object>();

            for (commandElement = commandElement.FirstChild;
                commandElement != null;
                commandElement = commandElement.NextSibling)
            {
                switch (commandElement.Name)
                {
                    case ARGUMENT_LABEL:
                        {
                            XmlNode attribType = commandElement.Attributes.GetNamedItem(TYPE_LABEL);
                            if (attribType != null)
                            {
                                string methodName = CONVERSION_LABEL + attribType.Value;
                                MethodInfo conMethod;
                                if (conversionFunctions.TryGetValue(methodName, out conMethod))
                                {
                                    commandParams.Add(conMethod.Invoke(null, new object[] { commandElement.InnerText }));
                                }
                                else
                                {
                                    throw new XmlException("No conversion method found for converting from xml string to type " +
                                        attribType.Value + ".");
                                }
                            }
                            else
                            {
                                commandParams.Add(commandElement.InnerText);
                            }
                            break;
                        }
                   default:
                        {
                            break;
                        }
                }
            }
             
            return commandParams.ToArray();
        }
        
        /// <summary>
        /// Builds an object array from a values element. Nested values elements become nested
        /// object arrays, and each value child is converted by its own type attribute; value
        /// children without one are skipped. The type parameter is only forwarded to the nested
        /// calls.
        /// </summary>
        private object[] GetArrayValues(Dictionary<string, MethodInfo> conversionFunctions, XmlNode element, string type)
        {
            XmlNode child = element.FirstChild;
            List<Object> returnArray = new List<object>();
            for (; child != null; child = child.NextSibling)
            {
                switch (child.Name)
                {
                    case "values":
                        {
                            object[] array = GetArrayValues(conversionFunctions, child, type);
                            returnArray.Add(array);
                            break;
                        }
                    case "value":
                        {
                            XmlNode attrib = child.Attributes.GetNamedItem(TYPE_LABEL);
                            if (attrib != null)
                            {
                                returnArray.Add(GetValue(conversionFunctions, child, attrib.Value));
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            return returnArray.ToArray();
        }

        /// <summary>
        /// Converts one element's text by type name after removing square brackets, so "Int32[]"
        /// and "Int32[][]" both look up "ConvertToInt32".
        /// </summary>
        private object GetValue(Dictionary<string, MethodInfo> conversionFunctions, XmlNode element, string type)
        {
            type = type.Replace("[", "");
            type = type.Replace("]", "");

            // The text stays a string when the type is "String", when it starts with '#' or '%',
            // or when it is the literal "null", which is returned as a four-letter string, not a
            // null reference. For any other type, empty text makes the index throw
            // IndexOutOfRangeException.
            if(type != "String" && element.InnerText[0] != '#' && element.InnerText[0] != '%' && element.InnerText != "null")
            {
                string methodName = CONVERSION_LABEL + type;
                MethodInfo conMethod;
                if (conversionFunctions.TryGetValue(methodName, out conMethod))
                {
                    return conMethod.Invoke(null, new object[] { element.InnerText });
                }
                else
                {
                    throw new XmlException("No conversion method found for converting from xml string to type " +
                        type + ".");
                }
            }
            return element.InnerText;
        }

        /// <summary>
        /// Returns the first method in list order whose parameter count, each parameter type's
        /// short Name and return type's Name all equal the given strings. Short names carry no
        /// namespace, so types are written as "Int32" or "String", not "int".
        /// </summary>
        public static MethodInfo MatchFunctions(string returnType, List<MethodInfo> methods, List<string> types)
        {
            bool argTypesMatch;
            ParameterInfo[] parms;
            List<string>.Enumerator e ;
            int j;

            foreach (MethodInfo method in methods)
            {
                parms = method.GetParameters();
                // Only overloads with exactly as many parameters as listed type names are compared
                // further.
                if (parms.Length == types.Count)
                {
                    e = types.GetEnumerator();
                    argTypesMatch = true;
                    j = 0;
                    // The first MoveNext puts the enumerator on the first name. The counts are
                    // equal, so Current stays valid for every pass of the loop; with no
                    // parameters, only the return type is compared.
                    e.MoveNext();
                    for (; j < parms.Length; ++j)
                    {
                        if (e.Current != parms[j].ParameterType.Name)
                        {
                            argTypesMatch = false;
                            break;
                        }
                        e.MoveNext();
                    }
                    // For types ["String", "Int32"] and return type "Boolean", a method bool
                    // X(string, int) matches, while void X(string, int) does not.
                    if (argTypesMatch && returnType == method.ReturnParameter.ParameterType.Name)
                    {
                        return method;
                    }
                }
            }

            // The tables group overloads by name, so methods[0].Name is the shared name of every
            // candidate. Each list is created holding one method, so the index is in range.
            StringBuilder message = new StringBuilder("No function found to match " + methods[0].Name + " with return type " + returnType + " and parameters (");
            e = types.GetEnumerator();
            if (e.MoveNext())
            {
                message.Append(e.Current);
                while (e.MoveNext())
                {
                    message.Append(", " + e.Current);
                }
            }
            message.Append(")");
            // A plain Exception, not an XmlException, so callers that catch only XmlException do
            // not see this failure as a parse error.
            throw new System.Exception(message.ToString());
        }

        /// <summary>
        /// Maps each public static method of every type in the assembly to its bare name, for
        /// invocation with a null target. Dictionary.Add throws ArgumentException on a repeated
        /// name, so overloads or same-named methods in two types make the whole load fail. A null
        /// assembly yields null.
        /// </summary>
        public static Dictionary<string, MethodInfo> LoadLibraryMethods(Assembly library)
        {
            if (library == null)
            {
                return null;
            }

            Dictionary<string, MethodInfo> methodDictionary = new Dictionary<string, MethodInfo>();
            Type[] types = library.GetTypes();

            //Loop through every type in the assembly finding and caching static functions.
            BindingFlags functionFlags = BindingFlags.Public | BindingFlags.Static;
            foreach (Type type in types)
            {
                MethodInfo[] foundMethods = type.GetMethods(functionFlags);
                foreach (MethodInfo method in foundMethods)
                {
                    methodDictionary.Add(method.Name, method);
                }
            }

            return methodDictionary;
        }

        /// <summary>
        /// Groups the public static and instance methods of every type in the assembly by bare
        /// name, across types, so same-named methods of different classes share one candidate list.
        /// A null assembly yields null.
        /// </summary>
        public static Dictionary<string, List<MethodInfo>> LoadOverloadedLibraryMethods(Assembly library)
        {
            if (library == null)
            {
                return null;
            }

            Type[] types = library.GetTypes();

            //Loop through every type in the assembly finding and caching public static and instance functions.
            BindingFlags functionFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
            Dictionary<string, List<MethodInfo>> overloadedMethodsDictionary = new Dictionary<string,List<MethodInfo>>();

            foreach (Type type in types)
            {
                // Including instance methods also brings in public methods that types inherit,
                // such as ToString, so those names are keys as well.
                MethodInfo[] foundMethods = type.GetMethods(functionFlags);

                foreach (MethodInfo method in foundMethods)
                {
                    List<MethodInfo> overloadedMethods;

                    //Check to see if the method name is already in the dictionary
                    if (overloadedMethodsDictionary.TryGetValue(method.Name, out overloadedMethods))
                    {
                        //Need to make sure there are not any duplicates
                        bool methodExists = false;
                        foreach (MethodInfo overloadMethod in overloadedMethods)
                        {
                            // A method already present by MethodInfo.Equals is not added twice, so
                            // a list holds distinct overloads in the order first found.
                            if (method.Equals(overloadMethod))
                            {
                                methodExists = true;
                                break;
                            }
                        }

                        //If the method does not exist, then add it in
                        if (!methodExists)
                        {
                            overloadedMethods.Add(method);
                        }
                    }
                    else
                    {
                        //If the method name is not in, then add in the name and a new Methodinfo list
                        overloadedMethods = new List<MethodInfo>();
                        overloadedMethods.Add(method);
                        overloadedMethodsDictionary.Add(method.Name, overloadedMethods);
                    }
                }
            }

            return overloadedMethodsDictionary;
        }
        #endregion

        #region Class Members
        /// <summary>
        /// The version text read by the most recent Load; null until Load has run.
        /// </summary>
        private string m_version;
        /// <summary>
        /// The qualifier from the last Load that contained a qualifier element, or the default
        /// until then.
        /// </summary>
        private char m_qualifier = DEFAULT_QUALIFIER;
        #endregion
    }
}
