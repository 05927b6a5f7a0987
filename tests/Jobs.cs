/*
 * Scripts that ProgramDriver runs inside the started program; each is a public static method that
 * takes the driver and is found by its name. They read and drive the program's private controls by
 * field name through Get and Click. A modal dialog is answered by registering a handler with When
 * before the click that opens it. They check the message-box texts that the driver collects in
 * Messages. Check throws on a failed condition, which ends the script and becomes the run's error.
 * Arg carries each job's input: a folder path, or a '|'-separated connection description.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using DBTFCommons.Data;
using DBTFCommons.Interfaces;
using static DBTextFinder.Tests.ProgramDriver;

namespace DBTextFinder.Tests
{
    /// <summary>Scripts that ProgramDriver plays in the running program, one per job.</summary>
    public static class Jobs
    {
        /// <summary>
        /// Text of the File menu, which shows which language the main window is in.
        /// </summary>
        private static string Menu(ProgramDriver p)
        {
            return Get<ToolStripMenuItem>(p.Main, "MnuFile").Text;
        }

        /// <summary>
        /// The main window's private list of loaded connectors.
        /// </summary>
        private static List<IDBTFConnection> Loaded(ProgramDriver p)
        {
            return Get<List<IDBTFConnection>>(p.Main, "lstConnectors");
        }

        public static void Start(ProgramDriver p)
        {
            // Expects the English texts, both connectors with MySQL first, and no message box at
            // start.
            Check(p.Main.Text == "DBTextFinder" && Menu(p) == "File", "translated window");
            Check(Loaded(p).Count == 2 && Loaded(p)[0].ToString() == "MySQL connector", "both connectors loaded");
            Check(p.Messages.Count == 0, "no error at start");
        }

        public static void StartWithMySqlOnly(ProgramDriver p)
        {
            Check(Loaded(p).Count == 1 && Loaded(p)[0].ToString() == "MySQL connector", "only MySQL loaded");
        }

        public static void Spanish(ProgramDriver p)
        {
            // A search window is opened first, so the language switch is also checked on a child
            // window that is already open.
            Click(p.Main, "OpNew");
            Form finder = p.Main.MdiChildren[0];
            Click(p.Main, "OpSpanish");
            // On failure, the message shows the menu text and every collected message.
            Check(Menu(p) == "Archivo" && Get<ToolStripMenuItem>(p.Main, "OpSpanish").Checked, "main window in Spanish: " + Menu(p) + string.Join(";", p.Messages));
            Check(Get<Button>(finder, "btnSearch").Text == "Buscar", "search window in Spanish");
        }

        public static void English(ProgramDriver p)
        {
            // Passes only when the program started in Spanish.
            Check(Menu(p) == "Archivo", "started in Spanish");
            Click(p.Main, "OpEnglish");
            Check(Menu(p) == "File" && Get<ToolStripMenuItem>(p.Main, "OpEnglish").Checked, "main window in English");
        }

        private static void PickFile(ProgramDriver p, string file)
        {
            // The user's folder: Mono's dialog would open in the last one it saved, maybe gone.
            Get<OpenFileDialog>(p.Main, "OFDlg").InitialDirectory = p.Arg;
            // Registered before the menu click, because the dialog is modal and Click does not
            // return until it closes; the handler then types the file name and presses Open.
            p.When("DialogForm", f =>
            {
                OpenFileDialog dlg = Get<OpenFileDialog>(p.Main, "OFDlg");
                Get<ComboBox>(dlg, "fileNameComboBox").Text = file;
                Get<Button>(dlg, "openSaveButton").PerformClick();
            });
            Click(p.Main, "OpInstallConn");
        }

        public static void Install(ProgramDriver p)
        {
            Check(Loaded(p).Count == 1, "Oracle not installed yet");
            // Arg is the folder that holds the connector assemblies.
            PickFile(p, p.Arg + "/DBTFOracleConnector.dll");
            // Message texts are compared exactly as the program shows them.
            Check(p.LastMessage == "Connector installed successfuly", "installed: " + p.LastMessage);
            Check(Loaded(p).Count == 2 && Loaded(p)[1].ToString() == "Oracle connector", "Oracle loaded");
            // An assembly that is not a connector must be refused with its own message, and
            // nothing more is loaded.
            PickFile(p, p.Arg + "/K4os.Hash.xxHash.dll");
            Check(p.LastMessage == "Invalid connector assembly", "not a connector: " + p.LastMessage);
            Check(Loaded(p).Count == 2, "nothing more loaded");
        }

        public static void InstallWithoutModules(ProgramDriver p)
        {
            // Zero connectors and no message box: starting without any module is not an error.
            Check(Loaded(p).Count == 0 && p.Messages.Count == 0, "started without modules: " + p.LastMessage);
            PickFile(p, p.Arg + "/DBTFOracleConnector.dll");
            Check(p.LastMessage == "Connector installed successfuly" && Loaded(p).Count == 1, "installed: " + p.LastMessage);
        }

        public static void ManageConnectors(ProgramDriver p)
        {
            // The list must show both connectors with Oracle, the second, checked; the handler
            // unchecks it and accepts.
            p.When("FConnectorManager", f =>
            {
                CheckedListBox list = Get<CheckedListBox>(f, "clbConnectors");
                Check(list.Items.Count == 2 && list.Items[1].ToString() == "Oracle connector" && list.GetItemChecked(1), "modules listed");
                list.SetItemChecked(1, false);
                Click(f, "btnAccept");
            });
            Click(p.Main, "OpManConnectors");
        }

        /// <summary>
        /// Fills the dialog from Arg: "connector|name|data source|catalog|user|password"; spoiled,
        /// with a wrong password and catalog.
        /// </summary>
        private static void Fill(ProgramDriver p, Form f, bool spoiled)
        {
            // a[0] is the connector's display text, a[1] the connection name, a[2] the data
            // source, a[3] the catalog, a[4] the user and a[5] the password.
            string[] a = p.Arg.Split('|');
            ComboBox connectors = Get<ComboBox>(f, "cbConnector");
            // The connector is chosen by its display text; if none matches, the selection stays as
            // it was.
            foreach (object c in connectors.Items)
                if (c.ToString() == a[0])
                    connectors.SelectedItem = c;
            Get<TextBox>(f, "txtConnectionName").Text = a[1];
            Get<TextBox>(f, "txtDataSource").Text = a[2];
            // When spoiled, a catalog "dbtf_my" becomes "dbtf_my_x" and the password "wrong", so
            // the connection test must fail.
            Get<TextBox>(f, "txtCatalog").Text = spoiled ? a[3] + "_x" : a[3];
            Get<TextBox>(f, "txtUser").Text = a[4];
            Get<TextBox>(f, "txtPassword").Text = spoiled ? "wrong" : a[5];
        }

        public static void Connections(ProgramDriver p)
        {
            p.When("DlgSetupConnection", f =>
            {
                Fill(p, f, true);
                Click(f, "btnTest");
                // Exactly one message, from the failed test, and it must not be the success text.
                Check(p.Messages.Count == 1 && p.LastMessage != "Connection successful established", "wrong password or catalog: " + p.LastMessage);
                Fill(p, f, false);
                Click(f, "btnTest");
                Check(p.LastMessage == "Connection successful established", "test: " + p.LastMessage);
                Click(f, "btnSave");
                Check(p.LastMessage == "Connection saved", "save: " + p.LastMessage);
                // Closing the dialog lets the Click below return.
                f.Close();
            });
            Click(p.Main, "OpConnections");
        }

        public static void LoadConnection(ProgramDriver p)
        {
            string[] a = p.Arg.Split('|');
            p.When("DlgSetupConnection", f =>
            {
                // Selecting a saved name must load its connector and fields into the dialog.
                Get<ComboBox>(f, "cbConnections").SelectedItem = a[1];
                Check(Get<ComboBox>(f, "cbConnector").SelectedItem.ToString() == a[0], "connector loaded");
                Check(Get<TextBox>(f, "txtDataSource").Text == a[2] && Get<TextBox>(f, "txtUser").Text == a[4]
                    && Get<TextBox>(f, "txtPassword").Text == a[5], "fields loaded");
                // The catalog is compared only when its box is visible.
                Check(!Get<TextBox>(f, "txtCatalog").Visible || Get<TextBox>(f, "txtCatalog").Text == a[3], "catalog loaded");
                f.Close();
            });
            Click(p.Main, "OpConnections");
        }

        /// <summary>Loads "broken", whose string does not parse, then "mydb", saves it on another data source, then picks a new one.</summary>
        public static void EditConnection(ProgramDriver p)
        {
            p.When("DlgSetupConnection", f =>
            {
                ComboBox saved = Get<ComboBox>(f, "cbConnections");
                // "broken" must show exactly one message, and the dialog must still accept the
                // next selection.
                saved.SelectedItem = "broken";
                Check(p.Messages.Count == 1, "the parse error shown");
                saved.SelectedItem = "mydb";
                Get<TextBox>(f, "txtDataSource").Text = "127.0.0.1";
                Click(f, "btnSave");
                Check(p.LastMessage == "Connection saved", "save: " + p.LastMessage);
                // Index 0 is taken as the entry for a new connection, where a connector can be
                // chosen.
                saved.SelectedIndex = 0;
                Check(Get<ComboBox>(f, "cbConnector").Enabled, "a connector can be picked for a new connection");
                f.Close();
            });
            Click(p.Main, "OpConnections");
        }

        /// <summary>Opens a search window on the connection that Arg names ("name|text column") and checks notes, p_greet and v_notes.</summary>
        private static Form OpenSearch(ProgramDriver p)
        {
            Click(p.Main, "OpNew");
            Form finder = p.Main.MdiChildren[0];
            // Arg's first part names the saved connection; selecting it fills the tree.
            Get<ComboBox>(finder, "cbConnections").SelectedItem = p.Arg.Split('|')[0];
            TreeView tree = Get<TreeView>(finder, "TVElements");
            Check(tree.Nodes.Count == 3, "tables, procedures and views listed");
            // Each name is tried in capitals and in lower case, because N upper-cases names for
            // Oracle. The tree nests group, then schema, then object.
            foreach (string name in new[] { "NOTES", "P_GREET", "V_NOTES", "notes", "p_greet", "v_notes" })
                foreach (TreeNode root in tree.Nodes)
                    foreach (TreeNode schema in root.Nodes)
                        foreach (TreeNode item in schema.Nodes)
                            if (item.Text == name)
                                item.Checked = true;
            return finder;
        }

        private static List<Label> Search(Form finder, string text, bool ignorecase)
        {
            Get<TextBox>(finder, "txtSearch").Text = text;
            Get<CheckBox>(finder, "checkIgnoreCase").Checked = ignorecase;
            Button search = Get<Button>(finder, "btnSearch");
            Check(search.Enabled, "search enabled");
            search.PerformClick();
            // The search button's Tag is taken as set while a search runs. Pump keeps messages
            // flowing until Tag is null again, for up to 30 seconds.
            Pump(() => search.Tag == null);
            return Hits(finder);
        }

        private static List<Label> Hits(Form finder)
        {
            List<Label> hits = new List<Label>();
            // Each control in pResults is cast to Label, so a control of any other kind would
            // throw.
            foreach (Control c in Get<Panel>(finder, "pResults").Controls)
                hits.Add((Label)c);
            return hits;
        }

        public static void SearchTree(ProgramDriver p)
        {
            OpenSearch(p).Close();
            Check(p.Messages.Count == 0, "no error");
        }

        public static void SearchWindow(ProgramDriver p)
        {
            Form finder = OpenSearch(p);
            // Ignoring case, "WORLD" hits rows 1 and 3, p_greet and v_notes, which makes 4.
            // Keeping case, only row 3 is hit.
            Check(Search(finder, "WORLD", true).Count == 4, "two rows, a procedure and a view");
            Check(Search(finder, "WORLD", false).Count == 1, "one row in capitals");
            // BeginInvoke queues the cancel click, which then runs while Search pumps messages, so
            // only the first hit gets shown.
            finder.BeginInvoke(new Action(() => Click(finder, "btnCancel")));
            Check(Search(finder, "world", true).Count == 1, "cancelled after the first hit");
        }

        /// <summary>Unchecks tables, switches to the connection "mydb2", then searches with an invalid expression.</summary>
        public static void SearchWindowRecovers(ProgramDriver p)
        {
            Form finder = OpenSearch(p);
            // Tables are unchecked and then the connection is switched, so the tree must be
            // rebuilt rather than added to.
            Get<CheckBox>(finder, "checkTables").Checked = false;
            Get<ComboBox>(finder, "cbConnections").SelectedItem = "mydb2";
            TreeView tree = Get<TreeView>(finder, "TVElements");
            Check(tree.Nodes.Count == 3, "each group listed once: " + tree.Nodes.Count);
            // Checks the first object of the first schema in the first group, so that there is
            // something to search.
            tree.Nodes[0].Nodes[0].Nodes[0].Checked = true;
            // An invalid expression must give no hits and one message box, and the button must
            // then be usable again.
            Check(Search(finder, "(", false).Count == 0 && p.Messages.Count == 1, "the error shown: " + p.LastMessage);
            Check(Get<Button>(finder, "btnSearch").Enabled, "search enabled again");
        }

        /// <summary>Clicks the hit whose result has this name (and, for a row, this first key value).</summary>
        private static Control Open(Form finder, string name, string key = null)
        {
            foreach (Label hit in Hits(finder))
            {
                ObjectResult r = (ObjectResult)hit.Tag;
                // Names are compared ignoring case, so "notes" also finds NOTES. A key is compared
                // only for rows, against their first key field.
                if (string.Compare(r.Name, name, true) == 0 && (key == null || ((TableResult)r).KeyFields[0].Value == key))
                {
                    // Label has no PerformClick, so its protected OnClick is invoked through
                    // reflection.
                    typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(hit, new object[] { EventArgs.Empty });
                    // The editor that the click placed in pEditor.
                    return Get<Panel>(finder, "pEditor").Controls[0];
                }
            }
            throw new Exception("no hit on " + name);
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches child controls at any depth; when nothing matches, the [0] index throws.
            return (T)parent.Controls.Find(name, true)[0];
        }

        public static void Editors(ProgramDriver p)
        {
            Form finder = OpenSearch(p);
            Search(finder, "world", true);
            Control row = Open(finder, "notes", "1");
            // An update with no field ticked must be refused.
            Click(row, "btnUpdate");
            Check(p.LastMessage == "No connection string selected", "nothing selected: " + p.LastMessage);
            // Arg's second part is the text column; its check box and its replace box are named
            // chk_ and rep_ followed by that name.
            Find<CheckBox>(row, "chk_" + p.Arg.Split('|')[1]).Checked = true;
            Find<TextBox>(row, "rep_" + p.Arg.Split('|')[1]).Text = "there";
            Click(row, "btnUpdate");
            Check(p.LastMessage == "Process definition updated", "row updated: " + p.LastMessage);
            // Waits for the search button's Tag to clear before the next hit is opened.
            Pump(() => Get<Button>(finder, "btnSearch").Tag == null);

            Control proc = Open(finder, "p_greet");
            Find<CheckBox>(proc, "checkReplace").Checked = true;
            Click(proc, "btnUpdate");
            Check(p.LastMessage == "No match selected", "no match selected: " + p.LastMessage);
            Find<CheckedListBox>(proc, "clbMatches").SetItemChecked(0, true);
            Find<TextBox>(proc, "txtReplace").Text = "earth";
            Click(proc, "btnUpdate");
            // Compared with the text exactly as shown, {0} included.
            Check(p.LastMessage == "{0} procedures has been updated.", "procedure updated: " + p.LastMessage);
            Pump(() => Get<Button>(finder, "btnSearch").Tag == null);
        }

        public static void Deletes(ProgramDriver p)
        {
            Form finder = OpenSearch(p);
            int hits = Search(finder, "world", true).Count;
            Click(Open(finder, "notes", "3"), "btnDelete");
            // The driver answers the confirmation Yes, so the question is the second-last message
            // and the result is the last.
            Check(p.Messages[p.Messages.Count - 2] == "Do you want to delete the selected record?", "asked: " + p.Messages[p.Messages.Count - 2]);
            Check(p.LastMessage == "Deleted" && Hits(finder).Count == hits - 1, "row deleted: " + p.LastMessage);
            Click(Open(finder, "v_notes"), "btnDrop");
            // Each delete removes its hit from the list: one fewer after the row, two fewer after
            // the view.
            Check(p.LastMessage == "{0} procedures has been dropped" && Hits(finder).Count == hits - 2, "view dropped: " + p.LastMessage);
        }

        public static void Help(ProgramDriver p)
        {
            Click(p.Main, "opHelp");
            // Help must show exactly one message box.
            Check(p.Messages.Count == 1, "the error box");
        }

        public static void Exit(ProgramDriver p)
        {
            Click(p.Main, "OpExit");
            // No form may remain open after the exit menu is clicked.
            Check(Application.OpenForms.Count == 0, "all windows closed");
        }
    }
}
