/*
 * Asks for a single connection timeout, prefilled with the default, to meet the
 * IConnectionSettingsDlg contract. ShowDlg focuses the timeout box and runs the dialog modally.
 * Afterwards, GetSettings checks the text by parsing it as an int but returns the raw text, not
 * the parsed number.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

using ConfigurationIO;

namespace PelteFen {
	public class FHESettingsDlg : Form, IConnectionSettingsDlg {
		
		private System.ComponentModel.IContainer components = null;
		private PictureBox picture1;
		private TextBox description1;
		private Label label1;
		private TextBox m_timeout;
		private Button m_okButton;
		private Button m_cancelButton;
		private Label label2;

		public FHESettingsDlg() {
			InitializeComponent();
			// Default timeout in milliseconds, shown until the user edits it.
			m_timeout.Text = DefaultChannelSettings.TIMEOUT;
		}

		#region IConnectionSettingsDlg Members

		/// <summary>
		/// Returns one element holding the text as typed when it parses as an int in the document
		/// culture, otherwise an empty array, so callers must check the length.
		/// </summary>
		public string[] GetSettings() {
			int timeout;
			// NumberStyles.Integer allows surrounding spaces and a leading sign, so " 1500 " and
			// "-5" both pass, and the returned text keeps those characters.
			if(int.TryParse(m_timeout.Text, NumberStyles.Integer, CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat, out timeout)) {
				return new string[] { m_timeout.Text };
			}
			else {
				return new string[0];
			}
		}

		public DialogResult ShowDlg() {
			m_timeout.Select();
			return ShowDialog();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FHESettingsDlg));
			this.picture1 = new PictureBox();
			this.description1 = new TextBox();
			this.label1 = new Label();
			this.m_timeout = new TextBox();
			this.m_okButton = new Button();
			this.m_cancelButton = new Button();
			this.label2 = new Label();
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
			this.description1.Size = new Size(171, 35);
			this.description1.TabIndex = 1;
			this.description1.TabStop = false;
			this.description1.Text = "Enter the configuration settings for this FHE channel.";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(164, 67);
			this.label1.Name = "label1";
			this.label1.Size = new Size(101, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Connection timeout:";
			// 
			// m_timeout
			// 
			this.m_timeout.Location = new Point(167, 98);
			this.m_timeout.Name = "m_timeout";
			this.m_timeout.Size = new Size(95, 20);
			this.m_timeout.TabIndex = 0;
			// 
			// m_okButton
			// 
			this.m_okButton.DialogResult = DialogResult.OK;
			this.m_okButton.Location = new Point(126, 174);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new Size(75, 23);
			this.m_okButton.TabIndex = 1;
			this.m_okButton.Text = "&OK";
			this.m_okButton.UseVisualStyleBackColor = true;
			// 
			// m_cancelButton
			// 
			this.m_cancelButton.DialogResult = DialogResult.Cancel;
			this.m_cancelButton.Location = new Point(225, 174);
			this.m_cancelButton.Name = "m_cancelButton";
			this.m_cancelButton.Size = new Size(75, 23);
			this.m_cancelButton.TabIndex = 2;
			this.m_cancelButton.Text = "&Cancel";
			this.m_cancelButton.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(180, 82);
			this.label2.Name = "label2";
			this.label2.Size = new Size(69, 13);
			this.label2.TabIndex = 4;
			this.label2.Text = "(milliseconds)";
			// 
			// FHESettingsDlg
			// 
			this.AcceptButton = this.m_okButton;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.m_cancelButton;
			this.ClientSize = new Size(312, 209);
			this.Controls.Add(this.m_cancelButton);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.m_timeout);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.description1);
			this.Controls.Add(this.picture1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FHESettingsDlg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Add Channel";
			((System.ComponentModel.ISupportInitialize)(this.picture1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
