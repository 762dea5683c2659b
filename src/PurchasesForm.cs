/*
 * Runs a two-page purchasing window. Two tab buttons choose which of two docked panels is visible:
 * the first page edits one invoice, the second browses saved ones. Entry lines live in a
 * BindingList bound to the entry grid, and every change to that list recomputes the totals from
 * the current supplier, tax checkbox and settings. Saving turns the page into a Shipment, hands it
 * to Database, clears the page and reloads the cached shipment list. The list page filters that
 * cache in memory and loads line items from the database only for the selected row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace CASHIR_C
{
    // Purchase invoices (shipments). Tax applies only when the supplier has a
    // tax number, tax is enabled in the settings and the tax box is checked.
    public class PurchasesForm : Form
    {
        /// <summary>
        /// Read once in the constructor. They feed the entry combos and the supplier filter, so
        /// suppliers or products added elsewhere appear only when the form is opened again.
        /// </summary>
        private List<Supplier> _suppliers;
        private List<Product> _products;
        /// <summary>
        /// Lines of the invoice being entered, bound to gridNew. Every Add, Remove or Clear on this
        /// list reruns UpdateTotal through its ListChanged handler.
        /// </summary>
        private BindingList<ShipmentItem> _items;
        /// <summary>
        /// Read once. TaxEnabled gates every tax control and calculation, and TaxRate is a
        /// percentage (15 means 15%), as the division by 100 in UpdateTotal shows.
        /// </summary>
        private BusinessSettings _biz;
        /// <summary>
        /// Snapshot the preview button prints instead of building a new shipment. The ListChanged
        /// handler sets it back to null on any change to _items, so edited lines are never printed
        /// under an older snapshot.
        /// </summary>
        private Shipment _lastSaved;

        private GroupBox grpHeader;
        private ComboBox cboSupplier;
        private TextBox txtNotes;
        private GroupBox grpAdd;
        private ComboBox cboProduct;
        private NumericUpDown numQty;
        private NumericUpDown numCost;
        private NumericUpDown numSell;
        private DataGridView gridNew;
        private Label lblSubVal;
        private Label lblTaxVal;
        private Label lblTotalNew;
        private Label lblTaxCap;
        private Button btnRemoveItem;
        private CheckBox chkTax;
        private DataGridView gridList;
        private DataGridView gridItems;
        private Label lblCount;
        private Label lblSubTotal;
        private Label lblTaxTotal;
        private Label lblTotal;
        private Label lblDetInfo;
        private Label lblDetSub;
        private Label lblDetTax;
        private Label lblDetTot;
        private ComboBox cmbSupplierFilter;
        private DateTimePicker dtFrom;
        private DateTimePicker dtTo;
        private Panel panelNew;
        private Panel panelList;
        private Button btnTabNew;
        private Button btnTabList;

        /// <summary>
        /// Asks for confirmation before the window closes while entry lines are still unsaved. Both
        /// Close buttons and the window frame end up here.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Unsaved means at least one line is still in _items. A successful save or
            // save-before-print clears the list, so closing after either one does not prompt.
            if (_items != null && _items.Count > 0)
            {
                // No is the default button, so pressing Enter keeps the form open. Answering No
                // cancels the close and returns before the base call, so FormClosing subscribers
                // are not raised.
                if (MessageBox.Show(this,
                        "توجد بنود لم يتم حفظها بعد.\nهل تريد الخروج بدون حفظ الفاتورة؟",
                        "تأكيد الخروج",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button2, MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign)
                    == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Every shipment from the last Reload. ApplyFilter and the row lookups search only this
        /// list. Because it starts as an empty list, a lookup before the first Reload finds nothing
        /// instead of failing on null.
        /// </summary>
        private List<Shipment> _all = new List<Shipment>();

        /// <summary>
        /// Loads settings, suppliers and products, builds the controls, fills the combos and binds
        /// the entry grid, then ends with Reload. Both pages are therefore populated before the
        /// form is shown.
        /// </summary>
        public PurchasesForm()
        {
            Icon            = Theme.LoadAppIcon();
            Text            = "المشتريات";
            StartPosition   = FormStartPosition.CenterParent;
            BackColor       = Theme.WindowBg;
            Font            = Theme.FontInput;
            FormBorderStyle = FormBorderStyle.Sizable;   // resizable + maximizable
            MinimumSize     = new Size(900, 720);         // smallest usable layout
            RightToLeft     = RightToLeft.Yes;
            RightToLeftLayout = true;

            _biz       = Database.LoadSettings();
            _suppliers = Database.ListSuppliers();
            _products  = Database.ListProducts();
            _items     = new BindingList<ShipmentItem>();

            BuildUi();

            // The combos hold the Supplier and Product objects themselves, so SelectedItem casts
            // straight back to them elsewhere.
            foreach (var s in _suppliers) cboSupplier.Items.Add(s);
            foreach (var p in _products)  cboProduct.Items.Add(p);
            // The product handler is attached before the first product is selected, so the cost
            // and sell boxes start with its prices.
            cboProduct.SelectedIndexChanged += CboProduct_SelectedIndexChanged;
            if (_suppliers.Count > 0) cboSupplier.SelectedIndex = 0;
            if (_products.Count > 0)  cboProduct.SelectedIndex  = 0;

            // The supplier handler is attached only after the index-0 selection above, so that
            // first selection does not run it: chkTax keeps the checked state from
            // BuildNewPanel until the user changes the supplier.
            // Each supplier change recomputes the checkbox: it is checked only when the supplier
            // has a non-blank tax number and tax is enabled. A manual change to the checkbox is
            // therefore overwritten on the next supplier change.
            cboSupplier.SelectedIndexChanged += (s, e) =>
            {
                var sup = cboSupplier.SelectedItem as Supplier;
                bool hasTax = sup != null && !string.IsNullOrWhiteSpace(sup.TaxNumber);
                chkTax.Checked = hasTax && _biz.TaxEnabled;
                UpdateTotal();
            };

            // Binding auto-generates one column per public ShipmentItem property, named after that
            // property. ConfigureNewColumns looks columns up by those names, so it must run after
            // this assignment.
            gridNew.DataSource = _items;
            // The only hook that keeps the entry totals in step with the item list. Adding,
            // removing or clearing lines resets _lastSaved and recomputes the labels.
            _items.ListChanged += (s, e) => { _lastSaved = null; UpdateTotal(); };
            ConfigureNewColumns();
            // Must run after ConfigureNewColumns and after BuildUi, because it hides tax columns
            // in all three grids, including the two on the list page.
            ApplyTaxVisibility();
            UpdateTotal();

            // ----- latest shipments panel init -----
            cmbSupplierFilter.Items.Add("الكل");
            // The filter combo starts with a fixed "all" text entry at index 0, followed by the
            // Supplier objects. ApplyFilter compares against that same literal, so the two strings
            // must stay identical.
            foreach (var sup in _suppliers)
                cmbSupplierFilter.Items.Add(sup);
            cmbSupplierFilter.SelectedIndex = 0;
            // Attached after index 0 is selected, so the first filtering happens through Reload
            // below rather than here.
            cmbSupplierFilter.SelectedIndexChanged += (s, e) => ApplyFilter();

            // Fills _all, the list grid and the stat cards once at start-up.
            Reload();
        }

        private void BuildUi()
        {
            // UpdateTabStyle repeats this colour, and the two must change together for the tab bar
            // to match the unselected tabs.
            var accentBlue = Color.FromArgb(14, 120, 200);

            // ---- top tab bar ----
            var tabBar = new Panel { Dock = DockStyle.Top, Height = 42, BackColor = accentBlue };
            btnTabNew = new Button
            {
                Text = "فاتورة جديدة", Font = Theme.FontLabel,
                Bounds = new Rectangle(2, 2, 180, 38),
                FlatStyle = FlatStyle.Flat, RightToLeft = RightToLeft.No,
            };
            btnTabList = new Button
            {
                Text = "الفواتير السابقة", Font = Theme.FontLabel,
                Bounds = new Rectangle(186, 2, 200, 38),
                FlatStyle = FlatStyle.Flat, RightToLeft = RightToLeft.No,
            };
            btnTabNew.FlatAppearance.BorderSize  = 0;
            btnTabList.FlatAppearance.BorderSize = 0;
            // The tabs are plain buttons: index 0 shows the entry page and index 1 shows the list
            // page.
            btnTabNew.Click  += (s, e) => ShowPanel(0);
            btnTabList.Click += (s, e) => ShowPanel(1);
            tabBar.Controls.Add(btnTabNew);
            tabBar.Controls.Add(btnTabList);

            // ---- two pages ----
            panelNew = new Panel { Dock = DockStyle.Fill, BackColor = Theme.WindowBg };
            panelList = new Panel { Dock = DockStyle.Fill, BackColor = Theme.WindowBg, Visible = false };

            // Docked controls are laid out starting from the one added last. Adding the Top bar
            // last lets it claim its 42-pixel strip before the two Fill pages share the rest. The
            // pages overlap, and only their Visible flags decide which one shows.
            Controls.Add(panelList);
            Controls.Add(panelNew);
            Controls.Add(tabBar);

            // Both pages must exist before UpdateTabStyle reads their Visible flags. panelList
            // starts hidden, so the entry page shows first.
            BuildNewPanel(panelNew);
            BuildListPanel(panelList);
            UpdateTabStyle();
        }

        /// <summary>
        /// Any index other than 0 or 1 hides both pages.
        /// </summary>
        private void ShowPanel(int idx)
        {
            panelNew.Visible  = (idx == 0);
            panelList.Visible = (idx == 1);
            UpdateTabStyle();
        }

        /// <summary>
        /// Reads the selection back from the panels' Visible flags, so it must run after ShowPanel
        /// sets them. The selected tab turns white with blue text, and the other stays blue with
        /// white text.
        /// </summary>
        private void UpdateTabStyle()
        {
            var accentBlue = Color.FromArgb(14, 120, 200);
            btnTabNew.BackColor  = panelNew.Visible  ? Color.White : accentBlue;
            btnTabList.BackColor = panelList.Visible ? Color.White : accentBlue;
            btnTabNew.ForeColor  = panelNew.Visible  ? accentBlue  : Color.White;
            btnTabList.ForeColor = panelList.Visible ? accentBlue  : Color.White;
        }

        /// <summary>
        /// Lays out the entry page with absolute pixel bounds in right-to-left reading order, each
        /// caption sitting to the right of its field.
        /// </summary>
        private void BuildNewPanel(Panel page)
        {
            var pageTitle = new Label
            {
                Text = "فاتورة شراء جديدة", Font = Theme.FontTitle, ForeColor = Theme.TextFg,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(0, 12, 1100, 36)
            };

            grpHeader = new GroupBox
            {
                Text = "بيانات الشحنة", Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                BackColor = Theme.WindowBg, Bounds = new Rectangle(12, 56, 1080, 120)
            };
            // Worked layout for the supplier row: supBoxX = 442 + 90 + 30 = 562 is the supplier
            // combo's left edge, and suppLblX = 562 + 380 + 10 = 952 places its caption just past
            // the combo's right edge at 942. The notes box spans 12 to 432, with its caption at
            // 442.
            const int lblW = 90, gap = 10, colGap = 30, leftM = 12;
            const int notesW = 420, notesX = 442;
            int supBoxX  = notesX + lblW + colGap;
            const int supBoxW = 380;
            int suppLblX  = supBoxX + supBoxW + gap;
            const int fldY = 32;
            grpHeader.Controls.Add(MakeLabel("ملاحظات", notesX, fldY, lblW));
            txtNotes = MakeTextBox(leftM, fldY, notesW);
            grpHeader.Controls.Add(txtNotes);
            grpHeader.Controls.Add(MakeLabel("المورد", suppLblX, fldY, lblW));
            cboSupplier = MakeCombo(supBoxX, fldY, supBoxW);
            grpHeader.Controls.Add(cboSupplier);
            // Starts checked, but UpdateTotal, BtnAddItem_Click and BuildShipment all ignore the
            // check unless the supplier has a tax number and tax is enabled in settings.
            chkTax = new CheckBox
            {
                Text = "تطبيق الضريبة", Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                BackColor = Color.Transparent, Checked = true, RightToLeft = RightToLeft.Yes,
                Bounds = new Rectangle(870, 74, 180, 28)
            };
            // Toggling changes only the displayed totals and the rate given to lines added
            // afterwards. Lines already in the list keep the TaxRate they received when added.
            chkTax.CheckedChanged += (s, e) => UpdateTotal();
            grpHeader.Controls.Add(chkTax);

            grpAdd = new GroupBox
            {
                Text = "إضافة منتج للشحنة", Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                BackColor = Theme.WindowBg, Bounds = new Rectangle(12, 184, 1080, 82)
            };
            // The add row runs right to left: product at 753, then quantity, cost, sell and the
            // add button at 12. TabIndex 0 to 4 follows that same reading order.
            const int ay = 28;
            const int addLX = 12, addLW = 130;
            const int sellLX = 152, sellLW = 100;
            const int sellX = 260, sellW = 80;
            const int costLX = 356, costLW = 100;
            const int costX = 464, costW = 90;
            const int qtyLX = 570, qtyLW = 100;
            const int qtyX = 678, qtyW = 55;
            const int prodX = 753, prodW = 255;
            const int lblLX = 1016, lblLW = 56;

            var btnAdd = new Button { Text = "إضافة", Font = Theme.FontButton,
                                      Bounds = new Rectangle(addLX, ay - 2, addLW, 32), TabIndex = 4 };
            btnAdd.Click += BtnAddItem_Click;
            Theme.StyleNewButton(btnAdd, "new.png");

            cboProduct = MakeCombo(prodX, ay, prodW); cboProduct.TabIndex = 0;
            // Quantity gets 0 decimal places, so only whole numbers can be entered. Cost and sell
            // keep MakeNum's default of 2, and all three are limited to 0 to 999999.
            numQty     = MakeNum(qtyLX, ay, qtyLW, 0); numQty.TabIndex = 1;
            numCost    = MakeNum(costLX, ay, costLW);  numCost.TabIndex = 2;
            numSell    = MakeNum(sellLX, ay, sellLW);  numSell.TabIndex = 3;

            // Select-all on Enter so typing replaces the current value
            EventHandler selectAll = (s, e) => {
                var n = (NumericUpDown)s;
                // BeginInvoke defers the selection until the focus change has finished. Selecting
                // directly inside Enter can be undone by the mouse click that gave the box focus.
                n.BeginInvoke((Action)(() => n.Select(0, n.Text.Length)));
            };
            numQty.Enter += selectAll; numCost.Enter += selectAll; numSell.Enter += selectAll;

            grpAdd.Controls.Add(btnAdd);
            grpAdd.Controls.Add(numSell);   grpAdd.Controls.Add(MakeLabel("سعر البيع", sellX, ay, sellW));
            grpAdd.Controls.Add(numCost);   grpAdd.Controls.Add(MakeLabel("سعر التكلفة", costX, ay, costW));
            grpAdd.Controls.Add(numQty);    grpAdd.Controls.Add(MakeLabel("الكمية", qtyX, ay, qtyW));
            grpAdd.Controls.Add(cboProduct);grpAdd.Controls.Add(MakeLabel("المنتج", lblLX, ay, lblLW));

            // Vertical stack: the add group ends at 184 + 82 = 266, the grid starts at 278 and is
            // 270 high, and the summary block begins 280 below gridY, at 558.
            const int gridY = 278;
            gridNew = new DataGridView
            {
                BackgroundColor = Theme.WindowBg, BorderStyle = BorderStyle.FixedSingle, ReadOnly = true,
                AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, Font = Theme.FontInput,
                RowHeadersVisible = false, Bounds = new Rectangle(12, gridY, 1080, 270)
            };

            // ---- bottom summary + save panel ----
            int botY = gridY + 280;
            const int btnW = 200;
            // Removes whichever item is on the grid's current row. See BtnRemoveItem_Click.
            btnRemoveItem = new Button { Text = "إزالة السطر", Font = Theme.FontButton, Bounds = new Rectangle(892, botY + 4, btnW, 38) };
            btnRemoveItem.Click += BtnRemoveItem_Click; Theme.StyleCancelButton(btnRemoveItem, "delete.png");

            const int tX = 12, tW = 200;
            const int tlX = 220, tlW = 175;
            var lblSubCap = MakeCaptionLabel("الإجمالي قبل الضريبة:", tlX, botY + 50, tlW, 24);
            lblSubVal     = MakeValueLabel("0.00",     tX, botY + 50,  tW, 26);
            // The tax caption and value start hidden. UpdateTotal shows them only when the
            // effective rate is above zero.
            lblTaxCap     = MakeCaptionLabel("الضريبة:", tlX, botY + 80,  tlW, 24); lblTaxCap.Visible = false;
            lblTaxVal     = MakeValueLabel("0.00",     tX, botY + 80,  tW, 26); lblTaxVal.Visible = false;
            var lblTotCap = MakeCaptionLabel("الإجمالي النهائي:", tlX, botY + 110, tlW, 24);
            lblTotalNew = new Label
            {
                Text = "0.00", Font = Theme.FontTitle, ForeColor = Theme.TextFg,
                BackColor = Theme.FieldFill, BorderStyle = BorderStyle.FixedSingle,
                TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(tX, botY + 108, tW, 38)
            };

            // actY = 558 + 158 = 716. ClientSize below adds 42 for the button row and 60 of
            // margin, giving 1104 by 818.
            int actY = botY + 158;
            var btnSave    = new Button { Text = "حفظ الفاتورة",       Font = Theme.FontButton, Bounds = new Rectangle(872, actY, 220, 40) };
            var btnPreview = new Button { Text = "معاينة وطباعة",       Font = Theme.FontButton, Bounds = new Rectangle(640, actY, 220, 40) };
            var btnClose   = new Button { Text = "إغلاق",               Font = Theme.FontButton, Bounds = new Rectangle(428, actY, 200, 40) };
            btnSave.Click    += BtnSave_Click;
            btnPreview.Click += BtnPreview_Click;
            btnClose.Click   += (s, e) => Close();
            Theme.StyleSaveButton   (btnSave,    "save.png");
            Theme.StyleNeutralButton(btnPreview, "print.png");
            Theme.StyleNeutralButton(btnClose,   "close.png");

            // Declares a 96-DPI design baseline with DPI scaling, so the hard-coded pixel bounds
            // are scaled up on higher-DPI screens.
            AutoScaleDimensions = new SizeF(96f, 96f);
            AutoScaleMode       = AutoScaleMode.Dpi;
            ClientSize          = new Size(1104, actY + 42 + 60);

            page.Controls.Add(pageTitle);
            page.Controls.Add(grpHeader); page.Controls.Add(grpAdd); page.Controls.Add(gridNew);
            page.Controls.Add(btnRemoveItem);
            page.Controls.Add(lblSubCap); page.Controls.Add(lblSubVal);
            page.Controls.Add(lblTaxCap); page.Controls.Add(lblTaxVal);
            page.Controls.Add(lblTotCap); page.Controls.Add(lblTotalNew);
            page.Controls.Add(btnSave); page.Controls.Add(btnPreview); page.Controls.Add(btnClose);
        }

        /// <summary>
        /// Builds the list page from top to bottom: filter bar, stat cards, invoice grid, action
        /// buttons and a details pane for the selected invoice.
        /// </summary>
        private void BuildListPanel(Panel page)
        {
            // --- title and filter bar ---
            var filterBar = new Panel { Dock = DockStyle.Top, Height = 52, BackColor = Color.FromArgb(14, 165, 233), RightToLeft = RightToLeft.Yes };
            MakeLabel(filterBar, "الفواتير السابقة", new Font("Tahoma", 14f, FontStyle.Bold), Color.White, 16, 12, 260, 28);
            MakeLabel(filterBar, "من:", Theme.FontLabel, Color.White, 350, 15, 40, 24);
            // The default range is the last three months up to today. ValueChanged handlers are
            // attached only after Value is set, because ApplyFilter would otherwise run before
            // gridList and cmbSupplierFilter exist.
            dtFrom = MakeDatePicker(filterBar, 394, DateTime.Today.AddMonths(-3));
            dtFrom.ValueChanged += (s, e) => ApplyFilter();
            MakeLabel(filterBar, "إلى:", Theme.FontLabel, Color.White, 540, 15, 42, 24);
            dtTo = MakeDatePicker(filterBar, 586, DateTime.Today);
            dtTo.ValueChanged += (s, e) => ApplyFilter();
            MakeLabel(filterBar, "المورد:", Theme.FontLabel, Color.White, 730, 15, 62, 24);
            cmbSupplierFilter = new ComboBox
            {
                Font = Theme.FontInput, DropDownStyle = ComboBoxStyle.DropDownList,
                RightToLeft = RightToLeft.Yes, BackColor = Theme.FieldFill,
                Bounds = new Rectangle(798, 14, 270, 26)
            };
            filterBar.Controls.Add(cmbSupplierFilter);

            // --- stat cards (colour bar + number + label) ---
            var pnlStats = new Panel { Dock = DockStyle.Top, Height = 68, BackColor = Theme.WindowBg };
            const int cw = 230, ch = 50;
            const int gap = 12;
            (lblCount, _) = MakeStatCard(pnlStats, cw, ch, "0",    "عدد الفواتير",            Color.FromArgb(14, 165, 233));
            (lblSubTotal, _) = MakeStatCard(pnlStats, cw, ch, "0.00", "إجمالي قبل الضريبة", Color.FromArgb(99, 102, 241));
            (lblTaxTotal,  _) = MakeStatCard(pnlStats, cw, ch, "0.00", "إجمالي الضريبة",     Color.FromArgb(245, 158, 11));
            (lblTotal, _)     = MakeStatCard(pnlStats, cw, ch, "0.00", "الإجمالي النهائي",    Color.FromArgb(34,  197, 94));
            // Cards are repositioned both on Resize and when the handle is created, since the
            // panel's docked width is known only after layout.
            pnlStats.Resize += (s, e) => CenterCards(pnlStats, cw, ch, gap);
            pnlStats.HandleCreated += (s, e) => CenterCards(pnlStats, cw, ch, gap);

            // --- details panel ---
            var pnlDet = new Panel { Dock = DockStyle.Bottom, Height = 252, BackColor = Theme.SidebarBg };
            lblDetInfo = new Label
            {
                Text = "— اختر فاتورة من القائمة لعرض تفاصيلها —",
                Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                BackColor = Color.FromArgb(200, 215, 230),
                TextAlign = ContentAlignment.MiddleLeft,
                Dock = DockStyle.Top, Height = 28, Padding = new Padding(0, 0, 10, 0)
            };
            var pnlDetParts = new Panel { Dock = DockStyle.Bottom, Height = 32, BackColor = Color.FromArgb(232, 240, 248) };
            lblDetSub = new Label { Text = "قبل الضريبة: —", Font = Theme.FontLabel, ForeColor = Theme.MutedText,
                                    BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter,
                                    Bounds = new Rectangle(12, 3, 240, 26) };
            lblDetTax = new Label { Text = "الضريبة: —", Font = Theme.FontLabel, ForeColor = Theme.MutedText,
                                    BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter,
                                    Bounds = new Rectangle(266, 3, 220, 26) };
            lblDetTot = new Label { Text = "الإجمالي: —", Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                                    BackColor = Theme.FieldFill, TextAlign = ContentAlignment.MiddleCenter,
                                    BorderStyle = BorderStyle.FixedSingle, Bounds = new Rectangle(500, 3, 260, 26) };
            pnlDetParts.Controls.Add(lblDetSub);
            pnlDetParts.Controls.Add(lblDetTax);
            pnlDetParts.Controls.Add(lblDetTot);
            // The six columns added below must stay in the same order as the six values
            // GridList_SelectionChanged passes to Rows.Add for each line.
            gridItems = MakeGrid(28);
            gridItems.Dock = DockStyle.Fill;
            gridItems.Columns.Add("ciName", "المنتج");
            gridItems.Columns.Add("ciQty",  "الكمية");
            gridItems.Columns.Add("ciCost", "سعر التكلفة");
            gridItems.Columns.Add("ciSell", "سعر البيع");
            gridItems.Columns.Add("ciTax",  "الضريبة");
            gridItems.Columns.Add("ciLine", "إجمالي السطر");
            gridItems.Columns["ciName"].FillWeight = 220;
            gridItems.Columns["ciQty" ].FillWeight = 70;
            gridItems.Columns["ciCost"].FillWeight  = 90;
            gridItems.Columns["ciSell"].FillWeight  = 90;
            gridItems.Columns["ciTax" ].FillWeight  = 80;
            gridItems.Columns["ciLine"].FillWeight  = 90;
            // Forces the on-screen column order to match the column index order that Rows.Add
            // fills, so values sit under the right headers.
            for (int i = 0; i < gridItems.Columns.Count; i++) gridItems.Columns[i].DisplayIndex = i;
            // The Fill grid is added first so that the bottom totals strip and the top caption,
            // added after it, are laid out before the grid takes the remaining space.
            pnlDet.Controls.Add(gridItems);
            pnlDet.Controls.Add(pnlDetParts);
            pnlDet.Controls.Add(lblDetInfo);

            // --- action bar ---
            var pnlBtn = new Panel { Dock = DockStyle.Bottom, Height = 52, BackColor = Theme.SidebarBg, RightToLeft = RightToLeft.Yes };
            // Buttons are placed by x offset in a 52-high bar. Close carries DialogResult.Cancel
            // and is also set as the form's CancelButton below.
            var btnClose  = FooterBtn(pnlBtn, "إغلاق",         10,  150, DialogResult.Cancel);
            var btnReset  = FooterBtn(pnlBtn, "تحديث",         170, 130);
            var btnPrint  = FooterBtn(pnlBtn, "طباعة الفاتورة",310, 170);
            var btnNew    = FooterBtn(pnlBtn, "فاتورة جديدة",  490, 170);
            Theme.StyleNeutralButton(btnClose, "close.png");
            Theme.StyleNewButton(btnReset, "reset.png");
            Theme.StyleNeutralButton(btnPrint, "print.png");
            Theme.StyleNewButton(btnNew, "new.png");
            btnClose.Click += (s, e) => Close();
            btnReset.Click += (s, e) => Reload();
            btnPrint.Click += BtnPrint_Click;
            btnNew.Click   += (s, e) => ShowPanel(0);
            CancelButton = btnClose;

            // --- list ---
            gridList = MakeGrid(34);
            gridList.Dock = DockStyle.Fill;
            gridList.Columns.Add("cgId",   "#");
            gridList.Columns.Add("cgDate", "التاريخ");
            gridList.Columns.Add("cgSup",  "المورد");
            gridList.Columns.Add("cgSub",  "قبل الضريبة");
            gridList.Columns.Add("cgTax",  "الضريبة");
            gridList.Columns.Add("cgTot",  "الإجمالي");
            gridList.Columns.Add("cgNote", "ملاحظات");
            gridList.Columns["cgId"  ].FillWeight = 45;
            gridList.Columns["cgDate"].FillWeight = 100;
            gridList.Columns["cgSup" ].FillWeight = 180;
            gridList.Columns["cgSub" ].FillWeight = 90;
            gridList.Columns["cgTax" ].FillWeight = 80;
            gridList.Columns["cgTot" ].FillWeight = 90;
            gridList.Columns["cgNote"].FillWeight = 175;
            for (int i = 0; i < gridList.Columns.Count; i++) gridList.Columns[i].DisplayIndex = i;
            // Every selection change, including those caused by rebuilding the rows, reloads the
            // details pane and queries the database for line items.
            gridList.SelectionChanged += GridList_SelectionChanged;

            // Same docking rule as above: the Fill grid goes in first, so the top and bottom bars
            // added after it claim their strips before the grid fills the middle.
            page.Controls.Add(gridList);
            page.Controls.Add(pnlDet);
            page.Controls.Add(pnlBtn);
            page.Controls.Add(pnlStats);
            page.Controls.Add(filterBar);
        }

        private void ConfigureNewColumns()
        {
            if (gridNew.Columns.Count == 0) return;
            gridNew.Columns["Id"]            .Visible = false;
            gridNew.Columns["ShipmentId"]    .Visible = false;
            gridNew.Columns["ProductId"]     .Visible = false;
            gridNew.Columns["TaxRate"]       .Visible = false;
            gridNew.Columns["ProductName"].HeaderText = "المنتج";
            gridNew.Columns["Quantity"]   .HeaderText = "الكمية";
            gridNew.Columns["CostPrice"]  .HeaderText = "سعر التكلفة";
            gridNew.Columns["SellPrice"]  .HeaderText = "سعر البيع";
            gridNew.Columns["TaxAmount"]  .HeaderText = "الضريبة";
            gridNew.Columns["LineTotal"]        .HeaderText = "الإجمالي";
            gridNew.Columns["ProductName"].DisplayIndex = 0;
            gridNew.Columns["Quantity"]   .DisplayIndex = 1;
            gridNew.Columns["CostPrice"]  .DisplayIndex = 2;
            gridNew.Columns["SellPrice"]  .DisplayIndex = 3;
            gridNew.Columns["TaxAmount"]  .DisplayIndex = 4;
            gridNew.Columns["LineTotal"]        .DisplayIndex = 5;
            // N0 matches the whole-number quantity box. These N formats follow the current
            // culture, while the total labels use invariant formatting.
            gridNew.Columns["Quantity"]   .DefaultCellStyle.Format = "N0";
            gridNew.Columns["CostPrice"]  .DefaultCellStyle.Format = "N2";
            gridNew.Columns["SellPrice"]  .DefaultCellStyle.Format = "N2";
            gridNew.Columns["TaxAmount"]  .DefaultCellStyle.Format = "N2";
            gridNew.Columns["LineTotal"]        .DefaultCellStyle.Format = "N2";
        }

        /// <summary>
        /// Prefills cost and sell from the chosen product. The clamp keeps both values inside the
        /// boxes' 0 to 999999 range, because setting NumericUpDown.Value outside Minimum/Maximum
        /// throws. For example, a cost of -5 becomes 0, and 1,500,000 becomes 999999.
        /// </summary>
        private void CboProduct_SelectedIndexChanged(object sender, EventArgs e)
        {
            var p = cboProduct.SelectedItem as Product;
            if (p != null)
            {
                numCost.Value  = (decimal)Math.Min(999999, Math.Max(0, p.CostPrice));
                numSell.Value  = (decimal)Math.Min(999999, Math.Max(0, p.SellPrice));
            }
        }

        /// <summary>
        /// Hides every tax control when tax is off in settings. lblTaxTotal is only the number
        /// label on the tax stat card, so that card's colour bar and caption stay visible. The
        /// Contains checks skip columns that do not exist.
        /// </summary>
        private void ApplyTaxVisibility()
        {
            bool on = _biz.TaxEnabled;
            chkTax.Visible = on;            // only when the feature is on
            lblTaxTotal.Visible = on;
            lblDetTax.Visible = on;
            if (gridNew.Columns.Contains("TaxAmount"))  gridNew .Columns["TaxAmount"].Visible = on;
            if (gridList.Columns.Contains("cgTax"))     gridList.Columns["cgTax"]    .Visible = on;
            if (gridItems.Columns.Contains("ciTax"))    gridItems.Columns["ciTax"]   .Visible = on;
        }

        /// <summary>
        /// The subtotal is the sum of LineTotal over the entry lines. Tax is then applied once to
        /// that sum at the currently effective rate, not summed from each line's own TaxRate.
        /// Example: lines totalling 200.00 at a 15% rate give tax Math.Round(30.0, 2) = 30.00 and a
        /// total of 230.00. If the supplier has no tax number, the rate is 0 and the tax rows hide.
        /// </summary>
        private void UpdateTotal()
        {
            double sub = 0;
            foreach (var it in _items) sub += it.LineTotal;

            // Tax flow follows the selected supplier + chkTax toggle.
            var sup = cboSupplier.SelectedItem as Supplier;
            bool hasTax = sup != null && !string.IsNullOrWhiteSpace(sup.TaxNumber);
            double effRate = (chkTax.Checked && hasTax && _biz.TaxEnabled) ? _biz.TaxRate : 0;
            // Rounded once, on the whole subtotal. Math.Round defaults to banker's rounding, so a
            // value exactly halfway between two cents goes to the even cent.
            double tax = Math.Round(sub * (effRate / 100.0), 2);

            var inv = CultureInfo.InvariantCulture;
            // The U+200E left-to-right mark keeps digits and the decimal point in order inside
            // right-to-left labels. Invariant culture fixes the decimal separator as a dot.
            lblSubVal.Text   = "\u200E" + sub.ToString("0.00", inv);
            lblTaxVal.Text   = "\u200E" + tax.ToString("0.00", inv);
            lblTotalNew.Text = "\u200E" + (sub + tax).ToString("0.00", inv);
            lblTaxCap.Visible = lblTaxVal.Visible = effRate > 0;
            // The 0.## format drops trailing zeros, so 15 shows as 15% and 12.5 as 12.5%. The
            // caption text is updated even while it is hidden.
            lblTaxCap.Text = $"الضريبة ({effRate:0.##}%):";
        }

        /// <summary>
        /// Validates the product and quantity, then appends a line with the current cost and sell
        /// values. The tax rate is fixed on the line here, using the same three conditions as
        /// UpdateTotal.
        /// </summary>
        private void BtnAddItem_Click(object sender, EventArgs e)
        {
            var p = cboProduct.SelectedItem as Product;
            if (p == null)
            {
                MessageBox.Show(this, "اختر منتجاً أولاً", "تنبيه",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign);
                return;
            }
            double qty = (double)numQty.Value;
            // The box allows no decimals and has a minimum of 0, so in practice this rejects only
            // 0.
            if (qty <= 0)
            {
                MessageBox.Show(this, "الكمية يجب أن تكون أكبر من صفر", "تنبيه",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign);
                numQty.Focus();
                return;
            }

            var sup = cboSupplier.SelectedItem as Supplier;
            bool hasTax = sup != null && !string.IsNullOrWhiteSpace(sup.TaxNumber);
            double rate = (chkTax.Checked && hasTax && _biz.TaxEnabled) ? _biz.TaxRate : 0;

            _items.Add(new ShipmentItem
            {
                ProductId   = p.Id,
                ProductName = p.Name,
                Quantity    = qty,
                CostPrice   = (double)numCost.Value,
                SellPrice   = (double)numSell.Value,
                TaxRate     = rate
            });
            // Resetting the quantity to 0 means each line needs a fresh quantity, and focus
            // returns to the product combo for the next entry. The Add above has already updated
            // the totals through ListChanged.
            numQty.Value = 0;
            cboProduct.Focus();
        }

        private void BtnRemoveItem_Click(object sender, EventArgs e)
        {
            // CurrentRow is null when the grid is empty. Removing an item fires ListChanged, which
            // updates the totals.
            var it = gridNew.CurrentRow != null ? gridNew.CurrentRow.DataBoundItem as ShipmentItem : null;
            if (it != null) _items.Remove(it);
        }

        /// <summary>
        /// Validates the page and captures it as a new Shipment. After showing a warning, it
        /// returns null when no supplier is chosen or the list is empty, and both callers stop on
        /// null. The rate is recomputed from the current checkbox and supplier, so it can differ
        /// from the TaxRate stored on individual lines.
        /// </summary>
        private Shipment BuildShipment()
        {
            var supplier = cboSupplier.SelectedItem as Supplier;
            if (supplier == null)
            {
                MessageBox.Show(this, "اختر المورد", "تنبيه",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign);
                return null;
            }
            if (_items.Count == 0)
            {
                MessageBox.Show(this, "أضف منتجاً واحداً على الأقل", "تنبيه",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign);
                return null;
            }

            bool hasTax = !string.IsNullOrWhiteSpace(supplier.TaxNumber);
            double effRate = (chkTax.Checked && hasTax && _biz.TaxEnabled) ? _biz.TaxRate : 0;
            // Items is a new list copied with ToList, so clearing _items after a save leaves the
            // shipment's lines available for printing.
            return new Shipment
            {
                SupplierId   = supplier.Id,
                SupplierName = supplier.Name,
                SupplierTaxNo= supplier.TaxNumber ?? "",
                TaxRate      = effRate,
                Notes        = (txtNotes.Text ?? "").Trim(),
                Items        = _items.ToList()
            };
        }

        /// <summary>
        /// If the save throws, the entry page is left untouched so the user can try again.
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e)
        {
            var s = BuildShipment();
            if (s == null) return;
            try
            {
                Database.CreateShipment(s);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "تعذّر حفظ الفاتورة:\n" + ex.Message, "خطأ",
                    MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign);
                return;
            }
            _lastSaved = s;
            // The message shows the Total read from the saved shipment object.
            Toast.Show(this, $"تم حفظ فاتورة الشراء بنجاح — الإجمالي: {s.Total:N2}  ✔", true, 2800);
            // Reset the form for a fresh invoice and show the saved one in the list
            _items.Clear();
            txtNotes.Text = "";
            _lastSaved = null;
            UpdateTotal();
            Reload();
            ShowPanel(1);
        }

        /// <summary>
        /// Prints the held snapshot if there is one. Otherwise it builds, saves and clears the
        /// entry page first, then prints the local snapshot. A failed build or save returns without
        /// printing and keeps the lines.
        /// </summary>
        private void BtnPreview_Click(object sender, EventArgs e)
        {
            Shipment snap;
            if (_lastSaved != null)
            {
                snap = _lastSaved;
            }
            else
            {
                snap = BuildShipment();
                if (snap == null) return;
                // auto-save then refresh the list, so the saved bill isn't lost
                try
                {
                    // Because the lines are cleared after this save, a second click builds from an
                    // empty list and stops at the empty-list warning rather than saving the same
                    // invoice again.
                    Database.CreateShipment(snap);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "تعذّر الحفظ قبل الطباعة:\n" + ex.Message, "خطأ",
                        MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign);
                    return;
                }
                _lastSaved = snap;
                _items.Clear();
                txtNotes.Text = "";
                UpdateTotal();
                // Unlike BtnSave_Click, this stays on the entry page after saving.
                Reload();
            }
            // One click → the purchase bill goes straight to the A4 preview
            InvoicePrinter.PrintPurchaseA4(this, snap);
        }

        // ---------------- latest shipments panel logic ----------------

        private void Reload()
        {
            // Re-reads every shipment before filtering. The filter and the detail and print
            // lookups use only this cache, so it must run after each save to show new invoices.
            _all = Database.ListShipments();
            ApplyFilter();
        }

        /// <summary>
        /// Rebuilds the list grid and stat cards from _all, then resets the details pane.
        /// </summary>
        private void ApplyFilter()
        {
            var ci = CultureInfo.InvariantCulture;
            // Both bounds are yyyy-MM-dd text, so the string comparison below orders dates
            // correctly only because year, month and day are zero-padded and appear in that order.
            // Both ends of the range are inclusive.
            string from = dtFrom.Value.Date.ToString("yyyy-MM-dd", ci);
            string to   = dtTo .Value.Date.ToString("yyyy-MM-dd", ci);
            // Matches the text of the selected item against SupplierName. The "all" entry, or no
            // selection, lets every supplier through.
            string curSup = cmbSupplierFilter?.SelectedItem?.ToString() ?? "الكل";

            var filtered = new List<Shipment>();
            foreach (var s in _all)
            {
                // Keeps the first 10 characters of longer date stamps. A null Date becomes an
                // empty string, which compares below any lower bound, so that shipment is
                // excluded.
                string d = (s.Date ?? "").Length >= 10 ? s.Date.Substring(0, 10) : (s.Date ?? "");
                if (string.Compare(d, from) < 0 || string.Compare(d, to) > 0) continue;
                if (curSup != "الكل" && s.SupplierName != curSup) continue;
                filtered.Add(s);
            }

            gridList.Rows.Clear();
            double subSum = 0, taxSum = 0, totSum = 0;
            foreach (var s in filtered)
            {
                string date = (s.Date ?? "").Length >= 10 ? s.Date.Substring(0, 10) : (s.Date ?? "");
                gridList.Rows.Add(s.Id, "\u200E" + date, s.SupplierName,
                    "\u200E" + s.Subtotal .ToString("0.00", ci),
                    "\u200E" + s.TaxAmount.ToString("0.00", ci),
                    "\u200E" + s.Total    .ToString("0.00", ci),
                    s.Notes);
                // Totals add up the stored per-shipment values rather than recomputing them from
                // lines.
                subSum += s.Subtotal; taxSum += s.TaxAmount; totSum += s.Total;
            }
            // An empty result shows one muted placeholder row with Id 0. The selection and print
            // handlers reject ids of 0 or less, so the placeholder can't be opened or printed.
            if (filtered.Count == 0)
            {
                gridList.Rows.Add(0, "—", "لا توجد فواتير", "—", "—", "—", "—");
                gridList.Rows[0].DefaultCellStyle.ForeColor = Theme.MutedText;
            }
            // Counts the filtered list, so the placeholder row is never counted.
            lblCount.Text    = "\u200E" + filtered.Count.ToString(ci);
            lblSubTotal.Text = "\u200E" + subSum.ToString("0.00", ci);
            lblTaxTotal.Text = "\u200E" + taxSum.ToString("0.00", ci);
            lblTotal.Text    = "\u200E" + totSum.ToString("0.00", ci);

            // Rebuilding the rows may have made a row current and filled the details. They are
            // reset here so the pane starts blank after every filter.
            gridItems.Rows.Clear();
            lblDetInfo.Text = "— اختر فاتورة من القائمة لعرض تفاصيلها —";
            lblDetSub.Text = "قبل الضريبة: —";
            lblDetTax.Text = "الضريبة: —";
            lblDetTot.Text = "الإجمالي: —";
        }

        /// <summary>
        /// Fills the details pane for the current row: the summary comes from the cache and the
        /// lines from the database. The three sum labels are blanked first; if the id is not in
        /// _all they stay blank while the lines still load.
        /// </summary>
        private void GridList_SelectionChanged(object sender, EventArgs e)
        {
            gridItems.Rows.Clear();
            lblDetSub.Text = "قبل الضريبة: —";
            lblDetTax.Text = "الضريبة: —";
            lblDetTot.Text = "الإجمالي: —";
            object raw = gridList.CurrentRow?.Cells["cgId"].Value;
            string strId = raw?.ToString();
            // Rejects empty cells, non-numeric text and the placeholder's id of 0.
            if (!int.TryParse(strId, out int sid) || sid <= 0) return;

            Shipment selected = null;
            foreach (var s in _all) if (s.Id == sid) { selected = s; break; }
            var ci = CultureInfo.InvariantCulture;
            if (selected != null)
            {
                string date = (selected.Date ?? "").Length >= 10 ? selected.Date.Substring(0, 10) : (selected.Date ?? "");
                lblDetInfo.Text = $"فاتورة #{selected.Id}  |  {selected.SupplierName}  |  {date}";
                lblDetSub.Text = "قبل الضريبة: " + selected.Subtotal.ToString("0.00", ci);
                lblDetTax.Text = $"الضريبة ({selected.TaxRate:0.##}%): " + selected.TaxAmount.ToString("0.00", ci);
                lblDetTot.Text = "الإجمالي: " + selected.Total.ToString("0.00", ci);
            }

            // One database query per selection change. These values use the current culture,
            // unlike the invariant formatting used in the other labels.
            foreach (var it in Database.GetShipmentItems(sid))
                gridItems.Rows.Add(it.ProductName,
                    "\u200E" + it.Quantity.ToString("0.##"),
                    "\u200E" + it.CostPrice.ToString("0.00"),
                    "\u200E" + it.SellPrice.ToString("0.00"),
                    "\u200E" + it.TaxAmount.ToString("0.00"),
                    "\u200E" + it.LineTotal.ToString("0.00"));
        }

        /// <summary>
        /// Prints the selected saved invoice. Its lines are loaded into the cached Shipment's
        /// Items, replacing whatever that object held, before it goes to the printer.
        /// </summary>
        private void BtnPrint_Click(object sender, EventArgs e)
        {
            object raw = gridList.CurrentRow?.Cells["cgId"].Value;
            string strId = raw?.ToString();
            if (!int.TryParse(strId, out int sid) || sid <= 0)
            {
                MessageBox.Show(this, "اختر فاتورة من القائمة أولاً.", "طباعة",
                                MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign);
                return;
            }
            Shipment selected = null;
            foreach (var s in _all) if (s.Id == sid) { selected = s; break; }
            // An id that is no longer in the cache ends silently. Pressing the refresh button
            // reloads the cache.
            if (selected == null) return;
            // Attach items to the shipment so the A4 preview can render them
            selected.Items = Database.GetShipmentItems(sid);
            InvoicePrinter.PrintPurchaseA4(this, selected);
        }

        // ---------------- layout helpers ----------------
        private static Label MakeLabel(string t,int x,int y,int w){
            // Caption label with a fixed height of 22 pixels and text aligned to the left.
            return new Label { Text = t, Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                               BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
                               Bounds = new Rectangle(x,y,w,22) };
        }
        private static TextBox MakeTextBox(int x,int y,int w){
            return new TextBox { Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
                                 BorderStyle = BorderStyle.FixedSingle, RightToLeft = RightToLeft.Yes,
                                 Bounds = new Rectangle(x,y,w,28) };
        }
        /// <summary>
        /// Numeric box limited to 0 to 999999 with dec decimal places (2 unless given). It is kept
        /// left-to-right so digits don't mirror. The clamps in CboProduct_SelectedIndexChanged
        /// match this Maximum.
        /// </summary>
        private static NumericUpDown MakeNum(int x,int y,int w,int dec=2){
            return new NumericUpDown {
                Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
                BorderStyle = BorderStyle.FixedSingle, DecimalPlaces = dec, Minimum = 0M,
                Maximum = 999999M, Bounds = new Rectangle(x,y,w,28), RightToLeft = RightToLeft.No
            };
        }
        /// <summary>
        /// DropDownList style blocks free typing, so SelectedItem is always one of the added items
        /// or null.
        /// </summary>
        private static ComboBox MakeCombo(int x,int y,int w){
            return new ComboBox { Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
                                  DropDownStyle = ComboBoxStyle.DropDownList, RightToLeft = RightToLeft.Yes,
                                  Bounds = new Rectangle(x,y,w,28) };
        }
        private static Label MakeCaptionLabel(string t,int x,int y,int w,int h){
            return new Label { Text = t, Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                               BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
                               Bounds = new Rectangle(x,y,w,h) };
        }
        private static Label MakeValueLabel(string t,int x,int y,int w,int h){
            return new Label { Text = t, Font = Theme.FontInput, ForeColor = Theme.TextFg,
                               BackColor = Theme.FieldFill, BorderStyle = BorderStyle.FixedSingle,
                               TextAlign = ContentAlignment.MiddleCenter,
                               Bounds = new Rectangle(x,y,w,h) };
        }
        private static void MakeLabel(Panel p,string t,Font f,Color fg,int x,int y,int w,int h){
            p.Controls.Add(new Label { Text = t, Font = f, ForeColor = fg, BackColor = Color.Transparent,
                                        TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(x,y,w,h) });
        }
        /// <summary>
        /// Pickers sit at y 15 and are 130 wide. Value is set in the initializer, before any caller
        /// subscribes to ValueChanged.
        /// </summary>
        private static DateTimePicker MakeDatePicker(Panel p,int x,DateTime val){
            var dp = new DateTimePicker { Format = DateTimePickerFormat.Short, Font = Theme.FontInput,
                Bounds = new Rectangle(x,15,130,26), Value = val };
            p.Controls.Add(dp); return dp;
        }
        /// <summary>
        /// Buttons sit at y 8 in the 52-high bar. dr defaults to None, so only the caller that
        /// passes Cancel gets a dialog result.
        /// </summary>
        private static Button FooterBtn(Panel p,string t,int x,int w,DialogResult dr=DialogResult.None){
            var b = new Button { Text = t, Font = Theme.FontButton, BackColor = Theme.ButtonBg, ForeColor = Theme.TextFg,
                                  FlatStyle = FlatStyle.System, Bounds = new Rectangle(x,8,w,40), DialogResult = dr };
            p.Controls.Add(b); return b;
        }
        /// <summary>
        /// Read-only grid with single full-row selection, fill-width columns and a fixed row height
        /// of rowH. Header visual styles are turned off so the header colours set here take effect.
        /// </summary>
        private static DataGridView MakeGrid(int rowH){
            return new DataGridView {
                Dock = DockStyle.Fill, BackgroundColor = Color.White, BorderStyle = BorderStyle.FixedSingle,
                ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, Font = Theme.FontInput,
                RowHeadersVisible = false, RightToLeft = RightToLeft.Yes,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                RowTemplate = { Height = rowH },
                ColumnHeadersDefaultCellStyle = { BackColor = Theme.SidebarBg, ForeColor = Theme.TextFg,
                                                   Font = Theme.FontLabel,
                                                   Alignment = DataGridViewContentAlignment.MiddleLeft },
                DefaultCellStyle = { Alignment = DataGridViewContentAlignment.MiddleLeft },
                EnableHeadersVisualStyles = false
            };
        }

        // stat card: big number + caption with a colour bar
        private static (Label num, Label cap) MakeStatCard(Panel host, int cw, int ch,
                                                 string num, string cap, Color accent)
        {
            // Each card is a white panel exactly cw wide. CenterCards finds cards by that width, so no
            // other child panel of host may share it.
            var c = new Panel { Bounds = new Rectangle(0, 0, cw, ch), BackColor = Color.White };
            var bar = new Panel { Dock = DockStyle.Left, Width = 6, BackColor = accent };
            // The number label is returned so ApplyFilter can overwrite its text. The caption's
            // width, cw - 107, leaves room for the 6-pixel bar and the number.
            var lblN = new Label { Text = "\u200E" + num, Font = new Font("Tahoma", 11f, FontStyle.Bold),
                                   ForeColor = accent, BackColor = Color.Transparent,
                                   TextAlign = ContentAlignment.MiddleCenter,
                                   Bounds = new Rectangle(10, 4, 85, ch - 8) };
            var lblC = new Label { Text = cap, Font = new Font("Tahoma", 8.5f),
                                   ForeColor = Theme.MutedText, BackColor = Color.Transparent,
                                   TextAlign = ContentAlignment.MiddleCenter,
                                   Bounds = new Rectangle(99, 4, cw - 107, ch - 8) };
            // The bar is added last so it docks to the left edge before the labels are drawn over
            // their fixed bounds.
            c.Controls.Add(lblN); c.Controls.Add(lblC); c.Controls.Add(bar);
            host.Controls.Add(c);
            return (lblN, lblC);
        }

        // lay the cards out from the right edge (first card rightmost), vertically centered
        private static void CenterCards(Panel host, int cw, int ch, int gap)
        {
            // Cards are the child panels whose width equals cw, taken in the order they were
            // added, so the first card created ends up rightmost.
            var cards = new List<Panel>();
            foreach (Control ctrl in host.Controls)
                if (ctrl is Panel p && p.Width == cw) cards.Add(p);
            if (cards.Count == 0) return;
            // Worked example: a host 1000 wide and 68 high gives y = 9 and right = 990, so the
            // four 230-wide cards with 12 between them land at x 760, 518, 276 and 34. A host
            // narrower than the row pushes the later cards to negative x.
            int y = (host.ClientSize.Height - ch) / 2;
            int right = host.ClientSize.Width - 10;
            for (int i = 0; i < cards.Count; i++)
                cards[i].Location = new Point(right - (i + 1) * cw - i * gap, y);
        }
    }
}
