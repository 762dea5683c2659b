/*
 * Runs a right-to-left restaurant sales screen in three parts. Category buttons, a search box and
 * price tiles feed a cart. The cart is redrawn from the _cart list after every change, and each
 * redraw updates the totals in the bottom bar. OnLoad reads tax settings, customers and products
 * from Database, then starts a fresh order. NewOrder, HoldOrder, ResumeOrder and the pay handler
 * all reset or refill the same shared state: _cart, _discountAmt, the invoice box and the customer
 * combo. Positions are computed in the Layout methods on resize, and several captions are found
 * again by their text, so changing a caption string also changes whether its lookup succeeds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CASHIR_C
{
    // ══════════════════════════════════════════════════════════
    //  RESTAURANT SALES FORM
    // ══════════════════════════════════════════════════════════
    public class RestaurantSalesForm : Form
    {
        // ── Data ──────────────────────────────────────────────
        private sealed class CartItem
        {
            /// <summary>
            /// One cart line per product id; AddToCart raises Qty on an existing line instead of
            /// adding a second one, so ProductId is unique within _cart.
            /// </summary>
            public int    ProductId;
            public string ProductName;
            /// <summary>
            /// Taken from ActiveSellPrice when the line is created, or from the held item on
            /// resume, and not refreshed afterwards, so later price changes in the product list do
            /// not alter lines already in the cart.
            /// </summary>
            public double UnitPrice;
            /// <summary>
            /// Stored as double but shown in the cart row through an int cast, so a quantity of 2.5
            /// displays as 2 while the totals still use 2.5.
            /// </summary>
            public double Qty = 1;
            public string ImagePath = "";
            /// <summary>
            /// Line-level discount as a money amount, not a percent; the discount button caps it at
            /// Qty × UnitPrice when it is entered, and the minus button again when Qty drops.
            /// </summary>
            public double Discount;
            /// <summary>
            /// Floors at zero before rounding: Qty 3 × 12.50 with Discount 5 gives 32.50, while a
            /// discount of 50 on the same line gives 0 rather than a negative total.
            /// </summary>
            public double LineTotal => Math.Round(Math.Max(0, Qty * UnitPrice - Discount), 2);
        }

        /// <summary>
        /// Full product list from Database; RefreshTiles filters it in memory by category and
        /// search text, and NewOrder reloads it so each order starts with current prices.
        /// </summary>
        private List<Product>    _allProducts   = new List<Product>();
        private List<Category>   _categories    = new List<Category>();
        private List<Customer>   _allCustomers  = new List<Customer>();
        private List<CartItem>   _cart          = new List<CartItem>();
        /// <summary>
        /// Every image loaded by LoadThumb is added here so Dispose can release it; the same
        /// objects are the values held in _thumbCache.
        /// </summary>
        internal List<Image>     _thumbImages   = new List<Image>(); // disposed with the form
        /// <summary>
        /// Selected category id for tile filtering; null means the all-categories button, whose Tag
        /// is also null.
        /// </summary>
        private int?    _selCatId;
        /// <summary>
        /// Percent, so 15 means 15%; replaced by the stored settings in OnLoad before any totals
        /// are shown.
        /// </summary>
        private double  _taxRate      = 15;
        private bool    _taxEnabled   = true;
        /// <summary>
        /// Order-level money discount applied after item discounts; NewOrder and the clear button
        /// reset it to 0, and ResumeOrder restores it from a held sale.
        /// </summary>
        private double  _discountAmt  = 0;
        private BusinessSettings _biz;

        /// <summary>
        /// Keyed by product id, so every row of the same product shares one loaded image and later
        /// renders skip the file read.
        /// </summary>
        private readonly Dictionary<int, Image> _thumbCache = new Dictionary<int, Image>();

        // ── Controls ──────────────────────────────────────────
        private System.ComponentModel.IContainer components;
        private TextBox         txtSearch;
        private Panel           pnlTop;
        private Panel           pnlBottom;
        private Panel           pnlProd;
        private Panel           pnlCatBar;
        private FlowLayoutPanel flpCats;
        private FlowLayoutPanel flpTiles;
        private Panel           pnlCart;
        private Panel           pnlCartHdr;
        private Panel           pnlCartScroll;
        private Label           lblInvNo;
        private Label           lblCartEmpty;
        private Label           lblHdrName;
        private Label           lblHdrQty;
        private Label           lblHdrPrice;
        private Label           lblHdrTotal;
        private Label           lblSubtotal;
        private Label           lblDiscount;
        private Label           lblAfterDisc;
        private Label           lblTax;
        private Label           lblTotal;
        private TextBox         txtInvNo;
        private ComboBox        cmbCustomer;
        private Button          btnNew;
        private Button          btnPay;
        private Button          btnClear;
        private Button          btnHold;
        private Button          btnResume;
        private Button          btnReturn;
        private Button          btnExit;

        // ── Layout constants ──────────────────────────────────
        private const int TOP_H    = 60;
        /// <summary>
        /// Height of the bottom totals bar; LayoutBottom centres a block of caption and value rows
        /// inside it and pins the pay buttons to its right edge.
        /// </summary>
        private const int BOTTOM_H = 175;
        private const int CAT_H    = 106;
        /// <summary>
        /// Starting width of the left product panel, and the fallback width RefreshTiles uses
        /// before the tile panel reports a real size.
        /// </summary>
        private const int PROD_W   = 560;
        private const int PROD_ROW_H = 52;
        private const int CART_ROW_H = 50;
        private const int CART_HDR_H = 34;
        /// <summary>
        /// Side length of a cart-row thumbnail; BuildCartRow also uses it as the width of the
        /// remove-button column.
        /// </summary>
        private const int THUMB_SZ   = 36;

        // ── Color constants — strong contrast + readable ──────
        // Odd rows: clearly warm/amber so they don't blend with even navy rows
        private static readonly Color _rowEven        = Color.FromArgb(13, 20, 44);
        /// <summary>
        /// BuildCartRow gives rows with an odd index (i % 2 == 1) this amber and even rows the navy
        /// one; the hover pair below follows the same index.
        /// </summary>
        private static readonly Color _rowOdd         = Color.FromArgb(48, 28, 8);   // warm amber, clearly distinct
        private static readonly Color _rowHoverEven   = Color.FromArgb(24, 38, 80);
        private static readonly Color _rowHoverOdd    = Color.FromArgb(75, 44, 12);
        /// <summary>
        /// Four close navy shades for tile backgrounds; MakeTile derives each tile's hover colour
        /// from whichever shade it picks.
        /// </summary>
        private static readonly Color[] _tileColors   =
        {
            Color.FromArgb(22, 40, 82),
            Color.FromArgb(20, 44, 76),
            Color.FromArgb(24, 38, 72),
            Color.FromArgb(18, 42, 80)
        };

        // ══════════════════════════════════════════════════════
        //  BUILD UI
        // ══════════════════════════════════════════════════════
        public RestaurantSalesForm() { InitializeComponent(); Icon = Theme.LoadAppIcon(); BuildUI(); }

        /// <summary>
        /// Sets form-wide defaults only: maximised and sizable, right-to-left with mirrored layout,
        /// and DPI autoscaling from a 96-dpi base. The controls themselves are created afterwards
        /// in BuildUI, which the constructor calls next.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(96f, 96f);
            AutoScaleMode       = AutoScaleMode.Dpi;
            BackColor           = Theme.WindowBg;
            Font                = Theme.FontInput;
            FormBorderStyle     = FormBorderStyle.Sizable;
            WindowState         = FormWindowState.Maximized;
            RightToLeft         = RightToLeft.Yes;
            RightToLeftLayout   = true;
            StartPosition       = FormStartPosition.CenterScreen;
            Text                = "شاشة البيع — مطعم";
            ResumeLayout(false);
        }

        /// <summary>
        /// Builds the four main regions and their children. The order of Controls.Add matters
        /// because WinForms docks the last-added control first. The top and bottom bars therefore
        /// take the full width, the product panel docks left between them, and the cart panel fills
        /// what remains.
        /// </summary>
        private void BuildUI()
        {
            // SuspendLayout prevents partial painting while all panels are being added
            SuspendLayout();
            // ── Top Bar (Dock=Top) ──
            pnlTop = new Panel { BackColor = Color.FromArgb(13, 20, 40), Dock = DockStyle.Top, Height = TOP_H };
            lblInvNo = MakeTopLabel("رقم الطلب:");
            // Read-only because the number comes from NewOrder (highest sale id + 1) or from a resumed
            // held sale, not from typing.
            txtInvNo = new TextBox
            {
                Font = new Font("Tahoma", 13f, FontStyle.Bold),
                BackColor = Color.FromArgb(22, 35, 65), ForeColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle, ReadOnly = true, Width = 120,
                TextAlign = HorizontalAlignment.Center,
                RightToLeft = RightToLeft.No
            };
            var lblCust = MakeTopLabel("العميل:");
            // Editable drop-down whose suggestions come from the bound customer list, so part of a
            // name can be typed; LoadCustomers binds the list in OnLoad.
            cmbCustomer = new ComboBox
            {
                Font = new Font("Tahoma", 10f), BackColor = Color.FromArgb(22, 35, 65), ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat, DropDownStyle = ComboBoxStyle.DropDown,
                AutoCompleteMode = AutoCompleteMode.SuggestAppend, AutoCompleteSource = AutoCompleteSource.ListItems,
                Width = 210, RightToLeft = RightToLeft.Yes
            };
            btnNew    = MakeButton("＋  طلب جديد",  Color.FromArgb(16,185,129), 148);
            btnHold   = MakeButton("⏸  تعليق",      Color.FromArgb(146,64,14),  110);
            btnReturn = MakeButton("↩  إرجاع",      Color.FromArgb(75,85,99),   100);
            btnResume = MakeButton("📋  المعلقة",    Color.FromArgb(30,64,175),  110);
            btnExit   = MakeButton("✕  خروج",       Color.FromArgb(127,29,29),  100);
            // Each top button calls one order action; hold and payment both finish through
            // NewOrder, which clears the cart and renumbers the order.
            btnNew.Click    += (s,e) => NewOrder();
            btnHold.Click   += (s,e) => HoldOrder();
            btnResume.Click += (s,e) => ResumeOrder();
            btnReturn.Click += (s,e) => OpenReturn();
            btnExit.Click   += (s,e) => Close();
            pnlTop.Controls.AddRange(new Control[]{
                lblInvNo, txtInvNo, lblCust, cmbCustomer,
                btnNew, btnHold, btnResume, btnReturn, btnExit });
            // The top bar has no docked children, so every resize must rerun LayoutTop to place
            // the buttons and fields at absolute coordinates.
            pnlTop.Resize += (s,e) => LayoutTop();

            // ── Bottom Bar (Dock=Bottom) ──
            pnlBottom = new Panel { BackColor = Color.FromArgb(10, 16, 36), Dock = DockStyle.Bottom, Height = BOTTOM_H };
            // Each Build method fills its panel with children before the panel itself is added to
            // the form further down.
            BuildBottomBar();

            // ── Product Panel (Dock=Left, width=PROD_W) ──
            pnlProd = new Panel { BackColor = Color.FromArgb(14, 22, 48), Width = PROD_W, Dock = DockStyle.Left };
            BuildProductPanel();

            // ── Cart Panel (Dock=Fill) — added LAST to avoid re-paint ──
            pnlCart = new Panel { BackColor = Color.FromArgb(12, 18, 40), Dock = DockStyle.Fill };
            BuildCartPanel();

            // Add in reverse-dependency order for WinForms DockStyle
            Controls.Add(pnlCart);           // Fill — last so it doesn't cause reflow
            Controls.Add(pnlProd);           // Left
            Controls.Add(pnlBottom);         // Bottom
            Controls.Add(pnlTop);            // Top
            ResumeLayout(false);
        }

        // ── Product Panel ────────────────────────────────────
        private void BuildProductPanel()
        {
            // Category bar
            pnlCatBar = new Panel { BackColor = Color.FromArgb(10,16,36), Dock = DockStyle.Top, Height = CAT_H,
                Padding = new Padding(6,6,6,4), RightToLeft = RightToLeft.Yes };
            // Fills the category bar and wraps buttons onto extra lines, scrolling when they no
            // longer fit in CAT_H.
            flpCats = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.LeftToRight,
                WrapContents = true, AutoScroll = true, BackColor = Color.Transparent,
                RightToLeft = RightToLeft.Yes };
            pnlCatBar.Controls.Add(flpCats);

            // Search bar (Dock=Top inside pnlProd)
            var pnlSearch = new Panel { BackColor = Color.FromArgb(10,16,36), Dock = DockStyle.Top, Height = 42,
                Padding = new Padding(8,6,8,4) };
            // The grey placeholder is real Text, so the focus handlers below swap it in and out
            // and the TextChanged handler has to treat it as an empty search.
            txtSearch = new TextBox
            {
                Font = new Font("Tahoma", 10.5f), BackColor = Color.FromArgb(22,36,70),
                ForeColor = Color.FromArgb(80,110,170), BorderStyle = BorderStyle.FixedSingle,
                Dock = DockStyle.Fill, RightToLeft = RightToLeft.Yes, Text = "بحث عن صنف..."
            };
            txtSearch.GotFocus  += (s,e) => { if (txtSearch.Text=="بحث عن صنف...") { txtSearch.Text=""; txtSearch.ForeColor=Color.White; } };
            txtSearch.LostFocus += (s,e) => { if(string.IsNullOrWhiteSpace(txtSearch.Text)) { txtSearch.Text="بحث عن صنف..."; txtSearch.ForeColor=Color.FromArgb(80,110,170); } };
            // Runs on every keystroke and also when the focus handlers swap the placeholder, so
            // removing the placeholder on focus triggers one refresh with an empty filter.
            txtSearch.TextChanged += (s,e) => {
                _searchText = txtSearch.Text == "بحث عن صنف..." ? "" : txtSearch.Text.Trim();
                RefreshTiles();
            };
            pnlSearch.Controls.Add(txtSearch);

            // Tiles scroll area (Dock=Fill — fills remaining space)
            var pnlTileArea = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.FromArgb(14,22,48),
                RightToLeft = RightToLeft.Yes };
            // Grows and shrinks with its tiles while docked at the top of an AutoScroll panel, so
            // the outer panel scrolls once the tiles are taller than the visible area.
            flpTiles = new FlowLayoutPanel
            {
                Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                FlowDirection = FlowDirection.LeftToRight, WrapContents = true,
                BackColor = Color.Transparent, Padding = new Padding(8),
                RightToLeft = RightToLeft.Yes
            };
            pnlTileArea.Controls.Add(flpTiles);

            // Add in order: Fill first (innermost), then Top panels
            pnlProd.Controls.Add(pnlTileArea);   // Fill
            pnlProd.Controls.Add(pnlSearch);     // Top
            pnlProd.Controls.Add(pnlCatBar);     // Top

            // Recalculate tile widths whenever the panel resizes
            pnlProd.Resize += (s, e) => { if (flpTiles != null) RefreshTiles(); };
        }

        /// <summary>
        /// Trimmed search text, or empty while the placeholder is showing; only RefreshTiles reads
        /// it.
        /// </summary>
        private string _searchText = "";

        // ── Cart Panel ───────────────────────────────────────
        private void BuildCartPanel()
        {
            // Column-controlled header for true alignment with rows
            pnlCartHdr = new Panel { BackColor = Color.FromArgb(14,22,46), Dock = DockStyle.Top, Height = CART_HDR_H,
                RightToLeft = RightToLeft.Yes };
            // Docked at the bottom of the header, under the column labels that LayoutCartHdr
            // places by absolute bounds.
            var accentBot = new Panel { BackColor = Color.FromArgb(190,90,15), Dock = DockStyle.Bottom, Height = 2 };
            pnlCartHdr.Controls.Add(accentBot);

            // Headers are placed via LayoutCartHdr
            lblHdrName  = MakeHdrLbl("الصنف");
            lblHdrQty   = MakeHdrLbl("الكمية");
            lblHdrPrice = MakeHdrLbl("السعر");
            lblHdrTotal = MakeHdrLbl("الإجمالي");
            // Held only in a local variable, so LayoutCartHdr finds this label again by its text.
            var lblHdrDisc = MakeHdrLbl("خصم");
            pnlCartHdr.Controls.AddRange(new Control[]{ lblHdrName, lblHdrQty, lblHdrPrice, lblHdrDisc, lblHdrTotal });
            // Column widths depend on the header width, so they are recomputed on every header
            // resize.
            pnlCartHdr.Resize += (s,e) => LayoutCartHdr();

            // Scrollable row area fills remaining space
            // NOTE: pnlCartScroll is NOT used for arranging — RenderCart() uses absolute coords
            pnlCartScroll = new Panel { BackColor = Color.FromArgb(10,16,38), Dock = DockStyle.Fill,
                AutoScroll = true, RightToLeft = RightToLeft.Yes };
            // Shown when the cart is empty; RenderCart removes all children on each render and
            // adds this label back only when _cart has no items.
            lblCartEmpty = new Label
            {
                Text = "السلة فارغة\nاضغط على صنف لإضافته", Font = new Font("Tahoma", 13f),
                ForeColor = Color.FromArgb(45,70,120), BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleCenter, Dock = DockStyle.Fill,
                RightToLeft = RightToLeft.Yes
            };
            pnlCartScroll.Controls.Add(lblCartEmpty); // Fill as children; RenderCart() adds rows at absolute positions
            // Add Fill panel FIRST so it's z-last; then Top header
            pnlCart.Controls.Add(pnlCartScroll);
            pnlCart.Controls.Add(pnlCartHdr);
        }

        // ── Bottom bar (static controls) ──────────────────────
        private void BuildBottomBar()
        {
            // These are the VALUE labels only (fixed size)
            // The key labels are positioned in LayoutBottom
            lblSubtotal  = MakeTotVal(13f, Color.FromArgb(210, 225, 255));
            lblDiscount  = MakeTotVal(13f, Color.FromArgb(250, 185,  55));
            lblAfterDisc = MakeTotVal(13f, Color.FromArgb(180, 210, 255));
            lblTax       = MakeTotVal(13f, Color.FromArgb(160, 190, 240));
            lblTotal     = MakeTotVal(22f, Color.FromArgb(80, 215, 145));

            btnPay   = MakeButton("💳  دفع", Color.FromArgb(37,99,235), 150);
            btnPay.Font = new Font("Tahoma", 12f, FontStyle.Bold);
            // Taller than the clear button; LayoutBottom stacks the clear button 6 pixels below
            // whatever height this ends up with.
            btnPay.Height = 52;
            btnClear = MakeButton("🗑  تفريغ", Color.FromArgb(90, 20, 20), 150);
            btnClear.Font = new Font("Tahoma", 10f);
            btnClear.Height = 34;
            btnPay.Click   += BtnPay_Click;
            // Clearing also resets the order-level discount, then re-renders, which brings back
            // the empty label and zero totals.
            btnClear.Click += (s,e) => { _cart.Clear(); _discountAmt = 0; RenderCart(); };

            // Key labels are added here and found by their text in LayoutBottom
            pnlBottom.Controls.AddRange(new Control[]{
                MakeTotLbl("المجموع الفرعي:"), lblSubtotal,
                MakeTotLbl("الخصم:"),          lblDiscount,
                MakeTotLbl("بعد الخصم:"),       lblAfterDisc,
                MakeTotLbl("الضريبة:"),          lblTax,
                MakeTotLbl("الإجمالي:"),          lblTotal,
                btnPay, btnClear
            });
            // LayoutBottom is called on pnlBottom.Resize AND from OnResize()
            pnlBottom.Resize += (s,e) => LayoutBottom();
        }

        // ══════════════════════════════════════════════════════
        //  LAYOUT — all positions calculated at runtime
        // ══════════════════════════════════════════════════════

        // ── Top Bar (right→left): exit · new · hold · resume · return · invNo · customer
        private void LayoutTop()
        {
            // pnlTop.Resize can fire while BuildUI is still creating controls, so layout waits
            // until btnNew exists.
            if (btnNew == null) return;
            int W  = pnlTop.ClientSize.Width;
            // Uses CART_HDR_H (34) as the band height for the controls: on a 60-pixel bar, Y = (60
            // − 34) / 2 = 13, and H reuses that value as the top of the 36-pixel buttons.
            int Y  = (pnlTop.ClientSize.Height - CART_HDR_H) / 2;
            int H  = Y;

            // Action buttons (RTL right→left)
            int x = W - 16; // right padding
            // Places buttons from the right edge leftwards with 8-pixel gaps. On a 1366-pixel bar
            // x starts at 1350, so the 148-pixel new-order button lands at 1202, hold at 1084,
            // resume at 966 and return at 858.
            x -= btnNew.Width;    btnNew.SetBounds(x, H, btnNew.Width, 36);
            x -= 8 + btnHold.Width;   btnHold.SetBounds(x, H, btnHold.Width, 36);
            x -= 8 + btnResume.Width; btnResume.SetBounds(x, H, btnResume.Width, 36);
            x -= 8 + btnReturn.Width; btnReturn.SetBounds(x, H, btnReturn.Width, 36);

            // Gap before customer section
            x -= 20;
            // Customer combo
            int custLblW = 68;
            x -= custLblW;
            // The customer caption has no field and is found by exact text; if the caption set in
            // BuildUI differs from this string, the label is not placed.
            var lblCust = pnlTop.Controls.OfType<Label>().FirstOrDefault(l => l.Text == "العميل:");
            lblCust?.SetBounds(x, Y + 8, custLblW, 20);
            // Continuing the 1366-pixel example, x is 838 after the 20-pixel gap, the caption sits
            // at 770 and the 210-pixel combo at 554.
            x -= 6 + cmbCustomer.Width;
            cmbCustomer.SetBounds(x, Y + 2, cmbCustomer.Width, 32);

            // Gap before invoice
            x -= 20;
            // The invoice caption is 80 wide; in the same example it lands at 454 and the
            // 120-pixel number box at 328.
            x -= 80;
            lblInvNo.SetBounds(x, Y + 8, 80, 20);
            x -= 6 + txtInvNo.Width;
            txtInvNo.SetBounds(x, Y + 2, txtInvNo.Width, 32);

            // Exit on far left
            btnExit.SetBounds(12, H, btnExit.Width, 36);
        }

        // ── Cart header column positions ──
        private void LayoutCartHdr()
        {
            // Places the headers from the left edge in the order total, price, discount, quantity
            // and name, as BuildCartRow places its columns, using fixed widths; the name column
            // takes the remainder but never less than 60.
            int W = pnlCartHdr.ClientSize.Width;
            int H = pnlCartHdr.ClientSize.Height;

            int uW  = 110; // الإجمالي (leftmost green)
            int dW  = 80;  // خصم
            int pW  = 110; // السعر
            int qW  = 130; // الكمية
            int thmW= 46;  // icon width
            // For an 800-pixel header the name column gets 800 − 110 − 80 − 110 − 130 − 46 = 324;
            // the 46 is the thumbnail column, which has no header label.
            int nameW = Math.Max(60, W - uW - dW - pW - qW - thmW);

            int x = 0;
            // x accumulates each column's width, so the next label starts where the previous one
            // ended.
            lblHdrTotal.SetBounds(x, 0, uW, H); x += uW;
            lblHdrPrice.SetBounds(x, 0, pW, H); x += pW;
            // discount header has no field — find it by its text
            pnlCartHdr.Controls.OfType<Label>()
                .FirstOrDefault(l => l.Text == "خصم")
                ?.SetBounds(x, 0, dW, H); x += dW;
            lblHdrQty.SetBounds(x, 0, qW, H);   x += qW;
            lblHdrName.SetBounds(x, 0, nameW, H);
        }

        // ── Bottom Bar: totals on left, payment buttons on right ──
        private void LayoutBottom()
        {
            // Resize events can reach this method before the totals labels exist, so it returns
            // until BuildBottomBar has run.
            if (lblSubtotal == null || pnlBottom == null) return;
            int W = pnlBottom.ClientSize.Width;
            int H = pnlBottom.ClientSize.Height;

            // ── Payment buttons — right side ──
            int rightX = W - 18;
            // The pay button is centred vertically and lifted 10 pixels. With a 175-pixel bar and
            // a 52-pixel button its top is (175 − 52) / 2 − 10 = 51, and the clear button follows
            // at 51 + 52 + 6 = 109.
            btnPay.SetBounds(rightX - btnPay.Width, (H - btnPay.Height) / 2 - 10, btnPay.Width, btnPay.Height);
            btnClear.SetBounds(rightX - btnClear.Width, btnPay.Bottom + 6, btnClear.Width, btnClear.Height);

            // ── Dynamic key-value rows on left side ──
            int leftX = 18;
            int kW = 130;   // key column width
            int vW = 190;   // value column width
            int gap = 8;    // gap between key and value
            int valX = leftX + kW + gap;

            // 4 normal rows + 1 separator + 1 big total row
            int[] rowH  = { 26, 26, 26, 26 };   // normal rows height
            int sepH    = 6;
            int totH    = 40;

            // Four 26-pixel rows, 18 pixels of spacing between them, the separator and the
            // 40-pixel total row add up to 168. In a 175-pixel bar (175 − 168) / 2 = 3, which
            // Math.Max raises to 6.
            int totalBlockH = rowH.Sum() + 18 + sepH + totH;
            int startY      = Math.Max(6, (H - totalBlockH) / 2);

            // The tax key has no colon, so it still matches after UpdateTotals rewrites that
            // caption with the rate in brackets.
            string[] keys = { "المجموع الفرعي:", "الخصم:", "بعد الخصم:", "الضريبة" };
            Label[]  vals = { lblSubtotal, lblDiscount, lblAfterDisc, lblTax };

            // Captions are matched by the start of their text against this snapshot of the bar's
            // labels; the value labels are reached through the vals array instead.
            var existingLabels = pnlBottom.Controls.OfType<Label>().ToArray();
            int y = startY;
            for (int i = 0; i < 4; i++)
            {
                vals[i]?.SetBounds(leftX, y, kW, rowH[i]);
                vals[i].TextAlign = ContentAlignment.MiddleLeft;
                existingLabels.FirstOrDefault(l => l.Text.StartsWith(keys[i]))
                    ?.SetBounds(valX, y, vW, rowH[i]);
                // Each row advances by its height plus 6, so rows start at 6, 38, 70 and 102 in
                // the 175-pixel example.
                y += rowH[i] + 6;
            }
            // Separator line
            var sep = pnlBottom.Controls.OfType<Panel>().FirstOrDefault();
            // No other Panel is a child of the bottom bar, so the first Panel found is the
            // separator created on an earlier call; the first call creates and adds it, and later
            // calls only move it.
            if (sep == null)
            {
                sep = new Panel();
                sep.BackColor = Color.FromArgb(40,65,110);
            }
            if (!pnlBottom.Controls.Contains(sep)) pnlBottom.Controls.Add(sep);
            // One pixel high, spanning both columns plus the extra 20 pixels the total row is
            // widened by.
            sep.SetBounds(leftX, y, kW + 20 + gap + vW, 1);
            y += sepH;

            // Total row
            lblTotal?.SetBounds(leftX, y, kW + 20, totH);
            // Prefix match, so the total caption is found whatever punctuation follows the word.
            existingLabels
                .FirstOrDefault(l => l.Text.StartsWith("الإجمالي"))
                ?.SetBounds(leftX + kW + 20 + gap, y, vW, totH);
        }

        // ══════════════════════════════════════════════════════
        //  DATA LOADING
        // ══════════════════════════════════════════════════════
        protected override void OnLoad(EventArgs e)
        {
            // Settings load first because the first totals need the tax rate and flag. Customers
            // are bound before NewOrder selects index 0, and LoadData builds the categories and
            // tiles before NewOrder reloads products and resets the cart.
            base.OnLoad(e);
            _biz       = Database.LoadSettings();
            _taxRate   = _biz.TaxRate;
            _taxEnabled = _biz.TaxEnabled;
            LoadCustomers();
            LoadData();
            NewOrder();
            LayoutTop(); // position top-bar controls after form is fully loaded
        }

        private void LoadCustomers()
        {
            _allCustomers.Clear();
            // A cash customer with Id 0 always heads the list, and Id 0 later becomes a null
            // CustomerId on the saved sale. A database customer with the same name, compared
            // ignoring case, is skipped so that it does not appear twice.
            _allCustomers.Add(new Customer { Id = 0, Name = "عميل نقدي" });
            foreach (var cu in Database.ListCustomers())
                if (!string.Equals(cu.Name, "عميل نقدي", StringComparison.OrdinalIgnoreCase))
                    _allCustomers.Add(cu);
            // Setting the data source to null first makes the combo rebind, even when the same
            // list instance is assigned again on a later reload.
            cmbCustomer.DataSource    = null;
            cmbCustomer.DataSource    = _allCustomers;
            cmbCustomer.DisplayMember = "Name";
            cmbCustomer.ValueMember   = "Id";
        }

        private void LoadData()
        {
            // Replaces both lists wholesale; the category buttons are rebuilt from scratch, so a
            // deleted category disappears.
            _allProducts = Database.ListProducts();
            _categories  = Database.ListCategories();
            BuildCategoryBtns();
            RefreshTiles();
        }

        private void BuildCategoryBtns()
        {
            flpCats.Controls.Clear();
            // The all button carries a null Tag, which becomes a null _selCatId and means no
            // category filter.
            AddCatBtn("الكل", null, active: true);
            foreach (var c in _categories) AddCatBtn(c.Name, c.Id, active: false);
        }

        private void AddCatBtn(string text, int? catId, bool active)
        {
            var btn = new Button
            {
                Text      = text,
                Font      = new Font("Tahoma", 9.5f, active ? FontStyle.Bold : FontStyle.Regular),
                FlatStyle = FlatStyle.Flat,
                Height    = 34,
                AutoSize  = true,
                MinimumSize = new Size(64, 34),
                Margin    = new Padding(3, 3, 3, 3),
                Cursor    = Cursors.Hand,
                BackColor = active ? Color.FromArgb(37,99,235) : Color.FromArgb(22,36,72),
                ForeColor = Color.White,
                Tag       = catId,
                RightToLeft = RightToLeft.Yes
            };
            btn.FlatAppearance.BorderSize  = 1;
            btn.FlatAppearance.BorderColor = Color.FromArgb(45,75,140);
            btn.Click += (s,e) =>
            {
                // Reads the id from the clicked button's Tag, which holds the same catId the
                // button was built with.
                _selCatId = btn.Tag as int?;
                foreach (var b in flpCats.Controls.OfType<Button>())
                {
                    // Compares every button's Tag with the new selection, so only the matching
                    // button turns blue and bold; a null Tag equals a null selection, which lights
                    // the all button.
                    bool a = b.Tag as int? == _selCatId;
                    b.BackColor = a ? Color.FromArgb(37,99,235) : Color.FromArgb(22,36,72);
                    var old = b.Font;
                    b.Font = new Font("Tahoma", 9.5f, a ? FontStyle.Bold : FontStyle.Regular);
                    old.Dispose();
                }
                RefreshTiles();
            };
            flpCats.Controls.Add(btn);
        }

        // ── Product Tiles ─────────────────────────────────────
        private void RefreshTiles()
        {
            // Resize and search events can arrive before the tile panel exists.
            if (flpTiles == null) return;
            flpTiles.SuspendLayout();
            // Tiles are rebuilt from scratch on every call, so their click and hover closures
            // always refer to the current Product objects; the old ones are disposed first.
            DisposeChildren(flpTiles);
            flpTiles.Controls.Clear();
            var prods = _selCatId == null ? _allProducts
                : _allProducts.Where(p => p.CategoryId == _selCatId).ToList();
            // Search narrows the category result. A product matches when its name contains the
            // text, ignoring case, or when its barcode equals the text exactly, so a scanned
            // barcode finds its own product.
            if (!string.IsNullOrEmpty(_searchText))
                prods = prods.Where(p =>
                    p.Name.IndexOf(_searchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    (!string.IsNullOrEmpty(p.Barcode) && p.Barcode == _searchText)).ToList();

            // Compute tile width based on actual panel width (fall back to PROD_W)
            int panelW3 = flpTiles.ClientSize.Width > 30
                ? flpTiles.ClientSize.Width
                : (pnlProd != null && pnlProd.ClientSize.Width > 30 ? pnlProd.ClientSize.Width : PROD_W);
            int usableW = panelW3 - 30; // padding + scrollbar
            // With a 560-pixel panel, usableW is 530 and each tile is 176 wide; below 270 pixels
            // the 80-pixel minimum takes over and three tiles no longer fit across.
            int tileW   = Math.Max(80, usableW / 3); // exactly 3 per row

            foreach (var p in prods)
                flpTiles.Controls.Add(MakeTile(p, tileW));
            flpTiles.ResumeLayout(true);
        }

        private Panel MakeTile(Product p, int tileW = 130)
        {
            // Colour index is the name's hash modulo the four tile colours, so within one run the
            // same name always maps to the same colour.
            int ci = Math.Abs(p.Name.GetHashCode()) % _tileColors.Length;
            const int tileH = 100;
            var tile = new Panel
            {
                Size = new Size(tileW, tileH),
                Margin = new Padding(5),
                BackColor = _tileColors[ci],
                Cursor = Cursors.Hand,
                Tag = p,
                RightToLeft = RightToLeft.Yes
            };
            var lblName = new Label
            {
                Text      = p.Name,
                Font      = new Font("Tahoma", 9.5f, FontStyle.Regular),
                ForeColor = Color.White,
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleRight,
                AutoEllipsis = true,
                RightToLeft = RightToLeft.Yes,
                Bounds    = new Rectangle(4, 8, tileW - 8, 64),
                Padding   = new Padding(0,0,4,0)
            };
            // Shows the product's active selling price, the same value AddToCart stores as the
            // line's unit price.
            var lblPrice = new Label
            {
                Text      = p.ActiveSellPrice().ToString("N2"),
                Font      = new Font("Tahoma", 11f, FontStyle.Bold),
                ForeColor = Color.FromArgb(75,210,145),
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleCenter,
                Bounds    = new Rectangle(0, 68, tileW, 28)
            };
            var accentLine = new Panel
            {
                BackColor = Color.FromArgb(37,80,170),
                Bounds = new Rectangle(0, tileH - 3, tileW, 3)
            };

            // Hover uses direct color value — NO RenderCart() call
            var bgNorm  = _tileColors[ci];
            // Lightens the base colour by 25 on red and green and by 35 on blue, capped at 255:
            // (22, 40, 82) becomes (47, 65, 117).
            var bgHover = Color.FromArgb(
                Math.Min(bgNorm.R + 25, 255),
                Math.Min(bgNorm.G + 25, 255),
                Math.Min(bgNorm.B + 35, 255));
            EventHandler enter = (s, e) => tile.BackColor = bgHover;
            EventHandler leave = (s, e) => tile.BackColor = bgNorm;
            tile.MouseEnter += enter; tile.MouseLeave += leave;
            // The labels cover most of the tile and receive their own mouse events, so hover and
            // click are wired to them as well as to the tile.
            foreach (Control c in new Control[]{ lblName, lblPrice })
            { c.MouseEnter += enter; c.MouseLeave += leave; }

            EventHandler click = (s,e) => AddToCart(p);
            tile.Click += click; lblName.Click += click; lblPrice.Click += click;
            tile.Controls.AddRange(new Control[]{ lblName, lblPrice, accentLine });

            return tile;
        }

        // ── List Row method ──────────────────────────────────
        private Panel BuildProductRow(Product p, int w, bool alt)
        {
            // Lays out a list-style product row from the left: the add button at 2–40, the price
            // from 42 to 132, then the name from 132. A 400-pixel row gives the name 400 − 42 − 90
            // − 4 = 264 pixels, never less than 60.
            const int rowH  = PROD_ROW_H;
            const int addW  = 42;
            const int priceW= 90;
            int nameW = Math.Max(60, w - addW - priceW - 4);

            var row = new Panel
            {
                Height    = rowH,
                BackColor = alt ? Color.FromArgb(16,25,54) : Color.FromArgb(20,32,64),
                Cursor    = Cursors.Hand,
                Tag       = p
            };

            var accent = new Panel { BackColor = Color.FromArgb(37,80,170), Bounds = new Rectangle(0,0,3,rowH) };

            var lblName = new Label
            {
                Text      = p.Name,
                Font      = new Font("Tahoma", 10.5f),
                ForeColor = Color.White,
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleRight,
                AutoEllipsis = true,
                RightToLeft = RightToLeft.Yes,
                Bounds    = new Rectangle(addW + priceW, 0, nameW - 4, rowH),
                Padding   = new Padding(0,0,8,0)
            };
            // When the product has a category, the name moves to the upper 26 pixels and the
            // category name is drawn under it at y 30; clicking either one adds the product.
            if (!string.IsNullOrEmpty(p.CategoryName))
            {
                lblName.Bounds = new Rectangle(addW + priceW, 4, nameW-4, 26);
                lblName.Font   = new Font("Tahoma", 10.5f);
                var lblCat = new Label
                {
                    Text=p.CategoryName,
                    Font=new Font("Tahoma",7.5f), ForeColor=Color.FromArgb(90,120,180), BackColor=Color.Transparent,
                    TextAlign=ContentAlignment.MiddleRight, RightToLeft=RightToLeft.Yes,
                    Bounds=new Rectangle(addW+priceW, 30, nameW-4, 18), Padding=new Padding(0,0,8,0)
                };
                row.Controls.Add(lblCat);
                lblCat.Click += (s,e) => AddToCart(p);
            }

            var lblPrice = new Label
            {
                Text      = p.ActiveSellPrice().ToString("N2"),
                Font      = new Font("Tahoma", 10f, FontStyle.Bold),
                ForeColor = Color.FromArgb(75,210,145),
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleCenter,
                Bounds    = new Rectangle(addW, 0, priceW, rowH)
            };

            var btnAdd = new Button
            {
                Text      = "＋", Font = new Font("Tahoma",13f,FontStyle.Bold),
                FlatStyle = FlatStyle.Flat, ForeColor = Color.White,
                BackColor = Color.FromArgb(30,58,138), Cursor = Cursors.Hand,
                Bounds    = new Rectangle(2, 8, 38, 36)
            };
            btnAdd.FlatAppearance.BorderSize  = 0;
            btnAdd.FlatAppearance.MouseOverBackColor = Color.FromArgb(37,99,235);

            var accentBottom = new Panel { BackColor=Color.FromArgb(25,40,78), Bounds=new Rectangle(0,rowH-1,w,1) };

            // Hover effect for row — uses closure variables (no RenderCart call)
            EventHandler rowEnter = (s, e) => row.BackColor = Color.FromArgb(32, 52, 98);
            // Restores the alternating background chosen by alt after the hover handler overwrote
            // it.
            EventHandler rowLeave = (s, e) => row.BackColor = alt ? Color.FromArgb(16,25,54) : Color.FromArgb(20,32,64);
            row.MouseEnter += rowEnter;
            row.MouseLeave += rowLeave;
            foreach (Control c in new Control[]{ lblName, lblPrice, accent, accentBottom })
            { c.MouseEnter += rowEnter; c.MouseLeave += rowLeave; }

            EventHandler rowClick = (s,e) => AddToCart(p);
            // The row, its labels and the plus button all call AddToCart with the same product, so
            // clicking anywhere on the row adds it once.
            row.Click += rowClick; lblName.Click += rowClick; lblPrice.Click += rowClick; btnAdd.Click += rowClick;

            row.Controls.AddRange(new Control[]{ accentBottom, accent, lblName, lblPrice, btnAdd });
            return row;
        }

        // ══════════════════════════════════════════════════════
        //  CART — API
        // ══════════════════════════════════════════════════════
        private void AddToCart(Product p)
        {
            // Lines are merged by product id: a second click raises the existing line's quantity
            // by one and keeps its original unit price and discount.
            var ex = _cart.FirstOrDefault(c => c.ProductId == p.Id);
            if (ex != null) ex.Qty++;
            else _cart.Add(new CartItem { ProductId=p.Id, ProductName=p.Name,
                UnitPrice=p.ActiveSellPrice(), ImagePath=p.ImagePath??"" });
            // Every add re-renders the whole cart and recalculates the totals, then plays the
            // system beep.
            RenderCart();
            System.Media.SystemSounds.Beep.Play();
        }

        private void RenderCart()
        {
            // The clear and resize paths can call this before the cart panel is built.
            if (pnlCartScroll == null) return;
            pnlCartScroll.SuspendLayout();
            // All rows are rebuilt on each change and the old ones disposed; the Controls.Clear
            // also removes the empty label, which is added back below only when the cart is empty.
            DisposeChildren(pnlCartScroll, lblCartEmpty);
            pnlCartScroll.Controls.Clear();

            if (_cart.Count == 0)
            {
                pnlCartScroll.Controls.Add(lblCartEmpty);
                UpdateTotals();
                pnlCartScroll.ResumeLayout(true);
                return;
            }

            // Width is kept at least 1, so the row column arithmetic never sees a zero or negative
            // width before the first layout.
            int panelW = Math.Max(1, pnlCartScroll.ClientSize.Width);
            int y = 4;
            for (int i = 0; i < _cart.Count; i++)
            {
                // Rows sit at absolute positions 52 pixels apart (50 high plus a 2-pixel gap), at
                // y = 4, 56, 108 and so on, and rows with an odd index get the amber colours.
                var row = BuildCartRow(_cart[i], panelW, i % 2 == 1);
                row.Location = new Point(0, y);
                row.Width    = panelW;
                pnlCartScroll.Controls.Add(row);
                y += CART_ROW_H + 2;
            }
            pnlCartScroll.ResumeLayout(true);
            // Totals are updated from the same _cart that was just drawn, so the rows and the
            // bottom bar always agree.
            UpdateTotals();
        }

        /// <summary>
        /// Arabic RTL cart row — columns:
        /// [total][price][disc][qty-ctrl][thumb][name][remove]
        /// </summary>
        private Panel BuildCartRow(CartItem item, int w, bool alt)
        {
            // Columns run from the left: total 0–110, price 110–220, discount 220–300, quantity
            // 300–430, thumbnail 430–476, then the name, and finally the remove button.
            const int thumbColW = 46; // thumb column width
            const int totalW  = 110; // fixed width — rightmost column
            const int discW   = 80;  // fixed width
            const int priceW  = 110; // fixed width
            const int qtyW    = 130; // fixed width
            const int removeW = THUMB_SZ;   // remove button column

            // With w = 800 the name gets 800 − 46 − 110 − 80 − 110 − 130 − 36 = 288 pixels, and
            // the remove button starts at 430 + 46 + 288 + 3 = 767.
            int nameW = Math.Max(60, w - thumbColW - totalW - discW - priceW - qtyW - removeW);

            Color rowBg    = alt ? _rowOdd : _rowEven;
            Color rowHover = alt ? _rowHoverOdd : _rowHoverEven;

            // RightToLeft here only affects text direction; every child is placed by explicit
            // Bounds measured from the left.
            var row = new Panel { Height = CART_ROW_H, BackColor = rowBg,
                RightToLeft = RightToLeft.Yes };

            // ── TOTAL (fixed 110px) ──
            int xTotal = 0;
            var lblTotal = new Label
            {
                Text      = item.LineTotal.ToString("N2"),
                Font      = new Font("Tahoma", 10f, FontStyle.Bold),
                ForeColor = Color.FromArgb(80,215,145), BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleCenter,
                Bounds    = new Rectangle(xTotal, 0, totalW, CART_ROW_H)
            };
            xTotal += totalW;

            // ── PRICE (fixed 110px) ──
            var lblPrice = new Label
            {
                Text      = item.UnitPrice.ToString("N2"),
                Font      = new Font("Tahoma", 9.5f),
                ForeColor = Color.FromArgb(160,185,230), BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleCenter,
                Bounds    = new Rectangle(xTotal, 0, priceW, CART_ROW_H)
            };
            xTotal += priceW;

            // ── DISCOUNT (fixed 80px) ──
            var btnDisc = new Button
            {
                Text      = item.Discount > 0 ? "−" + item.Discount.ToString("N2") : "—",
                Font      = new Font("Tahoma", item.Discount > 0 ? 9f : 10f,
                                     item.Discount > 0 ? FontStyle.Bold : FontStyle.Regular),
                FlatStyle = FlatStyle.Flat,
                ForeColor = item.Discount > 0
                            ? Color.FromArgb(250,185,55) : Color.FromArgb(60,90,140),
                BackColor = Color.Transparent, Cursor = Cursors.Hand,
                Bounds    = new Rectangle(xTotal+2, 11, discW-4, 28)
            };
            btnDisc.FlatAppearance.BorderSize  = 1;
            btnDisc.FlatAppearance.BorderColor = item.Discount > 0
                ? Color.FromArgb(180,120,30) : Color.FromArgb(35,55,100);
            // Opens an input dialog prefilled with the current discount. An empty answer leaves
            // the discount unchanged, and a negative or unparsable one is ignored. A valid value
            // is capped at the line's gross amount, so for 2 × 10.00 an entry of 25 becomes 20.
            // Parsing uses the current culture's number format.
            btnDisc.Click += (s,e) => {
                string v = Theme.ShowInputDialog(
                    this,
                    $"خصم على: {item.ProductName}\nالسعر: {item.UnitPrice:N2}  ×  {item.Qty}",
                    "خصم الصنف",
                    item.Discount > 0 ? item.Discount.ToString("N2") : "");
                if (string.IsNullOrWhiteSpace(v)) return;
                if (double.TryParse(v, out double d) && d >= 0)
                {
                    item.Discount = Math.Min(d, item.Qty * item.UnitPrice);
                    RenderCart();
                }
            };
            xTotal += discW; // xTotal now = totalW+priceW+discW

            // ── QTY control [−][qty][+] (fixed 130px) ──
            int qBtnW2 = 30, qEdW = qtyW - qBtnW2*2 - 4;
            // The quantity block is [−][value][+] inside 130 pixels, so the value is 130 − 2 × 30
            // − 4 = 66 wide. With xTotal at 300, the minus button sits at 302, the value at 332
            // and the plus button at 398, ending at 428.
            int qY = 11;
            int qx = xTotal + 2;
            var btnM = MakeQtyBtn("−", qx, qY);
            var lblQty = new Label
            {
                Text      = ((int)item.Qty).ToString(),
                Font      = new Font("Tahoma", 11f, FontStyle.Bold),
                ForeColor = Color.White, BackColor = Color.FromArgb(28,46,88),
                TextAlign = ContentAlignment.MiddleCenter,
                Bounds    = new Rectangle(qx + qBtnW2, qY, qEdW, 28)
            };
            var btnP = MakeQtyBtn("＋", qx + qBtnW2 + qEdW, qY);
            xTotal += qtyW;

            // ── NAME (takes remaining width) ──
            var lblName = new Label
            {
                Text      = item.ProductName,
                Font      = new Font("Tahoma", 10.5f),
                ForeColor = Color.White, BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleRight,
                AutoEllipsis = true, RightToLeft = RightToLeft.Yes,
                Bounds    = new Rectangle(xTotal + thumbColW, 0, nameW, CART_ROW_H),
                Padding   = new Padding(0,0,6,0)
            };

            // ── THUMB (36px, centered in its 46px column) ──
            var pic = new PictureBox
            {
                Size = new Size(THUMB_SZ, THUMB_SZ),
                Location = new Point(xTotal + (thumbColW - THUMB_SZ)/2, 7),
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = Color.FromArgb(28,45,80)
            };
            // LoadThumb either sets an image or attaches a paint handler for a placeholder; the
            // box sits at 430 + (46 − 36) / 2 = 435, centred in its column.
            LoadThumb(item, pic);
            // Replaces the initializer's background with one that matches the row's colour family.
            pic.BackColor = alt ? Color.FromArgb(62, 38, 14) : Color.FromArgb(22, 35, 72);
            xTotal += thumbColW + nameW; // xTotal = totalW+priceW+discW+qtyW+thumbColW+nameW

            // ── REMOVE ──
            var btnX2 = new Button
            {
                Text      = "✕", Font = new Font("Tahoma", 9f, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat, ForeColor = Color.FromArgb(239,68,68),
                BackColor = Color.Transparent, Cursor = Cursors.Hand,
                Bounds    = new Rectangle(xTotal + 3, qY, THUMB_SZ - 4, 28)
            };
            btnX2.FlatAppearance.BorderSize = 0;

            var botLine = new Panel
            {
                BackColor = alt ? Color.FromArgb(75,45,15) : Color.FromArgb(22,36,72),
                Bounds = new Rectangle(0, CART_ROW_H - 1, w, 1)
            };
            var accentLeft = new Panel
            {
                BackColor = alt ? Color.FromArgb(200,100,20) : Color.FromArgb(37,80,170),
                Bounds = new Rectangle(0, 0, 3, CART_ROW_H)
            };

            // Hover — direct color values, NO RenderCart() call
            EventHandler rEnter = (s, e) => row.BackColor = rowHover;
            EventHandler rLeave = (s, e) => row.BackColor = rowBg;
            row.MouseEnter += rEnter; row.MouseLeave += rLeave;
            // Wire hover to the visible sub-controls
            foreach (Control c in new Control[]{ lblName, lblTotal, lblPrice, lblQty, botLine, accentLeft })
            { c.MouseEnter += rEnter; c.MouseLeave += rLeave; }

            // At quantity 1 the minus button removes the line instead of going to zero; above 1 it
            // subtracts one and caps the discount at the smaller gross amount. A quantity between 0
            // and 1 also takes the remove branch.
            btnM.Click  += (s,e) => { if (item.Qty > 1) { item.Qty--;
                item.Discount = Math.Min(item.Discount, item.Qty * item.UnitPrice); RenderCart(); } else RemoveItem(item); };
            // Each quantity change rebuilds every row, so this row and its closures are discarded
            // and the new row captures the same CartItem.
            btnP.Click  += (s,e) => { item.Qty++; RenderCart(); };
            btnX2.Click += (s,e) => RemoveItem(item);

            row.Controls.AddRange(new Control[]{
                lblTotal, btnDisc, lblPrice, btnM, lblQty, btnP,
                lblName, pic, btnX2, botLine, accentLeft });
            return row;
        }

        /// <summary>
        /// Finds a thumbnail in three steps: the cached image for the product id, then the image
        /// file read through a stream and cached, then a painted placeholder. Any exception while
        /// reading, such as an unreadable or non-image file, is swallowed and falls through to the
        /// placeholder. A failed load is not cached, so the file is tried again on the next render.
        /// </summary>
        private void LoadThumb(CartItem item, PictureBox pic)
        {
            // Cache hit — instant
            if (_thumbCache.TryGetValue(item.ProductId, out var cached))
            {
                pic.Image = cached;
                return;
            }
            // Load file if exists
            if (!string.IsNullOrEmpty(item.ImagePath) && File.Exists(item.ImagePath))
            {
                try
                {
                    using (var fs = new FileStream(item.ImagePath, FileMode.Open, FileAccess.Read))
                    {
                        // A copy, as an image read from a stream needs that stream for as long
                        // as it lives.
                        Image img;
                        using (var src = Image.FromStream(fs)) img = new Bitmap(src);
                        _thumbCache[item.ProductId] = img;
                        _thumbImages.Add(img);   // dispose when form closes
                        pic.Image = img;
                    }
                    return;
                }
                catch {}
            }
            // Draw placeholder
            pic.Paint += (s, e) => DrawThumbPlaceholder(e.Graphics, pic.ClientRectangle, item.ProductName);
        }

        /// <summary>
        /// Draws relative to the rectangle's centre: for a 36 × 36 box the centre is (18, 16) and
        /// the cup spans x 10 to 26, with the first character of the name written at the lower
        /// left.
        /// </summary>
        private static void DrawThumbPlaceholder(Graphics g, Rectangle r, string name)
        {
            using (var br = new LinearGradientBrush(r, Color.FromArgb(30,55,110),
                       Color.FromArgb(20,35,75), LinearGradientMode.ForwardDiagonal))
                g.FillRectangle(br, r);
            int cx2 = r.Width/2, cy2 = r.Height/2 - 2;
            using (var pen = new Pen(Color.FromArgb(100,160,240), 1.5f))
            {
                g.DrawLine(pen, cx2-4, cy2-10, cx2-3, cy2-14);   // steam
                g.DrawLine(pen, cx2+2, cy2-10, cx2+3, cy2-14);
                g.DrawPolygon(pen, new[]{ new PointF(cx2-8,cy2-8), new PointF(cx2+8,cy2-8),
                                          new PointF(cx2+6,cy2+7), new PointF(cx2-6,cy2+7) });
                g.DrawEllipse(pen, cx2-10, cy2+6, 20, 5);        // saucer
                g.DrawArc(pen, cx2+7, cy2-4, 7, 8, -90, 180);    // handle
            }
            // Only the first character is drawn; a null or empty name skips the text.
            if (!string.IsNullOrEmpty(name))
            {
                string ch = name.Substring(0,1);
                using (var fnt = new Font("Tahoma", 7.5f, FontStyle.Bold))
                using (var sb  = new SolidBrush(Color.FromArgb(140,180,240)))
                    g.DrawString(ch, fnt, sb, r.X+1, r.Bottom-13);
            }
        }

        /// <summary>
        /// Removes the exact CartItem instance the row was built from, then redraws.
        /// </summary>
        private void RemoveItem(CartItem item) { _cart.Remove(item); RenderCart(); }

        /// <summary>
        /// Computes the displayed totals in a fixed order: gross subtotal, minus item discounts,
        /// minus the order discount, then tax on the remainder. The order discount is never more
        /// than what is left. Example: 2 × 10.00 with a 3.00 item discount and 1 × 5.00, an order
        /// discount of 4.00 and 15% tax. That gives sub 25.00, subNet 22.00, afterDisc 18.00, tax
        /// 2.70, a total of 20.70 and a shown discount of 7.00.
        /// </summary>
        private void UpdateTotals()
        {
            // Each line's gross is rounded to cents before summing, while LineTotal rounds only
            // after subtracting its discount.
            double sub  = _cart.Sum(c => Math.Round(c.Qty * c.UnitPrice, 2));
            double itemDisc = _cart.Sum(c => c.Discount);
            double subNet   = Math.Max(0, sub - itemDisc);
            double discApply = Math.Min(_discountAmt, subNet);
            double afterDisc = Math.Max(0, subNet - discApply);
            double tax  = _taxEnabled ? Math.Round(afterDisc * _taxRate / 100.0, 2) : 0;
            double tot  = afterDisc + tax;
            double totDisc = itemDisc + discApply;

            if (lblSubtotal  != null) lblSubtotal.Text  = sub.ToString("N2");
            if (lblDiscount  != null) lblDiscount.Text  = totDisc > 0 ? $"− {totDisc:N2}" : "—";
            if (lblAfterDisc != null) lblAfterDisc.Text = afterDisc.ToString("N2");
            if (lblTax       != null)
            {
                // Rewrites the tax caption to include the rate with up to two decimals, so 15
                // shows as 15% and 7.5 as 7.5%; the prefix lookup still works after the first
                // rewrite.
                string taxKey = _taxEnabled ? $"{_taxRate:0.##}%" : "—";
                var taxKeyLbl = pnlBottom.Controls.OfType<Label>()
                    .FirstOrDefault(l => l.Text.StartsWith("الضريبة"));
                if (taxKeyLbl != null) taxKeyLbl.Text = $"الضريبة ({taxKey}):";
                lblTax.Text = _taxEnabled ? tax.ToString("N2") : "—";
            }
            if (lblTotal     != null) lblTotal.Text     = tot.ToString("N2");
        }

        // ══════════════════════════════════════════════════════
        //  ORDER ACTIONS
        // ══════════════════════════════════════════════════════
        private void NewOrder()
        {
            // Clears the cart and the order discount, then numbers the order as the highest sale
            // id plus one (41 saved sales give 42); if that lookup fails, a fixed word is shown
            // instead.
            _cart.Clear(); _discountAmt = 0;
            try { txtInvNo.Text = (Database.MaxSaleId() + 1).ToString(); }
            catch { txtInvNo.Text = "جديد"; }
            // Index 0 is the cash customer that LoadCustomers always puts first.
            if (cmbCustomer.Items.Count > 0) cmbCustomer.SelectedIndex = 0;
            RenderCart();
            // Products are reloaded so that new prices and products apply to the next order, and
            // the held-order count on the resume button is refreshed as well.
            _allProducts = Database.ListProducts();
            RefreshTiles();
            RefreshHeldCount();
        }

        private void HoldOrder()
        {
            if (_cart.Count == 0)
            {
                MessageBox.Show(this, "السلة فارغة، لا يوجد طلب لتعليقه.",
                    "تنبيه", MessageBoxButtons.OK, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            // Uses LineTotal, which already subtracts item discounts, then caps the order discount
            // at that sum and taxes the remainder. For the example in UpdateTotals this gives
            // 17.00 + 5.00 = 22.00, minus 4.00, plus 2.70 tax, for a total of 20.70.
            double sub  = _cart.Sum(c => c.LineTotal);
            double disc = Math.Min(_discountAmt, sub);
            double subN = Math.Max(0, sub - disc);
            double tax  = _taxEnabled ? Math.Round(subN * _taxRate / 100.0, 2) : 0;
            // No selection, or the cash customer with Id 0, stores a null CustomerId on the sale.
            var cust    = cmbCustomer.SelectedItem as Customer;
            var s = new Sale
            {
                InvoiceNo   = txtInvNo.Text,
                CustomerId  = cust?.Id > 0 ? (int?)cust.Id : null,
                Subtotal    = sub,
                TaxRate     = _taxEnabled ? _taxRate : 0,
                TaxAmount   = tax,
                // Held lines keep no discount, so the item discounts ride on the order discount
                // that ResumeOrder restores.
                Discount    = Math.Round(disc + _cart.Sum(c => c.Qty * c.UnitPrice) - sub, 2),
                Total       = subN + tax,
                PayMethod   = "نقدي",
                CashierId   = Session.UserId,
                Items       = _cart.Select(ci => new SaleItem
                {
                    ProductId   = ci.ProductId,
                    ProductName = ci.ProductName,
                    Quantity    = ci.Qty,
                    UnitPrice   = ci.UnitPrice
                }).ToList()
            };
            // SaveHeldSale returns 0 on failure; the text from Database.LastError is then shown
            // and the cart is left as it was.
            int heldId = Database.SaveHeldSale(s);
            if (heldId == 0)
            {
                MessageBox.Show(this, "تعذّر التعليق:\n" + Database.LastError, "خطأ",
                    MessageBoxButtons.OK, MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            MessageBox.Show(this,
                $"تم تعليق الطلب رقم: {s.InvoiceNo}",
                "تعليق", MessageBoxButtons.OK, MessageBoxIcon.Information,
                MessageBoxDefaultButton.Button1,
                MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            // A successful hold starts a new order, which also updates the held count on the
            // resume button.
            NewOrder();
        }

        /// <summary>
        /// Replaces the current cart with a held sale chosen in HeldSalesDialog. Cancelling, or
        /// returning no sale, leaves the current cart untouched, while choosing a sale discards
        /// whatever was in the cart.
        /// </summary>
        private void ResumeOrder()
        {
            using (var dlg = new HeldSalesDialog())
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                var held = dlg.SelectedSale;
                if (held == null) return;

                // Restore cart (only products that still exist)
                _cart.Clear();
                _discountAmt = 0;
                // Only items whose product is still in _allProducts are restored; each keeps its
                // held unit price and quantity, while the image path comes from the current
                // product.
                foreach (var it in dlg.SelectedItems)
                {
                    var p = _allProducts.FirstOrDefault(x => x.Id == it.ProductId);
                    if (p == null) continue;
                    _cart.Add(new CartItem {
                        ProductId = it.ProductId,
                        ProductName = it.ProductName,
                        UnitPrice = it.UnitPrice,
                        Qty = it.Quantity,
                        ImagePath = p.ImagePath ?? ""
                    });
                }

                // Restore customer: the cash customer at index 0 unless the held one is found, so
                // the customer chosen for the discarded cart does not carry over.
                cmbCustomer.SelectedIndex = 0;
                if (held.CustomerId.HasValue)
                {
                    // Searches the bound items for the held customer id; if none matches, the
                    // cash customer stays selected.
                    for (int i = 0; i < cmbCustomer.Items.Count; i++)
                    {
                        var c = cmbCustomer.Items[i] as Customer;
                        if (c?.Id == held.CustomerId.Value) { cmbCustomer.SelectedIndex = i; break; }
                    }
                }

                // Restore discount
                _discountAmt  = held.Discount;
                // Keeps the held invoice number and, together with the restored discount, lets the
                // resumed order be paid under the number it was held with.
                txtInvNo.Text = held.InvoiceNo; // keep the held invoice number
                RenderCart();
                RefreshHeldCount();
            }
        }

        /// <summary>
        /// The return dialog runs on its own; nothing on this form is refreshed after it closes.
        /// </summary>
        private void OpenReturn()
        {
            using (var dlg = new ReturnDialog())
                dlg.ShowDialog(this);
        }

        /// <summary>
        /// Shows the number of held sales on the resume button; if counting throws, the plain
        /// caption is shown as though none were held.
        /// </summary>
        private void RefreshHeldCount()
        {
            if (btnResume == null) return;
            int n;
            try { n = Database.CountHeldSales(); }
            catch { n = 0; }
            btnResume.Text = n > 0 ? $"📋  المعلقة ({n})" : "📋  المعلقة";
        }

        /// <summary>
        /// Recomputes the total from the cart the same way HoldOrder does and passes it to
        /// PaymentDialog; the sale is built and saved only when the dialog returns OK. Change is
        /// the amount paid above the total and is never negative: a total of 20.70 with 50.00 paid
        /// gives 29.30.
        /// </summary>
        private void BtnPay_Click(object sender, EventArgs e)
        {
            if (_cart.Count == 0)
            {
                MessageBox.Show(this, "السلة فارغة، أضف أصناف أولاً.",
                    "تنبيه", MessageBoxButtons.OK, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            double sub  = _cart.Sum(c => c.LineTotal);
            double disc = Math.Min(_discountAmt, sub);
            double afterDisc = Math.Max(0, sub - disc);
            double tax  = _taxEnabled ? Math.Round(afterDisc * _taxRate / 100.0, 2) : 0;
            double tot  = Math.Round(afterDisc + tax, 2);

            // The dialog receives the computed total and the business settings; TotalPaid and
            // PrimaryMethod are read from it after OK.
            using (var dlg = new PaymentDialog(tot, _biz))
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;

                var cust = cmbCustomer.SelectedItem as Customer;
                var s = new Sale
                {
                    InvoiceNo  = txtInvNo.Text,
                    CustomerId = cust?.Id > 0 ? (int?)cust.Id : null,
                    Subtotal   = sub,
                    TaxRate    = _taxEnabled ? _taxRate : 0,
                    TaxAmount  = tax,
                    Discount   = disc,
                    Total      = tot,
                    Paid       = Math.Round(dlg.TotalPaid - dlg.PaidCredit, 2),
                    Change     = Math.Max(0, dlg.TotalPaid - tot),
                    PayMethod  = dlg.PrimaryMethod,
                    CashierId  = Session.UserId
                };
                foreach (var ci in _cart)
                    s.Items.Add(new SaleItem { ProductId=ci.ProductId,
                        ProductName=ci.ProductName, Quantity=ci.Qty, UnitPrice=ci.UnitPrice });

                // SaveSale returns 0 on failure; the error is shown and the cart stays as it was,
                // so payment can be tried again.
                int saleId = Database.SaveSale(s);
                if (saleId == 0)
                {
                    System.Media.SystemSounds.Hand.Play();
                    MessageBox.Show(this, "تعذّر حفظ الطلب:\n" + Database.LastError,
                        "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1,
                        MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                    return;
                }

                // Auto-print thermal receipt
                try { InvoicePrinter.PrintThermal(this, s); } catch { }
                // Exceptions from printing are ignored for both copies, so a printer problem never
                // undoes a saved sale; the second copy prints only when the business settings
                // request it.
                if (_biz.PrintTwice) { try { InvoicePrinter.PrintThermal(this, s); } catch { } }

                System.Media.SystemSounds.Asterisk.Play();
                MessageBox.Show(this,
                    $"تم حفظ الطلب رقم: {s.InvoiceNo}\n" +
                    $"الإجمالي: {tot:N2}  |  المدفوع: {dlg.TotalPaid:N2}",
                    "تم", MessageBoxButtons.OK, MessageBoxIcon.Information,
                    MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                // A new order starts only after the sale is saved and the confirmation has been
                // closed.
                NewOrder();
            }
        }

        // ══════════════════════════════════════════════════════
        //  RESPONSIVE LAYOUT
        // ══════════════════════════════════════════════════════
        protected override void OnResize(EventArgs e)
        {
            // Each resize rebuilds all cart rows and tiles at the new width and repositions the
            // totals; the null checks cover resize events raised before BuildUI has finished.
            base.OnResize(e);
            if (pnlCartScroll != null) RenderCart();
            if (flpTiles     != null) RefreshTiles();
            if (pnlBottom    != null) LayoutBottom();
        }

        // ══════════════════════════════════════════════════════
        //  UI HELPERS
        // ══════════════════════════════════════════════════════
        private static Button MakeButton(string text, Color bg, int w) => new Button
        {
            Text = text, Font = new Font("Tahoma", 10f),
            BackColor = bg, ForeColor = Color.White,
            FlatStyle = FlatStyle.Flat, Width = w, Height = 36,
            Cursor = Cursors.Hand, RightToLeft = RightToLeft.Yes,
            FlatAppearance = { BorderSize = 0 }
        };
        private static Label MakeTopLabel(string text) => new Label
        {
            Text = text, Font = new Font("Tahoma", 9f),
            ForeColor = Color.FromArgb(140, 170, 220), BackColor = Color.Transparent,
            TextAlign = ContentAlignment.MiddleRight, AutoSize = false,
            RightToLeft = RightToLeft.Yes
        };
        private static Label MakeHdrLbl(string text) => new Label
        {
            Text = text, Font = new Font("Tahoma", 9f, FontStyle.Bold),
            ForeColor = Color.FromArgb(130,170,230), BackColor = Color.Transparent,
            TextAlign = ContentAlignment.MiddleCenter,
            RightToLeft = RightToLeft.Yes
        };
        private static Label MakeTotLbl(string text) => new Label
        {
            Text = text, Font = new Font("Tahoma", 11f),
            ForeColor = Color.FromArgb(140,170,220), BackColor = Color.Transparent,
            TextAlign = ContentAlignment.MiddleLeft,
            AutoSize = false,
            RightToLeft = RightToLeft.No // prevent RTL mirroring of value
        };
        /// <summary>
        /// An omitted colour arrives as default(Color) and is replaced by white; the text stays
        /// 0.00 until UpdateTotals runs.
        /// </summary>
        private static Label MakeTotVal(float size = 13f, Color color = default)
            => new Label
        {
            Text = "0.00", Font = new Font("Tahoma", size, FontStyle.Bold),
            ForeColor = color == default ? Color.White : color,
            BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
            AutoSize = false
        };
        /// <summary>
        /// The fixed 30 × 28 size matches the qBtnW2 width that BuildCartRow uses to fit the value
        /// label between the two buttons.
        /// </summary>
        private static Button MakeQtyBtn(string t, int x, int y) => new Button
        {
            Text = t, Font = new Font("Tahoma", 11f, FontStyle.Bold),
            FlatStyle = FlatStyle.Flat, ForeColor = Color.White,
            BackColor = Color.FromArgb(32,55,100), Cursor = Cursors.Hand,
            Bounds = new Rectangle(x, y, 30, 28)
        };

        /// <summary>
        /// Disposes every child of parent except keep, with the fonts given to that child's own
        /// children; a control without its own font shows its parent's (the rows and tiles do),
        /// which is left alone. Disposing a PictureBox leaves its image, which _thumbCache shares.
        /// </summary>
        private static void DisposeChildren(Control parent, Control keep = null)
        {
            foreach (var c in parent.Controls.Cast<Control>().Where(c => c != keep).ToList())
            {
                var fonts = c.Controls.Cast<Control>().Select(ch => ch.Font)
                    .Where(f => !ReferenceEquals(f, c.Font)).ToList();
                c.Dispose();
                fonts.ForEach(f => f.Dispose());
            }
        }

        /// <summary>
        /// Releases the loaded thumbnail images along with the form's components; _thumbCache holds
        /// the same image objects, so its entries are unusable after this.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                _thumbImages.ForEach(img => img?.Dispose());
                _thumbImages.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
