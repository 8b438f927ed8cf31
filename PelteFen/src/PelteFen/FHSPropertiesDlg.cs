/*
 * Edits a serial channel's name and its port settings: port, baud rate, parity, data bits, stop
 * bits, handshaking and timeout. The constructor fills defaults. SetSettings loads a channel's
 * strings into the boxes, and after ShowDlg returns, GetSettings reads them back in the same
 * order, so the two arrays line up index by index. ChannelName is carried separately from the
 * settings array.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

using ConfigurationIO;

namespace PelteFen {
	public class FHSPropertiesDlg : Form, IPropertiesDlg, IConnectionSettingsDlg {

		private System.ComponentModel.IContainer components = null;
		private PictureBox picture1;
		private TextBox description1;
		private TextBox m_comName;
		private Label label2;
		private Button m_okButton;
		private Button m_cancelButton;
		private Label label1;
		private TextBox m_baudRate;
		private Label label3;
		private Label label4;
		private TextBox m_dataBits;
		private ComboBox m_stopBits;
		private Label label5;
		private Label label6;
		private ComboBox m_parity;
		private Label label7;
		private ComboBox m_handshaking;
		private TextBox m_timeout;
		private Label label8;
		private TextBox m_name;

		public FHSPropertiesDlg() {
			InitializeComponent();
			// Defaults shown when the dialog adds a channel; SetSettings replaces them.
			m_comName.Text = DefaultChannelSettings.COM_NAME;
			m_baudRate.Text = DefaultChannelSettings.BAUD_RATE;
			// Parity, stop bits and handshaking are drop-down lists, so their defaults are given
			// as indexes into the item lists; index 0 would pick "None" in each.
			m_parity.SelectedIndex = DefaultChannelSettings.PARITY_INDEX;
			m_dataBits.Text = DefaultChannelSettings.DATA_BITS;
			m_stopBits.SelectedIndex = DefaultChannelSettings.STOP_BITS_INDEX;
			m_handshaking.SelectedIndex = DefaultChannelSettings.HANDSHAKING_INDEX;
			m_timeout.Text = DefaultChannelSettings.TIMEOUT;
		}

		#region IPropertiesDlg Members

		/// <summary>
		/// The seven entries follow the order SetSettings reads: port, baud rate, parity, data
		/// bits, stop bits, handshaking, timeout. Only the timeout is checked.
		/// </summary>
		public string[] GetSettings() {
			string[] retVal = new string[7];
			int timeout;
			// An unparsable timeout is replaced in the box itself, so the dialog then shows 2000
			// too.
			if(!int.TryParse(m_timeout.Text, NumberStyles.Integer, CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat, out timeout)) {
				m_timeout.Text = DefaultChannelSettings.TIMEOUT;
			}
			retVal[0] = m_comName.Text;
			retVal[1] = m_baudRate.Text;
			retVal[2] = m_parity.Text;
			retVal[3] = m_dataBits.Text;
			retVal[4] = m_stopBits.Text;
			retVal[5] = m_handshaking.Text;
			retVal[6] = m_timeout.Text;
			return retVal;
		}

		/// <summary>
		/// Needs at least six entries; a seventh, the timeout, is optional and defaults to 2000.
		/// </summary>
		public void SetSettings(string[] settings) {
			m_comName.Text = settings[0];
			m_baudRate.Text = settings[1];
			m_parity.Text = settings[2];
			m_dataBits.Text = settings[3];
			m_stopBits.Text = settings[4];
			m_handshaking.Text = settings[5];
			// A six-entry array leaves the timeout at the default; an array with fewer than six
			// entries throws IndexOutOfRangeException at the first missing index, after the
			// earlier boxes were already set.
			if(settings.Length > 6) {
				m_timeout.Text = settings[6];
			}
			else {
				m_timeout.Text = DefaultChannelSettings.TIMEOUT;
			}
		}

		public DialogResult ShowDlg() {
			// Focus starts on the port box; the name box has the highest tab index, so Tab reaches
			// it last.
			m_comName.Select();
			return ShowDialog();
		}

		/// <summary>
		/// Unlike the settings array, the name is neither checked nor given a default.
		/// </summary>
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FHSPropertiesDlg));
			this.picture1 = new PictureBox();
			this.description1 = new TextBox();
			this.m_comName = new TextBox();
			this.label2 = new Label();
			this.m_okButton = new Button();
			this.m_cancelButton = new Button();
			this.label1 = new Label();
			this.m_baudRate = new TextBox();
			this.label3 = new Label();
			this.label4 = new Label();
			this.m_dataBits = new TextBox();
			this.m_stopBits = new ComboBox();
			this.label5 = new Label();
			this.label6 = new Label();
			this.m_parity = new ComboBox();
			this.label7 = new Label();
			this.m_handshaking = new ComboBox();
			this.m_timeout = new TextBox();
			this.label8 = new Label();
			this.m_name = new TextBox();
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
			// description1
			// 
			this.description1.BorderStyle = BorderStyle.None;
			this.description1.Location = new Point(129, 12);
			this.description1.Multiline = true;
			this.description1.Name = "description1";
			this.description1.ReadOnly = true;
			this.description1.Size = new Size(247, 14);
			this.description1.TabIndex = 1;
			this.description1.TabStop = false;
			this.description1.Text = "These are the current settings for this FHS channel.";
			// 
			// m_comName
			// 
			this.m_comName.Location = new Point(306, 32);
			this.m_comName.Name = "m_comName";
			this.m_comName.Size = new Size(70, 20);
			this.m_comName.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(245, 35);
			this.label2.Name = "label2";
			this.label2.Size = new Size(55, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "COM port:";
			// 
			// m_okButton
			// 
			this.m_okButton.DialogResult = DialogResult.OK;
			this.m_okButton.Location = new Point(164, 174);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new Size(75, 23);
			this.m_okButton.TabIndex = 7;
			this.m_okButton.Text = "&OK";
			this.m_okButton.UseVisualStyleBackColor = true;
			// 
			// m_cancelButton
			// 
			this.m_cancelButton.DialogResult = DialogResult.Cancel;
			this.m_cancelButton.Location = new Point(266, 174);
			this.m_cancelButton.Name = "m_cancelButton";
			this.m_cancelButton.Size = new Size(75, 23);
			this.m_cancelButton.TabIndex = 8;
			this.m_cancelButton.Text = "&Cancel";
			this.m_cancelButton.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(126, 61);
			this.label1.Name = "label1";
			this.label1.Size = new Size(56, 13);
			this.label1.TabIndex = 5;
			this.label1.Text = "Baud rate:";
			// 
			// m_baudRate
			// 
			this.m_baudRate.Location = new Point(184, 60);
			this.m_baudRate.Name = "m_baudRate";
			this.m_baudRate.Size = new Size(57, 20);
			this.m_baudRate.TabIndex = 1;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new Point(126, 91);
			this.label3.Name = "label3";
			this.label3.Size = new Size(52, 13);
			this.label3.TabIndex = 9;
			this.label3.Text = "Data bits:";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new Point(226, 91);
			this.label4.Name = "label4";
			this.label4.Size = new Size(51, 13);
			this.label4.TabIndex = 10;
			this.label4.Text = "Stop bits:";
			// 
			// m_dataBits
			// 
			this.m_dataBits.Location = new Point(184, 88);
			this.m_dataBits.Name = "m_dataBits";
			this.m_dataBits.Size = new Size(36, 20);
			this.m_dataBits.TabIndex = 3;
			// 
			// m_stopBits
			// 
			this.m_stopBits.DropDownStyle = ComboBoxStyle.DropDownList;
			this.m_stopBits.FormattingEnabled = true;
			this.m_stopBits.Items.AddRange(new object[] {
				"None",
				"One",
				"OnePointFive",
				"Two"});
			this.m_stopBits.Location = new Point(283, 88);
			this.m_stopBits.Name = "m_stopBits";
			this.m_stopBits.Size = new Size(93, 21);
			this.m_stopBits.TabIndex = 4;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new Point(272, 61);
			this.label5.Name = "label5";
			this.label5.Size = new Size(36, 13);
			this.label5.TabIndex = 14;
			this.label5.Text = "Parity:";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new Point(126, 119);
			this.label6.Name = "label6";
			this.label6.Size = new Size(73, 13);
			this.label6.TabIndex = 15;
			this.label6.Text = "Handshaking:";
			// 
			// m_parity
			// 
			this.m_parity.DropDownStyle = ComboBoxStyle.DropDownList;
			this.m_parity.FormattingEnabled = true;
			this.m_parity.Items.AddRange(new object[] {
				"None",
				"Even",
				"Mark",
				"Odd",
				"Space"});
			this.m_parity.Location = new Point(314, 60);
			this.m_parity.Name = "m_parity";
			this.m_parity.Size = new Size(62, 21);
			this.m_parity.TabIndex = 2;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new Point(126, 146);
			this.label7.Name = "label7";
			this.label7.RightToLeft = RightToLeft.No;
			this.label7.Size = new Size(70, 13);
			this.label7.TabIndex = 17;
			this.label7.Text = "Timeout (ms):";
			// 
			// m_handshaking
			// 
			this.m_handshaking.DropDownStyle = ComboBoxStyle.DropDownList;
			this.m_handshaking.FormattingEnabled = true;
			this.m_handshaking.Items.AddRange(new object[] {
				"None",
				"RequestToSend",
				"RequestToSendXOnXOff",
				"XOnXOff"});
			this.m_handshaking.Location = new Point(205, 116);
			this.m_handshaking.Name = "m_handshaking";
			this.m_handshaking.Size = new Size(171, 21);
			this.m_handshaking.TabIndex = 5;
			// 
			// m_timeout
			// 
			this.m_timeout.Location = new Point(205, 143);
			this.m_timeout.Name = "m_timeout";
			this.m_timeout.Size = new Size(61, 20);
			this.m_timeout.TabIndex = 6;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new Point(126, 35);
			this.label8.Name = "label8";
			this.label8.Size = new Size(38, 13);
			this.label8.TabIndex = 18;
			this.label8.Text = "Name:";
			// 
			// m_name
			// 
			this.m_name.Location = new Point(170, 32);
			this.m_name.Name = "m_name";
			this.m_name.Size = new Size(69, 20);
			this.m_name.TabIndex = 19;
			// 
			// FHSPropertiesDlg
			// 
			this.AcceptButton = this.m_okButton;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.m_cancelButton;
			this.ClientSize = new Size(388, 209);
			this.Controls.Add(this.m_name);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.m_timeout);
			this.Controls.Add(this.m_handshaking);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.m_parity);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.m_stopBits);
			this.Controls.Add(this.m_dataBits);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.m_baudRate);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.m_cancelButton);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.m_comName);
			this.Controls.Add(this.description1);
			this.Controls.Add(this.picture1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FHSPropertiesDlg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "FHS Channel Properties";
			((System.ComponentModel.ISupportInitialize)(this.picture1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
