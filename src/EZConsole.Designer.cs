namespace FreqEZ_Band_Decoder
{
    partial class EZConsole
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EZConsole));
            this.grpBoxConsole = new System.Windows.Forms.GroupBox();
            this.lblWinVersion = new System.Windows.Forms.Label();
            this.tbSingleOpProfileText = new System.Windows.Forms.TextBox();
            this.lblHelp = new System.Windows.Forms.Label();
            this.lblToSetup = new System.Windows.Forms.Label();
            this.BtnToSetup = new System.Windows.Forms.Button();
            this.lblR2TxRx = new System.Windows.Forms.Label();
            this.lblR1TxRx = new System.Windows.Forms.Label();
            this.BtnHelp = new System.Windows.Forms.Button();
            this.FileSettingsWatcher = new System.IO.FileSystemWatcher();
            this.FileConfigWatcher = new System.IO.FileSystemWatcher();
            this.rtbEZPackets = new System.Windows.Forms.RichTextBox();
            this.grpBoxConsole.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.FileSettingsWatcher)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.FileConfigWatcher)).BeginInit();
            this.SuspendLayout();
            // 
            // grpBoxConsole
            // 
            this.grpBoxConsole.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.grpBoxConsole.Controls.Add(this.tbSingleOpProfileText);
            this.grpBoxConsole.Controls.Add(this.lblHelp);
            this.grpBoxConsole.Controls.Add(this.lblToSetup);
            this.grpBoxConsole.Controls.Add(this.BtnToSetup);
            this.grpBoxConsole.Controls.Add(this.lblR2TxRx);
            this.grpBoxConsole.Controls.Add(this.lblR1TxRx);
            this.grpBoxConsole.Controls.Add(this.BtnHelp);
            this.grpBoxConsole.Location = new System.Drawing.Point(7, 6);
            this.grpBoxConsole.Margin = new System.Windows.Forms.Padding(4);
            this.grpBoxConsole.Name = "grpBoxConsole";
            this.grpBoxConsole.Padding = new System.Windows.Forms.Padding(4);
            this.grpBoxConsole.Size = new System.Drawing.Size(1133, 62);
            this.grpBoxConsole.TabIndex = 1;
            this.grpBoxConsole.TabStop = false;
            // 
            // lblWinVersion
            // 
            this.lblWinVersion.AutoSize = true;
            this.lblWinVersion.Enabled = false;
            this.lblWinVersion.Location = new System.Drawing.Point(8, 77);
            this.lblWinVersion.Name = "lblWinVersion";
            this.lblWinVersion.Size = new System.Drawing.Size(26, 16);
            this.lblWinVersion.TabIndex = 3;
            this.lblWinVersion.Text = "n/a";
            this.lblWinVersion.Visible = false;
            // 
            // tbSingleOpProfileText
            // 
            this.tbSingleOpProfileText.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.tbSingleOpProfileText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbSingleOpProfileText.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbSingleOpProfileText.ForeColor = System.Drawing.Color.Black;
            this.tbSingleOpProfileText.Location = new System.Drawing.Point(4, 0);
            this.tbSingleOpProfileText.Margin = new System.Windows.Forms.Padding(4);
            this.tbSingleOpProfileText.Name = "tbSingleOpProfileText";
            this.tbSingleOpProfileText.Size = new System.Drawing.Size(225, 15);
            this.tbSingleOpProfileText.TabIndex = 24;
            this.tbSingleOpProfileText.TabStop = false;
            this.tbSingleOpProfileText.Text = "null";
            // 
            // lblHelp
            // 
            this.lblHelp.AutoSize = true;
            this.lblHelp.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHelp.Location = new System.Drawing.Point(219, 47);
            this.lblHelp.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblHelp.Name = "lblHelp";
            this.lblHelp.Size = new System.Drawing.Size(34, 13);
            this.lblHelp.TabIndex = 21;
            this.lblHelp.Text = "HELP";
            // 
            // lblToSetup
            // 
            this.lblToSetup.AutoSize = true;
            this.lblToSetup.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblToSetup.Location = new System.Drawing.Point(176, 46);
            this.lblToSetup.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblToSetup.Name = "lblToSetup";
            this.lblToSetup.Size = new System.Drawing.Size(40, 13);
            this.lblToSetup.TabIndex = 0;
            this.lblToSetup.Text = "SETUP";
            // 
            // BtnToSetup
            // 
            this.BtnToSetup.Image = ((System.Drawing.Image)(resources.GetObject("BtnToSetup.Image")));
            this.BtnToSetup.Location = new System.Drawing.Point(176, 7);
            this.BtnToSetup.Margin = new System.Windows.Forms.Padding(4);
            this.BtnToSetup.Name = "BtnToSetup";
            this.BtnToSetup.Size = new System.Drawing.Size(37, 34);
            this.BtnToSetup.TabIndex = 19;
            this.BtnToSetup.TabStop = false;
            this.BtnToSetup.UseVisualStyleBackColor = true;
            this.BtnToSetup.Click += new System.EventHandler(this.BtnToSetup_Click);
            // 
            // lblR2TxRx
            // 
            this.lblR2TxRx.AutoSize = true;
            this.lblR2TxRx.Enabled = false;
            this.lblR2TxRx.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblR2TxRx.ForeColor = System.Drawing.SystemColors.AppWorkspace;
            this.lblR2TxRx.Location = new System.Drawing.Point(56, 22);
            this.lblR2TxRx.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblR2TxRx.Name = "lblR2TxRx";
            this.lblR2TxRx.Size = new System.Drawing.Size(34, 29);
            this.lblR2TxRx.TabIndex = 0;
            this.lblR2TxRx.Text = "r2";
            // 
            // lblR1TxRx
            // 
            this.lblR1TxRx.AutoSize = true;
            this.lblR1TxRx.Enabled = false;
            this.lblR1TxRx.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblR1TxRx.ForeColor = System.Drawing.SystemColors.ActiveBorder;
            this.lblR1TxRx.Location = new System.Drawing.Point(8, 22);
            this.lblR1TxRx.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblR1TxRx.Name = "lblR1TxRx";
            this.lblR1TxRx.Size = new System.Drawing.Size(34, 29);
            this.lblR1TxRx.TabIndex = 0;
            this.lblR1TxRx.Text = "r1";
            // 
            // BtnHelp
            // 
            this.BtnHelp.Image = ((System.Drawing.Image)(resources.GetObject("BtnHelp.Image")));
            this.BtnHelp.Location = new System.Drawing.Point(217, 9);
            this.BtnHelp.Margin = new System.Windows.Forms.Padding(4);
            this.BtnHelp.Name = "BtnHelp";
            this.BtnHelp.Size = new System.Drawing.Size(37, 34);
            this.BtnHelp.TabIndex = 25;
            this.BtnHelp.TabStop = false;
            this.BtnHelp.UseVisualStyleBackColor = true;
            this.BtnHelp.Click += new System.EventHandler(this.BtnHelp_Click);
            // 
            // FileSettingsWatcher
            // 
            this.FileSettingsWatcher.EnableRaisingEvents = true;
            this.FileSettingsWatcher.Filter = "EZSettings.xml";
            this.FileSettingsWatcher.NotifyFilter = System.IO.NotifyFilters.LastWrite;
            this.FileSettingsWatcher.Path = ".";
            this.FileSettingsWatcher.SynchronizingObject = this;
            this.FileSettingsWatcher.Changed += new System.IO.FileSystemEventHandler(this.FileSettingsWatcher_Changed);
            // 
            // FileConfigWatcher
            // 
            this.FileConfigWatcher.EnableRaisingEvents = true;
            this.FileConfigWatcher.Filter = System.IO.Path.GetFileName(this.strConfigXmlFilePath);
            this.FileConfigWatcher.NotifyFilter = System.IO.NotifyFilters.LastWrite;
            this.FileConfigWatcher.Path = this.strXmlFilePath;
            this.FileConfigWatcher.SynchronizingObject = this;
            this.FileConfigWatcher.Changed += new System.IO.FileSystemEventHandler(this.FileConfigWatcher_Changed);
            // 
            // rtbEZPackets
            // 
            this.rtbEZPackets.DetectUrls = false;
            this.rtbEZPackets.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rtbEZPackets.Location = new System.Drawing.Point(680, 74);
            this.rtbEZPackets.Margin = new System.Windows.Forms.Padding(4);
            this.rtbEZPackets.MaxLength = 10000;
            this.rtbEZPackets.Name = "rtbEZPackets";
            this.rtbEZPackets.ReadOnly = true;
            this.rtbEZPackets.ShortcutsEnabled = false;
            this.rtbEZPackets.Size = new System.Drawing.Size(465, 479);
            this.rtbEZPackets.TabIndex = 2;
            this.rtbEZPackets.Text = "";
            this.rtbEZPackets.WordWrap = false;
            this.rtbEZPackets.Click += new System.EventHandler(this.OnRtbEZPackets_Click);
            this.rtbEZPackets.TextChanged += new System.EventHandler(this.rtbEZPackets_TextChanged);
            // 
            // EZConsole
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.ClientSize = new System.Drawing.Size(1313, 750);
            this.Controls.Add(this.lblWinVersion);
            this.Controls.Add(this.rtbEZPackets);
            this.Controls.Add(this.grpBoxConsole);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "EZConsole";
            this.Text = "FreqEZ Band Decoder by BELVOVO";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EZConsole_FormClosing);
            this.Load += new System.EventHandler(this.EZConsole_Load);
            this.Shown += new System.EventHandler(this.EZConsole_Shown);
            this.Move += new System.EventHandler(this.EZConsole_Move);
            this.Resize += new System.EventHandler(this.EZConsole_Resize);
            this.grpBoxConsole.ResumeLayout(false);
            this.grpBoxConsole.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.FileSettingsWatcher)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.FileConfigWatcher)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.GroupBox grpBoxConsole;
        private System.Windows.Forms.Label lblR2TxRx;
        private System.Windows.Forms.Label lblR1TxRx;
        private System.Windows.Forms.Button BtnHelp;
        private System.Windows.Forms.Button BtnToSetup;
        private System.Windows.Forms.Label lblHelp;
        private System.Windows.Forms.Label lblToSetup;
        private System.IO.FileSystemWatcher FileSettingsWatcher;
        private System.IO.FileSystemWatcher FileConfigWatcher;
        private System.Windows.Forms.RichTextBox rtbEZPackets;
        private System.Windows.Forms.TextBox tbSingleOpProfileText;
        private System.Windows.Forms.Label lblWinVersion;
    }
}
