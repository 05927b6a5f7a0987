/*
 * Shows a Windows Forms window that searches for text in the tables, views and stored procedures
 * of a database chosen from the connection strings in the application configuration. Picking a
 * connection creates a client of the type named in the provider name. It then fills a tree of
 * schemas and objects, whose checked leaves become comma-separated lists passed to the
 * asynchronous search. Matches come back through SearchResult, and each one is added as a
 * clickable label. A null result ends the search, and the returned flag lets Cancel stop it.
 * Clicking a label opens an editor whose replace and delete events call back into the connection
 * and then rerun or prune the results.
 */
using System.Configuration;
using System.Windows.Forms;
using System.Reflection;
using System.Collections.Generic;
using System;
using System.Drawing;

using DBTFCommons.Data;
using DBTFCommons.WCFClient;
using DBTextFinder.Properties;
using DBTFCommons.Interfaces;
using DBTextFinder.Controls;


namespace DBTextFinder
{
    /// <summary>
    /// Busca texto en todos los elementos (tablas y procedimientos) de SQLServer
    /// </summary>
    public class FTextFinder : Form, IDBTFSearchCallback
    {
        #region Vars

        private Panel panel1;
        private Label labConnection;
        private ComboBox cbConnections;
        private SplitContainer splitContainer1;
        private SplitContainer splitResults;
        private TreeView TVElements;
        private CheckBox checkTables;
        private CheckBox checkProcs;
        private Button btnSearch;
        private Label labSearchExpr;
        private TextBox txtSearch;
        private CheckBox checkIgnoreCase;
        private ImageList ingList;
        private Button btnCancel;

        /// <summary>
        /// Conexión con la base de datos
        /// </summary>
        private IDBTFConnection dbtfConnection = null;

        private GroupBox gbResults;
        private Panel pResults;
        private GroupBox gbEditor;
        private Panel pEditor;
        /// <summary>
        /// Cleared by Cancel and reset to true at the start of each search; SearchResult returns
        /// it, so a running search learns whether to go on.
        /// </summary>
        private bool bContinue = true;

        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Ventana principal de la aplicación
        /// </summary>
        public FTextFinder()
        {
            // Order matters: Translate writes into controls created by InitializeComponent, and
            // LoadConnections fills the combo box; no connection is opened until the user picks
            // one.
            InitializeComponent();
            Translate();
            LoadConnections();
        }

        #endregion

        #region Metodos

        /// <summary>
        /// Datos de la conexión activa
        /// </summary>
        private ConnectionData connectionData
        {
            // Built fresh on each read from the current UI state, e.g. both boxes checked gives
            // Tables | Procedures. Requires a selected connection, because the selected item names
            // the configuration entry whose connection string is used.
            get
            {
                var oTemp = new ConnectionData();

                if (checkTables.Checked)
                {
                    oTemp.Scope = SearchScope.Tables;
                }
                if (checkProcs.Checked)
                {
                    oTemp.Scope |= SearchScope.Procedures;
                }

                oTemp.StringConnection = ConfigurationManager.ConnectionStrings[cbConnections.SelectedItem.ToString()].ConnectionString;

                return oTemp;
            }
        }

        /// <summary>
        /// Lista de tablas seleccionadas para la busqueda
        /// </summary>
        public string tableList
        {
            get
            {
                string sRes = "";
                string sSep = "";
                // Only the top-level node whose Name is the tables caption is searched. Group and
                // schema check states are ignored and only checked leaves count, joined as
                // schema.name with commas: checked dbo/Customers and dbo/Orders give
                // "dbo.Customers,dbo.Orders". A missing group or no checked leaf gives an empty
                // string.
                TreeNode[] oParent = TVElements.Nodes.Find(UIResources.TXT_TABLES, false);

                if (oParent != null && oParent.Length > 0)
                {
                    foreach (TreeNode oNode in oParent[0].Nodes)
                    {
                        string sSchema = oNode.Text;

                        foreach (TreeNode oNodeT in oNode.Nodes)
                        {
                            if (oNodeT.Checked)
                            {
                                sRes += sSep + sSchema + "." + oNodeT.Text;
                                // The separator is empty before the first match, so the list has
                                // no leading comma.
                                sSep = ",";
                            }
                        }
                    }
                }

                return sRes;
            }
        }

        /// <summary>
        /// Lista de vistas seleccionadas para la busqueda
        /// </summary>
        public string viewList
        {
            get
            {
                string sRes = "";
                string sSep = "";
                // Same walk as tableList, under the views group.
                TreeNode[] oParent = TVElements.Nodes.Find(UIResources.TXT_VIEWS, false);

                if (oParent != null && oParent.Length > 0)
                {
                    foreach (TreeNode oNode in oParent[0].Nodes)
                    {
                        string sSchema = oNode.Text;

                        foreach (TreeNode oNodeT in oNode.Nodes)
                        {
                            if (oNodeT.Checked)
                            {
                                sRes += sSep + sSchema + "." + oNodeT.Text;
                                sSep = ",";
                            }
                        }
                    }
                }

                return sRes;
            }
        }

