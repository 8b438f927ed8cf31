/*
 * Properties dialog for SNMP channels, titled with the type passed to the constructor and
 * preloaded with the default settings. SetSettings unpacks a positional string array into the
 * controls, and GetSettings packs them back in the same order, so the two must agree on the
 * layout.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

using ConfigurationIO;

namespace PelteFen {
	/// <summary>
	/// Settings of an SNMP channel (the IH types and IFHE), in the order their plug-ins' Connect
	/// reads them: logging flag, log file (only when logging), SNMP version, timeout. Adds a channel
	/// and shows its properties; the type string names the channel type in the title.
	/// </summary>
	public class IHPropertiesDlg : Form, IPropertiesDlg {

		private System.ComponentModel.IContainer components = null;
		private Label label1;
		private TextBox m_name;
		private CheckBox m_logging;
		private Label label2;
		private TextBox m_logFile;
		private Label label3;
		private ComboBox m_version;
		private Label label4;
		private TextBox m_timeout;
		private Button m_okButton;
		private Button m_cancelButton;

		/// <summary>
		/// The parameterless form titles the dialog as an RLX-IH channel.
		/// </summary>
		public IHPropertiesDlg() : this("RLX-IH") {
		}

		public IHPropertiesDlg(string type) {
			InitializeComponent();
			this.Text = type + " Channel Properties";
			m_logging.Checked = DefaultChannelSettings.LOG_DATA;
			m_logFile.Text = DefaultChannelSettings.LOG_FILE;
			m_version.Text = DefaultChannelSettings.SNMP_VERSION;
			m_timeout.Text = DefaultChannelSettings.TIMEOUT;
		}

		#region IPropertiesDlg Members

		/// <summary>
		/// An unparsable timeout is replaced by the default, in the box too.
		/// </summary>
		public string[] GetSettings() {
			List<string> retVal = new List<string>();
			int timeout;
			// A timeout that does not parse under the document culture is replaced before the
			// array is built, so the default is returned rather than the bad text.
			if(!int.TryParse(m_timeout.Text, NumberStyles.Integer, CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat, out timeout)) {
				m_timeout.Text = DefaultChannelSettings.TIMEOUT;
			}
			retVal.Add(m_logging.Checked.ToString());
			// The log file is present only while logging is on, so the array is [True, file,
			// version, timeout] or [False, version, timeout].
			if(m_logging.Checked) {
				retVal.Add(m_logFile.Text);
			}
			retVal.Add(m_version.Text);
			retVal.Add(m_timeout.Text);
			return retVal.ToArray();
		}

		/// <summary>
		/// The timeout is optional, as in the plug-ins.
		/// </summary>
		public void SetSettings(string[] settings) {
			int i = 0;
			// bool.Parse throws on text other than true or false, and the indexed reads assume the
			// flag and version are present, plus the file when logging is on.
			m_logging.Checked = bool.Parse(settings[i++]);
			m_logFile.Text = m_logging.Checked ? settings[i++] : DefaultChannelSettings.LOG_FILE;
			m_version.Text = settings[i++];
			m_timeout.Text = (i < settings.Length) ? settings[i] : DefaultChannelSettings.TIMEOUT;
		}

		public DialogResult ShowDlg() {
			m_name.Select();
			return ShowDialog();
		}

		public string ChannelName {
			get { return m_name.Text; }
			set { m_name.Text = value; }
		}

		#endregion

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() {
			this.label1 = new Label();
			this.m_name = new TextBox();
			this.m_logging = new CheckBox();
			this.label2 = new Label();
			this.m_logFile = new TextBox();
			this.label3 = new Label();
			this.m_version = new ComboBox();
			this.label4 = new Label();
			this.m_timeout = new TextBox();
			this.m_okButton = new Button();
			this.m_cancelButton = new Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new Size(38, 13);
			this.label1.TabIndex = 7;
			this.label1.Text = "Name:";
			// 
			// m_name
			// 
			this.m_name.Location = new Point(100, 12);
			this.m_name.Name = "m_name";
			this.m_name.Size = new Size(150, 20);
			this.m_name.TabIndex = 0;
			// 
			// m_logging
			// 
			this.m_logging.AutoSize = true;
			this.m_logging.Location = new Point(15, 40);
			this.m_logging.Name = "m_logging";
			this.m_logging.Size = new Size(90, 17);
			this.m_logging.TabIndex = 1;
			this.m_logging.Text = "Log to file";
			this.m_logging.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(12, 67);
			this.label2.Name = "label2";
			this.label2.Size = new Size(44, 13);
			this.label2.TabIndex = 8;
			this.label2.Text = "Log file:";
			// 
			// m_logFile
			// 
			this.m_logFile.Location = new Point(100, 64);
			this.m_logFile.Name = "m_logFile";
			this.m_logFile.Size = new Size(150, 20);
			this.m_logFile.TabIndex = 2;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new Point(12, 93);
			this.label3.Name = "label3";
			this.label3.Size = new Size(75, 13);
			this.label3.TabIndex = 9;
			this.label3.Text = "SNMP version:";
			// 
			// m_version
			// 
			this.m_version.DropDownStyle = ComboBoxStyle.DropDownList;
			this.m_version.FormattingEnabled = true;
			this.m_version.Items.AddRange(new object[] {
				"Version1",
				"Version2"});
			this.m_version.Location = new Point(100, 90);
			this.m_version.Name = "m_version";
			this.m_version.Size = new Size(150, 21);
			this.m_version.TabIndex = 3;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new Point(12, 120);
			this.label4.Name = "label4";
			this.label4.Size = new Size(70, 13);
			this.label4.TabIndex = 10;
			this.label4.Text = "Timeout (ms):";
			// 
			// m_timeout
			// 
			this.m_timeout.Location = new Point(100, 117);
			this.m_timeout.Name = "m_timeout";
			this.m_timeout.Size = new Size(150, 20);
			this.m_timeout.TabIndex = 4;
			// 
			// m_okButton
			// 
			this.m_okButton.DialogResult = DialogResult.OK;
			this.m_okButton.Location = new Point(94, 153);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new Size(75, 23);
			this.m_okButton.TabIndex = 5;
			this.m_okButton.Text = "&OK";
			this.m_okButton.UseVisualStyleBackColor = true;
			// 
			// m_cancelButton
			// 
			this.m_cancelButton.DialogResult = DialogResult.Cancel;
			this.m_cancelButton.Location = new Point(175, 153);
			this.m_cancelButton.Name = "m_cancelButton";
			this.m_cancelButton.Size = new Size(75, 23);
			this.m_cancelButton.TabIndex = 6;
			this.m_cancelButton.Text = "&Cancel";
			this.m_cancelButton.UseVisualStyleBackColor = true;
			// 
			// IHPropertiesDlg
			// 
			this.AcceptButton = this.m_okButton;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.m_cancelButton;
			this.ClientSize = new Size(262, 188);
			this.Controls.Add(this.m_cancelButton);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.m_timeout);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.m_version);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.m_logFile);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.m_logging);
			this.Controls.Add(this.m_name);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "IHPropertiesDlg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Channel Properties";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
