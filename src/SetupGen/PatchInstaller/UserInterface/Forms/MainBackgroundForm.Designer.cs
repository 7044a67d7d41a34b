namespace torneTec.SetupGen.PatchInstaller.UserInterface.Forms
{
    partial class MainBackgroundForm
    {
        public System.Windows.Forms.NotifyIcon notifyIcon;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainBackgroundForm));
            this.pbarProgress = new System.Windows.Forms.ProgressBar();
            this.lblProgressText = new System.Windows.Forms.Label();
            this.lblProgressCount = new System.Windows.Forms.Label();
            this.lblProgressOf = new System.Windows.Forms.Label();
            this.lblProgressTotal = new System.Windows.Forms.Label();
            this.pnlActivity = new System.Windows.Forms.Panel();
            this.lblActivity = new System.Windows.Forms.Label();
            this.lblActivityText = new System.Windows.Forms.Label();
            this.pnlProgress = new System.Windows.Forms.Panel();
            this.lblDisplaynameSetupInfo = new System.Windows.Forms.Label();
            this.pnlLogo = new System.Windows.Forms.Panel();
            this.lblSetupText = new System.Windows.Forms.Label();
            this.pnlActivity.SuspendLayout();
            this.pnlProgress.SuspendLayout();
            this.SuspendLayout();
            // 
            // pbarProgress
            // 
            this.pbarProgress.AccessibleRole = System.Windows.Forms.AccessibleRole.ProgressBar;
            resources.ApplyResources(this.pbarProgress, "pbarProgress");
            this.pbarProgress.Name = "pbarProgress";
            this.pbarProgress.Step = 1;
            this.pbarProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // lblProgressText
            // 
            resources.ApplyResources(this.lblProgressText, "lblProgressText");
            this.lblProgressText.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.lblProgressText.Name = "lblProgressText";
            // 
            // lblProgressCount
            // 
            resources.ApplyResources(this.lblProgressCount, "lblProgressCount");
            this.lblProgressCount.AccessibleRole = System.Windows.Forms.AccessibleRole.Text;
            this.lblProgressCount.Name = "lblProgressCount";
            // 
            // lblProgressOf
            // 
            resources.ApplyResources(this.lblProgressOf, "lblProgressOf");
            this.lblProgressOf.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.lblProgressOf.Name = "lblProgressOf";
            // 
            // lblProgressTotal
            // 
            resources.ApplyResources(this.lblProgressTotal, "lblProgressTotal");
            this.lblProgressTotal.AccessibleRole = System.Windows.Forms.AccessibleRole.Text;
            this.lblProgressTotal.Name = "lblProgressTotal";
            // 
            // pnlActivity
            // 
            resources.ApplyResources(this.pnlActivity, "pnlActivity");
            this.pnlActivity.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.pnlActivity.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            this.pnlActivity.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlActivity.Controls.Add(this.lblActivity);
            this.pnlActivity.Controls.Add(this.lblActivityText);
            this.pnlActivity.Controls.Add(this.pnlProgress);
            this.pnlActivity.Name = "pnlActivity";
            // 
            // lblActivity
            // 
            resources.ApplyResources(this.lblActivity, "lblActivity");
            this.lblActivity.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            this.lblActivity.Name = "lblActivity";
            // 
            // lblActivityText
            // 
            resources.ApplyResources(this.lblActivityText, "lblActivityText");
            this.lblActivityText.BackColor = System.Drawing.Color.FromArgb(224, 224, 224);
            this.lblActivityText.Name = "lblActivityText";
            // 
            // pnlProgress
            // 
            resources.ApplyResources(this.pnlProgress, "pnlProgress");
            this.pnlProgress.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.pnlProgress.Controls.Add(this.pbarProgress);
            this.pnlProgress.Controls.Add(this.lblProgressText);
            this.pnlProgress.Controls.Add(this.lblProgressTotal);
            this.pnlProgress.Controls.Add(this.lblProgressOf);
            this.pnlProgress.Controls.Add(this.lblProgressCount);
            this.pnlProgress.Name = "pnlProgress";
            // 
            // lblDisplaynameSetupInfo
            // 
            this.lblDisplaynameSetupInfo.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.lblDisplaynameSetupInfo.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblDisplaynameSetupInfo, "lblDisplaynameSetupInfo");
            this.lblDisplaynameSetupInfo.ForeColor = System.Drawing.Color.FromArgb(3, 78, 162);
            this.lblDisplaynameSetupInfo.Name = "lblDisplaynameSetupInfo";
            this.lblDisplaynameSetupInfo.UseMnemonic = false;
            // 
            // pnlLogo
            // 
            this.pnlLogo.BackColor = System.Drawing.Color.FromArgb(149, 182, 223);
            resources.ApplyResources(this.pnlLogo, "pnlLogo");
            this.pnlLogo.Name = "pnlLogo";
            // 
            // lblSetupText
            // 
            this.lblSetupText.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            resources.ApplyResources(this.lblSetupText, "lblSetupText");
            this.lblSetupText.BackColor = System.Drawing.Color.Transparent;
            this.lblSetupText.ForeColor = System.Drawing.Color.FromArgb(3, 78, 162);
            this.lblSetupText.Name = "lblSetupText";
            // 
            // MainBackgroundForm
            // 
            resources.ApplyResources(this, "$this");
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Application;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(149, 182, 223);
            this.ControlBox = false;
            this.Controls.Add(this.lblSetupText);
            this.Controls.Add(this.pnlLogo);
            this.Controls.Add(this.lblDisplaynameSetupInfo);
            this.Controls.Add(this.pnlActivity);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainBackgroundForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainBackgroundForm_FormClosing);
            this.Load += new System.EventHandler(this.MainBackgroundForm_Load);
            this.pnlActivity.ResumeLayout(false);
            this.pnlActivity.PerformLayout();
            this.pnlProgress.ResumeLayout(false);
            this.pnlProgress.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblProgressText;
        private System.Windows.Forms.Label lblProgressOf;
        private System.Windows.Forms.Panel pnlActivity;
        private System.Windows.Forms.Label lblActivityText;
        public System.Windows.Forms.ProgressBar pbarProgress;
        public System.Windows.Forms.Label lblProgressCount;
        public System.Windows.Forms.Label lblProgressTotal;
        public System.Windows.Forms.Label lblActivity;
        public System.Windows.Forms.Panel pnlProgress;
        public System.Windows.Forms.Label lblDisplaynameSetupInfo;
        private System.Windows.Forms.Panel pnlLogo;
        private System.Windows.Forms.Label lblSetupText;
    }
}