        /// <summary>
        /// Lista de procedimientos seleccionados para la busqueda
        /// </summary>
        public string procedureList
        {
            get
            {
                string sRes = "";
                string sSep = "";
                // Same walk as tableList, under the procedures group.
                TreeNode[] oParent = TVElements.Nodes.Find(UIResources.TXT_PROCS, false);

                if (oParent != null && oParent.Length > 0)
                {
                    foreach (TreeNode oNode in oParent[0].Nodes)
                    {
                        string sSchema = oNode.Text;

                        foreach (TreeNode oNodeT in oNode.Nodes)
                        {
                            if (oNodeT.Checked)
                            {
                                sRes += sSep + sSchema + "." + oNodeT.Text;
                                sSep = ",";
                            }
                        }
                    }
                }

                return sRes;
            }
        }

        /// <summary>
        /// Método llamado al volver con el resultado desde el Server, sin contexto de UI (Invoke)
        /// </summary>
        /// <param name="result">Información del elemento en el que se encontro la incidencia</param>
        public void SearchResultNC(ObjectResult result)
        {
            // The flag returned by SearchResult is dropped here.
            SearchResult(result);
        }

        /// <summary>
        /// Método llamado al volver con el resultado desde el Server
        /// </summary>
        /// <param name="result">Información del elemento en el que se encontro la incidencia</param>
        public bool SearchResult(ObjectResult result)
        {
            // A null result marks the end of a search. Clearing the busy marker in btnSearch.Tag
            // lets EnableSearch decide again from the text and the tree, and Cancel is disabled.
            // btnSearch_Click also calls this when the search call throws.
            if (result == null)
            {
                btnSearch.Tag = null;
                EnableSearch(null);
                btnCancel.Enabled = false;
                return false;
            }
            else
            {
                // Each match becomes a label that keeps the result object in Tag; lblResult_Click
                // reads it back to choose the editor, and the delete handlers find the label by
                // that same reference.
                Label t = new Label();
                t.Tag = result;
                t.Text = result.ToString();
                t.Font = new Font("Arial", 9f, FontStyle.Bold);
                t.Click += lblResult_Click;
                t.Dock = DockStyle.Top;
                this.pResults.Controls.Add(t);
                // Pumping messages here repaints the new label and lets a Cancel click run, so
                // bContinue can turn false before it is returned.
                Application.DoEvents();
                return bContinue;
            }
        }

        /// <summary>
        /// Traduccción de los elementos de la UI
        /// </summary>
        public void Translate()
        {
            // Replaces the designer placeholder texts with resource strings; gbEditor is left
            // alone, because its text is set when a result is opened.
            Text = UIResources.TTL_DBTFFORM;

            labConnection.Text = UIResources.LAB_CONNNAME;
            checkTables.Text = UIResources.CHK_TABLES;
            checkProcs.Text = UIResources.CHK_PROCS;
            btnSearch.Text = UIResources.BTN_SEARCH;
            labSearchExpr.Text = UIResources.LAB_SEARCHEXPR;
            checkIgnoreCase.Text = UIResources.CHK_IGNORECASE;
            btnCancel.Text = UIResources.BTN_CANCEL;
            gbResults.Text = UIResources.GRP_RESULTS;
        }

        /// <summary>
        /// Carga la lista de conexiones disponibles en el fichero de configuración
        /// </summary>
        private void LoadConnections()
        {
            // Names are collected from every configured connection string and sorted with the
            // default string comparer before filling the combo box.
            List<string> oaSorted = new List<string>();

            foreach (ConnectionStringSettings x in ConfigurationManager.ConnectionStrings)
            {
                oaSorted.Add(x.Name);
            }

            oaSorted.Sort();

            foreach (string sName in oaSorted)
            {
                this.cbConnections.Items.Add(sName);
            }

            // Nothing is preselected; the selection handler ignores index -1, so no connection
            // opens here.
            this.cbConnections.SelectedIndex = -1;
        }

        /// <summary>
        /// Rellena la lista de Tablas del servidor
        /// </summary>
        private void LoadTables(ConnectionData cdata, IEnumerable<string> schemas)
        {
            // The group node's Name is set to its caption so the list properties and check
            // handlers can find it with Nodes.Find. Image indexes point into ingList as set up in
            // InitializeComponent (0 is database_table.ico, 2 folder.ico, 3 table.ico).
            TreeNode olParent = new TreeNode(UIResources.TXT_TABLES, 0, 0);
            olParent.Name = UIResources.TXT_TABLES;
            this.TVElements.Nodes.Add(olParent);

            foreach (string sSchema in schemas)
            {
                TreeNode olSchema = null;

                // One call per schema; its result is copied into a list before the tree is built.
                List<string> olTables = new List<string>(this.dbtfConnection.GetTables(cdata, sSchema));

                foreach (string sTable in olTables)
                {
                    // The schema node is created on the first table only, so schemas with no
                    // tables don't appear.
                    if (olSchema == null)
                    {
                        olSchema = new TreeNode(sSchema, 2, 2);
                        olParent.Nodes.Add(olSchema);
                    }

                    TreeNode olTable = new TreeNode(sTable, 3, 3);
                    olTable.Tag = SearchScope.Tables;
                    olSchema.Nodes.Add(olTable);
                }
            }
        }

