namespace JaltaTo
{
    partial class Form1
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.LbTextInfo = new System.Windows.Forms.Label();
            this.LoadFilesProgessBar = new System.Windows.Forms.ProgressBar();
            this.BtAnnuler = new System.Windows.Forms.Button();
            this.UpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.lbl_progressValue = new System.Windows.Forms.Label();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.SuspendLayout();
            // 
            // LbTextInfo
            // 
            this.LbTextInfo.AutoSize = true;
            this.LbTextInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LbTextInfo.Location = new System.Drawing.Point(4, 4);
            this.LbTextInfo.Name = "LbTextInfo";
            this.LbTextInfo.Size = new System.Drawing.Size(220, 16);
            this.LbTextInfo.TabIndex = 0;
            this.LbTextInfo.Text = "Opération de mise à jour en cours ...";
            // 
            // LoadFilesProgessBar
            // 
            this.LoadFilesProgessBar.Location = new System.Drawing.Point(2, 32);
            this.LoadFilesProgessBar.Name = "LoadFilesProgessBar";
            this.LoadFilesProgessBar.Size = new System.Drawing.Size(358, 21);
            this.LoadFilesProgessBar.TabIndex = 1;
            // 
            // BtAnnuler
            // 
            this.BtAnnuler.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BtAnnuler.Location = new System.Drawing.Point(129, 60);
            this.BtAnnuler.Name = "BtAnnuler";
            this.BtAnnuler.Size = new System.Drawing.Size(122, 24);
            this.BtAnnuler.TabIndex = 2;
            this.BtAnnuler.Text = "Annuler";
            this.BtAnnuler.UseVisualStyleBackColor = true;
            this.BtAnnuler.Click += new System.EventHandler(this.BtAnnuler_Click);
            // 
            // UpdateTimer
            // 
            this.UpdateTimer.Interval = 1000;
            this.UpdateTimer.Tick += new System.EventHandler(this.UpdateTimer_Tick);
            // 
            // lbl_progressValue
            // 
            this.lbl_progressValue.AutoSize = true;
            this.lbl_progressValue.Location = new System.Drawing.Point(364, 36);
            this.lbl_progressValue.Name = "lbl_progressValue";
            this.lbl_progressValue.Size = new System.Drawing.Size(0, 13);
            this.lbl_progressValue.TabIndex = 3;
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.notifyIcon1.Text = "Pelrolix LiveUpdate";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.Click += new System.EventHandler(this.notifyIcon1_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(409, 89);
            this.Controls.Add(this.lbl_progressValue);
            this.Controls.Add(this.BtAnnuler);
            this.Controls.Add(this.LoadFilesProgessBar);
            this.Controls.Add(this.LbTextInfo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "Pelrolix LiveUpdate";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.MinimumSizeChanged += new System.EventHandler(this.Form1_MinimumSizeChanged);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.MaximumSizeChanged += new System.EventHandler(this.Form1_MaximumSizeChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label LbTextInfo;
        private System.Windows.Forms.ProgressBar LoadFilesProgessBar;
        private System.Windows.Forms.Button BtAnnuler;
        private System.Windows.Forms.Timer UpdateTimer;
        private System.Windows.Forms.Label lbl_progressValue;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
    }
}
