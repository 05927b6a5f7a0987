/*
 * Lets the user choose which text fields of one row get changed, and to what. The constructor
 * joins the key fields into the top label and adds one row panel per text field. Each row's check
 * box and replacement box write straight into its FieldData, so Result follows every edit, and
 * Update and Delete only raise OnReplace or OnDelete for the owner.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DBTFCommons.Data;
using DBTextFinder.Properties;

namespace DBTextFinder.Controls
{
    /// <summary>
    /// Editor of a row hit: its key fields, and per text field its value, a check box that selects
    /// it and the replacement pattern for it.
    /// </summary>
    public class CtlTable : UserControl
    {
        private TableResult result;
        private Label labKeys;
        private CheckBox checkAll;
        private Panel pFields;
        private Button btnUpdate;
        private Button btnDelete;

        public event EventHandler OnReplace;
        public event EventHandler OnDelete;

        public CtlTable(TableResult result, string searchexpr)
        {
            this.result = result;
            InitializeComponent();

            // Key fields are joined as name: value with commas, so Id 5 and Code A give "Id: 5,
            // Code: A"; with no key fields the label stays empty.
            string keys = "";
            foreach (FieldData fd in result.KeyFields)
                keys += (keys == "" ? "" : ", ") + fd.Name + ": " + fd.Value;
            labKeys.Text = keys;

            // One row per text field, last field on top since each row docks to the top.
            FieldData[] fields = result.TextFields;
            for (int n = fields.Length - 1; n >= 0; n--)
                AddField(fields[n], searchexpr);
        }

        /// <summary>
        /// The hit, with the Selected flags and replacement patterns set in this editor.
        /// </summary>
        public TableResult Result
        {
            get { return result; }
        }

        private void AddField(FieldData field, string searchexpr)
        {
            Panel row = new Panel() { Dock = DockStyle.Top, Height = 50 };
            CheckBox check = new CheckBox() { Name = "chk_" + field.Name, Text = field.Name, Checked = field.Selected, Location = new Point(3, 3), Width = 150 };
            RichTextBox value = new RichTextBox() { Name = "val_" + field.Name, Text = field.Value, ReadOnly = true, Location = new Point(160, 3), Size = new Size(300, 44) };
            TextBox replace = new TextBox() { Name = "rep_" + field.Name, Text = field.ReplaceEx, Location = new Point(470, 3), Width = 200 };
            // These handlers are the only link from the row back to the hit; nothing copies values
            // when Update is clicked.
            check.CheckedChanged += (s, e) => field.Selected = check.Checked;
            replace.TextChanged += (s, e) => field.ReplaceEx = replace.Text;
            // The Text set in the initializer raised no TextChanged because the handler was not
            // yet attached, so it is written here; a null ReplaceEx comes back from the TextBox as
            // an empty string.
            field.ReplaceEx = replace.Text;
            // The search expression is used as a case-insensitive regular expression and a null
            // value as empty text; an invalid or null pattern throws an ArgumentException, which
            // is swallowed so the row shows unmarked.
            try
            {
                // The matches of the search expression are marked in the value.
                foreach (Match m in new Regex(searchexpr, RegexOptions.IgnoreCase).Matches(field.Value ?? ""))
                {
                    value.Select(m.Index, m.Length);
                    value.SelectionColor = Color.Red;
                }
            }
            catch (ArgumentException)
            {
            }
            row.Controls.Add(check);
            row.Controls.Add(value);
            row.Controls.Add(replace);
            pFields.Controls.Add(row);
        }

        public void Translate()
        {
            checkAll.Text = UIResources.CHK_ALL;
            btnUpdate.Text = UIResources.BTN_UPDTAE;
            btnDelete.Text = UIResources.BTN_DELETE;
        }

        private void checkAll_CheckedChanged(object sender, EventArgs e)
        {
            // Setting each row's check box raises its CheckedChanged, which updates that field's
            // Selected.
            foreach (Control row in pFields.Controls)
                foreach (Control c in row.Controls)
                    if (c is CheckBox)
                        ((CheckBox)c).Checked = checkAll.Checked;
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            if (OnReplace != null)
                OnReplace(this, EventArgs.Empty);
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (OnDelete != null)
                OnDelete(this, EventArgs.Empty);
        }

        /// <summary>
        /// The field panel fills the space between the 24-high key bar and the 30-high button bar,
        /// and scrolls when the rows overflow it.
        /// </summary>
        private void InitializeComponent()
        {
            this.labKeys = new Label();
            this.checkAll = new CheckBox();
            this.pFields = new Panel();
            this.btnUpdate = new Button();
            this.btnDelete = new Button();
            Panel pTop = new Panel();
            Panel pBottom = new Panel();
            this.SuspendLayout();
            this.labKeys.Name = "labKeys";
            this.labKeys.Dock = DockStyle.Fill;
            this.checkAll.Name = "checkAll";
            this.checkAll.Dock = DockStyle.Right;
            this.checkAll.CheckedChanged += new EventHandler(this.checkAll_CheckedChanged);
            pTop.Dock = DockStyle.Top;
            pTop.Height = 24;
            pTop.Controls.Add(this.labKeys);
            pTop.Controls.Add(this.checkAll);
            this.pFields.Name = "pFields";
            this.pFields.Dock = DockStyle.Fill;
            this.pFields.AutoScroll = true;
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Location = new Point(3, 3);
            this.btnUpdate.Click += new EventHandler(this.btnUpdate_Click);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Location = new Point(90, 3);
            this.btnDelete.Click += new EventHandler(this.btnDelete_Click);
            pBottom.Dock = DockStyle.Bottom;
            pBottom.Height = 30;
            pBottom.Controls.Add(this.btnUpdate);
            pBottom.Controls.Add(this.btnDelete);
            this.Controls.Add(this.pFields);
            this.Controls.Add(pTop);
            this.Controls.Add(pBottom);
            this.Name = "CtlTable";
            this.Size = new Size(700, 300);
            Translate();
            this.ResumeLayout(false);
        }
    }
}