        /// <summary>
        /// Rellena la lista de Vistas del servidor
        /// </summary>
        private void LoadViews(ConnectionData cdata, IEnumerable<string> schemas)
        {
            // Mirrors LoadTables with the views caption and images 6 and 5; the leaf Tag is
            // SearchScope.Tables, as for tables.
            TreeNode olParent = new TreeNode(UIResources.TXT_VIEWS, 6, 6);
            olParent.Name = UIResources.TXT_VIEWS;
            this.TVElements.Nodes.Add(olParent);

            foreach (string sSchema in schemas)
            {
                TreeNode olSchema = null;

                List<string> olViews = new List<string>(this.dbtfConnection.GetViews(cdata, sSchema));

                foreach (string sView in olViews)
                {
                    if (olSchema == null)
                    {
                        olSchema = new TreeNode(sSchema, 2, 2);
                        olParent.Nodes.Add(olSchema);
                    }

                    TreeNode olView = new TreeNode(sView, 5, 5);
                    olView.Tag = SearchScope.Tables;
                    olSchema.Nodes.Add(olView);
                }
            }
        }

        /// <summary>
        /// Rellena la lista de Procedimientos del servidor
        /// </summary>
        private void LoadProcedures(ConnectionData cdata, IEnumerable<string> schemas)
        {
            // Mirrors LoadTables with the procedures caption, images 1 and 4 and
            // SearchScope.Procedures leaf tags.
            TreeNode olParent = new TreeNode(UIResources.TXT_PROCS, 1, 1);
            olParent.Name = UIResources.TXT_PROCS;
            this.TVElements.Nodes.Add(olParent);

            foreach (string sSchema in schemas)
            {
                TreeNode olSchema = null;

                List<string> olProcedures = new List<string>(this.dbtfConnection.GetProcedures(cdata, sSchema));

                foreach (string sProc in olProcedures)
                {
                    if (olSchema == null)
                    {
                        olSchema = new TreeNode(sSchema, 2, 2);
                        olParent.Nodes.Add(olSchema);
                    }

                    TreeNode olProc = new TreeNode(sProc, 4, 4);
                    olProc.Tag = SearchScope.Procedures;
                    olSchema.Nodes.Add(olProc);
                }
            }
        }

        /// <summary>
        /// Rellena los elementos que se pueden seleccionar
        /// </summary>
        /// <param name="scope"></param>
        private void LoadElements(SearchScope scope)
        {
            // Schemas are read once and the same list goes to each loader. New groups are
            // appended, so with both flags the tree order is tables, procedures, views; the
            // procedures flag brings the views group with it.
            var oCData = connectionData;
            List<string> olSchemas = new List<string>(this.dbtfConnection.GetSchemas(oCData));

            if ((scope & SearchScope.Tables) == SearchScope.Tables)
            {
                LoadTables(oCData, olSchemas);
            }

            if ((scope & SearchScope.Procedures) == SearchScope.Procedures)
            {
                LoadProcedures(oCData, olSchemas);
                LoadViews(oCData, olSchemas);
            }
        }

        /// <summary>
        /// Limpia los controles de la ventana
        /// </summary>
        private void ClearControls()
        {
            // Setting these checkboxes raises CheckedChanged only when the value actually changes;
            // a box that was unchecked loads its group, so the tree is cleared after them.
            checkProcs.Checked = true;
            checkTables.Checked = true;
            TVElements.Nodes.Clear();
            checkIgnoreCase.Checked = false;
            txtSearch.Text = "";
            // Drops any open editor and every result label left from the earlier connection.
            pEditor.Controls.Clear();
            gbEditor.Text = "";
            pResults.Controls.Clear();
        }

