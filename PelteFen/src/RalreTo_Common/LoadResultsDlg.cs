/*
 * Collects one row per load step in a three-column list view and shows them until the user closes
 * the dialog. The three public Add methods only build the item label from the names and hand it to
 * AddResult, which adds the row at the end of the list.
 */
using System;
using System.Windows.Forms;

namespace RalreTo_Common
{
    /// <summary>
    /// Lists what happened to each channel, radio and tag while a configuration file was loaded
    /// into the server, in the order they were sent.
    /// </summary>
    public class LoadResultsDlg : Form
    {
        #region User Interface Objects

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListView m_results;
        private System.Windows.Forms.ColumnHeader ItemName;
        private System.Windows.Forms.ColumnHeader Result;
        private System.Windows.Forms.ColumnHeader Details;
        /// <summary>
        /// Returns DialogResult.OK and is the AcceptButton, so Enter also closes the dialog.
        /// </summary>
        private System.Windows.Forms.Button m_close;

        #endregion

        public LoadResultsDlg()
        {
            InitializeComponent();
        }

        public void AddChannelResult(string channelName, bool success, string details)
        {
            AddResult(channelName, success, details);
        }

        public void AddRadioResult(string channelName, string radioName, bool success, string details)
        {
            // Joins the names with dots: channel "Ch1" and radio "R2" give "Ch1.R2"; a dot inside
            // a name is passed through unchanged.
            AddResult(channelName + '.' + radioName, success, details);
        }

        public void AddItemResult(string channelName, string radioName, string itemName, bool success, string details)
        {
            // Same joining one level deeper: "Ch1", "R2" and "Temp" give "Ch1.R2.Temp".
            AddResult(channelName + '.' + radioName + '.' + itemName, success, details);
        }

        private void AddResult(string name, bool success, string details)
        {
            // Cell order must follow the designer's columns Item, Result and Details; the bool
            // becomes the word Succeeded or Failed.
            ListViewItem item = new ListViewItem(new string[] { name, success ? "Succeeded" : "Failed", details });
            m_results.Items.Add(item);
        }

        #region Automatic Code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.m_results = new System.Windows.Forms.ListView();
            this.ItemName = new System.Windows.Forms.ColumnHeader();
            this.Result = new System.Windows.Forms.ColumnHeader();
            this.Details = new System.Windows.Forms.ColumnHeader();
            this.m_close = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_results
            // 
            this.m_results.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ItemName,
            this.Result,
            this.Details});
            this.m_results.FullRowSelect = true;
            this.m_results.GridLines = true;
            this.m_results.Location = new System.Drawing.Point(12, 12);
            this.m_results.Name = "m_results";
            this.m_results.Size = new System.Drawing.Size(560, 254);
            this.m_results.TabIndex = 0;
            this.m_results.UseCompatibleStateImageBehavior = false;
            this.m_results.View = System.Windows.Forms.View.Details;
            // 
            // ItemName
            // 
            this.ItemName.Text = "Item";
            this.ItemName.Width = 200;
            // 
            // Result
            // 
            this.Result.Text = "Result";
            this.Result.Width = 70;
            // 
            // Details
            // 
            this.Details.Text = "Details";
            this.Details.Width = 270;
            // 
            // m_close
            // 
            this.m_close.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_close.Location = new System.Drawing.Point(497, 272);
            this.m_close.Name = "m_close";
            this.m_close.Size = new System.Drawing.Size(75, 23);
            this.m_close.TabIndex = 1;
            this.m_close.Text = "Close";
            this.m_close.UseVisualStyleBackColor = true;
            // 
            // LoadResultsDlg
            // 
            this.AcceptButton = this.m_close;
            this.ClientSize = new System.Drawing.Size(584, 305);
            this.Controls.Add(this.m_close);
            this.Controls.Add(this.m_results);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoadResultsDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Load Results";
            this.ResumeLayout(false);
        }

        #endregion

        #endregion
    }
}
