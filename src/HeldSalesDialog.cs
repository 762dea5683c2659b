/*
 * Lists the held (suspended) orders from Database.ListHeldSales in a read-only grid: invoice
 * number, date, customer and total. Choosing one, by double-click or the resume button, hands it
 * back in SelectedSale with its lines in SelectedItems, removes it from the held list with
 * Database.DeleteHeldSale, and closes with OK. The sale screen refills its cart from those two
 * members and saves the order anew, under the same invoice number, when it is paid. With nothing
 * held the grid is replaced by a short notice and the resume button is disabled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CASHIR_C
{
    public class HeldSalesDialog : Form
    {
        /// <summary>
        /// The chosen held sale (id, invoice number, customer, discount); null until one is chosen.
        /// </summary>
        public Sale SelectedSale { get; private set; }
        /// <summary>
        /// The chosen sale's lines as read before it was removed from the held list.
        /// </summary>
        public List<SaleItem> SelectedItems { get; private set; } = new List<SaleItem>();

        private readonly DataGridView _grid;
        private readonly Label _lblEmpty;
        private readonly Button _btnResume;

        public HeldSalesDialog()
        {
            Icon = Theme.LoadAppIcon();
            Text = "الطلبات المعلقة";
            ClientSize = new Size(760, 480);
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
                Text = "📋  الطلبات المعلقة", Font = Theme.FontTitle, ForeColor = Theme.TextFg,
                BackColor = Theme.SidebarBg, TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Top, Height = 50
            };

            _grid = new DataGridView
            {
                Dock = DockStyle.Fill, ReadOnly = true,
                AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, RightToLeft = RightToLeft.Yes,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize
            };
            Theme.StyleGrid(_grid);
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "ColInv", HeaderText = "رقم الفاتورة", FillWeight = 18 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "ColDate", HeaderText = "التاريخ", FillWeight = 30 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "ColCust", HeaderText = "العميل", FillWeight = 32 });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "ColTotal", HeaderText = "الإجمالي", FillWeight = 20 });
            // Double-clicking a row (not the header) resumes it, like the resume button.
            _grid.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) BtnResume_Click(s, e); };

            _lblEmpty = new Label
            {
                Text = "لا توجد طلبات معلقة.", Font = Theme.FontLabel, ForeColor = Theme.MutedText,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill, Visible = false
            };

            var pnlBottom = new Panel { Dock = DockStyle.Bottom, Height = 58, BackColor = Theme.SidebarBg };
            _btnResume = new Button { Text = "▶  استئناف الطلب", Bounds = new Rectangle(10, 9, 200, 40) };
            Theme.StyleSaveButton(_btnResume);
            _btnResume.Click += BtnResume_Click;
            var btnClose = new Button { Text = "✖  إغلاق", Bounds = new Rectangle(220, 9, 140, 40), DialogResult = DialogResult.Cancel };
            Theme.StyleNeutralButton(btnClose, "close.png");
            pnlBottom.Controls.Add(_btnResume);
            pnlBottom.Controls.Add(btnClose);

            // Docking is laid out in reverse order of adding: title on top, buttons at the
            // bottom, and the grid (or the empty notice) fills the rest.
            Controls.Add(_grid);
            Controls.Add(_lblEmpty);
            Controls.Add(pnlBottom);
            Controls.Add(lblTitle);
            AcceptButton = _btnResume;
            CancelButton = btnClose;

            LoadHeld();
        }

        private void LoadHeld()
        {
            _grid.Rows.Clear();
            foreach (var s in Database.ListHeldSales())
            {
                int i = _grid.Rows.Add(s.InvoiceNo, s.Date, s.CustomerName, s.Total.ToString("N2"));
                // The row keeps its Sale, so resuming needs no second lookup.
                _grid.Rows[i].Tag = s;
            }
            bool empty = _grid.Rows.Count == 0;
            _grid.Visible = !empty;
            _lblEmpty.Visible = empty;
            _btnResume.Enabled = !empty;
        }

        private void BtnResume_Click(object sender, EventArgs e)
        {
            if (!(_grid.CurrentRow?.Tag is Sale sale)) return;
            // The lines are read before the held sale and its lines are deleted.
            var items = Database.GetSaleItems(sale.Id);
            if (!Database.DeleteHeldSale(sale.Id))
            {
                MessageBox.Show(this, "تعذّر استئناف الطلب:\n" + Database.LastError, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            SelectedSale = sale;
            SelectedItems = items;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
