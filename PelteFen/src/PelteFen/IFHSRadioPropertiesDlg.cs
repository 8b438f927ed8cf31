/*
 * Edits a radio's name and numeric address under a channel whose name is shown read-only. A caller
 * can fill ChannelName, RadioName and ContactInfo before ShowDlg and read RadioName and
 * ContactInfo after it. The OK button has no DialogResult of its own. OnOK checks the fields,
 * stores the parsed address in m_radioAddress, and only then sets OK and closes, so a failed check
 * keeps the dialog open. Cancel and Escape close it with Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

using ConfigurationIO;

namespace PelteFen {
	/// <summary>
	/// Dialog for naming a radio and entering its numeric address. The address is parsed only when
	/// OK is pressed.
	/// </summary>
	public class IFHSRadioPropertiesDlg : Form, PelteFen.IRadioPropertiesDlg, PelteFen.IRadioSettingsDlg {
		
		private System.ComponentModel.IContainer components = null;
		private PictureBox picture1;
		private Label label1;
		private Label label2;
		private Button m_okButton;
		private Button m_cancelButton;
		private TextBox m_address;
		private Label label4;
		private TextBox m_name;
		private TextBox m_channelName;
		private Label label5;

		/// <summary>
		/// Holds the address parsed by OnOK; ContactInfo's getter reads this field, not the text
		/// box.
		/// </summary>
		private uint m_radioAddress;

		public IFHSRadioPropertiesDlg() {
			InitializeComponent();
		}

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IFHSRadioPropertiesDlg));
			this.picture1 = new PictureBox();
			this.label1 = new Label();
			this.label2 = new Label();
			this.m_okButton = new Button();
			this.m_cancelButton = new Button();
			this.m_address = new TextBox();
			this.label4 = new Label();
			this.m_name = new TextBox();
			this.m_channelName = new TextBox();
			this.label5 = new Label();
			((System.ComponentModel.ISupportInitialize)(this.picture1)).BeginInit();
			this.SuspendLayout();
			// 
			// picture1
			// 
			this.picture1.Image = ((Image)(resources.GetObject("picture1.Image")));
			this.picture1.InitialImage = null;
			this.picture1.Location = new Point(0, 0);
			this.picture1.Name = "picture1";
			this.picture1.Size = new Size(120, 209);
			this.picture1.TabIndex = 0;
			this.picture1.TabStop = false;
			this.picture1.WaitOnLoad = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(126, 81);
			this.label1.Name = "label1";
			this.label1.Size = new Size(70, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Radio name: ";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(126, 107);
			this.label2.Name = "label2";
			this.label2.Size = new Size(81, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "Radio address: ";
			// 
			// m_okButton
			// 
			this.m_okButton.Location = new Point(126, 174);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new Size(75, 23);
			this.m_okButton.TabIndex = 2;
			this.m_okButton.Text = "&OK";
			this.m_okButton.UseVisualStyleBackColor = true;
			this.m_okButton.Click += new EventHandler(this.OnOK);
			// 
			// m_cancelButton
			// 
			this.m_cancelButton.DialogResult = DialogResult.Cancel;
			this.m_cancelButton.Location = new Point(225, 174);
			this.m_cancelButton.Name = "m_cancelButton";
			this.m_cancelButton.Size = new Size(75, 23);
			this.m_cancelButton.TabIndex = 3;
			this.m_cancelButton.Text = "&Cancel";
			this.m_cancelButton.UseVisualStyleBackColor = true;
			// 
			// m_address
			// 
			this.m_address.Location = new Point(205, 104);
			this.m_address.Name = "m_address";
			this.m_address.Size = new Size(95, 20);
			this.m_address.TabIndex = 1;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new Point(126, 55);
			this.label4.Name = "label4";
			this.label4.Size = new Size(81, 13);
			this.label4.TabIndex = 6;
			this.label4.Text = "Channel name: ";
			// 
			// m_name
			// 
			this.m_name.Location = new Point(205, 78);
			this.m_name.Name = "m_name";
			this.m_name.Size = new Size(95, 20);
			this.m_name.TabIndex = 0;
			// 
			// m_channelName
			// 
			this.m_channelName.Location = new Point(205, 52);
			this.m_channelName.Name = "m_channelName";
			this.m_channelName.ReadOnly = true;
			this.m_channelName.Size = new Size(95, 20);
			this.m_channelName.TabIndex = 0;
			this.m_channelName.TabStop = false;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new Point(126, 9);
			this.label5.Name = "label5";
			this.label5.Size = new Size(77, 13);
			this.label5.TabIndex = 10;
			this.label5.Text = "Radio settings:";
			// 
			// IFHSRadioPropertiesDlg
			// 
			this.AcceptButton = this.m_okButton;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.m_cancelButton;
			this.ClientSize = new Size(312, 209);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.m_channelName);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.m_address);
			this.Controls.Add(this.m_cancelButton);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.m_name);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.picture1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "IFHSRadioPropertiesDlg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "IFHS Radio Properties";
			((System.ComponentModel.ISupportInitialize)(this.picture1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
		
		#region IRadioPropertiesDlg Members

		public string ChannelName {
			set {
				m_channelName.Text = value;
			}
		}

		public string RadioName {
			get { return m_name.Text; }
			set { m_name.Text = value; }
		}

		/// <summary>
		/// The getter reports the address last parsed in OnOK, which stays 0 until then; the setter
		/// fills only the text box. IP, port and community are always blanked.
		/// </summary>
		public NodeContactInfo ContactInfo {
			get {
				NodeContactInfo retVal = new NodeContactInfo();
				retVal.address = m_radioAddress;
				retVal.ip = null;
				retVal.port = -1;
				retVal.community = null;
				return retVal;
			}
			// Only the address is taken; the value's other fields are ignored.
			set { m_address.Text = value.address.ToString(); }
		}

		public DialogResult ShowDlg() {
			m_name.Select();
			return ShowDialog();
		}

		#endregion

		/// <summary>
		/// Runs on the OK button's Click, and also on Enter, because that button is the
		/// AcceptButton.
		/// </summary>
		private void OnOK(object sender, EventArgs e) {
			// Only an empty name is rejected; a name of spaces alone passes.
			if(m_name.Text == string.Empty) {
				MessageBox.Show("No name specified for radio!", "No Name", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// Uses the culture named by ConfigIO.DocCultureName. A sign, non-digits or a value
			// above 4294967295 fail, but surrounding spaces are allowed.
			if(!UInt32.TryParse(m_address.Text, NumberStyles.Integer, CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat, out m_radioAddress)) {
				MessageBox.Show("Address field contained invalid characters or is in an invalid format.", "Invalid Address", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
