namespace PelteFen
{
	partial class ConfigApp
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigApp));
			this.m_verticalContainer = new System.Windows.Forms.SplitContainer();
			this.m_horizontalContainer = new System.Windows.Forms.SplitContainer();
			this.m_channelView = new System.Windows.Forms.TreeView();
			this.m_tagBox = new System.Windows.Forms.ListView();
			this.name = new System.Windows.Forms.ColumnHeader();
			this.type = new System.Windows.Forms.ColumnHeader();
			this.m_eventViewer = new System.Windows.Forms.ListView();
			this.DateCol = new System.Windows.Forms.ColumnHeader();
			this.TimeCol = new System.Windows.Forms.ColumnHeader();
			this.TypeCol = new System.Windows.Forms.ColumnHeader();
			this.SourceCol = new System.Windows.Forms.ColumnHeader();
			this.CategoryCol = new System.Windows.Forms.ColumnHeader();
			this.DetailsCol = new System.Windows.Forms.ColumnHeader();
			this.m_menuBar = new System.Windows.Forms.MenuStrip();
			this.m_fileMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_configureToFileMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_CtFNewFileItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_CtFLoadFileItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_CtFSaveFileItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_configureToServerMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_CtSConnectItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_CtSConnectLocalItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_CtSConnectRemoteItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_CtSDisconnectItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.m_CtSSaveCurrentItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_CtSLoadConfigItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_CtSSerializeItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.m_CtSControlMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_CtSRunItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_CtSPauseItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_CtSStopItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_CtSValidateItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
			this.m_exitMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_editMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_addChannelMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_addRadioMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_addTagMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.m_removeMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_clearAllMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.m_settingsMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_dataLoggingItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_viewMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_propertiesMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
			this.m_refreshMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_clearEventLogMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_helpMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_aboutMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_statusStrip = new System.Windows.Forms.StatusStrip();
			this.m_connectedStatus = new System.Windows.Forms.ToolStripStatusLabel();
			this.m_eventViewerMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.m_detailsContextMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_eventContextMenuSep = new System.Windows.Forms.ToolStripSeparator();
			this.m_refreshContextMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_clearContextMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_tagBoxMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.m_tagRefreshContextMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_tagContextSeperator = new System.Windows.Forms.ToolStripSeparator();
			this.m_addTagContextMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_removeTagContextMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_channelViewMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.m_chrdRefreshContextMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_channelContextMenuSep1 = new System.Windows.Forms.ToolStripSeparator();
			this.m_addChannelContextMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_addRadioContextMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_channelContextMenuSep2 = new System.Windows.Forms.ToolStripSeparator();
			this.m_propertiesContextMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_removeChRdContextMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.m_verticalContainer.Panel1.SuspendLayout();
			this.m_verticalContainer.Panel2.SuspendLayout();
			this.m_verticalContainer.SuspendLayout();
			this.m_horizontalContainer.Panel1.SuspendLayout();
			this.m_horizontalContainer.Panel2.SuspendLayout();
			this.m_horizontalContainer.SuspendLayout();
			this.m_menuBar.SuspendLayout();
			this.m_statusStrip.SuspendLayout();
			this.m_eventViewerMenu.SuspendLayout();
			this.m_tagBoxMenu.SuspendLayout();
			this.m_channelViewMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_verticalContainer
			// 
			this.m_verticalContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.m_verticalContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.m_verticalContainer.Location = new System.Drawing.Point(0, 27);
			this.m_verticalContainer.Name = "m_verticalContainer";
			this.m_verticalContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// m_verticalContainer.Panel1
			// 
			this.m_verticalContainer.Panel1.Controls.Add(this.m_horizontalContainer);
			// 
			// m_verticalContainer.Panel2
			// 
			this.m_verticalContainer.Panel2.Controls.Add(this.m_eventViewer);
			this.m_verticalContainer.Size = new System.Drawing.Size(542, 364);
			this.m_verticalContainer.SplitterDistance = 169;
			this.m_verticalContainer.TabIndex = 1;
			this.m_verticalContainer.TabStop = false;
			// 
			// m_horizontalContainer
			// 
			this.m_horizontalContainer.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.m_horizontalContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_horizontalContainer.Location = new System.Drawing.Point(0, 0);
			this.m_horizontalContainer.Name = "m_horizontalContainer";
			// 
			// m_horizontalContainer.Panel1
			// 
			this.m_horizontalContainer.Panel1.Controls.Add(this.m_channelView);
			// 
			// m_horizontalContainer.Panel2
			// 
			this.m_horizontalContainer.Panel2.Controls.Add(this.m_tagBox);
			this.m_horizontalContainer.Size = new System.Drawing.Size(542, 169);
			this.m_horizontalContainer.SplitterDistance = 174;
			this.m_horizontalContainer.TabIndex = 0;
			this.m_horizontalContainer.TabStop = false;
			// 
			// m_channelView
			// 
			this.m_channelView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_channelView.Location = new System.Drawing.Point(0, 0);
			this.m_channelView.Name = "m_channelView";
			this.m_channelView.Size = new System.Drawing.Size(170, 165);
			this.m_channelView.TabIndex = 0;
			this.m_channelView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnSelectionChanged);
			this.m_channelView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnClickChannelView);
			this.m_channelView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDownInTreeView);
			// 
			// m_tagBox
			// 
			this.m_tagBox.AllowColumnReorder = true;
			this.m_tagBox.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.name,
			this.type});
			this.m_tagBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_tagBox.FullRowSelect = true;
			this.m_tagBox.GridLines = true;
			this.m_tagBox.Location = new System.Drawing.Point(0, 0);
			this.m_tagBox.Name = "m_tagBox";
			this.m_tagBox.Size = new System.Drawing.Size(360, 165);
			this.m_tagBox.TabIndex = 0;
			this.m_tagBox.UseCompatibleStateImageBehavior = false;
			this.m_tagBox.View = System.Windows.Forms.View.Details;
			this.m_tagBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnClickTagBox);
			this.m_tagBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDownInTagBox);
			// 
			// name
			// 
			this.name.Text = "Tag Name";
			this.name.Width = 233;
			// 
			// type
			// 
			this.type.Text = "Data Type";
			this.type.Width = 100;
			// 
			// m_eventViewer
			// 
			this.m_eventViewer.AllowColumnReorder = true;
			this.m_eventViewer.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.DateCol,
			this.TimeCol,
			this.TypeCol,
			this.SourceCol,
			this.CategoryCol,
			this.DetailsCol});
			this.m_eventViewer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_eventViewer.FullRowSelect = true;
			this.m_eventViewer.GridLines = true;
			this.m_eventViewer.Location = new System.Drawing.Point(0, 0);
			this.m_eventViewer.Name = "m_eventViewer";
			this.m_eventViewer.Size = new System.Drawing.Size(538, 187);
			this.m_eventViewer.TabIndex = 0;
			this.m_eventViewer.UseCompatibleStateImageBehavior = false;
			this.m_eventViewer.View = System.Windows.Forms.View.Details;
			this.m_eventViewer.DoubleClick += new System.EventHandler(this.OnViewDetails);
			this.m_eventViewer.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnClickEventViewer);
			this.m_eventViewer.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDownInEventViewer);
			// 
			// DateCol
			// 
			this.DateCol.Text = "Date";
			this.DateCol.Width = 70;
			// 
			// TimeCol
			// 
			this.TimeCol.Text = "Time";
			this.TimeCol.Width = 54;
			// 
			// TypeCol
			// 
			this.TypeCol.Text = "Type";
			this.TypeCol.Width = 64;
			// 
			// SourceCol
			// 
			this.SourceCol.Text = "Source";
			this.SourceCol.Width = 112;
			// 
			// CategoryCol
			// 
			this.CategoryCol.Text = "Category";
			this.CategoryCol.Width = 86;
			// 
			// DetailsCol
			// 
			this.DetailsCol.Text = "Details";
			this.DetailsCol.Width = 500;
			// 
			// m_menuBar
			// 
			this.m_menuBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.m_fileMenu,
			this.m_editMenu,
			this.m_viewMenu,
			this.m_helpMenu});
			this.m_menuBar.Location = new System.Drawing.Point(0, 0);
			this.m_menuBar.Name = "m_menuBar";
			this.m_menuBar.Size = new System.Drawing.Size(542, 24);
			this.m_menuBar.TabIndex = 0;
			this.m_menuBar.Text = "menus";
			// 
			// m_fileMenu
			// 
			this.m_fileMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.m_configureToFileMenu,
			this.m_configureToServerMenu,
			this.toolStripSeparator8,
			this.m_exitMenu});
			this.m_fileMenu.Name = "m_fileMenu";
			this.m_fileMenu.Size = new System.Drawing.Size(35, 20);
			this.m_fileMenu.Text = "&File";
			// 
			// m_configureToFileMenu
			// 
			this.m_configureToFileMenu.Checked = true;
			this.m_configureToFileMenu.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_configureToFileMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.m_CtFNewFileItem,
			this.m_CtFLoadFileItem,
			this.m_CtFSaveFileItem});
			this.m_configureToFileMenu.Name = "m_configureToFileMenu";
			this.m_configureToFileMenu.Size = new System.Drawing.Size(180, 22);
			this.m_configureToFileMenu.Text = "Configure to &File";
			this.m_configureToFileMenu.ToolTipText = "File options while in \"configure to file\" mode.";
			// 
			// m_CtFNewFileItem
			// 
			this.m_CtFNewFileItem.Name = "m_CtFNewFileItem";
			this.m_CtFNewFileItem.Size = new System.Drawing.Size(164, 22);
			this.m_CtFNewFileItem.Text = "&New File";
			this.m_CtFNewFileItem.ToolTipText = "Clears current configuration.";
			this.m_CtFNewFileItem.Click += new System.EventHandler(this.OnNewXml);
			// 
			// m_CtFLoadFileItem
			// 
			this.m_CtFLoadFileItem.Name = "m_CtFLoadFileItem";
			this.m_CtFLoadFileItem.Size = new System.Drawing.Size(164, 22);
			this.m_CtFLoadFileItem.Text = "&Load from File...";
			this.m_CtFLoadFileItem.ToolTipText = "Opens a configuration file for editing.";
			this.m_CtFLoadFileItem.Click += new System.EventHandler(this.OnOpenXml);
			// 
			// m_CtFSaveFileItem
			// 
			this.m_CtFSaveFileItem.Name = "m_CtFSaveFileItem";
			this.m_CtFSaveFileItem.Size = new System.Drawing.Size(164, 22);
			this.m_CtFSaveFileItem.Text = "&Save to File...";
			this.m_CtFSaveFileItem.ToolTipText = "Saves a configuration out to file.";
			this.m_CtFSaveFileItem.Click += new System.EventHandler(this.OnSaveXml);
			// 
			// m_configureToServerMenu
			// 
			this.m_configureToServerMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.m_CtSConnectItem,
			this.m_CtSDisconnectItem,
			this.toolStripSeparator2,
			this.m_CtSSaveCurrentItem,
			this.m_CtSLoadConfigItem,
			this.m_CtSSerializeItem,
			this.toolStripSeparator3,
			this.m_CtSControlMenu,
			this.m_CtSValidateItem});
			this.m_configureToServerMenu.Name = "m_configureToServerMenu";
			this.m_configureToServerMenu.Size = new System.Drawing.Size(180, 22);
			this.m_configureToServerMenu.Text = "Configure to &Server";
			this.m_configureToServerMenu.ToolTipText = "File options while in \"configure to server\" mode.";
			this.m_configureToServerMenu.DropDownOpening += new System.EventHandler(this.OnOpenConfigSrvMenu);
			// 
			// m_CtSConnectItem
			// 
			this.m_CtSConnectItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.m_CtSConnectLocalItem,
			this.m_CtSConnectRemoteItem});
			this.m_CtSConnectItem.Name = "m_CtSConnectItem";
			this.m_CtSConnectItem.Size = new System.Drawing.Size(261, 22);
			this.m_CtSConnectItem.Text = "&Connect to Server";
			this.m_CtSConnectItem.ToolTipText = "Contains options for connecting to a server and switching to \"configure to server\" mode.";
			// 
			// m_CtSConnectLocalItem
			// 
			this.m_CtSConnectLocalItem.Name = "m_CtSConnectLocalItem";
			this.m_CtSConnectLocalItem.Size = new System.Drawing.Size(169, 22);
			this.m_CtSConnectLocalItem.Text = "&Local Server";
			this.m_CtSConnectLocalItem.ToolTipText = "Connects to a RalreTo OPC Server that is running on the same machine.";
			this.m_CtSConnectLocalItem.Click += new System.EventHandler(this.OnConnectLocal);
			// 
			// m_CtSConnectRemoteItem
			// 
			this.m_CtSConnectRemoteItem.Name = "m_CtSConnectRemoteItem";
			this.m_CtSConnectRemoteItem.Size = new System.Drawing.Size(169, 22);
			this.m_CtSConnectRemoteItem.Text = "&Remote Server...";
			this.m_CtSConnectRemoteItem.ToolTipText = "Connects to a RalreTo OPC Server that is running on another machine.";
			this.m_CtSConnectRemoteItem.Click += new System.EventHandler(this.OnConnectRemote);
			// 
			// m_CtSDisconnectItem
			// 
			this.m_CtSDisconnectItem.Name = "m_CtSDisconnectItem";
			this.m_CtSDisconnectItem.Size = new System.Drawing.Size(261, 22);
			this.m_CtSDisconnectItem.Text = "&Disconnect from Server";
			this.m_CtSDisconnectItem.ToolTipText = "Disconnects from server and switches back to \"configure to file\" mode.";
			this.m_CtSDisconnectItem.Click += new System.EventHandler(this.OnDisconnect);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(258, 6);
			// 
			// m_CtSSaveCurrentItem
			// 
			this.m_CtSSaveCurrentItem.Name = "m_CtSSaveCurrentItem";
			this.m_CtSSaveCurrentItem.Size = new System.Drawing.Size(261, 22);
			this.m_CtSSaveCurrentItem.Text = "&Save Current Configuration to File...";
			this.m_CtSSaveCurrentItem.ToolTipText = "Saves the current server configuration out to file.";
			this.m_CtSSaveCurrentItem.Click += new System.EventHandler(this.OnSaveXml);
			// 
			// m_CtSLoadConfigItem
			// 
			this.m_CtSLoadConfigItem.Name = "m_CtSLoadConfigItem";
			this.m_CtSLoadConfigItem.Size = new System.Drawing.Size(261, 22);
			this.m_CtSLoadConfigItem.Text = "&Load Configuration  from File...";
			this.m_CtSLoadConfigItem.ToolTipText = "Loads a configuration file into the server.";
			this.m_CtSLoadConfigItem.Click += new System.EventHandler(this.OnLoadConfig);
			// 
			// m_CtSSerializeItem
			// 
			this.m_CtSSerializeItem.Name = "m_CtSSerializeItem";
			this.m_CtSSerializeItem.Size = new System.Drawing.Size(261, 22);
			this.m_CtSSerializeItem.Text = "Seriali&ze Server";
			this.m_CtSSerializeItem.ToolTipText = "Causes server to save its configuration to disc to make it persistent.\r\nOccurs automatically when switching out of configure to server mode or closing application.";
			this.m_CtSSerializeItem.Click += new System.EventHandler(this.OnForceSerialize);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(258, 6);
			// 
			// m_CtSControlMenu
			// 
			this.m_CtSControlMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.m_CtSRunItem,
			this.m_CtSPauseItem,
			this.m_CtSStopItem});
			this.m_CtSControlMenu.Name = "m_CtSControlMenu";
			this.m_CtSControlMenu.Size = new System.Drawing.Size(261, 22);
			this.m_CtSControlMenu.Text = "Con&trol Server";
			this.m_CtSControlMenu.ToolTipText = "Contains options for controling client connections to the server. \r\nServer must be stopped for editing to occur.";
			// 
			// m_CtSRunItem
			// 
			this.m_CtSRunItem.Name = "m_CtSRunItem";
			this.m_CtSRunItem.Size = new System.Drawing.Size(114, 22);
			this.m_CtSRunItem.Text = "&Run";
			this.m_CtSRunItem.ToolTipText = "Allows OPC clients to connect to the server.";
			this.m_CtSRunItem.Click += new System.EventHandler(this.OnStartServer);
			// 
			// m_CtSPauseItem
			// 
			this.m_CtSPauseItem.Name = "m_CtSPauseItem";
			this.m_CtSPauseItem.Size = new System.Drawing.Size(114, 22);
			this.m_CtSPauseItem.Text = "&Pause";
			this.m_CtSPauseItem.ToolTipText = "Temporarily discontinues updates from radios.\r\nOPC clients remain connected to the server.";
			this.m_CtSPauseItem.Click += new System.EventHandler(this.OnPauseServer);
			// 
			// m_CtSStopItem
			// 
			this.m_CtSStopItem.Name = "m_CtSStopItem";
			this.m_CtSStopItem.Size = new System.Drawing.Size(114, 22);
			this.m_CtSStopItem.Text = "&Stop";
			this.m_CtSStopItem.ToolTipText = "Disconnects OPC clients from the server.";
			this.m_CtSStopItem.Click += new System.EventHandler(this.OnStopServer);
			// 
			// m_CtSValidateItem
			// 
			this.m_CtSValidateItem.Name = "m_CtSValidateItem";
			this.m_CtSValidateItem.Size = new System.Drawing.Size(261, 22);
			this.m_CtSValidateItem.Text = "&Validate Configuration";
			this.m_CtSValidateItem.ToolTipText = "Brings up dialog for viewing and validating current server configuration.";
			this.m_CtSValidateItem.Click += new System.EventHandler(this.OnValidate);
			// 
			// toolStripSeparator8
			// 
			this.toolStripSeparator8.Name = "toolStripSeparator8";
			this.toolStripSeparator8.Size = new System.Drawing.Size(177, 6);
			// 
			// m_exitMenu
			// 
			this.m_exitMenu.Name = "m_exitMenu";
			this.m_exitMenu.Size = new System.Drawing.Size(180, 22);
			this.m_exitMenu.Text = "&Exit";
			this.m_exitMenu.ToolTipText = "Close application.";
			this.m_exitMenu.Click += new System.EventHandler(this.OnExitMenu);
			// 
			// m_editMenu
			// 
			this.m_editMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.m_addChannelMenu,
			this.m_addRadioMenu,
			this.m_addTagMenu,
			this.toolStripSeparator4,
			this.m_removeMenu,
			this.m_clearAllMenu,
			this.toolStripSeparator5,
			this.m_settingsMenu,
			this.m_dataLoggingItem});
			this.m_editMenu.Name = "m_editMenu";
			this.m_editMenu.Size = new System.Drawing.Size(37, 20);
			this.m_editMenu.Text = "&Edit";
			this.m_editMenu.DropDownOpening += new System.EventHandler(this.OnOpenEditMenu);
			// 
			// m_addChannelMenu
			// 
			this.m_addChannelMenu.Name = "m_addChannelMenu";
			this.m_addChannelMenu.Size = new System.Drawing.Size(185, 22);
			this.m_addChannelMenu.Text = "Add &Channel...";
			this.m_addChannelMenu.ToolTipText = "Add a radio channel to configuration.";
			this.m_addChannelMenu.Click += new System.EventHandler(this.OnAddChannel);
			// 
			// m_addRadioMenu
			// 
			this.m_addRadioMenu.Name = "m_addRadioMenu";
			this.m_addRadioMenu.Size = new System.Drawing.Size(185, 22);
			this.m_addRadioMenu.Text = "Add &Radio...";
			this.m_addRadioMenu.ToolTipText = "Add a radio to configuration.";
			this.m_addRadioMenu.Click += new System.EventHandler(this.OnAddRadio);
			// 
			// m_addTagMenu
			// 
			this.m_addTagMenu.Name = "m_addTagMenu";
			this.m_addTagMenu.Size = new System.Drawing.Size(185, 22);
			this.m_addTagMenu.Text = "Add/Remove &Tags...";
			this.m_addTagMenu.ToolTipText = "Add or remove tags from configuration.";
			this.m_addTagMenu.Click += new System.EventHandler(this.OnAddTags);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(182, 6);
			// 
			// m_removeMenu
			// 
			this.m_removeMenu.Name = "m_removeMenu";
			this.m_removeMenu.Size = new System.Drawing.Size(185, 22);
			this.m_removeMenu.Text = "R&emove Item";
			this.m_removeMenu.ToolTipText = "Removes the selected item from the configuration.";
			this.m_removeMenu.Click += new System.EventHandler(this.OnRemoveItem);
			// 
			// m_clearAllMenu
			// 
			this.m_clearAllMenu.Name = "m_clearAllMenu";
			this.m_clearAllMenu.Size = new System.Drawing.Size(185, 22);
			this.m_clearAllMenu.Text = "Clear &All";
			this.m_clearAllMenu.ToolTipText = "Removes all items from the configuration.";
			this.m_clearAllMenu.Click += new System.EventHandler(this.OnClearAll);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(182, 6);
			// 
			// m_settingsMenu
			// 
			this.m_settingsMenu.Name = "m_settingsMenu";
			this.m_settingsMenu.Size = new System.Drawing.Size(185, 22);
			this.m_settingsMenu.Text = "&Server Settings...";
			this.m_settingsMenu.ToolTipText = "Examine and modify various server settings.";
			this.m_settingsMenu.Click += new System.EventHandler(this.OnShowSettingsDlg);
			// 
			// m_dataLoggingItem
			// 
			this.m_dataLoggingItem.Name = "m_dataLoggingItem";
			this.m_dataLoggingItem.Size = new System.Drawing.Size(185, 22);
			this.m_dataLoggingItem.Text = "Data &Logging...";
			this.m_dataLoggingItem.Click += new System.EventHandler(this.OnEditDataLogging);
			// 
			// m_viewMenu
			// 
			this.m_viewMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.m_propertiesMenu,
			this.toolStripSeparator10,
			this.m_refreshMenu,
			this.m_clearEventLogMenu});
			this.m_viewMenu.Name = "m_viewMenu";
			this.m_viewMenu.Size = new System.Drawing.Size(41, 20);
			this.m_viewMenu.Text = "&View";
			this.m_viewMenu.DropDownOpening += new System.EventHandler(this.OnOpenViewMenu);
			// 
			// m_propertiesMenu
			// 
			this.m_propertiesMenu.Name = "m_propertiesMenu";
			this.m_propertiesMenu.Size = new System.Drawing.Size(161, 22);
			this.m_propertiesMenu.Text = "&Properties";
			this.m_propertiesMenu.ToolTipText = "View or modify channel or radio properties.";
			this.m_propertiesMenu.Click += new System.EventHandler(this.OnDisplayProperties);
			// 
			// toolStripSeparator10
			// 
			this.toolStripSeparator10.Name = "toolStripSeparator10";
			this.toolStripSeparator10.Size = new System.Drawing.Size(158, 6);
			// 
			// m_refreshMenu
			// 
			this.m_refreshMenu.Name = "m_refreshMenu";
			this.m_refreshMenu.Size = new System.Drawing.Size(161, 22);
			this.m_refreshMenu.Text = "&Refresh";
			this.m_refreshMenu.ToolTipText = "Update event log and configuration.";
			this.m_refreshMenu.Click += new System.EventHandler(this.OnRefresh);
			// 
			// m_clearEventLogMenu
			// 
			this.m_clearEventLogMenu.Name = "m_clearEventLogMenu";
			this.m_clearEventLogMenu.Size = new System.Drawing.Size(161, 22);
			this.m_clearEventLogMenu.Text = "&Clear Event Log";
			this.m_clearEventLogMenu.ToolTipText = "Clear all logged events.";
			this.m_clearEventLogMenu.Click += new System.EventHandler(this.OnClearEventLog);
			// 
			// m_helpMenu
			// 
			this.m_helpMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.m_aboutMenu});
			this.m_helpMenu.Name = "m_helpMenu";
			this.m_helpMenu.Size = new System.Drawing.Size(40, 20);
			this.m_helpMenu.Text = "&Help";
			// 
			// m_aboutMenu
			// 
			this.m_aboutMenu.Name = "m_aboutMenu";
			this.m_aboutMenu.Size = new System.Drawing.Size(126, 22);
			this.m_aboutMenu.Text = "&About...";
			this.m_aboutMenu.ToolTipText = "View build and revision information.";
			this.m_aboutMenu.Click += new System.EventHandler(this.OnAbout);
			// 
			// m_statusStrip
			// 
			this.m_statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.m_connectedStatus});
			this.m_statusStrip.Location = new System.Drawing.Point(0, 394);
			this.m_statusStrip.Name = "m_statusStrip";
			this.m_statusStrip.Size = new System.Drawing.Size(542, 22);
			this.m_statusStrip.TabIndex = 5;
			this.m_statusStrip.Text = "Status Bar";
			// 
			// m_connectedStatus
			// 
			this.m_connectedStatus.Name = "m_connectedStatus";
			this.m_connectedStatus.Size = new System.Drawing.Size(0, 17);
			// 
			// m_eventViewerMenu
			// 
			this.m_eventViewerMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.m_detailsContextMenu,
			this.m_eventContextMenuSep,
			this.m_refreshContextMenu,
			this.m_clearContextMenu});
			this.m_eventViewerMenu.Name = "m_eventViewerMenu";
			this.m_eventViewerMenu.ShowImageMargin = false;
			this.m_eventViewerMenu.Size = new System.Drawing.Size(130, 76);
			// 
			// m_detailsContextMenu
			// 
			this.m_detailsContextMenu.Name = "m_detailsContextMenu";
			this.m_detailsContextMenu.Size = new System.Drawing.Size(129, 22);
			this.m_detailsContextMenu.Text = "&View Details...";
			this.m_detailsContextMenu.ToolTipText = "Opens text box containing full detail report on selected event.";
			this.m_detailsContextMenu.Click += new System.EventHandler(this.OnDisplayProperties);
			// 
			// m_eventContextMenuSep
			// 
			this.m_eventContextMenuSep.Name = "m_eventContextMenuSep";
			this.m_eventContextMenuSep.Size = new System.Drawing.Size(126, 6);
			// 
			// m_refreshContextMenu
			// 
			this.m_refreshContextMenu.Name = "m_refreshContextMenu";
			this.m_refreshContextMenu.Size = new System.Drawing.Size(129, 22);
			this.m_refreshContextMenu.Text = "&Refresh";
			this.m_refreshContextMenu.ToolTipText = "Updates event viewer.";
			this.m_refreshContextMenu.Click += new System.EventHandler(this.OnRefreshEvents);
			// 
			// m_clearContextMenu
			// 
			this.m_clearContextMenu.Name = "m_clearContextMenu";
			this.m_clearContextMenu.Size = new System.Drawing.Size(129, 22);
			this.m_clearContextMenu.Text = "&Clear";
			this.m_clearContextMenu.ToolTipText = "Clears all events from log.";
			this.m_clearContextMenu.Click += new System.EventHandler(this.OnClearEventLog);
			// 
			// m_tagBoxMenu
			// 
			this.m_tagBoxMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.m_tagRefreshContextMenu,
			this.m_tagContextSeperator,
			this.m_addTagContextMenu,
			this.m_removeTagContextMenu});
			this.m_tagBoxMenu.Name = "m_tagBoxMenu";
			this.m_tagBoxMenu.ShowImageMargin = false;
			this.m_tagBoxMenu.Size = new System.Drawing.Size(161, 76);
			// 
			// m_tagRefreshContextMenu
			// 
			this.m_tagRefreshContextMenu.Name = "m_tagRefreshContextMenu";
			this.m_tagRefreshContextMenu.Size = new System.Drawing.Size(160, 22);
			this.m_tagRefreshContextMenu.Text = "Re&fresh";
			this.m_tagRefreshContextMenu.Click += new System.EventHandler(this.OnRefreshConfig);
			// 
			// m_tagContextSeperator
			// 
			this.m_tagContextSeperator.Name = "m_tagContextSeperator";
			this.m_tagContextSeperator.Size = new System.Drawing.Size(157, 6);
			// 
			// m_addTagContextMenu
			// 
			this.m_addTagContextMenu.Name = "m_addTagContextMenu";
			this.m_addTagContextMenu.Size = new System.Drawing.Size(160, 22);
			this.m_addTagContextMenu.Text = "Add/Remove &Tags...";
			this.m_addTagContextMenu.ToolTipText = "Add or remove tags from configuration.";
			this.m_addTagContextMenu.Click += new System.EventHandler(this.OnAddTags);
			// 
			// m_removeTagContextMenu
			// 
			this.m_removeTagContextMenu.Name = "m_removeTagContextMenu";
			this.m_removeTagContextMenu.Size = new System.Drawing.Size(160, 22);
			this.m_removeTagContextMenu.Text = "&Remove";
			this.m_removeTagContextMenu.ToolTipText = "Removes the selected item from the configuration.";
			this.m_removeTagContextMenu.Click += new System.EventHandler(this.OnRemoveTag);
			// 
			// m_channelViewMenu
			// 
			this.m_channelViewMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.m_chrdRefreshContextMenu,
			this.m_channelContextMenuSep1,
			this.m_addChannelContextMenu,
			this.m_addRadioContextMenu,
			this.m_channelContextMenuSep2,
			this.m_propertiesContextMenu,
			this.m_removeChRdContextMenu});
			this.m_channelViewMenu.Name = "m_channelViewMenu";
			this.m_channelViewMenu.ShowImageMargin = false;
			this.m_channelViewMenu.Size = new System.Drawing.Size(134, 126);
			// 
			// m_chrdRefreshContextMenu
			// 
			this.m_chrdRefreshContextMenu.Name = "m_chrdRefreshContextMenu";
			this.m_chrdRefreshContextMenu.Size = new System.Drawing.Size(133, 22);
			this.m_chrdRefreshContextMenu.Text = "Re&fresh";
			this.m_chrdRefreshContextMenu.Click += new System.EventHandler(this.OnRefreshConfig);
			// 
			// m_channelContextMenuSep1
			// 
			this.m_channelContextMenuSep1.Name = "m_channelContextMenuSep1";
			this.m_channelContextMenuSep1.Size = new System.Drawing.Size(130, 6);
			// 
			// m_addChannelContextMenu
			// 
			this.m_addChannelContextMenu.Name = "m_addChannelContextMenu";
			this.m_addChannelContextMenu.Size = new System.Drawing.Size(133, 22);
			this.m_addChannelContextMenu.Text = "Add &Channel...";
			this.m_addChannelContextMenu.ToolTipText = "Add a radio channel to configuration.";
			this.m_addChannelContextMenu.Click += new System.EventHandler(this.OnAddChannel);
			// 
			// m_addRadioContextMenu
			// 
			this.m_addRadioContextMenu.Name = "m_addRadioContextMenu";
			this.m_addRadioContextMenu.Size = new System.Drawing.Size(133, 22);
			this.m_addRadioContextMenu.Text = "Add R&adio...";
			this.m_addRadioContextMenu.ToolTipText = "Add a radio to configuration.";
			this.m_addRadioContextMenu.Click += new System.EventHandler(this.OnAddRadio);
			// 
			// m_channelContextMenuSep2
			// 
			this.m_channelContextMenuSep2.Name = "m_channelContextMenuSep2";
			this.m_channelContextMenuSep2.Size = new System.Drawing.Size(130, 6);
			// 
			// m_propertiesContextMenu
			// 
			this.m_propertiesContextMenu.Name = "m_propertiesContextMenu";
			this.m_propertiesContextMenu.Size = new System.Drawing.Size(133, 22);
			this.m_propertiesContextMenu.Text = "&Properties...";
			this.m_propertiesContextMenu.ToolTipText = "View or modify channel or radio properties.";
			this.m_propertiesContextMenu.Click += new System.EventHandler(this.OnDisplayProperties);
			// 
			// m_removeChRdContextMenu
			// 
			this.m_removeChRdContextMenu.Name = "m_removeChRdContextMenu";
			this.m_removeChRdContextMenu.Size = new System.Drawing.Size(133, 22);
			this.m_removeChRdContextMenu.Text = "&Remove";
			this.m_removeChRdContextMenu.ToolTipText = "Removes the selected item from the configuration.";
			this.m_removeChRdContextMenu.Click += new System.EventHandler(this.OnRemoveChannelRadio);
			// 
			// ConfigApp
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(542, 416);
			this.Controls.Add(this.m_statusStrip);
			this.Controls.Add(this.m_verticalContainer);
			this.Controls.Add(this.m_menuBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MainMenuStrip = this.m_menuBar;
			this.Name = "ConfigApp";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "RalreTo OPC Server Configuration";
			this.Shown += new System.EventHandler(this.OnShown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDownInApp);
			this.m_verticalContainer.Panel1.ResumeLayout(false);
			this.m_verticalContainer.Panel2.ResumeLayout(false);
			this.m_verticalContainer.ResumeLayout(false);
			this.m_horizontalContainer.Panel1.ResumeLayout(false);
			this.m_horizontalContainer.Panel2.ResumeLayout(false);
			this.m_horizontalContainer.ResumeLayout(false);
			this.m_menuBar.ResumeLayout(false);
			this.m_menuBar.PerformLayout();
			this.m_statusStrip.ResumeLayout(false);
			this.m_statusStrip.PerformLayout();
			this.m_eventViewerMenu.ResumeLayout(false);
			this.m_tagBoxMenu.ResumeLayout(false);
			this.m_channelViewMenu.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.SplitContainer m_verticalContainer;
		private System.Windows.Forms.MenuStrip m_menuBar;
		private System.Windows.Forms.SplitContainer m_horizontalContainer;
		private System.Windows.Forms.ToolStripMenuItem m_fileMenu;
		private System.Windows.Forms.ToolStripMenuItem m_exitMenu;
		private System.Windows.Forms.ToolStripMenuItem m_editMenu;
		private System.Windows.Forms.ToolStripMenuItem m_addChannelMenu;
		private System.Windows.Forms.ToolStripMenuItem m_addRadioMenu;
		private System.Windows.Forms.ToolStripMenuItem m_addTagMenu;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripMenuItem m_helpMenu;
		private System.Windows.Forms.ToolStripMenuItem m_aboutMenu;
		private System.Windows.Forms.TreeView m_channelView;
		private System.Windows.Forms.ToolStripMenuItem m_removeMenu;
		private System.Windows.Forms.StatusStrip m_statusStrip;
		private System.Windows.Forms.ToolStripStatusLabel m_connectedStatus;
		private System.Windows.Forms.ListView m_eventViewer;
		private System.Windows.Forms.ColumnHeader DateCol;
		private System.Windows.Forms.ColumnHeader TimeCol;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
		private System.Windows.Forms.ToolStripMenuItem m_viewMenu;
		private System.Windows.Forms.ToolStripMenuItem m_refreshMenu;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private System.Windows.Forms.ToolStripMenuItem m_settingsMenu;
		private System.Windows.Forms.ToolStripMenuItem m_propertiesMenu;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
		private System.Windows.Forms.ColumnHeader SourceCol;
		private System.Windows.Forms.ColumnHeader DetailsCol;
		private System.Windows.Forms.ColumnHeader TypeCol;
		private System.Windows.Forms.ColumnHeader CategoryCol;
		private System.Windows.Forms.ContextMenuStrip m_eventViewerMenu;
		private System.Windows.Forms.ToolStripMenuItem m_clearEventLogMenu;
		private System.Windows.Forms.ToolStripMenuItem m_detailsContextMenu;
		private System.Windows.Forms.ToolStripSeparator m_eventContextMenuSep;
		private System.Windows.Forms.ToolStripMenuItem m_clearContextMenu;
		private System.Windows.Forms.ToolStripMenuItem m_refreshContextMenu;
		private System.Windows.Forms.ContextMenuStrip m_tagBoxMenu;
		private System.Windows.Forms.ToolStripMenuItem m_addTagContextMenu;
		private System.Windows.Forms.ToolStripMenuItem m_removeTagContextMenu;
		private System.Windows.Forms.ContextMenuStrip m_channelViewMenu;
		private System.Windows.Forms.ToolStripMenuItem m_removeChRdContextMenu;
		private System.Windows.Forms.ToolStripMenuItem m_addChannelContextMenu;
		private System.Windows.Forms.ToolStripMenuItem m_addRadioContextMenu;
		private System.Windows.Forms.ToolStripMenuItem m_tagRefreshContextMenu;
		private System.Windows.Forms.ToolStripSeparator m_tagContextSeperator;
		private System.Windows.Forms.ToolStripMenuItem m_chrdRefreshContextMenu;
		private System.Windows.Forms.ToolStripSeparator m_channelContextMenuSep1;
		private System.Windows.Forms.ToolStripMenuItem m_propertiesContextMenu;
		private System.Windows.Forms.ToolStripSeparator m_channelContextMenuSep2;
		private System.Windows.Forms.ToolStripMenuItem m_configureToFileMenu;
		private System.Windows.Forms.ToolStripMenuItem m_configureToServerMenu;
		private System.Windows.Forms.ToolStripMenuItem m_CtSConnectItem;
		private System.Windows.Forms.ToolStripMenuItem m_CtSDisconnectItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem m_CtSSaveCurrentItem;
		private System.Windows.Forms.ToolStripMenuItem m_CtSLoadConfigItem;
		private System.Windows.Forms.ToolStripMenuItem m_clearAllMenu;
		private System.Windows.Forms.ToolStripMenuItem m_CtFNewFileItem;
		private System.Windows.Forms.ToolStripMenuItem m_CtFLoadFileItem;
		private System.Windows.Forms.ToolStripMenuItem m_CtFSaveFileItem;
		private System.Windows.Forms.ToolStripMenuItem m_CtSConnectLocalItem;
		private System.Windows.Forms.ToolStripMenuItem m_CtSConnectRemoteItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripMenuItem m_CtSControlMenu;
		private System.Windows.Forms.ToolStripMenuItem m_CtSRunItem;
		private System.Windows.Forms.ToolStripMenuItem m_CtSPauseItem;
		private System.Windows.Forms.ToolStripMenuItem m_CtSStopItem;
		private System.Windows.Forms.ToolStripMenuItem m_CtSSerializeItem;
		private System.Windows.Forms.ToolStripMenuItem m_CtSValidateItem;
		private System.Windows.Forms.ListView m_tagBox;
		private System.Windows.Forms.ColumnHeader name;
		private System.Windows.Forms.ColumnHeader type;
		private System.Windows.Forms.ToolStripMenuItem m_dataLoggingItem;
	}
}
