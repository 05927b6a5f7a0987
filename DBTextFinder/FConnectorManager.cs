/*
 * A dialog that lists the connector modules from a custom configuration section and lets the user
 * switch each one on or off. Loading reads the section into a checked list, and each check change
 * sets the module's Active flag in memory. The close button writes the modified configuration back
 * and refreshes that section. The configuration object is shared between load and close, so
 * nothing is written before Load has run.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using DBTextFinder.Properties;

namespace DBTextFinder
{
    public class FConnectorManager : Form
    {
        private Button btnAccept;
        private CheckedListBox clbConnectors;
        /// <summary>
        /// The opened configuration is kept so the changes made by the check events can be saved
        /// from the same object.
        /// </summary>
        private Configuration cCon = null;
        /// <summary>
        /// The section object whose modules are shown in the list; the list items refer to these
        /// modules.
        /// </summary>
        private DBTFConnectors sConnectors = null;

        private System.ComponentModel.IContainer components = null;

        public FConnectorManager ()
        {
            InitializeComponent ();
            btnAccept.Text = UIResources.BTN_CLOSE;
            Text = UIResources.TXT_CONMANAGER;
        }

        /// <summary>
        /// Each module goes into the list as an object, shown by its ToString, and is checked to
        /// match its Active flag.
        /// </summary>
        private void FConnectorManager_Load (object sender, EventArgs e)
        {
            cCon = ConfigurationManager.OpenExeConfiguration (ConfigurationUserLevel.None);
            sConnectors =
                (DBTFConnectors) cCon.GetSection (Properties.Resources.SEC_MODULES);
            foreach (ConnectorModule m in sConnectors.Modules)
            {
                int ind = clbConnectors.Items.Add (m);
                // Setting the check here raises clbConnectors_ItemCheck, which writes the same
                // Active value back, leaving it unchanged.
                clbConnectors.SetItemChecked (ind, m.Asm.Active);
            }
        }

        /// <summary>
        /// NewValue is the state the item is about to take, so Active follows the click before the
        /// list shows it. Any exception while setting it is swallowed, so a failed update does not
        /// interrupt the list.
        /// </summary>
        private void clbConnectors_ItemCheck (object sender, ItemCheckEventArgs e)
        {
            try
            {
                ((ConnectorModule) clbConnectors.Items[e.Index]).Asm.Active = e.NewValue == CheckState.Checked;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only this handler saves; closing the form any other way leaves the file unwritten.
        /// </summary>
        private void btnAccept_Click (object sender, EventArgs e)
        {
            
            cCon.Save (ConfigurationSaveMode.Modified);
            // Refreshing the section makes later reads through ConfigurationManager see the new
            // Active flags instead of cached ones.
            ConfigurationManager.RefreshSection (Properties.Resources.SEC_MODULES);
            // Setting DialogResult closes the form when it is shown modally and reports OK to the
            // caller.
            this.DialogResult = DialogResult.OK;
        }


        #region Dispose

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose (Boolean disposing)
        {
            // Releases the designer container before the base form disposes itself.
            if (disposing && components != null)
                components.Dispose ();
            base.Dispose (disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent ()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager (typeof (FConnectorManager));
            this.btnAccept = new System.Windows.Forms.Button();
            this.clbConnectors = new System.Windows.Forms.CheckedListBox();
            this.SuspendLayout();
            // 
            // btnAccept
            // 
            this.btnAccept.Location = new System.Drawing.Point(593, 213);
            this.btnAccept.Name = "btnAccept";
            this.btnAccept.Size = new System.Drawing.Size(85, 26);
            this.btnAccept.TabIndex = 3;
            // The designer text is replaced in the constructor by the localized close label.
            this.btnAccept.Text = "Aceptar";
            this.btnAccept.UseVisualStyleBackColor = true;
            this.btnAccept.Click += new System.EventHandler(this.btnAccept_Click);
            // 
            // clbConnectors
            // 
            this.clbConnectors.CheckOnClick = true;
            this.clbConnectors.FormattingEnabled = true;
            this.clbConnectors.Location = new System.Drawing.Point(12, 12);
            this.clbConnectors.Name = "clbConnectors";
            this.clbConnectors.Size = new System.Drawing.Size(666, 184);
            this.clbConnectors.TabIndex = 2;
            this.clbConnectors.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.clbConnectors_ItemCheck);
            // 
            // FConnectorManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(692, 249);
            this.Controls.Add(this.btnAccept);
            this.Controls.Add(this.clbConnectors);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FConnectorManager";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FConnectorManager";
            this.Load += new System.EventHandler(this.FConnectorManager_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
