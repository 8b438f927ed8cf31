#region

using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using ZalnoLio;

#endregion

namespace RalreTo_Common
{
    /// <summary>
    /// Auto generated class by Visual Studio to create a dialog box
    /// </summary>
    public class ViewConfigDlg : Form
    {
        #region Constants

        /// <summary>
        /// Colours for a radio, channel or tag row that validated or failed. Color.Empty is used to
        /// return a node to the default colour.
        /// </summary>
        private readonly System.Drawing.Color SUCCESS_COLOR = Color.Lime;
        private readonly System.Drawing.Color FAILURE_COLOR = Color.Red;

        #endregion

        #region Private Data

        /// <summary>
        /// Set on the first Validate click, even if that validation then fails. Until it is set,
        /// the tag viewer leaves the value cell blank and the row uncoloured.
        /// </summary>
        private bool m_validated;
        private StreamWriter m_logger;
        /// <summary>
        /// Contains a list of all the radios and their associated tags,
        /// including the validation status of each tag
        /// </summary>
        private Dictionary<string, List<ItemValidationData>> m_radioTags =
            new Dictionary<string, List<ItemValidationData>>();

        #endregion

        #region ViewerConstants

        enum TagViewerColumns
        {
            NAME,
            QUALITY,
            VALUE,
            SIZE
        }

        #endregion

        #region User Interface Objects

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TreeView m_configurationViewer;
        private ServerConnection m_serverConnection;
        private System.Windows.Forms.Button m_validate;
        private System.Windows.Forms.Button m_close;
        private System.Windows.Forms.ListView m_tagViewer;
        private System.Windows.Forms.ColumnHeader TagName;
        private System.Windows.Forms.ColumnHeader TagValue;
        private System.Windows.Forms.TextBox m_validating;
        private System.Windows.Forms.ColumnHeader TagType;

        #endregion

        #region Data storage class

        /* Needed because we have to store more data for validation */
        public class ItemValidationData
        {
            public ItemValidationData()
            {
                name = null;
                type = null;
                status = false;
                value = null;
            }
            public ItemValidationData(String newName)
            {
                name = newName;
                type = null;
                status = false;
                value = null;
            }
            public ItemValidationData(String newName, String newType, 
                bool newStatus, Object newValue)
            {
                name = newName;
                type = newType;
                status = newStatus;
                value = newValue;
            }
            public String name;
            public String type;
            /// <summary>
            /// Only displayed after a Validate click. Before that the row is neither green nor red,
            /// whatever this holds.
            /// </summary>
            public bool status;
            public Object value; //UNKNOWN will be displayed if null
        }

        #endregion

        #region Constructor and Destructor

