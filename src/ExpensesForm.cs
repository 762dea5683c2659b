/*
 * Builds an expense-entry window in code: a stats strip at the top, a read-only grid in the
 * middle, and an edit group and button bar at the bottom. Rows come from Database.ListExpenses
 * into a BindingList bound to the grid. Selecting a row copies it into _editing and the inputs.
 * Saving writes the inputs back into _editing, passes it to Database.SaveExpense, then reloads
 * everything. The _isEditMode flag, set only through SetEditMode, decides which buttons are
 * enabled and how Theme.LockControls treats the edit group. BuildUi must run before any other
 * method, because every control field is assigned only there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace CASHIR_C
{
    /// <summary>
    /// شاشة المصروفات — الواجهة تُبنى من الكود.
    /// </summary>
    public class ExpensesForm : Form
    {
        /// <summary>
        /// Control fields start as null! to silence nullable warnings; they hold real controls only
        /// after BuildUi has run.
        /// </summary>
        private DataGridView grid = null!;
        private GroupBox grpEdit = null!;
        private DateTimePicker dtDate = null!;
        private ComboBox cboCategory = null!;
        private ComboBox cboPayMethod = null!;
        private TextBox txtDesc = null!, txtNotes = null!;
        private NumericUpDown numAmount = null!;
        private Label lblMonthTotal = null!, lblYearTotal = null!, lblCount = null!;
        private Button btnNew = null!, btnEdit = null!, btnSave = null!, btnDelete = null!, btnClose = null!;
        /// <summary>
        /// Replaced by a new list on every ReloadGrid; UpdateStats sums this list, not the
        /// database.
        /// </summary>
        private BindingList<Expense> _list = null!;
        /// <summary>
        /// Working copy that is saved. A fresh Expense from ClearForm is used for a new entry, and
        /// a copy from FillFormFrom carries the selected row's Id into Database.SaveExpense.
        /// </summary>
        private Expense _editing = new Expense();
        private bool _isEditMode;

        public ExpensesForm()
        {
            Icon = Theme.LoadAppIcon();
            Text = "المصروفات";
            ClientSize = new Size(1100, 760);
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Theme.WindowBg;
            Font = Theme.FontInput;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new Size(860, 600);
            // Order matters: BuildUi creates the controls, ReloadGrid binds data and fills the
            // stats, ClearForm blanks the inputs even if binding already copied a row into them,
            // and SetEditMode(false) sets the starting button state.
            BuildUi();
            ReloadGrid();
            ClearForm();
            SetEditMode(false);
        }

        private void BuildUi()
        {

            // شريط الإحصائيات — في أعلى النافذة
            var pnlStats = new Panel { Dock = DockStyle.Top, Height = 62, BackColor = Theme.WindowBg };
            // Card width, height and spacing. CenterCards finds cards by comparing a panel's width with
            // cw, so the same value must be passed to MakeStatCard and CenterCards.
            int cw = 200, ch = 48, gap = 12;
            (lblCount, _) = MakeStatCard(pnlStats, cw, ch, "0", "عدد المصروفات", Color.FromArgb(59, 130, 246));
            (lblMonthTotal, _) = MakeStatCard(pnlStats, cw, ch, "0", "هذا الشهر", Color.FromArgb(245, 158, 11));
            (lblYearTotal, _) = MakeStatCard(pnlStats, cw, ch, "0", "هذا العام", Color.FromArgb(220, 38, 38));
            // Cards are created at (0,0) by MakeStatCard; these two handlers move them into place once a
            // handle exists and again on every resize.
            pnlStats.Resize += (s, e) => CenterCards(pnlStats, cw, ch, gap);
            pnlStats.HandleCreated += (s, e) => CenterCards(pnlStats, cw, ch, gap);

            // الشبكة — وسط النافذة، تأخذ كل المساحة المتبقية
            grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                BackgroundColor = Theme.WindowBg,
                BorderStyle = BorderStyle.FixedSingle,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                Font = Theme.FontInput,
                RowHeadersVisible = false,
                RightToLeft = RightToLeft.Yes,
            };
            // محاذاة رؤوس وخلايا الأعمدة النصية/الرقمية إلى اليسار (في بيئة RTL تعني "النصّ الأوّل" بصرياً).
            grid.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            grid.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            // Row selection drives both filling the edit form and enabling Edit and Delete.
            grid.SelectionChanged += Grid_SelectionChanged;

            // لوحة بيانات المصروف — تحت النافذة
            grpEdit = new GroupBox
            {
                Text = "بيانات المصروف",
                Font = Theme.FontLabel,
                ForeColor = Theme.TextFg,
                BackColor = Theme.WindowBg,
                Dock = DockStyle.Bottom,
                Height = 140
            };
            // Layout uses a fixed width of 1064, not the live client width. Worked through: halfW
            // = (1064 - 24 - 20) / 2 = 510 and ctrlW = 510 - 120 - 10 = 380.
            int pad = 12, labW = 120, colGap = 10, midGap = 20;
            int clientW = 1064;
            int halfW = (clientW - pad * 2 - midGap) / 2;
            int leftX = pad;
            int ctrlW = halfW - labW - colGap;

            // Rows sit at 28, 66 and 104, which fits inside the group's height of 140.
            int row1Y = 28, row2Y = row1Y + 38;
            // Right half: control at 542, label at 542 + 380 + 10 = 932. Left half: control at 12,
            // label at 12 + 380 + 10 = 402.
            int ctrlX1 = leftX + halfW + midGap, lblX1 = ctrlX1 + ctrlW + colGap;
            int lblX2 = leftX + ctrlW + colGap;
            int ctrlX2 = leftX;

            // الصف الأوّل: التاريخ ... القسم
            grpEdit.Controls.Add(MakeLabel("التاريخ", lblX1, row1Y, labW));
            dtDate = new DateTimePicker { Format = DateTimePickerFormat.Short, Font = Theme.FontInput, Bounds = new Rectangle(ctrlX1, row1Y, ctrlW, 28) };
            grpEdit.Controls.Add(dtDate);
            grpEdit.Controls.Add(MakeLabel("القسم", lblX2, row1Y, labW));
            cboCategory = new ComboBox { Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg, FlatStyle = FlatStyle.Flat, DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(ctrlX2, row1Y, ctrlW, 28) };
            // Setting SelectedIndex to 0 requires Expense.Categories to hold at least one item;
            // ClearForm and FillFormFrom also fall back to index 0.
            cboCategory.Items.AddRange(Expense.Categories); cboCategory.SelectedIndex = 0;
            grpEdit.Controls.Add(cboCategory);

            // الصف الثاني: المبلغ ... طريقة الدفع
            grpEdit.Controls.Add(MakeLabel("المبلغ", lblX1, row2Y, labW));
            // The control accepts 0 to 9,999,999 with two decimals. Zero passes here but is
            // rejected in BtnSave_Click, and FillFormFrom clamps stored amounts to this maximum.
            numAmount = new NumericUpDown { Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg, BorderStyle = BorderStyle.FixedSingle, DecimalPlaces = 2, Minimum = 0, Maximum = 9999999, Bounds = new Rectangle(ctrlX1, row2Y, ctrlW, 28) };
            grpEdit.Controls.Add(numAmount);
            grpEdit.Controls.Add(MakeLabel("طريقة الدفع", lblX2, row2Y, labW));
            cboPayMethod = new ComboBox { Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg, FlatStyle = FlatStyle.Flat, DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(ctrlX2, row2Y, ctrlW, 28) };
            // Index 0 is the default here and in ClearForm, and it is the same text BtnSave_Click
            // uses when nothing is selected.
            cboPayMethod.Items.AddRange(new object[] { "نقدي", "شبكة", "تحويل" }); cboPayMethod.SelectedIndex = 0;
            grpEdit.Controls.Add(cboPayMethod);

            int row3Y = row2Y + 38;
            grpEdit.Controls.Add(MakeLabel("البيان", lblX1, row3Y, labW));
            // The description box spans both columns: 542 + 380 - 12 = 910 pixels wide, starting
            // at x = 12.
            int ctrlW3 = ctrlX1 + ctrlW - ctrlX2;
            txtDesc = MakeTextBox(ctrlX2, row3Y, ctrlW3);
            grpEdit.Controls.Add(txtDesc);

            // شريط الأزرار
            var pnlBtn = new Panel { Dock = DockStyle.Bottom, Height = 60, BackColor = Theme.SidebarBg };
            // Five buttons of 180 with gaps of 10 take 940 pixels, so x0 = max(10, (1064 - 940) /
            // 2) = 62. Buttons run right to left: New at 822, Edit 632, Save 442, Delete 252,
            // Close 62.
            int bw = 180, gap2 = 10, total = bw * 5 + gap2 * 4;
            int x0 = Math.Max(10, (clientW - total) / 2);
            btnNew = MakeButton("إضافة", x0 + (bw + gap2) * 4, 10, bw); btnEdit = MakeButton("تعديل", x0 + (bw + gap2) * 3, 10, bw);
            btnSave = MakeButton("حفظ", x0 + (bw + gap2) * 2, 10, bw); btnDelete = MakeButton("حذف", x0 + (bw + gap2), 10, bw);
            btnClose = MakeButton("إغلاق", x0, 10, bw);
            btnNew.Click += BtnNew_Click; btnEdit.Click += BtnEdit_Click; btnSave.Click += BtnSave_Click;
            btnDelete.Click += BtnDelete_Click; btnClose.Click += (s, e) => Close();
            Theme.StyleNewButton(btnNew, "new.png");
            Theme.StyleNeutralButton(btnEdit, "edit.png");
            Theme.StyleSaveButton(btnSave, "save.png");
            Theme.StyleCancelButton(btnDelete, "delete.png");
            Theme.StyleNeutralButton(btnClose, "close.png");
            pnlBtn.Controls.Add(btnNew);
            pnlBtn.Controls.Add(btnEdit);
            pnlBtn.Controls.Add(btnSave);
            pnlBtn.Controls.Add(btnDelete);
            pnlBtn.Controls.Add(btnClose);

            // ترتيب الإضافة: أمر المقدّمة عكسي — Top ثم Bottom ثم Fill
            Controls.Add(grid);
            Controls.Add(grpEdit);
            Controls.Add(pnlBtn);
            Controls.Add(pnlStats);
        }

        private void ReloadGrid()
        {
            // Both arguments are passed as null. The returned list is wrapped in a new
            // BindingList, and assigning it as DataSource regenerates the grid columns from
            // Expense's properties.
            _list = new BindingList<Expense>(Database.ListExpenses(null, null));
            grid.DataSource = _list;
            // Columns exist only after binding generates them; the guard skips the styling pass
            // when none were created.
            if (grid.Columns.Count > 0)
            {
                // Id and Notes are hidden from view but stay on the bound object, so DataBoundItem
                // still carries the Id that delete and save need.
                string[] hide = { "Id", "Notes" };
                foreach (DataGridViewColumn c in grid.Columns)
                {
                    switch (c.Name)
                    {
                        case "Date": c.HeaderText = "التاريخ"; c.FillWeight = 80; break;
                        case "Category": c.HeaderText = "القسم"; c.FillWeight = 100; break;
                        case "Description": c.HeaderText = "البيان"; c.FillWeight = 220; break;
                        case "Amount": c.HeaderText = "المبلغ"; c.FillWeight = 80; break;
                        case "PayMethod": c.HeaderText = "طريقة الدفع"; c.FillWeight = 80; break;
                    }
                    // Marks the column hidden when its name matches any entry in hide.
                    bool h = false; foreach (var hh in hide) if (c.Name == hh) { h = true; break; }
                    c.Visible = !h;
                }
                // جعل جميع أعمدة الشبكة محاذاة يساراً في الرؤوس والخلايا
                foreach (DataGridViewColumn col in grid.Columns)
                {
                    col.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                }
            }
            // Runs after every reload, so the count and totals always follow the list that was
            // just bound.
            UpdateStats();
        }

        private void UpdateStats()
        {
            // Totals use text prefixes on the stored date. A row saved by BtnSave_Click as
            // yyyy-MM-dd matches the month prefix yyyy-MM and the year prefix yyyy, so it is added
            // to both totals.
            var ci = CultureInfo.InvariantCulture;
            string ym = DateTime.Today.ToString("yyyy-MM", ci);
            string y = DateTime.Today.ToString("yyyy", ci);
            double monthTotal = 0, yearTotal = 0;
            foreach (var ex in _list)
            {
                // A null Date is treated as empty text and matches neither prefix, but the row
                // still counts in lblCount.
                if ((ex.Date ?? "").StartsWith(ym)) monthTotal += ex.Amount;
                if ((ex.Date ?? "").StartsWith(y)) yearTotal += ex.Amount;
            }
            // The count covers every loaded row, including rows outside the current month or year.
            lblCount.Text = _list.Count.ToString();
            lblMonthTotal.Text = monthTotal.ToString("0.00");
            lblYearTotal.Text = yearTotal.ToString("0.00");
        }

        private void Grid_SelectionChanged(object sender, EventArgs e)
        {
            // FillFormFrom runs only when the current row is bound to an Expense and no entry is
            // being added or edited, so a row clicked then leaves what was typed; the buttons are
            // refreshed either way.
            if (grid.CurrentRow?.DataBoundItem is Expense ex && !_isEditMode)
                FillFormFrom(ex);
            RefreshButtons();
        }

        private void FillFormFrom(Expense ex)
        {
            // Copies the row into a new object, so edits never touch the bound grid item; changes
            // appear only after saving and reloading.
            _editing = new Expense
            {
                Id = ex.Id,
                Date = ex.Date,
                Category = ex.Category,
                Description = ex.Description,
                Amount = ex.Amount,
                PayMethod = ex.PayMethod,
                Notes = ex.Notes
            };
            // An unparseable or null date shows today's date instead of throwing.
            if (!DateTime.TryParse(ex.Date, out var dt)) dt = DateTime.Today;
            dtDate.Value = dt;
            // FindStringExact returns -1 for a category not in the list, and the form then falls
            // back to the first item.
            int idx = cboCategory.FindStringExact(ex.Category); cboCategory.SelectedIndex = idx >= 0 ? idx : 0;
            // Clamps large stored amounts to the control's Maximum, because setting Value above it
            // throws ArgumentOutOfRangeException.
            numAmount.Value = (decimal)Math.Min((double)numAmount.Maximum, ex.Amount);
            int pmIdx = cboPayMethod.FindStringExact(ex.PayMethod); cboPayMethod.SelectedIndex = pmIdx >= 0 ? pmIdx : 0;
            txtDesc.Text = ex.Description;
            // Shows which entry is loaded by putting its description in the group title.
            grpEdit.Text = "بيانات المصروف: " + ex.Description;
        }

        private void ClearForm()
        {
            // A fresh Expense means the next save is for a new entry rather than the previously
            // selected one.
            _editing = new Expense();
            dtDate.Value = DateTime.Today;
            cboCategory.SelectedIndex = 0;
            numAmount.Value = 0;
            cboPayMethod.SelectedIndex = 0;
            txtDesc.Text = "";
            grpEdit.Text = "إضافة مصروف جديد";
        }

        private void SetEditMode(bool on)
        {
            _isEditMode = on;
            // Theme.LockControls receives the edit group with true whenever edit mode is off.
            Theme.LockControls(grpEdit, !on);
            RefreshButtons();
        }

        private void RefreshButtons()
        {
            // Outside edit mode, New is always enabled, while Edit and Delete need a bound row. In
            // edit mode only Save is enabled; Close is never touched.
            bool has = grid.CurrentRow?.DataBoundItem is Expense;
            btnNew.Enabled = !_isEditMode;
            btnEdit.Enabled = !_isEditMode && has;
            btnSave.Enabled = _isEditMode;
            btnDelete.Enabled = !_isEditMode && has;
        }

        private void BtnNew_Click(object sender, EventArgs e)
        {
            // Selection is cleared before the inputs are blanked, so any SelectionChanged it
            // raises runs before ClearForm and cannot leave a row's values in the form.
            grid.ClearSelection();
            ClearForm();
            SetEditMode(true);
            numAmount.Focus();
        }
        private void BtnEdit_Click(object sender, EventArgs e)
        {
            // Edit fills the form from the highlighted row again, since a reload may have
            // cleared it after highlighting that row, and then unlocks the form.
            if (grid.CurrentRow?.DataBoundItem is not Expense ex)
                return;
            FillFormFrom(ex);
            SetEditMode(true);
            numAmount.Focus();
        }

        private void BtnSave_Click(object sender, EventArgs e)
    {
        // Rejects zero, the only amount below one cent that the control allows, and keeps edit
        // mode on so the user can correct it.
        if (numAmount.Value <= 0)
        {
            MessageBox.Show(this, "أدخل مبلغاً أكبر من صفر.", "تنبيه",
                MessageBoxButtons.OK, MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button1,
                MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign);
            numAmount.Focus();
            return;
        }

        // Stored in invariant yyyy-MM-dd form, the layout that UpdateStats's prefix matching
        // depends on.
        _editing.Date = dtDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        _editing.Category = cboCategory.SelectedItem?.ToString() ?? "";
        _editing.Description = txtDesc.Text.Trim();
        _editing.Amount = (double)numAmount.Value;
        _editing.PayMethod = cboPayMethod.SelectedItem?.ToString() ?? "نقدي";

        try
        {
            Database.SaveExpense(_editing);
        }
        catch (Exception ex)
        {
            // On failure the method returns before reloading, so edit mode and the typed values
            // stay in place for a retry.
            MessageBox.Show(this, "تعذّر الحفظ:\n" + ex.Message, "خطأ",
                MessageBoxButtons.OK, MessageBoxIcon.Error,
                MessageBoxDefaultButton.Button1,
                MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign);
            return;
        }

        // After a successful save the list and totals are reloaded, the form is reset to a new
        // blank entry, and edit mode is turned off.
        ReloadGrid();
        ClearForm();
        SetEditMode(false);
        Toast.Show(this, "تم حفظ المصروف بنجاح  ✔", true, 2800);
    }

        private void BtnDelete_Click(object sender, EventArgs e)
    {
        // A row whose Id is 0 has no stored identity, so nothing is deleted.
        if (grid.CurrentRow?.DataBoundItem is not Expense ex || ex.Id == 0) return;

        // The default button is the second one (No), so pressing Enter does not delete.
        if (MessageBox.Show(this, "حذف المصروف \"" + ex.Description + "\"؟", "تأكيد",
            MessageBoxButtons.YesNo, MessageBoxIcon.Question,
            MessageBoxDefaultButton.Button2,
            MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign) != DialogResult.Yes)
            return;

        try
        {
            Database.DeleteExpense(ex.Id);
        }
        catch (Exception exc)
        {
            MessageBox.Show(this, "تعذّر الحذف:\n" + exc.Message, "خطأ",
                MessageBoxButtons.OK, MessageBoxIcon.Error,
                MessageBoxDefaultButton.Button1,
                MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign);
            return;
        }

        ReloadGrid();
        ClearForm();
        SetEditMode(false);
    }

    /// <summary>
    /// Fixed-height (22) label at absolute bounds for the edit group.
    /// </summary>
    private static Label MakeLabel(string t, int x, int y, int w) => new Label
    {
        Text = t, Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent,
        TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(x, y, w, 22)
    };
    /// <summary>
    /// Single-line text box, 28 high, with right-aligned text.
    /// </summary>
    private static TextBox MakeTextBox(int x, int y, int w) => new TextBox
    {
        Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
        BorderStyle = BorderStyle.FixedSingle, TextAlign = HorizontalAlignment.Right,
        Bounds = new Rectangle(x, y, w, 28)
    };
    /// <summary>
    /// Button 40 high; y is the offset inside the button bar.
    /// </summary>
    private static Button MakeButton(string t, int x, int y, int w) => new Button
    {
        Text = t, Font = Theme.FontButton, BackColor = Theme.ButtonBg, ForeColor = Theme.TextFg,
        FlatStyle = FlatStyle.System, Bounds = new Rectangle(x, y, w, 40)
    };
    /// <summary>
    /// Builds one stat card of size cw by ch at (0,0), adds it to host and returns its number and
    /// caption labels. The caller keeps only the number label for later updates.
    /// </summary>
    private static (Label valueLabel, Label captionLabel) MakeStatCard(Panel host, int cw, int ch, string num, string cap, Color accent)
    {
        var card = new Panel { Bounds = new Rectangle(0, 0, cw, ch), BackColor = Color.White };
        var bar = new Panel { Dock = DockStyle.Left, Width = 5, BackColor = accent };
        // The number label is a fixed 60 pixels wide, so long totals may be clipped.
        var valueLabel = new Label
        {
            Text = num, Font = new Font("Tahoma", 15, FontStyle.Bold), ForeColor = accent, BackColor = Color.Transparent,
            TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(8, 4, 60, ch - 8)
        };
        var captionLabel = new Label
        {
            Text = cap, Font = Theme.FontLabel, ForeColor = Theme.MutedText, BackColor = Color.Transparent,
            TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(72, 4, cw - 80, ch - 8)
        };
        card.Controls.Add(valueLabel);
        card.Controls.Add(captionLabel);
        // The accent bar docks 5 pixels on the left; both labels use fixed bounds starting at x =
        // 8 or later, so they clear it.
        card.Controls.Add(bar);
        host.Controls.Add(card);
        return (valueLabel, captionLabel);
    }

    /// <summary>
    /// Places the cards in their add order from the right edge leftwards. With a host 1100 wide and
    /// 62 high: x = 1090 and y = 7, giving cards at 890, 678 and 466.
    /// </summary>
    private static void CenterCards(Panel host, int cw, int ch, int gap)
    {
        var cards = new List<Panel>();
        // Only panels exactly cw wide count as cards, so any other panel added to host is ignored.
        foreach (Control ctl in host.Controls) if (ctl is Panel p && p.Width == cw) cards.Add(p);
        // Nothing to place before the cards exist, so the method returns on an empty list.
        if (cards.Count == 0) return;
        int y = (host.ClientSize.Height - ch) / 2;
        int x = host.ClientSize.Width - 10;
        for (int i = 0; i < cards.Count; i++) cards[i].Location = new Point(x - (i + 1) * cw - i * gap, y);
    }
} // ExpensesForm
} // namespace
