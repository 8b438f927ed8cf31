/*
 * Properties dialog for an FHE channel, exposing its name and a single timeout setting through
 * IPropertiesDlg. SetSettings fills the timeout box, GetSettings returns it, and ShowDlg focuses
 * the name before showing the dialog modally.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

using ConfigurationIO;

namespace PelteFen {
	public class FHEPropertiesDlg : Form, IPropertiesDlg {

		private System.ComponentModel.IContainer components = null;
		private Label label1;
		private TextBox m_name;
		private Label label2;
		private TextBox m_timeout;
		private Button m_okButton;
		private Button m_cancelButton;

		public FHEPropertiesDlg() {
			InitializeComponent();
		}

		#region IPropertiesDlg Members

		/// <summary>
		/// Same form as FHESettingsDlg: the timeout when it parses, otherwise an empty array.
		/// </summary>
		public string[] GetSettings() {
			int timeout;
			// The text is only checked, never rewritten: it is parsed with the document culture
			// and returned as typed, so a box reading "abc" yields an empty array.
			if(int.TryParse(m_timeout.Text, NumberStyles.Integer, CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat, out timeout)) {
				return new string[] { m_timeout.Text };
			}
			else {
				return new string[0];
			}
		}

		public void SetSettings(string[] settings) {
			if(settings.Length > 0) {
				m_timeout.Text = settings[0];
			}
			else {
				m_timeout.Text = DefaultChannelSettings.TIMEOUT;
			}
		}

		public DialogResult ShowDlg() {
			// Selecting the name box before ShowDialog gives it the focus when the dialog opens.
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
			this.label2 = new Label();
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
			this.label1.TabIndex = 4;
			this.label1.Text = "Name:";
			// 
			// m_name
			// 
			this.m_name.Location = new Point(150, 12);
			this.m_name.Name = "m_name";
			this.m_name.Size = new Size(100, 20);
			this.m_name.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(12, 41);
			this.label2.Name = "label2";
			this.label2.Size = new Size(130, 13);
			this.label2.TabIndex = 5;
			this.label2.Text = "Connection timeout (ms):";
			// 
			// m_timeout
			// 
			this.m_timeout.Location = new Point(150, 38);
			this.m_timeout.Name = "m_timeout";
			this.m_timeout.Size = new Size(100, 20);
			this.m_timeout.TabIndex = 1;
			// 
			// m_okButton
			// 
			this.m_okButton.DialogResult = DialogResult.OK;
			this.m_okButton.Location = new Point(94, 74);
			this.m_okButton.Name = "m_okButton";
			this.m_okButton.Size = new Size(75, 23);
			this.m_okButton.TabIndex = 2;
			this.m_okButton.Text = "&OK";
			this.m_okButton.UseVisualStyleBackColor = true;
			// 
			// m_cancelButton
			// 
			this.m_cancelButton.DialogResult = DialogResult.Cancel;
			this.m_cancelButton.Location = new Point(175, 74);
			this.m_cancelButton.Name = "m_cancelButton";
			this.m_cancelButton.Size = new Size(75, 23);
			this.m_cancelButton.TabIndex = 3;
			this.m_cancelButton.Text = "&Cancel";
			this.m_cancelButton.UseVisualStyleBackColor = true;
			// 
			// FHEPropertiesDlg
			// 
			this.AcceptButton = this.m_okButton;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.m_cancelButton;
			this.ClientSize = new Size(262, 109);
			this.Controls.Add(this.m_cancelButton);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.m_timeout);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.m_name);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FHEPropertiesDlg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "FHE Channel Properties";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
