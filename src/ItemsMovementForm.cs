/*
 * Shows per-product sales for a chosen date range, with quantity sold, revenue and current stock
 * per product, plus three summary cards for product count, total quantity and total revenue. The
 * constructor builds the controls and then calls Reload, which fetches rows from
 * Database.GetProductMovement into _all and hands them to ApplySort. ApplySort sorts a copy of
 * _all, refills the grid and the cards. Changing either date or pressing the refresh button
 * reloads from the database. Changing the sort option only re-sorts the rows already held in _all.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CASHIR_C
{
    public class ItemsMovementForm : Form
    {
        private DataGridView grid;
        private DateTimePicker dtFrom, dtTo;
        private ComboBox cmbSort;
        /// <summary>
        /// Rows from the latest database fetch, kept in fetched order so that re-sorting needs no
        /// new query.
        /// </summary>
        private List<ProductMovementRow> _all = new List<ProductMovementRow>();
        private Label lblItems, lblQty, lblRevenue;

        public ItemsMovementForm()
        {
            Icon = Theme.LoadAppIcon();
            Text            = "حركة الأصناف";
            ClientSize      = new Size(1100, 680);
            StartPosition   = FormStartPosition.CenterParent;
            BackColor       = Theme.WindowBg;
            Font            = Theme.FontInput;
            RightToLeft     = RightToLeft.Yes;
            RightToLeftLayout = true;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize     = new Size(860, 520);

            // BuildUi must run first, because Reload reads the date pickers and ApplySort writes
            // to the grid and the card labels.
            BuildUi();
            Reload();
        }

        private void BuildUi()
        {
            // Banner
            var banner = new Panel { Dock = DockStyle.Top, Height = 56, BackColor = Color.FromArgb(168, 85, 247), RightToLeft = RightToLeft.Yes };
            MakeLabel(banner, "🏷️  حركة الأصناف",  new Font("Tahoma", 14, FontStyle.Bold), Color.White, 16, 14, 280, 28);

            // Date filter inside banner
            MakeLabel(banner, "من:", Theme.FontLabel, Color.White, 460, 16, 38, 24);
            // The initial Value is set in the initializer, before the ValueChanged handler below
            // is attached, so no Reload runs while the grid and cards do not exist yet.
            dtFrom = new DateTimePicker { Format = DateTimePickerFormat.Short, Font = Theme.FontInput,
                Bounds = new Rectangle(504, 15, 130, 26), Value = DateTime.Today.AddMonths(-1) };
            dtFrom.ValueChanged += (s, e) => Reload();

            MakeLabel(banner, "إلى:", Theme.FontLabel, Color.White, 644, 16, 40, 24);
            // dtTo starts at today and dtFrom one month earlier. Both are passed to the query as
            // dates with no time part.
            dtTo = new DateTimePicker { Format = DateTimePickerFormat.Short, Font = Theme.FontInput,
                Bounds = new Rectangle(690, 15, 130, 26), Value = DateTime.Today };
            dtTo.ValueChanged += (s, e) => Reload();

            // Sort combo
            MakeLabel(banner, "ترتيب:", Theme.FontLabel, Color.White, 830, 16, 58, 24);
            cmbSort = new ComboBox
            {
                Font = Theme.FontInput, DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Theme.FieldFill, Bounds = new Rectangle(894, 15, 180, 26)
            };
            cmbSort.Items.AddRange(new object[] { "الأكثر مبيعاً", "الأعلى إيراداً", "الأقل مبيعاً", "الكل" });
            // The selection is set before SelectedIndexChanged is wired, so it does not trigger
            // ApplySort during construction.
            cmbSort.SelectedIndex = 0;
            cmbSort.SelectedIndexChanged += (s, e) => ApplySort();

            banner.Controls.Add(dtFrom);
            banner.Controls.Add(dtTo);
            banner.Controls.Add(cmbSort);

            // Stats
            var pnlStats = new Panel { Dock = DockStyle.Top, Height = 68, BackColor = Theme.WindowBg };
            const int stw = 220, sth = 50, sgap = 12;
            // MakeStatCard returns the card's number label, so these fields are what ApplySort updates.
            lblItems   = MakeStatCard(pnlStats, stw, sth, "0", "عدد الأصناف",  Color.FromArgb(168, 85, 247));
            lblQty     = MakeStatCard(pnlStats, stw, sth, "0", "إجمالي الكميات", Color.FromArgb(59, 130, 246));
            lblRevenue = MakeStatCard(pnlStats, stw, sth, "0", "إجمالي الإيراد", Color.FromArgb(34, 197, 94));
            pnlStats.Resize       += (s, e) => CenterCards(pnlStats, stw, sth, sgap);
            // Resize alone would not position the cards on first display, so HandleCreated also
            // lays them out once the panel has a real size.
            pnlStats.HandleCreated+= (s, e) => CenterCards(pnlStats, stw, sth, sgap);

            // Grid
            grid = MakeGrid();
            grid.Columns.Add("colName",  "الصنف");
            grid.Columns.Add("colCat",   "القسم");
            grid.Columns.Add("colQty",   "الكمية المباعة");
            grid.Columns.Add("colRev",   "الإيراد");
            grid.Columns.Add("colStock", "المخزون الحالي");

            // Fill weights are relative shares of the grid width: the name column gets 200 of 620,
            // about a third.
            grid.Columns["colName" ].FillWeight = 200f;
            grid.Columns["colCat"  ].FillWeight = 120f;
            grid.Columns["colQty"  ].FillWeight = 100f;
            grid.Columns["colRev"  ].FillWeight = 100f;
            grid.Columns["colStock"].FillWeight = 100f;
            // The three number columns hold numbers, so a header click sorts them as numbers.
            grid.Columns["colQty"  ].DefaultCellStyle.Format = "0.##";
            grid.Columns["colRev"  ].DefaultCellStyle.Format = "0.00";
            grid.Columns["colStock"].DefaultCellStyle.Format = "0.##";

            // Footer
            var footer   = MakeFooter();
            // The close button carries DialogResult.Cancel and is the CancelButton, so Esc closes
            // the form as well.
            var btnClose = FooterBtn(footer, "إغلاق", 10,  180, DialogResult.Cancel);
            var btnReset = FooterBtn(footer, "تحديث", 200, 150);
            Theme.StyleNeutralButton(btnClose, "close.png");
            Theme.StyleNewButton(btnReset, "reset.png");
            btnClose.Click += (s, e) => Close();
            btnReset.Click += (s, e) => Reload();

            // Docking follows reverse add order: banner and stats take the top first, then the
            // footer the bottom, and the grid, added first, fills what remains.
            Controls.Add(grid);
            Controls.Add(footer);
            Controls.Add(pnlStats);
            Controls.Add(banner);
            CancelButton = btnClose;
        }

        private void Reload()
        {
            // The result replaces _all entirely, and ApplySort keeps whichever sort option is
            // currently selected.
            _all = Database.GetProductMovement(dtFrom.Value.Date, dtTo.Value.Date);
            ApplySort();
        }

        private void ApplySort()
        {
            // Falls back to "most sold" if the combo is not built or has no selection.
            var sort = cmbSort?.SelectedItem as string ?? "الأكثر مبيعاً";
            // Sorts a copy so that _all keeps the fetched order between sort changes.
            var sorted = new List<ProductMovementRow>(_all);
            switch (sort)
            {
                case "الأعلى إيراداً":
                    // Both revenue and quantity sort descending except "least sold", which is
                    // ascending. List.Sort does not keep the order of rows with equal values.
                    sorted.Sort((a, b) => b.Revenue.CompareTo(a.Revenue));
                    break;
                case "الأقل مبيعاً":
                    sorted.Sort((a, b) => a.QtySold.CompareTo(b.QtySold));
                    break;
                // "الكل" has no order of its own and gets the same descending-quantity order.
                default: // الأكثر مبيعاً + الكل
                    sorted.Sort((a, b) => b.QtySold.CompareTo(a.QtySold));
                    break;
            }

            grid.Rows.Clear();
            double totQty = 0, totRev = 0;
            foreach (var r in sorted)
            {
                // Quantities show up to two decimals with no trailing zeros (2 → "2", 3.5 →
                // "3.5"), while revenue always shows two (12 → "12.00").
                grid.Rows.Add(r.ProductName, r.CategoryName,
                    r.QtySold,
                    r.Revenue,
                    r.CurrentStock);
                totQty += r.QtySold;
                totRev += r.Revenue;
            }
            // On an empty result, a single muted placeholder row is shown. The cards then show 0,
            // because the totals come from sorted, not from the grid rows.
            if (sorted.Count == 0)
            {
                int idx = grid.Rows.Add("لا توجد بيانات للفترة المحددة", "—", "—", "—", "—");
                grid.Rows[idx].DefaultCellStyle.ForeColor = Theme.MutedText;
            }

            lblItems.Text   = sorted.Count.ToString();
            lblQty.Text     = totQty.ToString("0.##");
            lblRevenue.Text = totRev.ToString("0.00");
        }

        // ── UI helpers ────────────────────────────────────────────────────────
        private static void MakeLabel(Panel p, string t, Font f, Color fg, int x, int y, int w, int h)
        {
            p.Controls.Add(new Label { Text = t, Font = f, ForeColor = fg,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(x, y, w, h) });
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

        private static Panel MakeFooter() => new Panel
        {
            Dock = DockStyle.Bottom, Height = 56, BackColor = Theme.SidebarBg, RightToLeft = RightToLeft.Yes
        };

        /// <summary>
        /// Footer buttons are placed at a fixed top of 8 and a height of 40 inside the 56-pixel
        /// footer. Only x and width vary.
        /// </summary>
        private static Button FooterBtn(Panel p, string t, int x, int w, DialogResult dr = DialogResult.None)
        {
            var b = new Button { Text = t, Font = Theme.FontButton, BackColor = Theme.ButtonBg, ForeColor = Theme.TextFg,
                FlatStyle = FlatStyle.System, Bounds = new Rectangle(x, 8, w, 40), DialogResult = dr };
            p.Controls.Add(b);
            return b;
        }

        /// <summary>
        /// Each card is a white panel with a 5-pixel accent strip docked left. The number label
        /// sits at x=8, clear of the strip, and the caption starts at x=72.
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

        private static void CenterCards(Panel host, int cw, int ch, int gap)
        {
            // Cards are found by width, so any other child panel exactly cw wide would also be
            // moved.
            var cards = new List<Panel>();
            foreach (Control c in host.Controls)
                if (c is Panel pp && pp.Width == cw) cards.Add(pp);
            if (cards.Count == 0) return;
            int top = (host.ClientSize.Height - ch) / 2;
            int right = host.ClientSize.Width - 10;
            for (int i = 0; i < cards.Count; i++)
                cards[i].Location = new Point(right - (i + 1) * cw - i * gap, top);
        }
    }
}
