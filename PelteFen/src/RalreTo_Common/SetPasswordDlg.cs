/*
 * Takes a new password typed twice and lets OK close the dialog only when both entries match.
 * Cancel closes through its DialogResult, while OK runs OnOK, since the OK button has no
 * DialogResult of its own.
 */
using System;
using System.Windows.Forms;

namespace RalreTo_Common
{
    /// <summary>
    /// Asks for a new server password twice. An empty password clears the server's password.
    /// </summary>
    public class SetPasswordDlg : Form
    {
        #region User Interface Objects

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox m_password;
        private System.Windows.Forms.TextBox m_confirm;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Button m_cancelButton;

        #endregion

        public SetPasswordDlg()
        {
            InitializeComponent();
        }

        public string Password
        {
            // Read only after an OK result, when it equals the confirmation text.
            get { return m_password.Text; }
        }

        private void OnOK(object sender, EventArgs e)
        {
            // The comparison is exact and case-sensitive, so "abc" and "ABC" do not match; two
            // empty boxes match and give an empty Password.
            if (m_password.Text != m_confirm.Text)
            {
                MessageBox.Show("The passwords do not match.", "Set Password", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Setting DialogResult closes the modal dialog; after the warning the dialog stays
            // open with both entries kept.
            DialogResult = DialogResult.OK;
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
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.m_password = new System.Windows.Forms.TextBox();
            this.m_confirm = new System.Windows.Forms.TextBox();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(79, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "New password:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 41);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(93, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Confirm password:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 67);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(203, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Leave both empty to remove the password.";
            // 
            // m_password
            // 
            this.m_password.Location = new System.Drawing.Point(116, 12);
            this.m_password.Name = "m_password";
            this.m_password.PasswordChar = '*';
            this.m_password.Size = new System.Drawing.Size(134, 20);
            this.m_password.TabIndex = 0;
            // 
            // m_confirm
            // 
            this.m_confirm.Location = new System.Drawing.Point(116, 38);
            this.m_confirm.Name = "m_confirm";
            this.m_confirm.PasswordChar = '*';
            this.m_confirm.Size = new System.Drawing.Size(134, 20);
            this.m_confirm.TabIndex = 1;
            // 
            // m_okButton
            // 
            this.m_okButton.Location = new System.Drawing.Point(94, 92);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(75, 23);
            this.m_okButton.TabIndex = 2;
            this.m_okButton.Text = "&OK";
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.Click += new System.EventHandler(this.OnOK);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(175, 92);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
            this.m_cancelButton.TabIndex = 3;
            this.m_cancelButton.Text = "&Cancel";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // SetPasswordDlg
            // 
            this.AcceptButton = this.m_okButton;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(262, 127);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_confirm);
            this.Controls.Add(this.m_password);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetPasswordDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Set Server Password";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #endregion
    }
}
