/*
 * Lets staff rework a saved sale. The constructor loads the sale's stored lines, the settings, the
 * products and the customers, then copies the lines into a working list; every edit touches only
 * that list, and the loaded lines stay as they were read. BuildUi lays out the controls and fills
 * the grid, whose row i always shows working item i. Cell edits, delete clicks and additions by
 * barcode or name change the list and the grid together, then call RefreshTotals to redraw the
 * summary. Saving recomputes the same totals and builds a new Sale that keeps the original's id,
 * invoice number and payment fields. It passes that Sale with the loaded lines to
 * Database.UpdateSale, and the form closes with OK only if the update succeeds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CASHIR_C
{
    /// <summary>
    /// نافذة تعديل فاتورة محفوظة سابقًا.
    /// تسمح بتغيير الأصناف والكميات والخصم والعميل، ثم تحفظ التعديل في قاعدة البيانات.
    /// </summary>
    public class EditInvoiceForm : Form
    {
        /// <summary>
        /// The sale being edited is only read here; its new totals go into a separate Sale built on
        /// save.
        /// </summary>
        private readonly Sale _sale;
        /// <summary>
        /// The lines as loaded from the database are never edited, and they are passed to
        /// Database.UpdateSale next to the edited sale.
        /// </summary>
        private readonly List<SaleItem> _originalItems;
        private readonly BusinessSettings _biz;
        private readonly List<Product> _allProducts;
        private readonly List<Customer> _allCustomers;

        /// <summary>
        /// Working copy of the lines. Position i here must match grid row i, because every grid
        /// handler uses a row index directly as an index into this list.
        /// </summary>
        private readonly List<SaleItem> _items = new List<SaleItem>();

        private DataGridView _grid;
        private ComboBox _cboCustomer;
        private NumericUpDown _numDiscount;
        private Label _lblSummary;
        private TextBox _txtBarcode;
        private ComboBox _cboSearch;
        /// <summary>
        /// Set while PopulateGrid rebuilds the rows, so Grid_CellEndEdit ignores any event raised
        /// during the rebuild.
        /// </summary>
        private bool _suppressGrid;

        public EditInvoiceForm(Sale sale)
        {
            _sale = sale ?? throw new ArgumentNullException(nameof(sale));
            _originalItems = Database.GetSaleItems(sale.Id);
            _biz = Database.LoadSettings();
            _allProducts = Database.ListProducts();
            _allCustomers = Database.ListCustomers();

            // Each line is cloned field by field, so quantity or price edits change only the
            // working copy and the loaded lines keep their stored values.
            foreach (var it in _originalItems)
                _items.Add(new SaleItem
                {
                    Id = it.Id,
                    SaleId = it.SaleId,
                    ProductId = it.ProductId,
                    ProductName = it.ProductName,
                    Quantity = it.Quantity,
                    UnitPrice = it.UnitPrice
                });

            Icon = Theme.LoadAppIcon();
            Text = $"تعديل الفاتورة — {sale.InvoiceNo}";
            ClientSize = new Size(1100, 680);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new Size(900, 560);
            BackColor = Theme.WindowBg;
            Font = Theme.FontInput;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;

            BuildUi();
        }

        private void BuildUi()
        {
            var pnlHeader = new Panel { Dock = DockStyle.Top, Height = 52, BackColor = Color.FromArgb(15, 23, 42) };
            pnlHeader.Controls.Add(new Label
            {
                Text = "✏  تعديل الفاتورة", Font = new Font("Tahoma", 15, FontStyle.Bold),
                ForeColor = Color.White, BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleCenter, Dock = DockStyle.Fill
            });

            var pnlTop = new Panel { Dock = DockStyle.Top, Height = 50, BackColor = Theme.SidebarBg, Padding = new Padding(10, 8, 10, 8) };
            pnlTop.Controls.Add(new Label
            {
                Text = "رقم الفاتورة:  " + _sale.InvoiceNo, Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(700, 10, 380, 30)
            });
            pnlTop.Controls.Add(new Label
            {
                Text = "العميل:", Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(500, 10, 80, 30)
            });
            _cboCustomer = new ComboBox
            {
                Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
                DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(180, 10, 310, 30)
            };
            // Placeholder at index 0 with Id 0. On save, any selection whose Id is not above zero
            // is stored as no customer.
            _cboCustomer.Items.Add(new Customer { Id = 0, Name = "— بدون عميل —" });
            foreach (var c in _allCustomers) _cboCustomer.Items.Add(c);
            _cboCustomer.SelectedIndex = 0;
            // If the saved customer id is not in the list, the placeholder stays selected, and
            // saving would then store the sale with no customer.
            if (_sale.CustomerId.HasValue)
            {
                // أعثر على العميل المحدد مسبقًا إن وُجد.
                for (int i = 1; i < _cboCustomer.Items.Count; i++)
                {
                    if ((_cboCustomer.Items[i] as Customer)?.Id == _sale.CustomerId)
                    {
                        _cboCustomer.SelectedIndex = i;
                        break;
                    }
                }
            }
            pnlTop.Controls.Add(_cboCustomer);

            var pnlButtons = new Panel { Dock = DockStyle.Bottom, Height = 58, BackColor = Theme.SidebarBg };
            var btnSave = new Button
            {
                Text = "💾  حفظ التعديلات", Font = Theme.FontButton,
                Bounds = new Rectangle(10, 9, 210, 40), Cursor = Cursors.Hand
            };
            Theme.StyleSaveButton(btnSave);
            btnSave.Click += BtnSave_Click;

            var btnCancel = new Button
            {
                Text = "إلغاء", Font = Theme.FontButton,
                Bounds = new Rectangle(230, 9, 140, 40),
                DialogResult = DialogResult.Cancel
            };
            Theme.StyleCancelButton(btnCancel);

            _lblSummary = new Label
            {
                Font = new Font("Tahoma", 11, FontStyle.Bold),
                ForeColor = Color.FromArgb(15, 118, 56), BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(390, 12, 690, 34)
            };

            pnlButtons.Controls.Add(btnSave);
            pnlButtons.Controls.Add(btnCancel);
            pnlButtons.Controls.Add(_lblSummary);

            var pnlAdd = new Panel { Dock = DockStyle.Bottom, Height = 50, BackColor = Color.FromArgb(240, 244, 255) };
            pnlAdd.Controls.Add(new Label
            {
                Text = "الخصم:", Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(830, 11, 70, 28)
            });
            // Assigning Value throws ArgumentOutOfRangeException if the stored discount is below 0
            // or above 9999999. The handler is attached afterwards, so this first value does not
            // trigger RefreshTotals.
            _numDiscount = new NumericUpDown
            {
                Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
                Minimum = 0, Maximum = 9999999, DecimalPlaces = 2,
                Value = (decimal)_sale.Discount,
                Bounds = new Rectangle(650, 11, 170, 28)
            };
            _numDiscount.ValueChanged += (s, e) => RefreshTotals();
            pnlAdd.Controls.Add(_numDiscount);

            pnlAdd.Controls.Add(new Label
            {
                Text = "بحث:", Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(490, 11, 50, 28)
            });
            _cboSearch = new ComboBox
            {
                Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
                DropDownStyle = ComboBoxStyle.DropDown,
                AutoCompleteMode = AutoCompleteMode.SuggestAppend, AutoCompleteSource = AutoCompleteSource.ListItems,
                Bounds = new Rectangle(290, 11, 190, 28)
            };
            // Only names are listed, so BtnAdd_Click has to look the product up again by its name.
            foreach (var p in _allProducts) _cboSearch.Items.Add(p.Name);
            pnlAdd.Controls.Add(_cboSearch);

            pnlAdd.Controls.Add(new Label
            {
                Text = "باركود:", Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(200, 11, 80, 28)
            });
            _txtBarcode = new TextBox
            {
                Font = Theme.FontInput, BackColor = Color.FromArgb(255, 255, 200),
                ForeColor = Theme.TextFg, BorderStyle = BorderStyle.FixedSingle,
                Bounds = new Rectangle(80, 11, 110, 28)
            };
            // Enter is the barcode box's own key: without this the form's AcceptButton takes it
            // first and the KeyDown handler never runs.
            _txtBarcode.PreviewKeyDown += (s, e) => { if (e.KeyCode == Keys.Return) e.IsInputKey = true; };
            _txtBarcode.KeyDown += TxtBarcode_KeyDown;
            pnlAdd.Controls.Add(_txtBarcode);

            var btnAdd = new Button
            {
                Text = "+ إضافة", Font = Theme.FontInput,
                Bounds = new Rectangle(10, 11, 60, 28), Cursor = Cursors.Hand
            };
            Theme.StyleSaveButton(btnAdd);
            btnAdd.Click += BtnAdd_Click;
            pnlAdd.Controls.Add(btnAdd);

            // Only quantity and unit price can be typed into, because the name and total columns
            // are ReadOnly and the last column holds buttons.
            _grid = new DataGridView
            {
                Dock = DockStyle.Fill, BackgroundColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle, ReadOnly = false,
                AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                Font = Theme.FontInput, RowHeadersVisible = false, RightToLeft = RightToLeft.Yes,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2
            };
            _grid.ColumnHeadersDefaultCellStyle.BackColor = Theme.SidebarBg;
            _grid.ColumnHeadersDefaultCellStyle.ForeColor = Theme.TextFg;
            _grid.ColumnHeadersDefaultCellStyle.Font = Theme.FontLabel;
            _grid.EnableHeadersVisualStyles = false;

            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "ColName", HeaderText = "المنتج", ReadOnly = true, FillWeight = 40 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "ColQty", HeaderText = "الكمية", FillWeight = 15 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "ColPrice", HeaderText = "سعر الوحدة", FillWeight = 20 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "ColTotal", HeaderText = "الإجمالي", ReadOnly = true, FillWeight = 15 });
            // UseColumnTextForButtonValue makes every row's button show the column Text, whatever
            // value the cell holds.
            _grid.Columns.Add(new DataGridViewButtonColumn
            {
                Name = "ColDel", HeaderText = "", Text = "حذف",
                UseColumnTextForButtonValue = true, FillWeight = 10
            });
            _grid.CellEndEdit += Grid_CellEndEdit;
            _grid.CellContentClick += Grid_CellContentClick;

            // Docking is laid out in reverse of the order the controls are added. The header,
            // added last, takes the very top and the info strip sits under it. The buttons panel
            // takes the bottom with the add panel above it, and the grid fills the rest, so
            // reordering these calls changes the layout.
            Controls.Add(_grid);
            Controls.Add(pnlAdd);
            Controls.Add(pnlButtons);
            Controls.Add(pnlTop);
            Controls.Add(pnlHeader);
            // Pressing Enter where the focused control does not handle it triggers the save
            // handler.
            AcceptButton = btnSave;
            CancelButton = btnCancel;

            // The summary label already exists at this point, so RefreshTotals can write to it.
            PopulateGrid();
            RefreshTotals();
        }

        private void PopulateGrid()
        {
            // Rebuilds every row from _items in order, which keeps row i aligned with item i.
            // Quantity and price show at most two decimals (2.50 shows as 2.5), and line totals
            // always show two.
            _suppressGrid = true;
            _grid.Rows.Clear();
            for (int i = 0; i < _items.Count; i++)
            {
                var it = _items[i];
                _grid.Rows.Add(it.ProductName, it.Quantity.ToString("0.##"), it.UnitPrice.ToString("0.##"), it.LineTotal.ToString("0.00"), "حذف");
            }
            _suppressGrid = false;
        }

        private void RefreshTotals()
        {
            double subtotal = 0;
            // The subtotal is the sum of the line totals. The discount is taken off before tax is
            // worked out.
            foreach (var it in _items) subtotal += it.LineTotal;
            double discount = (double)_numDiscount.Value;
            // The stored rate wins when it is positive; otherwise the current rate is used if tax
            // is enabled. Tax is only charged when the settings have tax enabled. Example:
            // subtotal 200, discount 20 and rate 15 give a tax of Math.Round(180 × 15 / 100, 2) =
            // 27 and a total of 207. BtnSave_Click repeats this formula, so the two must stay
            // identical.
            double taxRate = _sale.TaxRate > 0 ? _sale.TaxRate : (_biz.TaxEnabled ? _biz.TaxRate : 0);
            double taxAmt = _biz.TaxEnabled ? Math.Round((subtotal - discount) * taxRate / 100.0, 2) : 0;
            double total = subtotal - discount + taxAmt;
            string taxPart = _biz.TaxEnabled ? $"   |   ضريبة: {taxAmt:N2}" : "";
            _lblSummary.Text = $"قبل الخصم: {subtotal:N2}   |   خصم: {discount:N2}{taxPart}   |   الإجمالي: {total:N2}";
        }

        private void Grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // The bounds check protects the lookup into _items.
            if (_suppressGrid || e.RowIndex < 0 || e.RowIndex >= _items.Count) return;
            var item = _items[e.RowIndex];
            string col = _grid.Columns[e.ColumnIndex].Name;
            // An empty cell reads as "0", which fails the positive checks below, so the item is
            // left unchanged.
            string val = _grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value?.ToString() ?? "0";
            // Parsed with the current culture. A zero, negative or unparsable entry leaves the
            // item unchanged, while the typed text stays visible in the cell.
            if (col == "ColQty" && double.TryParse(val, out double qty) && qty > 0)
                item.Quantity = qty;
            else if (col == "ColPrice" && double.TryParse(val, out double price) && price > 0)
                item.UnitPrice = price;
            // The total cell is always rewritten from the item, whichever column was edited and
            // whether or not the value was accepted.
            _grid.Rows[e.RowIndex].Cells["ColTotal"].Value = item.LineTotal.ToString("0.00");
            RefreshTotals();
        }

        private void Grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Clicks on the header row come with index -1 and are ignored.
            if (e.RowIndex < 0) return;
            if (_grid.Columns[e.ColumnIndex].Name != "ColDel") return;
            // Removes the entry from the list and the grid at the same index, so the two stay
            // aligned. There is no confirmation.
            _items.RemoveAt(e.RowIndex);
            _grid.Rows.RemoveAt(e.RowIndex);
            RefreshTotals();
        }

        private void TxtBarcode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            // Marks the Return key as consumed by this handler.
            e.Handled = true;
            AddByBarcode(_txtBarcode.Text.Trim());
        }

        private void BtnAdd_Click(object sender, EventArgs e)
        {
            // Barcode text takes priority; the name box is used only when the barcode box is
            // empty.
            string barcode = _txtBarcode.Text.Trim();
            if (barcode.Length > 0) { AddByBarcode(barcode); return; }
            string name = _cboSearch.Text.Trim();
            if (name.Length == 0) return;
            // Takes the first product whose name matches, ignoring case. If none matches, nothing
            // happens and no message is shown.
            var prod = _allProducts.Find(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (prod != null) AddProduct(prod);
        }

        private void AddByBarcode(string barcode)
        {
            if (barcode.Length == 0) return;
            // Exact, case-sensitive comparison that takes the first match.
            var prod = _allProducts.Find(p => p.Barcode == barcode);
            if (prod == null)
            {
                MessageBox.Show(this, "لم يُعثر على منتج بهذا الباركود.", "بحث",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                // On a miss, the box keeps its text so the code can be corrected.
                return;
            }
            AddProduct(prod);
            // Cleared and refocused so the next scan goes straight in.
            _txtBarcode.Clear();
            _txtBarcode.Focus();
        }

        private void AddProduct(Product prod)
        {
            // Merges by ProductId. A product already on the invoice gets its quantity raised by 1
            // and keeps its existing unit price; only the first matching line is changed.
            var existing = _items.Find(x => x.ProductId == prod.Id);
            if (existing != null)
            {
                existing.Quantity += 1;
                // The row is found by comparing references against _items, which relies on the row
                // and list alignment.
                for (int i = 0; i < _grid.Rows.Count; i++)
                {
                    if (_items[i] == existing)
                    {
                        _grid.Rows[i].Cells["ColQty"].Value = existing.Quantity.ToString("0.##");
                        _grid.Rows[i].Cells["ColTotal"].Value = existing.LineTotal.ToString("0.00");
                        break;
                    }
                }
            }
            else
            {
                // A new line takes the product's current SellPrice and has no Id set, unlike
                // loaded lines, which keep their stored Id and price.
                var si = new SaleItem { ProductId = prod.Id, ProductName = prod.Name, Quantity = 1, UnitPrice = prod.SellPrice };
                _items.Add(si);
                _grid.Rows.Add(si.ProductName, "1", si.UnitPrice.ToString("0.##"), si.LineTotal.ToString("0.00"), "حذف");
            }
            RefreshTotals();
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            // A sale must keep at least one line; otherwise the save is refused and the form stays
            // open.
            if (_items.Count == 0)
            {
                MessageBox.Show(this, "لا يوجد أصناف في الفاتورة.", "تعديل",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }

            // The totals are computed again from the items rather than read from the summary
            // label, using the same formula as RefreshTotals.
            double subtotal = 0;
            foreach (var it in _items) subtotal += it.LineTotal;
            double discount = (double)_numDiscount.Value;
            double taxRate = _sale.TaxRate > 0 ? _sale.TaxRate : (_biz.TaxEnabled ? _biz.TaxRate : 0);
            double taxAmount = _biz.TaxEnabled ? Math.Round((subtotal - discount) * taxRate / 100.0, 2) : 0;
            double total = subtotal - discount + taxAmount;

            // With no selection or the placeholder selected, the id is null and the name is empty.
            int? customerId = null;
            string customerName = "";
            var selC = _cboCustomer.SelectedItem as Customer;
            if (selC != null && selC.Id > 0)
            {
                customerId = selC.Id;
                customerName = selC.Name;
            }

            // Paid, Change, PayMethod and CashierId are copied from the original unchanged, not
            // recalculated against the new total. Items is a new list, but it holds the same
            // SaleItem objects as _items.
            var editedSale = new Sale
            {
                Id = _sale.Id, InvoiceNo = _sale.InvoiceNo,
                CustomerId = customerId, CustomerName = customerName,
                Subtotal = subtotal, TaxRate = taxRate, TaxAmount = taxAmount,
                Discount = discount, Total = total, Paid = _sale.Paid,
                Change = _sale.Change, PayMethod = _sale.PayMethod, CashierId = _sale.CashierId,
                Items = new List<SaleItem>(_items)
            };

            // On failure the form stays open with every edit intact, so the user can retry or
            // cancel.
            if (!Database.UpdateSale(editedSale, _originalItems))
            {
                MessageBox.Show(this, "فشل الحفظ:\n" + Database.LastError, "خطأ",
                    MessageBoxButtons.OK, MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }

            // Setting DialogResult to OK tells the caller of ShowDialog that the save succeeded.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
