/*
 * A WinForms dialog for creating and editing named database connection strings in the
 * application's own .config file. The user picks a connector from the supplied list (plus a
 * generic WCF entry) and fills in data source, catalog and credentials. The dialog can also load a
 * saved entry, whose provider part picks the connector back out of the list. Test and save each
 * build a fresh client of the chosen type, have it validate the entered options, and close it
 * again. Save writes only when that validation reports no error. The shared text-changed handler
 * enables the two buttons only once the required fields are filled.
 */
#region

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows.Forms;
using DBTFCommons.Data;
using DBTFCommons.Interfaces;
using DBTextFinder.Properties;
using System.Linq;
using DBTFCommons.WCFClient;

#endregion

namespace DBTextFinder
{
    /// <summary>
    ///     Dlg for connection string
    /// </summary>
    public class DlgSetupConnection : Form
    {
        #region Methods

        /// <summary>
        /// Disposes the designer container before the base form so that any components registered
        /// there are released with the dialog.
        /// </summary>
        protected override void Dispose (Boolean disposing)
        {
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
            // The resource manager here is used only to load the form icon further down.
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager (typeof (DlgSetupConnection));
            this.labConnector = new System.Windows.Forms.Label();
            this.cbConnector = new System.Windows.Forms.ComboBox();
            this.labConnectionName = new System.Windows.Forms.Label();
            this.txtConnectionName = new System.Windows.Forms.TextBox();
            this.cbConnections = new System.Windows.Forms.ComboBox();
            this.labDataSource = new System.Windows.Forms.Label();
            this.txtDataSource = new System.Windows.Forms.TextBox();
            this.labCatalog = new System.Windows.Forms.Label();
            this.txtCatalog = new System.Windows.Forms.TextBox();
            this.labUser = new System.Windows.Forms.Label();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.labPassword = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.checkWinAuth = new System.Windows.Forms.CheckBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnTest = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labConnector
            // 
            this.labConnector.AutoSize = true;
            this.labConnector.Location = new System.Drawing.Point(12, 40);
            this.labConnector.Name = "labConnector";
            this.labConnector.Size = new System.Drawing.Size(35, 13);
            this.labConnector.TabIndex = 0;
            // The "label1" style texts are placeholders; Translate overwrites them with localized
            // strings right after this method runs.
            this.labConnector.Text = "label1";
            // 
            // cbConnector
            // 
            this.cbConnector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbConnector.FormattingEnabled = true;
            this.cbConnector.Location = new System.Drawing.Point(12, 57);
            this.cbConnector.Name = "cbConnector";
            this.cbConnector.Size = new System.Drawing.Size(463, 21);
            this.cbConnector.TabIndex = 1;
            // Changing the connector reconfigures which fields are visible and resets the dialog
            // to a new connection.
            this.cbConnector.SelectedIndexChanged += new System.EventHandler(this.cbConnector_SelectedIndexChanged);
            // 
            // labConnectionName
            // 
            this.labConnectionName.AutoSize = true;
            this.labConnectionName.Location = new System.Drawing.Point(486, 12);
            this.labConnectionName.Name = "labConnectionName";
            this.labConnectionName.Size = new System.Drawing.Size(35, 13);
            this.labConnectionName.TabIndex = 2;
            this.labConnectionName.Text = "label1";
            // 
            // txtConnectionName
            // 
            this.txtConnectionName.Location = new System.Drawing.Point(486, 30);
            this.txtConnectionName.Name = "txtConnectionName";
            this.txtConnectionName.Size = new System.Drawing.Size(198, 20);
            this.txtConnectionName.TabIndex = 3;
            this.txtConnectionName.TextChanged += new System.EventHandler(this.txtConnectionName_TextChanged);
            // 
            // cbConnections
            // 
            this.cbConnections.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbConnections.FormattingEnabled = true;
            this.cbConnections.Location = new System.Drawing.Point(486, 57);
            this.cbConnections.Name = "cbConnections";
            this.cbConnections.Size = new System.Drawing.Size(198, 21);
            this.cbConnections.TabIndex = 4;
            this.cbConnections.SelectedIndexChanged += new System.EventHandler(this.cbConnections_SelectedIndexChanged);
            // 
            // labDataSource
            // 
            this.labDataSource.AutoSize = true;
            this.labDataSource.Location = new System.Drawing.Point(12, 90);
            this.labDataSource.Name = "labDataSource";
            this.labDataSource.Size = new System.Drawing.Size(35, 13);
            this.labDataSource.TabIndex = 5;
            this.labDataSource.Text = "label1";
            // 
            // txtDataSource
            // 
            this.txtDataSource.Location = new System.Drawing.Point(12, 106);
            this.txtDataSource.Name = "txtDataSource";
            this.txtDataSource.Size = new System.Drawing.Size(197, 20);
            this.txtDataSource.TabIndex = 6;
            // Data source, catalog, user, password and the Windows-authentication checkbox all
            // share the connection-name handler, so any edit re-evaluates whether Test and Save
            // may be enabled.
            this.txtDataSource.TextChanged += new System.EventHandler(this.txtConnectionName_TextChanged);
            // 
            // labCatalog
            // 
            this.labCatalog.AutoSize = true;
            this.labCatalog.Location = new System.Drawing.Point(12, 134);
            this.labCatalog.Name = "labCatalog";
            this.labCatalog.Size = new System.Drawing.Size(35, 13);
            this.labCatalog.TabIndex = 7;
            this.labCatalog.Text = "label1";
            // 
            // txtCatalog
            // 
            this.txtCatalog.Location = new System.Drawing.Point(12, 150);
            this.txtCatalog.Name = "txtCatalog";
            this.txtCatalog.Size = new System.Drawing.Size(197, 20);
            this.txtCatalog.TabIndex = 8;
            this.txtCatalog.TextChanged += new System.EventHandler(this.txtConnectionName_TextChanged);
            // 
            // labUser
            // 
            this.labUser.AutoSize = true;
            this.labUser.Location = new System.Drawing.Point(264, 90);
            this.labUser.Name = "labUser";
            this.labUser.Size = new System.Drawing.Size(35, 13);
            this.labUser.TabIndex = 9;
            this.labUser.Text = "label1";
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(263, 106);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(212, 20);
            this.txtUser.TabIndex = 10;
            this.txtUser.TextChanged += new System.EventHandler(this.txtConnectionName_TextChanged);
            // 
            // labPassword
            // 
            this.labPassword.AutoSize = true;
            this.labPassword.Location = new System.Drawing.Point(264, 134);
            this.labPassword.Name = "labPassword";
            this.labPassword.Size = new System.Drawing.Size(35, 13);
            this.labPassword.TabIndex = 11;
            this.labPassword.Text = "label1";
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(263, 149);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(212, 20);
            this.txtPassword.TabIndex = 12;
            this.txtPassword.UseSystemPasswordChar = true;
            this.txtPassword.TextChanged += new System.EventHandler(this.txtConnectionName_TextChanged);
            // 
            // checkWinAuth
            // 
            this.checkWinAuth.AutoSize = true;
            this.checkWinAuth.Location = new System.Drawing.Point(486, 108);
            this.checkWinAuth.Name = "checkWinAuth";
            this.checkWinAuth.Size = new System.Drawing.Size(80, 17);
            this.checkWinAuth.TabIndex = 13;
            this.checkWinAuth.Text = "checkBox1";
            this.checkWinAuth.UseVisualStyleBackColor = true;
            this.checkWinAuth.CheckedChanged += new System.EventHandler(this.txtConnectionName_TextChanged);
            // 
            // btnSave
            // 
            this.btnSave.Enabled = false;
            this.btnSave.Location = new System.Drawing.Point(609, 148);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 14;
            this.btnSave.Text = "button1";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnTest
            // 
            this.btnTest.Enabled = false;
            this.btnTest.Location = new System.Drawing.Point(486, 148);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(117, 23);
            this.btnTest.TabIndex = 15;
            this.btnTest.Text = "button1";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // DlgSetupConnection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(696, 184);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.checkWinAuth);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.labPassword);
            this.Controls.Add(this.txtUser);
            this.Controls.Add(this.labUser);
            this.Controls.Add(this.txtCatalog);
            this.Controls.Add(this.labCatalog);
            this.Controls.Add(this.txtDataSource);
            this.Controls.Add(this.labDataSource);
            this.Controls.Add(this.cbConnections);
            this.Controls.Add(this.txtConnectionName);
            this.Controls.Add(this.labConnectionName);
            this.Controls.Add(this.cbConnector);
            this.Controls.Add(this.labConnector);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgSetupConnection";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "DlgSetupConnection";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region Properties

        private System.Windows.Forms.Label labConnector;
        private System.Windows.Forms.ComboBox cbConnector;
        private System.Windows.Forms.Label labConnectionName;
        private System.Windows.Forms.TextBox txtConnectionName;
        private System.Windows.Forms.ComboBox cbConnections;
        private System.Windows.Forms.Label labDataSource;
        private System.Windows.Forms.TextBox txtDataSource;
        private System.Windows.Forms.Label labCatalog;
        private System.Windows.Forms.TextBox txtCatalog;
        private System.Windows.Forms.Label labUser;
        private System.Windows.Forms.TextBox txtUser;
        private System.Windows.Forms.Label labPassword;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.CheckBox checkWinAuth;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnTest;

        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion
        #region Constructors

        /// <summary>
        /// InitializeComponent must run first because Translate and LoadConnections touch the
        /// controls it creates. LoadConnections selects the "new" entry, which fires
        /// cbConnections_SelectedIndexChanged while the connector list is still empty.
        /// </summary>
        public DlgSetupConnection ()
        {
            InitializeComponent ();
            Translate ();
            LoadConnections ();
        }

        #endregion

        #region Public

        /// <summary>
        ///     Assing IDTBT Connectors to the combobox
        /// </summary>
        /// <param name="list"></param>
        public void SetConnectors (IEnumerable<IDBTFConnection> list)
        {
            // Replaces the whole connector list, so calling it twice does not duplicate entries.
            cbConnector.Items.Clear ();
            foreach (IDBTFConnection m in list)
                cbConnector.Items.Add (m);
            // The WCF dummy entry is always appended last. Wherever a client is built, it is
            // swapped for WCFGenericClient.
            cbConnector.Items.Add (new WCFDummyClient ());
            // Leaving nothing selected makes cbConnector_SelectedIndexChanged return early, so the
            // form is not cleared or locked by filling the list.
            cbConnector.SelectedIndex = -1;
        }

        #endregion

        #region Private

        #region WinForms

        /// <summary>
        /// Load the label from resources
        /// </summary>
        private void Translate ()
        {
            // Replaces every designer placeholder text with its localized resource string.
            Text = UIResources.TTL_DLGCONNECTIONS;
            labConnector.Text = UIResources.LAB_CONNECTOR;
            labConnectionName.Text = UIResources.LAB_CONNNAME;
            labDataSource.Text = UIResources.LAB_DATASOURCE;
            labUser.Text = UIResources.LAB_USER;
            labPassword.Text = UIResources.LAB_PASSWORD;
            btnSave.Text = UIResources.BTN_SAVE;
            btnTest.Text = UIResources.BTN_TEST;
            labCatalog.Text = UIResources.LAB_CATALOG;
            checkWinAuth.Text = UIResources.CHK_WINAUTH;
        }

        #endregion

        #region Connection

        /// <summary>
        ///     Load the connection string from .config file
        /// </summary>
        private void LoadConnections ()
        {
            // Index 0 is always the localized "new" entry; saved names follow in sorted order, so
            // index 0 can be tested for "new connection" elsewhere.
            cbConnections.Items.Add (UIResources.TXT_NEW);
            var names = new List<string> ();
            foreach (ConnectionStringSettings settings in ConfigurationManager.ConnectionStrings)
                names.Add (settings.Name);
            names.Sort ();
            foreach (string name in names)
                cbConnections.Items.Add (name);
            // Selecting index 0 runs cbConnections_SelectedIndexChanged, which clears the fields
            // and enables the name box.
            cbConnections.SelectedIndex = 0;
        }

        /// <summary>
        ///     Save the connection string in the application .config file.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="connector"></param>
        /// <param name="condata"></param>
        private void ModifyConnectionString (string name, IDBTFConnection connector, ConnectionOptions condata)
        {

            // Opens the executable's own configuration, not a per-user one, so the entry is shared
            // by every user of that installation.
            Configuration configuration = ConfigurationManager.OpenExeConfiguration (ConfigurationUserLevel.None);
            if (configuration != null)
                try
                {
                    ConnectionStringsSection section = configuration.ConnectionStrings;
                    // ProviderName is stored as "<provider>|<data source>", e.g.
                    // "Some.Connector|srv01", which loading splits on '|'. An existing name gets
                    // both its connection string and that part replaced.
                    if (section.ConnectionStrings[name] == null)
                        section.ConnectionStrings.Add (new ConnectionStringSettings (name, condata.StringConnection,
                            condata.ProviderName + "|" + condata.DataSource));
                    else
                    {
                        section.ConnectionStrings[name].ConnectionString = condata.StringConnection;
                        section.ConnectionStrings[name].ProviderName = condata.ProviderName + "|" + condata.DataSource;
                    }
                    // Modified mode writes only the changed settings back to the file.
                    configuration.Save (ConfigurationSaveMode.Modified);
                    // Without this refresh, later reads through
                    // ConfigurationManager.ConnectionStrings would still see the cached values,
                    // and a just-saved entry would load stale.
                    ConfigurationManager.RefreshSection ("connectionStrings");
                }
                catch (Exception)
                {
                    // Save errors go to the caller, which shows them instead of reporting the save.
                    throw;
                }
           
        }

        /// <summary>
        ///     Clear the controls
        /// </summary>
        private void ClearControls ()
        {
            // Each assignment fires txtConnectionName_TextChanged, so clearing also disables Test
            // and Save and re-enables user and password.
            txtCatalog.Text = "";
            checkWinAuth.Checked = false;
            txtDataSource.Text = "";
            txtPassword.Text = "";
            txtUser.Text = "";
            txtConnectionName.Text = "";
        }

        #endregion

        #endregion

        #region EventHandler

        #region Widnows Form

        /// <summary>
        /// The user changed the connector, so the visible fields are adjusted to it and the form
        /// starts over as a new connection.
        /// </summary>
        private void cbConnector_SelectedIndexChanged (object sender, EventArgs e)
        {
            // A disabled name box means a saved connection is being loaded. In that case
            // cbConnections_SelectedIndexChanged itself selected the connector, and this reset
            // must not wipe the fields it is filling.
            if (cbConnector.SelectedIndex < 0 || !txtConnectionName.Enabled)
                return;
            IDBTFConnection connector = (IDBTFConnection) cbConnector.SelectedItem;
            // The listed instance only reports which fields apply, e.g. whether an initial catalog
            // or Windows authentication is offered.
            var options = connector.GetConnectionOptions ();
            labCatalog.Visible = options.SwowInitialCatalog;
            txtCatalog.Visible = options.SwowInitialCatalog;
            checkWinAuth.Visible = options.ShowWindowsAuthentication;
            // If a saved entry was selected, this runs its handler for index 0. Then locking the
            // list stops the user from mixing a saved name with a different connector.
            cbConnections.SelectedIndex = 0;
            cbConnections.Enabled = false;
            ClearControls ();
        }

        /// <summary>
        /// Loads a saved connection into the fields, or resets to a blank new one when index 0 is
        /// chosen.
        /// </summary>
        private void cbConnections_SelectedIndexChanged (object sender, EventArgs e)
        {
            if (cbConnections.SelectedIndex < 0)
                return;
            if (cbConnections.SelectedIndex == 0)
            {
                ClearControls ();
                txtConnectionName.Enabled = true;
                // A connection loaded before locked the connector list.
                cbConnector.Enabled = true;
                return;
            }
            // Fields are cleared before the name is set, and the name box is disabled before the
            // connector is selected below. That order makes cbConnector_SelectedIndexChanged skip
            // its reset.
            ClearControls ();
            txtConnectionName.Text = cbConnections.SelectedItem.ToString ();
            txtConnectionName.Enabled = false;
            // The name comes from the list, which was filled from this same collection, so the
            // lookup is expected to find it.
            string stringConnection = ConfigurationManager.ConnectionStrings[cbConnections.SelectedItem.ToString ()].ConnectionString;
            string provider = ConfigurationManager.ConnectionStrings[cbConnections.SelectedItem.ToString ()].ProviderName;
            
            string[] provs = provider.Split (new[] {'|'});
            

            // Finds the list entry whose full type name equals the stored provider, ignoring case.
            // The dummy WCF entry matches by the WCFGenericClient type name, e.g. a stored
            // "…WCFGenericClient|host" selects the dummy entry.
            IDBTFConnection connector = null;
            foreach (IDBTFConnection c in cbConnector.Items)
            {
                string assemblyName = c.GetType () == typeof(WCFDummyClient)
                    ? typeof(WCFGenericClient).ToString ()
                    : c.GetType ().ToString ();
                 if (string.Compare (provs[0], assemblyName, true) == 0)
                {
                    cbConnector.SelectedItem = c;
                    connector = c;
                    break;
                }
            }

            // A saved connection keeps its connector; choosing index 0 again is the only way shown
            // to unlock the list.
            cbConnector.Enabled = false;
            if (connector != null)
            {
                // A fresh client is created for the stored data source, the second part of the
                // provider string, rather than reusing the listed instance. The dummy type is
                // again replaced by WCFGenericClient.
                var type = connector.GetType () == typeof(WCFDummyClient) ? typeof (WCFGenericClient) : connector.GetType();
                connector = ClientManager.Create (type,
                    new DummyCallback (), provs[1]);
                ClientManager.Open(connector);
                try
                {
                    // The client turns the raw stored string back into separate fields; it is
                    // closed straight after, before the form is filled.
                    ConnectionOptions op = connector.ParseConnectionString (stringConnection);
                    ClientManager.Close (connector);
                    labCatalog.Visible = op.SwowInitialCatalog;
                    txtCatalog.Visible = op.SwowInitialCatalog;
                    checkWinAuth.Visible = op.ShowWindowsAuthentication;
                    txtDataSource.Text = op.DataSource;
                    txtUser.Text = op.UserName;
                    txtPassword.Text = op.Password;
                    txtCatalog.Text = op.InitialCatalog;
                    checkWinAuth.Checked = op.WindowsAuthentication;
                    // With Windows authentication checked, user and password are locked, matching
                    // the rule in txtConnectionName_TextChanged.
                    txtPassword.Enabled = !checkWinAuth.Checked;
                    txtUser.Enabled = !checkWinAuth.Checked;
                }
                catch (Exception exp)
                {
                    // A stored string that does not parse: the client is closed and the error shown.
                    ClientManager.Close (connector);
                    MessageBox.Show (exp.Message);
                }
            }
            else
                MessageBox.Show (UIResources.ERR_INVALIDCONNECTION);
        }

        /// <summary>
        /// Enables Test and Save only when a connector is chosen and the name and data source are
        /// filled. Credentials need either a visible, checked Windows-authentication box or both
        /// user and password, and a visible catalog must also be filled.
        /// </summary>
        private void txtConnectionName_TextChanged (object sender, EventArgs e)
        {
            bool enab;
            // E.g. connector chosen, name "prod", source "srv", Windows authentication checked,
            // empty user and password, visible catalog empty: enab is false. Typing "db" into the
            // catalog makes it true.
            if (cbConnector.SelectedIndex >= 0 && txtConnectionName.Text != "" && txtDataSource.Text != "" &&
                ((checkWinAuth.Visible && checkWinAuth.Checked) || (txtUser.Text != "" && txtPassword.Text != "")))
                enab = !txtCatalog.Visible || txtCatalog.Text != "";
            else
                enab = false;
            btnSave.Enabled = enab;
            btnTest.Enabled = enab;
            // Runs on every field change, so toggling the checkbox immediately locks or unlocks
            // the credential boxes.
            txtPassword.Enabled = !checkWinAuth.Checked;
            txtUser.Enabled = !checkWinAuth.Checked;
        }

        /// <summary>
        /// Checks the entered settings without saving them; any exception, including from creating
        /// or opening the client, is shown as a message.
        /// </summary>
        private void btnTest_Click (object sender, EventArgs e)
        {
            try
            {
                IDBTFConnection connector = (IDBTFConnection) cbConnector.SelectedItem;
                // The client is built from the selected item's type and the typed data source, so
                // each test uses a new client of the chosen kind.
                var type = connector.GetType () == typeof(WCFDummyClient) ? typeof(WCFGenericClient) : connector.GetType();
                connector = ClientManager.Create (type, new DummyCallback (), txtDataSource.Text);
                ClientManager.Open (connector);
                // Starts from the client's own options object and overwrites only the user-entered
                // fields before validation.
                ConnectionOptions options = connector.GetConnectionOptions ();
                options.DataSource = txtDataSource.Text;
                options.InitialCatalog = txtCatalog.Text;
                options.Password = txtPassword.Text;
                options.UserName = txtUser.Text;
                options.WindowsAuthentication = checkWinAuth.Checked;
                // Validation reports problems through the Error property rather than by throwing;
                // an empty Error counts as success.
                options = connector.ValidateConnectionOptions (options);
                ClientManager.Close (connector);
                if (String.IsNullOrEmpty (options.Error))
                    MessageBox.Show (UIResources.MSG_CONNECTIONOK);
                else
                    MessageBox.Show (options.Error);
            }
            catch (Exception exp)
            {
                MessageBox.Show (exp.Message);
            }
        }


        /// <summary>
        /// Runs the same validation as the test button and writes the entry only when it passes.
        /// Write errors rethrown by ModifyConnectionString land in the catch below.
        /// </summary>
        private void btnSave_Click (object sender, EventArgs e)
        {
            try
            {
                IDBTFConnection connector = (IDBTFConnection) cbConnector.SelectedItem;
                var type = connector.GetType () == typeof(WCFDummyClient) ? typeof(WCFGenericClient) : connector.GetType();
                connector = ClientManager.Create (type, new DummyCallback(), txtDataSource.Text);
                ClientManager.Open (connector);
                ConnectionOptions options = connector.GetConnectionOptions ();
                options.DataSource = txtDataSource.Text;
                options.InitialCatalog = txtCatalog.Text;
                options.Password = txtPassword.Text;
                options.UserName = txtUser.Text;
                options.WindowsAuthentication = checkWinAuth.Checked;
                options = connector.ValidateConnectionOptions (options);
                ClientManager.Close (connector);
                if (String.IsNullOrEmpty (options.Error))
                {
                    // The options returned by validation, not the raw fields, supply the stored
                    // connection string, provider and data source.
                    ModifyConnectionString (txtConnectionName.Text, connector, options);
                    MessageBox.Show (UIResources.MSG_CONNSAVED);
                }
                else
                    MessageBox.Show (options.Error);
            }
            catch (Exception exp)
            {
                MessageBox.Show (exp.Message);
            }
        }

        #endregion

        #endregion
    }

  
}
