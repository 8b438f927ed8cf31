namespace OPCUninstaller
{
    partial class UninstallScreen
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UninstallScreen));
            this.btnUninstall = new System.Windows.Forms.Button();
            this.opcProgressBar = new System.Windows.Forms.ProgressBar();
            this.lbOPCLog = new System.Windows.Forms.ListBox();
            this.m_close = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnUninstall
            // 
            this.btnUninstall.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnUninstall.Location = new System.Drawing.Point(359, 350);
            this.btnUninstall.Name = "btnUninstall";
            this.btnUninstall.Size = new System.Drawing.Size(129, 25);
            this.btnUninstall.TabIndex = 1;
            this.btnUninstall.Text = "Start Uninstall";
            this.btnUninstall.UseVisualStyleBackColor = true;
            this.btnUninstall.Click += new System.EventHandler(this.btnUninstall_Click);
            // 
            // opcProgressBar
            // 
            this.opcProgressBar.Location = new System.Drawing.Point(12, 350);
            this.opcProgressBar.Name = "opcProgressBar";
            this.opcProgressBar.Size = new System.Drawing.Size(221, 23);
            this.opcProgressBar.TabIndex = 2;
            // 
            // lbOPCLog
            // 
            this.lbOPCLog.FormattingEnabled = true;
            this.lbOPCLog.HorizontalScrollbar = true;
            this.lbOPCLog.ItemHeight = 16;
            this.lbOPCLog.Location = new System.Drawing.Point(12, 85);
            this.lbOPCLog.Name = "lbOPCLog";
            this.lbOPCLog.ScrollAlwaysVisible = true;
            this.lbOPCLog.Size = new System.Drawing.Size(476, 244);
            this.lbOPCLog.TabIndex = 5;
            this.lbOPCLog.UseTabStops = false;
            // 
            // m_close
            // 
            this.m_close.Enabled = false;
            this.m_close.Location = new System.Drawing.Point(262, 350);
            this.m_close.Name = "m_close";
            this.m_close.Size = new System.Drawing.Size(68, 25);
            this.m_close.TabIndex = 6;
            this.m_close.Text = "Close";
            this.m_close.UseVisualStyleBackColor = true;
            this.m_close.Click += new System.EventHandler(this.m_close_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(502, 72);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 7;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.White;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(247, 24);
            this.label1.TabIndex = 8;
            this.label1.Text = "Uninstall Existing Version";
            // 
            // UninstallScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(502, 387);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.m_close);
            this.Controls.Add(this.lbOPCLog);
            this.Controls.Add(this.opcProgressBar);
            this.Controls.Add(this.btnUninstall);
            this.Name = "UninstallScreen";
            this.ShowIcon = false;
            this.Text = "RalreTo OPC Server";
            this.Load += new System.EventHandler(this.UninstallScreen_Load);
            this.Shown += new System.EventHandler(this.UninstallScreen_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnUninstall;
        private System.Windows.Forms.ProgressBar opcProgressBar;
        private System.Windows.Forms.ListBox lbOPCLog;
        private System.Windows.Forms.Button m_close;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label label1;
    }
}
