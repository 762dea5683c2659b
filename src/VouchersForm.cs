/*
 * Shows receipt vouchers either for one sale (when a positive sale id is passed) or for all sales
 * within a typed date range, with a live text search and three summary cards. Reload fetches from
 * Database into _all, ApplyFilter binds a searched copy to the grid, and RefreshStats sums over
 * the full _all, so the search text never changes the totals. The add and delete buttons change
 * data through Database and then call Reload, while the print buttons pass the selected bound
 * voucher to VoucherPrinter. BuildUi must run before Reload, because ApplyFilter and RefreshStats
 * use the grid and card labels directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace CASHIR_C
{
    /// <summary>
    /// شاشة إدارة سندات القبض — بحث + طباعة وكل ذلك.
    /// </summary>
    public class VouchersForm : Form
    {
        private DataGridView _grid;
        private TextBox _txtSearch, _txtFrom, _txtTo;
        private Label _statCount, _statTotal, _statRemaining;
        /// <summary>
        /// Last list loaded from Database. The grid shows a filtered copy of it, but the stat cards
        /// are always computed from the whole list.
        /// </summary>
        private List<PaymentVoucher> _all = new List<PaymentVoucher>();
        /// <summary>
        /// Zero or less selects date-range mode. A positive value locks the form to that sale:
        /// Reload ignores the date boxes and BtnAdd_Click skips the invoice prompt.
        /// </summary>
        private readonly int _filterSaleId;

        /// <summary>
        /// Delegates with 0, which opens the unfiltered, date-range mode.
        /// </summary>
        public VouchersForm() : this(0) { }

        public VouchersForm(int filterSaleId)
        {
            // Set first, because the title below and the Reload call both read it.
            _filterSaleId = filterSaleId;
            Icon = Theme.LoadAppIcon();
            Text = filterSaleId > 0 ? "سندات القبض — فاتورة محددة" : "💳  سندات القبض";
            ClientSize = new Size(1200, 680);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new Size(900, 540);
            BackColor = Theme.WindowBg;
            Font = Theme.FontInput;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            // BuildUi has to come first: ApplyFilter dereferences _grid and RefreshStats writes
            // the card labels, so reversing these calls would throw a NullReferenceException.
            BuildUi();
            Reload();
        }

        private void BuildUi()
        {
            // ===== شريط معلومات =====
            var lblTitle = new Label
            {
                Text = "💳  سندات القبض",
                Font = Theme.FontTitle,
                ForeColor = Color.White,
                BackColor = Color.FromArgb(30, 58, 138),
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Top,
                Height = 50
            };
            var pnlStats = new Panel { Dock = DockStyle.Top, Height = 72, BackColor = Theme.WindowBg };
            // Card width, height and spacing, shared by both CenterCards handlers. The card's
            // inner labels end at x = 212, which fits inside the 220 width.
            int cw = 220, ch = 52, gap = 12;

            (_statCount, _) = MakeStatCard(pnlStats, "0", "عدد السندات", Color.FromArgb(59, 130, 246));
            (_statTotal, _) = MakeStatCard(pnlStats, "0", "إجمالي المحصّل", Color.FromArgb(16, 185, 129));
            (_statRemaining, _) = MakeStatCard(pnlStats, "0", "إجمالي المتبقي", Color.FromArgb(220, 38, 38));

            // Card positions depend on the panel's client size, so they are recomputed on every
            // resize and once when the handle is created, before any resize has fired.
            pnlStats.Resize += (s, e) => CenterCards(pnlStats, cw, ch, gap);
            pnlStats.HandleCreated += (s, e) => CenterCards(pnlStats, cw, ch, gap);

            // ===== بحث =====
            var pnlSearch = new Panel { Dock = DockStyle.Top, Height = 50, BackColor = Color.FromArgb(240, 244, 250), Padding = new Padding(10, 8, 10, 8) };
            var lblS = new Label { Text = "🔎 بحث:", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(860, 12, 80, 28) };
            _txtSearch = new TextBox { Font = Theme.FontInput, BackColor = Color.FromArgb(0xFF, 0xFF, 0xC8), ForeColor = Theme.TextFg, BorderStyle = BorderStyle.FixedSingle, Bounds = new Rectangle(640, 12, 210, 28) };
            // Each keystroke re-filters the in-memory list only; no database query runs until
            // Reload.
            _txtSearch.TextChanged += (s, e) => ApplyFilter();

            var lblF = new Label { Text = "من:", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(590, 12, 40, 28) };
            // The default start date is 30 days before today, in yyyy-MM-dd invariant format. The
            // text is passed to ListAllVouchers exactly as typed.
            _txtFrom = new TextBox { Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg, BorderStyle = BorderStyle.FixedSingle, Text = DateTime.Today.AddDays(-30).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), Bounds = new Rectangle(450, 12, 130, 28) };
            // A changed date takes effect only when focus leaves the box. In single-sale mode the
            // reload still runs, but these values are ignored.
            _txtFrom.Leave += (s, e) => Reload();
            var lblT = new Label { Text = "إلى:", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(400, 12, 40, 28) };
            _txtTo = new TextBox { Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg, BorderStyle = BorderStyle.FixedSingle, Text = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), Bounds = new Rectangle(260, 12, 130, 28) };
            _txtTo.Leave += (s, e) => Reload();
            pnlSearch.Controls.AddRange(new Control[] { lblS, _txtSearch, lblF, _txtFrom, lblT, _txtTo });

            // ===== الجدول =====
            _grid = new DataGridView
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
            _grid.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(30, 58, 138);
            _grid.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            _grid.ColumnHeadersDefaultCellStyle.Font = Theme.FontLabel;
            _grid.EnableHeadersVisualStyles = false;
            // Colors the Remaining column per cell; see GridCellFormatting.
            _grid.CellFormatting += GridCellFormatting;

            // ===== أزرار =====
            var pnlBtn = new Panel { Dock = DockStyle.Bottom, Height = 60, BackColor = Color.FromArgb(240, 244, 250) };

            // Btn captures x while it is still 10, so every button is created at the same spot.
            // The loop below moves each one to its final place.
            int x = 10;
            Button Btn(string t, int w) => new Button { Text = t, Bounds = new Rectangle(x, 10, w, 40), Font = Theme.FontButton };

            var btnAdd = Btn("➕ سند جديد", 170);
            var btnDelete = Btn("🗑 حذف", 130);
            var btnPrintThermal = Btn("🖨 حراري", 130);
            var btnPrintA4 = Btn("🖨 A4", 100);
            var btnRefresh = Btn("🔄 تحديث", 120);
            var btnClose = Btn("✖ إغلاق", 120);

            Theme.StyleNewButton(btnAdd, null);
            Theme.StyleCancelButton(btnDelete, null);
            Theme.StyleNeutralButton(btnPrintThermal, null);
            Theme.StyleNeutralButton(btnPrintA4, null);
            Theme.StyleNewButton(btnRefresh, null);
            Theme.StyleNeutralButton(btnClose, null);

            btnAdd.Click += BtnAdd_Click;
            btnDelete.Click += BtnDelete_Click;
            btnPrintThermal.Click += (s, e) => PrintSelected(true);
            btnPrintA4.Click += (s, e) => PrintSelected(false);
            btnRefresh.Click += (s, e) => Reload();
            btnClose.Click += (s, e) => Close();

            // Widths repeat the ones given to Btn. With an 8 px gap the buttons start at x = 10,
            // 188, 326, 464, 572 and 700, left to right in array order.
            int[] bw = { 170, 130, 130, 100, 120, 120 };
            var buttons = new Button[] { btnAdd, btnDelete, btnPrintThermal, btnPrintA4, btnRefresh, btnClose };
            x = 10;
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Location = new Point(x, 10);
                buttons[i].Width = bw[i];
                x += bw[i] + 8;
                pnlBtn.Controls.Add(buttons[i]);
            }

            // WinForms docks controls in reverse order of addition. The title, added last, takes
            // the very top, with stats and then search below it, and the button panel takes the
            // bottom. The grid, added first, fills whatever remains.
            Controls.Add(_grid);
            Controls.Add(pnlBtn);
            Controls.Add(pnlSearch);
            Controls.Add(pnlStats);
            Controls.Add(lblTitle);
            // Pressing Esc clicks the close button.
            CancelButton = btnClose;
        }

        // ==================== تحميل البيانات ====================
        private void Reload()
        {
            // The ?. and ?? keep this from throwing if the boxes do not exist yet, in which case
            // empty strings are passed.
            var from = _txtFrom?.Text ?? "";
            var to = _txtTo?.Text ?? "";
            _all = _filterSaleId > 0
                ? Database.ListVouchersBySale(_filterSaleId)
                : Database.ListAllVouchers(from, to);

            // The grid gets the searched subset, while the stats use the whole _all. This keeps
            // the cards tied to the date range or sale rather than to the search text.
            ApplyFilter();
            RefreshStats();
        }

        private void ApplyFilter()
        {
            // An empty or whitespace-only query shows every loaded voucher. Otherwise a voucher is
            // kept when the query occurs anywhere, ignoring case, in its voucher number, invoice
            // number or customer name; for example, "12" matches a voucher number "V-0120".
            string q = (_txtSearch?.Text ?? "").Trim();
            var filtered = new List<PaymentVoucher>(_all);
            if (q.Length > 0)
            {
                filtered = filtered.FindAll(v =>
                    v.VoucherNo.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    v.InvoiceNo.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    v.CustomerName.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            // Binding a new BindingList regenerates the columns from PaymentVoucher's properties,
            // which is why headers, widths and visibility are reapplied after every bind.
            _grid.DataSource = new BindingList<PaymentVoucher>(filtered);
            // Skips styling when binding produced no columns.
            if (_grid.Columns.Count > 0) StyleColumns();
        }

        private void StyleColumns()
        {
            // These columns are hidden from view but their values remain in the bound
            // PaymentVoucher objects.
            string[] hide = { "SaleId", "CustomerId", "CustomerPhone", "InvoiceTotal", "SalePaid" };
            foreach (DataGridViewColumn c in _grid.Columns)
            {
                c.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                c.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                // A column whose name is not listed here keeps its generated header and default
                // fill weight.
                switch (c.Name)
                {
                    case "VoucherNo":
                        c.HeaderText = "رقم السند"; c.FillWeight = 80; break;
                    case "InvoiceNo":
                        c.HeaderText = "رقم الفاتورة"; c.FillWeight = 80; break;
                    case "CustomerName":
                        c.HeaderText = "العميل"; c.FillWeight = 110; break;
                    case "Amount":
                        c.HeaderText = "مبلغ السند"; c.FillWeight = 80; c.DefaultCellStyle.Format = "N2"; break;
                    case "PayMethod":
                        c.HeaderText = "طريقة الدفع"; c.FillWeight = 80; break;
                    case "PaymentDate":
                        c.HeaderText = "التاريخ"; c.FillWeight = 90; break;
                    case "Notes":
                        c.HeaderText = "ملاحظات"; c.FillWeight = 100; break;
                    case "Remaining":
                        c.HeaderText = "المتبقي بعده"; c.FillWeight = 90; c.DefaultCellStyle.Format = "N2"; break;
                }
                if (Array.IndexOf(hide, c.Name) >= 0) c.Visible = false;
            }
        }

        private void GridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Header cells (row index -1) and every column except Remaining keep the default
            // style.
            if (e.RowIndex < 0 || _grid.Columns[e.ColumnIndex].Name != "Remaining") return;
            // Only a boxed double is recolored; a value of any other type keeps the default color.
            if (e.Value is double v)
            {
                // Zero or negative remaining is drawn green, and a positive remaining is drawn
                // red.
                if (v <= 0)
                    e.CellStyle.ForeColor = Color.FromArgb(15, 118, 56);
                else
                    e.CellStyle.ForeColor = Color.FromArgb(180, 30, 30);
            }
        }

        private void RefreshStats()
        {
            double total = 0, remaining = 0;
            var sales = new HashSet<int>();   // a sale's remainder counts once, however many vouchers it has
            // Total adds every voucher's amount, but Remaining is added only for the first voucher
            // seen for each SaleId. For example, if sale 5 appears twice with Remaining 300 and
            // then 100, only 300 is counted, so the result depends on the order Database returns.
            foreach (var v in _all) { total += v.Amount; if (sales.Add(v.SaleId)) remaining += v.Remaining; }
            _statCount.Text = _all.Count.ToString();
            // N0 rounds the cards to whole numbers, while the grid shows two decimals.
            _statTotal.Text = total.ToString("N0");
            _statRemaining.Text = remaining.ToString("N0");
        }

        // ==================== أزرار ====================
        private void BtnAdd_Click(object sender, EventArgs e)
        {
            Sale sale = null;
            // In single-sale mode the sale comes straight from its id, with no prompt.
            if (_filterSaleId > 0)
                sale = Database.GetSaleById(_filterSaleId);
            else
            {
                var input = Theme.ShowInputDialog(this, "أدخل رقم الفاتورة:", "إضافة سند", "");
                // Both a cancelled dialog and an empty entry abort without a message.
                if (string.IsNullOrEmpty(input)) return;
                // The entry is tried first as an invoice number and then, if it parses as an
                // integer, as a sale id. "42" finds invoice "42" if it exists; otherwise it finds
                // the sale with id 42.
                sale = Database.GetSaleByInvoiceNo(input);
                if (sale == null)
                {
                    if (int.TryParse(input, out int id)) sale = Database.GetSaleById(id);
                }
            }
            if (sale == null)
            {
                MessageBox.Show(this, "لم يُعثر على الفاتورة.\nتأكد من الرقم.", "تنبيه",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            // A sale whose Paid already reaches its Total cannot take another voucher, so the
            // dialog never opens for it.
            if (sale.Total <= sale.Paid)
            {
                MessageBox.Show(this, $"الفاتورة {sale.InvoiceNo} مسدَّدة بالكامل (الإجمالي: {sale.Total:N2}).", "تنبيه",
                    MessageBoxButtons.OK, MessageBoxIcon.Information,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            using (var dlg = new ReceiptVoucherDialog(sale))
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                Toast.Show(this, "✔  تم حفظ السند بنجاح", true, 2800);
                // Reload refreshes the grid and cards. The new voucher is then fetched by sale
                // from a fresh query, so it is found even when it falls outside the current date
                // range or search.
                Reload();
                var v = Database.ListVouchersBySale(sale.Id).Find(x => x.Id == dlg.VoucherId);
                if (v != null && MessageBox.Show(this, "هل تريد طباعة السند الآن؟", "طباعة",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) == DialogResult.Yes)
                {
                    // Offers only thermal printing here; A4 is available from the toolbar.
                    VoucherPrinter.PrintThermal(this, v);
                }
            }
        }

        private void BtnDelete_Click(object sender, EventArgs e)
        {
            // With no current row this returns silently, unlike PrintSelected, which shows a hint.
            var v = _grid.CurrentRow?.DataBoundItem as PaymentVoucher;
            if (v == null) return;
            // Button2 makes "No" the default, so pressing Enter does not delete.
            if (MessageBox.Show(this, $"حذف السند {v.VoucherNo} (المبلغ: {v.Amount:N2} ريال)؟\nسيُعاد تحديث المدفوع على الفاتورة.", "تأكيد الحذف",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button2, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) != DialogResult.Yes) return;
            // On failure the reason comes from Database.LastError, and the grid is left as it was.
            if (!Database.DeleteVoucher(v.Id))
            {
                MessageBox.Show(this, "تعذّر الحذف: " + Database.LastError, "خطأ",
                    MessageBoxButtons.OK, MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            Toast.Show(this, "✔  تم حذف السند", true, 2800);
            // Reloads so both the list and the summed totals drop the deleted voucher.
            Reload();
        }

        private void PrintSelected(bool thermal)
        {
            var v = _grid.CurrentRow?.DataBoundItem as PaymentVoucher;
            if (v == null)
            {
                MessageBox.Show(this, "اختر سنداً من الجدول أولاً.", "طباعة",
                    MessageBoxButtons.OK, MessageBoxIcon.Information,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            // The same selected object is passed to either printer; only the output format
            // differs.
            if (thermal) VoucherPrinter.PrintThermal(this, v);
            else VoucherPrinter.PrintA4(this, v);
        }

        // ==================== بطاقات الإحصائيات ====================
        private (Label, Label) MakeStatCard(Panel host, string n, string cap, Color accent)
        {
            // Builds one card and adds it to host, leaving its size and position to CenterCards.
            // The caller keeps the number label and discards the caption label.
            var card = new Panel { BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle };
            var accentBar = new Panel { Dock = DockStyle.Left, Width = 5, BackColor = accent };
            var lblN = new Label { Text = n, Font = new Font("Tahoma", 15f, FontStyle.Bold), ForeColor = accent, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(8, 4, 70, 44) };
            var lblC = new Label { Text = cap, Font = Theme.FontLabel, ForeColor = Theme.MutedText, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(82, 4, 130, 44) };
            // Numbers are absolutely placed at x 8 to 78 and captions at 82 to 212, next to the 5
            // px accent strip docked left.
            card.Controls.Add(lblN); card.Controls.Add(lblC); card.Controls.Add(accentBar);
            host.Controls.Add(card);
            return (lblN, lblC);
        }

        /// <summary>
        /// Vertically centers the cards and packs them leftward from 10 px inside the right edge,
        /// in host.Controls order, so the first card created (the count) is rightmost. With a 72 px
        /// panel and h = 52, y = 10. At width 1200, x starts at 1190, giving the cards left edges
        /// of 970, 738 and 506.
        /// </summary>
        private static void CenterCards(Panel host, int w, int h, int gap)
        {
            var cards = new List<Panel>();
            // Every Panel child is treated as a card; any other control in host is skipped.
            foreach (Control c in host.Controls)
                if (c is Panel cp) cards.Add(cp);
            int y = (host.ClientSize.Height - h) / 2;
            int x = host.ClientSize.Width - 10;
            foreach (var cp in cards)
            {
                cp.Size = new Size(w, h);
                cp.Location = new Point(x - w, y);
                x -= w + gap;
            }
        }
    }
}
