/*
 * Runs a system-tray monitor that controls a background Windows service through a
 * ServerConnection. The borderless form stays hidden except to show a short caption while a
 * blocking call is in progress. On first show it closes if another monitor process exists;
 * otherwise it tries to connect. Each later menu action checks Connected, calls m_connection, and
 * on a CommunicationException sets Connected to false. The tray menu is rebuilt on every opening
 * from Connected, m_serverRunning and m_serviceRunning, which the Notify callbacks and the service
 * handlers keep current; errors are appended with a timestamp to a log file beside the executable.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.ServiceModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ServiceProcess;
using System.Drawing;
using System.ComponentModel.Design;

using RalreTo_Common;
using ZalnoLio;
using ConfigurationIO;
using VeldeLor;

namespace RalreTo_OPC_Monitor
{
	/// <summary>
	/// ServerConnection receives this instance in its constructor, so the IOPCControlCallback
	/// members below (NotifyStart, NotifyStop, NotifyPause, NotifyDisconnect) are how server-side
	/// state changes reach this form.
	/// </summary>
	public class OPCServerApp : System.Windows.Forms.Form, IOPCControlCallback
	{
		#region Constants

        /// <summary>
        /// Win32 ShowWindow command that restores a minimized window to its normal size and
        /// position before it is brought to the foreground.
        /// </summary>
        private const int SW_RESTORE = 9;
        /// <summary>
        /// Used both as the tray icon text and as the process name searched for duplicates, so it
        /// must match the executable's name without its extension.
        /// </summary>
        private const string MONITOR_PROCESS_NAME = "RalreTo OPC Monitor";
        private const string SERVICE_NAME = "ZalnoLio";
        /// <summary>
        /// Milliseconds: 30000 ms gives StartService a 30-second wait for the service to reach
        /// Running.
        /// </summary>
        private const double TRY_CONNECT_PERIOD = 30000;
        /// <summary>
        /// Milliseconds: 20000 ms gives the background Stop handler a 20-second wait for the
        /// service to reach Stopped.
        /// </summary>
        private const double TRY_DISCONNECT_PERIOD = 20000;
        /// <summary>
        /// The ampersand marks the mnemonic letter in menu text; these four strings are swapped in
        /// whenever the connection state changes.
        /// </summary>
        private const string CONNECTED_STRING = "(Co&nnected to Server)";
        private const string DISCONNECTED_STRING = "(&Disconnected from Server)";
        private const string CONNECT_STRING = "&Connect to Server";
        private const string DISCONNECT_STRING = "&Disconnect from Server";
        private const string CONNECTING_STRING = "Connecting to Server.\nPlease wait...";
        private const string COMMUNICATING_STRING = "Contacting Server...";
        /// <summary>
        /// Shown as the tooltip on Load and Clear while connected to a running server, when those
        /// items are disabled; the two tips after it are restored otherwise.
        /// </summary>
        private const string STOP_SERVER_TIP = "Server must be stopped before modifying configuration.";
        private const string LOAD_CONFIG_TIP = "Load server configuration settings from hard disk.";
        private const string CLEAR_CONFIG_TIP = "Clears the current server configuration.";
        private const string CONFIGURATION_TOOL_PROCESS_NAME = "RalreTo OPC Configuration Tool";
        private const string CONFIGURATION_TOOL_NAME = "RalreTo OPC Configuration Tool.exe";
        private const string SERVICE_RUNNING = "Service Running";
        private const string SERVICE_STOPPED = "Service Stopped";
        /// <summary>
        /// Created in the executable's own directory by the static constructor.
        /// </summary>
        private const string EVENT_LOG_FILE_NAME = "MonitorEventLog.dat";

		#endregion

		#region Private Fields

        /// <summary>
        /// True when another monitor process was already running; in that case m_service and
        /// m_connection are never created and OnShown closes the form.
        /// </summary>
        private bool m_ghostMonitor;
        /// <summary>
        /// Changed only by NotifyStart and NotifyStop; Pause leaves it as is. It gates Load and
        /// Clear Configuration and the validate option of the view dialog.
        /// </summary>
        private bool m_serverRunning;
        /// <summary>
        /// Set from the first connect attempt, from StartService, and from the background Start and
        /// Stop handlers; drives the Background Service submenu text and which of Start or Stop is
        /// enabled.
        /// </summary>
        private bool m_serviceRunning;
        private ServerConnection m_connection;
        private ServiceController m_service;
        /// <summary>
        /// Static and shared by all WriteEvent calls and the view dialog; it is null when the file
        /// could not be opened, so every use checks for null first.
        /// </summary>
        private static StreamWriter m_eventlogger;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.NotifyIcon m_systemTrayIcon;
        /// <summary>
        /// Context menu attached to the tray icon; it is the only user interface for all commands.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip MNotify;
        private System.Windows.Forms.ToolStripMenuItem m_configureItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem m_runItem;
        private System.Windows.Forms.ToolStripMenuItem m_pauseItem;
        private System.Windows.Forms.ToolStripMenuItem m_stopItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem m_closeItem;
        private System.Windows.Forms.ToolStripMenuItem m_aboutItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem m_passwordProtectItem;
        private System.Windows.Forms.ToolStripMenuItem m_viewConfigurationItem;
        private System.Windows.Forms.ToolStripMenuItem m_loadConfigurationItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem m_connectionStatusItem;
        private System.Windows.Forms.ToolStripMenuItem m_connectItem;
        private System.Windows.Forms.Label m_caption;
        private System.Windows.Forms.ToolStripMenuItem m_clearConfigurationItem;
        private System.Windows.Forms.ToolStripLabel m_clientConnectionsLabel;
        private System.Windows.Forms.ToolStripMenuItem m_backGroundServiceItem;
        private System.Windows.Forms.ToolStripMenuItem m_bgServiceStartItem;
        private System.Windows.Forms.ToolStripMenuItem m_bgServiceStopItem;

		#endregion

		#region Public Static Methods

        /// <summary>
        /// P/Invoke into user32; the window handle is passed as an int taken from
        /// Process.MainWindowHandle in OnConfigure.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ShowWindow(int hwnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern int SetForegroundWindow(int hwnd);

		#endregion

		#region Constructors

        /// <summary>
        /// Builds the log path by cutting ExecutablePath at its last separator, so dir\Monitor.exe
        /// becomes dir and then dir\MonitorEventLog.dat. FileMode.Append keeps earlier entries and
        /// creates the file if it is absent. Any failure, such as a read-only folder, leaves the
        /// logger null and logging is then silently skipped.
        /// </summary>
        static OPCServerApp()
        {
            try
            {
                string path = System.Windows.Forms.Application.ExecutablePath;
                path = path.Remove(path.LastIndexOf(Path.DirectorySeparatorChar));
                path += Path.DirectorySeparatorChar + EVENT_LOG_FILE_NAME;
                m_eventlogger = new StreamWriter(new FileStream(path, FileMode.Append));
            }
            catch(Exception)
            {
                m_eventlogger = null;
            }
        }

		/// <summary>
		/// The process count is compared with 1 because the search also finds this process itself:
		/// one match means this is the only monitor, and two or more mark it as a duplicate.
		/// </summary>
		public OPCServerApp()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            Process[] processes = Process.GetProcessesByName(MONITOR_PROCESS_NAME);
            // Check if monitor is already running:
            if (processes.Length > 1)
            {
                m_ghostMonitor = true;
            }
            else
            {
                m_ghostMonitor = false;
                m_service = new ServiceController(SERVICE_NAME);
                m_connection = new ServerConnection(this);
            }
        }
		#endregion

        #region Public Properties

        /// <summary>
        /// The getter reads the connection's own flag. The private setter writes the flag, then
        /// reads it back to set the status check mark and the two menu texts, so the menu shows
        /// whatever state the connection ended up in; setting false is how every handler reacts to
        /// a lost connection.
        /// </summary>
        public bool Connected
        {
            get
            {
                return m_connection.Connected;
            }

            private set
            {
                m_connection.Connected = value;
                m_connectionStatusItem.Checked = m_connection.Connected;
                if (m_connection.Connected)
                {
                    m_connectionStatusItem.Text = CONNECTED_STRING;
                    m_connectItem.Text = DISCONNECT_STRING;
                }
                else
                {
                    m_connectionStatusItem.Text = DISCONNECTED_STRING;
                    m_connectItem.Text = CONNECT_STRING;
                }
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Closes only this monitor; the tray item text states that the server remains active.
        /// </summary>
        private void OnClose(object sender, System.EventArgs e)
        {
            Close();
        }

		/// <summary>
		/// Runs base handling first, then flushes so buffered log lines reach the file before it is
		/// closed; the StreamWriter is not auto-flushing, so without this recent entries could be
		/// lost.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if(OPCServerApp.m_eventlogger != null)
			{
				OPCServerApp.m_eventlogger.Flush();
				OPCServerApp.m_eventlogger.Close();
			}
		}
		
		/// <summary>
		/// Hides the start-up caption immediately, leaving only the tray icon. A duplicate monitor
		/// shows a warning and closes before touching m_connection, which is null in that case.
		/// </summary>
		private void OnShown(object sender, System.EventArgs e)
		{
            this.Hide();

            if (m_ghostMonitor)
            {
                System.Windows.Forms.MessageBox.Show("BelveVik OPC Monitor is already running.",
                    "Monitor Already Running", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Close();
                return;
            }

            // One connection attempt at start-up; later reconnects happen only through the Connect
            // menu item.
            bool result = m_connection.TryConnect();
            // Only a running service takes the connection, so it also gives the service's state.
            m_serviceRunning = result;

			// The menu is updated directly here rather than through the Connected setter, so the
			// connection's state as set by TryConnect is not overwritten.
			m_connectionStatusItem.Checked = result;
            
			if(result)
            {
                m_connectionStatusItem.Text = CONNECTED_STRING;
                m_connectItem.Text = DISCONNECT_STRING;
            }
            else
            {
				m_connectionStatusItem.Text = DISCONNECTED_STRING;
				m_connectItem.Text = CONNECT_STRING;
            }
        }

		/// <summary>
		/// Also bound to the tray icon double-click. If the configuration tool is already running,
		/// its main window is restored and brought forward; a handle of 0 means it has no main
		/// window, and then nothing happens. Otherwise the tool is started from the monitor's own
		/// directory.
		/// </summary>
		private void OnConfigure(object sender, System.EventArgs e)
		{
            string path = System.Windows.Forms.Application.ExecutablePath;
            path = path.Remove(path.LastIndexOf(Path.DirectorySeparatorChar));
            path += Path.DirectorySeparatorChar + CONFIGURATION_TOOL_NAME;

			try
			{
                Process[] processes = Process.GetProcessesByName(CONFIGURATION_TOOL_PROCESS_NAME);
                if(processes.Length > 0)
                {
                    int handle = processes[0].MainWindowHandle.ToInt32();
                    if(handle != 0)
                    {
                        ShowWindow(handle, SW_RESTORE);
                        SetForegroundWindow(handle);
                    }
                }
                else
                {
                    Process.Start(path);
                }
			}
			catch(System.ComponentModel.Win32Exception ex)
			{
                WriteEvent(ex); 
				DialogResult choice = MessageBox.Show("Failed to launch RalreTo OPC Configuration Tool!\n" +
					"Show details?", "Failed to Launch", MessageBoxButtons.YesNo, MessageBoxIcon.Error);

				if(choice == DialogResult.Yes)
				{
					MessageBox.Show(ex.ToString(), "Details");
				}
			}
        }

		/// <summary>
		/// Run, Pause and Stop share one pattern: ignore the click when disconnected, show a
		/// caption during the blocking call, then hide it. A CommunicationException marks the
		/// connection lost, while other exceptions are not caught here. The check marks change only
		/// when the matching Notify callback arrives.
		/// </summary>
		private void OnRun(object sender, System.EventArgs e)
		{
            if(!Connected)
            {
                return;
            }

            try
            {
                Show("Starting Server...");
                m_connection.Server_Start();
                Hide();
            }
            catch(System.ServiceModel.CommunicationException)
            {
				Hide();
				Connected = false;
            }
		}

		private void OnPause(object sender, System.EventArgs e)
		{
			if(!Connected)
            {
                return;
            }

            try
            {
                Show("Pausing Server...");
                m_connection.Server_Pause();
                Hide();
            }
            catch(System.ServiceModel.CommunicationException)
            {
				Hide();
				Connected = false;
			}
		}

		private void OnStop(object sender, System.EventArgs e)
		{
			if(!Connected)
            {
                return;
            }

            // Stopping asks the server to disconnect OPC clients, so a confirmation is required
            // first; answering No leaves everything unchanged.
            if(MessageBox.Show("Are you sure you want to stop server? \nConnected OPC clients will be requested to disconnect!", "Confirm Stop Server", MessageBoxButtons.YesNo, MessageBoxIcon.Warning)
                == DialogResult.Yes)
            {
                try
                {
                    Show("Stopping Server...");
                    m_connection.Server_Stop();
                    Hide();
                }
                catch(System.ServiceModel.CommunicationException)
                {
					Hide();
					Connected = false;
                }
            }
		}

        /// <summary>
        /// The server notifies this monitor having been asked to start from another monitor.
        /// </summary>
        public void NotifyStart()
        {
            // Run, Pause and Stop check marks behave as one group: each Notify method checks
            // exactly one of the three and clears the other two.
            SetActiveState(m_runItem);
            SetNormalState(m_pauseItem);
            SetNormalState(m_stopItem);
            // Only Start and Stop change m_serverRunning, so a paused server still counts as
            // running and Load and Clear stay disabled.
            m_serverRunning = true;
        }

        /// <summary>
        /// The server notifies this monitor having been asked to stop from another monitor.
        /// </summary>
        public void NotifyStop()
        {
            SetNormalState(m_runItem);
            SetNormalState(m_pauseItem);
            SetActiveState(m_stopItem);
            m_serverRunning = false;
        }

        /// <summary>
        /// The server notifies this monitor having been asked to pause from another monitor.
        /// </summary>
        public void NotifyPause()
        {
            SetNormalState(m_runItem);
            SetActiveState(m_pauseItem);
            SetNormalState(m_stopItem);
        }

        /// <summary>
        /// The server notifies this monitor having been asked to disconnect from another monitor.
        /// </summary>
        public void NotifyDisconnect()
        {
            // Goes through the Connected setter so the status item and the Connect or Disconnect
            // text update together with the flag.
            Connected = false;
        }
		#endregion

		/// <summary>
		/// The check mark is the only indicator of the current server state in the menu.
		/// </summary>
		private void SetActiveState(ToolStripMenuItem menuItem)
		{
			menuItem.Checked = true;
		}
		
        private void SetNormalState(ToolStripMenuItem menuItem)
		{
            menuItem.Checked = false;
		}

		/// <summary>
		/// Starts the service and blocks for up to 30 seconds until it reports Running. A timeout
		/// marks the connection lost and is rethrown wrapped in a plain Exception; other errors
		/// from Start propagate unwrapped. m_serviceRunning is set only on success, and the finally
		/// Refresh discards the cached status so later Status reads are current.
		/// </summary>
		private void StartService()
		{
            try
            {
                m_service.Start();
                m_service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(TRY_CONNECT_PERIOD));
                m_serviceRunning = true;
            }
            catch(System.ServiceProcess.TimeoutException ex)
            {
				Connected = false;
                throw new Exception("Could not start server.", ex);
            }
            finally
            {
                m_service.Refresh();
            }
        }

		/// <summary>
		/// Fills the about-box settings from the application's product name and version and shows
		/// it as a modal dialog centered on screen.
		/// </summary>
		private void OnAbout(object sender, System.EventArgs e)
		{
            VeldeLor_AboutData data = new VeldeLor_AboutData();

            data.appName = System.Windows.Forms.Application.ProductName;
            data.appVersion1 = "Version : " + System.Windows.Forms.Application.ProductVersion;
            data.appVersion2 = "Windows Vista, Windows Server 2003-SP1";
            data.appVersion3 = "Windows 7";
            data.beta = false;
            
            VeldeLor.AboutBox aboutBox = new VeldeLor.AboutBox();
            aboutBox.Settings = data;

            aboutBox.StartPosition = FormStartPosition.CenterScreen;

            aboutBox.ShowDialog();
        }

		/// <summary>
		/// Ignored while disconnected; the password is sent only when the dialog closes with OK,
		/// and a communication failure marks the connection lost.
		/// </summary>
		private void OnPasswordProtectServer(object sender, System.EventArgs e)
		{
            if(!Connected)
            {
                return;
            }

            SetPasswordDlg dlg = new SetPasswordDlg();

			if(dlg.ShowDialog() == DialogResult.OK)
			{
				try
				{
					Show(COMMUNICATING_STRING);
					m_connection.Server_SetPassword(dlg.Password);
					Hide();
				}
				catch(System.ServiceModel.CommunicationException)
				{
					Hide();
					Connected = false;
				}
			}
        }

		/// <summary>
		/// Replaces the server's configuration with one read from a .srvcfg file. The order is:
		/// confirm, pick a file, read it, clear the server, apply global settings, add channels,
		/// radios and tags, then save. Per-item outcomes are collected into a results dialog shown
		/// only when the whole sequence completes.
		/// </summary>
		private void OnLoadConfiguration(object sender, System.EventArgs e)
		{
            if(!Connected)
            {
                return;
            }

            if(MessageBox.Show("Warning: Existing configuration will be discarded!\nProceed?", "Confirm Load Configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                != DialogResult.Yes)
            {
                return;
            }

            OpenFileDialog dialog = new OpenFileDialog();

            dialog.AddExtension = true;
            dialog.CheckFileExists = true;
            dialog.DefaultExt = ".srvcfg";
            dialog.DereferenceLinks = true;
            dialog.Filter = "Server configuration files (*.srvcfg)|*.srvcfg";
            dialog.FilterIndex = 0;
            // Starts browsing in the monitor's own directory.
            dialog.InitialDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            dialog.Multiselect = false;
            dialog.Title = "Select Configuration";

            if(dialog.ShowDialog() == DialogResult.OK)
            {
                LoadResultsDlg results = new LoadResultsDlg();

                List<ChannelConfig> configs = null;
                string version = null;
                OPCServerSettings settings = default(OPCServerSettings);
                ConfigIO inputFile = new ConfigIO();

                try
                {
                    Show("Loading Configuration...");

                    // The file is read before the server is cleared, so an unreadable or invalid
                    // file fails here and leaves the server configuration untouched.
                    configs = inputFile.Load(dialog.FileName, out settings, out version);

                    m_connection.Server_ClearConfiguration(); // clear all channels (leaves no effect if already cleared)

                    // Global refresh and logging settings from the file are applied before any
                    // channel is added.
                    m_connection.Server_ChangeRefreshRate(settings.updateTime);
                    m_connection.Server_ChangeOfflineRefreshRate(settings.offlineUpdateTime);
                    m_connection.Server_SetLogPath(settings.logPath);
                    m_connection.Server_SetLogRate(settings.logRate);
                    m_connection.Server_SetMaxLogSize(settings.maxLogByteSize);
                    
                    // Walks channel, then radio, then tag. A channel the server rejects has its
                    // radios skipped, and a rejected radio has its tags skipped; each rejection is
                    // recorded with the server's reason instead of stopping the load.
                    foreach(ChannelConfig config in configs) // add all channels from configuration file
                    {
                        ChannelData channel = new ChannelData();
                        channel.name = config.Name;
                        channel.settings = config.Settings;
                        channel.type = config.Type;

                        string reason;
                        if(!m_connection.Server_AddChannel(channel, out reason))
                        {
                            results.AddChannelResult(channel.name,
                                false,
                                reason);
                        }
                        else
                        {
                            results.AddChannelResult(channel.name, true, reason);

                            foreach(RadioConfig r in config.Nodes)
                            {
                                RadioData radio = new RadioData();
                                radio.channel = config.Name;
                                // The file's contact-info type is copied into the service's type
                                // of the same shape.
                                radio.contactInfo = ConvertToServiceContactInfo(r.ContactInfo);
                                radio.name = r.Name;

                                if(!m_connection.Server_AddRadio(radio, out reason))
                                {
                                    results.AddRadioResult(radio.channel,
                                        radio.name,
                                        false, reason);
                                }
                                else
                                {
                                    results.AddRadioResult(radio.channel, radio.name, true, reason);

                                    foreach(TagConfig tag in r.Tags)
                                    {
                                        TagData info = new TagData();
                                        info.channel = config.Name;
                                        info.radio = r.Name;
                                        info.name = tag.name;
                                        info.type = tag.type;
                                        info.log = tag.log;

                                        // Every tag result is recorded, whether accepted or not,
                                        // together with the reason returned by the server.
                                        bool added = m_connection.Server_AddTag(info, out reason);
                                        results.AddItemResult(info.channel,
                                            info.radio,
                                            info.name,
                                            added,
                                            reason);
                                    }
                                }
                            }
                        }
                    }

                    // Persists the new configuration on the server; it is not reached when any
                    // step above throws.
                    m_connection.Server_SaveConfiguration();
                }
                catch(System.ServiceModel.CommunicationException)
                {
					Connected = false;
					return;
                }
                catch(Exception ex)
                {
                    WriteEvent(ex);
					DialogResult choice = MessageBox.Show("An error occurred while configuring server.\n" +
						"Show details?", "Failed to Configure Server", MessageBoxButtons.YesNo, MessageBoxIcon.Error);

					if(choice == DialogResult.Yes)
					{
						MessageBox.Show(ex.ToString(), "Details");
					}
                    return;
                }
                finally
                {
					// Runs before either catch branch returns, so the caption is hidden on every
					// path.
					Hide();
                }

                results.ShowDialog();
            }
         }

        /// <summary>
        /// Copies address, ip, port and community field by field from the file-side type into the
        /// service-side type, because the two are distinct types.
        /// </summary>
        private ServiceConfigurationIO.NodeContactInfo ConvertToServiceContactInfo(ConfigurationIO.NodeContactInfo info)
        {
            return new ServiceConfigurationIO.NodeContactInfo()
            {
                address = info.address,
                ip = info.ip,
                port = info.port,
                community = info.community
            };
        }


		/// <summary>
		/// Toggles the connection. Disconnecting only clears the flag. Connecting first starts the
		/// service when it is Stopped or StopPending, then sets Connected to true; any other
		/// status, such as Running or Paused, skips the start.
		/// </summary>
		private void OnConnectDisconnect(object sender, System.EventArgs e)
		{
            if(Connected)
            {
                Connected = false;
                return;
            }

            Show(CONNECTING_STRING);

            try
            {
                if(m_service.Status == ServiceControllerStatus.Stopped ||
                    m_service.Status == ServiceControllerStatus.StopPending)
                {
                    StartService();
                }
            }
            catch(Exception ex)
            {
				System.Windows.Forms.MessageBox.Show("Could not start server.",
                    "Failed to Start Server", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				Hide();
                WriteEvent(ex);
                return;
            }

            Connected = true;
			Hide();
        }

		/// <summary>
		/// Passes the live connection and the shared log writer to the dialog; validation is
		/// offered only while the server is not running.
		/// </summary>
		private void OnViewConfiguration(object sender, System.EventArgs e)
		{
            if(Connected)
            {
                ViewConfigDlg view = new ViewConfigDlg(m_connection);
                view.Log = m_eventlogger;
                view.EnableValidate = !m_serverRunning;
                view.ShowDialog();
            }
		}

		/// <summary>
		/// Handles the menu's Opening event, so item states are recomputed before each display.
		/// Configuration and server commands need a connection, and Load and Clear additionally
		/// need the server not to be running.
		/// </summary>
		private void OnOpenContextMenu(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_passwordProtectItem.Enabled = Connected;
            m_viewConfigurationItem.Enabled = Connected;
            m_loadConfigurationItem.Enabled = (Connected && !m_serverRunning);
            m_clearConfigurationItem.Enabled = (Connected && !m_serverRunning);

            // When disconnected, Load and Clear are disabled but keep their default tooltips; the
            // stop-server tip is used only when the running server is the reason they are
            // disabled.
            if(!Connected || !m_serverRunning)
            {
                m_loadConfigurationItem.ToolTipText = LOAD_CONFIG_TIP;
                m_clearConfigurationItem.ToolTipText = CLEAR_CONFIG_TIP;
            }
            else
            {
                m_loadConfigurationItem.ToolTipText = STOP_SERVER_TIP;
                m_clearConfigurationItem.ToolTipText = STOP_SERVER_TIP;
            }
            
            // The service submenu follows m_serviceRunning; MNotify_Opened recomputes it once the
            // menu is open and also takes CanStop into account.
            if(m_serviceRunning)
            {
				m_backGroundServiceItem.Text = "(Service Running)";
				m_bgServiceStartItem.Enabled = false;
				m_bgServiceStopItem.Enabled = true;
            }
            else
            {
                m_backGroundServiceItem.Text = "(Service Stopped)";
                m_bgServiceStartItem.Enabled = true;
                m_bgServiceStopItem.Enabled = false;
            }
            m_runItem.Enabled = Connected;
            m_pauseItem.Enabled = Connected;
            m_stopItem.Enabled = Connected;
        }

        #region Internal methods

        /// <summary>
        /// Static and internal so other classes can log through the same writer; each line is
        /// prefixed with DateTime.Now in the current culture's format. Nothing is written when the
        /// log could not be opened.
        /// </summary>
        internal static void WriteEvent(Exception ex)
        {
            if(OPCServerApp.m_eventlogger != null)
            {
                OPCServerApp.m_eventlogger.WriteLine(DateTime.Now.ToString() + ": " + ex.ToString());
            }
        }

        internal static void WriteEvent(string message)
        {
            if(OPCServerApp.m_eventlogger != null)
            {
                OPCServerApp.m_eventlogger.WriteLine(DateTime.Now.ToString() + ": " + message);
			}
		}
        #endregion

        /// <summary>
        /// Asks for confirmation only while connected. The configuration is saved only when the
        /// server reports that the clear succeeded; otherwise the user is asked to retry. No
        /// caption is shown during this call.
        /// </summary>
        private void OnClearConfiguration(object sender, EventArgs e)
        {
            if(Connected && MessageBox.Show("Are you sure you want to clear current configuration?",
                "Confirm Clear Configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question)
                == DialogResult.Yes)
            {
                try
                {
                    if(m_connection.Server_ClearConfiguration())
                    {
                        m_connection.Server_SaveConfiguration();
                    }
                    else
                    {
                        MessageBox.Show("Server configuration could not be cleared. Please try again.");
                    }
                }
                catch(System.ServiceModel.CommunicationException)
                {
                    Connected = false;
                }
            }
        }

        /// <summary>
        /// This overload takes a caption and calls base.Show. The label and the form are repainted
        /// at once with Update, because the server call that follows blocks the UI thread and would
        /// otherwise keep the caption from being drawn.
        /// </summary>
        private void Show(string message)
        {
            m_caption.Text = message;
            m_caption.Update();
            base.Show();
            Update();
        }

        /// <summary>
        /// Waits up to 25 seconds for Running; no start is issued when the service is already
        /// Running or StartPending. Any exception offers Retry, which calls this handler again, so
        /// each retry adds one nested call; Cancel leaves the state unchanged.
        /// </summary>
        private void m_bgServiceStartItem_Click(object sender, EventArgs e)
        {
            TimeSpan time = TimeSpan.FromSeconds(25);
            try
            {
                if(!m_service.Status.Equals(ServiceControllerStatus.Running) &&
                    !m_service.Status.Equals(ServiceControllerStatus.StartPending))
                {
                    m_service.Start();
                    m_service.WaitForStatus(ServiceControllerStatus.Running, time);
                }
                // StartPending also counts as running here, so a service that is still starting
                // updates the menu as started.
                if(m_service.Status.Equals(ServiceControllerStatus.Running) ||
                    m_service.Status.Equals(ServiceControllerStatus.StartPending))
                {
                    m_serviceRunning = true;
                    m_backGroundServiceItem.Text = "(Service Running)";
                    m_bgServiceStopItem.Enabled = true;
                    m_bgServiceStartItem.Enabled = false;
                    m_service.Refresh();
                }
                else
                {
                    m_serviceRunning = false;
                }
            }
            catch(System.Exception)
            {
                DialogResult result = MessageBox.Show("Attempt to start service was not successful.",
                    "Service Not Started", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                if(result == DialogResult.Retry)
                {
                    m_bgServiceStartItem_Click(sender, e);
                }
            }
        }

        /// <summary>
        /// Mirrors the start handler with a 20-second wait for Stopped, where StopPending counts as
        /// stopped. It changes only the service flag and menu items, not Connected.
        /// </summary>
        private void m_bgServiceStopItem_Click(object sender, EventArgs e)
        {
            TimeSpan time = TimeSpan.FromMilliseconds(TRY_DISCONNECT_PERIOD);
            try
            {
                if(!m_service.Status.Equals(ServiceControllerStatus.Stopped) &&
                    !m_service.Status.Equals(ServiceControllerStatus.StopPending))
                {
                    m_service.Stop();
                    m_service.WaitForStatus(ServiceControllerStatus.Stopped, time);
                }
                if(m_service.Status.Equals(ServiceControllerStatus.Stopped) ||
                    m_service.Status.Equals(ServiceControllerStatus.StopPending))
                {
                    m_serviceRunning = false;
                    m_bgServiceStopItem.Enabled = false;
                    m_bgServiceStartItem.Enabled = true;
                    m_backGroundServiceItem.Text = "(Service Stopped)";
                    m_service.Refresh();
                }
                else
                {
                    m_serviceRunning = true;
                }
            }
            catch(System.Exception)
            {
                DialogResult result = MessageBox.Show("Attempt to stop service was not successful.",
                    "Service Not Stopped", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                if(result == DialogResult.Retry)
                {
                    m_bgServiceStopItem_Click(sender, e);
                }
            }
        }

        /// <summary>
        /// Runs after OnOpenContextMenu, once the menu is open. It recomputes the service items,
        /// enabling Stop only when the service reports CanStop, then calls Refresh so the open menu
        /// redraws with the new states.
        /// </summary>
        private void MNotify_Opened(object sender, EventArgs e)
        {
            if(m_serviceRunning)
            {
                m_backGroundServiceItem.Text = "(Service Running)";
                if(m_service.CanStop)
                {
                    m_bgServiceStopItem.Enabled = true;
                }
                else
                {
                    m_bgServiceStopItem.Enabled = false;
                }
                m_bgServiceStartItem.Enabled = false;
            }
            else
            {
                m_bgServiceStopItem.Enabled = false;
                m_bgServiceStartItem.Enabled = true;
                m_backGroundServiceItem.Text = "(Service Stopped)";
            }
            MNotify.Refresh();
        }

        /// <summary>
        /// Disposing the designer container also disposes the tray icon and its menu, which takes
        /// the icon out of the notification area.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Windows Form Designer generated code

        /// <summary>
        /// Designer-built layout: a borderless form, hidden from the taskbar, that only shows the
        /// busy caption, plus the tray icon and its menu. Double-clicking the icon opens the
        /// configuration tool, and the menu's Opening and Opened events drive the item states. The
        /// status item starts as Connected until OnShown sets the real value.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OPCServerApp));
            this.m_systemTrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.MNotify = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_aboutItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.m_passwordProtectItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.m_configureItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_viewConfigurationItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_loadConfigurationItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_clearConfigurationItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.m_clientConnectionsLabel = new System.Windows.Forms.ToolStripLabel();
            this.m_runItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_pauseItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_stopItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.m_backGroundServiceItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_bgServiceStartItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_bgServiceStopItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_connectionStatusItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_connectItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.m_closeItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_caption = new System.Windows.Forms.Label();
            this.MNotify.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_systemTrayIcon
            // 
            this.m_systemTrayIcon.ContextMenuStrip = this.MNotify;
            this.m_systemTrayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("m_systemTrayIcon.Icon")));
            this.m_systemTrayIcon.Text = MONITOR_PROCESS_NAME;
            this.m_systemTrayIcon.Visible = true;
            this.m_systemTrayIcon.DoubleClick += new System.EventHandler(this.OnConfigure);
            // 
            // MNotify
            // 
            this.MNotify.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_aboutItem,
            this.toolStripSeparator4,
            this.m_passwordProtectItem,
            this.toolStripSeparator3,
            this.m_configureItem,
            this.m_viewConfigurationItem,
            this.m_loadConfigurationItem,
            this.m_clearConfigurationItem,
            this.toolStripSeparator1,
            this.m_clientConnectionsLabel,
            this.m_runItem,
            this.m_pauseItem,
            this.m_stopItem,
            this.toolStripSeparator5,
            this.m_backGroundServiceItem,
            this.m_connectionStatusItem,
            this.toolStripSeparator2,
            this.m_closeItem});
            this.MNotify.Name = "MNotify";
            this.MNotify.Size = new System.Drawing.Size(332, 369);
            this.MNotify.Opened += new System.EventHandler(this.MNotify_Opened);
            this.MNotify.Opening += new System.ComponentModel.CancelEventHandler(this.OnOpenContextMenu);
            // 
            // m_aboutItem
            // 
            this.m_aboutItem.Name = "m_aboutItem";
            this.m_aboutItem.Size = new System.Drawing.Size(331, 24);
            this.m_aboutItem.Text = "&About...";
            this.m_aboutItem.ToolTipText = "Version and contact information.";
            this.m_aboutItem.Click += new System.EventHandler(this.OnAbout);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(328, 6);
            // 
            // m_passwordProtectItem
            // 
            this.m_passwordProtectItem.Name = "m_passwordProtectItem";
            this.m_passwordProtectItem.Size = new System.Drawing.Size(331, 24);
            this.m_passwordProtectItem.Text = "Pass&word Protect Server...";
            this.m_passwordProtectItem.ToolTipText = "Allows password security to be enabled for server.";
            this.m_passwordProtectItem.Click += new System.EventHandler(this.OnPasswordProtectServer);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(328, 6);
            // 
            // m_configureItem
            // 
            this.m_configureItem.Name = "m_configureItem";
            this.m_configureItem.Size = new System.Drawing.Size(331, 24);
            this.m_configureItem.Text = "&Configure Server:";
            this.m_configureItem.ToolTipText = "Opens the configuration tool.";
            this.m_configureItem.Click += new System.EventHandler(this.OnConfigure);
            // 
            // m_viewConfigurationItem
            // 
            this.m_viewConfigurationItem.Name = "m_viewConfigurationItem";
            this.m_viewConfigurationItem.Size = new System.Drawing.Size(331, 24);
            this.m_viewConfigurationItem.Text = "    &View...";
            this.m_viewConfigurationItem.ToolTipText = "Shows current configuration.";
            this.m_viewConfigurationItem.Click += new System.EventHandler(this.OnViewConfiguration);
            // 
            // m_loadConfigurationItem
            // 
            this.m_loadConfigurationItem.Name = "m_loadConfigurationItem";
            this.m_loadConfigurationItem.Size = new System.Drawing.Size(331, 24);
            this.m_loadConfigurationItem.Text = "    &Load...";
            this.m_loadConfigurationItem.ToolTipText = LOAD_CONFIG_TIP;
            this.m_loadConfigurationItem.Click += new System.EventHandler(this.OnLoadConfiguration);
            // 
            // m_clearConfigurationItem
            // 
            this.m_clearConfigurationItem.Name = "m_clearConfigurationItem";
            this.m_clearConfigurationItem.Size = new System.Drawing.Size(331, 24);
            this.m_clearConfigurationItem.Text = "    &Clear";
            this.m_clearConfigurationItem.ToolTipText = CLEAR_CONFIG_TIP;
            this.m_clearConfigurationItem.Click += new System.EventHandler(this.OnClearConfiguration);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(328, 6);
            // 
            // m_clientConnectionsLabel
            // 
            this.m_clientConnectionsLabel.AutoSize = false;
            this.m_clientConnectionsLabel.Name = "m_clientConnectionsLabel";
            this.m_clientConnectionsLabel.Size = new System.Drawing.Size(100, 22);
            this.m_clientConnectionsLabel.Text = "Client Connection:";
            this.m_clientConnectionsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_runItem
            // 
            this.m_runItem.Name = "m_runItem";
            this.m_runItem.Size = new System.Drawing.Size(331, 24);
            this.m_runItem.Text = "    &Run";
            this.m_runItem.ToolTipText = "Allows OPC clients to connect to server.";
            this.m_runItem.Click += new System.EventHandler(this.OnRun);
            // 
            // m_pauseItem
            // 
            this.m_pauseItem.Name = "m_pauseItem";
            this.m_pauseItem.Size = new System.Drawing.Size(331, 24);
            this.m_pauseItem.Text = "    &Pause";
            this.m_pauseItem.ToolTipText = "Temporarily discontinues updates from radios.\r\nOPC clients remain connected.";
            this.m_pauseItem.Click += new System.EventHandler(this.OnPause);
            // 
            // m_stopItem
            // 
            this.m_stopItem.Name = "m_stopItem";
            this.m_stopItem.Size = new System.Drawing.Size(331, 24);
            this.m_stopItem.Text = "    &Stop";
            this.m_stopItem.ToolTipText = "Disconnects OPC clients from server.";
            this.m_stopItem.Click += new System.EventHandler(this.OnStop);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(328, 6);
            // 
            // m_backGroundServiceItem
            // 
            this.m_backGroundServiceItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_bgServiceStartItem,
            this.m_bgServiceStopItem});
            this.m_backGroundServiceItem.Name = "m_backGroundServiceItem";
            this.m_backGroundServiceItem.Size = new System.Drawing.Size(331, 24);
            this.m_backGroundServiceItem.Text = "Background Service";
            // 
            // m_bgServiceStartItem
            // 
            this.m_bgServiceStartItem.Name = "m_bgServiceStartItem";
            this.m_bgServiceStartItem.Size = new System.Drawing.Size(152, 24);
            this.m_bgServiceStartItem.Text = "Start";
            this.m_bgServiceStartItem.Click += new System.EventHandler(this.m_bgServiceStartItem_Click);
            // 
            // m_bgServiceStopItem
            // 
            this.m_bgServiceStopItem.Name = "m_bgServiceStopItem";
            this.m_bgServiceStopItem.Size = new System.Drawing.Size(152, 24);
            this.m_bgServiceStopItem.Text = "Stop";
            this.m_bgServiceStopItem.Click += new System.EventHandler(this.m_bgServiceStopItem_Click);
            // 
            // m_connectionStatusItem
            // 
            this.m_connectionStatusItem.Checked = true;
            this.m_connectionStatusItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_connectionStatusItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_connectItem});
            this.m_connectionStatusItem.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.m_connectionStatusItem.Name = "m_connectionStatusItem";
            this.m_connectionStatusItem.Size = new System.Drawing.Size(331, 24);
            this.m_connectionStatusItem.Text = CONNECTED_STRING;
            // 
            // m_connectItem
            // 
            this.m_connectItem.Name = "m_connectItem";
            this.m_connectItem.Size = new System.Drawing.Size(221, 22);
            this.m_connectItem.Text = DISCONNECT_STRING;
            this.m_connectItem.Click += new System.EventHandler(this.OnConnectDisconnect);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(328, 6);
            // 
            // m_closeItem
            // 
            this.m_closeItem.Name = "m_closeItem";
            this.m_closeItem.Size = new System.Drawing.Size(331, 24);
            this.m_closeItem.Text = "Clos&e Monitor [Server Remains Active]";
            this.m_closeItem.Click += new System.EventHandler(this.OnClose);
            // 
            // m_caption
            // 
            this.m_caption.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_caption.Location = new System.Drawing.Point(19, 18);
            this.m_caption.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.m_caption.Name = "m_caption";
            this.m_caption.Size = new System.Drawing.Size(380, 49);
            this.m_caption.TabIndex = 2;
            this.m_caption.Text = "Initializing RalreTo OPC Monitor.\r\nPlease wait...";
            this.m_caption.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // OPCServerApp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(416, 86);
            this.ControlBox = false;
            this.Controls.Add(this.m_caption);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OPCServerApp";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Monitor";
            this.Shown += new System.EventHandler(this.OnShown);
            this.MNotify.ResumeLayout(false);
            this.ResumeLayout(false);
        }

		#endregion
    }
}
