/*
 * Shows outstanding invoices in a read-only grid with four summary cards, and lets the user narrow
 * the list by payment status. The constructor builds every control and then loads the data, so the
 * grid and card labels exist before anything writes to them. Reload fetches receivables from
 * Database into a cached list. ApplyFilter then rebuilds the rows and totals from that cache
 * alone, so changing the filter never queries again; only the refresh button does. Cell formatting
 * colors the remaining-amount and status columns, and the cards are repositioned whenever their
 * panel is resized.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CASHIR_C
{
    /// <summary>
    /// نافذة الذمم والآجل — تعرض الفواتير المعلقة
    /// (status = غير مسدد أو مسدد جزئي).
    /// تُستخدم لمتابعة المبالغ غير المسددة والتحصيل.
    /// </summary>
    public class ReceivablesForm : Form
    {
        private DataGridView grid;
        private ComboBox cmbFilter;
        private Label lblCount;
        private Label lblTotal;
        private Label lblPaid;
        private Label lblRemaining;

        /// <summary>
        /// Last list fetched by Reload; ApplyFilter only reads it, so the grid shows stale data
        /// until the next Reload.
        /// </summary>
        private List<Sale> _all = new List<Sale>();

        public ReceivablesForm()
        {
            Icon = Theme.LoadAppIcon();
            Text = "الذمم والآجل";
            ClientSize = new Size(1150, 680);
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Theme.WindowBg;
            Font = Theme.FontInput;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new Size(880, 520);

            // BuildUi must run first, because Reload calls ApplyFilter, which writes to grid and
            // the card labels and would hit null fields otherwise.
            BuildUi();
            Reload();
        }

        private void BuildUi()
        {
            // ========== أعلى — شريط العنوان + فلتر الحالة ==========
            var pnlTop = new Panel
            {
                Dock = DockStyle.Top,
                Height = 56,
                BackColor = Color.FromArgb(220, 38, 38), // أحمر — لتمييز لوحة الذمم
                RightToLeft = RightToLeft.Yes
            };
            var lblTitle = new Label
            {
                Text = "💵  الذمم والآجل",
                Font = new Font("Tahoma", 14, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(16, 14, 280, 28)
            };
            pnlTop.Controls.Add(lblTitle);

            // فلتر الحالة
            var lblFilter = new Label
            {
                Text = "الحالة:",
                Font = Theme.FontLabel,
                ForeColor = Color.White,
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(700, 16, 60, 24)
            };
            pnlTop.Controls.Add(lblFilter);
            cmbFilter = new ComboBox
            {
                Font = Theme.FontInput,
                DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Theme.FieldFill,
                Bounds = new Rectangle(766, 15, 200, 26)
            };
            // These texts are compared with Sale.Status by exact string equality in ApplyFilter
            // and GridCellFormatting, so they must match the stored status values character for
            // character.
            cmbFilter.Items.AddRange(new object[] { "الكل", "غير مسدد", "مسدد جزئي" });
            // Index 0 is set before the handler is attached on the next line, so no ApplyFilter
            // runs while grid is still unassigned.
            cmbFilter.SelectedIndex = 0;
            cmbFilter.SelectedIndexChanged += (s, e) => ApplyFilter();
            pnlTop.Controls.Add(cmbFilter);

            // ========== شريط الإحصائيات (يمين) ==========
            var pnlStats = new Panel
            {
                Dock = DockStyle.Top,
                Height = 68,
                BackColor = Theme.WindowBg
            };
            const int cardW = 220;
            const int cardH = 50;
            const int gap = 12;
            (lblCount, _) = AddStatCard(pnlStats, cardW, cardH, "0", "عدد الفواتير", Color.FromArgb(220, 38, 38));
            (lblTotal, _) = AddStatCard(pnlStats, cardW, cardH, "0", "إجمالي المستحق", Color.FromArgb(245, 158, 11));
            (lblPaid, _) = AddStatCard(pnlStats, cardW, cardH, "0", "المدفوع حتى الآن", Color.FromArgb(59, 130, 246));
            (lblRemaining, _) = AddStatCard(pnlStats, cardW, cardH, "0", "الرصيد المتبقي", Color.FromArgb(168, 85, 247));
            // Cards are positioned on HandleCreated as well as on Resize, because the panel's
            // final width is only known after docking layout.
            pnlStats.Resize += (s, e) => CenterStatCards(pnlStats, cardW, cardH, gap);
            pnlStats.HandleCreated += (s, e) => CenterStatCards(pnlStats, cardW, cardH, gap);

            // ========== الجدول ==========
            grid = MakeGrid();
            grid.Columns.Add("colInv", "رقم الفاتورة");
            grid.Columns.Add("colDate", "التاريخ");
            grid.Columns.Add("colCust", "العميل");
            grid.Columns.Add("colTot", "الإجمالي");
            grid.Columns.Add("colPaid", "المدفوع");
            grid.Columns.Add("colRem", "المتبقي");
            grid.Columns.Add("colStat", "الحالة");
            grid.Columns["colInv"].FillWeight = 80;
            grid.Columns["colDate"].FillWeight = 90;
            grid.Columns["colCust"].FillWeight = 140;
            grid.Columns["colTot"].FillWeight = 90;
            grid.Columns["colPaid"].FillWeight = 90;
            grid.Columns["colRem"].FillWeight = 90;
            grid.Columns["colStat"].FillWeight = 90;
            // FillWeights are relative: they sum to 670, so the customer column takes 140/670,
            // about 21% of the grid width.
            grid.CellFormatting += GridCellFormatting;

            // ========== أزرار ==========
            var pnlBtns = new Panel { Dock = DockStyle.Bottom, Height = 56, BackColor = Theme.SidebarBg, RightToLeft = RightToLeft.Yes };
            var btnClose = FooterBtn(pnlBtns, "إغلاق", 10, 180, DialogResult.Cancel);
            var btnRefresh = FooterBtn(pnlBtns, "تحديث", 200, 150);
            Theme.StyleNeutralButton(btnClose, "close.png");
            Theme.StyleNewButton(btnRefresh, "reset.png");
            btnClose.Click += (s, e) => Close();
            btnRefresh.Click += (s, e) => Reload();

            // Docked controls added later are laid out first, so pnlTop takes the top edge, then
            // pnlStats below it and pnlBtns at the bottom, and the fill grid gets what remains.
            Controls.Add(grid);
            Controls.Add(pnlBtns);
            Controls.Add(pnlStats);
            Controls.Add(pnlTop);
            // Esc triggers btnClose, which closes the form through its Click handler.
            CancelButton = btnClose;
        }

        private void Reload()
        {
            _all = Database.GetReceivables();
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            // Falls back to the "all" entry when nothing is selected or the combo is null, so the
            // whole cache is shown.
            string sel = cmbFilter?.SelectedItem as string ?? "الكل";
            // For "all", data is the cached list itself rather than a copy; FindAll returns a new
            // list, which is empty when no status matches.
            List<Sale> data = sel == "الكل" ? _all : _all.FindAll(s => s.Status == sel);

            grid.Rows.Clear();
            double totalDue = 0, totalPaid = 0;
            foreach (Sale s in data)
            {
                // The remaining amount is computed per row, e.g. Total 150 and Paid 40 give
                // 110.00; it is shown negative if Paid exceeds Total.
                double rem = s.Total - s.Paid;
                grid.Rows.Add(new object[] {
                    s.InvoiceNo,
                    s.Date?.Length >= 10 ? s.Date.Substring(0, 10) : s.Date,
                    s.CustomerName,
                    s.Total.ToString("0.00"),
                    s.Paid.ToString("0.00"),
                    rem.ToString("0.00"),
                    s.Status
                });
                totalDue += s.Total;
                totalPaid += s.Paid;
            }
            // Adds a single muted placeholder row when the filter matches nothing; it is not
            // counted, because the cards use data.Count.
            if (data.Count == 0)
            {
                int r = grid.Rows.Add(new object[] { "—", "—", "لا توجد ذمم مستحقة", "—", "—", "—", "—" });
                grid.Rows[r].DefaultCellStyle.ForeColor = Theme.MutedText;
            }

            lblCount.Text = data.Count.ToString();
            lblTotal.Text = totalDue.ToString("0.00");
            lblPaid.Text = totalPaid.ToString("0.00");
            // The balance comes from the two running sums, e.g. totals 500 and 120 give 380.00, so
            // it always equals the sum of the per-row remaining values.
            lblRemaining.Text = (totalDue - totalPaid).ToString("0.00");
        }

        private void GridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Header cells arrive with RowIndex -1 and keep the header style.
            if (e.RowIndex < 0) return;
            // Columns are matched by name, so changing their order in BuildUi doesn't break the
            // coloring.
            string col = grid.Columns[e.ColumnIndex].Name;
            if (col == "colRem")
            {
                e.CellStyle.ForeColor = Color.FromArgb(180, 30, 30);
                e.CellStyle.Font = Theme.FontLabel;
            }
            else if (col == "colStat")
            {
                // A null value becomes an empty string, which matches neither status and keeps the
                // default style.
                string v = e.Value as string ?? "";
                if (v == "غير مسدد")
                {
                    e.CellStyle.ForeColor = Color.FromArgb(180, 30, 30);
                    e.CellStyle.Font = Theme.FontLabel;
                }
                else if (v == "مسدد جزئي")
                {
                    e.CellStyle.ForeColor = Color.FromArgb(180, 110, 20);
                    e.CellStyle.Font = Theme.FontLabel;
                }
            }
        }

        private static DataGridView MakeGrid()
        {
            // Read-only, single full-row selection and Fill sizing mean column widths follow the
            // FillWeights set in BuildUi.
            return new DataGridView
            {
                Dock = DockStyle.Fill,
                BackgroundColor = Color.White,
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
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                ColumnHeadersDefaultCellStyle = { BackColor = Theme.SidebarBg, ForeColor = Theme.TextFg, Font = Theme.FontLabel, Alignment = DataGridViewContentAlignment.MiddleLeft },
                DefaultCellStyle = { Alignment = DataGridViewContentAlignment.MiddleLeft },
                EnableHeadersVisualStyles = false
            };
        }

        /// <summary>
        /// Creates a 40-pixel-high button at y 8 inside the 56-pixel panel, adds it to p and
        /// returns it; dr defaults to None, so only the close button carries a dialog result.
        /// </summary>
        private static Button FooterBtn(Panel p, string t, int x, int w, DialogResult dr = DialogResult.None)
        {
            var b = new Button
            {
                Text = t,
                Font = Theme.FontButton,
                BackColor = Theme.ButtonBg,
                ForeColor = Theme.TextFg,
                FlatStyle = FlatStyle.System,
                Bounds = new Rectangle(x, 8, w, 40),
                DialogResult = dr
            };
            p.Controls.Add(b);
            return b;
        }

        private static (Label lblNum, Label lblCap) AddStatCard(Panel host, int cw, int ch, string num, string cap, Color accent)
        {
            // Every card starts at the origin with width cw; CenterStatCards later moves it and
            // finds it again by that width.
            var card = new Panel { Bounds = new Rectangle(0, 0, cw, ch), BackColor = Color.White };
            // The stripe is added to card last, so it is docked along the left edge while the
            // labels keep their fixed bounds beside it.
            var stripe = new Panel { Dock = DockStyle.Left, Width = 5, BackColor = accent };
            var lblNum = new Label
            {
                Text = num,
                Font = new Font("Tahoma", 15, FontStyle.Bold),
                ForeColor = accent,
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(8, 4, 60, ch - 8)
            };
            var lblCapLbl = new Label
            {
                Text = cap,
                Font = Theme.FontLabel,
                ForeColor = Theme.MutedText,
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(72, 4, cw - 80, ch - 8)
            };
            card.Controls.Add(lblNum);
            card.Controls.Add(lblCapLbl);
            card.Controls.Add(stripe);
            host.Controls.Add(card);
            return (lblNum, lblCapLbl);
        }

        private static void CenterStatCards(Panel host, int cw, int ch, int gap)
        {
            var panels = new List<Panel>();
            foreach (Control c in host.Controls)
                if (c is Panel pnl && pnl.Width == cw) panels.Add(pnl);
            if (panels.Count == 0) return;
            // Vertically centers the cards: with a 68-pixel panel and 50-pixel cards, y is 9.
            int y = (host.ClientSize.Height - ch) / 2;
            // Cards are laid out leftward from a 10-pixel right margin, in the order they were
            // added, so the invoice-count card is rightmost.
            int right = host.ClientSize.Width - 10;
            // With width 1150, right is 1140 and the cards get x values of 920, 688, 456 and 224,
            // each 220 wide with 12-pixel gaps.
            for (int i = 0; i < panels.Count; i++)
                panels[i].Location = new Point(right - (i + 1) * cw - i * gap, y);
        }
    }
}
