using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CASHIR_C
{
    public partial class ProductsForm : Form
    {
        static readonly string[] CsvHeaders = { "ID","Barcode","Name","Category","Supplier","CostPrice","SellPrice","Quantity","Unit","IsTaxable","AllowNoQty","ExpiryDate","Notes" };

        private IContainer components = null;
        private DataGridView grid;
        private GroupBox grpEdit;
        private Label lblBarcode, lblName, lblSupplier, lblCategory, lblCost, lblSell, lblQty, lblUnit, lblExpiry, lblImage, lblNotes;
        private TextBox txtBarcode, txtName, txtNotes;
        private NumericUpDown numCost, numSell, numQty;
        private ComboBox cboSupplier, cboUnit, cboCategory;
        private Button btnAddUnit;
        private CheckBox chkNoQty, chkTaxable;
        private DateTimePicker dtExpiry;
        private PictureBox picImage;
        private Button btnBrowseImage, btnClearImage;
        private Product _editing = new Product();
        private Button btnNew, btnEdit, btnSave, btnDelete, btnPrintLabel, btnClose;
        private Panel pnlSearch;
        private Label lblSearch;
        private TextBox txtSearchProduct;
        private Button btnClearSearch;
        private Label lblFilter;
        private ComboBox cmbFilter;

        // --- Stat cards ---
        private Panel pnlStats;
        private Panel statCardCategories, statCardProducts, statCardOut, statCardExpired;
        private Label statCategoriesNum, statCategoriesLbl;
        private Label statProductsNum, statProductsLbl;
        private Label statOutNum, statOutLbl;
        private Label statExpiredNum, statExpiredLbl;
        private Button btnExportCsv;
        private Button btnImportCsv;
        private Label lblDiscount, lblDiscountFrom, lblDiscountTo, lblDiscountHint;
        private NumericUpDown numDiscount;
        private DateTimePicker dtDiscountFrom, dtDiscountTo;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        // ----- helpers -----
        private TextBox MakeTextBox(int x, int y, int w) => new TextBox
        { Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg, BorderStyle = BorderStyle.FixedSingle, Bounds = new Rectangle(x, y, w, 28) };

        private NumericUpDown MakeNum(int x, int y, int w, int decimals = 2, decimal max = 999999m) => new NumericUpDown
        { Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg, BorderStyle = BorderStyle.FixedSingle, DecimalPlaces = decimals, Minimum = 0, Maximum = max, Bounds = new Rectangle(x, y, w, 28) };

        private Label MakeLabel(string t, int x, int y, int w) => new Label
        { Text = t, Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(x, y, w, 22) };

        private ComboBox MakeCombo(int x, int y, int w, bool freeText = false) => new ComboBox
        { Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg, DropDownStyle = freeText ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList, FlatStyle = FlatStyle.Flat, Bounds = new Rectangle(x, y, w, 28) };

        private Button MakeButton(string t, int x, int y, int w = 180) => new Button
        { Text = t, Font = Theme.FontButton, BackColor = Theme.ButtonBg, ForeColor = Theme.TextFg, FlatStyle = FlatStyle.Flat, Bounds = new Rectangle(x, y, w, 44) };

        /// <summary>Creates a stat card (number + caption + coloured side strip) inside pnlStats and returns its three pieces.</summary>
        private (Panel card, Label num, Label lbl) MakeStatCard(int x, int y, int w, int h, string number, string caption, Color accent)
        {
            var card = new Panel { Bounds = new Rectangle(x, y, w, h), BackColor = Color.White };
            var side = new Panel { Dock = DockStyle.Left, Width = 5, BackColor = accent };
            var num = new Label { Text = number, Font = new Font("Tahoma", 16f, FontStyle.Bold), ForeColor = accent, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(8, 4, 55, h - 8) };
            var lbl = new Label { Text = caption, Font = Theme.FontLabel, ForeColor = Theme.MutedText, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(68, 4, w - 76, h - 8) };
            card.Controls.Add(num); card.Controls.Add(lbl); card.Controls.Add(side);
            pnlStats.Controls.Add(card);
            return (card, num, lbl);
        }

        /// <summary>A white bordered Panel with 4px padding on both sides.</summary>
        private Panel MakeCheckCard(int x, int y, int w, int h) => new Panel
        {
            Bounds = new Rectangle(x, y, w, h),
            BackColor = Color.White,
            BorderStyle = BorderStyle.FixedSingle,
            Padding = new Padding(4, 0, 4, 0)
        };

        /// <summary>Centres the stat cards as a group across the dashboard band.</summary>
        private void CenterStatCards(int cardW, int cardH, int gap)
        {
            var cards = new[] { statCardExpired, statCardOut, statCardProducts, statCardCategories };
            foreach (var c in cards) if (c == null) return;
            int total = cards.Length * cardW + (cards.Length - 1) * gap;
            int left = Math.Max(10, (pnlStats.ClientSize.Width - total) / 2);
            int top = (pnlStats.ClientSize.Height - cardH) / 2;
            for (int i = 0; i < cards.Length; i++)
                cards[i].Location = new Point(left + i * (cardW + gap), top);
        }

        private void InitializeComponent()
        {
            this.components = new Container();

            // ================= Dashboard strip =================
            pnlStats = new Panel { Dock = DockStyle.Top, Height = 62, BackColor = Theme.WindowBg, Padding = new Padding(10, 6, 10, 6) };
            // Wider cards so the status numbers and captions read comfortably.
            int cardW = 200, cardH = 48, cardGap = 12;
            (statCardCategories, statCategoriesNum, statCategoriesLbl) = MakeStatCard(0, 0, cardW, cardH, "0", "الأقسام", Color.FromArgb(59, 130, 246));
            (statCardProducts, statProductsNum, statProductsLbl) = MakeStatCard(0, 0, cardW, cardH, "0", "كل المنتجات", Color.FromArgb(16, 185, 129));
            (statCardOut, statOutNum, statOutLbl) = MakeStatCard(0, 0, cardW, cardH, "0", "كميات منتهية", Color.FromArgb(245, 158, 11));
            (statCardExpired, statExpiredNum, statExpiredLbl) = MakeStatCard(0, 0, cardW, cardH, "0", "تاريخ منتهي", Color.FromArgb(220, 38, 38));
            // Center the group across the dashboard band, and keep it
            // centred whenever the form resizes or is maximised.
            pnlStats.Resize += (s, e) => CenterStatCards(cardW, cardH, cardGap);
            pnlStats.HandleCreated += (s, e) => CenterStatCards(cardW, cardH, cardGap);

            // ================= Search bar =================
            pnlSearch = new Panel { Dock = DockStyle.Top, Height = 50, BackColor = Theme.SidebarBg, Padding = new Padding(10, 8, 10, 8) };
            lblSearch = new Label { Text = "🔎  بحث (كود أو اسم):", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(10, 14, 170, 24) };
            txtSearchProduct = new TextBox { Font = new Font("Tahoma", 12f, FontStyle.Bold), BackColor = Color.FromArgb(255, 255, 180), ForeColor = Theme.TextFg, BorderStyle = BorderStyle.FixedSingle, Bounds = new Rectangle(190, 12, 360, 28) };
            btnClearSearch = new Button { Text = "✕", Font = new Font("Tahoma", 11f, FontStyle.Bold), BackColor = Theme.ButtonBg, ForeColor = Theme.TextFg, FlatStyle = FlatStyle.Flat, Bounds = new Rectangle(560, 12, 36, 28), Cursor = Cursors.Hand };
            btnClearSearch.FlatAppearance.BorderSize = 1;
            btnClearSearch.FlatAppearance.BorderColor = Theme.Border;
            btnClearSearch.Click += (s, e) => { txtSearchProduct.Clear(); txtSearchProduct.Focus(); };
            txtSearchProduct.TextChanged += new EventHandler(TxtSearchProduct_TextChanged);

            lblFilter = new Label { Text = "عرض:", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(610, 14, 60, 24) };
            cmbFilter = new ComboBox
            {
                Font = Theme.FontInput,
                DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Theme.FieldFill,
                ForeColor = Theme.TextFg,
                Bounds = new Rectangle(680, 12, 240, 28)
            };
            cmbFilter.Items.AddRange(new object[] { "كل المنتجات", "منتهي الكمية", "منتهي التاريخ", "قريب الانتهاء (٧ أيام)" });
            cmbFilter.SelectedIndex = 0;
            cmbFilter.SelectedIndexChanged += (s, e) => ApplyProductFilter();

            // Export/Import sit after the filter in the search bar.
            btnExportCsv = new Button { Text = "تصدير Excel", Bounds = new Rectangle(940, 8, 200, 34), RightToLeft = RightToLeft.Yes };
            Theme.StyleNeutralButton(btnExportCsv, "save.png"); btnExportCsv.TextAlign = ContentAlignment.MiddleLeft; btnExportCsv.ImageAlign = ContentAlignment.MiddleLeft; btnExportCsv.TextImageRelation = TextImageRelation.ImageBeforeText; btnExportCsv.Click += BtnExportCsv_Click;
            btnImportCsv = new Button { Text = "استيراد Excel", Bounds = new Rectangle(1150, 8, 200, 34), RightToLeft = RightToLeft.Yes };
            Theme.StyleNewButton(btnImportCsv, "new.png"); btnImportCsv.TextAlign = ContentAlignment.MiddleLeft; btnImportCsv.ImageAlign = ContentAlignment.MiddleLeft; btnImportCsv.TextImageRelation = TextImageRelation.ImageBeforeText; btnImportCsv.Click += BtnImportCsv_Click;
            pnlSearch.Controls.Add(lblSearch);
            pnlSearch.Controls.Add(txtSearchProduct);
            pnlSearch.Controls.Add(btnClearSearch);
            pnlSearch.Controls.Add(lblFilter);
            pnlSearch.Controls.Add(cmbFilter);
            pnlSearch.Controls.Add(btnExportCsv);
            pnlSearch.Controls.Add(btnImportCsv);

            // ================= Products grid =================
            grid = new DataGridView
            {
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
                Dock = DockStyle.Top,
                Height = 220
            };
            grid.SelectionChanged += new EventHandler(Grid_SelectionChanged);
            Theme.StyleGrid(grid);

            // ================= Edit group =================
            grpEdit = new GroupBox
            {
                Text = "بيانات المنتج",
                Font = Theme.FontLabel,
                ForeColor = Theme.TextFg,
                BackColor = Theme.WindowBg,
                Bounds = new Rectangle(12, 332, 1100, 312)
            };
            int col1x = 834, col2x = 988, col3x = 560, col4x = 714, col5x = 286, col6x = 440;
            int colPad = 12, col7x = 166, fieldW = 146;

            // -- Row 1: Name | Barcode | Supplier | Unit --
            int y = 30;
            lblName = MakeLabel("الاسم:", col2x, y, 100); txtName = MakeTextBox(col1x, y, fieldW);
            lblBarcode = MakeLabel("الباركود:", col4x, y, 100); txtBarcode = MakeTextBox(col3x, y, fieldW);
            lblSupplier = MakeLabel("المورد:", col6x, y, 100); cboSupplier = MakeCombo(col5x, y, fieldW, false);
            lblUnit = MakeLabel("الوحدة:", col7x, y, 100);
            cboUnit = MakeCombo(colPad + 34, y, 112, freeText: true);
            btnAddUnit = new Button { Text = "+", Font = new Font("Tahoma", 11f, FontStyle.Bold), BackColor = Theme.ButtonBg, ForeColor = Theme.TextFg, FlatStyle = FlatStyle.System, Bounds = new Rectangle(colPad, y - 2, 30, 30) };
            btnAddUnit.Click += new EventHandler(BtnAddUnit_Click);

            // -- Row 2: Category | Cost | Sell | Qty --
            y += 38;
            lblCategory = MakeLabel("القسم:", col2x, y, 100);
            cboCategory = MakeCombo(col1x, y, fieldW, false);
            lblCost = MakeLabel("سعر التكلفة:", col4x, y, 100);
            numCost = MakeNum(col3x, y, fieldW, 2, 999999);

            lblSell = MakeLabel("سعر البيع:", col6x, y, 100);
            numSell = MakeNum(col5x, y, fieldW, 2, 999999);

            lblQty = MakeLabel("الكمية:", col7x, y, 100);
            numQty = MakeNum(colPad, y, fieldW, 0, 9999999);

            // -- Row 3: Taxable | No-Qty | Expiry --
            y += 38;
            chkTaxable = new CheckBox
            {
                Text = "تفعيل الضريبة", Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                BackColor = Color.Transparent, CheckAlign = ContentAlignment.MiddleLeft,
                TextAlign = ContentAlignment.MiddleLeft, Checked = true,
                Bounds = new Rectangle(col1x, y + 3, 246, 26)
            };
            chkNoQty = new CheckBox
            {
                Text = "بدون تتبّع الكم", Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                BackColor = Color.Transparent, CheckAlign = ContentAlignment.MiddleLeft,
                TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(col3x, y + 3, 246, 26)
            };
            chkNoQty.CheckedChanged += new EventHandler(ChkNoQty_CheckedChanged);
            lblExpiry = MakeLabel("الصلاحية:", col6x, y, 100);
            dtExpiry = new DateTimePicker
            {
                Font = Theme.FontInput, Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy / MM / dd",
                ShowCheckBox = true, Checked = false, RightToLeft = RightToLeft.Yes, RightToLeftLayout = true,
                Bounds = new Rectangle(col5x, y, fieldW, 28)
            };

            grpEdit.Controls.Add(chkTaxable);
            grpEdit.Controls.Add(chkNoQty);

            // -- Row 4: discount with its date range --
            y += 38;
            // Leaving the dates unchecked → the discount has no expiry at all.
            lblDiscountHint = new Label { Text = "بلا تاريخ = مفتوح", Font = new Font("Tahoma", 8.5f, FontStyle.Italic), ForeColor = Theme.MutedText, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(col1x, y + 4, 246, 22) };
            lblDiscountFrom = MakeLabel("من:", col4x, y, 100);
            dtDiscountFrom = new DateTimePicker
            {
                Font = Theme.FontInput, Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy / MM / dd",
                ShowCheckBox = true, Checked = false, RightToLeft = RightToLeft.Yes, RightToLeftLayout = true,
                Bounds = new Rectangle(col3x, y, fieldW, 28)
            };
            lblDiscountTo = MakeLabel("إلى:", col6x, y, 100);
            dtDiscountTo = new DateTimePicker
            {
                Font = Theme.FontInput, Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy / MM / dd",
                ShowCheckBox = true, Checked = false, RightToLeft = RightToLeft.Yes, RightToLeftLayout = true,
                Bounds = new Rectangle(col5x, y, fieldW, 28)
            };
            lblDiscount = MakeLabel("نسبة الخصم:", col7x, y, 100);
            numDiscount = new NumericUpDown
            {
                Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg, BorderStyle = BorderStyle.FixedSingle,
                DecimalPlaces = 1, Minimum = 0, Maximum = 100, Bounds = new Rectangle(colPad, y, fieldW, 28)
            };
            grpEdit.Controls.Add(lblDiscountHint);
            grpEdit.Controls.Add(lblDiscountFrom); grpEdit.Controls.Add(dtDiscountFrom);
            grpEdit.Controls.Add(lblDiscountTo); grpEdit.Controls.Add(dtDiscountTo);
            grpEdit.Controls.Add(lblDiscount); grpEdit.Controls.Add(numDiscount);

            // -- Row 5: Notes | Image --
            y += 38;
            int imgW = 120, imgH = 90, btnW = 140;
            int btnXRight = colPad + imgW + 8;
            // Label sits just above the photo.
            lblImage = new Label { Text = "صورة المنتج", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(colPad, y - 20, imgW, 20) };
            picImage = new PictureBox { BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle, SizeMode = PictureBoxSizeMode.Zoom, Bounds = new Rectangle(colPad, y, imgW, imgH) };
            picImage.Paint += new PaintEventHandler(PicImage_Paint);
            // The two buttons sit beside the photo, stacked vertically.
            btnBrowseImage = new Button { Text = "اختر صورة...", Font = Theme.FontButton, BackColor = Theme.ButtonBg, ForeColor = Theme.TextFg, FlatStyle = FlatStyle.System, Bounds = new Rectangle(btnXRight, y, btnW, 40) };
            btnBrowseImage.Click += new EventHandler(BtnBrowseImage_Click);
            btnClearImage = new Button { Text = "إزالة الصورة", Font = Theme.FontButton, BackColor = Theme.ButtonBg, ForeColor = Theme.TextFg, FlatStyle = FlatStyle.System, Bounds = new Rectangle(btnXRight, y + 46, btnW, 40) };
            btnClearImage.Click += new EventHandler(BtnClearImage_Click);
            int notesW = (col1x + fieldW) - col3x;                        // wider notes box
            lblNotes = MakeLabel("ملاحظات:", col2x, y, 100);
            txtNotes = new TextBox { Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg, BorderStyle = BorderStyle.FixedSingle, Multiline = true, ScrollBars = ScrollBars.Vertical, Bounds = new Rectangle(col3x, y, notesW, imgH) };
            y += imgH + 14;

            grpEdit.Controls.Add(lblBarcode); grpEdit.Controls.Add(txtBarcode);
            grpEdit.Controls.Add(lblName); grpEdit.Controls.Add(txtName);
            grpEdit.Controls.Add(lblUnit); grpEdit.Controls.Add(cboUnit); grpEdit.Controls.Add(btnAddUnit);
            grpEdit.Controls.Add(lblSupplier); grpEdit.Controls.Add(cboSupplier);
            grpEdit.Controls.Add(lblCategory); grpEdit.Controls.Add(cboCategory);
            grpEdit.Controls.Add(lblCost); grpEdit.Controls.Add(numCost);
            grpEdit.Controls.Add(lblSell); grpEdit.Controls.Add(numSell);
            grpEdit.Controls.Add(lblQty); grpEdit.Controls.Add(numQty);
            grpEdit.Controls.Add(lblExpiry); grpEdit.Controls.Add(dtExpiry);
            grpEdit.Controls.Add(lblImage); grpEdit.Controls.Add(picImage);
            grpEdit.Controls.Add(btnBrowseImage); grpEdit.Controls.Add(btnClearImage);
            grpEdit.Controls.Add(lblNotes); grpEdit.Controls.Add(txtNotes);

            // ================= Bottom action row (centered) =================
            int btnY = 654, btnW2 = 175, gap = 10;
            int totalButtons = 6;
            int totalW = totalButtons * btnW2 + (totalButtons - 1) * gap;   // total width of the whole row
            int sx = Math.Max(12, (this.ClientSize.Width - totalW) / 2);
            btnNew = MakeButton("إضافة", sx, btnY, btnW2);
            btnEdit = MakeButton("تعديل", sx + (btnW2 + gap), btnY, btnW2);
            btnSave = MakeButton("حفظ", sx + (btnW2 + gap) * 2, btnY, btnW2);
            btnDelete = MakeButton("حذف", sx + (btnW2 + gap) * 3, btnY, btnW2);
            btnPrintLabel = MakeButton("طباعة ملصق", sx + (btnW2 + gap) * 4, btnY, btnW2);
            btnClose = MakeButton("إغلاق", sx + (btnW2 + gap) * 5, btnY, btnW2);
            btnNew.Click += new EventHandler(BtnNew_Click);
            btnEdit.Click += new EventHandler(BtnEdit_Click);
            btnSave.Click += new EventHandler(BtnSave_Click);
            btnDelete.Click += new EventHandler(BtnDelete_Click);
            btnPrintLabel.Click += new EventHandler(BtnPrintLabel_Click);
            btnClose.Click += (s, e) => Close();

            // Uniform re-skin: fixed colours, hover, flat icon.
            Theme.StyleNewButton(btnNew, "new.png");
            Theme.StyleNeutralButton(btnEdit, "edit.png");
            Theme.StyleSaveButton(btnSave, "save.png");
            Theme.StyleCancelButton(btnDelete, "delete.png");
            Theme.StyleNeutralButton(btnPrintLabel, "print.png");
            Theme.StyleNeutralButton(btnClose, "close.png");

            // ================= Form =================
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(1124, 722);
            this.BackColor = Theme.WindowBg;
            this.Font = Theme.FontInput;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MinimumSize = new Size(900, 650);
            this.AutoScroll = true;
            this.RightToLeft = RightToLeft.Yes;
            this.RightToLeftLayout = true;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "المنتجات";
            this.Controls.Add(grpEdit);
            this.Controls.Add(grid);
            this.Controls.Add(pnlSearch);
            this.Controls.Add(pnlStats);
            this.Controls.Add(btnNew);
            this.Controls.Add(btnEdit);
            this.Controls.Add(btnSave);
            this.Controls.Add(btnDelete);
            this.Controls.Add(btnPrintLabel);
            this.Controls.Add(btnClose);
        }
    }
}
