/*
 * Lets the user pick which matches in one routine or view get changed, and to what. The
 * constructor paints each ProcMatch red in the read-only code and lists it with its Selected
 * state, and ticking an item writes Selected back and scrolls to that match. Update stamps the
 * pattern into the selected matches and raises OnReplace, Drop raises OnDelete, and the owner acts
 * on Result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DBTFCommons.Data;
using DBTextFinder.Properties;

namespace DBTextFinder.Controls
{
    /// <summary>
    /// Editor of a routine or view hit: its code with the matches marked, a check box per match,
    /// and the replacement pattern that goes into each selected match.
    /// </summary>
    public class CtlProcedure : UserControl
    {
        private ProcResult result;
        private RichTextBox txtCode;
        private CheckedListBox clbMatches;
        private CheckBox checkAll;
        private CheckBox checkReplace;
        private TextBox txtReplace;
        private Button btnUpdate;
        private Button btnDrop;

        public event EventHandler OnReplace;
        public event EventHandler OnDelete;

        public CtlProcedure(ProcResult result, string searchexpr)
        {
            this.result = result;
            InitializeComponent();
            txtCode.Text = result.ProcedureCode;
            foreach (ProcMatch m in result.Matches)
            {
                txtCode.Select(m.Index, m.Length);
                txtCode.SelectionColor = Color.Red;
                clbMatches.Items.Add(m, m.Selected);
            }
            // Collapses the selection left by the colouring loop, so the box opens at the start
            // with no match highlighted.
            txtCode.Select(0, 0);
        }

        /// <summary>
        /// The hit, with the Selected flags and replacement pattern set in this editor.
        /// </summary>
        public ProcResult Result
        {
            get { return result; }
        }

        public void Translate()
        {
            checkAll.Text = UIResources.CHK_ALL;
            checkReplace.Text = UIResources.CHK_REPLACE;
            btnUpdate.Text = UIResources.BTN_UPDTAE;
            btnDrop.Text = UIResources.BTN_DROP;
        }

        private void clbMatches_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            ProcMatch m = (ProcMatch)clbMatches.Items[e.Index];
            // ItemCheck fires before the list changes the item's state, so the new state is read
            // from NewValue.
            m.Selected = e.NewValue == CheckState.Checked;
            // The chosen match is shown in the code.
            txtCode.Select(m.Index, m.Length);
            txtCode.ScrollToCaret();
        }

        private void checkAll_CheckedChanged(object sender, EventArgs e)
        {
            // Each SetItemChecked raises ItemCheck, so every ProcMatch.Selected follows and the
            // code ends scrolled to the last match.
            for (int n = 0; n < clbMatches.Items.Count; n++)
                clbMatches.SetItemChecked(n, checkAll.Checked);
        }

        private void checkReplace_CheckedChanged(object sender, EventArgs e)
        {
            // Both start disabled, so a pattern can only be typed and applied while this box is
            // ticked.
            txtReplace.Enabled = checkReplace.Checked;
            btnUpdate.Enabled = checkReplace.Checked;
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // Matches not selected at the click keep whatever ReplaceEx they already had.
            foreach (ProcMatch m in result.Matches)
                if (m.Selected)
                    m.ReplaceEx = txtReplace.Text;
            if (OnReplace != null)
                OnReplace(this, EventArgs.Empty);
        }

        private void btnDrop_Click(object sender, EventArgs e)
        {
            if (OnDelete != null)
                OnDelete(this, EventArgs.Empty);
        }

        /// <summary>
        /// Docked controls added later are laid out first, so the code box fills what the 160-wide
        /// match panel and the 30-high bottom bar leave.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtCode = new RichTextBox();
            this.clbMatches = new CheckedListBox();
            this.checkAll = new CheckBox();
            this.checkReplace = new CheckBox();
            this.txtReplace = new TextBox();
            this.btnUpdate = new Button();
            this.btnDrop = new Button();
            Panel pRight = new Panel();
            Panel pBottom = new Panel();
            this.SuspendLayout();
            this.txtCode.Name = "txtCode";
            this.txtCode.Dock = DockStyle.Fill;
            this.txtCode.ReadOnly = true;
            this.txtCode.WordWrap = false;
            this.txtCode.Font = new Font(FontFamily.GenericMonospace, 9f);
            this.checkAll.Name = "checkAll";
            this.checkAll.Dock = DockStyle.Top;
            this.checkAll.CheckedChanged += new EventHandler(this.checkAll_CheckedChanged);
            this.clbMatches.Name = "clbMatches";
            this.clbMatches.Dock = DockStyle.Fill;
            this.clbMatches.CheckOnClick = true;
            this.clbMatches.ItemCheck += new ItemCheckEventHandler(this.clbMatches_ItemCheck);
            pRight.Dock = DockStyle.Right;
            pRight.Width = 160;
            pRight.Controls.Add(this.clbMatches);
            pRight.Controls.Add(this.checkAll);
            this.checkReplace.Name = "checkReplace";
            this.checkReplace.Location = new Point(3, 5);
            this.checkReplace.CheckedChanged += new EventHandler(this.checkReplace_CheckedChanged);
            this.txtReplace.Name = "txtReplace";
            this.txtReplace.Enabled = false;
            this.txtReplace.Location = new Point(110, 4);
            this.txtReplace.Width = 250;
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Enabled = false;
            this.btnUpdate.Location = new Point(370, 3);
            this.btnUpdate.Click += new EventHandler(this.btnUpdate_Click);
            this.btnDrop.Name = "btnDrop";
            this.btnDrop.Location = new Point(455, 3);
            this.btnDrop.Click += new EventHandler(this.btnDrop_Click);
            pBottom.Dock = DockStyle.Bottom;
            pBottom.Height = 30;
            pBottom.Controls.Add(this.checkReplace);
            pBottom.Controls.Add(this.txtReplace);
            pBottom.Controls.Add(this.btnUpdate);
            pBottom.Controls.Add(this.btnDrop);
            this.Controls.Add(this.txtCode);
            this.Controls.Add(pRight);
            this.Controls.Add(pBottom);
            this.Name = "CtlProcedure";
            this.Size = new Size(700, 300);
            Translate();
            this.ResumeLayout(false);
        }
    }
}
