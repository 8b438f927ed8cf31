/*
 * Dialog for an FHE radio's name, IP and port. Callers set ChannelName and ContactInfo, call
 * ShowDlg, and read RadioName and ContactInfo after OK. The OK button has no DialogResult of its
 * own, because OnOK closes the dialog with OK only once the name is non-empty and the port parses
 * into m_radioPort.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

using ConfigurationIO;

namespace PelteFen {
	/// <summary>
	/// Dialog for naming an FHE radio and entering its IP and port. Adds a radio and shows its
	/// properties; the port is parsed only when OK is pressed.
	/// </summary>
	public class FHERadioPropertiesDlg : Form, PelteFen.IRadioPropertiesDlg, PelteFen.IRadioSettingsDlg {

		private System.ComponentModel.IContainer components = null;
		private Label label1;
		private Label label2;
		private Label label3;
		private Label label4;
		private Button m_okButton;
		private Button m_cancelButton;
		private TextBox m_channelName;
		private TextBox m_name;
		private TextBox m_ip;
		private TextBox m_port;

		/// <summary>
		/// This is the port ContactInfo hands out. It changes only when OnOK parses the port box,
		/// so setting ContactInfo fills the text box but leaves this at the default until OK.
		/// </summary>
		private int m_radioPort = DefaultRadioSettings.DEFAULT_FHE_PORT;

		public FHERadioPropertiesDlg() {
			InitializeComponent();
			m_port.Text = DefaultRadioSettings.DEFAULT_FHE_PORT.ToString();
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
			this.label2 = new Label();
			this.label3 = new Label();
			this.label4 = new Label();
			this.m_okButton = new Button();
			this.m_cancelButton = new Button();
			this.m_channelName = new TextBox();
			this.m_name = new TextBox();
			this.m_ip = new TextBox();
			this.m_port = new TextBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new Size(81, 13);
			this.label1.TabIndex = 7;
			this.label1.Text = "Channel name: ";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(12, 41);
			this.label2.Name = "label2";
			this.label2.Size = new Size(70, 13);
			this.label2.TabIndex = 8;
			this.label2.Text = "Radio name: ";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new Point(12, 67);
			this.label3.Name = "label3";
			this.label3.Size = new Size(61, 13);
			this.label3.TabIndex = 9;
			this.label3.Text = "IP address:";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new Point(12, 93);
			this.label4.Name = "label4";
			this.label4.Size = new Size(29, 13);
			this.label4.TabIndex = 10;
			this.label4.Text = "Port:";
			// 
			// m_okButton
			// 
			this.m_okButton.Location = new Point(94, 126);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new Size(75, 23);
			this.m_okButton.TabIndex = 3;
			this.m_okButton.Text = "&OK";
			this.m_okButton.UseVisualStyleBackColor = true;
			this.m_okButton.Click += new EventHandler(this.OnOK);
			// 
			// m_cancelButton
			// 
			this.m_cancelButton.DialogResult = DialogResult.Cancel;
			this.m_cancelButton.Location = new Point(175, 126);
			this.m_cancelButton.Name = "m_cancelButton";
			this.m_cancelButton.Size = new Size(75, 23);
			this.m_cancelButton.TabIndex = 4;
			this.m_cancelButton.Text = "&Cancel";
			this.m_cancelButton.UseVisualStyleBackColor = true;
			// 
			// m_channelName
			// 
			this.m_channelName.Location = new Point(100, 12);
			this.m_channelName.Name = "m_channelName";
			this.m_channelName.ReadOnly = true;
			this.m_channelName.Size = new Size(150, 20);
			this.m_channelName.TabIndex = 5;
			this.m_channelName.TabStop = false;
			// 
			// m_name
			// 
			this.m_name.Location = new Point(100, 38);
			this.m_name.Name = "m_name";
			this.m_name.Size = new Size(150, 20);
			this.m_name.TabIndex = 0;
			// 
			// m_ip
			// 
			this.m_ip.Location = new Point(100, 64);
			this.m_ip.Name = "m_ip";
			this.m_ip.Size = new Size(150, 20);
			this.m_ip.TabIndex = 1;
			// 
			// m_port
			// 
			this.m_port.Location = new Point(100, 90);
			this.m_port.Name = "m_port";
			this.m_port.Size = new Size(150, 20);
			this.m_port.TabIndex = 2;
			// 
			// FHERadioPropertiesDlg
			// 
			this.AcceptButton = this.m_okButton;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.m_cancelButton;
			this.ClientSize = new Size(262, 161);
			this.Controls.Add(this.m_port);
			this.Controls.Add(this.m_ip);
			this.Controls.Add(this.m_name);
			this.Controls.Add(this.m_channelName);
			this.Controls.Add(this.m_cancelButton);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FHERadioPropertiesDlg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "FHE Radio Properties";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		#region IRadioPropertiesDlg Members

		public string ChannelName {
			set { m_channelName.Text = value; }
		}

		public string RadioName {
			get { return m_name.Text; }
			set { m_name.Text = value; }
		}

		/// <summary>
		/// The getter reports the port last parsed in OnOK; the address is not used by these radios.
		/// </summary>
		public NodeContactInfo ContactInfo {
			get {
				NodeContactInfo retVal = new NodeContactInfo();
				retVal.address = 0;
				retVal.ip = m_ip.Text;
				retVal.port = m_radioPort;
				retVal.community = null;
				return retVal;
			}
			set {
				m_ip.Text = value.ip;
				m_port.Text = value.port.ToString();
			}
		}

		public DialogResult ShowDlg() {
			m_name.Select();
			return ShowDialog();
		}

		#endregion

		private void OnOK(object sender, EventArgs e) {
			// An empty name keeps the dialog open and leaves the stored port unchanged.
			if(m_name.Text == string.Empty) {
				MessageBox.Show("No name specified for radio!", "No Name", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// TryParse writes m_radioPort even when it fails, setting it to 0, and the dialog then
			// stays open until a valid port is entered or it is cancelled.
			if(!Int32.TryParse(m_port.Text, NumberStyles.Integer, CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat, out m_radioPort)) {
				MessageBox.Show("Port field contained invalid characters or is in an invalid format.", "Invalid Port", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
