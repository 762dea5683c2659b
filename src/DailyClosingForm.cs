/*
 * Shows one day's closing per cashier: a grid row each, six total cards, and four payment-method
 * cards. Reload is the single data path. It reads the picker's date, asks Database.GetDailyClosing
 * for per-cashier rows, fills the grid and sums the totals. It then asks Database.GetPayMethodSums
 * for the method breakdown. Reload keeps both results in _lastRows and _lastPayMethods, so the
 * print button sends the printer exactly what is on screen without querying again. BuildUi must
 * run before Reload, since Reload writes into the grid and labels it creates.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CASHIR_C
{
    /// <summary>
    /// الإقفال اليومي يلخص دخول/خصم/مرتجع/متبقي/عجز كل موظف عن اليوم المحدد،
    /// مجمّعاً حسب المجموعة (الفئة).
    /// </summary>
    public class DailyClosingForm : Form
    {
        /// <summary>
        /// Only the date part of its value is used, so the time of day stored in the picker never
        /// affects which day is reported.
        /// </summary>
        private DateTimePicker dtDate;
        private DataGridView grid;
        private Label lblHeader;
        private Label lblTotalSales;
        private Label lblTotalDiscount;
        private Label lblTotalReturns;
        private Label lblTotalCredit;
        private Label lblTotalShortage;
        /// <summary>
        /// All six total labels are the value labels returned by MakeStatCard. Reload overwrites
        /// their text on every run.
        /// </summary>
        private Label lblNet;
        // ملخص توزيع طرق الدفع لكل الفواتير في اليوم المحدد
        private Label lblPayCash;
        private Label lblPayCard;
        private Label lblPayTransfer;
        /// <summary>
        /// These four are filled from the payment-method dictionary by fixed keys, not by iterating
        /// it. Methods with other keys are never shown.
        /// </summary>
        private Label lblPayCredit;
        // بيانات آخر تقرير محسوب لتزويد الطباعة بها دون إعادة الحساب
        private List<DailyClosingRow> _lastRows;
        private Dictionary<string, double> _lastPayMethods;

        /// <summary>
        /// Reload is called last because it reads dtDate and writes into grid and the labels, all
        /// of which are created in BuildUi.
        /// </summary>
        public DailyClosingForm()
        {
            Icon = Theme.LoadAppIcon();
            Text = "الإقفال اليومي";
            ClientSize = new System.Drawing.Size(1320, 720);
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Theme.WindowBg;
            Font = Theme.FontInput;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new System.Drawing.Size(1000, 600);
            BuildUi();
            Reload();
        }

        /// <summary>
        /// Creates the header with its date controls, the stats row, the payment panel, the grid
        /// and the close bar, then adds them in docking order.
        /// </summary>
        private void BuildUi()
        {
            // ═══ شريط العنوان ═══
            Panel pnlHeader = new Panel
            {
                Dock = DockStyle.Top, Height = 56,
                BackColor = Theme.SidebarTitleBg,
                RightToLeft = RightToLeft.Yes,
            };
            lblHeader = new Label
            {
                Text = "🧾  الإقفال اليومي",
                Font = new System.Drawing.Font("Tahoma", 15F, System.Drawing.FontStyle.Bold),
                ForeColor = System.Drawing.Color.White,
                BackColor = System.Drawing.Color.Transparent,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Bounds = new System.Drawing.Rectangle(10, 6, 360, 44),
            };

            // تحديد التاريخ — يُعرض في شريط العنوان لتوفير مساحة الشبكة
            Label lblDateC = new Label
            {
                Text = "التاريخ:",
                Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold),
                ForeColor = System.Drawing.Color.White,
                BackColor = System.Drawing.Color.Transparent,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Bounds = new System.Drawing.Rectangle(380, 14, 75, 28),
            };
            dtDate = new DateTimePicker
            {
                Format = DateTimePickerFormat.Short,
                Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold),
                Bounds = new System.Drawing.Rectangle(463, 14, 150, 28),
            };
            // Every date change triggers a full Reload: two database calls plus rebuilding the
            // grid. Scrolling through dates therefore queries once per step.
            dtDate.ValueChanged += delegate { Reload(); };

            Button btnReload = new Button
            {
                Text = "تحديث",
                Bounds = new System.Drawing.Rectangle(623, 10, 120, 36),
                Font = Theme.FontButton,
            };
            Theme.StyleNeutralButton(btnReload, "reset.png");
            // Refresh re-runs the same Reload for the same date, picking up invoices saved since
            // the last load.
            btnReload.Click += delegate { Reload(); };

            // ═══ زر الطباعة ═══
            Button btnPrintByEmp = new Button
            {
                Text = "طباعة",
                Bounds = new System.Drawing.Rectangle(753, 10, 120, 36),
                Font = Theme.FontButton,
            };
            Theme.StyleNeutralButton(btnPrintByEmp, "print.png");
            // Printing uses the cached results of the last Reload rather than re-reading the
            // database.
            btnPrintByEmp.Click += BtnPrint_Click;

            pnlHeader.Controls.Add(lblHeader);
            pnlHeader.Controls.Add(lblDateC);
            pnlHeader.Controls.Add(dtDate);
            pnlHeader.Controls.Add(btnReload);
            pnlHeader.Controls.Add(btnPrintByEmp);

            // ═══ بطاقات الإجماليات ═══
            Panel pnlStats = new Panel
            {
                Dock = DockStyle.Top, Height = 100,
                BackColor = Theme.WindowBg,
                Padding = new Padding(16, 12, 16, 12),
                RightToLeft = RightToLeft.Yes,
            };
            // Card x position is statLPad + i × (statW + statGap). For i = 0..5 this gives 16,
            // 228, 440, 652, 864 and 1076. The last card ends at 1276, inside the default 1320 px
            // width.
            const int statW = 200;
            const int statH = 76;
            const int statGap = 12;
            const int statLPad = 16; // padding left
            const int statTPad = 12; // padding top
            var pSales  = MakeStatCard("دخول اليوم", System.Drawing.Color.FromArgb(34, 197, 94));
            var pDisc   = MakeStatCard("الخصم",       System.Drawing.Color.FromArgb(14, 165, 233));
            var pRet    = MakeStatCard("المرتجع",     System.Drawing.Color.FromArgb(245, 158, 11));
            var pCredit = MakeStatCard("المتبقي (آجل)", System.Drawing.Color.FromArgb(220, 38, 38));
            var pShort  = MakeStatCard("العجز",        System.Drawing.Color.FromArgb(168, 85, 247));
            var pNet    = MakeStatCard("الصافي",       System.Drawing.Color.FromArgb(59, 130, 246));
            lblTotalSales    = pSales.Item2;
            lblTotalDiscount = pDisc.Item2;
            lblTotalReturns  = pRet.Item2;
            lblTotalCredit   = pCredit.Item2;
            lblTotalShortage = pShort.Item2;
            lblNet           = pNet.Item2;
            pSales.Item1.Location  = new System.Drawing.Point(statLPad + 0 * (statW + statGap), statTPad);
            pDisc.Item1.Location   = new System.Drawing.Point(statLPad + 1 * (statW + statGap), statTPad);
            pRet.Item1.Location    = new System.Drawing.Point(statLPad + 2 * (statW + statGap), statTPad);
            pCredit.Item1.Location = new System.Drawing.Point(statLPad + 3 * (statW + statGap), statTPad);
            pShort.Item1.Location  = new System.Drawing.Point(statLPad + 4 * (statW + statGap), statTPad);
            pNet.Item1.Location    = new System.Drawing.Point(statLPad + 5 * (statW + statGap), statTPad);
            // All six cards get the same 200×76 size. MakeStatCard's inner labels are 190 px wide
            // at x = 5, which assumes this 200 px width.
            pNet.Item1.Size = pShort.Item1.Size = pCredit.Item1.Size = pRet.Item1.Size = pDisc.Item1.Size = pSales.Item1.Size =
                new System.Drawing.Size(statW, statH);
            pnlStats.Controls.Add(pSales.Item1);
            pnlStats.Controls.Add(pDisc.Item1);
            pnlStats.Controls.Add(pRet.Item1);
            pnlStats.Controls.Add(pCredit.Item1);
            pnlStats.Controls.Add(pShort.Item1);
            pnlStats.Controls.Add(pNet.Item1);

            // ═══ الجدول ═══
            grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                BackgroundColor = System.Drawing.Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular),
                RowTemplate = { Height = 34 },
                RowHeadersVisible = false,
                RightToLeft = RightToLeft.Yes,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
            };
            // EnableHeadersVisualStyles is turned off a few lines below. Without that, the
            // visual-styles renderer would ignore these header colours.
            grid.ColumnHeadersDefaultCellStyle.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            grid.ColumnHeadersDefaultCellStyle.BackColor = Theme.SidebarBg;
            grid.ColumnHeadersDefaultCellStyle.ForeColor = Theme.TextFg;
            grid.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            grid.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            grid.EnableHeadersVisualStyles = false;
            // The column order must match the argument order in AddRow and the eight values in the
            // empty-day placeholder row. Cells are added by position, not by name.
            grid.Columns.Add("colEmp", "الموظف");
            grid.Columns.Add("colGroup", "المجموعة");
            grid.Columns.Add("colSales", "دخول اليوم");
            grid.Columns.Add("colDiscount", "الخصم");
            grid.Columns.Add("colReturns", "المرتجع");
            grid.Columns.Add("colCredit", "المتبقي (آجل)");
            grid.Columns.Add("colShortage", "العجز");
            grid.Columns.Add("colNet", "الصافي");
            grid.Columns["colEmp"].FillWeight = 100;
            // Every other column keeps the default weight of 100, so only the group column gets a
            // narrower share of the filled width.
            grid.Columns["colGroup"].FillWeight = 70;

            // ═══ شريط سفلي للأزرار ═══
            Panel pnlBottom = new Panel
            {
                Dock = DockStyle.Bottom, Height = 56,
                BackColor = Theme.SidebarBg,
                Padding = new Padding(10, 8, 10, 8),
                RightToLeft = RightToLeft.Yes,
            };
            Button btnClose = new Button
            {
                Text = "إغلاق",
                Bounds = new System.Drawing.Rectangle(10, 8, 180, 40),
                DialogResult = DialogResult.Cancel,
            };
            Theme.StyleNeutralButton(btnClose, "close.png");
            btnClose.Click += delegate { Close(); };
            pnlBottom.Controls.Add(btnClose);

            // ═══ لوحة توزيع طرق الدفع ═══
            // بطاقات متعادلة العرض مع تظليل خفيف للتمييز بين الأشكال،
            // دون شحن اللون بالكثافة (يظل بصرياً هادئاً مقارنةً بشريط الإجماليات).
            Panel pnlPays = new Panel
            {
                Dock = DockStyle.Top, Height = 88,
                BackColor = System.Drawing.Color.FromArgb(18, 27, 50),
                RightToLeft = RightToLeft.Yes,
            };
            Label lblPaysTitle = new Label
            {
                Text = "توزيع طرق الدفع",
                Font = new System.Drawing.Font("Tahoma", 8.5F, System.Drawing.FontStyle.Bold),
                ForeColor = System.Drawing.Color.FromArgb(110, 150, 210),
                BackColor = System.Drawing.Color.Transparent,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Bounds = new System.Drawing.Rectangle(16, 1, 200, 18),
            };
            pnlPays.Controls.Add(lblPaysTitle);
            // Draws two thin, semi-transparent lines on each repaint. One is a rule under the
            // title at y = 21, inset 16 px from both sides; the other is a border along the
            // panel's top edge. Both use the panel's current width, so they follow resizing. The
            // pen is disposed after each paint.
            pnlPays.Paint += delegate(object s, PaintEventArgs ev)
            {
                using (var sep = new System.Drawing.Pen(System.Drawing.Color.FromArgb(35, 80, 140, 255), 1))
                {
                    ev.Graphics.DrawLine(sep, 16, 21, ((Panel)s).Width - 16, 21);
                    ev.Graphics.DrawLine(sep, 0, 0, ((Panel)s).Width, 0);
                }
            };

            // payTPad = 24 places the cards just below the title rule drawn at y = 21. Card 3
            // starts at 16 + 3 × (240 + 14) = 778 and ends at 1018.
            const int payCardW = 240;
            const int payCardH = 58;
            const int payGap = 14;
            const int payLPad = 16;
            const int payTPad = 24;

            var pCash  = MakePayCard("نقدي", System.Drawing.Color.FromArgb(34, 197, 94),
                payCardW, payCardH);
            var pCardP = MakePayCard("شبكة", System.Drawing.Color.FromArgb(14, 165, 233),
                payCardW, payCardH);
            var pXfer  = MakePayCard("تحويل", System.Drawing.Color.FromArgb(168, 85, 247),
                payCardW, payCardH);
            var pCred  = MakePayCard("آجل", System.Drawing.Color.FromArgb(239, 68, 68),
                payCardW, payCardH);

            // Bounds are set here because MakePayCard uses w and h only to place its inner labels,
            // not to size the card itself.
            pCash.Item1.Bounds  = new System.Drawing.Rectangle(payLPad + 0 * (payCardW + payGap), payTPad, payCardW, payCardH);
            pCardP.Item1.Bounds = new System.Drawing.Rectangle(payLPad + 1 * (payCardW + payGap), payTPad, payCardW, payCardH);
            pXfer.Item1.Bounds  = new System.Drawing.Rectangle(payLPad + 2 * (payCardW + payGap), payTPad, payCardW, payCardH);
            pCred.Item1.Bounds  = new System.Drawing.Rectangle(payLPad + 3 * (payCardW + payGap), payTPad, payCardW, payCardH);

            lblPayCash     = pCash.Item2;
            lblPayCard     = pCardP.Item2;
            lblPayTransfer = pXfer.Item2;
            lblPayCredit   = pCred.Item2;

            pnlPays.Controls.Add(pCash.Item1);
            pnlPays.Controls.Add(pCardP.Item1);
            pnlPays.Controls.Add(pXfer.Item1);
            pnlPays.Controls.Add(pCred.Item1);

            // The Fill grid is added first, and the header is added last so it docks outermost.
            // Below it come the stats row and then the payment panel, all docked Top, with the
            // close bar at the bottom.
            Controls.Add(grid);
            Controls.Add(pnlBottom);
            Controls.Add(pnlPays);
            Controls.Add(pnlStats);
            Controls.Add(pnlHeader);
            // Escape triggers btnClose. Its DialogResult of Cancel also ends the dialog when this
            // form is shown modally from the reports page.
            CancelButton = btnClose;
        }

        /// <summary>إنشاء بطاقة ملخص طريقة دفع واحدة (مبلغ + تسمية).</summary>
        private (Panel, Label) MakePayCard(string caption,
            System.Drawing.Color accent, int w, int h)
        {
            // Returns the card together with its value label, so the caller can position the card
            // and keep the label for Reload to update. The amount sits near the top and the
            // caption is anchored to the bottom: for h = 58 the caption sits at y = 36.
            Panel card = new Panel
            {
                BackColor = System.Drawing.Color.FromArgb(26, 38, 66),
            };
            Panel strip = new Panel
            {
                Dock = DockStyle.Top, Height = 3,
                BackColor = accent,
            };
            // Shows "0.00" only until the first Reload writes the real sum.
            Label lblVal = new Label
            {
                Text = "0.00",
                Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold),
                ForeColor = accent,
                BackColor = System.Drawing.Color.Transparent,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Bounds = new System.Drawing.Rectangle(4, 6, w - 8, 24),
            };
            Label lblCap = new Label
            {
                Text = caption,
                Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold),
                ForeColor = System.Drawing.Color.FromArgb(140, 170, 215),
                BackColor = System.Drawing.Color.Transparent,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Bounds = new System.Drawing.Rectangle(4, h - 22, w - 8, 18),
            };
            card.Controls.Add(strip);
            card.Controls.Add(lblVal);
            card.Controls.Add(lblCap);
            return (card, lblVal);
        }

        /// <summary>
        /// Same pattern as MakePayCard, but with fixed inner coordinates. It depends on the caller
        /// giving it a 200×76 size, which BuildUi does.
        /// </summary>
        private (Panel, Label) MakeStatCard(string caption, System.Drawing.Color accent)
        {
            Panel card = new Panel
            {
                BackColor = System.Drawing.Color.White,
                BorderStyle = BorderStyle.FixedSingle,
            };
            Panel strip = new Panel
            {
                Dock = DockStyle.Top, Height = 4,
                BackColor = accent,
            };
            Label lblVal = new Label
            {
                Text = "0.00",
                Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold),
                ForeColor = accent,
                BackColor = System.Drawing.Color.Transparent,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Bounds = new System.Drawing.Rectangle(5, 12, 190, 32),
            };
            Label lblCap = new Label
            {
                Text = caption,
                Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold),
                ForeColor = Theme.MutedText,
                BackColor = System.Drawing.Color.Transparent,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Bounds = new System.Drawing.Rectangle(5, 46, 190, 22),
            };
            card.Controls.Add(strip);
            card.Controls.Add(lblVal);
            card.Controls.Add(lblCap);
            return (card, lblVal);
        }

        /// <summary>
        /// Rebuilds everything for the picked date. It sets the header text, clears and refills the
        /// grid, sums the totals, then fetches and shows the payment-method sums. Both result sets
        /// are cached for printing.
        /// </summary>
        private void Reload()
        {
            // The date is formatted with InvariantCulture, so the header always shows Gregorian
            // yyyy-MM-dd digits whatever the current UI culture.
            DateTime date = dtDate.Value.Date;
            // تحديث العنوان بحيث يعكس التاريخ المحدد
            lblHeader.Text = "🧾  الإقفال اليومي — " + date.ToString(
                "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            // The grid must be cleared first, otherwise each reload would append another copy of
            // the rows.
            grid.Rows.Clear();

            List<DailyClosingRow> rows = Database.GetDailyClosing(date);
            // The cache is replaced before the loop, so it holds the exact list used to build the
            // grid.
            _lastRows = rows;
            double totalSales = 0, totalDiscount = 0, totalReturns = 0, totalCredit = 0, totalShort = 0;
            foreach (var r in rows)
            {
                AddRow(r.CashierName, r.GroupLabel, r.Sales, r.Discount, r.Returns, r.Credit, r.Shortage);
                totalSales    += r.Sales;
                totalDiscount += r.Discount;
                totalReturns  += r.Returns;
                totalCredit   += r.Credit;
                totalShort    += r.Shortage;
            }
            // An empty day gets one muted italic row instead of a blank grid. It is display-only:
            // the totals stay at 0 and _lastRows stays empty.
            if (rows.Count == 0)
            {
                int idx = grid.Rows.Add("لا توجد فواتير لهذا اليوم", "—", "0.00", "0.00", "0.00", "0.00", "0.00", "0.00");
                grid.Rows[idx].DefaultCellStyle.ForeColor = Theme.MutedText;
                grid.Rows[idx].DefaultCellStyle.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Italic);
            }
            // Discount is summed and displayed but not subtracted. For sales 1000, discount 30,
            // returns 50, credit 200 and shortage 10, net is 1000 − 50 − 200 − 10 = 740. AddRow
            // uses the same formula per row, so the card equals the sum of the row nets.
            double net = totalSales - totalReturns - totalCredit - totalShort;

            lblTotalSales.Text    = totalSales.ToString("0.00");
            lblTotalDiscount.Text = totalDiscount.ToString("0.00");
            lblTotalReturns.Text  = totalReturns.ToString("0.00");
            lblTotalCredit.Text   = totalCredit.ToString("0.00");
            lblTotalShortage.Text = totalShort.ToString("0.00");
            lblNet.Text           = net.ToString("0.00");

            // ═══ توزيع طرق الدفع لليوم المحدد ═══
            var pm = Database.GetPayMethodSums(date);
            // A method with no entry in the dictionary shows 0 instead of throwing. The keys must
            // match the method names stored with the invoices exactly.
            Func<string, double> pmGet = (string k) => pm.ContainsKey(k) ? pm[k] : 0;
            // The whole dictionary is cached, including any keys not shown on the four cards, and
            // passed unchanged to the printer.
            _lastPayMethods = pm;
            lblPayCash.Text     = pmGet("نقدي").ToString("0.00");
            lblPayCard.Text     = pmGet("شبكة").ToString("0.00");
            lblPayTransfer.Text = pmGet("تحويل").ToString("0.00");
            lblPayCredit.Text   = pmGet("آجل").ToString("0.00");
        }

        /// <summary>
        /// Prints the last loaded rows and sums under the picker's current date. If the caches are
        /// still null, empty collections are passed so the printer never receives null.
        /// </summary>
        private void BtnPrint_Click(object sender, EventArgs e)
        {
            DailyClosingPrinter.Print(this, dtDate.Value.Date, _lastRows ?? new List<DailyClosingRow>(),
                _lastPayMethods ?? new Dictionary<string, double>());
        }

        /// <summary>
        /// Appends one formatted row and colours each amount column to match its stat card. The net
        /// cell is also bolded.
        /// </summary>
        private void AddRow(string emp, string group, double sales, double discount, double returns, double credit, double shortage)
        {
            // The row net is recomputed here from the same components as the total net. For sales
            // 500, returns 20, credit 100 and shortage 0, it gives 380.
            double net = sales - returns - credit - shortage;
            int idx = grid.Rows.Add(
                emp,
                group,
                sales.ToString("0.00"),
                discount.ToString("0.00"),
                returns.ToString("0.00"),
                credit.ToString("0.00"),
                shortage.ToString("0.00"),
                net.ToString("0.00"));
            // Colours are set per cell on each new row, so they apply only to data rows and never
            // to the empty-day placeholder.
            grid.Rows[idx].Cells["colSales"].Style.ForeColor     = System.Drawing.Color.FromArgb(34, 197, 94);
            grid.Rows[idx].Cells["colDiscount"].Style.ForeColor  = System.Drawing.Color.FromArgb(14, 165, 233);
            grid.Rows[idx].Cells["colReturns"].Style.ForeColor   = System.Drawing.Color.FromArgb(245, 158, 11);
            grid.Rows[idx].Cells["colCredit"].Style.ForeColor    = System.Drawing.Color.FromArgb(220, 38, 38);
            grid.Rows[idx].Cells["colShortage"].Style.ForeColor  = System.Drawing.Color.FromArgb(168, 85, 247);
            grid.Rows[idx].Cells["colNet"].Style.ForeColor       = System.Drawing.Color.FromArgb(59, 130, 246);
            grid.Rows[idx].Cells["colNet"].Style.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
        }
    }
}
