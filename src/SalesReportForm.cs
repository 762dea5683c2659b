/*
 * Two report windows built entirely in code, one for sales invoices and one for returns. Each
 * constructor builds a header with date pickers, a row of stat cards, a read-only grid and a
 * footer, then calls Reload. Reload asks Database for the rows between the two picked dates, then
 * fills the grid and the card numbers. In the sales window, Reload only fetches into _all, and
 * ApplyFilter builds the rows and totals from that cached list. So changing the status filter
 * needs no new query, while changing a date always does. In both windows the cards are placed
 * again whenever the card panel is resized or gets its handle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CASHIR_C
{
    // ═══════════════════════════════════════════════════════
    //  تقرير المبيعات
    //  جدول الفواتير خلال فترة زمنية + إحصائيات علوية
    // ═══════════════════════════════════════════════════════
    public class SalesReportForm : Form
    {
        /// <summary>
        /// Built once by BuildUi and refilled in place; every fill starts with Rows.Clear, so rows
        /// never pile up across reloads.
        /// </summary>
        DataGridView grid;
        DateTimePicker dtFrom, dtTo;
        ComboBox cmbStatus;
        Label lblCount, lblSubtotal, lblDiscount, lblNet;
        /// <summary>
        /// Holds the last unfiltered result of GetSalesReport. ApplyFilter reads it on every status
        /// change and never alters it, so only Reload replaces it.
        /// </summary>
        List<Sale> _all = new List<Sale>();

        public SalesReportForm()
        {
            this.Icon = Theme.LoadAppIcon();
            this.Text = "تقرير المبيعات";
            this.ClientSize = new Size(1200, 700);
            this.StartPosition = FormStartPosition.CenterParent;
            this.BackColor = Theme.WindowBg;
            this.Font = Theme.FontInput;
            this.RightToLeft = RightToLeft.Yes; this.RightToLeftLayout = true;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MinimumSize = new Size(900, 560);

            // BuildUi must run before the tax check and Reload, because both use the grid, pickers
            // and labels it creates.
            BuildUi();

            // إن لم تكن الضريبة مفعّلة يُخفى عمود الضريبة
            if (!Database.LoadSettings().TaxEnabled)
            {
                // Settings are read only once here, so a later change to the tax setting shows
                // only in a newly opened window. The column is only hidden, so ApplyFilter still
                // writes tax values into it.
                grid.Columns["colTax"].Visible = false;
            }

            // The first load uses the picker defaults, one month back up to today.
            Reload();
        }

        void BuildUi()
        {
            // ── رأس الصفحة: العنوان + اختيار الفترة والحالة ──
            var header = new Panel { Dock = DockStyle.Top, Height = 56,
                                     BackColor = Color.FromArgb(59, 130, 246), RightToLeft = RightToLeft.Yes };
            MakeLabel(header, "📈  تقرير المبيعات", new Font("Tahoma", 14, FontStyle.Bold),
                      Color.White, 16, 14, 320, 28);

            var lblFrom = new Label { Text = "من:", Font = Theme.FontLabel, ForeColor = Color.White,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(530, 16, 40, 24) };
            // Value is set in the initializer, before ValueChanged is subscribed, so building the
            // picker does not trigger Reload while grid is still null.
            dtFrom = new DateTimePicker { Format = DateTimePickerFormat.Short, Font = Theme.FontInput,
                Bounds = new Rectangle(580, 15, 130, 26),
                Value = DateTime.Today.AddMonths(-1) };
            // Any date change fetches again from the database and then re-applies the current
            // status filter.
            dtFrom.ValueChanged += (s, e) => Reload();

            var lblTo = new Label { Text = "إلى:", Font = Theme.FontLabel, ForeColor = Color.White,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(720, 16, 40, 24) };
            dtTo = new DateTimePicker { Format = DateTimePickerFormat.Short, Font = Theme.FontInput,
                Bounds = new Rectangle(768, 15, 130, 26),
                Value = DateTime.Today };
            dtTo.ValueChanged += (s, e) => Reload();

            cmbStatus = new ComboBox { Font = Theme.FontInput, DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Theme.FieldFill, Bounds = new Rectangle(910, 15, 160, 26) };
            // These item texts are compared directly with Status in ApplyFilter and
            // GridCellFormatting, so each must equal the stored status text exactly. The first
            // item means no filter.
            cmbStatus.Items.AddRange(new object[] { "الكل", "مسدد", "مسدد جزئي", "غير مسدد" });
            // Index 0 is selected before the handler is attached, so ApplyFilter cannot run before
            // grid and the stat labels exist.
            cmbStatus.SelectedIndex = 0;
            cmbStatus.SelectedIndexChanged += (s, e) => ApplyFilter();

            header.Controls.Add(lblFrom);   header.Controls.Add(dtFrom);
            header.Controls.Add(lblTo);     header.Controls.Add(dtTo);
            header.Controls.Add(cmbStatus);

            // ── حاوية البطاقات الإحصائية ──
            var pnlStats = new Panel { Dock = DockStyle.Top, Height = 68, BackColor = Theme.WindowBg };
            // cw also acts as the marker CenterCards uses to find cards: only panels exactly this
            // wide are moved.
            int cw = 220, ch = 50, gap = 12;

            // Each call returns the number label and its caption; the discards drop the captions,
            // since only the numbers change later.
            (lblCount, _) = MakeStatCard(pnlStats, cw, ch, "0", "عدد الفواتير",     Color.FromArgb(59, 130, 246));
            (lblSubtotal, _) = MakeStatCard(pnlStats, cw, ch, "0", "إجمالي المبيعات", Color.FromArgb(34, 197, 94));
            (lblDiscount, _) = MakeStatCard(pnlStats, cw, ch, "0", "إجمالي الخصم",     Color.FromArgb(245, 158, 11));
            (lblNet, _) = MakeStatCard(pnlStats, cw, ch, "0", "الصافي",            Color.FromArgb(16, 185, 129));

            // إعادة ترتيب البطاقات عند تغيّر الحجم أو عند إنشاء اللوحة
            pnlStats.Resize += (s, e) => CenterCards(pnlStats, cw, ch, gap);
            // HandleCreated gives the first placement, because cards are created at 0,0 and need
            // moving even if no resize follows.
            pnlStats.HandleCreated += (s, e) => CenterCards(pnlStats, cw, ch, gap);

            // ── جدول الفواتير ──
            grid = MakeGrid();
            grid.Columns.Add("colInv",    "رقم الفاتورة");
            grid.Columns.Add("colDate",   "التاريخ");
            grid.Columns.Add("colCust",   "العميل");
            grid.Columns.Add("colSub",    "قبل الخصم");
            grid.Columns.Add("colDisc",   "الخصم");
            grid.Columns.Add("colTax",    "الضريبة");
            grid.Columns.Add("colTotal",  "الإجمالي");
            grid.Columns.Add("colPaid",   "المدفوع");
            grid.Columns.Add("colMethod", "طريقة الدفع");
            grid.Columns.Add("colStatus", "الحالة");
            // With Fill sizing the weights are relative. All ten columns sum to 790, so the
            // customer column gets 110/790 of the width, and hiding the tax column shares its 60
            // among the rest.
            grid.Columns["colInv"].FillWeight    = 70f;
            grid.Columns["colDate"].FillWeight   = 90f;
            grid.Columns["colCust"].FillWeight   = 110f;
            grid.Columns["colSub"].FillWeight    = 80f;
            grid.Columns["colDisc"].FillWeight   = 60f;
            grid.Columns["colTax"].FillWeight    = 60f;
            grid.Columns["colTotal"].FillWeight  = 80f;
            grid.Columns["colPaid"].FillWeight   = 80f;
            grid.Columns["colMethod"].FillWeight = 80f;
            grid.Columns["colStatus"].FillWeight = 80f;
            // Colouring runs per cell as it is formatted, so every row ApplyFilter adds is
            // coloured without extra code.
            grid.CellFormatting += GridCellFormatting;

            // ── تذييل: إغلاق + تحديث ──
            var footer = MakeFooter();
            // The close button sits at x 10, 180 wide, and reload at x 200; FooterBtn fixes the
            // top and height of both.
            var btnClose = FooterBtn(footer, "إغلاق",  10, 180, DialogResult.Cancel);
            var btnReload = FooterBtn(footer, "تحديث", 200, 150);
            Theme.StyleNeutralButton(btnClose, "close.png");
            Theme.StyleNewButton(btnReload, "reset.png");
            // Together with CancelButton set at the end of BuildUi, pressing Esc activates this
            // button.
            btnClose.Click  += (s, e) => Close();
            btnReload.Click += (s, e) => Reload();

            // ترتيب الإرساء (بترتيب عكسي للـ Dock)
            Controls.Add(grid);
            Controls.Add(footer);
            Controls.Add(pnlStats);
            Controls.Add(header);
            this.CancelButton = btnClose;
        }

        void Reload()
        {
            // Date drops the time part of both picker values before the query; the status is not
            // sent and is applied afterwards in memory.
            _all = Database.GetSalesReport(dtFrom.Value.Date, dtTo.Value.Date);
            ApplyFilter();
        }

        void ApplyFilter()
        {
            // The ?. and the fallback make a missing selection count as the first item, which
            // shows every invoice.
            string sel = cmbStatus?.SelectedItem as string ?? "الكل";
            // FindAll builds a new list and leaves _all alone, so switching back to the first item
            // shows the full cached set again without a query.
            var src = (sel == "الكل") ? _all : _all.FindAll(s => s.Status == sel);

            // Clearing first makes each filter or reload replace the rows rather than append to
            // them.
            grid.Rows.Clear();
            double totSub = 0, totDisc = 0, totTax = 0, totTotal = 0, totPaid = 0;
            foreach (var sl in src)
            {
                // Ten values in the column order set in BuildUi, matched by position, so adding or
                // moving a column needs the same change here and in the placeholder row. Amounts
                // go in as two-decimal strings. Date keeps its first ten characters when at least
                // that long; shorter strings are shown whole, and null stays null because the ?.
                // comparison is false.
                grid.Rows.Add(sl.InvoiceNo,
                              sl.Date?.Length >= 10 ? sl.Date.Substring(0, 10) : sl.Date,
                              sl.CustomerName,
                              sl.Subtotal.ToString("0.00"),
                              sl.Discount.ToString("0.00"),
                              sl.TaxAmount.ToString("0.00"),
                              sl.Total.ToString("0.00"),
                              sl.Paid.ToString("0.00"),
                              sl.PayMethod,
                              sl.Status);
                totSub   += sl.Subtotal;
                totDisc  += sl.Discount;
                totTax   += sl.TaxAmount;
                totTotal += sl.Total;
                totPaid  += sl.Paid;
            }

            // The placeholder exists only as a grid row; the count card still reads src.Count, so
            // it shows 0.
            if (src.Count == 0)
            {
                // Its status cell is a dash, which matches none of the cases in
                // GridCellFormatting, so the muted colour set next stays in place.
                int idx = grid.Rows.Add("—", "—", "لا توجد فواتير", "—", "—", "—", "—", "—", "—", "—");
                grid.Rows[idx].DefaultCellStyle.ForeColor = Theme.MutedText;
            }

            lblCount.Text    = src.Count.ToString();
            lblSubtotal.Text = totSub.ToString("0.00");                // إجمالي المبيعات
            lblDiscount.Text = totDisc.ToString("0.00");               // إجمالي الخصم
            lblNet.Text      = (totSub - totDisc).ToString("0.00");    // الصافي = الإجمالي − الخصم
        }

        // تلوين خلايا الحالة
        void GridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Header cells arrive with RowIndex -1 and keep the header style.
            if (e.RowIndex < 0) return;
            if (grid.Columns[e.ColumnIndex].Name != "colStatus") return;
            // A null or non-string value becomes empty text and so gets no special style.
            string st = e.Value as string ?? "";
            // A status that is not one of the three known texts keeps the default grid style; each
            // known one gets its own colour and the label font.
            if (st == "مسدد")
            {
                e.CellStyle.ForeColor = Color.FromArgb(15, 118, 56);
                e.CellStyle.Font      = Theme.FontLabel;
            }
            else if (st == "مسدد جزئي")
            {
                e.CellStyle.ForeColor = Color.FromArgb(180, 110, 20);
                e.CellStyle.Font      = Theme.FontLabel;
            }
            else if (st == "غير مسدد")
            {
                e.CellStyle.ForeColor = Color.FromArgb(180, 30, 30);
                e.CellStyle.Font      = Theme.FontLabel;
            }
        }

        // ── دوال مساعدة للتخطيط ──
        static void MakeLabel(Panel p, string text, Font f, Color fg,
                              int x, int y, int w, int h)
        {
            // The transparent back colour lets the header's colour show behind the text.
            var lbl = new Label { Text = text, Font = f, ForeColor = fg,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(x, y, w, h) };
            p.Controls.Add(lbl);
        }

        /// <summary>
        /// The grid is read-only with no new-row line, so Rows holds exactly the rows the code
        /// adds.
        /// </summary>
        static DataGridView MakeGrid()
        {
            var g = new DataGridView();
            g.Dock = DockStyle.Fill;
            g.BackgroundColor = Color.White;
            g.BorderStyle = BorderStyle.FixedSingle;
            g.ReadOnly = true;
            g.AllowUserToAddRows = false;
            g.AllowUserToDeleteRows = false;
            g.AllowUserToResizeRows = false;
            // Full-row, single selection highlights one whole invoice at a time.
            g.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            g.MultiSelect = false;
            g.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            g.Font = Theme.FontInput;
            g.RowHeadersVisible = false;
            g.RightToLeft = RightToLeft.Yes;
            g.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            g.ColumnHeadersDefaultCellStyle.BackColor = Theme.SidebarBg;
            g.ColumnHeadersDefaultCellStyle.ForeColor = Theme.TextFg;
            g.ColumnHeadersDefaultCellStyle.Font = Theme.FontLabel;
            g.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            g.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            // Without this, the system visual style would ignore the header colours and font set
            // above.
            g.EnableHeadersVisualStyles = false;
            return g;
        }

        static Panel MakeFooter()
        {
            return new Panel { Dock = DockStyle.Bottom, Height = 56,
                               BackColor = Theme.SidebarBg, RightToLeft = RightToLeft.Yes };
        }

        /// <summary>
        /// Places a 40-pixel-high button 8 pixels down in the 56-pixel footer, leaving 8 pixels
        /// below it.
        /// </summary>
        static Button FooterBtn(Panel p, string text, int x, int w,
                                DialogResult dr = DialogResult.None)
        {
            var b = new Button { Text = text, Font = Theme.FontButton,
                BackColor = Theme.ButtonBg, ForeColor = Theme.TextFg,
                FlatStyle = FlatStyle.System,
                Bounds = new Rectangle(x, 8, w, 40), DialogResult = dr };
            p.Controls.Add(b);
            return b;
        }

        /// <summary>
        /// Builds a white card w by h at 0,0 with a 5-pixel accent strip; CenterCards moves it
        /// later. The number label spans x 8 to 68 and the caption x 72 to w-8, so with w 220 the
        /// caption is 140 wide and a long number can be cut off at 60 pixels.
        /// </summary>
        static (Label numLbl, Label capLbl) MakeStatCard(Panel host, int w, int h,
                                                          string num, string cap,
                                                          Color accent)
        {
            var card = new Panel { Bounds = new Rectangle(0, 0, w, h), BackColor = Color.White };
            var strip = new Panel { Dock = DockStyle.Left, Width = 5, BackColor = accent };
            // الرقم نفسه على اليمين، والعنوان بجواره على اليسار (كل منهما في نصف)
            var numL = new Label { Text = num,
                Font = new Font("Tahoma", 15, FontStyle.Bold), ForeColor = accent,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(8, 4, 60, h - 8) };
            var capL = new Label { Text = cap,
                Font = Theme.FontLabel, ForeColor = Theme.MutedText,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(72, 4, w - 80, h - 8) };
            card.Controls.Add(numL);
            card.Controls.Add(capL);
            card.Controls.Add(strip);
            host.Controls.Add(card);
            return (numL, capL);
        }

        // يُعيد وضع بطاقات الإحصاء متجاورةً ومتوسطة رأسياً مع مسافة gap بينها
        static void CenterCards(Panel host, int cw, int ch, int gap)
        {
            // Cards are found by width rather than kept in a list, so any other Panel of exactly
            // cw pixels inside host would be placed in the row too.
            var cards = new List<Panel>();
            foreach (Control c in host.Controls)
                if (c is Panel p && p.Width == cw) cards.Add(p);
            if (cards.Count == 0) return;
            // With the stats panel at 68 high and ch 50, top is 9, leaving 9 pixels above and
            // below.
            int top = (host.ClientSize.Height - ch) / 2;
            // الترصيف ابتداءً من الحافة اليمنى
            int right = host.ClientSize.Width - 10;
            // Cards run leftward from the right edge in the order they were added. With a
            // 1200-wide panel, right is 1190 and the four cards get x 970, 738, 506 and 274, so
            // the invoice count sits rightmost and each next card is 232 pixels further left.
            for (int i = 0; i < cards.Count; i++)
                cards[i].Location = new Point(right - ((i + 1) * cw) - (i * gap), top);
        }
    }

    // ═══════════════════════════════════════════════════════
    //  تقرير المرتجعات
    //  الفواتير ذات الإجمالي السالب خلال فترة زمنية
    // ═══════════════════════════════════════════════════════
    public class ReturnsReportForm : Form
    {
        /// <summary>
        /// Unlike the sales window there is no status filter and no cached list, so each Reload
        /// queries and fills the grid in one pass.
        /// </summary>
        DataGridView grid;
        DateTimePicker dtFrom, dtTo;
        Label lblCount, lblTotal, lblAvg;

        public ReturnsReportForm()
        {
            this.Icon = Theme.LoadAppIcon();
            this.Text = "تقرير المرتجعات";
            this.ClientSize = new Size(1100, 660);
            this.StartPosition = FormStartPosition.CenterParent;
            this.BackColor = Theme.WindowBg;
            this.Font = Theme.FontInput;
            this.RightToLeft = RightToLeft.Yes; this.RightToLeftLayout = true;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MinimumSize = new Size(860, 500);

            BuildUi();
            // BuildUi must come first because Reload writes into the grid and labels it creates.
            Reload();
        }

        void BuildUi()
        {
            var header = new Panel { Dock = DockStyle.Top, Height = 56,
                BackColor = Color.FromArgb(245, 158, 11), RightToLeft = RightToLeft.Yes };
            MakeLabel(header, "↩️  تقرير المرتجعات", new Font("Tahoma", 14, FontStyle.Bold),
                Color.White, 16, 14, 340, 28);

            MakeLabel(header, "من:", Theme.FontLabel, Color.White, 540, 16, 38, 24);
            dtFrom = new DateTimePicker { Format = DateTimePickerFormat.Short, Font = Theme.FontInput,
                Bounds = new Rectangle(585, 15, 130, 26), Value = DateTime.Today.AddMonths(-1) };
            // Value was set in the initializer before this subscription, so building the picker
            // does not trigger a Reload.
            dtFrom.ValueChanged += (s, e) => Reload();

            MakeLabel(header, "إلى:", Theme.FontLabel, Color.White, 728, 16, 40, 24);
            dtTo = new DateTimePicker { Format = DateTimePickerFormat.Short, Font = Theme.FontInput,
                Bounds = new Rectangle(774, 15, 130, 26), Value = DateTime.Today };
            dtTo.ValueChanged += (s, e) => Reload();

            header.Controls.Add(dtFrom);
            header.Controls.Add(dtTo);

            // حاوية البطاقات
            var pnlStats = new Panel { Dock = DockStyle.Top, Height = 68, BackColor = Theme.WindowBg };
            // The same cw marks the card panels that CenterCards looks for.
            int cw = 220, ch = 50, gap = 12;
            var amber = Color.FromArgb(245, 158, 11);
            (lblCount, _) = MakeStatCard(pnlStats, cw, ch, "0", "عدد المرتجعات", amber);
            (lblTotal, _) = MakeStatCard(pnlStats, cw, ch, "0", "إجمالي المرتجع", Color.FromArgb(220, 38, 38));
            (lblAvg, _) = MakeStatCard(pnlStats, cw, ch, "0", "متوسط الفاتورة", Color.FromArgb(168, 85, 247));

            // إعادة ترتيب البطاقات عند تغيّر الحجم أو عند إنشاء اللوحة
            pnlStats.Resize += (s, e) => CenterCards(pnlStats, cw, ch, gap);
            // As in the sales window, this places the cards before any resize.
            pnlStats.HandleCreated += (s, e) => CenterCards(pnlStats, cw, ch, gap);

            grid = MakeGrid();
            grid.Columns.Add("colInv", "رقم المرتجع");
            grid.Columns.Add("colDate", "التاريخ");
            grid.Columns.Add("colCust", "العميل");
            grid.Columns.Add("colAmt", "قيمة المرتجع");
            grid.Columns.Add("colMeth", "طريقة الدفع");
            grid.Columns["colInv"].FillWeight = 90f;
            grid.Columns["colDate"].FillWeight = 100f;
            grid.Columns["colCust"].FillWeight = 160f;
            grid.Columns["colAmt"].FillWeight = 100f;
            grid.Columns["colMeth"].FillWeight = 100f;

            var footer = MakeFooter();
            var btnClose = FooterBtn(footer, "إغلاق", 10, 180, DialogResult.Cancel);
            var btnReload = FooterBtn(footer, "تحديث", 200, 150);
            Theme.StyleNeutralButton(btnClose, "close.png");
            Theme.StyleNewButton(btnReload, "reset.png");
            btnClose.Click += (s, e) => Close();
            btnReload.Click += (s, e) => Reload();

            // Same docking order: header, stats and footer are placed first, and the grid fills
            // what remains.
            Controls.Add(grid);
            Controls.Add(footer);
            Controls.Add(pnlStats);
            Controls.Add(header);
            this.CancelButton = btnClose;
        }

        void Reload()
        {
            // Both picker values lose their time part before the query, the same as in the sales
            // window.
            var list = Database.GetReturnsReport(dtFrom.Value.Date, dtTo.Value.Date);
            grid.Rows.Clear();
            double tot = 0;
            foreach (var sl in list)
            {
                // Math.Abs turns each total into a positive amount, so a Total of -45.5 shows as
                // 45.50 and adds 45.5 to tot.
                double amt = Math.Abs(sl.Total);
                grid.Rows.Add(sl.InvoiceNo,
                              sl.Date?.Length >= 10 ? sl.Date.Substring(0, 10) : sl.Date,
                              sl.CustomerName, amt.ToString("0.00"), sl.PayMethod);
                tot += amt;
            }
            // The count card still reads list.Count, so it shows 0 even though this placeholder
            // row is shown.
            if (list.Count == 0)
            {
                int idx = grid.Rows.Add("—", "—", "لا توجد مرتجعات", "—", "—");
                grid.Rows[idx].DefaultCellStyle.ForeColor = Theme.MutedText;
            }
            lblCount.Text = list.Count.ToString();
            lblTotal.Text = tot.ToString("0.00");
            // The guard avoids dividing by zero, which for doubles gives NaN. Example: amounts 30,
            // 20 and 10 give a total of 60.00 and an average of 20.00.
            lblAvg.Text = list.Count > 0 ? (tot / list.Count).ToString("0.00") : "0.00";
        }

        // ── دوال مساعدة ──
        static void MakeLabel(Panel p, string t, Font f, Color fg, int x, int y, int w, int h)
        {
            // Labels get fixed bounds in the header, with no docking or anchoring, so they stay
            // put when the window is resized.
            p.Controls.Add(new Label { Text = t, Font = f, ForeColor = fg,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(x, y, w, h) });
        }

        static DataGridView MakeGrid()
        {
            var g = new DataGridView();
            g.Dock = DockStyle.Fill;
            g.BackgroundColor = Color.White;
            g.BorderStyle = BorderStyle.FixedSingle;
            g.ReadOnly = true;
            g.AllowUserToAddRows = false;
            g.AllowUserToDeleteRows = false;
            g.AllowUserToResizeRows = false;
            g.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            g.MultiSelect = false;
            g.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            g.Font = Theme.FontInput;
            g.RowHeadersVisible = false;
            g.RightToLeft = RightToLeft.Yes;
            g.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            g.ColumnHeadersDefaultCellStyle.BackColor = Theme.SidebarBg;
            g.ColumnHeadersDefaultCellStyle.ForeColor = Theme.TextFg;
            g.ColumnHeadersDefaultCellStyle.Font = Theme.FontLabel;
            g.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            g.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            g.EnableHeadersVisualStyles = false;
            return g;
        }

        /// <summary>
        /// A 56-high panel docked at the bottom, holding the fixed-position footer buttons.
        /// </summary>
        static Panel MakeFooter() => new Panel { Dock = DockStyle.Bottom, Height = 56,
                               BackColor = Theme.SidebarBg, RightToLeft = RightToLeft.Yes };

        /// <summary>
        /// Same layout as in the sales window: 40 high and 8 pixels from the top of the footer.
        /// </summary>
        static Button FooterBtn(Panel p, string text, int x, int w,
                           DialogResult dr = DialogResult.None)
        {
            var b = new Button { Text = text, Font = Theme.FontButton,
                BackColor = Theme.ButtonBg, ForeColor = Theme.TextFg,
                FlatStyle = FlatStyle.System,
                Bounds = new Rectangle(x, 8, w, 40), DialogResult = dr };
            p.Controls.Add(b);
            return b;
        }

        /// <summary>
        /// Same card layout as in the sales window; only the number label is kept by the caller.
        /// </summary>
        static (Label numLbl, Label capLbl) MakeStatCard(Panel host, int cw, int ch,
            string num, string cap, Color accent)
        {
            var card = new Panel { Bounds = new Rectangle(0, 0, cw, ch), BackColor = Color.White };
            var strip = new Panel { Dock = DockStyle.Left, Width = 5, BackColor = accent };
            var numL = new Label { Text = num, Font = new Font("Tahoma", 15, FontStyle.Bold),
                ForeColor = accent, BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(8, 4, 60, ch - 8) };
            var capL = new Label { Text = cap, Font = Theme.FontLabel, ForeColor = Theme.MutedText,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(72, 4, cw - 80, ch - 8) };
            card.Controls.Add(numL); card.Controls.Add(capL); card.Controls.Add(strip);
            host.Controls.Add(card);
            return (numL, capL);
        }

        /// <summary>
        /// Same placement rule as in the sales window. With three cards in a 1100-wide panel, right
        /// is 1090 and the cards land at x 870, 638 and 406.
        /// </summary>
        static void CenterCards(Panel host, int cw, int ch, int gap)
        {
            var cards = new List<Panel>();
            foreach (Control c in host.Controls)
                if (c is Panel p && p.Width == cw) cards.Add(p);
            if (cards.Count == 0) return;
            int top = (host.ClientSize.Height - ch) / 2;
            int right = host.ClientSize.Width - 10;
            for (int i = 0; i < cards.Count; i++)
                cards[i].Location = new Point(right - ((i + 1) * cw) - (i * gap), top);
        }
    }
}
