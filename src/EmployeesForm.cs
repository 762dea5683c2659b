/*
 * Shows the employees in a read-only grid and lets staff add, edit and delete them through an edit
 * group below it, in the pattern of SuppliersForm. Rows come from Database.ListEmployees, which
 * also lists the administrators of the users table with a non-positive Id; those rows are shown
 * but never edited or deleted here. Every save or delete reloads the list and recounts the header
 * tiles, one per group in Employee.Groups, through Database.CountEmployeesByGroup. The
 * permissions button opens PermissionsForm on the selected employee, or on its groups tab.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CASHIR_C
{
    public class EmployeesForm : Form
    {
        private BindingList<Employee> _list;
        private bool _isEditMode;
        /// <summary>
        /// Working copy that Save sends to the database; selecting a row replaces it, and ClearForm
        /// resets it to a fresh Employee (Id 0, so SaveEmployee inserts).
        /// </summary>
        private Employee _editing = new Employee();
        private IContainer components = null;

        /// <summary>
        /// Tile colours, one per group in Employee.Groups order (which has room for five): the
        /// background and the accent used for the count.
        /// </summary>
        private static readonly Color[] TileBack =
            { Color.FromArgb(219, 234, 254), Color.FromArgb(220, 255, 220), Color.FromArgb(255, 235, 180), Color.FromArgb(243, 232, 255), Color.FromArgb(254, 226, 226) };
        private static readonly Color[] TileFore =
            { Color.FromArgb(37, 99, 235), Color.FromArgb(16, 185, 129), Color.FromArgb(245, 158, 11), Color.FromArgb(147, 51, 234), Color.FromArgb(220, 38, 38) };

        public EmployeesForm()
        {
            InitializeComponent();
            Icon = Theme.LoadAppIcon();

            grid.CellFormatting += Grid_CellFormatting;
            grid.ColumnAdded += Grid_ColumnAdded;

            ReloadGrid();
            // ClearForm runs after ReloadGrid, so the form starts blank even if binding selected a
            // row and filled the fields.
            ClearForm();
            SetEditMode(false);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Mono paints the grid once before the columns regenerated on showing are named, so it
            // would show English headers and the passwords until the next repaint.
            grid.Invalidate();
        }

        private void SetEditMode(bool editMode)
        {
            _isEditMode = editMode;
            Theme.LockControls(grpEdit, !editMode);
            RefreshButtonStates();
        }

        /// <summary>
        /// True when the current row is an employee of the employees table; administrator rows
        /// (Id of zero or less) are not.
        /// </summary>
        private bool HasEditableRow => grid.CurrentRow?.DataBoundItem is Employee em && em.Id > 0;

        private void RefreshButtonStates()
        {
            bool hasRow = HasEditableRow;
            btnNew.Enabled    = !_isEditMode;
            btnEdit.Enabled   = !_isEditMode && hasRow;
            btnSave.Enabled   = _isEditMode;
            btnDelete.Enabled = !_isEditMode && hasRow;
        }

        private void BtnEdit_Click(object sender, EventArgs e)
        {
            if (!HasEditableRow)
            {
                MessageBox.Show(this, "اختر موظفاً من القائمة أولاً.", "تعديل", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            // Edit fills the form from the highlighted row again, since a save or a delete clears
            // it after the reload highlights a row, and then unlocks the form.
            FillFormFrom((Employee)grid.CurrentRow.DataBoundItem);
            SetEditMode(true);
            txtName.Focus();
        }

        private void ReloadGrid()
        {
            _list = new BindingList<Employee>(Database.ListEmployees());
            grid.DataSource = _list;

            for (int i = 0; i < statGroup.Length; i++)
                statGroup[i].Text = Database.CountEmployeesByGroup(Employee.Groups[i]).ToString();
        }

        /// <summary>
        /// Names each generated column and hides the password as the column is added, rather than
        /// once after setting DataSource, because the grid may generate its columns again when it
        /// is shown (Mono does), which would bring the Password column back.
        /// </summary>
        private void Grid_ColumnAdded(object sender, DataGridViewColumnEventArgs e)
        {
            switch (e.Column.DataPropertyName)
            {
                case "Id":        e.Column.HeaderText = "الرقم"; e.Column.FillWeight = 30f; break;
                case "Name":      e.Column.HeaderText = "الاسم"; break;
                case "Phone":     e.Column.HeaderText = "الهاتف"; break;
                case "GroupName": e.Column.HeaderText = "المجموعة"; break;
                case "Notes":     e.Column.HeaderText = "ملاحظات"; break;
                case "Password":  e.Column.Visible = false; break;
            }
        }

        private void Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Administrator rows carry a non-positive Id, which is no employee number; show a dash.
            if (e.RowIndex < 0 || grid.Columns[e.ColumnIndex].Name != "Id") return;
            if (grid.Rows[e.RowIndex].DataBoundItem is Employee em && em.Id <= 0)
            {
                e.Value = "—";
                e.FormattingApplied = true;
            }
        }

        private void Grid_SelectionChanged(object sender, EventArgs e)
        {
            var em = grid.CurrentRow?.DataBoundItem as Employee;
            // Outside edit mode only, so a row clicked while adding or editing leaves what was
            // typed and the employee being saved.
            if (em != null && !_isEditMode) FillFormFrom(em);
            RefreshButtonStates();
        }

        private void FillFormFrom(Employee em)
        {
            // A copy is kept, so typed edits don't change the bound row until the save and reload
            // succeed.
            _editing = new Employee {
                Id = em.Id, Name = em.Name, Phone = em.Phone, Password = em.Password,
                GroupName = em.GroupName, Notes = em.Notes
            };
            txtName.Text     = em.Name;
            txtPhone.Text    = em.Phone;
            txtPassword.Text = em.Password;
            cboGroup.SelectedIndex = Array.IndexOf(Employee.Groups, em.GroupName);
            txtNotes.Text    = em.Notes;
            grpEdit.Text     = "بيانات الموظف: " + em.Name;
        }

        private void ClearForm()
        {
            _editing = new Employee();
            txtName.Text = txtPhone.Text = txtPassword.Text = txtNotes.Text = "";
            cboGroup.SelectedIndex = Array.IndexOf(Employee.Groups, _editing.GroupName);
            grpEdit.Text = "إضافة موظف جديد";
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
            string name = (txtName.Text ?? "").Trim();
            if (string.IsNullOrEmpty(name))
            {
                MessageBox.Show(this, "أدخل اسم الموظف", "تنبيه", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                txtName.Focus();
                return;
            }
            _editing.Name      = name;
            _editing.Phone     = (txtPhone.Text ?? "").Trim();
            _editing.Password  = txtPassword.Text ?? "";
            _editing.GroupName = cboGroup.SelectedItem as string;
            _editing.Notes     = (txtNotes.Text ?? "").Trim();

            try { Database.SaveEmployee(_editing); }
            catch (Exception ex)
            {
                MessageBox.Show(this, "تعذّر الحفظ:\n" + ex.Message, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }

            ReloadGrid();
            ClearForm();
            SetEditMode(false);
            Toast.Show(this, "تم حفظ بيانات الموظف بنجاح  ✔", true, 2800);
        }

        private void BtnDelete_Click(object sender, EventArgs e)
        {
            var em = grid.CurrentRow?.DataBoundItem as Employee;
            // Administrator rows (Id of zero or less) are never sent to DeleteEmployee.
            if (em == null || em.Id <= 0) return;
            // The second button, No, is the default, so pressing Enter doesn't delete.
            if (MessageBox.Show(this, "حذف الموظف \"" + em.Name + "\"؟", "تأكيد",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button2, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) != DialogResult.Yes) return;

            try { Database.DeleteEmployee(em.Id); }
            catch (Exception ex)
            {
                MessageBox.Show(this, "تعذّر الحذف:\n" + ex.Message, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            ReloadGrid();
            ClearForm();
            SetEditMode(false);
        }

        private void BtnPermissions_Click(object sender, EventArgs e)
        {
            // Without an employee row selected, PermissionsForm opens on its groups tab.
            using (var f = HasEditableRow ? new PermissionsForm(((Employee)grid.CurrentRow.DataBoundItem).Id) : new PermissionsForm())
                f.ShowDialog(this);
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
        /// The layout is computed from a width of 1064, the ClientSize, as in SuppliersForm: colW =
        /// 510 and ctrlW = 370 for the two field columns. For the six buttons, bw = (1040 − 5·10) / 6
        /// = 165, so the block is 1040 wide and starts at x = 12. The grid is added first, so it
        /// docks last and fills whatever the header, edit group and button bar leave.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();

            // ---------- Summary header: one tile per group ----------
            var statsPanel = new Panel { Dock = DockStyle.Top, Height = 54, BackColor = Theme.WindowBg };
            statGroup = new Label[Employee.Groups.Length];
            for (int i = 0; i < Employee.Groups.Length; i++)
            {
                var tile = new Panel { Bounds = new Rectangle(i * 252, 3, 240, 46), BackColor = TileBack[i] };
                statGroup[i] = new Label { Text = "0", Font = new Font("Tahoma", 16, FontStyle.Bold), ForeColor = TileFore[i], BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(8, 4, 50, 38) };
                var lbl = new Label { Text = Employee.Groups[i], Font = Theme.FontLabel, ForeColor = Theme.MutedText, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(62, 4, 174, 38) };
                var accent = new Panel { Dock = DockStyle.Left, Width = 5, BackColor = TileFore[i] };
                tile.Controls.Add(statGroup[i]); tile.Controls.Add(lbl); tile.Controls.Add(accent);
                statsPanel.Controls.Add(tile);
            }

            // ---------- Employee grid ----------
            grid = new DataGridView {
                BackgroundColor = Theme.WindowBg, BorderStyle = BorderStyle.FixedSingle,
                ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                Font = Theme.FontInput, RowHeadersVisible = false, Dock = DockStyle.Fill, RightToLeft = RightToLeft.Yes
            };
            Theme.StyleGrid(grid);
            grid.SelectionChanged += Grid_SelectionChanged;

            // ---------- Edit group ----------
            grpEdit = new GroupBox { Text = "بيانات الموظف", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Theme.WindowBg, Dock = DockStyle.Bottom, Height = 165 };

            // Two-column layout.
            int pad = 12, labW = 130, gap = 10, colGap = 20;
            int colW = (1064 - pad * 2 - colGap) / 2;
            int ctrlW = colW - labW - gap;
            int rCtrlX = pad, rLabX = rCtrlX + ctrlW + gap, lCtrlX = pad + colW + colGap, lLabX = lCtrlX + ctrlW + gap;

            int y = 28;
            lblName     = MakeLabel("الاسم",        lLabX, y, labW);   txtName     = MakeTextBox(lCtrlX, y, ctrlW);
            lblPhone    = MakeLabel("الهاتف",       rLabX, y, labW);   txtPhone    = MakeTextBox(rCtrlX, y, ctrlW);
            y += 38;
            lblPassword = MakeLabel("كلمة المرور",  lLabX, y, labW);   txtPassword = MakeTextBox(lCtrlX, y, ctrlW);
            txtPassword.UseSystemPasswordChar = true;
            lblGroup    = MakeLabel("المجموعة",     rLabX, y, labW);
            cboGroup    = new ComboBox { Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg, FlatStyle = FlatStyle.Flat, DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(rCtrlX, y, ctrlW, 28) };
            cboGroup.Items.AddRange(Employee.Groups);
            y += 38;
            lblNotes    = MakeLabel("ملاحظات",      lLabX, y, labW);   txtNotes    = MakeTextBox(lCtrlX, y, ctrlW);

            grpEdit.Controls.Add(lblName); grpEdit.Controls.Add(txtName);
            grpEdit.Controls.Add(lblPhone); grpEdit.Controls.Add(txtPhone);
            grpEdit.Controls.Add(lblPassword); grpEdit.Controls.Add(txtPassword);
            grpEdit.Controls.Add(lblGroup); grpEdit.Controls.Add(cboGroup);
            grpEdit.Controls.Add(lblNotes); grpEdit.Controls.Add(txtNotes);

            // ---------- Action buttons ----------
            var pBottom = new Panel { Dock = DockStyle.Bottom, Height = 56, BackColor = Theme.SidebarBg };
            int bw = 165, bgap = 10, btnBlock = 6 * bw + 5 * bgap;
            int xb = Math.Max(10, (1064 - btnBlock) / 2);
            btnNew         = MakeButton("➕ جديد",      xb + (bw + bgap) * 5, 8, bw);
            btnEdit        = MakeButton("✏ تعديل",      xb + (bw + bgap) * 4, 8, bw);
            btnSave        = MakeButton("💾 حفظ",       xb + (bw + bgap) * 3, 8, bw);
            btnDelete      = MakeButton("🗑 حذف",       xb + (bw + bgap) * 2, 8, bw);
            btnPermissions = MakeButton("🔐 الصلاحيات", xb + (bw + bgap) * 1, 8, bw);
            btnClose       = MakeButton("✖ إغلاق",      xb + (bw + bgap) * 0, 8, bw);
            btnNew.Click         += BtnNew_Click;
            btnEdit.Click        += BtnEdit_Click;
            btnSave.Click        += BtnSave_Click;
            btnDelete.Click      += BtnDelete_Click;
            btnPermissions.Click += BtnPermissions_Click;
            btnClose.Click       += (s, e) => Close();
            Theme.StyleNewButton    (btnNew,         "new.png");
            Theme.StyleNeutralButton(btnEdit,        "edit.png");
            Theme.StyleSaveButton   (btnSave,        "save.png");
            Theme.StyleCancelButton (btnDelete,      "delete.png");
            Theme.StyleNeutralButton(btnPermissions);
            Theme.StyleNeutralButton(btnClose,       "close.png");
            pBottom.Controls.Add(btnNew); pBottom.Controls.Add(btnEdit); pBottom.Controls.Add(btnSave);
            pBottom.Controls.Add(btnDelete); pBottom.Controls.Add(btnPermissions); pBottom.Controls.Add(btnClose);

            // ---------- Form ----------
            AutoScaleMode = AutoScaleMode.Dpi;
            AutoScaleDimensions = new SizeF(96f, 96f);
            ClientSize = new Size(1064, 720);
            BackColor = Theme.WindowBg;
            Text = "الموظفون";
            RightToLeft = RightToLeft.Yes; RightToLeftLayout = true; Font = Theme.FontInput;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable; MinimumSize = new Size(800, 600);
            Controls.Add(grid); Controls.Add(grpEdit); Controls.Add(pBottom); Controls.Add(statsPanel);
        }

        /// <summary>
        /// One count label per group, indexed like Employee.Groups; rewritten only by ReloadGrid.
        /// </summary>
        private Label[] statGroup;
        private DataGridView grid;
        private GroupBox grpEdit;
        private Label lblName, lblPhone, lblPassword, lblGroup, lblNotes;
        private TextBox txtName, txtPhone, txtPassword, txtNotes;
        private ComboBox cboGroup;
        private Button btnNew, btnEdit, btnSave, btnDelete, btnPermissions, btnClose;
    }
}
