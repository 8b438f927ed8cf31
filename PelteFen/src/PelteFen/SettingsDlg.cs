/*
 * Shows a fixed-size server settings dialog with a read-only server name and an editable default
 * refresh rate in milliseconds. The caller sets ServerName and RefreshRate before showing the
 * dialog and reads RefreshRate afterwards. When the typed text cannot be parsed, the getter falls
 * back to the last value the caller assigned.
 */
#region

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

using ConfigurationIO;

#endregion

namespace PelteFen
{
	public class SettingsDlg : System.Windows.Forms.Form
	{
        #region User Interface Objects

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox picture1;
        private System.Windows.Forms.TextBox m_serverName;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Button m_cancelButton;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox m_refreshRate;
        private System.Windows.Forms.TextBox description1;
        private System.Windows.Forms.Label label1;

        #endregion

        #region Private Variables

        // Holds the current value of the refresh rate so we can tell if it changed
        public uint m_oldRate;

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsDlg));
            this.picture1 = new System.Windows.Forms.PictureBox();
            this.m_serverName = new System.Windows.Forms.TextBox();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.m_refreshRate = new System.Windows.Forms.TextBox();
            this.description1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picture1)).BeginInit();
            this.SuspendLayout();
            // 
            // picture1
            // 
            this.picture1.Image = ((System.Drawing.Image)(resources.GetObject("picture1.Image")));
            this.picture1.InitialImage = null;
            this.picture1.Location = new System.Drawing.Point(0, 0);
            this.picture1.Name = "picture1";
            this.picture1.Size = new System.Drawing.Size(120, 209);
            this.picture1.TabIndex = 0;
            this.picture1.TabStop = false;
            this.picture1.WaitOnLoad = true;
            // 
            // m_serverName
            // 
            this.m_serverName.Location = new System.Drawing.Point(129, 72);
            this.m_serverName.Name = "m_serverName";
            this.m_serverName.ReadOnly = true;
            this.m_serverName.Size = new System.Drawing.Size(171, 20);
            this.m_serverName.TabIndex = 0;
            this.m_serverName.TabStop = false;
            // 
            // m_okButton
            // 
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Location = new System.Drawing.Point(126, 174);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(75, 23);
            this.m_okButton.TabIndex = 1;
            this.m_okButton.Text = "&OK";
            this.m_okButton.UseVisualStyleBackColor = true;
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(225, 174);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
            this.m_cancelButton.TabIndex = 2;
            this.m_cancelButton.Text = "&Cancel";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(126, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Server name:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(126, 112);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Default refresh rate:";
            // 
            // m_refreshRate
            // 
            this.m_refreshRate.Location = new System.Drawing.Point(232, 109);
            this.m_refreshRate.Name = "m_refreshRate";
            this.m_refreshRate.Size = new System.Drawing.Size(68, 20);
            this.m_refreshRate.TabIndex = 0;
            // 
            // description1
            // 
            this.description1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.description1.Location = new System.Drawing.Point(129, 12);
            this.description1.Multiline = true;
            this.description1.Name = "description1";
            this.description1.ReadOnly = true;
            this.description1.Size = new System.Drawing.Size(171, 32);
            this.description1.TabIndex = 1;
            this.description1.TabStop = false;
            this.description1.Text = "You must restart the server for some changes to take effect.";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(163, 125);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(26, 13);
            this.label1.TabIndex = 7;
            this.label1.Text = "(ms)";
            // 
            // SettingsDlg
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(312, 209);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_refreshRate);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_serverName);
            this.Controls.Add(this.description1);
            this.Controls.Add(this.picture1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Server Settings";
            ((System.ComponentModel.ISupportInitialize)(this.picture1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        #region Constructor

        public SettingsDlg()
		{
			// Must run before the ServerName or RefreshRate setters, since both write into text
			// boxes created here.
			InitializeComponent();
		}

        #endregion

        /// <summary>
        /// Sets the text in the server name text box
        /// </summary>
        public String ServerName
        {
            set
            {
                m_serverName.Text = value;
            }
        }

        public uint RefreshRate
        {
            get
            {
                try
                {
                    // Parses with the number format of the culture named by
                    // ConfigIO.DocCultureName, so "500" gives 500.
                    return uint.Parse(m_refreshRate.Text, 
                        CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat);
                }
                catch (FormatException)
                {
                    // Text such as "abc", or empty text, lands here and returns the last assigned
                    // rate, which is 0 if RefreshRate was never set.
                    return m_oldRate;
                }
                catch (OverflowException)
                {
                    // A value above uint.MaxValue, such as "5000000000", cannot fit, so the rate
                    // assigned earlier is kept.
                    return m_oldRate;
                }
            }
            set
            {
                // Stored before the text box changes so the getter has a fallback rate for
                // unparsable input.
                m_oldRate = value;
                m_refreshRate.Text = value.ToString();
            }
        }
    }
}
