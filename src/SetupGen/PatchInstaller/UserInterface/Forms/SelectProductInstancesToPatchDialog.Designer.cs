namespace torneTec.SetupGen.PatchInstaller.UserInterface.Forms
{
    partial class SelectProductInstancesToPatchDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectProductInstancesToPatchDialog));
            this.checkedListBoxItem1 = new System.Windows.Forms.CheckedListBox();
            this.checkedListBoxItem2 = new System.Windows.Forms.CheckedListBox();
            this.checkedListBoxItem3 = new System.Windows.Forms.CheckedListBox();
            this.checkedListBoxItem4 = new System.Windows.Forms.CheckedListBox();
            this.checkedListBoxItem5 = new System.Windows.Forms.CheckedListBox();
            this.checkedListBoxItem6 = new System.Windows.Forms.CheckedListBox();
            this.checkedListBoxItem7 = new System.Windows.Forms.CheckedListBox();
            this.checkedListBoxItem8 = new System.Windows.Forms.CheckedListBox();
            this.checkedListBoxItem9 = new System.Windows.Forms.CheckedListBox();
            this.checkedListBoxItem10 = new System.Windows.Forms.CheckedListBox();
            this.checkedListBoxItem11 = new System.Windows.Forms.CheckedListBox();
            this.checkedListBoxItem12 = new System.Windows.Forms.CheckedListBox();
            this.checkedListBoxItem13 = new System.Windows.Forms.CheckedListBox();
            this.checkedListBoxItem14 = new System.Windows.Forms.CheckedListBox();
            this.checkedListBoxItem15 = new System.Windows.Forms.CheckedListBox();
            this.checkedListBoxItem16 = new System.Windows.Forms.CheckedListBox();
            this.checkedListBoxItem17 = new System.Windows.Forms.CheckedListBox();
            this.checkedListBoxItem18 = new System.Windows.Forms.CheckedListBox();
            this.pnlTopPanel = new System.Windows.Forms.Panel();
            this.lblHeaderText = new System.Windows.Forms.Label();
            this.lblHeaderTitle = new System.Windows.Forms.Label();
            this.picTornetecLogo = new System.Windows.Forms.PictureBox();
            this.pnlMiddlePanel = new System.Windows.Forms.Panel();
            this.dxtclbInstanceList = new System.Windows.Forms.CheckedListBox();
            this.gbxDividerTopMiddlePanel = new System.Windows.Forms.GroupBox();
            this.pnlBottomPanel = new System.Windows.Forms.Panel();
            this.gbxDividerMiddleBottomPanel = new System.Windows.Forms.GroupBox();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.targetInstallationsSetsBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.targetInstallationsSetsBindingSource1 = new System.Windows.Forms.BindingSource(this.components);
            this.pnlTopPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picTornetecLogo)).BeginInit();
            this.pnlMiddlePanel.SuspendLayout();
            this.pnlBottomPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.targetInstallationsSetsBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.targetInstallationsSetsBindingSource1)).BeginInit();
            this.SuspendLayout();
            // 
            // checkedListBoxItem1
            // 
            this.checkedListBoxItem1.CheckOnClick = true;
            resources.ApplyResources(this.checkedListBoxItem1, "checkedListBoxItem1");
            this.checkedListBoxItem1.Name = "checkedListBoxItem1";
            // 
            // checkedListBoxItem2
            // 
            this.checkedListBoxItem2.CheckOnClick = true;
            resources.ApplyResources(this.checkedListBoxItem2, "checkedListBoxItem2");
            this.checkedListBoxItem2.Name = "checkedListBoxItem2";
            // 
            // checkedListBoxItem3
            // 
            this.checkedListBoxItem3.CheckOnClick = true;
            resources.ApplyResources(this.checkedListBoxItem3, "checkedListBoxItem3");
            this.checkedListBoxItem3.Name = "checkedListBoxItem3";
            // 
            // checkedListBoxItem4
            // 
            this.checkedListBoxItem4.CheckOnClick = true;
            resources.ApplyResources(this.checkedListBoxItem4, "checkedListBoxItem4");
            this.checkedListBoxItem4.Name = "checkedListBoxItem4";
            // 
            // checkedListBoxItem5
            // 
            resources.ApplyResources(this.checkedListBoxItem5, "checkedListBoxItem5");
            this.checkedListBoxItem5.Name = "checkedListBoxItem5";
            // 
            // checkedListBoxItem6
            // 
            resources.ApplyResources(this.checkedListBoxItem6, "checkedListBoxItem6");
            this.checkedListBoxItem6.Name = "checkedListBoxItem6";
            // 
            // checkedListBoxItem7
            // 
            resources.ApplyResources(this.checkedListBoxItem7, "checkedListBoxItem7");
            this.checkedListBoxItem7.Name = "checkedListBoxItem7";
            // 
            // checkedListBoxItem8
            // 
            resources.ApplyResources(this.checkedListBoxItem8, "checkedListBoxItem8");
            this.checkedListBoxItem8.Name = "checkedListBoxItem8";
            // 
            // checkedListBoxItem9
            // 
            resources.ApplyResources(this.checkedListBoxItem9, "checkedListBoxItem9");
            this.checkedListBoxItem9.Name = "checkedListBoxItem9";
            // 
            // checkedListBoxItem10
            // 
            resources.ApplyResources(this.checkedListBoxItem10, "checkedListBoxItem10");
            this.checkedListBoxItem10.Name = "checkedListBoxItem10";
            // 
            // checkedListBoxItem11
            // 
            resources.ApplyResources(this.checkedListBoxItem11, "checkedListBoxItem11");
            this.checkedListBoxItem11.Name = "checkedListBoxItem11";
            // 
            // checkedListBoxItem12
            // 
            resources.ApplyResources(this.checkedListBoxItem12, "checkedListBoxItem12");
            this.checkedListBoxItem12.Name = "checkedListBoxItem12";
            // 
            // checkedListBoxItem13
            // 
            resources.ApplyResources(this.checkedListBoxItem13, "checkedListBoxItem13");
            this.checkedListBoxItem13.Name = "checkedListBoxItem13";
            // 
            // checkedListBoxItem14
            // 
            resources.ApplyResources(this.checkedListBoxItem14, "checkedListBoxItem14");
            this.checkedListBoxItem14.Name = "checkedListBoxItem14";
            // 
            // checkedListBoxItem15
            // 
            resources.ApplyResources(this.checkedListBoxItem15, "checkedListBoxItem15");
            this.checkedListBoxItem15.Name = "checkedListBoxItem15";
            // 
            // checkedListBoxItem16
            // 
            resources.ApplyResources(this.checkedListBoxItem16, "checkedListBoxItem16");
            this.checkedListBoxItem16.Name = "checkedListBoxItem16";
            // 
            // checkedListBoxItem17
            // 
            resources.ApplyResources(this.checkedListBoxItem17, "checkedListBoxItem17");
            this.checkedListBoxItem17.Name = "checkedListBoxItem17";
            // 
            // checkedListBoxItem18
            // 
            resources.ApplyResources(this.checkedListBoxItem18, "checkedListBoxItem18");
            this.checkedListBoxItem18.Name = "checkedListBoxItem18";
            // 
            // pnlTopPanel
            // 
            resources.ApplyResources(this.pnlTopPanel, "pnlTopPanel");
            this.pnlTopPanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.pnlTopPanel.BackColor = System.Drawing.Color.White;
            this.pnlTopPanel.Controls.Add(this.lblHeaderText);
            this.pnlTopPanel.Controls.Add(this.lblHeaderTitle);
            this.pnlTopPanel.Controls.Add(this.picTornetecLogo);
            this.pnlTopPanel.Name = "pnlTopPanel";
            // 
            // lblHeaderText
            // 
            resources.ApplyResources(this.lblHeaderText, "lblHeaderText");
            this.lblHeaderText.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.lblHeaderText.AutoEllipsis = true;
            this.lblHeaderText.Name = "lblHeaderText";
            // 
            // lblHeaderTitle
            // 
            resources.ApplyResources(this.lblHeaderTitle, "lblHeaderTitle");
            this.lblHeaderTitle.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.lblHeaderTitle.Name = "lblHeaderTitle";
            // 
            // picTornetecLogo
            // 
            resources.ApplyResources(this.picTornetecLogo, "picTornetecLogo");
            this.picTornetecLogo.AccessibleRole = System.Windows.Forms.AccessibleRole.Graphic;
            this.picTornetecLogo.Image = global::torneTec.SetupGen.PatchInstaller.UserInterface.Forms.Properties.Resources.imgdSPACELogo;
            this.picTornetecLogo.Name = "picTornetecLogo";
            this.picTornetecLogo.TabStop = false;
            // 
            // pnlMiddlePanel
            // 
            resources.ApplyResources(this.pnlMiddlePanel, "pnlMiddlePanel");
            this.pnlMiddlePanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.pnlMiddlePanel.BackColor = System.Drawing.Color.Transparent;
            this.pnlMiddlePanel.Controls.Add(this.dxtclbInstanceList);
            this.pnlMiddlePanel.Controls.Add(this.gbxDividerTopMiddlePanel);
            this.pnlMiddlePanel.Name = "pnlMiddlePanel";
            // 
            // dxtclbInstanceList
            // 
            resources.ApplyResources(this.dxtclbInstanceList, "dxtclbInstanceList");
            this.dxtclbInstanceList.AccessibleRole = System.Windows.Forms.AccessibleRole.List;
            this.dxtclbInstanceList.CheckOnClick = true;
            this.dxtclbInstanceList.Name = "dxtclbInstanceList";
            this.dxtclbInstanceList.Tag = "";
            this.dxtclbInstanceList.MouseClick += new System.Windows.Forms.MouseEventHandler(this.dxtclbInstanceList_MouseClick);
            this.dxtclbInstanceList.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.dxtclbInstanceList_KeyPress);
            // 
            // gbxDividerTopMiddlePanel
            // 
            resources.ApplyResources(this.gbxDividerTopMiddlePanel, "gbxDividerTopMiddlePanel");
            this.gbxDividerTopMiddlePanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Separator;
            this.gbxDividerTopMiddlePanel.BackColor = System.Drawing.Color.Transparent;
            this.gbxDividerTopMiddlePanel.Name = "gbxDividerTopMiddlePanel";
            this.gbxDividerTopMiddlePanel.TabStop = false;
            // 
            // pnlBottomPanel
            // 
            resources.ApplyResources(this.pnlBottomPanel, "pnlBottomPanel");
            this.pnlBottomPanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.pnlBottomPanel.BackColor = System.Drawing.Color.Transparent;
            this.pnlBottomPanel.Controls.Add(this.gbxDividerMiddleBottomPanel);
            this.pnlBottomPanel.Controls.Add(this.btnBack);
            this.pnlBottomPanel.Controls.Add(this.btnNext);
            this.pnlBottomPanel.Controls.Add(this.btnCancel);
            this.pnlBottomPanel.Name = "pnlBottomPanel";
            // 
            // gbxDividerMiddleBottomPanel
            // 
            resources.ApplyResources(this.gbxDividerMiddleBottomPanel, "gbxDividerMiddleBottomPanel");
            this.gbxDividerMiddleBottomPanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Separator;
            this.gbxDividerMiddleBottomPanel.Name = "gbxDividerMiddleBottomPanel";
            this.gbxDividerMiddleBottomPanel.TabStop = false;
            // 
            // btnBack
            // 
            resources.ApplyResources(this.btnBack, "btnBack");
            this.btnBack.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnBack.Name = "btnBack";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnNext
            // 
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // targetInstallationsSetsBindingSource
            // 
            this.targetInstallationsSetsBindingSource.DataSource = typeof(torneTec.SetupGen.PatchInstaller.torneTecPatch.TargetInstallationsSets);
            // 
            // targetInstallationsSetsBindingSource1
            // 
            this.targetInstallationsSetsBindingSource1.DataSource = typeof(torneTec.SetupGen.PatchInstaller.torneTecPatch.TargetInstallationsSets);
            // 
            // SelectProductInstancesToPatchDialog
            // 
            this.AcceptButton = this.btnNext;
            resources.ApplyResources(this, "$this");
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ControlBox = false;
            this.Controls.Add(this.pnlBottomPanel);
            this.Controls.Add(this.pnlMiddlePanel);
            this.Controls.Add(this.pnlTopPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectProductInstancesToPatchDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.SelectProductInstancesToPatchDialog_Load);
            this.pnlTopPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picTornetecLogo)).EndInit();
            this.pnlMiddlePanel.ResumeLayout(false);
            this.pnlBottomPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.targetInstallationsSetsBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.targetInstallationsSetsBindingSource1)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel pnlTopPanel;
        private System.Windows.Forms.PictureBox picTornetecLogo;
        private System.Windows.Forms.Panel pnlMiddlePanel;
        private System.Windows.Forms.Panel pnlBottomPanel;
        private System.Windows.Forms.Label lblHeaderTitle;
        private System.Windows.Forms.Label lblHeaderText;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.GroupBox gbxDividerMiddleBottomPanel;
        private System.Windows.Forms.GroupBox gbxDividerTopMiddlePanel;
        private System.Windows.Forms.BindingSource targetInstallationsSetsBindingSource;
        private System.Windows.Forms.BindingSource targetInstallationsSetsBindingSource1;
        private System.Windows.Forms.CheckedListBox dxtclbInstanceList;
        private System.Windows.Forms.CheckedListBox checkedListBoxItem1;
        private System.Windows.Forms.CheckedListBox checkedListBoxItem2;
        private System.Windows.Forms.CheckedListBox checkedListBoxItem3;
        private System.Windows.Forms.CheckedListBox checkedListBoxItem4;
        private System.Windows.Forms.CheckedListBox checkedListBoxItem5;
        private System.Windows.Forms.CheckedListBox checkedListBoxItem6;
        private System.Windows.Forms.CheckedListBox checkedListBoxItem7;
        private System.Windows.Forms.CheckedListBox checkedListBoxItem8;
        private System.Windows.Forms.CheckedListBox checkedListBoxItem9;
        private System.Windows.Forms.CheckedListBox checkedListBoxItem10;
        private System.Windows.Forms.CheckedListBox checkedListBoxItem11;
        private System.Windows.Forms.CheckedListBox checkedListBoxItem12;
        private System.Windows.Forms.CheckedListBox checkedListBoxItem13;
        private System.Windows.Forms.CheckedListBox checkedListBoxItem14;
        private System.Windows.Forms.CheckedListBox checkedListBoxItem15;
        private System.Windows.Forms.CheckedListBox checkedListBoxItem16;
        private System.Windows.Forms.CheckedListBox checkedListBoxItem17;
        private System.Windows.Forms.CheckedListBox checkedListBoxItem18;
    }
}