        /* Constructor */
        public ViewConfigDlg(ServerConnection connection)
        {
            InitializeComponent();
            m_serverConnection = connection;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Optional. WriteEvent writes nothing while no writer has been set.
        /// </summary>
        public StreamWriter Log { set { m_logger = value; } }

        #endregion

        #region Public Methods

        // Write to log
        public void WriteEvent(Exception ex)
        {
            if (m_logger != null)
            {
                // Flushed after every line so entries already written stay in the file if the
                // program stops abruptly.
                m_logger.WriteLine(DateTime.Now.ToString() + ": " + ex.ToString());
                m_logger.Flush();
            }
        }
        public void WriteEvent(String message)
        {
            if (m_logger != null)
            {
                m_logger.WriteLine(DateTime.Now.ToString() + ": " + message);
                m_logger.Flush();
            }
        }


        /// <summary>
        /// Controls the state of the Validate button
        /// </summary>
        public bool EnableValidate
        {
            get
            {
                return this.m_validate.Enabled;
            }
            set
            {
                this.m_validate.Enabled = value;
            }
        }

        /// <summary>
        /// Populates the configuration viewer when the dialog is initially shown
        /// </summary>
        /// <param name="e">The Arguments for the Show event</param>
        protected override void OnShown(EventArgs e)
        {
            try
            {
                // We haven't tried to validate the configuration yet
                m_validated = false;

                // Stop the tree viewer from redrawing to prevent flickering
                m_configurationViewer.BeginUpdate();

                // Clean out the tree in case it's populated
                m_configurationViewer.Nodes.Clear();

                // Get all the channels
                ChannelData[] channels = m_serverConnection.Server_GetChannels();
                // The tree has two levels, channels and then radios. Tags are not put in the tree;
                // they are kept only in m_radioTags.
                foreach (ChannelData channel in channels)
                {
                    // Add the channel name to the configuration viewer
                    TreeNode tn = m_configurationViewer.Nodes.Add(channel.name);

                    // Get all the radios for this channel
                    RadioData[] radios = m_serverConnection.Server_GetRadios(channel.name);
                    // Each radio's tag list is stored under channel + '.' + radio name. OnValidate
                    // and UpdateTagViewer rebuild that key from the node texts, so node text and
                    // key must stay identical. A repeated key makes Dictionary.Add throw, which
                    // the general handler below reports.
                    foreach (RadioData radio in radios)
                    {
                        // Add the radio to the configuration viewer
                        tn.Nodes.Add(radio.name);

                        // Get the tags and stick them with the radio too
                        TagData[] tags = m_serverConnection.Server_GetTags(
                            radio.channel, radio.name);

                        // This list is string so we can retrieve it later O(1) time
                        List<ItemValidationData> tagValues = new List<ItemValidationData>();
                        foreach (TagData tag in tags)
                        {
                            // Add the tag to this radio's list
                            ItemValidationData ivd = new ItemValidationData();
                            ivd.name = tag.name;
                            ivd.type = tag.type;

                            // Not shown until a validation overwrites it.
                            ivd.status = true;
                            ivd.value = null;
                            
                            tagValues.Add(ivd);
                        }

                        // Add this list to the hash map so we can retrieve it later
                        m_radioTags.Add(radio.channel + '.' + radio.name, 
                            tagValues);
                    }
                }
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // A communication failure only sets the status box; no dialog is shown and nothing
                // is logged.
                m_validating.Text = "Error!";
                m_validating.Update();
            }
            catch (Exception ex)
            {
                if (MessageBox.Show(
                    "An error occurred while trying to view current configuration. \n" +
                    "Show details?",
                    "Failed to View Configuration",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    MessageBox.Show(ex.ToString(), "Details");
                }

                m_validating.Text = "Error!";
                m_validating.Update();
            }
            finally
            {
                // The tree repaints again and Shown is raised, whether or not the fetch failed.
                m_configurationViewer.EndUpdate();

                base.OnShown(e);
            }
        }

        /// <summary>
        /// Tells the Radio Connection to validate the current configuration
        /// </summary>
        /// <param name="sender">The generated sender object</param>
        /// <param name="e">The arguments for the event</param>
        private void OnValidate(object sender, EventArgs e)
        {
            try
            {
                // Set before any server call, so tag rows are coloured from the stored status even
                // if the loop stops partway.
                m_validated = true;
                m_validating.Text = "Validating...";
                m_validating.Update();

                // Prevent the tree viewer from redrawing every operation to reduce flickering
                m_configurationViewer.BeginUpdate();

                // Go throughs all the radios in the tree viewer and validate
                System.Collections.IEnumerator ie = m_configurationViewer.Nodes.GetEnumerator();
                while (ie.MoveNext())
                {
                    #region Channel Status Checks

                    // Channel colour rule: null while no radio with tags has been seen; true once
                    // any such radio validates; false only if every such radio failed. A channel
                    // with no tagged radios ends uncoloured.
                    bool? bChannelStatus = null;

                    TreeNode tnChannel = ie.Current as TreeNode;
                    IEnumerator ieCategory = tnChannel.Nodes.GetEnumerator();     // Radio tree viewer category
                    while (ieCategory.MoveNext())
                    {
                        // Retrieve the radio information
                        TreeNode tnItem = ieCategory.Current as TreeNode;
                        
                        // Retrieve the number of tags on this item and retrieve it from the stored storage
                        bool[] arrayValidated;
                        object[] arrayValues;
                        // The returned arrays are matched to the stored tags by position. They
                        // must follow the order Server_GetTags gave and be at least as long. A
                        // shorter array throws IndexOutOfRangeException, which the general handler
                        // reports.
                        bool bValidatedRadio =
                            m_serverConnection.Server_ValidateRadio(out arrayValidated, out arrayValues, tnChannel.Text, tnItem.Text);
                        List<ItemValidationData> tags;
                        // Happens when a tree node has no list stored under the same key. The
                        // general handler logs it and shows it.
                        if(!m_radioTags.TryGetValue(tnChannel.Text + '.' + tnItem.Text, out tags)) {
                            throw new Exception("Attempting to validate a node that has not been placed in list!");
                        }
                        
                        // If this item has no tags, things get real easy, clear this item's background color
                        if (tags.Count <= 0)
                        {
                            tnChannel.BackColor = Color.Empty;
                        }
                        else
                        {
                            #region Tag Status Checks

                            // For each tag, paint it's background according to its validation status
                            List<ItemValidationData>.Enumerator tagEnumerator = tags.GetEnumerator();
                            if (bValidatedRadio)
                            {
                                int i = 0;
                                // One validated radio turns the whole channel green, even if other
                                // radios in it failed.
                                bChannelStatus = true;

                                while (tagEnumerator.MoveNext())
                                {
                                    tagEnumerator.Current.status = arrayValidated[i];
                                    tagEnumerator.Current.value = arrayValues[i++];
                                }

                                tnItem.BackColor = SUCCESS_COLOR;
                            }
                            else
                            {
                                // On failure arrayValues may be null. Each tag then keeps the
                                // value from its previous validation.
                                bool bCheckValues = (arrayValues != null);
                                int i = 0;

                                // Only marks failure when no earlier radio in this channel
                                // succeeded, so a success is never overwritten.
                                if (!bChannelStatus.HasValue)
                                {
                                    bChannelStatus = false;
                                }

                                while (tagEnumerator.MoveNext())
                                {
                                    // Fields that contian an error do not return their values
                                    tagEnumerator.Current.status = false;

                                    // Some fields may have their data returned
                                    if (bCheckValues)
                                    {
                                        tagEnumerator.Current.value = arrayValues[i];
                                    }

                                    // Advanced for every tag so each returned value stays at its
                                    // tag's position.
                                    i++;
                                }

                                tnItem.BackColor = FAILURE_COLOR;
                            }
                            #endregion
                        }
                    }
                    if (bChannelStatus.HasValue && bChannelStatus == true)
                    {
                        tnChannel.BackColor = SUCCESS_COLOR;
                    }
                    else if(bChannelStatus.HasValue && bChannelStatus == false)
                    {
                        tnChannel.BackColor = FAILURE_COLOR;
                    }
                    else
                    {
                        tnChannel.BackColor = Color.Empty;
                    }
                    #endregion
                }

                // The currently selected radio may not have been updated in the tag viewer
                this.UpdateTagViewer(m_configurationViewer.SelectedNode);

                m_validating.Text = "Done";
                m_validating.Update();
            }
            catch (System.ServiceModel.CommunicationException)
            {
                m_validating.Text = "Com Failure!";
                m_validating.Update();
            }
            catch (Exception ex)
            {
                // Logged before the dialog so the details are kept even when the user answers No.
                WriteEvent(ex);
                if (MessageBox.Show(
                    "An unknown exception occurred.\nShow details?", "Unknown Exception",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                {
                    MessageBox.Show(ex.ToString(), "Details");
                }

                m_validating.Text = "Error!";
                m_validating.Update();
            }
            finally
            {
                // The tree repaints again whether or not the validation failed.
                m_configurationViewer.EndUpdate();
            }
        }

        /// <summary>
        /// Changes the tag viewer when a different radio is selected in the tree viewer
        /// </summary>
        /// <param name="sender">The event generating object</param>
        /// <param name="e">The arguments for the event</param>
        private void OnSelectionChanged(object sender, TreeViewEventArgs e)
        {
            UpdateTagViewer(e.Node);
        }

        /// <summary>
        /// Shows the tags of a radio node. A channel node has no parent and null has no text, so
        /// both leave the list empty. The method is also called after validation because
        /// AfterSelect does not fire when the selection is unchanged.
        /// </summary>
        private void UpdateTagViewer(TreeNode selectedNode)
        {
            // Stop the tag viewer from flickering while we update it
            m_tagViewer.BeginUpdate();

            // Clean out the tag viewer
            ListView.ListViewItemCollection lviewCollection = m_tagViewer.Items;
            lviewCollection.Clear();

            // Show each of the tags associated with the selected radio
            List<ItemValidationData> tags;
            if (selectedNode != null && selectedNode.Parent != null &&
                m_radioTags.TryGetValue(selectedNode.Parent.Text + '.' + selectedNode.Text,
                out tags))
            {
                ListViewItem lvi;

                foreach (ItemValidationData ivdTag in tags)
                {
                    lvi = new ListViewItem(ivdTag.name);

                    if (m_validated)
                    {
                        // Lets the row's BackColor cover the value and type cells as well.
                        lvi.UseItemStyleForSubItems = true;

                        if (ivdTag.status)
                        {
                            lvi.BackColor = SUCCESS_COLOR;
                        }
                        else
                        {
                            lvi.BackColor = FAILURE_COLOR;
                        }

                        if (ivdTag.value != null)
                        {
                            lvi.SubItems.Add(ivdTag.value.ToString());
                        }
                        else
                        {
                            lvi.SubItems.Add("UNKNOWN");
                        }
                    }
                    else
                    {
                        // The blank cell keeps the type under the Data Type column, not the Value
                        // column.
                        lvi.SubItems.Add("");
                    }

                    lvi.SubItems.Add(ivdTag.type);

                    // Inserting at index 0 reverses the stored order, so the last tag from the
                    // server is listed first.
                    lviewCollection.Insert(0, lvi);
                }
            }
            
            m_tagViewer.EndUpdate();
        }

        #endregion

        #region Automatic Code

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
            this.m_configurationViewer = new System.Windows.Forms.TreeView();
            this.m_validate = new System.Windows.Forms.Button();
            this.m_close = new System.Windows.Forms.Button();
            this.m_tagViewer = new System.Windows.Forms.ListView();
            this.TagName = new System.Windows.Forms.ColumnHeader();
            this.TagValue = new System.Windows.Forms.ColumnHeader();
            this.TagType = new System.Windows.Forms.ColumnHeader();
            this.m_validating = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // m_configurationViewer
            // 
            this.m_configurationViewer.Location = new System.Drawing.Point(12, 12);
            this.m_configurationViewer.Name = "m_configurationViewer";
            this.m_configurationViewer.Size = new System.Drawing.Size(154, 254);
            this.m_configurationViewer.TabIndex = 0;
            this.m_configurationViewer.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnSelectionChanged);
            // 
            // m_validate
            // 
            this.m_validate.Location = new System.Drawing.Point(171, 270);
            this.m_validate.Name = "m_validate";
            this.m_validate.Size = new System.Drawing.Size(75, 23);
            this.m_validate.TabIndex = 1;
            this.m_validate.Text = "Validate";
            this.m_validate.UseVisualStyleBackColor = true;
            this.m_validate.Click += new System.EventHandler(this.OnValidate);
            // 
            // m_close
            // 
            this.m_close.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_close.Location = new System.Drawing.Point(252, 270);
            this.m_close.Name = "m_close";
            this.m_close.Size = new System.Drawing.Size(75, 23);
            this.m_close.TabIndex = 2;
            this.m_close.Text = "Close";
            this.m_close.UseVisualStyleBackColor = true;
            // 
            // m_tagViewer
            // 
            this.m_tagViewer.AllowColumnReorder = true;
            this.m_tagViewer.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.TagName,
            this.TagValue,
            this.TagType});
            this.m_tagViewer.FullRowSelect = true;
            this.m_tagViewer.GridLines = true;
            this.m_tagViewer.Location = new System.Drawing.Point(172, 12);
            this.m_tagViewer.Name = "m_tagViewer";
            this.m_tagViewer.Size = new System.Drawing.Size(462, 252);
            this.m_tagViewer.TabIndex = 3;
            this.m_tagViewer.UseCompatibleStateImageBehavior = false;
            this.m_tagViewer.View = System.Windows.Forms.View.Details;
            // 
            // TagName
            // 
            this.TagName.Text = "Name";
            this.TagName.Width = 211;
            // 
            // TagValue
            // 
            this.TagValue.Text = "Value";
            this.TagValue.Width = 153;
            // 
            // TagType
            // 
            this.TagType.Text = "Data Type";
            this.TagType.Width = 73;
            // 
            // m_validating
            // 
            this.m_validating.Location = new System.Drawing.Point(12, 272);
            this.m_validating.Name = "m_validating";
            this.m_validating.ReadOnly = true;
            this.m_validating.Size = new System.Drawing.Size(153, 20);
            this.m_validating.TabIndex = 4;
            // 
            // ViewConfigDlg
            // 
            this.ClientSize = new System.Drawing.Size(646, 300);
            this.Controls.Add(this.m_validating);
            this.Controls.Add(this.m_tagViewer);
            this.Controls.Add(this.m_close);
            this.Controls.Add(this.m_validate);
            this.Controls.Add(this.m_configurationViewer);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ViewConfigDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Current Configuration";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #endregion
    }
}
