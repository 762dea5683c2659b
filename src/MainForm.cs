/*
 * Builds the main window in code: a right-to-left sidebar of navigation buttons and a dashboard
 * area with a header, summary cards, a date bar, today's mini cards and a hint line. UpdateWelcome
 * is the one refresh path. It reloads business settings, licence days and two stats snapshots,
 * writes formatted values into the cards, then runs the three layout methods. It runs from the
 * constructor and on OnShown. It also runs on Home and after most child dialogs close, so the
 * figures follow edits made there. Permissions enable sidebar buttons once on load, and the
 * settings window is modeless, with only one instance open at a time.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CASHIR_C
{
    public class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
            Icon = Theme.LoadAppIcon();
            // The badge exists only after InitializeComponent, so its padding is set here.
            lblStatusBadge.Padding = new Padding(6, 0, 6, 0);
            UpdateWelcome();
        }

        /// <summary>
        /// Refreshes again once the window is visible. The data is read fresh and the layout
        /// methods measure the panels at their displayed size.
        /// </summary>
        protected override void OnShown(EventArgs e) { base.OnShown(e); UpdateWelcome(); }

        /// <summary>
        /// The business name and phone take the right half of the header and the badge stays fixed
        /// at the left. With a width of 1000, both labels start at x=500 and are 480 wide.
        /// </summary>
        internal void LayoutDashHeader()
        {
            int cw = pnlDashHeader.ClientSize.Width;
            lblBizName.SetBounds(cw / 2, 14, cw / 2 - 20, 40);
            lblBizPhone.SetBounds(cw / 2, 56, cw / 2 - 20, 28);
            lblStatusBadge.SetBounds(20, 36, 140, 34);
        }

        internal void LayoutCards()
        {
            // Array order is placement order: the first card lands rightmost and each next one
            // moves left.
            GlassCard[] cards = { cardProfit, cardLoss, cardCustomers, cardPurchases, cardExpenses };
            int side = 20;
            int avail = pnlCards.ClientSize.Width - side * 2;
            int gap = 16;
            // The width is capped at 210 so that on wide panels the extra space goes into the
            // gaps. Example: panel width 1040 gives avail 1000 and w = min(210, (1000-64)/5) =
            // 187.
            int w = Math.Min(210, (avail - gap * (cards.Length - 1)) / cards.Length);
            int h = pnlCards.ClientSize.Height - 28;
            // This spreads the leftover width evenly between cards, and Math.Max keeps the divisor
            // at least 1. Continuing the example: cgap = (1000-935)/4 = 16, ty = (160-132)/2 = 14,
            // and the first card starts at x = 20 + 203*4 = 832.
            int cgap = (avail - w * cards.Length) / Math.Max(1, cards.Length - 1);
            int ty = (pnlCards.ClientSize.Height - h) / 2;
            int right = side + (w + cgap) * (cards.Length - 1);
            foreach (GlassCard c in cards) { c.SetBounds(right, ty, w, h); right -= w + cgap; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ApplyPermissions();
        }

        /// <summary>
        /// Home, About and Exit are never gated. This runs only in OnLoad, so permission changes
        /// made later in the session do not re-enable or disable buttons.
        /// </summary>
        private void ApplyPermissions()
        {
            btnSales.Enabled = Session.Can("sales");
            btnInvoices.Enabled = Session.Can("invoices");
            btnProducts.Enabled = Session.Can("products");
            btnCustomers.Enabled = Session.Can("customers");
            btnEmployees.Enabled = Session.Can("employees");
            btnAccounting.Enabled = Session.Can("accounting");
            btnReports.Enabled = Session.Can("reports");
            btnSettings.Enabled = Session.Can("settings");
        }

        private void UpdateWelcome()
        {
            string userName = Session.DisplayName;
            pnlHomeDecor.SetUser(userName);
            Text = "CASHIR-C — " + userName;
            // An empty business name falls back to the app name, and the phone line stays blank
            // unless a phone is set.
            var biz = Database.LoadSettings();
            lblBizName.Text = string.IsNullOrEmpty(biz.Name) ? "CASHIR-C" : biz.Name;
            lblBizPhone.Text = string.IsNullOrEmpty(biz.Phone) ? "" : "📞  " + biz.Phone;
            // Without a business name, the hint points the user to Settings. Otherwise it shows
            // the business name, with the branch appended when present.
            string hint = string.IsNullOrEmpty(biz.Name)
                ? "اذهب إلى:  الإعدادات  لتهيئة بيانات النشاط"
                : "النشاط: " + biz.Name + (string.IsNullOrEmpty(biz.BranchName) ? "" : "  —  " + biz.BranchName);
            int daysLeft = LicenseManager.DaysRemaining;
            string licPart;
            // Licence buckets: zero or fewer days shows expired, exactly 1 shows last day, 2 to 7
            // shows a warning with the count (5 gives a warning), and 8 or more shows valid with
            // the count.
            if (daysLeft <= 0)
                licPart = "  |  ⛔ الترخيص منتهٍ";
            else if (daysLeft == 1)
                licPart = "  |  ⚠ آخر يوم في الترخيص";
            else if (daysLeft <= 7)
                licPart = $"  |  ⚠ متبقي {daysLeft} أيام على انتهاء الترخيص";
            else
                licPart = $"  |  ✔ الترخيص ساري — متبقي {daysLeft} يوم";
            lblHint.Text = hint + licPart;
            DashboardStats st = Database.GetDashboardStats();
            // The invariant culture fixes the format regardless of Windows locale. For example,
            // 1234.5 with N2 becomes "1,234.50".
            cardProfit.Value = st.NetProfit.ToString("N2", _inv);
            cardLoss.Value = st.Loss.ToString("N2", _inv);
            cardCustomers.Value = st.CustomerCount.ToString("N0", _inv);
            cardPurchases.Value = st.PurchasesTotal.ToString("N2", _inv);
            cardExpenses.Value = st.ExpensesTotal.ToString("N2", _inv);
            // Only a strictly positive profit keeps the green accents and the net-profit caption.
            // Zero or negative switches to red and the net-loss caption.
            cardProfit.AccentA = st.NetProfit > 0 ? Color.FromArgb(16, 185, 129) : Color.FromArgb(239, 68, 68);
            cardProfit.AccentB = st.NetProfit > 0 ? Color.FromArgb(4, 120, 87) : Color.FromArgb(185, 28, 28);
            cardProfit.Caption = st.NetProfit > 0 ? "صافي الأرباح" : "خسارة صافية";
            // Each card is invalidated explicitly so it repaints with the new values and colours.
            cardProfit.Invalidate(); cardLoss.Invalidate(); cardCustomers.Invalidate();
            cardPurchases.Invalidate(); cardExpenses.Invalidate();

            TodayStats ts = Database.GetTodayStats();
            cardSalesToday.Value = ts.SalesToday.ToString("N2", _inv);
            cardInvoicesToday.Value = ts.InvoicesToday.ToString("N0", _inv);
            cardOutOfStock.Value = ts.OutOfStock.ToString("N0", _inv);
            cardReceivables.Value = ts.ReceivablesTotal.ToString("N2", _inv);
            cardSalesToday.Invalidate(); cardInvoicesToday.Invalidate();
            cardOutOfStock.Invalidate(); cardReceivables.Invalidate();
            // Layout runs last so the header and cards are placed for the current panel sizes
            // after the values change.
            LayoutDashHeader();
            LayoutCards();
            LayoutTodayCards();
        }

        internal void LayoutTodayCards()
        {
            MiniCard[] cards = { cardSalesToday, cardInvoicesToday, cardOutOfStock, cardReceivables };
            int side = 20;
            int avail = pnlTodayCards.ClientSize.Width - side * 2;
            int gap = 14;
            // Same scheme as LayoutCards, with four cards capped at 240 wide and gaps never below
            // 12. Panel width 1040 gives w = min(240, 958/4) = 239 and cgap = max(12, 44/3) = 14.
            int w = Math.Min(240, (avail - gap * (cards.Length - 1)) / cards.Length);
            int h = pnlTodayCards.ClientSize.Height - 18;
            int cgap = Math.Max(12, (avail - w * cards.Length) / Math.Max(1, cards.Length - 1));
            int ty = (pnlTodayCards.ClientSize.Height - h) / 2;
            int right = side + (w + cgap) * (cards.Length - 1);
            foreach (MiniCard c in cards) { c.SetBounds(right, ty, w, h); right -= w + cgap; }
        }

        private void BtnHome_Click(object sender, EventArgs e) { UpdateWelcome(); }

        private void BtnSales_Click(object sender, EventArgs e)
        {
            // Settings are read on every click, so switching restaurant mode takes effect on the
            // next click without a restart.
            var cfg = Database.LoadSettings();
            if (cfg.RestaurantMode) { using (var form = new RestaurantSalesForm()) form.ShowDialog(this); }
            else { using (var form = new SalesForm()) form.ShowDialog(this); }
            UpdateWelcome();
        }

        private void BtnInvoices_Click(object sender, EventArgs e)
        {
            using (var form = new InvoicesForm()) { form.ShowDialog(this); UpdateWelcome(); }
        }

        private void BtnCategories_Click(object sender, EventArgs e)
        {
            using (var form = new CategoriesForm()) form.ShowDialog(this);
        }

        private void BtnSettings_Click(object sender, EventArgs e)
        {
            // While a settings window is open, clicking again only brings it forward instead of
            // opening a second one.
            if (_settingsForm != null && !_settingsForm.IsDisposed)
            {
                _settingsForm.BringToFront();
                _settingsForm.Activate();
                return;
            }
            _settingsForm = new SettingsForm();
            // On close, the dashboard is refreshed to show edited business details and the field
            // is cleared, so the next click creates a fresh form.
            _settingsForm.FormClosed += (_, __) => { UpdateWelcome(); _settingsForm = null; };
            _settingsForm.Show(this);
        }

        /// <summary>
        /// The last drop-down menu shown, disposed when the next one is built; the menus share one
        /// font.
        /// </summary>
        private ContextMenuStrip _menu;
        private static readonly Font MenuFont = new Font("Tahoma", 14F, FontStyle.Regular);

        private void BtnProducts_Click(object sender, EventArgs e)
        {
            // A new drop-down menu is built on each click and shown just under the button, at (0,
            // button height) in the button's coordinates.
            _menu?.Dispose();
            var menu = _menu = new ContextMenuStrip
            {
                RightToLeft = RightToLeft.Yes,
                Font = MenuFont
            };
            var mStore = menu.Items.Add("المخزن");
            var mCats = menu.Items.Add("أقسام الأصناف");
            mStore.Click += (s2, e2) => { using (var form = new ProductsForm()) form.ShowDialog(this); };
            mCats.Click += (s2, e2) => { using (var form = new CategoriesForm()) form.ShowDialog(this); };
            var b = (Control)sender;
            menu.Show(b, new Point(0, b.Height));
        }

        private void BtnShipment_Click(object sender, EventArgs e)
        {
            using (var form = new ShipmentForm()) form.ShowDialog(this);
        }

        private void BtnPurchases_Click(object sender, EventArgs e)
        {
            using (var form = new PurchasesForm()) { form.ShowDialog(this); UpdateWelcome(); }
        }

        private void BtnExpenses_Click(object sender, EventArgs e)
        {
            using (var form = new ExpensesForm()) { form.ShowDialog(this); UpdateWelcome(); }
        }

        private void BtnAccounting_Click(object sender, EventArgs e)
        {
            _menu?.Dispose();
            var menu = _menu = new ContextMenuStrip
            {
                RightToLeft = RightToLeft.Yes,
                Font = MenuFont
            };
            var mSup = menu.Items.Add("الموردين");
            var mPur = menu.Items.Add("المشتريات");
            var mExp = menu.Items.Add("المصروفات");
            var mVouch = menu.Items.Add("💳  سندات القبض");
            mSup.Click += (s2, e2) => { using (var form = new SuppliersForm()) form.ShowDialog(this); };
            // Only the purchases and expenses entries refresh the dashboard afterwards, since
            // those feed the summary cards.
            mPur.Click += (s2, e2) => { using (var form = new PurchasesForm()) { form.ShowDialog(this); UpdateWelcome(); } };
            mExp.Click += (s2, e2) => { using (var form = new ExpensesForm()) { form.ShowDialog(this); UpdateWelcome(); } };
            mVouch.Click += (s2, e2) => { using (var form = new VouchersForm()) form.ShowDialog(this); };
            var b = (Control)sender;
            menu.Show(b, new Point(0, b.Height));
        }

        private void BtnSuppliers_Click(object sender, EventArgs e)
        {
            using (var form = new SuppliersForm()) form.ShowDialog(this);
        }

        private void BtnCustomers_Click(object sender, EventArgs e)
        {
            using (var form = new CustomersForm()) { form.ShowDialog(this); UpdateWelcome(); }
        }

        private void BtnEmployees_Click(object sender, EventArgs e)
        {
            using (var form = new EmployeesForm()) form.ShowDialog(this);
        }

        private void BtnReports_Click(object sender, EventArgs e)
        {
            using (var form = new ReportsForm()) form.ShowDialog(this);
        }

        private void BtnAbout_Click(object sender, EventArgs e)
        {
            using (var form = new AboutForm()) form.ShowDialog(this);
        }

        /// <summary>
        /// Closing the main form ends its message loop.
        /// </summary>
        private void BtnExit_Click(object sender, EventArgs e) { Close(); }

        protected override void Dispose(bool disposing)
        {
            // The container is disposed along with the form, and then the base class releases the
            // controls.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private SidebarButton MakeSidebarButton(string text, int y, string iconFileName = null)
        {
            // The buttons are 234 wide at x=4, inside the 242-wide sidebar. They are 46 high while
            // InitializeComponent steps y by 56, which leaves 10 pixels between them.
            return new SidebarButton(text, 234, 46, iconFileName) { Location = new Point(4, y) };
        }

        /// <summary>
        /// WinForms docks children in reverse order of addition. pnlContent's later additions
        /// therefore take their edges first: the header on top, then cards, date bar and today's
        /// cards below it, the hint at the bottom, and the decor panel filling the rest. The
        /// sidebar is added after pnlContent, so it claims its side before the content fills.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();

            pnlSidebar = new GradientSidebarPanel
            {
                Dock = DockStyle.Left,
                Width = 242,
                RightToLeft = RightToLeft.Yes
            };

            lblAppTitle = new Label
            {
                Text = "CASHIR-C",
                Font = new Font("Tahoma", 18F, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = Color.FromArgb(28, 30, 36),
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Top,
                Height = 72
            };
            pnlSidebar.Controls.Add(lblAppTitle);

            int y = 90;
            int bh = 50;
            int gap = 6;

            btnHome = MakeSidebarButton("الرئيسية", y);
            y += bh + gap;
            btnSales = MakeSidebarButton("شاشة البيع", y);
            y += bh + gap;
            btnProducts = MakeSidebarButton("المخزن  ▾", y);
            y += bh + gap;
            btnInvoices = MakeSidebarButton("الفواتير", y);
            y += bh + gap;
            btnCustomers = MakeSidebarButton("العملاء", y);
            y += bh + gap;
            btnEmployees = MakeSidebarButton("الموظفون", y);
            y += bh + gap;
            btnAccounting = MakeSidebarButton("المحاسبة  ▾", y);
            y += bh + gap;
            btnReports = MakeSidebarButton("التقارير", y);
            y += bh + gap;
            btnSettings = MakeSidebarButton("الإعدادات", y);
            y += bh + gap + 12;
            btnAbout = MakeSidebarButton("حول البرنامج", y);
            y += bh + gap;
            btnExit = MakeSidebarButton("خروج", y);

            var lblTag = new Label
            {
                Text = "نجاح أعمالك هدفنا",
                Font = new Font("Tahoma", 9F, FontStyle.Italic),
                ForeColor = Color.FromArgb(150, 156, 168),
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(4, y + bh + 10, 234, 24)
            };

            btnHome.SetEmojiIcon("🏠");
            btnSales.SetEmojiIcon("🛒");
            btnProducts.SetEmojiIcon("📦");
            btnInvoices.SetEmojiIcon("🧾");
            btnCustomers.SetEmojiIcon("👥");
            btnEmployees.SetEmojiIcon("👷");
            btnAccounting.SetEmojiIcon("💰");
            btnReports.SetEmojiIcon("📊");
            btnSettings.SetEmojiIcon("⚙\uFE0F");
            btnAbout.SetEmojiIcon("❕");
            btnExit.SetEmojiIcon("🚪");
            btnExit.Label.ForeColor = Color.White;
            btnExit.NormalBackColor = Color.FromArgb(153, 27, 27);
            btnExit.HoverBackColor = Color.FromArgb(185, 28, 28);

            btnHome.Click += BtnHome_Click;
            btnSales.Click += BtnSales_Click;
            btnInvoices.Click += BtnInvoices_Click;
            btnProducts.Click += BtnProducts_Click;
            btnAccounting.Click += BtnAccounting_Click;
            btnCustomers.Click += BtnCustomers_Click;
            btnEmployees.Click += BtnEmployees_Click;
            btnReports.Click += BtnReports_Click;
            btnSettings.Click += BtnSettings_Click;
            btnAbout.Click += BtnAbout_Click;
            btnExit.Click += BtnExit_Click;

            pnlSidebar.Controls.Add(btnHome);
            pnlSidebar.Controls.Add(btnSales);
            pnlSidebar.Controls.Add(btnProducts);
            pnlSidebar.Controls.Add(btnInvoices);
            pnlSidebar.Controls.Add(btnCustomers);
            pnlSidebar.Controls.Add(btnEmployees);
            pnlSidebar.Controls.Add(btnAccounting);
            pnlSidebar.Controls.Add(btnReports);
            pnlSidebar.Controls.Add(btnSettings);
            pnlSidebar.Controls.Add(btnAbout);
            pnlSidebar.Controls.Add(btnExit);
            pnlSidebar.Controls.Add(lblTag);

            pnlContent = new Panel { BackColor = Theme.WindowBg, Dock = DockStyle.Fill };

            pnlDashHeader = new DashHeaderPanel { Dock = DockStyle.Top, Height = 110 };

            lblBizName = new Label
            {
                Font = new Font("Tahoma", 20F, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(0, 14, 700, 40),
                Text = "—"
            };
            lblBizPhone = new Label
            {
                Font = new Font("Tahoma", 11F),
                ForeColor = Color.FromArgb(175, 181, 193),
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(0, 56, 700, 28),
                Text = ""
            };
            lblStatusBadge = new Label
            {
                Font = new Font("Tahoma", 10F, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = Color.FromArgb(22, 163, 74),
                TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(20, 36, 130, 34),
                Text = "✔  مفعّل"
            };
            pnlDashHeader.Controls.Add(lblBizName);
            pnlDashHeader.Controls.Add(lblBizPhone);
            pnlDashHeader.Controls.Add(lblStatusBadge);

            pnlDashHeader.Resize += (s, e) => { LayoutDashHeader(); };

            pnlCards = new Panel
            {
                Dock = DockStyle.Top,
                Height = 160,
                BackColor = Color.Transparent,
                Padding = new Padding(20, 16, 20, 16)
            };

            int cardW = 190;
            int cardH = 128;
            cardProfit = new GlassCard { Size = new Size(cardW, cardH), AccentA = Color.FromArgb(16, 185, 129), AccentB = Color.FromArgb(4, 120, 87), Icon = "💰", Caption = "صافي الأرباح" };
            cardLoss = new GlassCard { Size = new Size(cardW, cardH), AccentA = Color.FromArgb(239, 68, 68), AccentB = Color.FromArgb(185, 28, 28), Icon = "📉", Caption = "الخسائر" };
            cardCustomers = new GlassCard { Size = new Size(cardW, cardH), AccentA = Color.FromArgb(59, 130, 246), AccentB = Color.FromArgb(29, 78, 216), Icon = "👥", Caption = "إجمالي العملاء" };
            cardPurchases = new GlassCard { Size = new Size(cardW, cardH), AccentA = Color.FromArgb(245, 158, 11), AccentB = Color.FromArgb(180, 83, 9), Icon = "🛒", Caption = "المشتريات" };
            cardExpenses = new GlassCard { Size = new Size(cardW, cardH), AccentA = Color.FromArgb(100, 116, 139), AccentB = Color.FromArgb(51, 65, 85), Icon = "💸", Caption = "المصروفات" };

            pnlCards.Controls.Add(cardProfit);
            pnlCards.Controls.Add(cardLoss);
            pnlCards.Controls.Add(cardCustomers);
            pnlCards.Controls.Add(cardPurchases);
            pnlCards.Controls.Add(cardExpenses);

            pnlCards.Resize += (s, e) => { LayoutCards(); };

            dateBar = new DateTimeBar { Dock = DockStyle.Top, Height = 52 };

            pnlTodayCards = new Panel
            {
                Dock = DockStyle.Top,
                Height = 108,
                BackColor = Color.Transparent
            };
            int miniW = 200;
            int miniH = 82;
            cardSalesToday = new MiniCard { Size = new Size(miniW, miniH), AccentColor = Color.FromArgb(16, 185, 129), Icon = "💵", Caption = "مبيعات اليوم", Value = "0.00" };
            cardInvoicesToday = new MiniCard { Size = new Size(miniW, miniH), AccentColor = Color.FromArgb(59, 130, 246), Icon = "🧾", Caption = "فواتير اليوم", Value = "0" };
            cardOutOfStock = new MiniCard { Size = new Size(miniW, miniH), AccentColor = Color.FromArgb(239, 68, 68), Icon = "⚠", Caption = "نفاد المخزون", Value = "0" };
            cardReceivables = new MiniCard { Size = new Size(miniW, miniH), AccentColor = Color.FromArgb(245, 158, 11), Icon = "💳", Caption = "المديونيات", Value = "0.00" };
            pnlTodayCards.Controls.Add(cardSalesToday);
            pnlTodayCards.Controls.Add(cardInvoicesToday);
            pnlTodayCards.Controls.Add(cardOutOfStock);
            pnlTodayCards.Controls.Add(cardReceivables);
            pnlTodayCards.Resize += (s, e) => { LayoutTodayCards(); };

            pnlHomeDecor = new HomeDecorPanel { Dock = DockStyle.Fill };

            lblHint = new Label
            {
                Font = Theme.FontHint,
                ForeColor = Theme.MutedText,
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Bottom,
                Height = 40
            };

            pnlContent.Controls.Add(pnlHomeDecor);
            pnlContent.Controls.Add(lblHint);
            pnlContent.Controls.Add(pnlTodayCards);
            pnlContent.Controls.Add(dateBar);
            pnlContent.Controls.Add(pnlCards);
            pnlContent.Controls.Add(pnlDashHeader);

            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(1280, 800);
            BackColor = Theme.WindowBg;
            Font = Theme.FontInput;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            WindowState = FormWindowState.Maximized;
            Text = "CASHIR-C";
            Controls.Add(pnlContent);
            Controls.Add(pnlSidebar);
        }

        private GradientSidebarPanel pnlSidebar;
        private Panel pnlContent;
        private Label lblAppTitle;
        private Label lblHint;
        private Panel pnlDashHeader;
        private Label lblBizName;
        private Label lblBizPhone;
        private Label lblStatusBadge;
    private Panel pnlCards;
    private GlassCard cardProfit;
    private GlassCard cardLoss;
    private GlassCard cardCustomers;
    private GlassCard cardPurchases;
    private GlassCard cardExpenses;
    private DateTimeBar dateBar;
    private Panel pnlTodayCards;
    private MiniCard cardSalesToday;
    private MiniCard cardInvoicesToday;
    private MiniCard cardOutOfStock;
    private MiniCard cardReceivables;
    private HomeDecorPanel pnlHomeDecor;
    private SidebarButton btnHome;
    private SidebarButton btnSales;
    private SidebarButton btnInvoices;
    private SidebarButton btnProducts;
    private SidebarButton btnAccounting;
    private SidebarButton btnCustomers;
    private SidebarButton btnEmployees;
    private SidebarButton btnReports;
    private SidebarButton btnSettings;
        private SidebarButton btnAbout;
        private SidebarButton btnExit;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// This is non-null only while the modeless settings window is open. The FormClosed handler
        /// resets it.
        /// </summary>
        private SettingsForm _settingsForm;
        /// <summary>
        /// This is shared by all card formatting, so separators do not depend on the user's locale.
        /// </summary>
        private static readonly System.Globalization.CultureInfo _inv = System.Globalization.CultureInfo.InvariantCulture;
    }
}
