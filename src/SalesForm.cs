/*
 * The retail sale screen that MainForm opens when restaurant mode is off. Products reach the cart
 * by barcode (Enter in the barcode box) or by name (the name combo and the add button); the cart
 * is the _items list, and grid row i always shows item i. Every change redraws the totals with
 * RestaurantSalesForm's rule. OnLoad reads the settings and customers, then NewSale empties the
 * cart, numbers the sale as the highest sale id plus one and reloads the products. Pay, hold, resume
 * and return are RestaurantSalesForm's order actions; only the settled part of a payment is
 * stored as Paid, so a credit part stays owed and shows in the receivables.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CASHIR_C
{
    public class SalesForm : Form
    {
        private BusinessSettings _biz = new BusinessSettings();
        /// <summary>Percent, so 15 means 15%; read from the settings in OnLoad.</summary>
        private double _taxRate;
        private bool _taxEnabled;
        /// <summary>Reloaded by NewSale, so each sale starts with current products and prices.</summary>
        private List<Product> _allProducts = new List<Product>();
        private readonly List<Customer> _allCustomers = new List<Customer>();
        /// <summary>
        /// One line per product id: adding a product already in the cart raises its quantity.
        /// Grid row i shows item i, and the grid handlers rely on that.
        /// </summary>
        private readonly List<SaleItem> _items = new List<SaleItem>();

        private TextBox _txtInvNo, _txtBarcode;
        private ComboBox _cmbCustomer, _cboSearch;
        private DataGridView _grid;
        private Label _lblSubtotal, _lblTaxCaption, _lblTax, _lblTotal;
        private Button _btnResume;
        /// <summary>Set while RenderCart rebuilds the rows, so Grid_CellEndEdit ignores them.</summary>
        private bool _suppressGrid;

        public SalesForm()
        {
            Icon = Theme.LoadAppIcon();
            Text = "شاشة البيع";
            ClientSize = new Size(1200, 720);
            MinimumSize = new Size(1150, 600);
            StartPosition = FormStartPosition.CenterParent;
            WindowState = FormWindowState.Maximized;
            FormBorderStyle = FormBorderStyle.Sizable;
            BackColor = Theme.WindowBg;
            Font = Theme.FontInput;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            BuildUi();
        }

        private void BuildUi()
        {
            var pnlHeader = new Panel { Dock = DockStyle.Top, Height = 52, BackColor = Theme.SidebarTitleBg };
            pnlHeader.Controls.Add(new Label
            {
                Text = "🛒  شاشة البيع", Font = Theme.FontTitle, ForeColor = Color.White,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter, Dock = DockStyle.Fill
            });

            // Invoice number and customer on the right, the order actions on the left. Bounds are
            // for the 1200-pixel design width; the bars start at that width so that the anchors
            // keep each group at its edge when the window grows.
            var pnlTop = new Panel { Dock = DockStyle.Top, Size = new Size(1200, 56), BackColor = Theme.SidebarBg };
            pnlTop.Controls.Add(MakeLabel("رقم الفاتورة:", 1070, 13, 115, AnchorStyles.Top | AnchorStyles.Right));
            // Read-only: the number comes from NewSale or from a resumed held sale.
            _txtInvNo = new TextBox
            {
                Font = Theme.FontLabel, BackColor = Theme.WindowBg, ForeColor = Theme.TextFg, ReadOnly = true,
                BorderStyle = BorderStyle.FixedSingle, TextAlign = HorizontalAlignment.Center,
                Bounds = new Rectangle(950, 13, 110, 30), Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            pnlTop.Controls.Add(_txtInvNo);
            pnlTop.Controls.Add(MakeLabel("العميل:", 870, 13, 70, AnchorStyles.Top | AnchorStyles.Right));
            // LoadCustomers binds the list; part of a name can be typed to find a customer.
            _cmbCustomer = new ComboBox
            {
                Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
                DropDownStyle = ComboBoxStyle.DropDown,
                AutoCompleteMode = AutoCompleteMode.SuggestAppend, AutoCompleteSource = AutoCompleteSource.ListItems,
                Bounds = new Rectangle(640, 13, 220, 30), Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            pnlTop.Controls.Add(_cmbCustomer);

            var btnNew = TopBtn("➕  بيع جديد", 500, 120);
            var btnHold = TopBtn("⏸  تعليق", 380, 110);
            _btnResume = TopBtn("📋  المعلقة", 240, 130);
            var btnReturn = TopBtn("↩  إرجاع", 120, 110);
            var btnClose = TopBtn("✖  إغلاق", 10, 100);
            Theme.StyleNewButton(btnNew);
            Theme.StyleNeutralButton(btnHold);
            Theme.StyleNeutralButton(_btnResume);
            Theme.StyleNeutralButton(btnReturn);
            Theme.StyleCancelButton(btnClose);
            btnNew.Click += (s, e) => NewSale();
            btnHold.Click += (s, e) => HoldSale();
            _btnResume.Click += (s, e) => ResumeSale();
            btnReturn.Click += (s, e) => OpenReturn();
            btnClose.Click += (s, e) => Close();
            pnlTop.Controls.AddRange(new Control[] { btnNew, btnHold, _btnResume, btnReturn, btnClose });

            var pnlAdd = new Panel { Dock = DockStyle.Top, Size = new Size(1200, 54), BackColor = Color.FromArgb(240, 244, 255) };
            pnlAdd.Controls.Add(MakeLabel("باركود:", 1090, 12, 95, AnchorStyles.Top | AnchorStyles.Right));
            _txtBarcode = new TextBox
            {
                Font = Theme.FontInput, BackColor = Color.FromArgb(255, 255, 200), ForeColor = Theme.TextFg,
                BorderStyle = BorderStyle.FixedSingle,
                Bounds = new Rectangle(830, 12, 250, 30), Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            _txtBarcode.KeyDown += TxtBarcode_KeyDown;
            pnlAdd.Controls.Add(_txtBarcode);
            pnlAdd.Controls.Add(MakeLabel("الصنف:", 740, 12, 80, AnchorStyles.Top | AnchorStyles.Right));
            // Only names are listed, so BtnAdd_Click looks the product up again by its name.
            _cboSearch = new ComboBox
            {
                Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
                DropDownStyle = ComboBoxStyle.DropDown,
                AutoCompleteMode = AutoCompleteMode.SuggestAppend, AutoCompleteSource = AutoCompleteSource.ListItems,
                Bounds = new Rectangle(440, 12, 290, 30), Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            pnlAdd.Controls.Add(_cboSearch);
            var btnAdd = new Button
            {
                Text = "➕  إضافة", Bounds = new Rectangle(310, 10, 120, 34),
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            Theme.StyleSaveButton(btnAdd);
            btnAdd.Click += BtnAdd_Click;
            pnlAdd.Controls.Add(btnAdd);

            // Only the quantity can be typed into; the last column removes a line.
            _grid = new DataGridView
            {
                Dock = DockStyle.Fill, ReadOnly = false,
                AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, RightToLeft = RightToLeft.Yes,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2
            };
            Theme.StyleGrid(_grid);
            _grid.RowTemplate.Height = 32;
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "ColName", HeaderText = "المنتج", ReadOnly = true, FillWeight = 40 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "ColQty", HeaderText = "الكمية", FillWeight = 15 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "ColPrice", HeaderText = "سعر الوحدة", ReadOnly = true, FillWeight = 18 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "ColTotal", HeaderText = "الإجمالي", ReadOnly = true, FillWeight = 18 });
            _grid.Columns.Add(new DataGridViewButtonColumn
            {
                Name = "ColDel", HeaderText = "", Text = "✖ حذف", UseColumnTextForButtonValue = true, FillWeight = 9
            });
            _grid.CellEndEdit += Grid_CellEndEdit;
            _grid.CellContentClick += Grid_CellContentClick;

            // Totals on the right, the pay button on the left.
            var pnlBottom = new Panel { Dock = DockStyle.Bottom, Size = new Size(1200, 96), BackColor = Theme.SidebarBg };
            pnlBottom.Controls.Add(MakeLabel("المجموع:", 1030, 12, 155, AnchorStyles.Top | AnchorStyles.Right));
            _lblSubtotal = Val(900, 12);
            _lblTaxCaption = MakeLabel("الضريبة:", 1030, 50, 155, AnchorStyles.Top | AnchorStyles.Right);
            _lblTax = Val(900, 50);
            pnlBottom.Controls.AddRange(new Control[] { _lblSubtotal, _lblTaxCaption, _lblTax });
            pnlBottom.Controls.Add(new Label
            {
                Text = "الإجمالي:", Font = new Font("Tahoma", 16, FontStyle.Bold), ForeColor = Theme.TextFg,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(750, 22, 130, 50), Anchor = AnchorStyles.Top | AnchorStyles.Right
            });
            _lblTotal = new Label
            {
                Text = "0.00", Font = new Font("Tahoma", 22, FontStyle.Bold), ForeColor = Color.FromArgb(15, 118, 56),
                BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle, TextAlign = ContentAlignment.MiddleCenter,
                RightToLeft = RightToLeft.No,
                Bounds = new Rectangle(520, 16, 220, 62), Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            pnlBottom.Controls.Add(_lblTotal);
            var btnPay = new Button { Text = "💳  دفع", Bounds = new Rectangle(10, 14, 220, 66), Anchor = AnchorStyles.Top | AnchorStyles.Left };
            Theme.StyleSaveButton(btnPay);
            btnPay.Font = new Font("Tahoma", 16, FontStyle.Bold);
            btnPay.Click += BtnPay_Click;
            pnlBottom.Controls.Add(btnPay);

            // Docking is laid out in reverse of the order added: the header takes the very top,
            // then the top bar and the add strip; the totals take the bottom, the grid the rest.
            Controls.Add(_grid);
            Controls.Add(pnlBottom);
            Controls.Add(pnlAdd);
            Controls.Add(pnlTop);
            Controls.Add(pnlHeader);
        }

        private static Label MakeLabel(string text, int x, int y, int w, AnchorStyles anchor) => new Label
        {
            Text = text, Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent,
            TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(x, y, w, 30), Anchor = anchor
        };

        private static Label Val(int x, int y) => new Label
        {
            Text = "0.00", Font = new Font("Tahoma", 13, FontStyle.Bold), ForeColor = Theme.TextFg,
            BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle, TextAlign = ContentAlignment.MiddleCenter,
            RightToLeft = RightToLeft.No,
            Bounds = new Rectangle(x, y, 120, 30), Anchor = AnchorStyles.Top | AnchorStyles.Right
        };

        private static Button TopBtn(string text, int x, int w) => new Button
        {
            Text = text, Bounds = new Rectangle(x, 10, w, 36), Anchor = AnchorStyles.Top | AnchorStyles.Left
        };

        // ══════════ Loading and the sale's life ══════════
        protected override void OnLoad(EventArgs e)
        {
            // Settings first, because the first totals need the tax rate and flag; customers are
            // bound before NewSale selects the cash customer.
            base.OnLoad(e);
            _biz = Database.LoadSettings();
            _taxRate = _biz.TaxRate;
            _taxEnabled = _biz.TaxEnabled;
            LoadCustomers();
            NewSale();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            _txtBarcode.Focus();
        }

        private void LoadCustomers()
        {
            // The cash customer with Id 0 heads the list and becomes a null CustomerId on the
            // sale; a stored customer of the same name is skipped so it does not appear twice.
            _allCustomers.Clear();
            _allCustomers.Add(new Customer { Id = 0, Name = "عميل نقدي" });
            foreach (var cu in Database.ListCustomers())
                if (!string.Equals(cu.Name, "عميل نقدي", StringComparison.OrdinalIgnoreCase))
                    _allCustomers.Add(cu);
            _cmbCustomer.DataSource = null;
            _cmbCustomer.DataSource = _allCustomers;
            _cmbCustomer.DisplayMember = "Name";
            _cmbCustomer.ValueMember = "Id";
        }

        private void NewSale()
        {
            _items.Clear();
            _txtInvNo.Text = (Database.MaxSaleId() + 1).ToString();
            if (_cmbCustomer.Items.Count > 0) _cmbCustomer.SelectedIndex = 0;
            _allProducts = Database.ListProducts();
            _cboSearch.Items.Clear();
            foreach (var p in _allProducts) _cboSearch.Items.Add(p.Name);
            _cboSearch.Text = "";
            _txtBarcode.Clear();
            RenderCart();
            RefreshHeldCount();
            _txtBarcode.Focus();
        }

        // ══════════ Adding products ══════════
        private void TxtBarcode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            e.Handled = true;
            e.SuppressKeyPress = true;
            AddByBarcode(_txtBarcode.Text.Trim());
        }

        private void BtnAdd_Click(object sender, EventArgs e)
        {
            // Barcode text takes priority; the name box is used only when the barcode box is empty.
            string barcode = _txtBarcode.Text.Trim();
            if (barcode.Length > 0) { AddByBarcode(barcode); return; }
            string name = _cboSearch.Text.Trim();
            if (name.Length == 0) return;
            var prod = _allProducts.Find(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (prod != null) AddProduct(prod);
        }

        private void AddByBarcode(string barcode)
        {
            if (barcode.Length == 0) return;
            var prod = _allProducts.Find(p => p.Barcode == barcode);
            if (prod == null)
            {
                // The box keeps its text so the code can be corrected.
                MessageBox.Show(this, "لم يُعثر على منتج بهذا الباركود.", "بحث",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            AddProduct(prod);
            // Cleared and refocused so the next scan goes straight in.
            _txtBarcode.Clear();
            _txtBarcode.Focus();
        }

        private void AddProduct(Product prod)
        {
            // A product already in the cart gets one more and keeps the unit price it was added at.
            var existing = _items.Find(x => x.ProductId == prod.Id);
            if (existing != null) existing.Quantity += 1;
            else _items.Add(new SaleItem { ProductId = prod.Id, ProductName = prod.Name, Quantity = 1, UnitPrice = prod.ActiveSellPrice() });
            RenderCart();
        }

        // ══════════ Cart and totals ══════════
        private void RenderCart()
        {
            _suppressGrid = true;
            _grid.Rows.Clear();
            foreach (var it in _items)
                _grid.Rows.Add(it.ProductName, it.Quantity.ToString("0.##"), it.UnitPrice.ToString("N2"), it.LineTotal.ToString("N2"));
            _suppressGrid = false;
            UpdateTotals();
        }

        private void Grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (_suppressGrid || e.RowIndex < 0 || e.RowIndex >= _items.Count) return;
            var item = _items[e.RowIndex];
            var row = _grid.Rows[e.RowIndex];
            // A zero, negative or unparsable quantity is refused and the old one shown again.
            if (double.TryParse(row.Cells["ColQty"].Value?.ToString(), out double qty) && qty > 0)
                item.Quantity = qty;
            row.Cells["ColQty"].Value = item.Quantity.ToString("0.##");
            row.Cells["ColTotal"].Value = item.LineTotal.ToString("N2");
            UpdateTotals();
        }

        private void Grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || _grid.Columns[e.ColumnIndex].Name != "ColDel") return;
            _items.RemoveAt(e.RowIndex);
            _grid.Rows.RemoveAt(e.RowIndex);
            UpdateTotals();
        }

        /// <summary>
        /// RestaurantSalesForm's rule without its discounts. The total is rounded to 2 places so
        /// that paying exactly what is shown is not taken for a shortfall.
        /// </summary>
        private (double sub, double tax, double total) Totals()
        {
            double sub = _items.Sum(i => i.LineTotal);
            double tax = _taxEnabled ? Math.Round(sub * _taxRate / 100.0, 2) : 0;
            return (sub, tax, Math.Round(sub + tax, 2));
        }

        private void UpdateTotals()
        {
            var (sub, tax, total) = Totals();
            _lblSubtotal.Text = sub.ToString("N2");
            _lblTaxCaption.Text = _taxEnabled ? $"الضريبة ({_taxRate:0.##}%):" : "الضريبة:";
            _lblTax.Text = tax.ToString("N2");
            _lblTotal.Text = total.ToString("N2");
        }

        /// <summary>The cart as a Sale with nothing paid yet; HoldSale stores it as it is.</summary>
        private Sale BuildSale()
        {
            var (sub, tax, total) = Totals();
            var cust = _cmbCustomer.SelectedItem as Customer;
            return new Sale
            {
                InvoiceNo  = _txtInvNo.Text,
                CustomerId = cust?.Id > 0 ? (int?)cust.Id : null,
                Subtotal   = sub,
                TaxRate    = _taxEnabled ? _taxRate : 0,
                TaxAmount  = tax,
                Discount   = 0,
                Total      = total,
                PayMethod  = "نقدي",
                CashierId  = Session.UserId,
                Items      = _items.Select(it => new SaleItem
                {
                    ProductId = it.ProductId, ProductName = it.ProductName,
                    Quantity = it.Quantity, UnitPrice = it.UnitPrice
                }).ToList()
            };
        }

        /// <summary>
        /// The cart with the payment the dialog confirmed. Paid leaves out the credit part, so a
        /// total of 100 paid 50 cash and 50 credit stores Paid 50 and stays 50 owed; change is
        /// what the whole payment exceeds the total by, never negative. Both are rounded to 2
        /// places: 11.62 cash + 11.61 card sum to 23.229999… in doubles, which would otherwise
        /// leave a fully paid total of 23.23 as owed in the receivables.
        /// </summary>
        private Sale BuildPaidSale(PaymentDialog dlg)
        {
            var s = BuildSale();
            s.Paid = Math.Round(dlg.TotalPaid - dlg.PaidCredit, 2);
            s.Change = Math.Max(0, Math.Round(dlg.TotalPaid - s.Total, 2));
            s.PayMethod = dlg.PrimaryMethod;
            return s;
        }

        // ══════════ Order actions ══════════
        private void BtnPay_Click(object sender, EventArgs e)
        {
            if (_items.Count == 0)
            {
                MessageBox.Show(this, "السلة فارغة، أضف أصناف أولاً.", "تنبيه",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            using (var dlg = new PaymentDialog(Totals().total, _biz))
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                var s = BuildPaidSale(dlg);
                // On failure the error is shown and the cart stays, so payment can be tried again.
                if (Database.SaveSale(s) == 0)
                {
                    MessageBox.Show(this, "تعذّر حفظ الفاتورة:\n" + Database.LastError, "خطأ",
                        MessageBoxButtons.OK, MessageBoxIcon.Error,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                    return;
                }
                // A printer problem never undoes a saved sale.
                try { InvoicePrinter.PrintThermal(this, s); } catch { }
                if (_biz.PrintTwice) { try { InvoicePrinter.PrintThermal(this, s); } catch { } }
                Toast.Show(this, $"تم حفظ الفاتورة رقم {s.InvoiceNo}  ✔", true, 2800);
                NewSale();
            }
        }

        private void HoldSale()
        {
            if (_items.Count == 0)
            {
                MessageBox.Show(this, "السلة فارغة، لا يوجد طلب لتعليقه.", "تنبيه",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            var s = BuildSale();
            if (Database.SaveHeldSale(s) == 0)
            {
                MessageBox.Show(this, "تعذّر التعليق:\n" + Database.LastError, "خطأ",
                    MessageBoxButtons.OK, MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            Toast.Show(this, $"تم تعليق الفاتورة رقم {s.InvoiceNo}  ✔", true, 2800);
            NewSale();
        }

        /// <summary>
        /// Replaces the cart with a held sale chosen in HeldSalesDialog; cancelling leaves the cart
        /// as it is. Lines whose product no longer exists are dropped, and the held invoice number
        /// is kept.
        /// </summary>
        private void ResumeSale()
        {
            using (var dlg = new HeldSalesDialog())
            {
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                var held = dlg.SelectedSale;
                if (held == null) return;
                _items.Clear();
                foreach (var it in dlg.SelectedItems)
                    if (_allProducts.Any(p => p.Id == it.ProductId))
                        _items.Add(new SaleItem { ProductId = it.ProductId, ProductName = it.ProductName,
                                                  Quantity = it.Quantity, UnitPrice = it.UnitPrice });
                if (held.CustomerId.HasValue)
                    for (int i = 0; i < _cmbCustomer.Items.Count; i++)
                        if ((_cmbCustomer.Items[i] as Customer)?.Id == held.CustomerId.Value) { _cmbCustomer.SelectedIndex = i; break; }
                _txtInvNo.Text = held.InvoiceNo;
                RenderCart();
                RefreshHeldCount();
            }
        }

        private void OpenReturn()
        {
            using (var dlg = new ReturnDialog())
                dlg.ShowDialog(this);
        }

        /// <summary>Shows the number of held sales on the resume button.</summary>
        private void RefreshHeldCount()
        {
            int n;
            try { n = Database.CountHeldSales(); }
            catch { n = 0; }
            _btnResume.Text = n > 0 ? $"📋  المعلقة ({n})" : "📋  المعلقة";
        }
    }
}
