/*
 * Modal dialog that names a new channel and picks its type from a fixed list, and callers read
 * both properties after OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PelteFen {
	/// <summary>
	/// Names a new channel and picks its type from the channel types ConfigApp registers settings
	/// dialogs for. ChannelType is null while no type is selected.
	/// </summary>
	public class AddChannelDlg : Form {

		private System.ComponentModel.IContainer components = null;
		private Label label1;
		private TextBox m_name;
		private Label label2;
		private ComboBox m_type;
		private Button m_okButton;
		private Button m_cancelButton;

		public AddChannelDlg() {
			InitializeComponent();
		}

		public string ChannelName {
			// Returns the raw text, with no check for empty or duplicate names.
			get { return m_name.Text; }
		}

		public string ChannelType {
			// The DropDownList style means only the listed strings can come back.
			get { return m_type.SelectedItem as string; }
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
			this.m_name = new TextBox();
			this.label2 = new Label();
			this.m_type = new ComboBox();
			this.m_okButton = new Button();
			this.m_cancelButton = new Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new Size(77, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "Channel name:";
			// 
			// m_name
			// 
			this.m_name.Location = new Point(100, 12);
			this.m_name.Name = "m_name";
			this.m_name.Size = new Size(150, 20);
			this.m_name.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new Point(12, 41);
			this.label2.Name = "label2";
			this.label2.Size = new Size(73, 13);
			this.label2.TabIndex = 5;
			this.label2.Text = "Channel type:";
			// 
			// m_type
			// 
			this.m_type.DropDownStyle = ComboBoxStyle.DropDownList;
			this.m_type.FormattingEnabled = true;
			this.m_type.Items.AddRange(new object[] {
				"RLX_FHE",
				"RLX_FHS",
				"RLX_IH",
				"RLX_IHW",
				"RLXIB_IHW",
				"RLX2_IHA",
				"RLX2_IHG",
				"RLX2_IHNF",
				"RLX2_IHW",
				"RLX_IFHE",
				"RLX_IFHS"});
			this.m_type.Location = new Point(100, 38);
			this.m_type.Name = "m_type";
			this.m_type.Size = new Size(150, 21);
			this.m_type.TabIndex = 1;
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
			// AddChannelDlg
			// 
			this.AcceptButton = this.m_okButton;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.m_cancelButton;
			this.ClientSize = new Size(262, 109);
			this.Controls.Add(this.m_cancelButton);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.m_type);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.m_name);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddChannelDlg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Add Channel";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
