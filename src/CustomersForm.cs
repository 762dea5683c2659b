/*
 * Implements a customer list with an edit panel: the grid is bound to a list loaded from Database,
 * and choosing a row copies that customer into a detached working object and the text boxes. A
 * mode flag locks or unlocks the panel and decides which of New, Edit, Save and Delete are
 * enabled. Save and Delete go through Database and then reload the grid, clear the panel and leave
 * edit mode, so the grid reflects changes only after that reload.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CASHIR_C
{
    /// <summary>
    /// شاشة إدارة العملاء: إضافة / تعديل / حذف مع قائمة عرض.
    /// </summary>
    public class CustomersForm : Form
    {
        /// <summary>
        /// Replaced with a new list on every reload, so references to its items go stale after any
        /// save or delete.
        /// </summary>
        private BindingList<Customer> _list;
        /// <summary>
        /// Working copy that Save writes from; it is either a fresh Customer or a field-by-field
        /// copy of the selected row, never the bound list item itself.
        /// </summary>
        private Customer _editing = new Customer();
        /// <summary>
        /// Read by RefreshButtonStates; change it only through SetEditMode so the panel lock and
        /// the buttons stay in step.
        /// </summary>
        private bool _isEditMode;

        private IContainer components = null;

        private DataGridView grid;
        private GroupBox grpEdit;
        private Label lblName, lblPhone, lblAddr, lblNotes;
        private TextBox txtName, txtPhone, txtAddr, txtNotes;
        private Button btnNew, btnEdit, btnSave, btnDelete, btnInvoices, btnClose;

        public CustomersForm()
        {
            // Must run first, because every later call touches controls created here.
            InitializeComponent();
            Icon = Theme.LoadAppIcon();
            ReloadGrid();
            // Runs after ReloadGrid, so the panel starts blank and unlocked for nothing, even if
            // binding made a row current and filled the fields.
            ClearForm();
            SetEditMode(false);
        }

        private void SetEditMode(bool editMode)
        {
            _isEditMode = editMode;
            // Passes the inverse flag, so leaving edit mode asks Theme to lock the panel.
            Theme.LockControls(grpEdit, !editMode);
            RefreshButtonStates();
        }

        private void RefreshButtonStates()
        {
            // True only when the current row is bound to a Customer; with an empty list it is
            // false.
            bool hasSelection = grid.CurrentRow?.DataBoundItem is Customer;
            // Example: in edit mode only Save is enabled of these four; out of it, Edit and Delete
            // also need a selection. Invoices and Close are never toggled here.
            btnNew.Enabled    = !_isEditMode;
            btnEdit.Enabled   = !_isEditMode && hasSelection;
            btnSave.Enabled   = _isEditMode;
            btnDelete.Enabled = !_isEditMode && hasSelection;
        }

        private void BtnEdit_Click(object sender, EventArgs e)
        {
            if (!(grid.CurrentRow?.DataBoundItem is Customer))
            {
                MessageBox.Show(this, "اختر عميلاً من القائمة أولاً.", "تعديل",
                                MessageBoxButtons.OK, MessageBoxIcon.Information,
                                MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            // Fills the _editing copy from the current row, which a reload leaves highlighted but
            // not filled in, so Save writes back this customer's Id.
            FillFormFrom((Customer)grid.CurrentRow.DataBoundItem);
            SetEditMode(true);
            txtName.Focus();
        }

        private void BtnInvoices_Click(object sender, EventArgs e)
        {
            var c = grid.CurrentRow?.DataBoundItem as Customer;
            // An Id of 0 is refused here as well as a missing row.
            if (c == null || c.Id == 0)
            {
                MessageBox.Show(this, "اختر عميلاً من القائمة أولاً.", "فواتير العميل",
                                MessageBoxButtons.OK, MessageBoxIcon.Information,
                                MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            // The using block disposes the dialog once ShowDialog returns.
            using (var f = new InvoicesForm(c.Id, c.Name))
            {
                f.ShowDialog(this);
            }
        }

        private void ReloadGrid()
        {
            var items = Database.ListCustomers();
            _list = new BindingList<Customer>(items);
            // Binding auto-generates one column per Customer property, which the lines below
            // rename by property name.
            grid.DataSource = _list;

            if (grid.Columns.Count > 0)
            {
                // With Fill sizing, a weight of 30 against the default 100 makes Id about a third
                // as wide as each other column.
                grid.Columns["Id"].HeaderText    = "الرقم"; grid.Columns["Id"].FillWeight = 30;
                grid.Columns["Name"].HeaderText  = "الاسم";
                grid.Columns["Phone"].HeaderText = "الهاتف";
                grid.Columns["Address"].HeaderText = "العنوان";
                if (grid.Columns.Contains("Notes")) grid.Columns["Notes"].Visible = false;
            }
        }

        private void Grid_SelectionChanged(object sender, EventArgs e)
        {
            var c = grid.CurrentRow?.DataBoundItem as Customer;
            // Runs on every change of current row outside edit mode, so a row clicked while adding
            // or editing leaves what was typed and the customer being saved.
            if (c != null && !_isEditMode) FillFormFrom(c);
            RefreshButtonStates();
        }

        private void FillFormFrom(Customer c)
        {
            // A copy, so typing never changes the grid's item before Save succeeds.
            _editing = new Customer
            {
                Id = c.Id, Name = c.Name, Phone = c.Phone, Address = c.Address, Notes = c.Notes,
            };
            txtName.Text = c.Name;
            txtPhone.Text = c.Phone;
            txtAddr.Text = c.Address;
            txtNotes.Text = c.Notes;
            grpEdit.Text = "بيانات العميل: " + c.Name;
            btnSave.Text = "حفظ";
        }

        private void ClearForm()
        {
            _editing = new Customer();
            txtName.Text = txtPhone.Text = txtAddr.Text = txtNotes.Text = "";
            grpEdit.Text = "إضافة عميل جديد";
            btnSave.Text = "حفظ";
            txtName.Focus();
        }

        private void BtnNew_Click(object sender, EventArgs e)
        {
            // ClearForm runs after this, so the fields end empty even if the selection change
            // refilled them.
            grid.ClearSelection();
            ClearForm();
            SetEditMode(true);
            txtName.Focus();
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            string name = (txtName.Text ?? "").Trim();
            // Whitespace-only names are rejected because the text is trimmed first.
            if (string.IsNullOrEmpty(name))
            {
                MessageBox.Show(this, "أدخل اسم العميل", "تنبيه", MessageBoxButtons.OK, MessageBoxIcon.Warning,
                                MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                txtName.Focus();
                return;
            }
            _editing.Name = name;
            _editing.Phone = (txtPhone.Text ?? "").Trim();
            _editing.Address = (txtAddr.Text ?? "").Trim();
            _editing.Notes = (txtNotes.Text ?? "").Trim();

            try { Database.SaveCustomer(_editing); }
            catch (Exception ex)
            {
                MessageBox.Show(this, "تعذّر الحفظ:\n" + ex.Message, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error,
                                MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                // Returns without leaving edit mode, so the typed values stay for another try.
                return;
            }

            ReloadGrid();
            ClearForm();
            SetEditMode(false);
            Toast.Show(this, "تم حفظ بيانات العميل بنجاح  ✔", true, 2800);
        }

        private void BtnDelete_Click(object sender, EventArgs e)
        {
            var c = grid.CurrentRow?.DataBoundItem as Customer;
            // Returns silently for no row or an Id of 0 or less.
            if (c == null || c.Id <= 0) return;

            // Button2 makes No the default, so pressing Enter does not delete.
            if (MessageBox.Show(this, "حذف العميل \"" + c.Name + "\"؟", "تأكيد",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button2, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) != DialogResult.Yes)
                return;

            try { Database.DeleteCustomer(c.Id); }
            catch (Exception ex)
            {
                MessageBox.Show(this, "تعذّر الحذف:\n" + ex.Message, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error,
                                MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            ReloadGrid();
            ClearForm();
            SetEditMode(false);
        }

        private TextBox MakeTextBox(int x, int y, int w, int h = 28)
        {
            return new TextBox
            {
                Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
                BorderStyle = BorderStyle.FixedSingle, Bounds = new Rectangle(x, y, w, h),
            };
        }

        private Label MakeLabel(string t, int x, int y, int w)
        {
            return new Label
            {
                Text = t, Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(x, y, w, 22),
            };
        }

        private Button MakeButton(string t, int x, int y, int w = 150)
        {
            return new Button
            {
                Text = t, Font = Theme.FontButton, BackColor = Theme.ButtonBg,
                ForeColor = Theme.TextFg, FlatStyle = FlatStyle.System,
                Bounds = new Rectangle(x, y, w, 40),
            };
        }

        /// <summary>
        /// Builds all controls in code. Worked layout: field width = 940 − 24 − 130 − 10 = 776,
        /// labels at x = 12 + 776 + 10 = 798, rows at y = 30, 68, 106, 144. Buttons: width = (1040
        /// − 50) / 6 = 165, row width = 6 × 165 + 50 = 1040, start x = max(12, (1064 − 1040) / 2) =
        /// 12.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            grid = new DataGridView
            {
                BackgroundColor = Theme.WindowBg, BorderStyle = BorderStyle.FixedSingle,
                ReadOnly = true,
                AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                Font = Theme.FontInput, RowHeadersVisible = false,
                Dock = DockStyle.Top, Height = 360,
            };
            grid.SelectionChanged += new EventHandler(Grid_SelectionChanged);

            grpEdit = new GroupBox
            {
                Text = "بيانات العميل", Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                BackColor = Theme.WindowBg, Bounds = new Rectangle(12, 372, 940, 220),
            };

            // تخطيط أربعة حقول: صف واحد لكل حقل، بإزاحة x بين الأسماء والصناديق
            int pad = 12, lblW = 130, gap = 10;
            int fW = grpEdit.Width - pad * 2 - lblW - gap;      // عرض الصندوق
            int fX = pad;                                       // أقصى اليسار داخل المجال
            int lblX = fX + fW + gap;                           // العناوين متطرفة يميناً
            int y = 30;

            lblName = MakeLabel("الاسم", lblX, y, lblW);
            txtName = MakeTextBox(fX, y, fW, 28); y += 38;
            lblPhone = MakeLabel("الهاتف", lblX, y, lblW);
            txtPhone = MakeTextBox(fX, y, fW, 28); y += 38;
            lblAddr = MakeLabel("العنوان", lblX, y, lblW);
            txtAddr = MakeTextBox(fX, y, fW, 28); y += 38;
            lblNotes = MakeLabel("ملاحظات", lblX, y, lblW);
            txtNotes = MakeTextBox(fX, y, fW, 28);

            grpEdit.Controls.Add(lblName); grpEdit.Controls.Add(txtName);
            grpEdit.Controls.Add(lblPhone); grpEdit.Controls.Add(txtPhone);
            grpEdit.Controls.Add(lblAddr); grpEdit.Controls.Add(txtAddr);
            grpEdit.Controls.Add(lblNotes); grpEdit.Controls.Add(txtNotes);

            int by = 605, gapX = 10;
            int bw = (1040 - 5 * gapX) / 6;
            int rowW = 6 * bw + 5 * gapX;
            int bx = Math.Max(12, (1064 - rowW) / 2);
            btnNew      = MakeButton("إضافة", bx, by, bw);
            btnEdit     = MakeButton("تعديل", bx + (bw + gapX), by, bw);
            btnSave     = MakeButton("حفظ", bx + (bw + gapX) * 2, by, bw);
            btnDelete   = MakeButton("حذف", bx + (bw + gapX) * 3, by, bw);
            btnInvoices = MakeButton("فواتير العميل", bx + (bw + gapX) * 4, by, bw);
            btnClose    = MakeButton("إغلاق", bx + (bw + gapX) * 5, by, bw);
            btnNew.Click += new EventHandler(BtnNew_Click);
            btnEdit.Click += new EventHandler(BtnEdit_Click);
            btnSave.Click += new EventHandler(BtnSave_Click);
            btnDelete.Click += new EventHandler(BtnDelete_Click);
            btnInvoices.Click += new EventHandler(BtnInvoices_Click);
            btnClose.Click += (s, e) => Close();

            Theme.StyleNewButton(btnNew,     "new.png");
            Theme.StyleNeutralButton(btnEdit, "edit.png");
            Theme.StyleSaveButton(btnSave,   "save.png");
            Theme.StyleCancelButton(btnDelete, "delete.png");
            Theme.StyleNeutralButton(btnInvoices, "savenew.png");
            Theme.StyleNeutralButton(btnClose, "close.png");

            AutoScaleDimensions = new SizeF(96f, 96f);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(1064, 665);
            BackColor = Theme.WindowBg;
            Font = Theme.FontInput;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new Size(800, 580);
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            StartPosition = FormStartPosition.CenterParent;
            Text = "العملاء";

            Controls.Add(grid);
            Controls.Add(grpEdit);
            Controls.Add(btnNew); Controls.Add(btnEdit); Controls.Add(btnSave);
            Controls.Add(btnDelete); Controls.Add(btnInvoices); Controls.Add(btnClose);
        }

        protected override void Dispose(bool disposing)
        {
            // Only the components container is disposed here; the controls are released by the
            // base Dispose as children of the form.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }
    }
}
