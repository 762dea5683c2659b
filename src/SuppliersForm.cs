/*
 * Shows the supplier list in a read-only grid and lets staff add, edit and delete suppliers
 * through an edit group below it. Rows come from Database.ListSuppliers into a BindingList, and
 * every save or delete reloads that list, which also recounts the two header tiles. Selecting a
 * row copies it into _editing and the fields, and Save writes the fields back into _editing before
 * calling Database.SaveSupplier. _isEditMode decides whether the edit group is locked and which
 * buttons are enabled, so SetEditMode must follow every change of state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CASHIR_C
{
    public class SuppliersForm : Form
    {
        private BindingList<Supplier> _list;
        private bool _isEditMode;
        /// <summary>
        /// Working copy that Save sends to the database; selecting a row replaces it, and ClearForm
        /// resets it to a fresh Supplier.
        /// </summary>
        private Supplier _editing = new Supplier();
        private IContainer components = null;

        /// <summary>
        /// These colours match the tile backgrounds in the header, so a row's colour matches the
        /// counter it is counted in.
        /// </summary>
        private static readonly Color RowHasTax   = Color.FromArgb(220, 255, 220);
        private static readonly Color RowNoTax    = Color.FromArgb(255, 235, 180);

        public SuppliersForm()
        {
            InitializeComponent();
            Icon = Theme.LoadAppIcon();

            grid.CellFormatting += Grid_CellFormatting;
            // Unchecking the box empties the tax text, so Save never keeps a tax number whose
            // field is hidden.
            chkHasTax.CheckedChanged += (s, e) => { lblTax.Visible = chkHasTax.Checked; txtTax.Visible = chkHasTax.Checked; if (!chkHasTax.Checked) txtTax.Text = ""; };

            ReloadGrid();
            // ClearForm runs after ReloadGrid, so the form starts blank even if binding selected a
            // row and filled the fields.
            ClearForm();
            SetEditMode(false);
        }

        private void SetEditMode(bool editMode)
        {
            _isEditMode = editMode;
            Theme.LockControls(grpEdit, !editMode);
            RefreshButtonStates();
        }

        private void RefreshButtonStates()
        {
            // This is false when nothing is selected or the grid is empty, and then Edit and
            // Delete stay disabled.
            bool hasRow = grid.CurrentRow?.DataBoundItem is Supplier;
            btnNew.Enabled    = !_isEditMode;
            btnEdit.Enabled   = !_isEditMode && hasRow;
            btnSave.Enabled   = _isEditMode;
            btnDelete.Enabled = !_isEditMode && hasRow;
        }

        private void BtnEdit_Click(object sender, EventArgs e)
        {
            if (!(grid.CurrentRow?.DataBoundItem is Supplier))
            {
                MessageBox.Show(this, "اختر مورداً من القائمة أولاً.", "تعديل", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            // The fields are filled from the current row here, since a reload leaves it highlighted
            // but not filled in, and then unlocked.
            FillFormFrom((Supplier)grid.CurrentRow.DataBoundItem);
            SetEditMode(true);
            txtName.Focus();
        }

        private void ReloadGrid()
        {
            // A new list is built on each reload, so grid rows always show what the database
            // returned.
            _list = new BindingList<Supplier>(Database.ListSuppliers());
            grid.DataSource = _list;

            // Column names come from Supplier's property names, and the headers are set only when
            // the grid generated columns.
            if (grid.Columns.Count > 0)
            {
                grid.Columns["Id"].HeaderText        = "الرقم";       grid.Columns["Id"].FillWeight = 30f;
                grid.Columns["Name"].HeaderText      = "الاسم";
                grid.Columns["Phone"].HeaderText     = "الهاتف";
                grid.Columns["Address"].HeaderText   = "العنوان";
                grid.Columns["TaxNumber"].HeaderText = "الرقم الضريبي";
                if (grid.Columns.Contains("Notes")) grid.Columns["Notes"].Visible = false;
            }

            // Whitespace-only counts as no tax number, the same test used for row colour and the
            // checkbox. For example, "123", "  " and null give 1 with and 2 without.
            int hasTax = 0, noTax = 0;
            foreach (var s in _list)
            {
                if (string.IsNullOrWhiteSpace(s.TaxNumber)) noTax++; else hasTax++;
            }
            statHasTax.Text = hasTax.ToString();
            statNoTax.Text  = noTax.ToString();
        }

        private void Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // A negative index is the header row, which has no bound supplier.
            if (e.RowIndex < 0) return;
            var s = grid.Rows[e.RowIndex].DataBoundItem as Supplier;
            if (s == null) return;
            bool hasTax = !string.IsNullOrWhiteSpace(s.TaxNumber);
            e.CellStyle.BackColor = hasTax ? RowHasTax : RowNoTax;
            e.CellStyle.SelectionBackColor = hasTax
                ? Color.FromArgb(120, 200, 120)
                : Color.FromArgb(220, 180, 80);
        }

        private void Grid_SelectionChanged(object sender, EventArgs e)
        {
            var s = grid.CurrentRow?.DataBoundItem as Supplier;
            // When the selection is cleared there is no bound item, and the fields keep their last
            // values. In edit mode they keep what was typed and the supplier being saved.
            if (s != null && !_isEditMode) FillFormFrom(s);
            RefreshButtonStates();
        }

        private void FillFormFrom(Supplier s)
        {
            // A copy is kept, so typed edits don't change the bound row until the save and reload
            // succeed.
            _editing = new Supplier {
                Id = s.Id, Name = s.Name, Phone = s.Phone,
                Address = s.Address, TaxNumber = s.TaxNumber, Notes = s.Notes
            };
            txtName.Text  = s.Name;
            txtPhone.Text = s.Phone;
            txtAddr.Text  = s.Address;
            chkHasTax.Checked = !string.IsNullOrWhiteSpace(s.TaxNumber);
            txtTax.Text   = s.TaxNumber ?? "";
            txtNotes.Text = s.Notes;
            grpEdit.Text  = "بيانات المورد: " + s.Name;
            btnSave.Text  = "حفظ";
        }

        private void ClearForm()
        {
            _editing = new Supplier();
            txtName.Text = txtPhone.Text = txtAddr.Text = txtTax.Text = txtNotes.Text = "";
            chkHasTax.Checked = false;
            grpEdit.Text = "إضافة مورد جديد";
            btnSave.Text = "حفظ";
            txtName.Focus();
        }

        private void BtnNew_Click(object sender, EventArgs e)
        {
            // Clearing the selection comes before ClearForm, so blank fields win over anything the
            // selection handler filled in.
            grid.ClearSelection();
            ClearForm();
            SetEditMode(true);
            txtName.Focus();
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            // The name is the only required field, and the others are saved trimmed, possibly
            // empty.
            string name = (txtName.Text ?? "").Trim();
            if (string.IsNullOrEmpty(name))
            {
                MessageBox.Show(this, "أدخل اسم المورد", "تنبيه", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                txtName.Focus();
                return;
            }
            _editing.Name       = name;
            _editing.Phone      = (txtPhone.Text ?? "").Trim();
            _editing.Address    = (txtAddr.Text ?? "").Trim();
            _editing.TaxNumber  = chkHasTax.Checked ? (txtTax.Text ?? "").Trim() : "";
            _editing.Notes      = (txtNotes.Text ?? "").Trim();

            try { Database.SaveSupplier(_editing); }
            catch (Exception ex)
            {
                MessageBox.Show(this, "تعذّر الحفظ:\n" + ex.Message, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }

            ReloadGrid();
            ClearForm();
            SetEditMode(false);
            Toast.Show(this, "تم حفظ بيانات المورد بنجاح  ✔", true, 2800);
        }

        private void BtnDelete_Click(object sender, EventArgs e)
        {
            var s = grid.CurrentRow?.DataBoundItem as Supplier;
            // Rows without a positive Id are never sent to DeleteSupplier.
            if (s == null || s.Id <= 0) return;
            // The second button, No, is the default, so pressing Enter doesn't delete.
            if (MessageBox.Show(this, "حذف المورد \"" + s.Name + "\"؟", "تأكيد",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) != DialogResult.Yes) return;

            try { Database.DeleteSupplier(s.Id); }
            catch (Exception ex)
            {
                MessageBox.Show(this, "تعذّر الحذف:\n" + ex.Message, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            ReloadGrid();
            ClearForm();
            SetEditMode(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private TextBox MakeTextBox(int x, int y, int w, int h = 28)
        {
            return new TextBox { BackColor = Theme.FieldFill, ForeColor = Theme.TextFg, BorderStyle = BorderStyle.FixedSingle, Font = Theme.FontInput, Bounds = new Rectangle(x, y, w, h) };
        }
        private Label MakeLabel(string t, int x, int y, int w)
        {
            return new Label { Text = t, Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(x, y, w, 22) };
        }
        private Button MakeButton(string t, int x, int y, int w = 150)
        {
            return new Button { Text = t, FlatStyle = FlatStyle.System, BackColor = Theme.ButtonBg, ForeColor = Theme.TextFg, Font = Theme.FontButton, Bounds = new Rectangle(x, y, w, 40) };
        }

        /// <summary>
        /// The layout is computed from a width of 1064, the ClientSize. For the fields, colW =
        /// (1064 − 24 − 20) / 2 = 510 and ctrlW = 510 − 130 − 10 = 370. For the five buttons, the
        /// block is 5·180 + 4·10 = 940, so xb = (1064 − 940) / 2 = 62. The grid is added first, so
        /// it docks last and fills whatever the header, edit group and button bar leave.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();

            // ---------- Summary header ----------
            var statsPanel = new Panel { Dock = DockStyle.Top, Height = 54, BackColor = Theme.WindowBg };

            var hasTaxTile = new Panel { Bounds = new Rectangle(0, 3, 240, 46), BackColor = Color.FromArgb(220, 255, 220) };
            statHasTax = new Label { Text = "0", Font = new Font("Tahoma", 16, FontStyle.Bold), ForeColor = Color.FromArgb(16, 185, 129), BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(8, 4, 50, 38) };
            var hasLbl = new Label { Text = "لديهم رقم ضريبي", Font = Theme.FontLabel, ForeColor = Theme.MutedText, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(62, 4, 174, 38) };
            var hasAccent = new Panel { Dock = DockStyle.Left, Width = 5, BackColor = Color.FromArgb(16, 185, 129) };
            hasTaxTile.Controls.Add(statHasTax); hasTaxTile.Controls.Add(hasLbl); hasTaxTile.Controls.Add(hasAccent);

            var noTaxTile = new Panel { Bounds = new Rectangle(252, 3, 240, 46), BackColor = Color.FromArgb(255, 235, 180) };
            statNoTax = new Label { Text = "0", Font = new Font("Tahoma", 16, FontStyle.Bold), ForeColor = Color.FromArgb(245, 158, 11), BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(8, 4, 50, 38) };
            var noLbl = new Label { Text = "بدون رقم ضريبي", Font = Theme.FontLabel, ForeColor = Theme.MutedText, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(62, 4, 174, 38) };
            var noAccent = new Panel { Dock = DockStyle.Left, Width = 5, BackColor = Color.FromArgb(245, 158, 11) };
            noTaxTile.Controls.Add(statNoTax); noTaxTile.Controls.Add(noLbl); noTaxTile.Controls.Add(noAccent);

            statsPanel.Controls.Add(hasTaxTile); statsPanel.Controls.Add(noTaxTile);

            // ---------- Party grid ----------
            grid = new DataGridView {
                BackgroundColor = Theme.WindowBg, BorderStyle = BorderStyle.FixedSingle,
                ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                Font = Theme.FontInput, RowHeadersVisible = false, Dock = DockStyle.Fill, RightToLeft = RightToLeft.Yes
            };
            grid.SelectionChanged += Grid_SelectionChanged;

            // ---------- Edit group ----------
            grpEdit = new GroupBox { Text = "بيانات المورد", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Theme.WindowBg, Dock = DockStyle.Bottom, Height = 165 };

            // Two-column layout.
            int pad = 12, labW = 130, gap = 10, colGap = 20;
            int colW = (1064 - pad * 2 - colGap) / 2;
            int ctrlW = colW - labW - gap;
            int rCtrlX = pad, rLabX = rCtrlX + ctrlW + gap, lCtrlX = pad + colW + colGap, lLabX = lCtrlX + ctrlW + gap;

            int y = 28;
            lblName    = MakeLabel("الاسم",      lLabX, y, labW);          txtName   = MakeTextBox(lCtrlX, y, ctrlW);
            lblPhone   = MakeLabel("الهاتف",     rLabX, y, labW);          txtPhone  = MakeTextBox(rCtrlX, y, ctrlW);
            y += 38;
            lblAddr    = MakeLabel("العنوان",    lLabX, y, labW);          txtAddr   = MakeTextBox(lCtrlX, y, ctrlW);
            lblNotes   = MakeLabel("ملاحظات",    rLabX, y, labW);          txtNotes  = MakeTextBox(rCtrlX, y, ctrlW);
            y += 38;
            chkHasTax  = new CheckBox { Text = "له رقم ضريبي", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent, Bounds = new Rectangle(lCtrlX, y + 2, colW, 24), Checked = false };
            lblTax     = MakeLabel("الرقم الضريبي", rLabX, y, labW);       txtTax    = MakeTextBox(rCtrlX, y, ctrlW);
            lblTax.Visible = false; txtTax.Visible = false;

            grpEdit.Controls.Add(lblName); grpEdit.Controls.Add(txtName);
            grpEdit.Controls.Add(lblPhone); grpEdit.Controls.Add(txtPhone);
            grpEdit.Controls.Add(lblAddr); grpEdit.Controls.Add(txtAddr);
            grpEdit.Controls.Add(lblNotes); grpEdit.Controls.Add(txtNotes);
            grpEdit.Controls.Add(chkHasTax); grpEdit.Controls.Add(lblTax); grpEdit.Controls.Add(txtTax);

            // ---------- Action buttons ----------
            var pBottom = new Panel { Dock = DockStyle.Bottom, Height = 56, BackColor = Theme.SidebarBg };
            int bw = 180, bgap = 10, btnBlock = 5 * bw + 4 * bgap;
            int xb = Math.Max(10, (1064 - btnBlock) / 2);
            btnNew    = MakeButton("إضافة", xb + (bw + bgap) * 4, 8, bw);
            btnEdit   = MakeButton("تعديل", xb + (bw + bgap) * 3, 8, bw);
            btnSave   = MakeButton("حفظ",   xb + (bw + bgap) * 2, 8, bw);
            btnDelete = MakeButton("حذف",   xb + (bw + bgap) * 1, 8, bw);
            btnClose  = MakeButton("إغلاق",  xb + (bw + bgap) * 0, 8, bw);
            btnNew.Click   += BtnNew_Click;
            btnEdit.Click  += BtnEdit_Click;
            btnSave.Click  += BtnSave_Click;
            btnDelete.Click += BtnDelete_Click;
            btnClose.Click += (s, e) => Close();
            Theme.StyleNewButton    (btnNew,    "new.png");
            Theme.StyleNeutralButton(btnEdit,   "edit.png");
            Theme.StyleSaveButton   (btnSave,   "save.png");
            Theme.StyleCancelButton (btnDelete, "delete.png");
            Theme.StyleNeutralButton(btnClose,  "close.png");
            pBottom.Controls.Add(btnNew); pBottom.Controls.Add(btnEdit); pBottom.Controls.Add(btnSave); pBottom.Controls.Add(btnDelete); pBottom.Controls.Add(btnClose);

            // ---------- Form ----------
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScaleDimensions = new SizeF(96f, 96f);
            ClientSize = new Size(1064, 720);
            BackColor = Theme.WindowBg;
            Text = "الموردين";
            RightToLeft = RightToLeft.Yes; RightToLeftLayout = true; Font = Theme.FontInput;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable; MinimumSize = new Size(800, 600);
            Controls.Add(grid); Controls.Add(grpEdit); Controls.Add(pBottom); Controls.Add(statsPanel);
        }

        /// <summary>
        /// statHasTax and statNoTax are rewritten only by ReloadGrid.
        /// </summary>
        private Label statHasTax, statNoTax;
        private DataGridView grid;
        private GroupBox grpEdit;
        private Label lblName, lblPhone, lblAddr, lblTax, lblNotes;
        private TextBox txtName, txtPhone, txtAddr, txtTax, txtNotes;
        private CheckBox chkHasTax;
        private Button btnNew, btnEdit, btnSave, btnDelete, btnClose;
    }
}
