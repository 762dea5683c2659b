/*
 * Lists every customer from Database.GetCustomerReport with invoice count, total purchases, amount
 * paid and outstanding balance, and counts how many still owe money. Reload refills the grid and
 * the three summary cards in one pass. It runs once from the constructor after BuildUi and again
 * from the refresh button. Balance cells that count as owing get their own red bold style when a
 * row is added. The sales and paid columns are coloured on every paint by the CellFormatting
 * handler.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CASHIR_C
{
    public class CustomerReportForm : Form
    {
        private DataGridView grid;
        /// <summary>
        /// Replaced wholesale on each Reload.
        /// </summary>
        private List<CustomerBalanceRow> _rows = new List<CustomerBalanceRow>();
        private Label lblTotal, lblHasBalance, lblNoBalance;

        public CustomerReportForm()
        {
            Icon = Theme.LoadAppIcon();
            Text            = "تقرير العملاء";
            ClientSize      = new Size(1100, 680);
            StartPosition   = FormStartPosition.CenterParent;
            BackColor       = Theme.WindowBg;
            Font            = Theme.FontInput;
            RightToLeft     = RightToLeft.Yes;
            RightToLeftLayout = true;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize     = new Size(860, 520);

            // BuildUi creates the grid and card labels that Reload writes to, so it must come
            // first.
            BuildUi();
            Reload();
        }

        private void BuildUi()
        {
            // Banner
            var banner = new Panel { Dock = DockStyle.Top, Height = 56, BackColor = Color.FromArgb(20, 184, 166), RightToLeft = RightToLeft.Yes };
            banner.Controls.Add(new Label { Text = "👥  تقرير العملاء", Font = new Font("Tahoma", 14, FontStyle.Bold),
                ForeColor = Color.White, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(16, 14, 300, 28) });

            // Stats
            var pnlStats = new Panel { Dock = DockStyle.Top, Height = 68, BackColor = Theme.WindowBg };
            const int stw = 220, sth = 50, sgap = 12;
            lblTotal      = MakeStatCard(pnlStats, stw, sth, "0", "إجمالي العملاء",           Color.FromArgb(20, 184, 166));
            lblHasBalance = MakeStatCard(pnlStats, stw, sth, "0", "لديهم رصيد مستحق",        Color.FromArgb(220, 38, 38));
            lblNoBalance  = MakeStatCard(pnlStats, stw, sth, "0", "تم السداد بالكامل",        Color.FromArgb(34, 197, 94));
            // Resize repositions the cards whenever the panel's width changes. HandleCreated gives
            // them their first placement once the panel has a size.
            pnlStats.Resize       += (s, e) => CenterCards(pnlStats, stw, sth, sgap);
            pnlStats.HandleCreated+= (s, e) => CenterCards(pnlStats, stw, sth, sgap);

            // Grid
            grid = MakeGrid();
            grid.Columns.Add("colName",     "اسم العميل");
            grid.Columns.Add("colPhone",    "الهاتف");
            grid.Columns.Add("colCount",    "عدد الفواتير");
            grid.Columns.Add("colSales",    "إجمالي المشتريات");
            grid.Columns.Add("colPaid",     "المدفوع");
            grid.Columns.Add("colBalance",  "الرصيد المستحق");

            grid.Columns["colName"   ].FillWeight = 160f;
            grid.Columns["colPhone"  ].FillWeight = 100f;
            grid.Columns["colCount"  ].FillWeight = 80f;
            grid.Columns["colSales"  ].FillWeight = 120f;
            grid.Columns["colPaid"   ].FillWeight = 100f;
            grid.Columns["colBalance"].FillWeight = 120f;

            // The handler colours by column name, so the column names added above must stay in
            // step with it.
            grid.CellFormatting += GridCellFormatting;

            // Footer
            var footer   = new Panel { Dock = DockStyle.Bottom, Height = 56, BackColor = Theme.SidebarBg, RightToLeft = RightToLeft.Yes };
            var btnClose = FooterBtn(footer, "إغلاق", 10,  180, DialogResult.Cancel);
            var btnReset = FooterBtn(footer, "تحديث", 200, 150);
            Theme.StyleNeutralButton(btnClose, "close.png");
            Theme.StyleNewButton(btnReset, "reset.png");
            btnClose.Click += (s, e) => Close();
            btnReset.Click += (s, e) => Reload();

            // Added in reverse docking order: the banner and stats dock top first, then the footer
            // bottom, and the grid fills the remaining space.
            Controls.Add(grid);
            Controls.Add(footer);
            Controls.Add(pnlStats);
            Controls.Add(banner);
            CancelButton = btnClose;
        }

        private void Reload()
        {
            _rows = Database.GetCustomerReport();
            grid.Rows.Clear();
            int hasBal = 0, noBal = 0;
            foreach (var r in _rows)
            {
                double bal = r.Balance;
                // InvoiceCount is added unformatted, while the money values are always shown with
                // two decimals.
                int rowIdx = grid.Rows.Add(r.CustomerName, r.Phone, r.InvoiceCount,
                    r.TotalSales.ToString("0.00"), r.TotalPaid.ToString("0.00"), bal.ToString("0.00"));
                // Balances of half a cent or less count as settled, so a 0.004 remainder shows
                // "0.00" and goes to noBal, while 0.01 counts as owing. Negative balances also
                // count as settled.
                if (bal > 0.005)
                {
                    hasBal++;
                    // The style is set on the cell itself and survives repaints. It is created
                    // fresh each Reload because Rows.Clear removed the old rows.
                    grid.Rows[rowIdx].Cells["colBalance"].Style.ForeColor = Color.FromArgb(180, 30, 30);
                    grid.Rows[rowIdx].Cells["colBalance"].Style.Font = Theme.FontLabel;
                }
                else noBal++;
            }
            // The placeholder row keeps the grid from looking broken. The sales and paid columns
            // of this row are still coloured by GridCellFormatting.
            if (_rows.Count == 0)
            {
                int idx = grid.Rows.Add("لا يوجد عملاء", "—", "—", "—", "—", "—");
                grid.Rows[idx].DefaultCellStyle.ForeColor = Theme.MutedText;
            }
            // Every customer lands in exactly one of hasBal or noBal, so the two counts always add
            // up to the total.
            lblTotal.Text      = _rows.Count.ToString();
            lblHasBalance.Text = hasBal.ToString();
            lblNoBalance.Text  = noBal.ToString();
        }

        private void GridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Negative row index means the column header, which keeps its header style.
            if (e.RowIndex < 0) return;
            var col = grid.Columns[e.ColumnIndex].Name;
            if (col == "colSales")
                e.CellStyle.ForeColor = Color.FromArgb(34, 197, 94);
            else if (col == "colPaid")
                e.CellStyle.ForeColor = Color.FromArgb(59, 130, 246);
        }

        private static DataGridView MakeGrid() => new DataGridView
        {
            Dock = DockStyle.Fill, BackgroundColor = Color.White, BorderStyle = BorderStyle.FixedSingle,
            ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            MultiSelect = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            Font = Theme.FontInput, RowHeadersVisible = false, RightToLeft = RightToLeft.Yes,
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
            ColumnHeadersDefaultCellStyle = { BackColor = Theme.SidebarBg, ForeColor = Theme.TextFg,
                Font = Theme.FontLabel, Alignment = DataGridViewContentAlignment.MiddleLeft },
            DefaultCellStyle = { Alignment = DataGridViewContentAlignment.MiddleLeft },
            EnableHeadersVisualStyles = false
        };

        private static Button FooterBtn(Panel p, string t, int x, int w, DialogResult dr = DialogResult.None)
        {
            var b = new Button { Text = t, Font = Theme.FontButton, BackColor = Theme.ButtonBg, ForeColor = Theme.TextFg,
                FlatStyle = FlatStyle.System, Bounds = new Rectangle(x, 8, w, 40), DialogResult = dr };
            p.Controls.Add(b);
            return b;
        }

        /// <summary>
        /// Returns the big number label so the caller can update the card's value later. The
        /// caption and accent strip are not reachable afterwards.
        /// </summary>
        private static Label MakeStatCard(Panel host, int cw, int ch, string num, string cap, Color accent)
        {
            var card = new Panel { Bounds = new Rectangle(0, 0, cw, ch), BackColor = Color.White };
            var ac   = new Panel { Dock = DockStyle.Left, Width = 5, BackColor = accent };
            var ln   = new Label { Text = num, Font = new Font("Tahoma", 15, FontStyle.Bold), ForeColor = accent,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(8, 4, 60, ch - 8) };
            var lc   = new Label { Text = cap, Font = Theme.FontLabel, ForeColor = Theme.MutedText,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(72, 4, cw - 80, ch - 8) };
            card.Controls.Add(ln); card.Controls.Add(lc); card.Controls.Add(ac);
            host.Controls.Add(card);
            return ln;
        }

        /// <summary>
        /// Picks out the card panels by their width and lines them up from the right edge leftward,
        /// with gap pixels between them and vertically centred in the host.
        /// </summary>
        private static void CenterCards(Panel host, int cw, int ch, int gap)
        {
            var cards = new List<Panel>();
            foreach (Control c in host.Controls)
                if (c is Panel p && p.Width == cw) cards.Add(p);
            if (cards.Count == 0) return;
            int top   = (host.ClientSize.Height - ch) / 2;
            int right = host.ClientSize.Width - 10;
            for (int i = 0; i < cards.Count; i++)
                cards[i].Location = new Point(right - (i + 1) * cw - i * gap, top);
        }
    }
}
