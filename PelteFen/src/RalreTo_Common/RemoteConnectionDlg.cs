/*
 * Asks for a server IP address and a secure-connection choice; OK and Cancel close the dialog
 * through their DialogResult with no checks on the text.
 */
using System;
using System.Windows.Forms;

namespace RalreTo_Common
{
    /// <summary>
    /// Asks for the IP address of a remote server and whether to use the secure endpoints.
    /// </summary>
    public class RemoteConnectionDlg : Form
    {
        #region User Interface Objects

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox m_ip;
        private System.Windows.Forms.CheckBox m_secure;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Button m_cancelButton;

        #endregion

        public RemoteConnectionDlg()
        {
            InitializeComponent();
        }

        public string IP
        {
            // Returns the raw text, which may be empty or not an address; parsing is left to the
            // caller.
            get { return m_ip.Text; }
        }

        public bool Secure
        {
            // True when the Secure connection box is checked; the box starts unchecked.
            get { return m_secure.Checked; }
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
            this.m_ip = new System.Windows.Forms.TextBox();
            this.m_secure = new System.Windows.Forms.CheckBox();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(98, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Server IP address:";
            // 
            // m_ip
            // 
            this.m_ip.Location = new System.Drawing.Point(116, 12);
            this.m_ip.Name = "m_ip";
            this.m_ip.Size = new System.Drawing.Size(134, 20);
            this.m_ip.TabIndex = 0;
            // 
            // m_secure
            // 
            this.m_secure.AutoSize = true;
            this.m_secure.Location = new System.Drawing.Point(15, 41);
            this.m_secure.Name = "m_secure";
            this.m_secure.Size = new System.Drawing.Size(130, 17);
            this.m_secure.TabIndex = 1;
            this.m_secure.Text = "Secure connection";
            this.m_secure.UseVisualStyleBackColor = true;
            // 
            // m_okButton
            // 
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Location = new System.Drawing.Point(94, 74);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(75, 23);
            this.m_okButton.TabIndex = 2;
            this.m_okButton.Text = "&OK";
            this.m_okButton.UseVisualStyleBackColor = true;
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(175, 74);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
            this.m_cancelButton.TabIndex = 3;
            this.m_cancelButton.Text = "&Cancel";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // RemoteConnectionDlg
            // 
            this.AcceptButton = this.m_okButton;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(262, 109);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_secure);
            this.Controls.Add(this.m_ip);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RemoteConnectionDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Connect to Remote Server";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #endregion
    }
}
