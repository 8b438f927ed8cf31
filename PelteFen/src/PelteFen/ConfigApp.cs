/*
 * Main window of the configuration tool. It keeps a channel, radio and tag model in m_channels and
 * mirrors it in the channel tree and the tag list, editing it either against a connected server or
 * against an in-memory configuration that is saved to a file. ConfigureToServer, read from the
 * connection, picks the path for most edits. In server mode the server call runs first and the
 * local model changes only after it succeeds. In file mode the model changes directly and
 * m_xmlChanged is set, so QuerySaveXML can offer a save. Most handlers fall back to file mode
 * through EnterFileMode on a CommunicationException; it disconnects or offers a save, then clears
 * the model and all three views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.ServiceModel;
using ConfigurationIO;
using RalreTo_Common;
using ZalnoLio;

namespace PelteFen
{
	public partial class ConfigApp : Form, IOPCControlCallback
	{
		/// <summary>
		/// Pairs two dialogs for one channel type: OnAddChannel reads new settings from
		/// connectionDlg, and DisplayChannelProperties edits an existing channel through
		/// propertiesDlg. Entries live in m_channelSettingsDlgs under the channel type string.
		/// </summary>
		internal struct ChannelSettingsDlgs
		{
			public IConnectionSettingsDlg connectionDlg;
			public IPropertiesDlg propertiesDlg;
		}

		/// <summary>
		/// Radio dialogs for one channel type: OnAddRadio uses settingsDlg and
		/// DisplayRadioProperties uses propertiesDlg. Both are looked up in m_radioSettings by the
		/// owning channel's type, not by anything on the radio.
		/// </summary>
		internal struct RadioSettingsDlgs
		{
			public IRadioSettingsDlg settingsDlg;
			public IRadioPropertiesDlg propertiesDlg;
		}

		/// <summary>
		/// A struct, so TryGetValue hands back a copy. The radios dictionary is a reference shared
		/// with the stored entry, so adding or removing radios through a copy changes the model.
		/// Changing data does not, and a changed data value has to be written back into m_channels.
		/// </summary>
		internal struct ChannelDataWithRadios
		{
			public ChannelData data;
			public Dictionary<string, RadioDataWithTags> radios;
		}

		/// <summary>
		/// Also a struct: tags is shared with the stored entry, while a changed data value must be
		/// stored back in the parent channel's radios dictionary. Keys in tags are tag names.
		/// </summary>
		internal struct RadioDataWithTags
		{
			public RadioData data;
			public Dictionary<string, TagConfig> tags;
		}

		/// <summary>
		/// Created in the constructor with this form as its callback target. Its Connected property
		/// is the single source of ConfigureToServer.
		/// </summary>
		ServerConnection m_connection;
		/// <summary>
		/// Keys are channel names and must match the text of the channel's tree node, because
		/// GetSelectedChannel looks channels up by node.Text; a rename has to update both.
		/// </summary>
		Dictionary<String, ChannelDataWithRadios> m_channels = new Dictionary<String, ChannelDataWithRadios>();								// maps channel name to channel data
		private Dictionary<String, ChannelSettingsDlgs> m_channelSettingsDlgs = new Dictionary<String, ChannelSettingsDlgs>();			// maps channel type to corresponding settings dlg
		private Dictionary<String, RadioSettingsDlgs> m_radioSettings = new Dictionary<String, RadioSettingsDlgs>();					// maps channel type to corresponding radio settings dlgs
		/// <summary>
		/// Filled once in the constructor from the channel list file. OnAddTags looks entries up by
		/// a channel's type, and each list is the full tag set offered for radios on that type in
		/// file mode.
		/// </summary>
		private Dictionary<String, List<TagConfig>> m_availableTags = new Dictionary<String, List<TagConfig>>();						// maps radio type to known available tags
		/// <summary>
		/// Null when the log file could not be opened. The same writer is handed to the connection
		/// and to the validate dialog, and it is closed in OnClosing.
		/// </summary>
		private StreamWriter m_eventLog;												// controls file IO for event log
		/// <summary>
		/// Column layout of the tag list. FillTagBox writes these indexes and RemoveTag reads them
		/// back, so they must follow the designer's column order of name then type.
		/// </summary>
		public const int COLUMN_COUNT = 2;
		public const int NAME_INDEX = 0;
		public const int TYPE_INDEX = 1;
		/// <summary>
		/// Set true by NotifyStart and false by NotifyStop. NotifyPause leaves it alone, so a
		/// paused server still counts as running and the menu handlers keep editing locked.
		/// </summary>
		private bool m_serverRunning;

		/// <summary>
		/// When false, the next RefreshEvents fetches the whole log instead of only events after
		/// m_lastUpdate. RefreshEvents sets it true once it has received any event.
		/// </summary>
		private bool m_initialUpdateDone;
		/// <summary>
		/// Time of the last event RefreshEvents received, used as the lower bound of the next
		/// incremental fetch.
		/// </summary>
		private DateTime m_lastUpdate;
		/// <summary>
		/// Running tag total. It is reset to zero whenever the model is rebuilt or cleared, and
		/// adjusted by each add or remove of tags.
		/// </summary>
		private int m_tagCount;

		/// <summary>
		/// TreeNode.Level values: channel nodes sit at the root (0) and radio nodes directly under
		/// them (1). Tags never appear in the tree; they are listed in m_tagBox.
		/// </summary>
		public const int CHANNEL_LEVEL = 0;
		public const int RADIO_LEVEL = 1;
		public const int TAG_LEVEL = 2;

		/// <summary>
		/// Status bar text and tooltips. The *_TIP strings restore the normal tooltips after the
		/// menu handlers have replaced them with STOP_SERVER_TIP while the server runs.
		/// </summary>
		public const string CONFIGURING_SERVER_LABEL = "Configuring to server";
		public const string CONFIGURING_FILE_LABEL = "Configuring to file";
		public const string STOP_SERVER_TIP = "Server must be stopped before modifying configuration.";
		public const string LOAD_CONFIG_TIP = "Loads a configuration file into the server.";
		public const string VALIDATE_TIP = "Brings up dialog for viewing and validating current server configuration.";
		public const string ADD_CHANNEL_TIP = "Add a radio channel to configuration.";
		public const string ADD_RADIO_TIP = "Add a radio to configuration.";
		public const string ADD_TAG_TIP = "Add or remove tags from configuration.";
		public const string REMOVE_ITEM_TIP = "Removes the selected item from the configuration.";
		public const string CLEAR_ALL_TIP = "Removes all items from the configuration.";
		public const string SERVER_SETTINGS_TIP = "Examine or modify various server settings.";
		public const string PROPERTIES_TIP = "View and modify channel or radio properties.";
		/// <summary>
		/// Appended to the executable's folder in the constructor to open the connection log.
		/// </summary>
		public const string LOG_FILE_NAME = "ConnectionLog.dat";

		/// <summary>
		/// Read from the form's resources in the constructor and passed to the about box. The as
		/// cast leaves it null if the resource is not an Image.
		/// </summary>
		private Image m_icon;

		/// <summary>
		/// Reads the channel list and tag lists at startup, and loads and saves .srvcfg
		/// configuration files in OpenXML and SaveXML.
		/// </summary>
		ConfigIO m_xmlConfig;
		/// <summary>
		/// Set by every file-mode edit. SaveXML clears it after a successful save, and
		/// EnterFileMode clears it after offering to save.
		/// </summary>
		bool m_xmlChanged;
		/// <summary>
		/// Starts with the defaults from the constructor. OpenXML replaces it wholesale with the
		/// values read from a file, and SaveXML writes it out along with the channels.
		/// </summary>
		OPCServerSettings m_serverSettings;

		/**
		*	@brief	Default constructor used to create the user interface.
		*	@date	May 21, 2007
		*/
		public ConfigApp()
		{
			// Must run first: the ConfigureToServer setter at the end of the constructor writes to
			// menu items and the status label that InitializeComponent creates.
			InitializeComponent();
			m_xmlConfig = new ConfigIO();
			try
			{
				// Cuts the executable's file name off its path to get its folder, so that
				// a\b\tool.exe becomes a\b. The channel list is then read from the Configuration
				// Files subfolder.
				string path = Application.ExecutablePath;
				int index = path.LastIndexOf(Path.DirectorySeparatorChar);
				path = path.Remove(index);
				Dictionary<string, string> availableChannelTypes = m_xmlConfig.GetAvailableChannels(path + "\\Configuration Files\\Channels.xml");
				// Each pair maps a channel type (Key) to that type's tag file (Value). A failure
				// part way through keeps the types read so far; types without an entry make
				// OnAddTags return in file mode without showing its dialog.
				foreach (KeyValuePair<string, string> pair in availableChannelTypes)
				{
					List<TagConfig> availableTags = m_xmlConfig.GetAvailableTags(pair.Value);
					m_availableTags.Add(pair.Key, availableTags);
				}
			}
			catch (Exception e)
			{
				// Any error in reading the channel or tag files is only reported, and construction
				// goes on with whatever tags were loaded.
				DetailsDialog.Show(e.ToString(), "Configuration Error");
			}

			// File-mode defaults, used until a configuration file is loaded. logRate and
			// maxLogByteSize are not set here.
			m_serverSettings.serverName = "BelveVik OPC Server";
			m_serverSettings.vendorString = "OPC server for presenting BelveVik Radios to clients.";
			m_serverSettings.updateTime = 10000;
			m_serverSettings.offlineUpdateTime = 30000;
			m_serverSettings.qualifier = '.';
			m_serverSettings.logPath = Application.StartupPath;

			// One pair of structs is reused for every type. Dictionary.Add stores a copy of the
			// struct, so reassigning its fields for the next type leaves the entries already added
			// unchanged.
			ChannelSettingsDlgs channelSettingsDlgs = new ChannelSettingsDlgs();
			RadioSettingsDlgs radioSettingsDlgs = new RadioSettingsDlgs();


			// FHE TYPES

			channelSettingsDlgs.connectionDlg = new FHESettingsDlg();
			channelSettingsDlgs.propertiesDlg = new FHEPropertiesDlg();
			radioSettingsDlgs.settingsDlg = new FHERadioPropertiesDlg();
			radioSettingsDlgs.propertiesDlg = new FHERadioPropertiesDlg();
			// A repeated key here would make Add throw out of the constructor, so every type key
			// must be unique.
			m_channelSettingsDlgs.Add("RLX_FHE", channelSettingsDlgs);
			m_radioSettings.Add("RLX_FHE", radioSettingsDlgs);

			// FHS TYPES

			channelSettingsDlgs.connectionDlg = new FHSPropertiesDlg();
			channelSettingsDlgs.propertiesDlg = new FHSPropertiesDlg();
			radioSettingsDlgs.settingsDlg = new IFHSRadioPropertiesDlg();
			radioSettingsDlgs.propertiesDlg = new IFHSRadioPropertiesDlg();
			m_channelSettingsDlgs.Add("RLX_FHS", channelSettingsDlgs);
			m_radioSettings.Add("RLX_FHS", radioSettingsDlgs);

			// IH TYPES
			
			channelSettingsDlgs.connectionDlg = new IHPropertiesDlg();
			channelSettingsDlgs.propertiesDlg = new IHPropertiesDlg();
			radioSettingsDlgs.settingsDlg = new IHRadioPropertiesDlg();
			radioSettingsDlgs.propertiesDlg = new IHRadioPropertiesDlg();
			m_channelSettingsDlgs.Add("RLX_IH", channelSettingsDlgs);
			m_radioSettings.Add("RLX_IH", radioSettingsDlgs);

			// The IH-family types share the same two dialog classes and differ only in the string
			// passed to them. Each type still gets its own dialog instances.
			channelSettingsDlgs.connectionDlg = new IHPropertiesDlg("RLX-IHW");
			channelSettingsDlgs.propertiesDlg = new IHPropertiesDlg("RLX-IHW");
			radioSettingsDlgs.settingsDlg = new IHRadioPropertiesDlg("RLX-IHW");
			radioSettingsDlgs.propertiesDlg = new IHRadioPropertiesDlg("RLX-IHW");
			m_channelSettingsDlgs.Add("RLX_IHW", channelSettingsDlgs);
			m_radioSettings.Add("RLX_IHW", radioSettingsDlgs);

			channelSettingsDlgs.connectionDlg = new IHPropertiesDlg("RLXIB-IHW");
			channelSettingsDlgs.propertiesDlg = new IHPropertiesDlg("RLXIB-IHW");
			radioSettingsDlgs.settingsDlg = new IHRadioPropertiesDlg("RLXIB-IHW");
			radioSettingsDlgs.propertiesDlg = new IHRadioPropertiesDlg("RLXIB-IHW");
			m_channelSettingsDlgs.Add("RLXIB_IHW", channelSettingsDlgs);
			m_radioSettings.Add("RLXIB_IHW", radioSettingsDlgs);

			channelSettingsDlgs.connectionDlg = new IHPropertiesDlg("RLX2-IHA");
			channelSettingsDlgs.propertiesDlg = new IHPropertiesDlg("RLX2-IHA");
			radioSettingsDlgs.settingsDlg = new IHRadioPropertiesDlg("RLX2-IHA");
			radioSettingsDlgs.propertiesDlg = new IHRadioPropertiesDlg("RLX2-IHA");
			m_channelSettingsDlgs.Add("RLX2_IHA", channelSettingsDlgs);
			m_radioSettings.Add("RLX2_IHA", radioSettingsDlgs);

			channelSettingsDlgs.connectionDlg = new IHPropertiesDlg("RLX2-IHG");
			channelSettingsDlgs.propertiesDlg = new IHPropertiesDlg("RLX2-IHG");
			radioSettingsDlgs.settingsDlg = new IHRadioPropertiesDlg("RLX2-IHG");
			radioSettingsDlgs.propertiesDlg = new IHRadioPropertiesDlg("RLX2-IHG");
			m_channelSettingsDlgs.Add("RLX2_IHG", channelSettingsDlgs);
			m_radioSettings.Add("RLX2_IHG", radioSettingsDlgs);

			channelSettingsDlgs.connectionDlg = new IHPropertiesDlg("RLX2-IHNF");
			channelSettingsDlgs.propertiesDlg = new IHPropertiesDlg("RLX2-IHNF");
			radioSettingsDlgs.settingsDlg = new IHRadioPropertiesDlg("RLX2-IHNF");
			radioSettingsDlgs.propertiesDlg = new IHRadioPropertiesDlg("RLX2-IHNF");
			m_channelSettingsDlgs.Add("RLX2_IHNF", channelSettingsDlgs);
			m_radioSettings.Add("RLX2_IHNF", radioSettingsDlgs);

			channelSettingsDlgs.connectionDlg = new IHPropertiesDlg("RLX2-IHW");
			channelSettingsDlgs.propertiesDlg = new IHPropertiesDlg("RLX2-IHW");
			radioSettingsDlgs.settingsDlg = new IHRadioPropertiesDlg("RLX2-IHW");
			radioSettingsDlgs.propertiesDlg = new IHRadioPropertiesDlg("RLX2-IHW");
			m_channelSettingsDlgs.Add("RLX2_IHW", channelSettingsDlgs);
			m_radioSettings.Add("RLX2_IHW", radioSettingsDlgs);

			// IFH TYPES

			channelSettingsDlgs.connectionDlg = new IHPropertiesDlg("RLX-IFHE");
			channelSettingsDlgs.propertiesDlg = new IHPropertiesDlg("RLX-IFHE");
			radioSettingsDlgs.settingsDlg = new IHRadioPropertiesDlg("RLX-IFHE");
			radioSettingsDlgs.propertiesDlg = new IHRadioPropertiesDlg("RLX-IFHE");
			m_channelSettingsDlgs.Add("RLX_IFHE", channelSettingsDlgs);
			m_radioSettings.Add("RLX_IFHE", radioSettingsDlgs);

			// IFHS TYPES

			channelSettingsDlgs.connectionDlg = new FHSPropertiesDlg();
			// This type reuses the same dialog classes as RLX_FHS, with new instances.
			channelSettingsDlgs.propertiesDlg = new FHSPropertiesDlg();
			radioSettingsDlgs.settingsDlg = new IFHSRadioPropertiesDlg();
			radioSettingsDlgs.propertiesDlg = new IFHSRadioPropertiesDlg();
			m_channelSettingsDlgs.Add("RLX_IFHS", channelSettingsDlgs);
			m_radioSettings.Add("RLX_IFHS", radioSettingsDlgs);

			ComponentResourceManager res = new ComponentResourceManager(typeof(ConfigApp));
			m_icon = res.GetObject("ConfigIcon") as Image;
			// The connection exists before the log is opened; the log is attached to it just
			// after.
			m_connection = new ServerConnection(this);
			try
			{
				// The log file sits beside the executable. FileMode.Append creates it if missing
				// and writes after any existing content. Any failure leaves m_eventLog null, and
				// null is then what the connection receives.
				string path = Application.ExecutablePath;
				path = path.Remove(path.LastIndexOf(Path.DirectorySeparatorChar));
				path += '\\' + LOG_FILE_NAME;
				m_eventLog = new StreamWriter(new FileStream(path, FileMode.Append));
			}
			catch (Exception)
			{
				m_eventLog = null;
			}
			m_connection.Log = m_eventLog;
			// The connection is not yet connected, so this only puts the menus and status bar into
			// the file-mode state.
			ConfigureToServer = false;
		}

		/**
		*	@brief	Property used to set the mode of this client application.
		*	@date	May 25, 2007
		*/
		public bool ConfigureToServer
		{
			// The getter reports the connection state, while the setter only updates the menus and
			// status bar. Setting true therefore does not connect; callers set it after Connect
			// succeeds.
			get { return m_connection.Connected; }
			protected set
			{
				if (value == true)
					m_connectedStatus.Text = CONFIGURING_SERVER_LABEL;
				else
					m_connectedStatus.Text = CONFIGURING_FILE_LABEL;

				// Server items are enabled only while connected. The three Configure to File items
				// below are the mirror image, enabled only in file mode.
				m_configureToServerMenu.Checked = value;
				m_CtSDisconnectItem.Enabled = value;
				m_CtSSaveCurrentItem.Enabled = value;
				m_CtSLoadConfigItem.Enabled = value;
				m_CtSSerializeItem.Enabled = value;
				m_CtSControlMenu.Enabled = value;
				m_CtSRunItem.Enabled = value;
				m_CtSPauseItem.Enabled = value;
				m_CtSStopItem.Enabled = value;
				m_CtSValidateItem.Enabled = value;

				m_CtFNewFileItem.Enabled = !value;
				m_CtFSaveFileItem.Enabled = !value;
				m_CtFLoadFileItem.Enabled = !value;
				m_configureToFileMenu.Checked = !value;
			}
		}

		/// <summary>
		/// Asks the server to run. The check marks and m_serverRunning are not touched here; only
		/// NotifyStart changes them.
		/// </summary>
		private void OnStartServer(object sender, EventArgs e)
		{
			if (ConfigureToServer == false)
				return;

			try
			{
				m_connection.Server_Start();
			}
			catch (CommunicationException)
			{
				// A lost connection drops the tool back to file mode, which also clears the
				// displayed configuration.
				EnterFileMode();
			}
			catch (Exception ex)
			{
				// Other errors are shown in full and also end server mode.
				DetailsDialog.Show("An unknown exception occured while trying to start server! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
				EnterFileMode();
			}
		}

		private void OnPauseServer(object sender, EventArgs e)
		{
			if (ConfigureToServer == false)
				return;

			try
			{
				m_connection.Server_Pause();
			}
			catch (CommunicationException)
			{
				EnterFileMode();
			}
			catch (Exception ex)
			{
				DetailsDialog.Show("An unknown exception occured while trying to pause server! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
				EnterFileMode();
			}
		}

		/// <summary>
		/// Unlike start and pause, this handler does not test ConfigureToServer; the setter
		/// disables its menu item in file mode.
		/// </summary>
		private void OnStopServer(object sender, EventArgs e)
		{
			try
			{
				m_connection.Server_Stop();
			}
			catch (CommunicationException)
			{
				EnterFileMode();
			}
			catch (Exception ex)
			{
				DetailsDialog.Show("An unknown exception occured while trying to stop server! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
				EnterFileMode();
			}
		}

		/// <summary>
		/// Only Run is checked. Setting m_serverRunning true is what locks the Edit, View and
		/// context-menu editing items.
		/// </summary>
		public void NotifyStart()
		{
			SetActiveState(m_CtSRunItem);
			SetNormalState(m_CtSPauseItem);
			SetNormalState(m_CtSStopItem);
			m_serverRunning = true;
		}

		/// <summary>
		/// m_serverRunning is left as it was, so a pause that follows a start keeps editing locked.
		/// </summary>
		public void NotifyPause()
		{
			SetNormalState(m_CtSRunItem);
			SetActiveState(m_CtSPauseItem);
			SetNormalState(m_CtSStopItem);
		}

		public void NotifyStop()
		{
			SetNormalState(m_CtSRunItem);
			SetNormalState(m_CtSPauseItem);
			SetActiveState(m_CtSStopItem);
			m_serverRunning = false;
		}

		/// <summary>
		/// EnterFileMode clears the model and all three views and switches the menus to file mode.
		/// </summary>
		public void NotifyDisconnect()
		{
			EnterFileMode();
		}

		/// <summary>
		/// The checked item marks the server state last reported through the Notify methods.
		/// </summary>
		private void SetActiveState(ToolStripMenuItem menuItem)
		{
			menuItem.Checked = true;
		}

		private void SetNormalState(ToolStripMenuItem menuItem)
		{
			menuItem.Checked = false;
		}

		/**
		*	@brief	Handles event that occurs immediately after the main form has appeared onscreen.
		*	@date	June 8, 2007
		*/
		private void OnShown(object sender, EventArgs e)
		{
			// At first show the tool is not connected and m_xmlChanged is false, so this only sets
			// file mode and clears the views, with no save prompt.
			EnterFileMode();
		}

		/**
		*	@brief	Handles event that occurs when user chooses to exit the program.
		*	@date	June 2, 2007
		*/
		private void OnExitMenu(object sender, EventArgs e)
		{
			// Close raises FormClosing, so OnClosing does the save handling.
			this.Close();
		}

		/**
		*	@brief	Handles event that occurs when the application is about to close.
		*	@date	August 29, 2007
		*/
		private void OnClosing(object sender, FormClosingEventArgs e)
		{
			// In server mode the server is asked to persist its configuration. If that fails, the
			// user can still close or can cancel the close.
			if (ConfigureToServer == true)
			{
				try
				{
					m_connection.Server_SaveConfiguration();
				}
				catch (Exception ex)
				{
					DetailsDialog.Show("Server could not serialize configuration. Details: \n" + ex.ToString(), "Failed to Serialize Server");
					if (MessageBox.Show("Would you like to close configuration tool anyway? \nYour current configuration will be lost if it is not serialized!", "Confirm Close", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
					{
						// The tool stays open, so it keeps its connection and log.
						e.Cancel = true;
						return;
					}

				}
			}
			else
			{
				// In file mode the user is offered a save. Answering No, or cancelling the save
				// dialog, still lets the window close.
				QuerySaveXML();
			}

			// Runs in both modes once the close is going ahead, then the log writer is closed if
			// it was opened.
			m_connection.Disconnect();
			if (m_eventLog != null)
				m_eventLog.Close();
		}

		/// <summary>
		/// EnterFileMode runs first so unsaved file edits can be saved before the server's
		/// configuration replaces them. If Connect fails, the tool stays in file mode with an empty
		/// view.
		/// </summary>
		private void OnConnectLocal(object sender, EventArgs e)
		{
			EnterFileMode();
			if (m_connection.Connect())
			{
				// The menus are switched before loading, then the tree is filled from the server,
				// and the event list is emptied and refetched from the start of the server's log.
				ConfigureToServer = true;
				LoadServerConfiguration();
				m_initialUpdateDone = false;
				m_eventViewer.Items.Clear();
				RefreshEvents();
			}
		}

		/// <summary>
		/// Same sequence as OnConnectLocal, using ConnectRemote to reach the server.
		/// </summary>
		private void OnConnectRemote(object sender, EventArgs e)
		{
			EnterFileMode();
			if (m_connection.ConnectRemote())
			{
				ConfigureToServer = true;
				LoadServerConfiguration();
				m_initialUpdateDone = false;
				m_eventViewer.Items.Clear();
				RefreshEvents();
			}
		}

		/// <summary>
		/// A new file is just an emptied model: EnterFileMode offers to save the current one, then
		/// clears everything.
		/// </summary>
		private void OnNewXml(object sender, EventArgs e)
		{
			EnterFileMode();
		}

		/// <summary>
		/// Unsaved changes are offered for saving and the old model is cleared before the open
		/// dialog appears. Cancelling that dialog therefore leaves an empty view.
		/// </summary>
		private void OnOpenXml(object sender, EventArgs e)
		{
			EnterFileMode();
			OpenXML();
		}

		/// <summary>
		/// Shared by the file-mode save and the server-mode Save Current Configuration item. In
		/// server mode m_channels holds the configuration loaded from the server, so that is what
		/// gets written.
		/// </summary>
		private void OnSaveXml(object sender, EventArgs e)
		{
			SaveXML();
		}

		/// <summary>
		/// In server mode OpenXML also clears the server and sends the file's contents to it, hence
		/// the confirmation.
		/// </summary>
		private void OnLoadConfig(object sender, EventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to load a new configuration? Existing configuration will be discarded.", "Confirm Load", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				OpenXML();
			}
		}

		/// <summary>
		/// EnterFileMode disconnects and clears the views; no save prompt is shown while connected.
		/// </summary>
		private void OnDisconnect(object sender, EventArgs e)
		{
			EnterFileMode();
		}

		/// <summary>
		/// Asks the server to persist its configuration. Only a CommunicationException ends server
		/// mode; other errors are shown and the tool stays connected.
		/// </summary>
		private void OnForceSerialize(object sender, EventArgs e)
		{
			try
			{
				m_connection.Server_SaveConfiguration();
			}
			catch (CommunicationException)
			{
				EnterFileMode();
			}
			catch (Exception ex)
			{
				DetailsDialog.Show("An unknown exception occured while trying to start server! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
			}
		}

		/// <summary>
		/// Checks run in order: type chosen, type known, name unused. Only then is the type's
		/// connection dialog shown. The new name becomes both the tree node text and the m_channels
		/// key.
		/// </summary>
		private void OnAddChannel(object sender, EventArgs e)
		{
			AddChannelDlg channelDlg = new AddChannelDlg();
			if (channelDlg.ShowDialog() == DialogResult.OK)
			{
				ChannelSettingsDlgs channelSettingsDlg;
				ChannelData channelData = new ChannelData();
				channelData.name = channelDlg.ChannelName;
				channelData.type = channelDlg.ChannelType;

				// A null type has to be rejected before the dictionary lookup below, as
				// TryGetValue throws ArgumentNullException on a null key.
				if (channelData.type == null)
				{
					DetailsDialog.Show("No type selected for channel!", "Warning");
					return;
				}

				if (m_channelSettingsDlgs.TryGetValue(channelData.type, out channelSettingsDlg) == false)
				{
					DetailsDialog.Show("Bad channel type", "Warning");
					return;
				}

				// The default string comparer is case-sensitive, so names that differ only in case
				// count as different channels.
				if (m_channels.ContainsKey(channelData.name) == true)
				{
					DetailsDialog.Show("Channel name already exists!", "Warning");
					return;
				}

				if (channelSettingsDlg.connectionDlg.ShowDlg() == DialogResult.OK)
				{
					// In server mode the server must accept the channel before anything local
					// changes. On a refusal its error text is shown and the tree and model stay as
					// they were.
					channelData.settings = channelSettingsDlg.connectionDlg.GetSettings();
					if (ConfigureToServer == true)
					{
						try
						{
							string error;
							if (m_connection.Server_AddChannel(channelData, out error) == false)
							{
								DetailsDialog.Show(error, "Warning");
								return;
							}
						}
						catch (CommunicationException)
						{
							EnterFileMode();
							return;
						}
						catch (Exception ex)
						{
							DetailsDialog.Show("An unknown exception occured while trying to create channel! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
							EnterFileMode();
							return;
						}
					}
					else
					{
						m_xmlChanged = true;
					}

					// Reached only after the server accepted the channel, or in file mode. The
					// earlier ContainsKey check keeps the Add below from colliding.
					m_channelView.BeginUpdate();
					m_channelView.Nodes.Add(channelData.name);
					m_channelView.EndUpdate();
					ChannelDataWithRadios data;
					data.data = channelData;
					data.radios = new Dictionary<string, RadioDataWithTags>();
					m_channels.Add(data.data.name, data);
					
				}
			}
		}

		/// <summary>
		/// Adds a radio to the channel of the selected node. The loop climbs to the channel, so a
		/// selected radio node adds a sibling to it; with nothing selected, nothing happens.
		/// </summary>
		private void OnAddRadio(object sender, EventArgs e)
		{
			ChannelDataWithRadios selectedChannel;

			TreeNode selectedTreeNode = m_channelView.SelectedNode;
			while (selectedTreeNode != null && selectedTreeNode.Level > CHANNEL_LEVEL)
				selectedTreeNode = selectedTreeNode.Parent;
			if (selectedTreeNode == null)
				return;

			if (GetSelectedChannel(selectedTreeNode, out selectedChannel) == false)
				return;

			RadioSettingsDlgs radioDlgs;
			// Radio dialogs are looked up by the owning channel's type. A type missing from
			// m_radioSettings is reported rather than thrown.
			if (m_radioSettings.TryGetValue(selectedChannel.data.type, out radioDlgs) == false)
			{
				DetailsDialog.Show(selectedChannel.data.type + " radio type not initialized.");
				return;
			}

			if (radioDlgs.settingsDlg.ShowDlg() == DialogResult.OK)
			{
				RadioData radio = new RadioData();
				radio.channel = selectedChannel.data.name;
				radio.name = radioDlgs.settingsDlg.RadioName;
				// The dialog's contact info type differs from the one RadioData carries, so it is
				// converted field by field.
				radio.contactInfo = ConvertToServiceContactInfo(radioDlgs.settingsDlg.ContactInfo);

				// Names only have to be unique within one channel; two channels may each hold a
				// radio of the same name.
				if (selectedChannel.radios.ContainsKey(radio.name) == true)
				{
					DetailsDialog.Show("A radio with the specified name already exists on this channel.");
					return;
				}

				RadioDataWithTags radioData;
				radioData.data = radio;
				radioData.tags = new Dictionary<string, TagConfig>();

				// As with channels, the server must accept the radio before the tree and model
				// change.
				if (ConfigureToServer == true)
				{
					try
					{
						String error;
						if (m_connection.Server_AddRadio(radio, out error) == false)
						{
							DetailsDialog.Show(error, "Warning");
							return;
						}
					}
					catch (CommunicationException)
					{
						EnterFileMode();
						return;
					}
					catch (Exception ex)
					{
						DetailsDialog.Show("An unknown exception occured while trying to create radio! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
						EnterFileMode();
						return;
					}
				}
				else
				{
					m_xmlChanged = true;
				}
				m_channelView.BeginUpdate();
				selectedTreeNode.Nodes.Add(radio.name);
				m_channelView.EndUpdate();
				
				// selectedChannel is a struct copy, but radios refers to the same dictionary
				// stored in m_channels, so this Add updates the model itself.
				selectedChannel.radios.Add(radioData.data.name, radioData);
			}
		}

		/// <summary>
		/// Opens the add/remove dialog for the selected radio. Available and configured tags come
		/// from the server in server mode, and from m_availableTags and the radio's own tags in
		/// file mode.
		/// </summary>
		private void OnAddTags(object sender, EventArgs e)
		{
			TreeNode selectedTreeNode = m_channelView.SelectedNode;
			if (selectedTreeNode == null)
				return;

			ChannelDataWithRadios selectedChannel;
			RadioDataWithTags selectedRadio;
			// Only a radio node qualifies; a selected channel node makes the handler return.
			if (GetSelectedRadio(selectedTreeNode, out selectedChannel, out selectedRadio) == false)
				return;

			try
			{
				AddTagDlg tagDlg = new AddTagDlg();

				if (ConfigureToServer == true)
				{
					// In server mode the qualifier and both tag lists come from the server, for
					// the radio identified by its channel and name.
					char qualifier = m_connection.Server_GetQualifier();
					tagDlg.Qualifier = qualifier;

					TagData[] availableTags = m_connection.Server_GetAvailableTags(selectedRadio.data.channel, selectedRadio.data.name);
					TagData[] configuredTags = m_connection.Server_GetTags(selectedRadio.data.channel, selectedRadio.data.name);

					tagDlg.AvailableTags = ExtractData(availableTags);
					tagDlg.ConfiguredTags = ExtractData(configuredTags);
				}
				else
				{
					tagDlg.Qualifier = m_serverSettings.qualifier;

					List<TagConfig> allTags;
					// In file mode the offered tags are the type's full list minus those already
					// configured. List.Remove drops the first entry equal to a configured tag
					// under TagConfig's own equality. With no list for the type, the dialog is not
					// shown.
					if (m_availableTags.TryGetValue(selectedChannel.data.type, out allTags) == true)
					{
						List<TagConfig> availableTags = new List<TagConfig>(allTags);
						foreach (TagConfig tag in selectedRadio.tags.Values)
							availableTags.Remove(tag);

						tagDlg.AvailableTags = availableTags.ToArray();

						TagConfig[] configured = new TagConfig[selectedRadio.tags.Count];
						selectedRadio.tags.Values.CopyTo(configured, 0);
						tagDlg.ConfiguredTags = configured;
					}
					else
						return;
				}
				
				// ConfiguredTags on return is the full new set for the radio, not only the
				// changes.
				if (tagDlg.ShowDialog() == DialogResult.OK)
				{
					TagConfig[] modifiedTags = tagDlg.ConfiguredTags;
					// Adjusted by the difference in size; for example, 3 configured tags becoming
					// 5 adds 2.
					m_tagCount += modifiedTags.Length - selectedRadio.tags.Count;

					if (ConfigureToServer == true)
					{
						// Computes the change against the old set. removed starts with every old
						// name, and each new name found there is taken out; names not found go to
						// added. Old {A,B} and new {B,C} give removed {A} and added {C}.
						List<string> added = new List<string>();
						List<string> removed = new List<string>();
						foreach (TagConfig tag in selectedRadio.tags.Values)
						{
							removed.Add(tag.name);
						}

						// The local dictionary is rebuilt to the new set here, before the server
						// calls below run.
						selectedRadio.tags.Clear();
						for (int i = 0; i < modifiedTags.Length; ++i)
						{
							TagConfig config = modifiedTags[i];

							if (removed.Contains(config.name))
							{
								removed.Remove(config.name);
								selectedRadio.tags.Add(config.name, config);
							}
							else
							{
								added.Add(config.name);
								selectedRadio.tags.Add(config.name, config);
							}
						}

						if (added.Count > 0)
						{
							// Every newly added tag is created on the server with logging off.
							// Additions are sent before removals.
							bool[] logFlags = new bool[added.Count];
							Array.Clear(logFlags, 0, logFlags.Length);

							String[] errors;
							if (m_connection.Server_AddTags(selectedRadio.data.channel, selectedRadio.data.name, added.ToArray(), logFlags, out errors) == false)
							{
								StringBuilder error = new StringBuilder();
								foreach (String str in errors)
									error.AppendLine(str);
								DetailsDialog.Show("Could not create tags on server. Details: \n" + error.ToString());
								return;
							}
						}

						if (removed.Count > 0)
						{
							if (m_connection.Server_RemoveTags(selectedRadio.data.channel, selectedRadio.data.name, removed.ToArray()) == false)
							{
								DetailsDialog.Show("Could not remove tags from server.");
								return;
							}
						}
					}
					else
					{
						// In file mode the radio's tags are simply replaced with the dialog's set.
						m_xmlChanged = true;
						selectedRadio.tags.Clear();
						foreach (TagConfig tag in modifiedTags)
						{
							selectedRadio.tags.Add(tag.name, tag);
						}
					}

					// The list shows the tags in the order the dialog returned them.
					FillTagBox(modifiedTags);
				}
			}
			catch (CommunicationException)
			{
				// Covers the server calls above, including the qualifier and tag fetches.
				EnterFileMode();
			}
			catch (Exception ex)
			{
				DetailsDialog.Show("An unknown exception occured while trying to add/remove tags! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
				EnterFileMode();
			}
		}

		/// <summary>
		/// Shared by the View menu, the channel context menu and the event list's View Details
		/// item. The control that has focus decides what is shown.
		/// </summary>
		private void OnDisplayProperties(object sender, EventArgs e)
		{
			if (m_channelView.Focused == true)
			{
				TreeNode selectedTreeNode = m_channelView.SelectedNode;
				if (selectedTreeNode == null)
					return;

				// Channel and radio nodes each have their own dialog; any other level does
				// nothing.
				switch (selectedTreeNode.Level)
				{
					case CHANNEL_LEVEL:
						DisplayChannelProperties(selectedTreeNode);
						break;
					case RADIO_LEVEL:
						DisplayRadioProperties(selectedTreeNode);
						break;
				}

			}
			
			else if (m_eventViewer.Focused == true)
			{
				// Event details are shown when the event list has focus instead of the tree.
				OnViewDetails(sender, e);
			}
		}

		/// <summary>
		/// A selected tree node is required even for tag removal, because RemoveTag needs the radio
		/// whose tags are listed.
		/// </summary>
		private void OnRemoveItem(object sender, EventArgs e)
		{
			TreeNode selectedTreeNode = m_channelView.SelectedNode;
			if (selectedTreeNode == null)
				return;

			if (m_channelView.Focused == true)
			{
				RemoveChannelRadio(selectedTreeNode);
			}
			
			else if (m_tagBox.Focused == true)
			{
				RemoveTag(selectedTreeNode);
			}

			// find out which component has focus
			// if channel view, call channel/radio remove
			// if taglist, call tag removal
		}

		/// <summary>
		/// Context-menu path: acts on the tree selection whatever control has focus.
		/// </summary>
		private void OnRemoveChannelRadio(object sender, EventArgs e)
		{
			TreeNode selectedTreeNode = m_channelView.SelectedNode;
			if (selectedTreeNode == null)
				return;
			RemoveChannelRadio(selectedTreeNode);
		}

		private void OnRemoveTag(object sender, EventArgs e)
		{
			TreeNode selectedTreeNode = m_channelView.SelectedNode;
			if (selectedTreeNode == null)
				return;
			RemoveTag(selectedTreeNode);
		}

		/// <summary>
		/// Clears the whole configuration after confirmation. In server mode each channel is
		/// removed on the server, one at a time, before the local model is emptied.
		/// </summary>
		private void OnClearAll(object sender, EventArgs e)
		{
			if (MessageBox.Show("Are you sure you want to clear your current configuration?", "Confirm Clear All", MessageBoxButtons.YesNo) != DialogResult.Yes)
				return;

			if (ConfigureToServer == true)
			{
				try
				{
					// On an exception the loop stops and the local model is left untouched. A
					// CommunicationException still ends in file mode, which clears it.
					foreach (ChannelDataWithRadios channel in m_channels.Values)
					{
						m_connection.Server_RemoveChannel(channel.data.name);
					}
				}
				catch (CommunicationException)
				{
					EnterFileMode();
					return;
				}
				catch (Exception ex)
				{
					DetailsDialog.Show("An unknown exception occured while trying to clear server configuration! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
					return;
				}
			}
			else
			{
				m_xmlChanged = true;
			}

			// The tree and list are cleared along with the model, so no node is left pointing at a
			// removed channel.
			m_channels.Clear();
			m_channelView.BeginUpdate();
			m_channelView.Nodes.Clear();
			m_channelView.EndUpdate();
			m_tagBox.BeginUpdate();
			m_tagBox.Items.Clear();
			m_tagBox.EndUpdate();
		}

		/// <summary>
		/// Reached from View &gt; Refresh and from F5 in server mode. The selection is cleared
		/// first so the tag list is not refilled for a node the reload is about to replace.
		/// </summary>
		private void OnRefresh(object sender, EventArgs e)
		{
			// After the configuration reloads, the event list is updated with events newer than
			// the last fetch.
			m_channelView.SelectedNode = null;
			m_tagBox.Items.Clear();
			m_tagBox.Update();
			try
			{
				LoadServerConfiguration();
			}
			catch (CommunicationException)
			{
				EnterFileMode();
				return;
			}
			catch (Exception ex)
			{
				DetailsDialog.Show("An unknown exception occured while trying to load server configuration! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
				EnterFileMode();
				return;
			}
			RefreshEvents();
		}

		/// <summary>
		/// Same reload as OnRefresh without the event update; used by the channel and tag context
		/// menus.
		/// </summary>
		private void OnRefreshConfig(object sender, EventArgs e)
		{
			m_channelView.SelectedNode = null;
			m_tagBox.Items.Clear();
			m_tagBox.Update();
			try
			{
				LoadServerConfiguration();
			}
			catch (CommunicationException)
			{
				EnterFileMode();
			}
			catch (Exception ex)
			{
				DetailsDialog.Show("An unknown exception occured while trying to load server configuration! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
				EnterFileMode();
			}
		}

		private void OnRefreshEvents(object sender, EventArgs e)
		{
			RefreshEvents();
		}

		/// <summary>
		/// In server mode the name and both refresh rates are read from the server into
		/// m_serverSettings before the dialog opens. Only RefreshRate is read back from the dialog
		/// afterward.
		/// </summary>
		private void OnShowSettingsDlg(object sender, EventArgs e)
		{
			SettingsDlg settingsDlg = new SettingsDlg();

			string serverName = m_serverSettings.serverName;
			if (ConfigureToServer == true)
			{
				try
				{
					serverName = m_connection.Server_GetServerName();
					m_serverSettings.updateTime = m_connection.Server_GetRefreshRate();
					m_serverSettings.offlineUpdateTime = m_connection.Server_GetOfflineRefreshRate();
				}
				catch (CommunicationException cex)
				{
					DetailsDialog.Show("Failed to communicate to the server. Details: " + cex.Message, "Connection Failed");
					EnterFileMode();
					return;
				}
				catch (Exception ex)
				{
					DetailsDialog.Show("An unknown exception occured while trying to get server name! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
					EnterFileMode();
					return;
				}
			}

			settingsDlg.ServerName = serverName;
			settingsDlg.RefreshRate = m_serverSettings.updateTime;

			if (settingsDlg.ShowDialog() == DialogResult.OK)
			{
				// Nothing is sent or marked changed unless the rate actually differs from the
				// stored one.
				if (m_serverSettings.updateTime != settingsDlg.RefreshRate)
				{
					m_serverSettings.updateTime = settingsDlg.RefreshRate;
					if (ConfigureToServer == true)
					{
						try
						{
							m_connection.Server_ChangeRefreshRate(settingsDlg.RefreshRate);
						}
						catch (CommunicationException)
						{
							EnterFileMode();
							return;
						}
						catch (Exception ex)
						{
							DetailsDialog.Show("An unknown exception occured while trying to update refresh rate! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
							EnterFileMode();
							return;
						}
					}
					else
					{
						m_xmlChanged = true;
					}
				}
			}

		}

		/// <summary>
		/// Opens one details dialog per selected event, in selection order.
		/// </summary>
		private void OnViewDetails(object sender, EventArgs e)
		{
			ListView.SelectedListViewItemCollection selectedItems = m_eventViewer.SelectedItems;
			foreach (ListViewItem item in selectedItems)
			{
				// The index must match the column order RefreshEvents writes into each row.
				String details = item.SubItems[(int)EventViewerColumns.DETAILS].Text;
				DetailsDialog.Show(details);
			}
		}

		/// <summary>
		/// Works only while connected. The dialog shares the connection and log, and validation is
		/// offered only while m_serverRunning is false.
		/// </summary>
		private void OnValidate(object sender, EventArgs e)
		{
			if (ConfigureToServer == false)
				return;

			ViewConfigDlg configDlg = new ViewConfigDlg(m_connection);
			configDlg.Log = m_eventLog;
			configDlg.EnableValidate = !m_serverRunning;
			configDlg.ShowDialog();
		}

		/// <summary>
		/// After the server clears its log, the list is emptied and refetched from the beginning,
		/// so it shows only events logged since the clear.
		/// </summary>
		private void OnClearEventLog(object sender, EventArgs e)
		{
			if (MessageBox.Show("Really clear event log?", "Confirm Clear", MessageBoxButtons.YesNo) != DialogResult.Yes)
				return;

			try
			{
				m_connection.Server_ClearEvents();
				m_initialUpdateDone = false;
				m_eventViewer.Items.Clear();
				RefreshEvents();
			}
			catch (CommunicationException)
			{
				EnterFileMode();
			}
			catch (Exception ex)
			{
				DetailsDialog.Show("An unknown exception occured while trying to clear event log! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
				EnterFileMode();
			}
		}

		/// <summary>
		/// Fills the about box from the application's product name and version plus fixed text,
		/// using the icon loaded in the constructor.
		/// </summary>
		private void OnAbout(object sender, EventArgs e)
		{
			VeldeLor.VeldeLor_AboutData settings = new VeldeLor.VeldeLor_AboutData();
			settings.appName = Application.ProductName;
			settings.appVersion1 = "Version : " + Application.ProductVersion;
			settings.appVersion2 = "Windows Vista, Windows Server 2003-SP1";
			settings.appVersion3 = "Windows 7";
			settings.beta = false;
			settings.image = m_icon;
			settings.isImage = true;

			VeldeLor.AboutBox about = new VeldeLor.AboutBox();
			about.Settings = settings;
			about.ShowDialog();
		}

		/// <summary>
		/// The tag list follows the tree selection: a radio node lists its tags, and anything else
		/// empties the list.
		/// </summary>
		private void OnSelectionChanged(object sender, TreeViewEventArgs e)
		{
			RadioDataWithTags radioData;
			TreeNode selectedTreeNode = m_channelView.SelectedNode;
			// Copied out of the dictionary because FillTagBox takes an array.
			if (GetSelectedRadio(selectedTreeNode, out radioData) == true)
			{
				// populate tag box based on selected radio
				TagConfig[] tags = new TagConfig[radioData.tags.Count];
				radioData.tags.Values.CopyTo(tags, 0);
				FillTagBox(tags);
			}

			else
			{
				m_tagBox.Items.Clear();
				m_tagBox.Update();
			}
		}

		/// <summary>
		/// Edits logging options. The dialog starts from the server's values in server mode, or
		/// from m_serverSettings in file mode, and gets the live m_channels dictionary to choose
		/// tags from.
		/// </summary>
		private void OnEditDataLogging(object sender, EventArgs e)
		{
			LogOptionsDlg dlg = new LogOptionsDlg();
			try
			{
				string path;
				if (ConfigureToServer == true)
				{
					dlg.Qualifier = m_connection.Server_GetQualifier();
					dlg.LogRate = m_connection.Server_GetLogRate();
					path = m_connection.Server_GetLogPath();
					if (path == null)
						path = m_serverSettings.logPath;
					// Drops the last path segment to get the dialog's starting folder. For
					// example, C:\Tool becomes C:. A path with no separator makes Remove throw,
					// which ends in the general catch below.
					path = path.Remove(path.LastIndexOf(Path.DirectorySeparatorChar));
					dlg.DefaultPath = path;

				}
				else
				{
					// File mode reads the stored settings. As in the server branch, the path is
					// cut at its last separator; with the default of the startup folder, the
					// dialog starts one level above it.
					dlg.Qualifier = m_serverSettings.qualifier;
					dlg.LogRate = m_serverSettings.logRate;
					path = m_serverSettings.logPath;
					path = path.Remove(path.LastIndexOf(Path.DirectorySeparatorChar));
					dlg.DefaultPath = path;
				}
				// The dictionary itself is handed over, not a copy.
				dlg.Channels = m_channels;
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					ChannelDataWithRadios channel;
					RadioDataWithTags radio;
					TagConfig tag;
					// Each entry names a tag by channel, radio and tag name; entries that no
					// longer match the model are skipped.
					foreach (NameStrings tagPosition in dlg.ModifiedTags)
					{
						if (m_channels.TryGetValue(tagPosition.channelName, out channel) == true)
						{
							if (channel.radios.TryGetValue(tagPosition.radioName, out radio) == true)
							{
								if (radio.tags.TryGetValue(tagPosition.itemName, out tag) == true)
								{
									// The flag is inverted rather than set, so each entry of
									// ModifiedTags means the tag's logging state flipped.
									tag.log = !tag.log;
									if (ConfigureToServer == true)
									{
										// update server
										TagData tagData = new TagData();
										tagData.name = tagPosition.itemName;
										tagData.radio = tagPosition.radioName;
										tagData.channel = tagPosition.channelName;
										tagData.type = tag.type;
										tagData.log = tag.log;
										m_connection.Server_SetLogTag(tagData);
									}
									// Removing and re-adding under the same name stores the
									// updated tag value in the radio's shared tags dictionary.
									radio.tags.Remove(tagPosition.itemName);
									radio.tags.Add(tagPosition.itemName, tag);
								}
							}
						}
					}
					// Path and rate go to the server only when they differ from m_serverSettings.
					// Both are stored locally afterward in either mode.
					if (ConfigureToServer == true)
					{
						if (m_serverSettings.logPath != dlg.LogPath)
							m_connection.Server_SetLogPath(dlg.LogPath);
						if (m_serverSettings.logRate != dlg.LogRate)
							m_connection.Server_SetLogRate(dlg.LogRate);
					}
					m_serverSettings.logPath = dlg.LogPath;
					m_serverSettings.logRate = dlg.LogRate;
				}
			}
			catch (CommunicationException)
			{
				EnterFileMode();
			}
			catch (Exception ex)
			{
				DetailsDialog.Show("An unknown exception occured while trying to add/remove tags! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
				EnterFileMode();
			}
		}

		/// <summary>
		/// KeyPreview is on for the form, so F5 reaches here whatever control has focus. It
		/// refreshes only in server mode.
		/// </summary>
		private void OnKeyDownInApp(Object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.F5:
					if (ConfigureToServer == true)
						OnRefresh(sender, e);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Delete removes the selected channel or radio after a confirmation. Handled stops the key
		/// from being processed further by the tree.
		/// </summary>
		private void OnKeyDownInTreeView(object sender, KeyEventArgs e)
		{
			e.SuppressKeyPress = false;
			switch (e.KeyCode)
			{
				case Keys.Delete:
					e.Handled = true;
					RemoveChannelRadio(m_channelView.SelectedNode);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Delete removes the tags selected in the list from the radio selected in the tree.
		/// </summary>
		private void OnKeyDownInTagBox(object sender, KeyEventArgs e)
		{
			e.SuppressKeyPress = false;
			switch (e.KeyCode)
			{
				case Keys.Delete:
					e.Handled = true;
					RemoveTag(m_channelView.SelectedNode);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Enter opens the details of each selected event.
		/// </summary>
		private void OnKeyDownInEventViewer(object sender, KeyEventArgs e)
		{
			e.SuppressKeyPress = false;
			switch (e.KeyCode)
			{
				case Keys.Return:
					e.Handled = true;
					OnViewDetails(sender, e);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Any button focuses the tree, so Properties and Remove act on it. A right click rebuilds
		/// the context menu from the server state and the node under the pointer.
		/// </summary>
		private void OnClickChannelView(object sender, MouseEventArgs e)
		{
			Point screen = m_channelView.PointToScreen(e.Location);
			m_channelView.Select();

			if (e.Button == MouseButtons.Right)
			{
				// Refresh needs a server, so it is only enabled while connected.
				m_chrdRefreshContextMenu.Enabled = ConfigureToServer;

				// While the server runs or is paused, editing items stay visible but are disabled,
				// with a tooltip explaining why.
				if (ConfigureToServer == true && m_serverRunning == true)
				{
					m_addChannelContextMenu.Enabled = false;
					m_addRadioContextMenu.Enabled = false;
					m_propertiesContextMenu.Enabled = false;
					m_removeChRdContextMenu.Enabled = false;
					m_addTagContextMenu.Enabled = false;
					m_addChannelContextMenu.ToolTipText = STOP_SERVER_TIP;
					m_addRadioContextMenu.ToolTipText = STOP_SERVER_TIP;
					m_propertiesContextMenu.ToolTipText = STOP_SERVER_TIP;
					m_removeChRdContextMenu.ToolTipText = STOP_SERVER_TIP;
					m_addTagContextMenu.ToolTipText = STOP_SERVER_TIP;
				}
				else
				{
					m_addChannelContextMenu.Enabled = true;
					m_addRadioContextMenu.Enabled = true;
					m_propertiesContextMenu.Enabled = true;
					m_removeChRdContextMenu.Enabled = true;
					m_addTagContextMenu.Enabled = true;
					m_addChannelContextMenu.ToolTipText = ADD_CHANNEL_TIP;
					m_addRadioContextMenu.ToolTipText = ADD_RADIO_TIP;
					m_propertiesContextMenu.ToolTipText = PROPERTIES_TIP;
					m_removeChRdContextMenu.ToolTipText = REMOVE_ITEM_TIP;
					m_addTagContextMenu.ToolTipText = ADD_TAG_TIP;
				}

				// The node under the pointer becomes the selection, so the menu handlers act on
				// the node that was right-clicked rather than the one selected before.
				TreeViewHitTestInfo selectedNode = m_channelView.HitTest(e.Location);
				ToolStripItem[] items = null;
				if (selectedNode.Node != null)
				{
					m_channelView.BeginUpdate();
					m_channelView.SelectedNode = selectedNode.Node;
					m_channelView.EndUpdate();
					// Radio nodes add the Add/Remove Tags item, and channel nodes get the rest
					// without it. Clicking empty space offers only Refresh and Add Channel.
					if (selectedNode.Node.Level == RADIO_LEVEL)
						items = new ToolStripItem[] { m_chrdRefreshContextMenu, m_channelContextMenuSep1, m_addChannelContextMenu, m_addRadioContextMenu, m_addTagContextMenu, m_channelContextMenuSep2, m_propertiesContextMenu, m_removeChRdContextMenu };
					else
						items = new ToolStripItem[] { m_chrdRefreshContextMenu, m_channelContextMenuSep1, m_addChannelContextMenu, m_addRadioContextMenu, m_channelContextMenuSep2, m_removeChRdContextMenu, m_propertiesContextMenu };
				}
				else
				{
					items = new ToolStripItem[] { m_chrdRefreshContextMenu, m_channelContextMenuSep1, m_addChannelContextMenu };
				}

				// The menu is rebuilt from the chosen items each time and shown at the screen
				// point of the click.
				ShowContextMenu(m_channelViewMenu, items, screen);
			}
		}

		/// <summary>
		/// Right-clicking the tag list shows a menu only when a radio is selected in the tree. A
		/// right click on an item first updates the list's selection the way a left click would.
		/// </summary>
		private void OnClickTagBox(object sender, MouseEventArgs e)
		{
			Point screen = m_tagBox.PointToScreen(e.Location);
			m_tagBox.Select();

			if (e.Button == MouseButtons.Right)
			{
				TreeNode selectedTreeNode = m_channelView.SelectedNode;
				ChannelDataWithRadios selectedChannel;
				RadioDataWithTags selectedRadio;
				ToolStripItem[] items = null;

				if (selectedTreeNode != null && GetSelectedRadio(selectedTreeNode, out selectedChannel, out selectedRadio) == true)
				{
					List<ToolStripItem> menuItems = new List<ToolStripItem>();
					menuItems.Add(m_addTagContextMenu);

					ListViewHitTestInfo info = m_tagBox.HitTest(e.Location);
					if (info.Item != null)
					{
						menuItems.Add(m_removeTagContextMenu);
						m_tagBox.BeginUpdate();
						// Shift selects the range between the focused item and the clicked one.
						// With focus at index 5 and a click at 2, indexes 2 to 4 are added to 5;
						// with focus at 2 and a click at 5, indexes 2 to 5 are selected.
						if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
						{
							foreach (ListViewItem item in m_tagBox.Items)
								item.Selected = false;
							m_tagBox.FocusedItem.Selected = true;
							if (m_tagBox.FocusedItem.Index > info.Item.Index)
							{
								for (int i = info.Item.Index; i < m_tagBox.FocusedItem.Index; ++i)
									m_tagBox.Items[i].Selected = true;
							}
							else
							{
								for (int i = m_tagBox.FocusedItem.Index; i <= info.Item.Index; ++i)
									m_tagBox.Items[i].Selected = true;
							}
						}
						else if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
						{
							// Control adds the clicked item and keeps the existing selection.
							info.Item.Selected = true;
						}
						else
						{
							// A plain right click replaces the selection with the clicked item.
							ListView.SelectedListViewItemCollection selected = m_tagBox.SelectedItems;
							foreach (ListViewItem item in selected)
								item.Selected = false;
							info.Item.Selected = true;
						}
						m_tagBox.EndUpdate();
					}
					items = menuItems.ToArray();
				}
				else
				{
					// With no radio selected there are no tags to act on, so no menu is shown.
					return;
				}

				ShowContextMenu(m_tagBoxMenu, items, screen);
			}
		}

		/// <summary>
		/// Right-clicking an event selects only that event and offers its details. Refresh and
		/// Clear are always offered, but are enabled only while connected.
		/// </summary>
		private void OnClickEventViewer(object sender, MouseEventArgs e)
		{
			Point screen = m_eventViewer.PointToScreen(e.Location);
			m_eventViewer.Select();

			if (e.Button == MouseButtons.Right)
			{
				m_refreshContextMenu.Enabled = ConfigureToServer;
				m_clearContextMenu.Enabled = ConfigureToServer;

				ListViewHitTestInfo selectedItem = m_eventViewer.HitTest(e.Location);
				ToolStripItem[] items = null;
				if (selectedItem.Item != null)
				{
					items = new ToolStripItem[] { m_detailsContextMenu, m_eventContextMenuSep, m_refreshContextMenu, m_clearContextMenu };
					m_eventViewer.BeginUpdate();
					foreach (ListViewItem item in m_eventViewer.SelectedItems)
						item.Selected = false;
					selectedItem.Item.Selected = true;
					m_eventViewer.EndUpdate();
				}
				else
				{
					items = new ToolStripItem[] { m_refreshContextMenu, m_clearContextMenu };
				}

				ShowContextMenu(m_eventViewerMenu, items, screen);
			}
		}

		/// <summary>
		/// Rebuilds m_channels and the tree from the server: first the channels, then each
		/// channel's radios, then each radio's tags. If the server returns no channel array, the
		/// existing tree and model are kept.
		/// </summary>
		private void LoadServerConfiguration()
		{
			ZalnoLio.ChannelData[] channels = m_connection.Server_GetChannels();
			// Reset before the null check, then recounted from the tags actually loaded.
			m_tagCount = 0;
			if (channels != null)
			{
				m_channelView.BeginUpdate();
				TreeNodeCollection channelNodes = m_channelView.Nodes;
				// Cleared only once a channel list has arrived, so the model and tree are replaced
				// together.
				channelNodes.Clear();
				m_channels.Clear();
				for (int i = 0; i < channels.Length; ++i)
				{
					ChannelDataWithRadios channelData;
					channelData.data = channels[i];
					channelData.radios = new Dictionary<string, RadioDataWithTags>();
					channelNodes.Add(channels[i].name);

					// A null radio array leaves that channel without radio nodes.
					ZalnoLio.RadioData[] radios = m_connection.Server_GetRadios(channels[i].name);
					if (radios != null)
					{
						// Index i is valid because the collection was emptied above and nodes are
						// added in the same order as the array.
						TreeNodeCollection radioNodes = channelNodes[i].Nodes;
						radioNodes.Clear();
						for (int j = 0; j < radios.Length; ++j)
						{
							RadioDataWithTags radioData;
							radioData.data = radios[j];

							ZalnoLio.TagData[] tags = m_connection.Server_GetTags(channels[i].name, radios[j].name);
							TagConfig[] configs = ExtractData(tags);

							radioData.tags = new Dictionary<string, TagConfig>();
							foreach (TagConfig config in configs)
								radioData.tags.Add(config.name, config);

							m_tagCount += radioData.tags.Count;
							// The tag list is emptied because any tags it showed belonged to a
							// node that no longer exists.
							m_tagBox.BeginUpdate();
							m_tagBox.Items.Clear();
							m_tagBox.EndUpdate();

							channelData.radios.Add(radios[j].name, radioData);
							radioNodes.Add(radios[j].name);
						}
					}
					m_channels.Add(channelData.data.name, channelData);
				}
				m_channelView.EndUpdate();
			}
		}

		/// <summary>
		/// Leaves server mode, or restarts file mode. While connected it disconnects without a save
		/// prompt; in file mode it offers to save and then marks the model clean. The menus and all
		/// views are reset in both cases.
		/// </summary>
		private void EnterFileMode()
		{
			if (ConfigureToServer)
			{
				m_connection.Disconnect();
			}
			else
			{
				// Whether the user saves or not, the model is treated as clean, because it is
				// cleared right after.
				QuerySaveXML();
				m_xmlChanged = false;
			}

			ConfigureToServer = false;

			// Also empties the event list and resets m_initialUpdateDone, so the next connection
			// fetches its whole event log.
			ClearConfiguration();
		}

		/// <summary>
		/// Prompts only in file mode with unsaved changes. There is no cancel option, so No
		/// discards the changes.
		/// </summary>
		private void QuerySaveXML()
		{
			if (ConfigureToServer == false && m_xmlChanged == true)
			{
				if (MessageBox.Show("Save current configuration?", "Save Changes", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					SaveXML();
			}
		}

		/// <summary>
		/// Writes the model and m_serverSettings to a .srvcfg file chosen by the user. Cancelling
		/// the dialog leaves m_xmlChanged as it was.
		/// </summary>
		private void SaveXML()
		{
			SaveFileDialog saveDlg = new SaveFileDialog();
			saveDlg.AddExtension = true;
			saveDlg.DefaultExt = ".srvcfg";
			saveDlg.DereferenceLinks = true;
			saveDlg.Filter = "Server configuration files (*.srvcfg)|*.srvcfg";
			saveDlg.InitialDirectory = Application.StartupPath;
			saveDlg.Title = "Save Configuration";
			if (saveDlg.ShowDialog() == DialogResult.OK)
			{
				List<ConfigurationIO.ChannelConfig> channels = new List<ConfigurationIO.ChannelConfig>();
				foreach (ChannelDataWithRadios channel in m_channels.Values)
				{
					ConfigurationIO.ChannelConfig channelConfig = new ConfigurationIO.ChannelConfig();
					channelConfig.Name = channel.data.name;
					channelConfig.Type = channel.data.type;
					channelConfig.Settings = channel.data.settings;
					foreach (RadioDataWithTags radio in channel.radios.Values)
					{
						ConfigurationIO.RadioConfig radioConfig = new ConfigurationIO.RadioConfig();
						// Each radio records its parent channel and carries its contact info,
						// converted back to the file's type, and its tags in dictionary order.
						radioConfig.Parent = channelConfig;
						radioConfig.Name = radio.data.name;
						radioConfig.ContactInfo = ConvertToContactInfo(radio.data.contactInfo);
						radioConfig.Tags.AddRange(radio.tags.Values);
						channelConfig.Nodes.Add(radioConfig);
					}
					channels.Add(channelConfig);
				}
				// m_xmlChanged is cleared only after Save returns; an exception thrown by Save
				// propagates to the handler that called it.
				m_xmlConfig.Save(saveDlg.FileName, m_serverSettings, channels);
				m_xmlChanged = false;
			}
		}

		/// <summary>
		/// Loads a .srvcfg file into the model, and in server mode into the server too. Returns
		/// true once loading finishes and false if the dialog is cancelled or loading fails.
		/// </summary>
		private bool OpenXML()
		{
			OpenFileDialog openDlg = new OpenFileDialog();
			openDlg.AddExtension = true;
			openDlg.CheckFileExists = true;
			openDlg.DefaultExt = ".srvcfg";
			openDlg.DereferenceLinks = true;
			openDlg.Filter = "Server configuration files (*.srvcfg)|*.srvcfg";
			openDlg.FilterIndex = 0;
			openDlg.InitialDirectory = Application.StartupPath;
			openDlg.Multiselect = false;
			openDlg.Title = "Select Configuration";

			String warning;

			if (openDlg.ShowDialog() == DialogResult.OK)
			{
				List<ConfigurationIO.ChannelConfig> channelConfigs = null;
				try
				{
					LoadResultsDlg dlgResults = new LoadResultsDlg();
					// The out parameter replaces m_serverSettings with the file's values, so file
					// mode and later saves use them.
					channelConfigs = m_xmlConfig.Load(openDlg.FileName, out m_serverSettings, out warning);
					// In server mode the server's configuration must be cleared first; it refuses
					// while running. The file's rates, log path, log rate and size limit are sent
					// before any channels.
					if (ConfigureToServer == true)
					{
						try
						{
							if (m_connection.Server_ClearConfiguration() == false)
							{
								DetailsDialog.Show("Could not clear current server configuration. Please make sure that server is stopped.", "Failed to Clear Configuration");
								return false;
							}
							m_connection.Server_ChangeRefreshRate(m_serverSettings.updateTime);
							m_connection.Server_ChangeOfflineRefreshRate(m_serverSettings.offlineUpdateTime);
							m_connection.Server_SetLogPath(m_serverSettings.logPath);
							m_connection.Server_SetLogRate(m_serverSettings.logRate);
							m_connection.Server_SetMaxLogSize(m_serverSettings.maxLogByteSize);
						}
						catch (CommunicationException)
						{
							EnterFileMode();
							return false;
						}
						catch (Exception ex)
						{
							DetailsDialog.Show("An unknown exception occured while trying to clear server configuration! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
							EnterFileMode();
							return false;
						}
					}
					// The local model and views are cleared only after the server accepted the
					// clear, or right away in file mode.
					m_channelView.BeginUpdate();
					TreeNodeCollection channelNodes = m_channelView.Nodes;
					channelNodes.Clear();
					m_channels.Clear();
					m_tagBox.BeginUpdate();
					m_tagBox.Items.Clear();
					m_tagBox.EndUpdate();
					m_tagCount = 0;

					foreach (ConfigurationIO.ChannelConfig channelConfig in channelConfigs)
					{
						ChannelDataWithRadios channelData;

						// initialize channel data
						channelData.data = new ChannelData();
						channelData.data.name = channelConfig.Name;
						channelData.data.type = channelConfig.Type;
						channelData.data.settings = channelConfig.Settings;
						channelData.radios = new Dictionary<string, RadioDataWithTags>();
						
						// In server mode each channel is added on the server and its outcome
						// recorded in the results dialog shown at the end.
						if (ConfigureToServer == true)
						{
							try
							{
								string error;
								if (m_connection.Server_AddChannel(channelData.data, out error) == false)
								{
									dlgResults.AddChannelResult(channelData.data.name, false, error);
									// A channel the server refuses is skipped together with its
									// radios, so it appears neither in the tree nor in the model.
									continue;
								}
								dlgResults.AddChannelResult(channelData.data.name, true, error);
							}
							catch (CommunicationException)
							{
								EnterFileMode();
								return false;
							}
							catch (Exception ex)
							{
								DetailsDialog.Show("An unknown exception occured while trying to add channel! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
								EnterFileMode();
								return false;
							}
						}
						
						// Radios are added under the node returned by Add, which avoids a lookup
						// by name.
						TreeNode channelNode = channelNodes.Add(channelConfig.Name);

						foreach (ConfigurationIO.RadioConfig radioConfig in channelConfig.Nodes)
						{
							// Built from the file, with the channel name taken from the enclosing
							// channel, not from the radio entry.
							RadioDataWithTags radioData = new RadioDataWithTags();

							// initialize radio data

							radioData.data.channel = channelConfig.Name;
							radioData.data.name = radioConfig.Name;
							radioData.data.contactInfo = ConvertToServiceContactInfo(radioConfig.ContactInfo);
							radioData.tags = new Dictionary<string, TagConfig>();
							foreach (TagConfig config in radioConfig.Tags)
								radioData.tags.Add(config.name, config);

							// sent channel/radio/tags to server
							
							if (ConfigureToServer == true)
							{
								try
								{
									string error;
									if (m_connection.Server_AddRadio(radioData.data, out error) == false)
									{
										dlgResults.AddRadioResult(radioData.data.channel, radioData.data.name, false, error);
										// A refused radio is skipped. A refused tag is recorded in
										// the results, but the tag stays in the local model.
										continue;
									}
									dlgResults.AddRadioResult(radioData.data.channel, radioData.data.name, true, error);

									foreach (TagConfig config in radioData.tags.Values)
									{
										TagData tagData = new TagData();
										tagData.channel = radioData.data.channel;
										tagData.radio = radioData.data.name;
										tagData.name = config.name;
										tagData.type = config.type;
										tagData.log = config.log;
										bool success = m_connection.Server_AddTag(tagData, out error);
										dlgResults.AddItemResult(tagData.channel, tagData.radio, tagData.name, success, error);
									}
								}
								catch (CommunicationException)
								{
									EnterFileMode();
									return false;
								}
								catch (Exception ex)
								{
									DetailsDialog.Show("An unknown exception occured while trying to add radio! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
									EnterFileMode();
									return false;
								}

							}

							channelNode.Nodes.Add(radioConfig.Name);

							// update internal data structures

							m_tagCount += radioData.tags.Count;

							channelData.radios.Add(radioData.data.name, radioData);
						}

						m_channels.Add(channelData.data.name, channelData);
					}
					m_channelView.EndUpdate();
					// The results dialog is shown only in server mode; file-mode loads report
					// nothing on success.
					if (ConfigureToServer == true)
						dlgResults.ShowDialog();
				}
				catch (Exception ex)
				{
					// Any other exception, from reading the file or from building the model, is
					// shown in full and the load reports failure.
					DetailsDialog.Show(ex.ToString());
					return false;
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Empties the model, tag count, tree, tag list and event list. Resetting
		/// m_initialUpdateDone makes the next RefreshEvents fetch the whole log.
		/// </summary>
		private void ClearConfiguration()
		{
			m_channels.Clear();
			m_tagCount = 0;
			m_channelView.BeginUpdate();
			m_channelView.Nodes.Clear();
			m_channelView.EndUpdate();
			m_tagBox.BeginUpdate();
			m_tagBox.Items.Clear();
			m_tagBox.EndUpdate();
			// Paired with the event list being emptied below, so a full fetch cannot duplicate
			// rows.
			m_initialUpdateDone = false;
			m_eventViewer.BeginUpdate();
			m_eventViewer.Items.Clear();
			m_eventViewer.EndUpdate();
		}

		/// <summary>
		/// Removes a channel or radio node after confirmation, on the server first when connected.
		/// A null node, or a node at any other level, does nothing.
		/// </summary>
		private void RemoveChannelRadio(TreeNode node)
		{
			if (node == null)
				return;

			if (MessageBox.Show("Really remove " + node.Text + "?", "Confirm Remove", MessageBoxButtons.YesNo) != DialogResult.Yes)
				return;

			try
			{
				ChannelDataWithRadios channel;
				switch (node.Level)
				{
					case CHANNEL_LEVEL:
						// Channel nodes are matched to the model by their text.
						if (m_channels.TryGetValue(node.Text, out channel) == true)
						{
							if (ConfigureToServer == true)
							{
								if (m_connection.Server_RemoveChannel(node.Text) == false)
								{
									DetailsDialog.Show("Could not remove channel from server.");
									return;
								}
							}
							else
							{
								m_xmlChanged = true;
							}
							m_channelView.BeginUpdate();
							node.Remove();
							m_channelView.EndUpdate();
							// The node's Text stays readable after Remove, so it still gives the
							// key for the model entry.
							m_channels.Remove(node.Text);
						}
						break;

					case RADIO_LEVEL:
						RadioDataWithTags radio;
						// GetSelectedRadio resolves the radio through its parent channel, so this
						// must run while the node is still in the tree.
						if (GetSelectedRadio(node, out channel, out radio) == true)
						{
							if (ConfigureToServer == true)
							{
								if (m_connection.Server_RemoveRadio(radio.data.channel, radio.data.name) == false)
								{
									DetailsDialog.Show("Could not remove radio from server.");
									return;
								}
							}
							else
							{
								m_xmlChanged = true;
							}
							m_channelView.BeginUpdate();
							node.Remove();
							m_channelView.EndUpdate();
							// The tag list may be showing the removed radio's tags, so it is
							// emptied.
							m_tagBox.BeginUpdate();
							m_tagBox.Items.Clear();
							m_tagBox.EndUpdate();
							// channel is a struct copy, but radios is the dictionary stored in
							// m_channels, so the removal reaches the model.
							channel.radios.Remove(radio.data.name);
						}
						break;
				}
			}
			catch (CommunicationException)
			{
				EnterFileMode();
			}
			catch (Exception ex)
			{
				DetailsDialog.Show("An unknown exception occured while trying to remove item! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
				EnterFileMode();
			}
		}

		/// <summary>
		/// Removes the tags selected in the list from the radio of selectedTreeNode. With no tags
		/// selected, or a node that is not a radio, nothing happens.
		/// </summary>
		private void RemoveTag(TreeNode selectedTreeNode)
		{
			ListView.SelectedListViewItemCollection selectedItems = m_tagBox.SelectedItems;
			if (selectedItems == null || selectedItems.Count <= 0)
				return;

			ChannelDataWithRadios channel;
			RadioDataWithTags radio;
			// Filled from the list rows, using the name and type columns.
			TagConfig[] toRemove = new TagConfig[selectedItems.Count];

			if (GetSelectedRadio(selectedTreeNode, out channel, out radio) == false)
				return;

			// Builds the prompt with correct plurals and separators. One tag gives Really remove
			// tag "A"?; two give tags "A" and "B"?; three give tags "A", "B", and "C"?.
			StringBuilder warning = new StringBuilder("Really remove tag");
			if (selectedItems.Count > 1)
				warning.Append('s');
			warning.Append(' ');
			for (int i = 0; i < selectedItems.Count; ++i)
			{
				toRemove[i].name = selectedItems[i].SubItems[NAME_INDEX].Text;
				toRemove[i].type = selectedItems[i].SubItems[TYPE_INDEX].Text;
				if (selectedItems.Count > 1 && i == selectedItems.Count - 1)
					warning.Append("and ");
				warning.Append("\"" + toRemove[i].name + "\"");
				if (i < selectedItems.Count - 1)
				{
					if (selectedItems.Count > 2)
						warning.Append(", ");
					else
						warning.Append(" ");
				}
			}
			warning.Append("?");

			// Only a Yes answer goes on to remove anything.
			if (MessageBox.Show(warning.ToString(), "Confirm Remove", MessageBoxButtons.YesNo) != DialogResult.Yes)
				return;

			try
			{
				if (ConfigureToServer == true)
				{
					String[] tagNames = new String[toRemove.Length];
					for (int i = 0; i < toRemove.Length; ++i)
						tagNames[i] = toRemove[i].name;
					if (m_connection.Server_RemoveTags(radio.data.channel, radio.data.name, tagNames) == false)
					{
						DetailsDialog.Show("Failed to remove tag(s) from server!");
						return;
					}
				}
				else
				{
					m_xmlChanged = true;
				}

				// The count drops by the number of tags being removed.
				m_tagCount -= toRemove.Length;

				// remove items from tag box
				m_tagBox.BeginUpdate();
				// The list rows and the radio's tag entries are removed together, and the
				// dictionary is shared with the stored model.
				foreach (ListViewItem item in selectedItems)
					item.Remove();
				foreach (TagConfig tag in toRemove)
					radio.tags.Remove(tag.name);
				m_tagBox.EndUpdate();
			}
			catch (CommunicationException)
			{
				EnterFileMode();
			}
			catch (Exception ex)
			{
				DetailsDialog.Show("An unknown exception occured while trying to remove tag(s)! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
				EnterFileMode();
			}
		}

		/// <summary>
		/// Pulls events from the server in pages of 50 and inserts them at the top of the event
		/// list. Three pages are fetched for 120 new events (50, 50 and 20).
		/// </summary>
		private void RefreshEvents()
		{
			List<EventData> newEvents = new List<EventData>();

			int bookMark;
			int skipEvents;
			EventData[] events = null;
			try
			{
				// The server returns, through skipEvents, the position to resume from, which
				// becomes the next page's bookmark.
				skipEvents = 0;
				do
				{
					bookMark = skipEvents;
					// The first fetch after a reset pulls the whole log. Later fetches ask only
					// for events after m_lastUpdate, so callers that want the full list again must
					// clear the viewer and set m_initialUpdateDone to false first, or entries would be
					// listed twice.
					if (m_initialUpdateDone == true)
					{
						events = m_connection.Server_GetSomeCurrentEvents(out skipEvents, m_lastUpdate, bookMark, 50);
					}
					else
					{
						events = m_connection.Server_GetSomeEvents(out skipEvents, bookMark, 50);
					}

					// A page shorter than 50 ends the loop.
					newEvents.AddRange(events);
				} while (events.Length == 50);

				// The last event fetched is taken from all pages, as the final page is empty when
				// the total is an exact multiple of 50.
				if (newEvents.Count > 0)
				{
					m_lastUpdate = newEvents[newEvents.Count - 1].time;
					m_initialUpdateDone = true;
				}
			}
			catch (CommunicationException)
			{
				EnterFileMode();
				return;
			}
			catch (Exception ex)
			{
				DetailsDialog.Show("An unknown exception occured while trying to get server events! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
				EnterFileMode();
				return;
			}

			// Rows are added only after every page has arrived, so a failed fetch adds nothing.
			m_eventViewer.BeginUpdate();
			ListView.ListViewItemCollection items = m_eventViewer.Items;
			foreach (EventData e in newEvents)
			{
				// The column array indexes must match the event list's designer order: date, time,
				// type, source, category and details.
				string[] columns = new string[(int)EventViewerColumns.SIZE];
				columns[(int)EventViewerColumns.DATE] = e.time.Date.ToShortDateString();
				// TimeSpan formatting keeps any fraction of a second, so 14:05:09.5 shows as
				// 14:05:09.5000000.
				columns[(int)EventViewerColumns.TIME] = e.time.TimeOfDay.ToString();
				columns[(int)EventViewerColumns.TYPE] = e.type.ToString();
				columns[(int)EventViewerColumns.SOURCE] = e.source;
				columns[(int)EventViewerColumns.CATEGORY] = PrintCategory(e.category);
				columns[(int)EventViewerColumns.DETAILS] = e.message;

				ListViewItem item = new ListViewItem(columns);
				// Inserting each event at index 0 puts the last one fetched at the top of the
				// list.
				items.Insert(0, item);
			}
			m_eventViewer.EndUpdate();
		}

		/// <summary>
		/// Edits a channel's name and settings through its type's properties dialog. The model,
		/// tree and server are kept in step, and the server's view is reloaded if it refuses the
		/// change.
		/// </summary>
		private void DisplayChannelProperties(TreeNode channel)
		{
			ChannelDataWithRadios channelData;
			if (m_channels.TryGetValue(channel.Text, out channelData) == false)
				return;

			ChannelSettingsDlgs dlgs;
			if (m_channelSettingsDlgs.TryGetValue(channelData.data.type, out dlgs) == false)
				return;

			// The dialog starts from the current name and settings.
			dlgs.propertiesDlg.ChannelName = channelData.data.name;
			dlgs.propertiesDlg.SetSettings(channelData.data.settings);
			if (dlgs.propertiesDlg.ShowDlg() == DialogResult.OK)
			{
				// The server call identifies the channel by this original name, and the
				// ArgumentException path restores the node text from it.
				string originalName = channelData.data.name;
				channelData.data.settings = dlgs.propertiesDlg.GetSettings();
				if (channelData.data.name != dlgs.propertiesDlg.ChannelName)
				{
					channelData.data.name = dlgs.propertiesDlg.ChannelName;
					m_channelView.BeginUpdate();
					channel.Text = channelData.data.name;
					m_channelView.EndUpdate();
				}

				try
				{
					// channelData is a copy of the struct held in m_channels, so the new settings
					// only take effect once it is stored again. A new name is added before the
					// original entry is removed, so a name already taken makes the Add throw the
					// ArgumentException caught below with the original entry still stored.
					if (channelData.data.name != originalName)
					{
						m_channels.Add(channelData.data.name, channelData);
						m_channels.Remove(originalName);
						// The radios carry their channel's name into the server calls on them.
						foreach (string radioName in new List<string>(channelData.radios.Keys))
						{
							RadioDataWithTags radio = channelData.radios[radioName];
							radio.data.channel = channelData.data.name;
							channelData.radios[radioName] = radio;
						}
					}
					m_channels[channelData.data.name] = channelData;

					if (ConfigureToServer == true)
					{
						// A refusal reloads everything from the server so the tree matches what
						// the server kept.
						if (m_connection.Server_ModifyChannel(originalName, channelData.data) == false)
						{
							DetailsDialog.Show("Failed to make requested changes.", "Warning");
							LoadServerConfiguration();
						}
					}
					else
					{
						m_xmlChanged = true;
					}
				}
				catch (ArgumentException)
				{
					DetailsDialog.Show("A channel with the specified name already exists!", "Channel Already Exists");
					// The node was renamed before the store was tried, so its old text is put
					// back.
					channel.Text = originalName;
					if (ConfigureToServer == true)
						LoadServerConfiguration();
				}
				catch (CommunicationException)
				{
					EnterFileMode();
				}
				catch (Exception ex)
				{
					DetailsDialog.Show("An unknown exception occured while trying to modify channel! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
					EnterFileMode();
				}
			}
		}

		/// <summary>
		/// Edits a radio's name and contact info through the properties dialog of its channel's
		/// type. It follows the same store, server and reload steps as DisplayChannelProperties.
		/// </summary>
		private void DisplayRadioProperties(TreeNode radio)
		{
			RadioSettingsDlgs dlgs;
			ChannelDataWithRadios channel;
			RadioDataWithTags radioData;
			if (GetSelectedRadio(radio, out channel, out radioData) == false)
				return;
			// An unknown type is reported rather than thrown.
			if (m_radioSettings.TryGetValue(channel.data.type, out dlgs) == false)
			{
				DetailsDialog.Show(channel.data.type + " radio type not initialized.");
				return;
			}

			// The channel name is only displayed; it is not read back from the dialog.
			dlgs.propertiesDlg.ChannelName = radioData.data.channel;
			dlgs.propertiesDlg.RadioName = radioData.data.name;
			dlgs.propertiesDlg.ContactInfo = ConvertToContactInfo(radioData.data.contactInfo);
			if (dlgs.propertiesDlg.ShowDlg() == DialogResult.OK)
			{
				// The server call identifies the radio by channel and this original name.
				string originalName = radioData.data.name;
				radioData.data.contactInfo = ConvertToServiceContactInfo(dlgs.propertiesDlg.ContactInfo);
				if (radioData.data.name != dlgs.propertiesDlg.RadioName)
				{
					radioData.data.name = dlgs.propertiesDlg.RadioName;
					m_channelView.BeginUpdate();
					radio.Text = dlgs.propertiesDlg.RadioName;
					m_channelView.EndUpdate();
				}

				try
				{
					// radioData is a struct copy, so it has to be stored back under the new name
					// even when only the contact info changed. A new name is added before the
					// original entry is removed, so a clashing name makes Add throw the
					// ArgumentException caught below with the original entry still stored.
					if (radioData.data.name != originalName)
					{
						channel.radios.Add(radioData.data.name, radioData);
						channel.radios.Remove(originalName);
					}
					channel.radios[radioData.data.name] = radioData;

					if (ConfigureToServer == true)
					{
						// A refusal reloads the whole configuration from the server.
						if (m_connection.Server_ModifyRadio(radioData.data.channel, originalName, radioData.data) == false)
						{
							DetailsDialog.Show("Failed to make requested changes.", "Warning");
							LoadServerConfiguration();
						}
					}
					else
					{
						m_xmlChanged = true;
					}
				}
				catch (ArgumentException)
				{
					MessageBox.Show("A radio with the specified name already exists!", "Radio Already Exists", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					// Restores the node's text, which was changed before the store was tried.
					radio.Text = originalName;
					if (ConfigureToServer == true)
						LoadServerConfiguration();
				}
				catch (CommunicationException)
				{
					EnterFileMode();
				}
				catch (Exception ex)
				{
					DetailsDialog.Show("An unknown exception occured while trying to modify radio! If problem persists, please contact a service representative. Details: \n" + ex.ToString(), "Unknown Exception");
					EnterFileMode();
				}
			}
		}

		/// <summary>
		/// Replaces the list's contents with the given tags, in the given order, one row per tag.
		/// </summary>
		private void FillTagBox(TagConfig[] tags)
		{
			m_tagBox.BeginUpdate();
			m_tagBox.Items.Clear();
			ListView.ListViewItemCollection items = m_tagBox.Items;

			foreach (TagConfig tag in tags)
			{
				string[] columns = new string[COLUMN_COUNT];
				columns[NAME_INDEX] = tag.name;
				columns[TYPE_INDEX] = tag.type;
				ListViewItem item = new ListViewItem(columns);
				items.Add(item);
			}
			m_tagBox.EndUpdate();
		}

		/// <summary>
		/// Copies name, type and log flag from each server tag into a TagConfig, dropping the
		/// channel and radio fields. A null array throws at data.Length.
		/// </summary>
		private TagConfig[] ExtractData(TagData[] data)
		{
			TagConfig[] configs = new TagConfig[data.Length];
			for (int i = 0; i < data.Length; ++i)
			{
				configs[i].name = data[i].name;
				configs[i].type = data[i].type;
				configs[i].log = data[i].log;
			}
			return configs;
		}

		/// <summary>
		/// The same item objects are shared by more than one context menu. Each menu is emptied and
		/// refilled with just the subset chosen for this click, then shown at the given screen
		/// point.
		/// </summary>
		private void ShowContextMenu(ContextMenuStrip menu, ToolStripItem[] items, Point place)
		{
			menu.Items.Clear();
			// An item shared by two menus leaves the other one first, as Mono's Add does not.
			foreach (ToolStripItem item in items)
				if (item.Owner != null) item.Owner.Items.Remove(item);
			// The items keep the order of the array, separators included.
			menu.Items.AddRange(items);
			menu.Show(place);
		}

		/// <summary>
		/// Turns an enum member name into a capitalized word: the name is lowercased and its first
		/// letter uppercased, so ABC_DEF becomes Abc_def.
		/// </summary>
		private string PrintCategory(ZalnoLio1.EventLogCategory category)
		{
			string output = Enum.GetName(typeof(ZalnoLio1.EventLogCategory), category);
			if (output.Length > 0)
			{
				output = output.ToLower();
				char head = Char.ToUpper(output[0]);
				output = output.Remove(0, 1);
				output = output.Insert(0, head.ToString());
			}
			return output;
		}

		/// <summary>
		/// Succeeds only for a channel-level node whose text is a key of m_channels.
		/// </summary>
		private bool GetSelectedChannel(TreeNode node, out ChannelDataWithRadios channel)
		{
			// The out values are set first so callers get empty defaults on failure.
			channel.data = new ChannelData();
			channel.radios = null;
			if (node != null && node.Level == CHANNEL_LEVEL)
			{
				if (m_channels.TryGetValue(node.Text, out channel) == true)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// For callers that need only the radio.
		/// </summary>
		private bool GetSelectedRadio(TreeNode node, out RadioDataWithTags radio)
		{
			ChannelDataWithRadios channel;
			return GetSelectedRadio(node, out channel, out radio);
		}

		/// <summary>
		/// Succeeds only for a radio-level node. The node's parent gives the channel, and the
		/// node's text is looked up among that channel's radios.
		/// </summary>
		private bool GetSelectedRadio(TreeNode node, out ChannelDataWithRadios channel, out RadioDataWithTags radio)
		{
			radio.data = new RadioData();
			radio.tags = null;

			channel.data = new ChannelData();
			channel.radios = null;

			// Both outputs were already defaulted above, so a failure returns empty values rather
			// than partial ones.
			if (node != null && node.Level == RADIO_LEVEL)
			{
				if (GetSelectedChannel(node.Parent, out channel) == true)
				{
					if (channel.radios.TryGetValue(node.Text, out radio) == true)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Copies the four contact fields from the dialog's contact type to the type RadioData
		/// carries.
		/// </summary>
		private ServiceConfigurationIO.NodeContactInfo ConvertToServiceContactInfo(NodeContactInfo info)
		{
			ServiceConfigurationIO.NodeContactInfo contact = new ServiceConfigurationIO.NodeContactInfo();
			contact.address = info.address;
			contact.ip = info.ip;
			contact.port = info.port;
			contact.community = info.community;

			return contact;
		}

		/// <summary>
		/// The reverse copy, used to prefill dialogs and when saving to file.
		/// </summary>
		private NodeContactInfo ConvertToContactInfo(ServiceConfigurationIO.NodeContactInfo sInfo)
		{
			NodeContactInfo info = new NodeContactInfo();

			info.address = sInfo.address;
			info.ip = sInfo.ip;
			info.port = sInfo.port;
			info.community = sInfo.community;

			return info;
		}

		/// <summary>
		/// Runs each time the Edit menu opens, so the enabled state follows the current server
		/// state and selection.
		/// </summary>
		private void OnOpenEditMenu(object sender, EventArgs e)
		{
			if (ConfigureToServer == true && m_serverRunning == true)
			{
				// RUNNING OR PAUSED
				m_addChannelMenu.Enabled = false;
				m_addRadioMenu.Enabled = false;
				m_addTagMenu.Enabled = false;
				m_removeMenu.Enabled = false;
				m_clearAllMenu.Enabled = false;
				m_settingsMenu.Enabled = false;

				m_addChannelMenu.ToolTipText = STOP_SERVER_TIP;
				m_addRadioMenu.ToolTipText = STOP_SERVER_TIP;
				m_addTagMenu.ToolTipText = STOP_SERVER_TIP;
				m_removeMenu.ToolTipText = STOP_SERVER_TIP;
				m_clearAllMenu.ToolTipText = STOP_SERVER_TIP;
				m_settingsMenu.ToolTipText = STOP_SERVER_TIP;
			}
			else
			{
				// STOPPED OR FILE MODE
				bool nodeSelected = m_channelView.SelectedNode != null;
				m_addChannelMenu.Enabled = true;
				m_addRadioMenu.Enabled = nodeSelected;
				// Adding tags needs a radio node. Remove needs a selected node or selected tags.
				m_addTagMenu.Enabled = nodeSelected && m_channelView.SelectedNode.Level == RADIO_LEVEL;
				m_removeMenu.Enabled = nodeSelected || (m_tagBox.SelectedItems.Count > 0);
				m_clearAllMenu.Enabled = true;
				m_settingsMenu.Enabled = true;

				m_addChannelMenu.ToolTipText = ADD_CHANNEL_TIP;
				m_addRadioMenu.ToolTipText = ADD_RADIO_TIP;
				m_addTagMenu.ToolTipText = ADD_TAG_TIP;
				m_removeMenu.ToolTipText = REMOVE_ITEM_TIP;
				m_clearAllMenu.ToolTipText = CLEAR_ALL_TIP;
				m_settingsMenu.ToolTipText = SERVER_SETTINGS_TIP;
			}
		}

		/// <summary>
		/// Properties is enabled only when the focused control has something selected: a tree node
		/// or an event.
		/// </summary>
		private void OnOpenViewMenu(object sender, EventArgs e)
		{
			if (ConfigureToServer == true && m_serverRunning == true)
			{
				// RUNNING OR PAUSED
				m_propertiesMenu.Enabled = false;
				m_propertiesMenu.ToolTipText = STOP_SERVER_TIP;
			}
			else
			{
				// STOPPED OR FILE MODE
				m_propertiesMenu.Enabled = (m_channelView.SelectedNode != null && m_channelView.Focused) || (m_eventViewer.SelectedItems.Count > 0 && m_eventViewer.Focused);
				m_propertiesMenu.ToolTipText = PROPERTIES_TIP;
			}

			// CHECK FOR ALWAYS SAFE VIEW SETTINGS
			m_refreshMenu.Enabled = ConfigureToServer;			// can't refresh when configuring to file
			m_clearEventLogMenu.Enabled = ConfigureToServer;	// ...or clear
		}

		/// <summary>
		/// Loading a file into the server and validating both need a connection and a stopped
		/// server. The tooltips say why when the server is running.
		/// </summary>
		private void OnOpenConfigSrvMenu(object sender, EventArgs e)
		{
			bool enabled = ConfigureToServer && !m_serverRunning;
			m_CtSLoadConfigItem.Enabled = enabled;
			m_CtSValidateItem.Enabled = enabled;
			// Tooltips are picked by m_serverRunning alone.
			if (m_serverRunning == false)
			{
				m_CtSLoadConfigItem.ToolTipText = LOAD_CONFIG_TIP;
				m_CtSValidateItem.ToolTipText = VALIDATE_TIP;
			}
			else
			{
				m_CtSLoadConfigItem.ToolTipText = STOP_SERVER_TIP;
				m_CtSValidateItem.ToolTipText = STOP_SERVER_TIP;
			}
		}
	}
}
