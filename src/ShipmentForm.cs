/*
 * Runs a purchase-invoice screen: the constructor loads business settings, suppliers and products
 * once, and the user then builds a list of lines that is bound to the grid. Every change to that
 * list, or to the chosen supplier, recalculates the subtotal, tax and total labels. Saving turns
 * the header and the lines into a Shipment, passes it to Database.CreateShipment and closes the
 * form with OK. Preview prints the saved shipment, and first saves the form's current content if
 * nothing has been saved yet; _lastSaved holds the saved shipment so that later previews reuse it
 * instead of saving again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CASHIR_C
{
    public class ShipmentForm : Form
    {
        private List<Supplier> _suppliers;
        private List<Product> _products;
        private BindingList<ShipmentItem> _items;
        private BusinessSettings _biz;
        /// <summary>
        /// Set only after Database.CreateShipment succeeds. While it is non-null, BtnPreview_Click
        /// prints it as it is and never calls CreateShipment again.
        /// </summary>
        private Shipment _lastSaved;
        private IContainer components;

        private GroupBox grpHeader;
        private Label lblSupplier, lblNotes, lblTitle;
        private ComboBox cboSupplier;
        private TextBox txtNotes;

        private GroupBox grpAdd;
        private Label lblProduct, lblQty, lblCost, lblSell;
        private ComboBox cboProduct;
        private NumericUpDown numQty, numCost, numSell;
        private Button btnAddItem;

        private DataGridView grid;
        private Label lblSubCap, lblSubVal, lblTaxCap, lblTaxVal, lblTotalCaption, lblTotal;
        private Button btnRemoveItem, btnSave, btnPreview, btnClose;

        /// <summary>
        /// Passed to every MessageBox.Show so that message text reads right to left.
        /// </summary>
        private const MessageBoxOptions RtlOptions = MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading;

        public ShipmentForm()
        {
            InitializeComponent();
            Icon = Theme.LoadAppIcon();
            _biz = Database.LoadSettings();
            _suppliers = Database.ListSuppliers();
            _products = Database.ListProducts();
            foreach (var s in _suppliers) cboSupplier.Items.Add(s);
            foreach (var p in _products) cboProduct.Items.Add(p);
            // The product handler is attached before the first product is selected, so its
            // prices are filled in.
            cboProduct.SelectedIndexChanged += CboProduct_SelectedIndexChanged;
            if (_suppliers.Count > 0) cboSupplier.SelectedIndex = 0;
            if (_products.Count > 0) cboProduct.SelectedIndex = 0;
            // The supplier handler is attached after the initial selection above, so selecting
            // index 0 there does not recalculate the totals: UpdateTotal runs below.
            cboSupplier.SelectedIndexChanged += (s, e) => UpdateTotal();

            _items = new BindingList<ShipmentItem>();
            // The grid creates its columns from the ShipmentItem properties when it is bound, so
            // ConfigureGridColumns has to run after this line.
            grid.DataSource = _items;
            // Fires on every Add and Remove, which keeps the total labels in step with the lines
            // without any explicit call.
            _items.ListChanged += (s, e) => UpdateTotal();
            ConfigureGridColumns();
            UpdateTotal();
        }

        private void ConfigureGridColumns()
        {
            // Column names must match ShipmentItem property names. Only SellPrice is checked with
            // Contains; any other name that is missing breaks configuration once columns exist.
            if (grid.Columns.Count == 0) return;
            grid.Columns["Id"].Visible = false;
            grid.Columns["ShipmentId"].Visible = false;
            grid.Columns["ProductId"].Visible = false;
            grid.Columns["ProductName"].HeaderText = "المنتج";
            grid.Columns["Quantity"].HeaderText = "الكمية";
            grid.Columns["CostPrice"].HeaderText = "سعر التكلفة";
            if (grid.Columns.Contains("SellPrice")) grid.Columns["SellPrice"].HeaderText = "سعر البيع";
            grid.Columns["LineTotal"].HeaderText = "الإجمالي";

            grid.Columns["Quantity"].DefaultCellStyle.Format = "N2";
            grid.Columns["CostPrice"].DefaultCellStyle.Format = "N2";
            if (grid.Columns.Contains("SellPrice")) grid.Columns["SellPrice"].DefaultCellStyle.Format = "N2";
            grid.Columns["LineTotal"].DefaultCellStyle.Format = "N2";
        }

        private void CboProduct_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cboProduct.SelectedItem is Product p)
            {
                // Product prices are clamped into 0–999999 because that is the range MakeNum gives
                // these controls, and setting Value outside it throws. For example, a CostPrice of
                // -5 becomes 0 and 1,500,000 becomes 999999.
                numCost.Value = (decimal)Math.Min(999999, Math.Max(0, p.CostPrice));
                numSell.Value = (decimal)Math.Min(999999, Math.Max(0, p.SellPrice));
            }
        }

        private void UpdateTotal()
        {
            double subtotal = 0;
            foreach (var it in _items) subtotal += it.LineTotal;
            // Tax applies only when a supplier is selected, that supplier has a non-blank tax
            // number and tax is enabled in settings. BuildShipmentFromForm repeats this rule, so
            // change both together. Example: a subtotal of 1000 at a rate of 15 gives a tax of
            // 150.00 and a total of 1150.00.
            double taxRate = (cboSupplier.SelectedItem is Supplier s && !string.IsNullOrWhiteSpace(s.TaxNumber) && _biz.TaxEnabled) ? _biz.TaxRate : 0;
            double taxAmt = Math.Round(subtotal * (taxRate / 100.0), 2);
            double total = subtotal + taxAmt;
            lblSubVal.Text = subtotal.ToString("N2");
            lblTaxVal.Text = taxAmt.ToString("N2");
            lblTotal.Text = total.ToString("N2");
            // When the rate is zero, the tax caption and value are hidden and the total equals the
            // subtotal.
            lblTaxCap.Visible = lblTaxVal.Visible = (taxRate > 0);
            // The format "0.##" drops trailing zeros, so 15 shows as "15%" and 7.5 as "7.5%".
            lblTaxCap.Text = string.Format("الضريبة ({0:0.##}%):", taxRate);
        }

        private void BtnAddItem_Click(object sender, EventArgs e)
        {
            if (!(cboProduct.SelectedItem is Product p))
            {
                MessageBox.Show(this, "اختر منتجاً أولاً", "تنبيه", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, RtlOptions);
                return;
            }
            double qty = (double)numQty.Value;
            double cost = (double)numCost.Value;
            double sell = (double)numSell.Value;
            // A quantity of zero is rejected, but a cost or selling price of zero is accepted.
            // Adding the same product twice creates two separate lines.
            if (qty <= 0)
            {
                MessageBox.Show(this, "الكمية يجب أن تكون أكبر من صفر", "تنبيه", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, RtlOptions);
                numQty.Focus();
                return;
            }
            _items.Add(new ShipmentItem
            {
                ProductId = p.Id,
                ProductName = p.Name,
                Quantity = qty,
                CostPrice = cost,
                SellPrice = sell
            });
            // Resetting the quantity to zero means the next line needs a quantity to be entered
            // again, because the check above rejects zero.
            numQty.Value = 0;
            cboProduct.Focus();
        }

        private void BtnRemoveItem_Click(object sender, EventArgs e)
        {
            // CurrentRow is null when the grid is empty, so the click then does nothing.
            if (grid.CurrentRow?.DataBoundItem is ShipmentItem it)
                _items.Remove(it);
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            Shipment shipment = BuildShipmentFromForm();
            if (shipment == null) return;
            try
            {
                Database.CreateShipment(shipment);
            }
            catch (Exception ex)
            {
                // If saving fails, the form stays open with every line intact, so the user can try
                // again.
                MessageBox.Show(this, "تعذّر حفظ الشحنة:\n" + ex.Message, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, RtlOptions);
                return;
            }
            _lastSaved = shipment;
            MessageBox.Show(this,
                string.Format("تم حفظ فاتورة الشراء بنجاح.\nالإجمالي: {0:N2}\nتم تحديث كميات {1} منتج.",
                    shipment.Total, shipment.Items.Count),
                "تم", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, RtlOptions);
            // Tells the caller that a shipment was stored.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void BtnPreview_Click(object sender, EventArgs e)
        {
            Shipment shipment;
            if (_lastSaved != null)
            {
                shipment = _lastSaved;
            }
            else
            {
                shipment = BuildShipmentFromForm();
                if (shipment == null) return;
                // Preview never prints unsaved data: it saves first, and it stops without printing
                // if that save fails.
                try { Database.CreateShipment(shipment); }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "تعذّر حفظ الشحنة قبل الطباعة:\n" + ex.Message, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, RtlOptions);
                    return;
                }
                _lastSaved = shipment;
                // If the form was opened with ShowDialog, setting DialogResult closes it once this
                // handler returns, which happens after printing.
                DialogResult = DialogResult.OK;
            }
            InvoicePrinter.PrintPurchaseA4(this, shipment);
        }

        /// <summary>
        /// Returns null after showing a warning when there is no supplier or no lines; both callers
        /// then simply return. Items is a new list that holds the same ShipmentItem objects that
        /// are shown in the grid.
        /// </summary>
        private Shipment BuildShipmentFromForm()
        {
            if (!(cboSupplier.SelectedItem is Supplier s))
            {
                MessageBox.Show(this, "اختر المورد", "تنبيه", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, RtlOptions);
                return null;
            }
            if (_items.Count == 0)
            {
                MessageBox.Show(this, "أضف منتجاً واحداً على الأقل للشحنة", "تنبيه", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, RtlOptions);
                return null;
            }
            double taxRate = (!string.IsNullOrWhiteSpace(s.TaxNumber) && _biz.TaxEnabled) ? _biz.TaxRate : 0;
            return new Shipment
            {
                SupplierId = s.Id,
                SupplierName = s.Name,
                SupplierTaxNo = s.TaxNumber ?? "",
                TaxRate = taxRate,
                Notes = (txtNotes.Text ?? "").Trim(),
                Items = _items.ToList()
            };
        }

        // ---------- UI ----------
        protected override void Dispose(bool disposing)
        {
            // Disposes the components container only when called from Dispose, not from the
            // finalizer.
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Labels are 22 pixels high and have a transparent background so that the group colour
        /// shows through.
        /// </summary>
        private Label MakeLabel(string t, int x, int y, int w) => new Label
        {
            Text = t, Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent,
            TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(x, y, w, 22)
        };

        private TextBox MakeTextBox(int x, int y, int w) => new TextBox
        {
            Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
            BorderStyle = BorderStyle.FixedSingle, Bounds = new Rectangle(x, y, w, 28)
        };

        /// <summary>
        /// The default maximum of 999999 is the bound that the price clamp in
        /// CboProduct_SelectedIndexChanged relies on. Minimum 0 rules out negative quantities and
        /// prices.
        /// </summary>
        private NumericUpDown MakeNum(int x, int y, int w, int decimals = 2, decimal max = 999999m) => new NumericUpDown
        {
            Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
            BorderStyle = BorderStyle.FixedSingle, DecimalPlaces = decimals, Minimum = 0, Maximum = max,
            Bounds = new Rectangle(x, y, w, 28)
        };

        /// <summary>
        /// DropDownList allows choosing only from the loaded suppliers or products, so SelectedItem
        /// is either one of them or null.
        /// </summary>
        private ComboBox MakeCombo(int x, int y, int w) => new ComboBox
        {
            Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
            DropDownStyle = ComboBoxStyle.DropDownList, FlatStyle = FlatStyle.System,
            Bounds = new Rectangle(x, y, w, 28)
        };

        private Button MakeButton(string t, int x, int y, int w = 150) => new Button
        {
            Text = t, Font = Theme.FontButton, BackColor = Theme.ButtonBg, ForeColor = Theme.TextFg,
            FlatStyle = FlatStyle.System, Bounds = new Rectangle(x, y, w, 40)
        };

        /// <summary>
        /// Lays out every control at fixed pixel positions designed at 96 DPI and scaled by
        /// AutoScaleMode.Dpi. Each x position is built from the width of the control before it plus
        /// a gap, so widening one field means recomputing the positions that follow. The client
        /// height comes from buttonsY, which places the buttons 110 pixels below the totals and 60
        /// pixels above the bottom edge.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();

            lblTitle = new Label
            {
                Text = "فاتورة شراء جديدة", Font = Theme.FontTitle, ForeColor = Theme.TextFg,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(0, 12, 1100, 36)
            };

            grpHeader = new GroupBox
            {
                Text = "بيانات الشحنة", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Theme.WindowBg,
                Bounds = new Rectangle(12, 56, 1080, 92)
            };
            int lw = 90, g = 10, cg = 30, col0x = 12, b2w = 420;
            int c2x = col0x + b2w + g, lbl2x = c2x + lw + cg;
            int c3x = lbl2x, ww = 380;
            int lbl3x = c3x + ww + g, py2 = 32;
            lblNotes = MakeLabel("ملاحظات", c2x, py2, lw);
            txtNotes = MakeTextBox(col0x, py2, b2w);
            lblSupplier = MakeLabel("المورد", lbl3x, py2, lw);
            cboSupplier = MakeCombo(c3x, py2, ww);
            grpHeader.Controls.Add(lblNotes); grpHeader.Controls.Add(txtNotes);
            grpHeader.Controls.Add(lblSupplier); grpHeader.Controls.Add(cboSupplier);

            grpAdd = new GroupBox
            {
                Text = "إضافة منتج للشحنة", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Theme.WindowBg,
                Bounds = new Rectangle(12, 156, 1080, 130)
            };
            int py = 32;
            int c1x = 12, b1w = 100, c2x2 = c1x + b1w + 14, lb2x = c2x2 + 110 + 6;
            int c3x2 = lb2x + 90 + 20, n2w = 110, lb3x = c3x2 + n2w + 6;
            int c4x = lb3x + 60 + 20, c5w = 380, lb4x = c4x + c5w + 6;

            btnAddItem = MakeButton("إضافة", c1x, py - 4, b1w);
            btnAddItem.Height = 32;
            btnAddItem.Click += BtnAddItem_Click;
            Theme.StyleNewButton(btnAddItem, "new.png");
            numCost = MakeNum(c2x2, py, 110, 2, 999999);
            lblCost = MakeLabel("سعر التكلفة", lb2x, py, 90);
            numQty = MakeNum(c3x2, py, 110, 2, 999999);
            lblQty = MakeLabel("الكمية", lb3x, py, 60);
            cboProduct = MakeCombo(c4x, py, c5w);
            lblProduct = MakeLabel("المنتج", lb4x, py, 130);
            int py2b = py + 42;
            numSell = MakeNum(c2x2, py2b, 110, 2, 999999);
            lblSell = MakeLabel("سعر البيع", lb2x, py2b, 90);

            grpAdd.Controls.Add(btnAddItem);
            grpAdd.Controls.Add(numCost); grpAdd.Controls.Add(lblCost);
            grpAdd.Controls.Add(numSell); grpAdd.Controls.Add(lblSell);
            grpAdd.Controls.Add(numQty); grpAdd.Controls.Add(lblQty);
            grpAdd.Controls.Add(cboProduct); grpAdd.Controls.Add(lblProduct);

            int gridY = 298;
            grid = new DataGridView
            {
                BackgroundColor = Theme.WindowBg, BorderStyle = BorderStyle.FixedSingle,
                ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, Font = Theme.FontInput, RowHeadersVisible = false,
                Bounds = new Rectangle(12, gridY, 1080, 270)
            };
            Theme.StyleGrid(grid);

            int totalsY = gridY + 280;
            btnRemoveItem = MakeButton("إزالة السطر", 12, totalsY + 24, 200);
            btnRemoveItem.Click += BtnRemoveItem_Click;
            Theme.StyleCancelButton(btnRemoveItem, "delete.png");

            int tcX = 640, tcW = 140, vcX = 790, vcW = 200;
            lblSubCap = new Label { Text = "الإجمالي قبل الضريبة:", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(tcX, totalsY, tcW, 24) };
            lblSubVal = new Label { Text = "0.00", Font = Theme.FontInput, ForeColor = Theme.TextFg, BackColor = Theme.FieldFill, BorderStyle = BorderStyle.FixedSingle, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(vcX, totalsY, vcW, 26) };
            lblTaxCap = new Label { Text = "الضريبة:", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(tcX, totalsY + 30, tcW, 24), Visible = false };
            lblTaxVal = new Label { Text = "0.00", Font = Theme.FontInput, ForeColor = Theme.TextFg, BackColor = Theme.FieldFill, BorderStyle = BorderStyle.FixedSingle, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(vcX, totalsY + 30, vcW, 26), Visible = false };
            lblTotalCaption = new Label { Text = "الإجمالي النهائي:", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(tcX, totalsY + 60, tcW, 24) };
            lblTotal = new Label { Text = "0.00", Font = Theme.FontTitle, ForeColor = Theme.TextFg, BackColor = Theme.FieldFill, BorderStyle = BorderStyle.FixedSingle, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(vcX, totalsY + 58, vcW, 38) };

            int buttonsY = totalsY + 110;
            btnSave = MakeButton("حفظ الشحنة", 12, buttonsY, 220);
            btnPreview = MakeButton("معاينة وطباعة", 244, buttonsY, 220);
            btnClose = MakeButton("إغلاق", 476, buttonsY, 200);
            btnSave.Click += BtnSave_Click;
            btnPreview.Click += BtnPreview_Click;
            btnClose.Click += (s, e) => Close();
            Theme.StyleSaveButton(btnSave, "save.png");
            Theme.StyleNeutralButton(btnPreview, "print.png");
            Theme.StyleNeutralButton(btnClose, "close.png");

            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(1104, buttonsY + 60);
            BackColor = Theme.WindowBg;
            Font = Theme.FontInput;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new Size(900, 720);
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            StartPosition = FormStartPosition.CenterParent;
            Text = "فاتورة شراء جديدة";

            Controls.Add(lblTitle);
            Controls.Add(grpHeader);
            Controls.Add(grpAdd);
            Controls.Add(grid);
            Controls.Add(btnRemoveItem);
            Controls.Add(lblSubCap); Controls.Add(lblSubVal); Controls.Add(lblTaxCap); Controls.Add(lblTaxVal);
            Controls.Add(lblTotalCaption); Controls.Add(lblTotal);
            Controls.Add(btnSave); Controls.Add(btnPreview); Controls.Add(btnClose);
        }
    }
}