        /// <summary>
        /// Habilita el botón buscar cuando se cumplen unas condiciones
        /// </summary>
        private bool EnableSearch(TreeNode node)
        {
            // Search needs non-empty text and no running search (btnSearch.Tag null). With a null
            // node each root is tried. Otherwise the walk is depth-first and stops at the first
            // checked node at any level, group or schema included, enabling the button and
            // returning true. A failed branch disables the button on its way out, but a later
            // success enables it again, so the final state follows the overall result.
            if (txtSearch.Text != "" && btnSearch.Tag == null)
            {
                if (node == null)
                {
                    foreach (TreeNode x in TVElements.Nodes)
                    {
                        if (EnableSearch(x))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    if (node.Checked)
                    {
                        btnSearch.Enabled = true;
                        return true;
                    }
                    foreach (TreeNode x in node.Nodes)
                    {
                        if (EnableSearch(x))
                        {
                            return true;
                        }
                    }
                }
            }

            btnSearch.Enabled = false;
            return false;
        }

        #endregion

        #region Interface

        /// <summary>
        /// Al cambiar la sección de conexiones: Refrescar el panel de tablas/procedimientos
        /// </summary>
        private void cbConnections_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cbConnections.SelectedIndex >= 0)
                {
                    // The provider name holds a type name and a parameter separated by '|'. E.g.
                    // "Foo.Bar.Client|xyz" gives assembly "Foo" from the first dotted segment, the
                    // qualified name "Foo.Bar.Client, Foo", and "xyz" for Create. A provider name
                    // without '|' throws on index 1 and ends in the error box.
                    string sData = ConfigurationManager.ConnectionStrings[cbConnections.SelectedItem.ToString()].ProviderName;
                    string[] oaProvider = sData.Split('|');
                    sData = Assembly.CreateQualifiedName(oaProvider[0].Split('.')[0], oaProvider[0]);
                    Type oType = Type.GetType(sData);
                    // The form passes itself as the callback, so results arrive through
                    // SearchResult. The connection picked before is closed first.
                    ClientManager.Close(this.dbtfConnection);
                    this.dbtfConnection = ClientManager.Create(oType, this, oaProvider[1]);
                    ClientManager.Open(this.dbtfConnection);
                    // Runs after the new connection is open, because re-checking the boxes can
                    // load groups through it before the tree is cleared.
                    ClearControls();

                    Text = cbConnections.SelectedItem.ToString();
                    checkProcs.Enabled = true;
                    checkTables.Enabled = true;
                    txtSearch.Enabled = true;
                    checkIgnoreCase.Enabled = true;

                    // Both groups load together here because ClearControls has just emptied the
                    // tree.
                    LoadElements(SearchScope.Procedures | SearchScope.Tables);
                }
            }
            catch
            {
                // Any failure in the steps above, from reading the provider to loading the tree,
                // ends here with one generic message.
                MessageBox.Show(Properties.UIResources.ERR_INVALIDCONNECTION);
            }
        }

        /// <summary>
        /// Rutina recursiva que chequea/deschequea
        /// los nodos que pende de este (PARA EL TREEVIEW)
        /// </summary>
        /// <param name="node">Nodo superior a chequear</param>
        /// <param name="check">Si lo chequea o no</param>
        private void CheckChilds(TreeNode node, bool check)
        {
            // These assignments raise AfterCheck with action Unknown, which that handler skips, so
            // the recursion doesn't re-enter it.
            node.Checked = check;

            foreach (TreeNode n in node.Nodes)
            {
                CheckChilds(n, check);
            }
        }

        /// <summary>
        /// Luego de chequear/deschequear las tablas o los procs 
        /// (Marca o desmarca al mismo tiempo el padre y los hijos PARA EL TREEVIEW)
        /// </summary>
        private void TVElements_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Only user checks are handled; the programmatic changes made below carry
            // TreeViewAction.Unknown and are skipped.
            if (e.Action != TreeViewAction.Unknown)
            {
                // After a user uncheck, every ancestor up to the group node is cleared, so no
                // parent stays checked over that child. Checking doesn't check the parent, even
                // when all its siblings are checked.
                if (!e.Node.Checked)
                {
                    TreeNode oPadre = e.Node.Parent;

                    while (oPadre != null)
                    {
                        oPadre.Checked = false;
                        oPadre = oPadre.Parent;
                    }
                }
                // Every descendant takes the node's new state.
                foreach (TreeNode oNode in e.Node.Nodes)
                {
                    CheckChilds(oNode, e.Node.Checked);
                }
                // Re-evaluated once the tree has settled.
                EnableSearch(null);
            }
        }

        /// <summary>
        /// Al cambiar la expresión a buscar se habilita o deshabilita el botón de búsqueda
        /// </summary>
        private void txtSearch_TextChanged(object sender, EventArgs e)
        {
            EnableSearch(null);
        }

        /// <summary>
        /// Llama a la rutina de búsqueda en el server y
        /// muestra los resultados en el panel de RESULTADOS
        /// </summary>
        private async void btnSearch_Click(object sender, EventArgs e)
        {
            // A non-null Tag marks a running search; EnableSearch keeps the button off until
            // SearchResult(null) clears it. bContinue is reset so that a Cancel from an earlier
            // run doesn't stop this one.
            btnSearch.Tag = 0;
            btnSearch.Enabled = false;
            btnCancel.Enabled = true;
            bContinue = true;
            pResults.Controls.Clear();
            pEditor.Controls.Clear();
            gbEditor.Text = "";
            // The scope, the three object lists, the text and the case flag are all read from the
            // UI before the await.
            var oCData = this.connectionData;

            // This is awaited, but the matches themselves are delivered through the SearchResult
            // callback. A failed search is shown and ends as a finished one does.
            try
            {
                await this.dbtfConnection.SearchAsync(oCData, tableList, viewList, procedureList, txtSearch.Text, checkIgnoreCase.Checked);
            }
            catch (Exception oEx)
            {
                MessageBox.Show(oEx.Message);
                SearchResult(null);
            }
        }

        /// <summary>
        /// Chequea/deschequea las tablas en el árbol
        /// </summary>
        private void checkTables_CheckedChanged(object sender, EventArgs e)
        {
            // Checking appends a freshly loaded tables group at the end of the tree; its nodes
            // start unchecked, so the button state is unchanged. Unchecking removes the group and
            // its checks, so EnableSearch runs again.
            if (checkTables.Checked)
            {
                LoadElements(SearchScope.Tables);
            }
            else
            {
                TreeNode[] oParent = TVElements.Nodes.Find(UIResources.TXT_TABLES, false);

                if (oParent != null && oParent.Length > 0)
                {
                    TVElements.Nodes.Remove(oParent[0]);
                    EnableSearch(null);
                }
            }
        }

        /// <summary>
        /// Chequea/deschequea los procedimientos en el árbol
        /// </summary>
        private void checkProcs_CheckedChanged(object sender, EventArgs e)
        {
            // Procedures and views are switched together: LoadElements with Procedures loads both
            // groups, and unchecking removes both.
            if (checkProcs.Checked)
            {
                LoadElements(SearchScope.Procedures);
            }
            else
            {
                TreeNode[] oParent = TVElements.Nodes.Find(UIResources.TXT_PROCS, false);
                
                if (oParent != null && oParent.Length > 0)
                {
                    TVElements.Nodes.Remove(oParent[0]);
                }

                oParent = TVElements.Nodes.Find(UIResources.TXT_VIEWS, false);

                if (oParent != null && oParent.Length > 0)
                {
                    TVElements.Nodes.Remove(oParent[0]);
                }
                EnableSearch(null);
            }
        }

        /// <summary>
        /// Muestra los resultados sobre un elemento en particular en la sección EDITOR
        /// </summary>
        private void lblResult_Click(object sender, EventArgs e)
        {
            // The clicked label is drawn with inverted system colours and every other label is
            // reset, so only one reads as selected.
            Label oLabel = sender as Label;

            if (oLabel != null)
            {
                foreach (Control oControl in pResults.Controls)
                {
                    if (oControl.Equals(oLabel))
                    {
                        oControl.BackColor = SystemColors.WindowText;
                        oControl.ForeColor = SystemColors.Window;
                    }
                    else
                    {
                        oControl.BackColor = SystemColors.Window;
                        oControl.ForeColor = SystemColors.WindowText;
                    }
                }

                // The editor is rebuilt for the result type held in Tag, and a Tag of any other
                // type leaves it empty. Each editor gets the search text and reports replace and
                // delete through the events handled below.
                pEditor.Controls.Clear();

                if (oLabel.Tag is TableResult)
                {
                    var oTable = new CtlTable(oLabel.Tag as TableResult, txtSearch.Text);
                    oTable.Dock = DockStyle.Fill;
                    oTable.OnReplace += RecordReplace;
                    oTable.OnDelete += RecordDelete;
                    pEditor.Controls.Add(oTable);
                    gbEditor.Text = (oLabel.Tag as TableResult).ToString();
                }
                else if (oLabel.Tag is ProcResult)
                {
                    var oProcedure = new CtlProcedure(oLabel.Tag as ProcResult, txtSearch.Text);
                    oProcedure.Dock = DockStyle.Fill;
                    oProcedure.OnReplace += ProcedureReplace;
                    oProcedure.OnDelete += ProcedureDelete;
                    pEditor.Controls.Add(oProcedure);
                    gbEditor.Text = (oLabel.Tag as ProcResult).ToString();
                }
            }
        }

        /// <summary>
        /// Reemplazo de todas las coincidencias en el codigo y volver a crearlos en el server (PROCEDIMIENTOS)
        /// </summary>
        private void ProcedureReplace(object sender, EventArgs e)
        {
            CtlProcedure oProcedure = sender as CtlProcedure;

            if (oProcedure != null)
            {
                try
                {
                    // Nothing is sent when no match is selected. After a Yes, the selected matches
                    // are replaced and the search is run again, which clears and refills both
                    // results and editor.
                    if (oProcedure.Result.SelectedCount == 0)
                    {
                        MessageBox.Show(UIResources.MSG_NOMATCHSELECTED);
                    }
                    else if (MessageBox.Show(UIResources.MSG_QUERYPROCUPDATE, UIResources.CAP_WARNING, MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        this.dbtfConnection.Replace(connectionData, oProcedure.Result, txtSearch.Text, checkIgnoreCase.Checked);
                        MessageBox.Show(UIResources.MSG_PROCUPDATED);
                        // Calls the click handler directly; being async void, it returns at its
                        // first await, and the results refill through SearchResult.
                        btnSearch_Click(this, EventArgs.Empty);
                    }
                }
                catch (Exception oEx)
                {
                    MessageBox.Show(oEx.Message);
                }
            }
        }

        /// <summary>
        /// Eliminar de ser seleccionado (PROCEDIMIENTOS)
        /// </summary>
        private void ProcedureDelete(object sender, EventArgs e)
        {
            CtlProcedure oProcedure = sender as CtlProcedure;

            if (oProcedure != null)
            {
                try
                {
                    if (MessageBox.Show(UIResources.MSG_QUERYPROCDELETE, UIResources.CAP_WARNING, MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // After a confirmed delete, the editor is emptied and the matching result
                        // label is removed.
                        this.dbtfConnection.Delete(connectionData, oProcedure.Result);
                        MessageBox.Show(UIResources.MSG_PROCDROPED);
                        pEditor.Controls.Clear();
                        gbEditor.Text = "";

                        for (int n = pResults.Controls.Count - 1; n >= 0; n--)
                        {
                            Label oLabel = pResults.Controls[n] as Label;

                            // Labels are matched by reference to the result object in Tag; only
                            // the first match found from the end is removed.
                            if (oLabel != null && oLabel.Tag == oProcedure.Result)
                            {
                                pResults.Controls.Remove(oLabel);
                                break;
                            }
                        }
                    }
                }
                catch (Exception oEx)
                {
                    MessageBox.Show(oEx.Message);
                }
            }
        }

        /// <summary>
        /// Reemplazo de todas las coincidencias en el codigo y volver a crearlos en el server (TABLAS)
        /// </summary>
        private void RecordReplace(object sender, EventArgs e)
        {
            CtlTable oTable = sender as CtlTable;

            if (oTable != null)
            {
                try
                {
                    // Same flow as ProcedureReplace, with the table messages.
                    if (oTable.Result.SelectedCount == 0)
                    {
                        MessageBox.Show(UIResources.MSG_NOTSELECTED);
                    }
                    else if (MessageBox.Show(UIResources.MSG_QUERYUPDATE, UIResources.CAP_WARNING, MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        this.dbtfConnection.Replace(connectionData, oTable.Result, txtSearch.Text, checkIgnoreCase.Checked);
                        MessageBox.Show(UIResources.MSG_UPDATED);
                        btnSearch_Click(this, EventArgs.Empty);
                    }
                }
                catch (Exception oEx)
                {
                    MessageBox.Show(oEx.Message);
                }
            }
        }

        /// <summary>
        /// Eliminar de ser seleccionado (TABLAS)
        /// </summary>
        private void RecordDelete(object sender, EventArgs e)
        {
            CtlTable oTable = sender as CtlTable;

            if (oTable != null)
            {
                try
                {
                    if (MessageBox.Show(UIResources.MSG_QUERYDELETE, UIResources.CAP_WARNING, MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // Same flow as ProcedureDelete, with the table messages.
                        this.dbtfConnection.Delete(connectionData, oTable.Result);
                        MessageBox.Show(UIResources.MSG_DELETED);
                        pEditor.Controls.Clear();
                        gbEditor.Text = "";

                        for (int n = pResults.Controls.Count - 1; n >= 0; n--)
                        {
                            Label oLabel = pResults.Controls[n] as Label;

                            if (oLabel != null && oLabel.Tag == oTable.Result)
                            {
                                pResults.Controls.Remove(oLabel);
                                break;
                            }
                        }
                    }
                }
                catch (Exception oEx)
                {
                    MessageBox.Show(oEx.Message);
                }
            }
        }

        #endregion

        #region Form overrides

        private void FTextFinder_Load(object sender, EventArgs e)
        {
            this.Icon = (Icon) this.Icon.Clone();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Only the flag changes: the next SearchResult call returns false, and the buttons are
            // reset when the null result arrives.
            bContinue = false;
        }

        private void FTextFinder_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes the connection opened by the last selection.
            ClientManager.Close(this.dbtfConnection);
        }

        #endregion

        #region Auto-Generated code
#pragma warning disable 1591
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, which owns ingList.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the search controls start disabled until a connection is picked, and
        /// the CheckedChanged handlers are attached after the boxes are set checked, so none fires
        /// here. The placeholder texts are later replaced by Translate.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FTextFinder));
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.checkIgnoreCase = new System.Windows.Forms.CheckBox();
            this.txtSearch = new System.Windows.Forms.TextBox();
            this.labSearchExpr = new System.Windows.Forms.Label();
            this.btnSearch = new System.Windows.Forms.Button();
            this.checkProcs = new System.Windows.Forms.CheckBox();
            this.checkTables = new System.Windows.Forms.CheckBox();
            this.labConnection = new System.Windows.Forms.Label();
            this.cbConnections = new System.Windows.Forms.ComboBox();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitResults = new System.Windows.Forms.SplitContainer();
            this.gbResults = new System.Windows.Forms.GroupBox();
            this.pResults = new System.Windows.Forms.Panel();
            this.gbEditor = new System.Windows.Forms.GroupBox();
            this.pEditor = new System.Windows.Forms.Panel();
            this.TVElements = new System.Windows.Forms.TreeView();
            this.ingList = new System.Windows.Forms.ImageList(this.components);
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitResults)).BeginInit();
            this.splitResults.Panel1.SuspendLayout();
            this.splitResults.Panel2.SuspendLayout();
            this.splitResults.SuspendLayout();
            this.gbResults.SuspendLayout();
            this.gbEditor.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Controls.Add(this.checkIgnoreCase);
            this.panel1.Controls.Add(this.txtSearch);
            this.panel1.Controls.Add(this.labSearchExpr);
            this.panel1.Controls.Add(this.btnSearch);
            this.panel1.Controls.Add(this.checkProcs);
            this.panel1.Controls.Add(this.checkTables);
            this.panel1.Controls.Add(this.labConnection);
            this.panel1.Controls.Add(this.cbConnections);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1134, 57);
            this.panel1.TabIndex = 0;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Enabled = false;
            this.btnCancel.Location = new System.Drawing.Point(1046, 25);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "button1";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // checkIgnoreCase
            // 
            this.checkIgnoreCase.AutoSize = true;
            this.checkIgnoreCase.Enabled = false;
            this.checkIgnoreCase.Location = new System.Drawing.Point(711, 8);
            this.checkIgnoreCase.Name = "checkIgnoreCase";
            this.checkIgnoreCase.Size = new System.Drawing.Size(80, 17);
            this.checkIgnoreCase.TabIndex = 7;
            this.checkIgnoreCase.Text = "checkBox1";
            this.checkIgnoreCase.UseVisualStyleBackColor = true;
            // 
            // txtSearch
            // 
            this.txtSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSearch.Enabled = false;
            this.txtSearch.Location = new System.Drawing.Point(542, 28);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new System.Drawing.Size(409, 20);
            this.txtSearch.TabIndex = 6;
            this.txtSearch.TextChanged += new System.EventHandler(this.txtSearch_TextChanged);
            // 
            // labSearchExpr
            // 
            this.labSearchExpr.AutoSize = true;
            this.labSearchExpr.Location = new System.Drawing.Point(543, 8);
            this.labSearchExpr.Name = "labSearchExpr";
            this.labSearchExpr.Size = new System.Drawing.Size(35, 13);
            this.labSearchExpr.TabIndex = 5;
            this.labSearchExpr.Text = "label1";
            // 
            // btnSearch
            // 
            this.btnSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSearch.Enabled = false;
            this.btnSearch.Location = new System.Drawing.Point(957, 25);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(75, 23);
            this.btnSearch.TabIndex = 4;
            this.btnSearch.Text = "button1";
            this.btnSearch.UseVisualStyleBackColor = true;
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // checkProcs
            // 
            this.checkProcs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.checkProcs.AutoSize = true;
            this.checkProcs.Checked = true;
            this.checkProcs.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkProcs.Enabled = false;
            this.checkProcs.Location = new System.Drawing.Point(367, 33);
            this.checkProcs.Name = "checkProcs";
            this.checkProcs.Size = new System.Drawing.Size(80, 17);
            this.checkProcs.TabIndex = 3;
            this.checkProcs.Text = "checkBox1";
            this.checkProcs.UseVisualStyleBackColor = true;
            this.checkProcs.CheckedChanged += new System.EventHandler(this.checkProcs_CheckedChanged);
            // 
            // checkTables
            // 
            this.checkTables.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.checkTables.AutoSize = true;
            this.checkTables.Checked = true;
            this.checkTables.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkTables.Enabled = false;
            this.checkTables.Location = new System.Drawing.Point(367, 9);
            this.checkTables.Name = "checkTables";
            this.checkTables.Size = new System.Drawing.Size(88, 17);
            this.checkTables.TabIndex = 2;
            this.checkTables.Text = "checkTables";
            this.checkTables.UseVisualStyleBackColor = true;
            this.checkTables.CheckedChanged += new System.EventHandler(this.checkTables_CheckedChanged);
            // 
            // labConnection
            // 
            this.labConnection.AutoSize = true;
            this.labConnection.Location = new System.Drawing.Point(16, 9);
            this.labConnection.Name = "labConnection";
            this.labConnection.Size = new System.Drawing.Size(35, 13);
            this.labConnection.TabIndex = 1;
            this.labConnection.Text = "label1";
            // 
            // cbConnections
            // 
            this.cbConnections.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbConnections.FormattingEnabled = true;
            this.cbConnections.Location = new System.Drawing.Point(13, 28);
            this.cbConnections.Name = "cbConnections";
            this.cbConnections.Size = new System.Drawing.Size(329, 21);
            this.cbConnections.TabIndex = 0;
            this.cbConnections.SelectedIndexChanged += new System.EventHandler(this.cbConnections_SelectedIndexChanged);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 57);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.splitResults);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.TVElements);
            this.splitContainer1.Size = new System.Drawing.Size(1134, 579);
            this.splitContainer1.SplitterDistance = 708;
            this.splitContainer1.TabIndex = 1;
            // 
            // splitResults
            // 
            this.splitResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitResults.Location = new System.Drawing.Point(0, 0);
            this.splitResults.Name = "splitResults";
            this.splitResults.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitResults.Panel1
            // 
            this.splitResults.Panel1.AutoScroll = true;
            this.splitResults.Panel1.Controls.Add(this.gbResults);
            // 
            // splitResults.Panel2
            // 
            this.splitResults.Panel2.AutoScroll = true;
            this.splitResults.Panel2.Controls.Add(this.gbEditor);
            this.splitResults.Size = new System.Drawing.Size(708, 579);
            this.splitResults.SplitterDistance = 337;
            this.splitResults.TabIndex = 0;
            // 
            // gbResults
            // 
            this.gbResults.Controls.Add(this.pResults);
            this.gbResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbResults.Location = new System.Drawing.Point(0, 0);
            this.gbResults.Name = "gbResults";
            this.gbResults.Size = new System.Drawing.Size(708, 337);
            this.gbResults.TabIndex = 0;
            this.gbResults.TabStop = false;
            this.gbResults.Text = "groupBox1";
            // 
            // pResults
            // 
            this.pResults.AutoScroll = true;
            this.pResults.BackColor = System.Drawing.SystemColors.Window;
            this.pResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pResults.Location = new System.Drawing.Point(3, 16);
            this.pResults.Name = "pResults";
            this.pResults.Size = new System.Drawing.Size(702, 318);
            this.pResults.TabIndex = 0;
            // 
            // gbEditor
            // 
            this.gbEditor.Controls.Add(this.pEditor);
            this.gbEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbEditor.Location = new System.Drawing.Point(0, 0);
            this.gbEditor.Name = "gbEditor";
            this.gbEditor.Size = new System.Drawing.Size(708, 238);
            this.gbEditor.TabIndex = 0;
            this.gbEditor.TabStop = false;
            // 
            // pEditor
            // 
            this.pEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pEditor.Location = new System.Drawing.Point(3, 16);
            this.pEditor.Name = "pEditor";
            this.pEditor.Size = new System.Drawing.Size(702, 219);
            this.pEditor.TabIndex = 0;
            // 
            // TVElements
            // 
            this.TVElements.CheckBoxes = true;
            this.TVElements.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TVElements.ImageIndex = 0;
            this.TVElements.ImageList = this.ingList;
            this.TVElements.Location = new System.Drawing.Point(0, 0);
            this.TVElements.Name = "TVElements";
            this.TVElements.SelectedImageIndex = 0;
            this.TVElements.Size = new System.Drawing.Size(422, 579);
            this.TVElements.TabIndex = 0;
            this.TVElements.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.TVElements_AfterCheck);
            // 
            // ingList
            // 
            this.ingList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ingList.ImageStream")));
            this.ingList.TransparentColor = System.Drawing.Color.Transparent;
            this.ingList.Images.SetKeyName(0, "database_table.ico");
            this.ingList.Images.SetKeyName(1, "database_lightning.ico");
            this.ingList.Images.SetKeyName(2, "folder.ico");
            this.ingList.Images.SetKeyName(3, "table.ico");
            this.ingList.Images.SetKeyName(4, "lightning.ico");
            this.ingList.Images.SetKeyName(5, "table_gear.ico");
            this.ingList.Images.SetKeyName(6, "table_multiple.ico");
            // 
            // FTextFinder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1134, 636);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FTextFinder";
            this.Text = "FTextFinder";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FTextFinder_FormClosing);
            this.Load += new System.EventHandler(this.FTextFinder_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitResults.Panel1.ResumeLayout(false);
            this.splitResults.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitResults)).EndInit();
            this.splitResults.ResumeLayout(false);
            this.gbResults.ResumeLayout(false);
            this.gbEditor.ResumeLayout(false);
            this.ResumeLayout(false);

        }
#pragma warning restore 1591
        #endregion

    }
}
