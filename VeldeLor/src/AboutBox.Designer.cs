namespace VeldeLor
{
    using System.Resources;
    using System.Windows.Forms;


    partial class AboutBox
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutBox));
            this.m_OK = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.m_companyInfo = new System.Windows.Forms.RichTextBox();
            this.m_disclaimer = new System.Windows.Forms.RichTextBox();
            this.m_appName = new System.Windows.Forms.Label();
            this.m_version1 = new System.Windows.Forms.Label();
            this.m_version2 = new System.Windows.Forms.Label();
            this.m_version3 = new System.Windows.Forms.Label();
            this.m_readme = new System.Windows.Forms.LinkLabel();
            this.m_aboutVersion = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // m_OK
            // 
            this.m_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_OK.Location = new System.Drawing.Point(363, 148);
            this.m_OK.Name = "m_OK";
            this.m_OK.Size = new System.Drawing.Size(105, 23);
            this.m_OK.TabIndex = 0;
            this.m_OK.Text = "OK";
            this.m_OK.UseVisualStyleBackColor = true;

            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));     
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(480, 80);
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // m_companyInfo
            // 
            this.m_companyInfo.Location = new System.Drawing.Point(AboutBox.X_ICON_POS, 177);
            this.m_companyInfo.Name = "m_companyInfo";
            this.m_companyInfo.ReadOnly = true;
            this.m_companyInfo.Size = new System.Drawing.Size(456, 113);
            this.m_companyInfo.TabIndex = 4;
            this.m_companyInfo.Text = "";
            // 
            // m_disclaimer
            // 
            this.m_disclaimer.Location = new System.Drawing.Point(AboutBox.X_ICON_POS, 296);
            this.m_disclaimer.Name = "m_disclaimer";
            this.m_disclaimer.ReadOnly = true;
            this.m_disclaimer.Size = new System.Drawing.Size(456, 79);
            this.m_disclaimer.TabIndex = 5;
            this.m_disclaimer.Text = "";
            // 
            // m_appName
            // 
            this.m_appName.AutoSize = true;
            this.m_appName.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_appName.Location = new System.Drawing.Point(65, 83);
            this.m_appName.Name = "m_appName";
            this.m_appName.Size = new System.Drawing.Size(101, 24);
            this.m_appName.TabIndex = 6;
            this.m_appName.Text = "App Name";
            // 
            // m_version1
            // 
            this.m_version1.AutoSize = true;
            this.m_version1.Location = new System.Drawing.Point(90, 110);
            this.m_version1.Name = "m_version1";
            this.m_version1.Size = new System.Drawing.Size(54, 13);
            this.m_version1.TabIndex = 7;
            this.m_version1.Text = "Version 1:";
            // 
            // m_version2
            // 
            this.m_version2.AutoSize = true;
            this.m_version2.Location = new System.Drawing.Point(90, 126);
            this.m_version2.Name = "m_version2";
            this.m_version2.Size = new System.Drawing.Size(54, 13);
            this.m_version2.TabIndex = 8;
            this.m_version2.Text = "Version 2:";
            // 
            // m_version3
            // 
            this.m_version3.AutoSize = true;
            this.m_version3.Location = new System.Drawing.Point(90, 142);
            this.m_version3.Name = "m_version3";
            this.m_version3.Size = new System.Drawing.Size(54, 13);
            this.m_version3.TabIndex = 9;
            this.m_version3.Text = "Version 3:";
            // 
            // m_readme
            // 
            this.m_readme.ActiveLinkColor = System.Drawing.Color.Cyan;
            this.m_readme.AutoSize = true;
            this.m_readme.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.m_readme.LinkColor = System.Drawing.Color.Navy;
            this.m_readme.Location = new System.Drawing.Point(90, 158);
            this.m_readme.Name = "m_readme";
            this.m_readme.Size = new System.Drawing.Size(77, 13);
            this.m_readme.TabIndex = 11;
            this.m_readme.TabStop = true;
            this.m_readme.Text = "Release Notes";
            this.m_readme.VisitedLinkColor = System.Drawing.Color.Navy;
            this.m_readme.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnClickReleaseNotes);
            // 
            // m_aboutVersion
            // 
            this.m_aboutVersion.BackColor = System.Drawing.SystemColors.Control;
            this.m_aboutVersion.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_aboutVersion.ForeColor = System.Drawing.SystemColors.InactiveCaptionText;
            this.m_aboutVersion.Location = new System.Drawing.Point(AboutBox.X_ICON_POS, 381);
            this.m_aboutVersion.Name = "m_aboutVersion";
            this.m_aboutVersion.ReadOnly = true;
            this.m_aboutVersion.Size = new System.Drawing.Size(456, 13);
            this.m_aboutVersion.TabIndex = 12;
            this.m_aboutVersion.Text = "About Version: ";
            this.m_aboutVersion.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // AboutBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(480, 398);
            this.Controls.Add(this.m_aboutVersion);
            this.Controls.Add(this.m_readme);
            this.Controls.Add(this.m_version3);
            this.Controls.Add(this.m_version2);
            this.Controls.Add(this.m_version1);
            this.Controls.Add(this.m_appName);
            this.Controls.Add(this.m_disclaimer);
            this.Controls.Add(this.m_companyInfo);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.m_OK);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(486, 430);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(486, 430);
            this.Name = "AboutBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About ";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnDraw);
            this.Shown += new System.EventHandler(this.OnShown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        private Button m_OK;
        private PictureBox pictureBox1;
        private RichTextBox m_companyInfo;
        private RichTextBox m_disclaimer;
        private Label m_appName;
        private Label m_version1;
        private Label m_version2;
        private Label m_version3;
        private System.Windows.Forms.LinkLabel m_readme;
        private VeldeLor_AboutData m_data;
        private TextBox m_aboutVersion;
        private VeldeLor_AboutDataExt m_extData;
    }
}
