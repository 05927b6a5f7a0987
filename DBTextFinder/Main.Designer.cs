namespace DBTextFinder
{
    partial class Main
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
            this.MainMenu = new System.Windows.Forms.MenuStrip();
            this.MnuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.OpNew = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.OpExit = new System.Windows.Forms.ToolStripMenuItem();
            this.MnuOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.OpLanguage = new System.Windows.Forms.ToolStripMenuItem();
            this.OpEnglish = new System.Windows.Forms.ToolStripMenuItem();
            this.OpSpanish = new System.Windows.Forms.ToolStripMenuItem();
            this.OpInstallConn = new System.Windows.Forms.ToolStripMenuItem();
            this.OpConnections = new System.Windows.Forms.ToolStripMenuItem();
            this.OpManConnectors = new System.Windows.Forms.ToolStripMenuItem();
            this.MnuWindow = new System.Windows.Forms.ToolStripMenuItem();
            this.OFDlg = new System.Windows.Forms.OpenFileDialog();
            this.opHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.MainMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainMenu
            // 
            this.MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MnuFile,
            this.MnuOptions,
            this.MnuWindow,
            this.opHelp});
            this.MainMenu.Location = new System.Drawing.Point(0, 0);
            this.MainMenu.MdiWindowListItem = this.MnuWindow;
            this.MainMenu.Name = "MainMenu";
            this.MainMenu.Size = new System.Drawing.Size(1073, 24);
            this.MainMenu.TabIndex = 1;
            this.MainMenu.Text = "menuStrip1";
            // 
            // MnuFile
            // 
            this.MnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.OpNew,
            this.toolStripMenuItem1,
            this.OpExit});
            this.MnuFile.Name = "MnuFile";
            this.MnuFile.Size = new System.Drawing.Size(37, 20);
            this.MnuFile.Text = "File";
            // 
            // OpNew
            // 
            this.OpNew.Image = ((System.Drawing.Image)(resources.GetObject("OpNew.Image")));
            this.OpNew.Name = "OpNew";
            this.OpNew.Size = new System.Drawing.Size(98, 22);
            this.OpNew.Text = "New";
            this.OpNew.Click += new System.EventHandler(this.OpNew_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(95, 6);
            // 
            // OpExit
            // 
            this.OpExit.Image = ((System.Drawing.Image)(resources.GetObject("OpExit.Image")));
            this.OpExit.Name = "OpExit";
            this.OpExit.Size = new System.Drawing.Size(98, 22);
            this.OpExit.Text = "Exit";
            this.OpExit.Click += new System.EventHandler(this.OpExit_Click);
            // 
            // MnuOptions
            // 
            this.MnuOptions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.OpLanguage,
            this.OpInstallConn,
            this.OpConnections,
            this.OpManConnectors});
            this.MnuOptions.Name = "MnuOptions";
            this.MnuOptions.Size = new System.Drawing.Size(61, 20);
            this.MnuOptions.Text = "Options";
            // 
            // OpLanguage
            // 
            this.OpLanguage.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.OpEnglish,
            this.OpSpanish});
            this.OpLanguage.Name = "OpLanguage";
            this.OpLanguage.Size = new System.Drawing.Size(190, 22);
            this.OpLanguage.Text = "Language";
            // 
            // OpEnglish
            // 
            this.OpEnglish.Name = "OpEnglish";
            this.OpEnglish.Size = new System.Drawing.Size(115, 22);
            this.OpEnglish.Text = "English";
            this.OpEnglish.Click += new System.EventHandler(this.OpEnglish_Click);
            // 
            // OpSpanish
            // 
            this.OpSpanish.Name = "OpSpanish";
            this.OpSpanish.Size = new System.Drawing.Size(115, 22);
            this.OpSpanish.Text = "Spanish";
            this.OpSpanish.Click += new System.EventHandler(this.OpSpanish_Click);
            // 
            // OpInstallConn
            // 
            this.OpInstallConn.Image = ((System.Drawing.Image)(resources.GetObject("OpInstallConn.Image")));
            this.OpInstallConn.Name = "OpInstallConn";
            this.OpInstallConn.Size = new System.Drawing.Size(190, 22);
            this.OpInstallConn.Text = "Install Connector...";
            this.OpInstallConn.Click += new System.EventHandler(this.OpInstallConn_Click);
            // 
            // OpConnections
            // 
            this.OpConnections.Image = ((System.Drawing.Image)(resources.GetObject("OpConnections.Image")));
            this.OpConnections.Name = "OpConnections";
            this.OpConnections.Size = new System.Drawing.Size(190, 22);
            this.OpConnections.Text = "Manage Connections";
            this.OpConnections.Click += new System.EventHandler(this.OpConnections_Click);
            // 
            // OpManConnectors
            // 
            this.OpManConnectors.Image = ((System.Drawing.Image)(resources.GetObject("OpManConnectors.Image")));
            this.OpManConnectors.Name = "OpManConnectors";
            this.OpManConnectors.Size = new System.Drawing.Size(190, 22);
            this.OpManConnectors.Text = "Manage Connectors...";
            this.OpManConnectors.Click += new System.EventHandler(this.OpManConnectors_Click);
            // 
            // MnuWindow
            // 
            this.MnuWindow.Name = "MnuWindow";
            this.MnuWindow.Size = new System.Drawing.Size(63, 20);
            this.MnuWindow.Text = "Window";
            // 
            // opHelp
            // 
            this.opHelp.Name = "opHelp";
            this.opHelp.Size = new System.Drawing.Size(44, 20);
            this.opHelp.Text = "Help";
            this.opHelp.Click += new System.EventHandler(this.opHelp_Click);
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1073, 622);
            this.Controls.Add(this.MainMenu);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.MainMenu;
            this.Name = "Main";
            this.Text = "Form1";
            this.MainMenu.ResumeLayout(false);
            this.MainMenu.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.MenuStrip MainMenu;
        private System.Windows.Forms.ToolStripMenuItem MnuFile;
        private System.Windows.Forms.ToolStripMenuItem MnuOptions;
        private System.Windows.Forms.ToolStripMenuItem OpLanguage;
        private System.Windows.Forms.ToolStripMenuItem OpEnglish;
        private System.Windows.Forms.ToolStripMenuItem OpSpanish;
        private System.Windows.Forms.ToolStripMenuItem OpNew;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem OpExit;
        private System.Windows.Forms.ToolStripMenuItem MnuWindow;
        private System.Windows.Forms.ToolStripMenuItem OpConnections;
        private System.Windows.Forms.ToolStripMenuItem OpInstallConn;
        private System.Windows.Forms.OpenFileDialog OFDlg;
        private System.Windows.Forms.ToolStripMenuItem OpManConnectors;
        private System.Windows.Forms.ToolStripMenuItem opHelp;
    }
}
