/*
 * Lists up to 500 stored sales (all of them, or one customer's) in a read-only grid, narrows them
 * by invoice-number text and payment status, and shows status counters above the grid. ReloadGrid
 * fetches the list into _all. ApplyFilter builds a filtered copy, rebinds the grid, reapplies
 * column headers and visibility, and recounts the stats from the full list. The pay, edit and
 * print buttons act on the grid's current row. Pay and edit call ReloadGrid afterwards, so the
 * grid and counters pick up the new amounts and statuses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CASHIR_C
{
    public class InvoicesForm : Form
    {
        readonly DataGridView grid;
        readonly Label lblTitle;
        readonly Button btnRefresh, btnClose;
        readonly Panel pnlStats;
        readonly Label statPaidNum, statPartialNum, statUnpaidNum, statReturnNum, statTotalNum;
        readonly Panel pnlSearch;
        readonly Label lblSearch, lblFilter;
        readonly TextBox txtSearch;
        readonly ComboBox cmbFilter;
        /// <summary>
        /// The last list fetched from the database. ApplyFilter only ever filters a copy of it, so
        /// clearing the search box or choosing "all" brings every loaded row back without another
        /// query.
        /// </summary>
        List<Sale> _all = new List<Sale>();
        /// <summary>
        /// A value of 0 or less means the form lists every customer's invoices. It also picks the
        /// window and header titles in the constructor.
        /// </summary>
        readonly int _customerFilterId;        // 0 = all invoices
        readonly string _customerFilterName;
        /// <summary>
        /// This is read from the settings only once, in the constructor, so a tax setting changed
        /// while the form is open takes effect only when the form is opened again.
        /// </summary>
        bool _taxEnabled;

        /// <summary>
        /// Passing 0 as the customer id opens the unfiltered list.
        /// </summary>
        public InvoicesForm() : this(0, null) { }

        public InvoicesForm(int customerId, string customerName)
        {
            _customerFilterId = customerId;
            _customerFilterName = customerName;
            // This must be set before the ReloadGrid call at the end of the constructor, because
            // ApplyFilter uses it to decide whether the TaxAmount column is hidden.
            _taxEnabled = Database.LoadSettings().TaxEnabled;
            this.Icon = Theme.LoadAppIcon();
            Text = customerId > 0 ? "فواتير العميل: " + customerName : "الفواتير";
            ClientSize = new Size(1200, 680);
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Theme.WindowBg; Font = Theme.FontInput;
            RightToLeft = RightToLeft.Yes; RightToLeftLayout = true;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new Size(900, 540);

            lblTitle = new Label
            {
                Text = customerId > 0 ? "🧾  فواتير العميل: " + customerName : "🧾  الفواتير المحفوظة",
                Font = Theme.FontTitle, ForeColor = Theme.TextFg, BackColor = Theme.SidebarBg,
                TextAlign = ContentAlignment.MiddleCenter, Dock = DockStyle.Top, Height = 50
            };

            // ── Search bar (invoice number) ──
            pnlSearch = new Panel
            {
                Dock = DockStyle.Top, Height = 48,
                BackColor = Theme.SidebarBg,
                Padding = new Padding(10, 6, 10, 6)
            };
            lblSearch = new Label
            {
                Text = "🔎  بحث برقم الفاتورة:", Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(10, 10, 170, 28)
            };
            txtSearch = new TextBox
            {
                Font = new Font("Tahoma", 11F, FontStyle.Bold),
                BackColor = Color.FromArgb(255, 255, 180),
                ForeColor = Theme.TextFg,
                BorderStyle = BorderStyle.FixedSingle,
                Bounds = new Rectangle(190, 10, 280, 28)
            };
            // The filter runs on every keystroke, against the rows already in memory; it does not
            // query the database again.
            txtSearch.TextChanged += (s, e) => ApplyFilter();

            lblFilter = new Label
            {
                Text = "الحالة:", Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(490, 10, 70, 28)
            };
            cmbFilter = new ComboBox
            {
                Font = Theme.FontInput, DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
                Bounds = new Rectangle(560, 10, 200, 28)
            };
            cmbFilter.Items.AddRange(new object[] { "الكل", "مسدد", "مسدد جزئي", "غير مسدد", "مرتجعات" });
            // The handler is attached after this line, so setting the default selection does not
            // trigger a filter pass before the grid exists.
            cmbFilter.SelectedIndex = 0;
            cmbFilter.SelectedIndexChanged += (s, e) => ApplyFilter();

            pnlSearch.Controls.Add(lblSearch);
            pnlSearch.Controls.Add(txtSearch);
            pnlSearch.Controls.Add(lblFilter);
            pnlSearch.Controls.Add(cmbFilter);

            // ── Stat cards (counters) — centered ──
            pnlStats = new Panel
            {
                Dock = DockStyle.Top, Height = 78,
                BackColor = Theme.WindowBg,
                Padding = new Padding(10, 8, 10, 8)
            };
            // Each card starts at x = 0 and is only put in place by CenterStatCards. Cards are 200
            // by 58 with a 12-pixel gap, and these values are captured by both re-centering
            // handlers.
            int cw = 200, ch = 58, gap = 12;
            (statTotalNum, _) = MakeStatCard(pnlStats, 0, 6, cw, ch, "0", "إجمالي الفواتير", Color.FromArgb(59, 130, 246));
            (statPaidNum, _) = MakeStatCard(pnlStats, 0, 6, cw, ch, "0", "مسدد بالكامل", Color.FromArgb(16, 185, 129));
            (statPartialNum, _) = MakeStatCard(pnlStats, 0, 6, cw, ch, "0", "مسدد جزئي", Color.FromArgb(245, 158, 11));
            (statUnpaidNum, _) = MakeStatCard(pnlStats, 0, 6, cw, ch, "0", "غير مسدد", Color.FromArgb(220, 38, 38));
            (statReturnNum, _) = MakeStatCard(pnlStats, 0, 6, cw, ch, "0", "مرتجعات", Color.FromArgb(120, 110, 110));

            // Re-center when the panel resizes.
            pnlStats.Resize += (s, e) => CenterStatCards(cw, ch, gap);
            // Resize alone may not run before the panel is first shown, so centering also runs
            // once the panel's handle exists. Without it, the cards could stay piled up at x = 0.
            pnlStats.HandleCreated += (s, e) => CenterStatCards(cw, ch, gap);

            grid = new DataGridView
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
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize
            };
            grid.ColumnHeadersDefaultCellStyle.BackColor = Theme.SidebarBg;
            grid.ColumnHeadersDefaultCellStyle.ForeColor = Theme.TextFg;
            grid.ColumnHeadersDefaultCellStyle.Font = Theme.FontLabel;
            grid.EnableHeadersVisualStyles = false;
            // This only recolours the Status column; other cells keep the grid's default style.
            grid.CellFormatting += Grid_CellFormatting;

            // Bottom bar
            var pnlBottom = new Panel { Dock = DockStyle.Bottom, Height = 56, BackColor = Theme.SidebarBg };
            // Together with CancelButton below, this lets Escape close the form through this
            // button.
            btnClose = new Button { Text = "إغلاق", Bounds = new Rectangle(10, 8, 140, 40), DialogResult = DialogResult.OK };
            Theme.StyleNeutralButton(btnClose, "close.png");
            var btnPrintA4 = new Button { Text = "طباعة A4", Bounds = new Rectangle(160, 8, 170, 40) };
            Theme.StyleNeutralButton(btnPrintA4, "print.png");
            // Both print buttons share PrintSelected; the flag picks thermal (true) or A4 (false).
            btnPrintA4.Click += (s, e) => PrintSelected(false);
            var btnPrintThermal = new Button { Text = "طباعة حراري", Bounds = new Rectangle(340, 8, 170, 40) };
            Theme.StyleNeutralButton(btnPrintThermal, "print.png");
            btnPrintThermal.Click += (s, e) => PrintSelected(true);
            btnRefresh = new Button { Text = "تحديث", Bounds = new Rectangle(520, 8, 140, 40) };
            Theme.StyleNewButton(btnRefresh, "reset.png");
            btnRefresh.Click += (s, e) => ReloadGrid();
            var btnPay = new Button
            {
                Text = "💳  سداد",
                Bounds = new Rectangle(670, 8, 160, 40),
                Cursor = Cursors.Hand
            };
            Theme.StyleSaveButton(btnPay, null);
            btnPay.Click += BtnPay_Click;
            var btnEdit = new Button
            {
                Text = "✏  تعديل",
                Bounds = new Rectangle(840, 8, 160, 40),
                Cursor = Cursors.Hand
            };
            Theme.StyleNeutralButton(btnEdit, null);
            btnEdit.Click += BtnEdit_Click;
            pnlBottom.Controls.Add(btnClose);
            pnlBottom.Controls.Add(btnPrintA4);
            pnlBottom.Controls.Add(btnPrintThermal);
            pnlBottom.Controls.Add(btnRefresh);
            pnlBottom.Controls.Add(btnPay);
            pnlBottom.Controls.Add(btnEdit);

            // Add controls in correct visual order (bottom to top)
            Controls.Add(grid);
            // The grid is added first so it fills whatever space the docked panels added after it
            // leave over.
            Controls.Add(pnlBottom);
            Controls.Add(pnlSearch);
            Controls.Add(pnlStats);
            Controls.Add(lblTitle);

            CancelButton = btnClose;
            // This fills the grid and counters right away, so the form never opens empty.
            ReloadGrid();
        }

        void ReloadGrid()
        {
            // Both queries are capped at 500 rows, so older invoices beyond that count never show
            // up, and no search or filter here can reach them.
            _all = _customerFilterId > 0
                ? Database.ListSalesByCustomer(_customerFilterId, 500)
                : Database.ListSales(500);
            ApplyFilter();
        }

        void ApplyFilter()
        {
            // When the search box or combo has no value, the fallbacks make the pass behave as an
            // empty search with the "all" filter.
            string term = (txtSearch?.Text ?? "").Trim();
            string statSel = cmbFilter?.SelectedItem as string ?? "الكل";
            List<Sale> filtered = new List<Sale>(_all);
            if (term.Length > 0)
                filtered = filtered.FindAll(s => s.InvoiceNo != null && s.InvoiceNo.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0);

            switch (statSel)
            {
                // Each of the three status filters also requires a total of 0 or more, so a return
                // is never listed under a payment status even if its Status text matches. A zero
                // total counts as a normal invoice, not a return.
                case "مسدد": filtered = filtered.FindAll(s => s.Total >= 0 && s.Status == "مسدد"); break;
                case "مسدد جزئي": filtered = filtered.FindAll(s => s.Total >= 0 && s.Status == "مسدد جزئي"); break;
                case "غير مسدد": filtered = filtered.FindAll(s => s.Total >= 0 && s.Status == "غير مسدد"); break;
                // Returns are picked by a negative total alone, whatever their Status text says.
                case "مرتجعات": filtered = filtered.FindAll(s => s.Total < 0); break;
            }

            // A new BindingList is bound on every pass, so the grid regenerates its columns from
            // Sale's properties. The header text and visibility below must therefore be reapplied
            // each time.
            var bind = new BindingList<Sale>(filtered);
            grid.DataSource = bind;

            if (grid.Columns.Count > 0)
            {
                // The only difference between the two lists is TaxAmount, so the tax column is
                // shown only while tax is enabled in the settings.
                string[] internalCols = _taxEnabled
                    ? new[] { "Id", "CustomerId", "CashierId", "TaxRate", "CashierName", "Items" }
                    : new[] { "Id", "CustomerId", "CashierId", "TaxRate", "TaxAmount", "CashierName", "Items" };
                foreach (DataGridViewColumn col in grid.Columns)
                {
                    switch (col.Name)
                    {
                        // A FillWeight is a share of the width, not a pixel width. Under Fill
                        // autosizing, Date at 110 gets about twice the width of Discount at 60.
                        case "InvoiceNo": col.HeaderText = "رقم الفاتورة"; col.FillWeight = 80; break;
                        case "Date": col.HeaderText = "التاريخ"; col.FillWeight = 110; break;
                        case "CustomerName": col.HeaderText = "العميل"; col.FillWeight = 110; break;
                        case "Subtotal": col.HeaderText = "قبل الخصم"; col.FillWeight = 70; break;
                        case "Discount": col.HeaderText = "الخصم"; col.FillWeight = 60; break;
                        case "TaxAmount": col.HeaderText = "الضريبة"; col.FillWeight = 70; break;
                        case "Total": col.HeaderText = "الإجمالي"; col.FillWeight = 80; break;
                        case "Paid": col.HeaderText = "المدفوع"; col.FillWeight = 70; break;
                        case "Change": col.HeaderText = "الباقي"; col.FillWeight = 60; break;
                        case "PayMethod": col.HeaderText = "طريقة الدفع"; col.FillWeight = 80; break;
                        case "Status": col.HeaderText = "الحالة"; col.FillWeight = 80; break;
                    }
                    if (Array.IndexOf(internalCols, col.Name) >= 0)
                        col.Visible = false;
                }
            }

            // The counters use _all rather than the filtered list, so they always describe every
            // loaded invoice, whatever search or filter is active.
            RefreshStats(_all);
        }

        void Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // The header row and header column come through with index -1; the early return skips
            // them.
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            if (grid.Columns[e.ColumnIndex].Name != "Status") return;
            string v = e.Value as string ?? "";
            // Only these three statuses get a colour and a bold font; any other value keeps the
            // default style.
            switch (v)
            {
                case "مسدد":
                    e.CellStyle.ForeColor = Color.FromArgb(15, 118, 56);
                    e.CellStyle.Font = Theme.FontLabel;
                    break;
                case "مسدد جزئي":
                    e.CellStyle.ForeColor = Color.FromArgb(180, 110, 20);
                    e.CellStyle.Font = Theme.FontLabel;
                    break;
                case "غير مسدد":
                    e.CellStyle.ForeColor = Color.FromArgb(180, 30, 30);
                    e.CellStyle.Font = Theme.FontLabel;
                    break;
            }
        }

        void BtnPay_Click(object sender, EventArgs e)
        {
            // CurrentRow is null when the grid has no rows, so an empty grid ends up in the
            // "select an invoice" message.
            var sale = grid.CurrentRow?.DataBoundItem as Sale;
            if (sale == null)
            {
                MessageBox.Show(this, "اختر فاتورة من الجدول أولاً.", "سداد", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            // A total of 0 or less stops payment here. This test is stricter than the one in
            // BtnEdit_Click, which turns back only negative totals.
            if (sale.Total <= 0)
            {
                MessageBox.Show(this, "هذه الفاتورة مرتجع ولا يمكن تسديدها.", "سداد", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            // For example, with Total 100 and Paid 100 (or more), no payment dialog opens. With
            // Paid 60, the dialog opens for the remaining balance.
            if (sale.Paid >= sale.Total)
            {
                MessageBox.Show(this, "هذه الفاتورة مسددة بالكامل.", "سداد", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }

            using (var dlg = new ReceiptVoucherDialog(sale))
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                // The dialog only hands back the id of the saved voucher. The full voucher for
                // printing is found by listing the sale's vouchers and matching on that id.
                int vid = dlg.VoucherId;
                var vouchers = Database.ListVouchersBySale(sale.Id);
                var printed = vouchers.Find(v => v.Id == vid);
                // If no voucher with that id is found, the print offer is skipped, but the grid is
                // still reloaded below.
                if (printed != null)
                {
                    DialogResult ask = MessageBox.Show(this, "تم حفظ سند القبض.\nهل تريد طباعته؟", "طباعة", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                    if (ask == DialogResult.Yes)
                    {
                        // The Yes/No box also picks the layout: Yes prints the thermal receipt and
                        // No prints the A4 one.
                        DialogResult pType = MessageBox.Show(this, "اختر نوع الطباعة:\n\nنعم = طباعة حرارية\nلا  = طباعة A4", "نوع الطباعة", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                        if (pType == DialogResult.Yes)
                            VoucherPrinter.PrintThermal(this, printed);
                        else
                            VoucherPrinter.PrintA4(this, printed);
                    }
                }
                // This runs after every confirmed payment, printed or not, so Paid, Status and the
                // counters show the new balance.
                ReloadGrid();
            }
        }

        void BtnEdit_Click(object sender, EventArgs e)
        {
            var sale = grid.CurrentRow?.DataBoundItem as Sale;
            if (sale == null)
            {
                MessageBox.Show(this, "اختر فاتورة من الجدول أولاً.", "تعديل", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            // Only negative totals are turned back here, so a zero-total invoice can still be
            // edited even though it can't be paid.
            if (sale.Total < 0)
            {
                MessageBox.Show(this, "لا يمكن تعديل فاتورة مرتجع.", "تعديل", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            // The confirmation's default button is No (Button2), so pressing Enter cancels the
            // edit of an invoice that already has payments.
            if (sale.Paid > 0)
            {
                DialogResult ask = MessageBox.Show(this,
                    string.Format("هذه الفاتورة لها مدفوعات ({0:N2} ريال).\nسيبقى المدفوع كما هو بعد التعديل.\nهل تريد المتابعة؟", sale.Paid),
                    "تأكيد", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                if (ask != DialogResult.Yes) return;
            }
            using (var form = new EditInvoiceForm(sale))
            {
                // The list is reloaded only when the editor returns OK; cancelling leaves the grid
                // exactly as it was.
                if (form.ShowDialog(this) == DialogResult.OK)
                    ReloadGrid();
            }
        }

        void PrintSelected(bool thermal)
        {
            // This uses the current row of whatever view is showing, so the row printed is the one
            // highlighted under the active filter.
            var sale = grid.CurrentRow?.DataBoundItem as Sale;
            if (sale == null)
            {
                MessageBox.Show(this, "اختر فاتورة من الجدول أولاً.", "طباعة", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            if (thermal)
                InvoicePrinter.PrintThermal(this, sale);
            else
                InvoicePrinter.PrintA4(this, sale);
        }

        /// <summary>
        /// The list given is counted once. A return adds to returns only, even if its Status text
        /// also matches a payment status.
        /// </summary>
        void RefreshStats(List<Sale> sales)
        {
            int paid = 0, partial = 0, unpaid = 0, returns = 0;
            foreach (var s in sales)
            {
                // Sales with any other Status text count only toward the total, so the four
                // category counters can add up to less than the total.
                if (s.Total < 0) { returns++; continue; }
                switch (s.Status)
                {
                    case "مسدد": paid++; break;
                    case "مسدد جزئي": partial++; break;
                    case "غير مسدد": unpaid++; break;
                }
            }
            statTotalNum.Text = sales.Count.ToString();
            statPaidNum.Text = paid.ToString();
            statPartialNum.Text = partial.ToString();
            statUnpaidNum.Text = unpaid.ToString();
            statReturnNum.Text = returns.ToString();
        }

        // ── Reusable stat card builder ──
        (Label number, Label caption) MakeStatCard(Panel host, int x, int y, int w, int h, string number, string caption, Color accent)
        {
            var card = new Panel { Bounds = new Rectangle(x, y, w, h), BackColor = Color.White };
            var strip = new Panel { Dock = DockStyle.Left, Width = 5, BackColor = accent };
            // With the constructor's 200 by 58 card, the number sits at (8, 4) with a size of 70
            // by 50, just past the 5-pixel strip.
            var num = new Label
            {
                Text = number, Font = new Font("Tahoma", 16F, FontStyle.Bold), ForeColor = accent,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(8, 4, 70, h - 8)
            };
            // With a width of 200, the caption starts at x = 80 and is 112 wide (200 - 88), so it
            // fills the rest of the card after the number.
            var txt = new Label
            {
                Text = caption, Font = Theme.FontLabel, ForeColor = Theme.MutedText,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(80, 4, w - 88, h - 8)
            };
            card.Controls.Add(num);
            card.Controls.Add(txt);
            card.Controls.Add(strip);
            host.Controls.Add(card);
            return (num, txt);
        }

        void CenterStatCards(int cardW, int cardH, int gap)
        {
            var cards = new List<Panel>();
            // Cards are recognised only by having exactly the card width. Any other Panel added to
            // pnlStats with that width would be placed among them.
            foreach (Control c in pnlStats.Controls) if (c is Panel pl && pl.Width == cardW) cards.Add(pl);
            if (cards.Count == 0) return;
            // Five cards give 5 × 200 + 4 × 12 = 1048 pixels for the whole row.
            int total = cards.Count * cardW + (cards.Count - 1) * gap;
            int top = (pnlStats.ClientSize.Height - cardH) / 2;
            // start is the right edge of the centred row. With a 1200-wide panel, start = (1200 +
            // 1048) / 2 = 1124, which leaves 76 pixels on each side. top = (78 - 58) / 2 = 10.
            int start = (pnlStats.ClientSize.Width + total) / 2;
            // Cards are laid out right to left in the order they were added. The total card (i =
            // 0) goes to x = 1124 - 200 = 924, the paid card to 1124 - 400 - 12 = 712, and the
            // returns card (i = 4) to 1124 - 1000 - 48 = 76.
            for (int i = 0; i < cards.Count; i++)
                cards[i].Location = new Point(start - (i + 1) * cardW - i * gap, top);
        }
    }
}
