/*
 * Returns goods from a saved invoice. The user types the invoice number and searches; the sale is
 * found with Database.GetSaleByInvoiceNo and its lines fill the grid, each with a return-quantity
 * cell that starts at 0 and is held between 0 and the sold quantity. Saving passes the lines with
 * a quantity above 0 (that quantity, the line's unit price and product) and the chosen refund
 * method to Database.SaveReturn, which books a negative sale and puts the goods back in stock. On
 * success the return's number is confirmed, its receipt opens in the thermal print preview, and
 * the dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace CASHIR_C
{
    public class ReturnDialog : Form
    {
        private readonly TextBox _txtInvoiceNo;
        private readonly Label _lblInfo;
        private readonly DataGridView _grid;
        private readonly ComboBox _cboMethod;
        /// <summary>
        /// The sale found by the last successful search; null until then. Grid row i holds line i
        /// of this sale in its Tag.
        /// </summary>
        private Sale _sale;

        public ReturnDialog()
        {
            Icon = Theme.LoadAppIcon();
            Text = "مرتجع مبيعات";
            ClientSize = new Size(860, 560);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            BackColor = Theme.WindowBg;
            Font = Theme.FontInput;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;

            var lblTitle = new Label
            {
                Text = "↩  مرتجع مبيعات", Font = Theme.FontTitle, ForeColor = Theme.TextFg,
                BackColor = Theme.SidebarBg, TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Top, Height = 50
            };

            var pnlSearch = new Panel { Dock = DockStyle.Top, Height = 88, BackColor = Theme.WindowBg };
            pnlSearch.Controls.Add(new Label
            {
                Text = "رقم الفاتورة:", Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(10, 10, 110, 30)
            });
            _txtInvoiceNo = new TextBox
            {
                Font = new Font("Tahoma", 12F, FontStyle.Bold), BackColor = Color.FromArgb(255, 255, 180),
                ForeColor = Theme.TextFg, BorderStyle = BorderStyle.FixedSingle,
                Bounds = new Rectangle(130, 10, 220, 30)
            };
            // Enter in the box searches; elsewhere it is left to the form.
            _txtInvoiceNo.KeyDown += (s, e) =>
            {
                if (e.KeyCode != Keys.Enter) return;
                e.SuppressKeyPress = true;
                BtnSearch_Click(s, e);
            };
            var btnSearch = new Button { Text = "🔎  بحث", Bounds = new Rectangle(360, 8, 130, 36) };
            Theme.StyleNewButton(btnSearch);
            btnSearch.Click += BtnSearch_Click;
            _lblInfo = new Label
            {
                Font = Theme.FontLabel, ForeColor = Theme.MutedText, BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(10, 50, 840, 30)
            };
            pnlSearch.Controls.Add(_txtInvoiceNo);
            pnlSearch.Controls.Add(btnSearch);
            pnlSearch.Controls.Add(_lblInfo);

            // Only the return-quantity column can be typed into.
            _grid = new DataGridView
            {
                Dock = DockStyle.Fill, ReadOnly = false,
                AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
                SelectionMode = DataGridViewSelectionMode.CellSelect, MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, RightToLeft = RightToLeft.Yes,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                EditMode = DataGridViewEditMode.EditOnEnter
            };
            Theme.StyleGrid(_grid);
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "ColName", HeaderText = "المنتج", ReadOnly = true, FillWeight = 40 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "ColSold", HeaderText = "الكمية المباعة", ReadOnly = true, FillWeight = 18 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "ColPrice", HeaderText = "سعر الوحدة", ReadOnly = true, FillWeight = 18 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "ColReturn", HeaderText = "الكمية المرتجعة", FillWeight = 24 });
            _grid.Columns["ColReturn"].DefaultCellStyle.BackColor = Color.FromArgb(255, 255, 200);
            _grid.CellEndEdit += Grid_CellEndEdit;

            var pnlBottom = new Panel { Dock = DockStyle.Bottom, Height = 58, BackColor = Theme.SidebarBg };
            var btnSave = new Button { Text = "💾  حفظ المرتجع", Bounds = new Rectangle(10, 9, 190, 40) };
            Theme.StyleSaveButton(btnSave, "save.png");
            btnSave.Click += BtnSave_Click;
            var btnClose = new Button { Text = "✖  إغلاق", Bounds = new Rectangle(210, 9, 140, 40), DialogResult = DialogResult.Cancel };
            Theme.StyleNeutralButton(btnClose, "close.png");
            var lblMethod = new Label
            {
                Text = "طريقة الإرجاع:", Font = Theme.FontLabel, ForeColor = Theme.TextFg,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(560, 14, 130, 30)
            };
            _cboMethod = new ComboBox
            {
                Font = Theme.FontInput, DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
                Bounds = new Rectangle(700, 14, 150, 30)
            };
            _cboMethod.Items.AddRange(new object[] { "نقدي", "شبكة", "تحويل" });
            _cboMethod.SelectedIndex = 0;
            pnlBottom.Controls.Add(btnSave);
            pnlBottom.Controls.Add(btnClose);
            pnlBottom.Controls.Add(lblMethod);
            pnlBottom.Controls.Add(_cboMethod);

            // Docking is laid out in reverse order of adding: title, then the search strip, the
            // buttons at the bottom, and the grid fills the rest.
            Controls.Add(_grid);
            Controls.Add(pnlBottom);
            Controls.Add(pnlSearch);
            Controls.Add(lblTitle);
            CancelButton = btnClose;
        }

        private void BtnSearch_Click(object sender, EventArgs e)
        {
            var sale = Database.GetSaleByInvoiceNo(_txtInvoiceNo.Text.Trim());
            if (sale == null)
            {
                MessageBox.Show(this, "لم يُعثر على الفاتورة.\nتأكد من الرقم.", "مرتجع", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            _sale = sale;
            _lblInfo.Text = $"الفاتورة: {sale.InvoiceNo}   |   التاريخ: {sale.Date}   |   العميل: {sale.CustomerName}   |   الإجمالي: {sale.Total:N2}";
            _grid.Rows.Clear();
            foreach (var it in Database.GetSaleItems(sale.Id))
            {
                int i = _grid.Rows.Add(it.ProductName, it.Quantity.ToString("0.##"), it.UnitPrice.ToString("0.00"), "0");
                _grid.Rows[i].Tag = it;
            }
        }

        /// <summary>
        /// Holds a typed return quantity between 0 and the sold quantity; text that is not a
        /// number counts as 0.
        /// </summary>
        private void Grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || _grid.Columns[e.ColumnIndex].Name != "ColReturn") return;
            var cell = _grid.Rows[e.RowIndex].Cells[e.ColumnIndex];
            var it = (SaleItem)_grid.Rows[e.RowIndex].Tag;
            double.TryParse(cell.Value?.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out double q);
            cell.Value = Math.Min(Math.Max(0, q), it.Quantity).ToString("0.##");
        }

        /// <summary>
        /// The lines whose return quantity is above 0, each carrying that quantity with the
        /// line's product and unit price.
        /// </summary>
        private List<SaleItem> ChosenItems()
        {
            var list = new List<SaleItem>();
            foreach (DataGridViewRow row in _grid.Rows)
            {
                var it = (SaleItem)row.Tag;
                double.TryParse(row.Cells["ColReturn"].Value?.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out double q);
                if (q > 0) list.Add(new SaleItem { ProductId = it.ProductId, ProductName = it.ProductName, Quantity = q, UnitPrice = it.UnitPrice });
            }
            return list;
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            // Commits a quantity still being typed, so Grid_CellEndEdit clamps it first.
            _grid.EndEdit();
            var items = _sale == null ? new List<SaleItem>() : ChosenItems();
            if (items.Count == 0)
            {
                MessageBox.Show(this, "حدد كمية مرتجعة لصنف واحد على الأقل.", "مرتجع", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            int newId = Database.SaveReturn(_sale.Id, items, _cboMethod.SelectedItem?.ToString() ?? "نقدي");
            if (newId == 0)
            {
                MessageBox.Show(this, "تعذّر حفظ المرتجع:\n" + Database.LastError, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            var ret = Database.GetSaleById(newId);
            MessageBox.Show(this, $"تم حفظ المرتجع رقم: {ret?.InvoiceNo}", "مرتجع", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            InvoicePrinter.PrintThermal(this, ret);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
