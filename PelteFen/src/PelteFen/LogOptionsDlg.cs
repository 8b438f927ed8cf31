/*
 * Lets the user pick which configured tags are logged, the logging rate in milliseconds and the
 * log folder. Channels fills the check list and two parallel lists, so item i of the check list,
 * m_tagNames and m_tagLogged all describe the same tag. ModifiedTags relies on that index match.
 * The OK and Cancel buttons close the dialog directly, with no checks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

using ConfigurationIO;
using RalreTo_Common;

namespace PelteFen {
	/// <summary>
	/// Data logging options: which tags are logged, the log rate and the folder of the log files.
	/// Every configured tag is listed by its full name, checked when it is logged; ModifiedTags
	/// holds the tags whose check was changed.
	/// </summary>
	public class LogOptionsDlg : Form {

		/// <summary>
		/// Name that LogPath gives the log files in the chosen folder; the server adds the date.
		/// </summary>
		public const string LOG_FILE_PREFIX = "DataLog";

		private System.ComponentModel.IContainer components = null;
		private Label label1;
		private CheckedListBox m_tags;
		private Label label2;
		private TextBox m_logRate;
		private Label label3;
		private TextBox m_logFolder;
		private Button m_browseButton;
		private Button m_okButton;
		private Button m_cancelButton;

		private char m_qualifier;
		/// <summary>
		/// Last rate given to the LogRate setter; the getter falls back to it for text such as "-5"
		/// or "fast", which does not parse as an unsigned integer.
		/// </summary>
		private uint m_oldRate;
		private List<NameStrings> m_tagNames = new List<NameStrings>();
		/// <summary>
		/// Each tag's log flag as read from the configuration, kept so later check changes can be
		/// detected.
		/// </summary>
		private List<bool> m_tagLogged = new List<bool>();

		public LogOptionsDlg() {
			InitializeComponent();
		}

		/// <summary>
		/// Set before Channels, which uses it for the names listed.
		/// </summary>
		public char Qualifier {
			set { m_qualifier = value; }
		}

		/// <summary>
		/// Text that does not parse returns the last value set.
		/// </summary>
		public uint LogRate {
			get {
				uint rate;
				if(uint.TryParse(m_logRate.Text, NumberStyles.Integer, CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat, out rate)) {
					return rate;
				}
				return m_oldRate;
			}
			set {
				m_oldRate = value;
				m_logRate.Text = value.ToString();
			}
		}

		public string DefaultPath {
			set { m_logFolder.Text = value; }
		}

		public string LogPath {
			// Path.Combine joins the folder text and the prefix: C:\Logs gives C:\Logs\DataLog,
			// and an empty folder gives just DataLog.
			get { return Path.Combine(m_logFolder.Text, LOG_FILE_PREFIX); }
		}

		internal Dictionary<string, ConfigApp.ChannelDataWithRadios> Channels {
			set {
				// BeginUpdate stops the list from redrawing while every tag is added; EndUpdate
				// redraws it once.
				m_tags.BeginUpdate();
				m_tags.Items.Clear();
				foreach(ConfigApp.ChannelDataWithRadios channel in value.Values) {
					foreach(ConfigApp.RadioDataWithTags radio in channel.radios.Values) {
						foreach(TagConfig tag in radio.tags.Values) {
							NameStrings name = new NameStrings(channel.data.name, radio.data.name, tag.name, m_qualifier);
							m_tagNames.Add(name);
							m_tagLogged.Add(tag.log);
							// Each item starts checked when its tag is already logged.
							m_tags.Items.Add(name.FullName(), tag.log);
						}
					}
				}
				m_tags.EndUpdate();
			}
		}

		public List<NameStrings> ModifiedTags {
			get {
				List<NameStrings> modified = new List<NameStrings>();
				for(int i = 0; i < m_tagNames.Count; ++i) {
					// A tag counts as modified when its check differs from its original flag in
					// either direction; a tag checked and then unchecked again is not listed.
					if(m_tags.GetItemChecked(i) != m_tagLogged[i]) {
						modified.Add(m_tagNames[i]);
					}
				}
				return modified;
			}
		}

		private void OnBrowse(object sender, EventArgs e) {
			using(FolderBrowserDialog dlg = new FolderBrowserDialog()) {
				// Starts the browser at the folder already typed; the text changes only when the
				// user confirms a folder.
				dlg.SelectedPath = m_logFolder.Text;
				if(dlg.ShowDialog() == DialogResult.OK) {
					m_logFolder.Text = dlg.SelectedPath;
				}
			}
		}

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() {
			this.label1 = new Label();
			this.m_tags = new CheckedListBox();
			this.label2 = new Label();
			this.m_logRate = new TextBox();
			this.label3 = new Label();
			this.m_logFolder = new TextBox();
			this.m_browseButton = new Button();
			this.m_okButton = new Button();
			this.m_cancelButton = new Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new Size(67, 13);
			this.label1.TabIndex = 6;
			this.label1.Text = "Logged tags:";
			// 
			// m_tags
			// 
			this.m_tags.CheckOnClick = true;
			this.m_tags.FormattingEnabled = true;
			this.m_tags.Location = new Point(12, 25);
			this.m_tags.Name = "m_tags";
			this.m_tags.Size = new Size(360, 199);
			this.m_tags.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(12, 237);
			this.label2.Name = "label2";
			this.label2.Size = new Size(76, 13);
			this.label2.TabIndex = 7;
			this.label2.Text = "Log rate (ms):";
			// 
			// m_logRate
			// 
			this.m_logRate.Location = new Point(100, 234);
			this.m_logRate.Name = "m_logRate";
			this.m_logRate.Size = new Size(80, 20);
			this.m_logRate.TabIndex = 1;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new Point(12, 263);
			this.label3.Name = "label3";
			this.label3.Size = new Size(58, 13);
			this.label3.TabIndex = 8;
			this.label3.Text = "Log folder:";
			// 
			// m_logFolder
			// 
			this.m_logFolder.Location = new Point(100, 260);
			this.m_logFolder.Name = "m_logFolder";
			this.m_logFolder.Size = new Size(191, 20);
			this.m_logFolder.TabIndex = 2;
			// 
			// m_browseButton
			// 
			this.m_browseButton.Location = new Point(297, 258);
			this.m_browseButton.Name = "m_browseButton";
			this.m_browseButton.Size = new Size(75, 23);
			this.m_browseButton.TabIndex = 3;
			this.m_browseButton.Text = "&Browse...";
			this.m_browseButton.UseVisualStyleBackColor = true;
			this.m_browseButton.Click += new EventHandler(this.OnBrowse);
			// 
			// m_okButton
			// 
			this.m_okButton.DialogResult = DialogResult.OK;
			this.m_okButton.Location = new Point(216, 296);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new Size(75, 23);
			this.m_okButton.TabIndex = 4;
			this.m_okButton.Text = "&OK";
			this.m_okButton.UseVisualStyleBackColor = true;
			// 
			// m_cancelButton
			// 
			this.m_cancelButton.DialogResult = DialogResult.Cancel;
			this.m_cancelButton.Location = new Point(297, 296);
			this.m_cancelButton.Name = "m_cancelButton";
			this.m_cancelButton.Size = new Size(75, 23);
			this.m_cancelButton.TabIndex = 5;
			this.m_cancelButton.Text = "&Cancel";
			this.m_cancelButton.UseVisualStyleBackColor = true;
			// 
			// LogOptionsDlg
			// 
			this.AcceptButton = this.m_okButton;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.m_cancelButton;
			this.ClientSize = new Size(384, 331);
			this.Controls.Add(this.m_cancelButton);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.m_browseButton);
			this.Controls.Add(this.m_logFolder);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.m_logRate);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.m_tags);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LogOptionsDlg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Data Logging";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
