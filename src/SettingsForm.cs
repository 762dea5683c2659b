/*
 * The settings window: the business details in one group, and tax, payment methods, invoice texts
 * and the sales screen in a second. The constructor loads Database.LoadSettings into _biz and the
 * fields; Save writes every field back into _biz and passes it to Database.SaveSettings, and the
 * window stays open until Close. The default payment method can only be one of the enabled
 * methods, so FillDefaultPay rebuilds its list whenever a method is switched on or off. MainForm
 * opens this window modelessly and refreshes the dashboard when it closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CASHIR_C
{
    public class SettingsForm : Form
    {
        /// <summary>
        /// The settings as loaded; Save overwrites its members from the fields before saving it.
        /// </summary>
        private BusinessSettings _biz;

        private GroupBox grpBusiness, grpSales;
        private TextBox txtName, txtBranch, txtCommercialReg, txtAddress, txtPhone, txtTaxNumber, txtLogo;
        private TextBox txtFooter, txtTerms;
        private CheckBox chkTaxEnabled, chkPayCash, chkPayCard, chkPayTransfer, chkPayCredit;
        private CheckBox chkPrintTwice, chkRestaurantMode;
        private NumericUpDown numTaxRate;
        private ComboBox cboDefaultPay;
        private Button btnBrowseLogo, btnSave, btnClose;

        public SettingsForm()
        {
            Icon = Theme.LoadAppIcon();
            Text = "الإعدادات";
            // BuildUi centres the buttons on half of this width, which is 490, so the size has to
            // be set before BuildUi runs.
            ClientSize = new Size(980, 496);
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Theme.WindowBg;
            Font = Theme.FontInput;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;

            BuildUi();
            // The settings load only after BuildUi, because FillFields writes straight into the
            // controls that BuildUi creates.
            _biz = Database.LoadSettings();
            FillFields();
        }

        /// <summary>
        /// Runs once, from the constructor. Setting a check box raises its CheckedChanged handlers
        /// whenever the value actually changes, so the order of the assignments below matters.
        /// </summary>
        private void FillFields()
        {
            txtName.Text          = _biz.Name;
            txtBranch.Text        = _biz.BranchName;
            txtCommercialReg.Text = _biz.CommercialReg;
            txtAddress.Text       = _biz.Address;
            txtPhone.Text         = _biz.Phone;
            txtTaxNumber.Text     = _biz.TaxNumber;
            txtLogo.Text          = _biz.LogoPath;
            chkTaxEnabled.Checked = _biz.TaxEnabled;
            // A stored rate outside the box's range is clamped rather than thrown on.
            numTaxRate.Value      = (decimal)Math.Max(0, Math.Min(100, _biz.TaxRate));
            // The tax box's handler sets the same thing, but CheckedChanged fires only on a
            // change. A stored false on a box that is already unchecked would otherwise leave the
            // rate box enabled.
            numTaxRate.Enabled    = _biz.TaxEnabled;
            // Each of these four assignments that flips a box runs PayMethod_CheckedChanged. That
            // handler rebuilds the default list from whatever happens to be selected at that
            // moment, not from the stored default.
            chkPayCash.Checked     = _biz.PayCashEnabled;
            chkPayCard.Checked     = _biz.PayCardEnabled;
            chkPayTransfer.Checked = _biz.PayTransferEnabled;
            chkPayCredit.Checked   = _biz.PayCreditEnabled;
            // This comes after all four boxes are set, so the list is final and the stored default
            // gets reselected. For example, with cash and card on and card stored, the list holds
            // two items and index 1 is chosen. A stored method that is now off falls back to the
            // first item.
            FillDefaultPay(_biz.DefaultPayMethod);
            txtFooter.Text            = _biz.InvoiceFooterMessage;
            // Terms are printed line by line on '\n'; the box shows them with CRLF.
            txtTerms.Text             = (_biz.InvoiceTerms ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n");
            chkPrintTwice.Checked     = _biz.PrintTwice;
            chkRestaurantMode.Checked = _biz.RestaurantMode;
        }

        /// <summary>
        /// Lists the enabled methods in the order cash, card, transfer, credit and selects
        /// <paramref name="keep"/> when it is among them, otherwise the first one. With every method
        /// off the list is empty, and SaveSettings then stores cash.
        /// </summary>
        private void FillDefaultPay(string keep)
        {
            // The list is cleared and refilled on every call, so it never keeps a method whose box
            // has been switched off.
            cboDefaultPay.Items.Clear();
            if (chkPayCash.Checked)     cboDefaultPay.Items.Add("نقدي");
            if (chkPayCard.Checked)     cboDefaultPay.Items.Add("شبكة");
            if (chkPayTransfer.Checked) cboDefaultPay.Items.Add("تحويل");
            if (chkPayCredit.Checked)   cboDefaultPay.Items.Add("آجل");
            // keep is matched by string equality against the labels just added, and a null keep
            // skips the search. For example, with only card and credit on, keep set to the cash
            // label gives -1, and the first item, card, is selected.
            int i = keep == null ? -1 : cboDefaultPay.Items.IndexOf(keep);
            // An empty list gets -1, meaning no selection, instead of an index of 0 that does not
            // exist.
            cboDefaultPay.SelectedIndex = i >= 0 ? i : (cboDefaultPay.Items.Count > 0 ? 0 : -1);
        }

        private void PayMethod_CheckedChanged(object sender, EventArgs e)
        {
            // The current choice is passed in before the list is rebuilt, so toggling some other
            // method keeps it. If the method just switched off was the selected one, it is no
            // longer listed and the first enabled method takes over.
            FillDefaultPay(cboDefaultPay.SelectedItem as string);
        }

        private void BtnBrowseLogo_Click(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog
            {
                Title = "اختر شعار النشاط",
                Filter = "الصور (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif|كل الملفات|*.*",
                CheckFileExists = true
            })
            {
                // Only the chosen path is kept, and the file itself is not read here. Cancel
                // leaves the current path as it was.
                if (ofd.ShowDialog(this) == DialogResult.OK) txtLogo.Text = ofd.FileName;
            }
        }

        /// <summary>
        /// Every field is written back, not only the edited ones, so _biz mirrors the whole window
        /// when it is saved. The window stays open afterwards.
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e)
        {
            _biz.Name          = (txtName.Text ?? "").Trim();
            _biz.BranchName    = (txtBranch.Text ?? "").Trim();
            _biz.CommercialReg = (txtCommercialReg.Text ?? "").Trim();
            _biz.Address       = (txtAddress.Text ?? "").Trim();
            _biz.Phone         = (txtPhone.Text ?? "").Trim();
            _biz.TaxNumber     = (txtTaxNumber.Text ?? "").Trim();
            _biz.LogoPath      = (txtLogo.Text ?? "").Trim();
            _biz.TaxEnabled    = chkTaxEnabled.Checked;
            _biz.TaxRate       = (double)numTaxRate.Value;
            _biz.PayCashEnabled     = chkPayCash.Checked;
            _biz.PayCardEnabled     = chkPayCard.Checked;
            _biz.PayTransferEnabled = chkPayTransfer.Checked;
            _biz.PayCreditEnabled   = chkPayCredit.Checked;
            // SelectedItem is null when no method is enabled, and that null is stored as an empty
            // string.
            _biz.DefaultPayMethod   = cboDefaultPay.SelectedItem as string ?? "";
            _biz.InvoiceFooterMessage = (txtFooter.Text ?? "").Trim();
            // The box's CRLF is turned back into plain '\n', and Trim also drops blank lines at
            // either end. For example, "\r\nA\r\nB\r\n" is saved as "A\nB".
            _biz.InvoiceTerms         = (txtTerms.Text ?? "").Replace("\r\n", "\n").Trim();
            _biz.PrintTwice     = chkPrintTwice.Checked;
            _biz.RestaurantMode = chkRestaurantMode.Checked;

            // On failure, the message shows Database.LastError and the method returns before the
            // toast. _biz already holds the edited values, and the next click rewrites all of them
            // again.
            if (!Database.SaveSettings(_biz))
            {
                MessageBox.Show(this, "تعذّر حفظ الإعدادات:\n" + Database.LastError, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            // Success is reported by a toast that closes itself after 2800 ms, so the user is not
            // held up by a modal box.
            Toast.Show(this, "تم حفظ الإعدادات بنجاح  ✔", true, 2800);
        }

        /// <summary>
        /// Two groups of 472 side by side in a width of 980 (12 + 472 + 12 + 472 + 12), the
        /// business group on the right. Inside a group a label of 150 sits right of a field of
        /// 472 − 12 − 150 − 10 − 12 = 288, so fields start at 12 and labels at 310.
        /// </summary>
        private void BuildUi()
        {
            // labX works out to 12 + 288 + 10 = 310. step is the row pitch of 40, which leaves 12
            // pixels between fields that are 28 high.
            int pad = 12, grpW = 472, grpH = 412, labW = 150, fieldX = 12, fieldW = 288, labX = fieldX + fieldW + 10, step = 40;

            // ---------- Business group (right) ----------
            grpBusiness = new GroupBox { Text = "بيانات النشاط", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Theme.WindowBg, Bounds = new Rectangle(pad * 2 + grpW, pad, grpW, grpH) };
            // Rows start 32 below the group's top. AddTextRow adds 40 per row, so the six text
            // rows sit at 32 through 232 and the logo row at 272.
            int y = 32;
            txtName          = AddTextRow(grpBusiness, "اسم النشاط",     ref y, labX, labW, fieldX, fieldW, step);
            txtBranch        = AddTextRow(grpBusiness, "الفرع",          ref y, labX, labW, fieldX, fieldW, step);
            txtCommercialReg = AddTextRow(grpBusiness, "السجل التجاري",  ref y, labX, labW, fieldX, fieldW, step);
            txtAddress       = AddTextRow(grpBusiness, "العنوان",        ref y, labX, labW, fieldX, fieldW, step);
            txtPhone         = AddTextRow(grpBusiness, "الهاتف",         ref y, labX, labW, fieldX, fieldW, step);
            txtTaxNumber     = AddTextRow(grpBusiness, "الرقم الضريبي",  ref y, labX, labW, fieldX, fieldW, step);
            // The logo row: the path box, with the browse button to its left.
            grpBusiness.Controls.Add(MakeLabel("الشعار", labX, y + 3, labW));
            // The path box is shortened by 126, so it spans x 138 to 300. The 120-wide button
            // spans 12 to 132, leaving a 6-pixel gap.
            txtLogo = MakeTextBox(fieldX + 126, y, fieldW - 126);
            // A top of y - 1 and a height of 30 make the button stick out one pixel above and
            // below the 28-high box.
            btnBrowseLogo = new Button { Text = "📂 استعراض", Bounds = new Rectangle(fieldX, y - 1, 120, 30) };
            Theme.StyleNeutralButton(btnBrowseLogo, "open.png");
            // This line comes after the styling call because StyleNeutralButton assigns
            // FontButton, which it then replaces with the label font.
            btnBrowseLogo.Font = Theme.FontLabel;
            btnBrowseLogo.Click += BtnBrowseLogo_Click;
            grpBusiness.Controls.Add(txtLogo); grpBusiness.Controls.Add(btnBrowseLogo);

            // ---------- Tax, payment and invoice group (left) ----------
            grpSales = new GroupBox { Text = "الضريبة والدفع والفواتير", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Theme.WindowBg, Bounds = new Rectangle(pad, pad, grpW, grpH) };
            // The second group restarts at the same first-row offset as the first.
            y = 32;
            // The check box and the rate box are both 120 wide at x 180, so they end at 300, flush
            // with the right edge of the field column.
            chkTaxEnabled = MakeCheckBox("مفعّلة", fieldX + fieldW - 120, y + 2, 120);
            grpSales.Controls.Add(MakeLabel("الضريبة", labX, y + 3, labW)); grpSales.Controls.Add(chkTaxEnabled);
            y += step;
            grpSales.Controls.Add(MakeLabel("نسبة الضريبة %", labX, y + 3, labW));
            // The range of 0 to 100 is why FillFields clamps the stored rate before assigning
            // Value.
            numTaxRate = new NumericUpDown { Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg, BorderStyle = BorderStyle.FixedSingle, DecimalPlaces = 2, Minimum = 0, Maximum = 100, Bounds = new Rectangle(fieldX + fieldW - 120, y, 120, 28) };
            grpSales.Controls.Add(numTaxRate);
            // The rate only matters while tax is on.
            chkTaxEnabled.CheckedChanged += (s, e) => numTaxRate.Enabled = chkTaxEnabled.Checked;
            y += step;

            // The four methods run right to left: cash, card, transfer, credit.
            grpSales.Controls.Add(MakeLabel("طرق الدفع", labX, y + 3, labW));
            // cw = 288 / 4 = 72, so the four boxes start at x 228, 156, 84 and 12.
            int cw = fieldW / 4;
            chkPayCash     = MakeCheckBox("نقدي",  fieldX + cw * 3, y + 2, cw);
            chkPayCard     = MakeCheckBox("شبكة",  fieldX + cw * 2, y + 2, cw);
            chkPayTransfer = MakeCheckBox("تحويل", fieldX + cw,     y + 2, cw);
            chkPayCredit   = MakeCheckBox("آجل",   fieldX,          y + 2, cw);
            foreach (var c in new[] { chkPayCash, chkPayCard, chkPayTransfer, chkPayCredit })
            {
                // The handler is attached here, before FillFields runs. That is why loading the
                // settings and later clicks both rebuild the default list.
                c.CheckedChanged += PayMethod_CheckedChanged;
                grpSales.Controls.Add(c);
            }
            y += step;

            grpSales.Controls.Add(MakeLabel("الدفع الافتراضي", labX, y + 3, labW));
            // DropDownList allows no typed text, so Save reads back either one of the labels
            // FillDefaultPay added or nothing.
            cboDefaultPay = new ComboBox { Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg, FlatStyle = FlatStyle.Flat, DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(fieldX, y, fieldW, 28) };
            grpSales.Controls.Add(cboDefaultPay);
            y += step;

            // The footer row lands at y 192, and AddTextRow moves y on to 232 for the terms box.
            txtFooter = AddTextRow(grpSales, "رسالة أسفل الفاتورة", ref y, labX, labW, fieldX, fieldW, step);

            grpSales.Controls.Add(MakeLabel("شروط الفاتورة", labX, y + 3, labW));
            txtTerms = MakeTextBox(fieldX, y, fieldW);
            txtTerms.Multiline = true; txtTerms.ScrollBars = ScrollBars.Vertical; txtTerms.AcceptsReturn = true;
            // The terms box is 84 high, the height of three normal fields. The next row therefore
            // starts 84 + 12 below it, at 328.
            txtTerms.Height = 84;
            grpSales.Controls.Add(txtTerms);
            y += 84 + 12;

            // Its width of 288 + 10 + 150 = 448 spans both the field and label columns, since
            // these rows have no separate label.
            chkPrintTwice     = MakeCheckBox("طباعة نسختين من كل فاتورة", fieldX, y, fieldW + 10 + labW);
            y += 34;
            // At y 362 and 24 high, this last row ends at 386, inside the 412-high group.
            chkRestaurantMode = MakeCheckBox("وضع المطعم (شاشة بيع المطاعم)", fieldX, y, fieldW + 10 + labW);
            grpSales.Controls.Add(chkPrintTwice); grpSales.Controls.Add(chkRestaurantMode);

            // ---------- Buttons ----------
            var pnlBtn = new Panel { Dock = DockStyle.Bottom, Height = 60, BackColor = Theme.SidebarBg };
            // With mid = 490, Save spans 495 to 675 and Close spans 305 to 485, leaving a 10-pixel
            // gap centred on the window.
            int bw = 180, mid = ClientSize.Width / 2;
            btnSave  = MakeButton("💾 حفظ",   mid + 5,       10, bw);
            btnClose = MakeButton("✖ إغلاق", mid - 5 - bw,  10, bw);
            Theme.StyleSaveButton(btnSave, "save.png");
            Theme.StyleNeutralButton(btnClose, "close.png");
            btnSave.Click  += BtnSave_Click;
            // Close does not save, so any edits made since the last Save click are dropped.
            btnClose.Click += (s, e) => Close();
            pnlBtn.Controls.Add(btnSave); pnlBtn.Controls.Add(btnClose);

            // The bottom panel is docked and starts at 496 - 60 = 436. The groups are placed
            // absolutely from 12 to 424, so they end above it.
            Controls.Add(grpBusiness); Controls.Add(grpSales); Controls.Add(pnlBtn);
        }

        /// <summary>
        /// Adds one label-and-box row at the current y and moves y down by step through the ref
        /// parameter, so successive calls stack their rows.
        /// </summary>
        private static TextBox AddTextRow(GroupBox g, string caption, ref int y, int labX, int labW, int fieldX, int fieldW, int step)
        {
            g.Controls.Add(MakeLabel(caption, labX, y + 3, labW));
            var t = MakeTextBox(fieldX, y, fieldW);
            g.Controls.Add(t);
            y += step;
            return t;
        }

        /// <summary>
        /// Labels are 22 high, and callers place them at y + 3 to centre them against the 28-high
        /// boxes in the same row.
        /// </summary>
        private static Label MakeLabel(string t, int x, int y, int w) => new Label
        {
            Text = t, Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent,
            TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(x, y, w, 22)
        };
        private static TextBox MakeTextBox(int x, int y, int w) => new TextBox
        {
            Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
            BorderStyle = BorderStyle.FixedSingle, TextAlign = HorizontalAlignment.Right,
            Bounds = new Rectangle(x, y, w, 28)
        };
        private static CheckBox MakeCheckBox(string t, int x, int y, int w) => new CheckBox
        {
            Text = t, Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent,
            Bounds = new Rectangle(x, y, w, 24)
        };
        /// <summary>
        /// Both Save and Close are restyled by Theme after being made here, and that restyling
        /// switches them to FlatStyle.Flat.
        /// </summary>
        private static Button MakeButton(string t, int x, int y, int w) => new Button
        {
            Text = t, Font = Theme.FontButton, BackColor = Theme.ButtonBg, ForeColor = Theme.TextFg,
            FlatStyle = FlatStyle.System, Bounds = new Rectangle(x, y, w, 40)
        };
    }
}
