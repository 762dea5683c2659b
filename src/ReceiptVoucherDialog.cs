/*
 * Takes a payment against one invoice as a receipt voucher. The header shows the invoice number,
 * customer, total, paid and remaining (Total - Paid). The amount box starts at the remaining amount
 * and is held between 0 and it; the method list offers cash, card and transfer as enabled in
 * the settings, the default method first; notes are free text. Saving refuses an amount of 0 with
 * a message, else calls Database.AddPaymentVoucher, puts the new voucher's id in VoucherId and closes with OK; a failed
 * save shows Database.LastError and keeps the dialog open. Printing and confirmation are left to
 * the callers (InvoicesForm, VouchersForm), which look the voucher up by VoucherId.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CASHIR_C
{
    public class ReceiptVoucherDialog : Form
    {
        /// <summary>The id of the saved voucher; 0 until a save succeeds.</summary>
        public int VoucherId { get; private set; }

        private readonly Sale _sale;
        private readonly NumericUpDown _numAmount;
        private readonly ComboBox _cboMethod;
        private readonly TextBox _txtNotes;

        public ReceiptVoucherDialog(Sale sale)
        {
            _sale = sale;
            double remaining = Math.Round(sale.Total - sale.Paid, 2);
            var biz = Database.LoadSettings();

            Icon = Theme.LoadAppIcon();
            Text = "سند قبض — فاتورة " + sale.InvoiceNo;
            ClientSize = new Size(520, 470);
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
                Text = "💳  سند قبض", Font = Theme.FontTitle, ForeColor = Color.White,
                BackColor = Color.FromArgb(30, 58, 138), TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Top, Height = 50
            };
            Controls.Add(lblTitle);

            // Caption on the right, value on the left (RTL layout mirrors these bounds).
            int y = 66;
            void InfoRow(string caption, string value, Color fore)
            {
                Controls.Add(new Label { Text = caption, Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent,
                    TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(16, y, 150, 28) });
                Controls.Add(new Label { Text = value, Font = Theme.FontLabel, ForeColor = fore, BackColor = Color.White,
                    BorderStyle = BorderStyle.FixedSingle, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(176, y, 328, 28) });
                y += 34;
            }
            InfoRow("رقم الفاتورة:", sale.InvoiceNo, Theme.TextFg);
            InfoRow("العميل:", sale.CustomerName, Theme.TextFg);
            InfoRow("الإجمالي:", sale.Total.ToString("N2"), Theme.TextFg);
            InfoRow("المدفوع:", sale.Paid.ToString("N2"), Color.FromArgb(15, 118, 56));
            InfoRow("المتبقي:", remaining.ToString("N2"), Color.FromArgb(180, 30, 30));

            y += 8;
            Controls.Add(new Label { Text = "المبلغ:", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(16, y + 2, 150, 28) });
            // Maximum is set before Minimum and Value, so the box never holds more than the
            // remaining amount.
            _numAmount = new NumericUpDown
            {
                Font = new Font("Tahoma", 13, FontStyle.Bold), BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
                DecimalPlaces = 2, Maximum = (decimal)remaining, Minimum = 0, Value = (decimal)remaining,
                TextAlign = HorizontalAlignment.Center,
                Bounds = new Rectangle(176, y, 328, 32)
            };
            Controls.Add(_numAmount);
            y += 42;

            Controls.Add(new Label { Text = "طريقة الدفع:", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(16, y + 2, 150, 28) });
            _cboMethod = new ComboBox
            {
                Font = Theme.FontInput, DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Theme.FieldFill, ForeColor = Theme.TextFg, Bounds = new Rectangle(176, y, 328, 30)
            };
            if (biz.PayCashEnabled) _cboMethod.Items.Add("نقدي");
            if (biz.PayCardEnabled) _cboMethod.Items.Add("شبكة");
            if (biz.PayTransferEnabled) _cboMethod.Items.Add("تحويل");
            // The default method moves to the top when it is one of those listed.
            if (_cboMethod.Items.Contains(biz.DefaultPayMethod))
            {
                _cboMethod.Items.Remove(biz.DefaultPayMethod);
                _cboMethod.Items.Insert(0, biz.DefaultPayMethod);
            }
            if (_cboMethod.Items.Count > 0) _cboMethod.SelectedIndex = 0;
            Controls.Add(_cboMethod);
            y += 40;

            Controls.Add(new Label { Text = "ملاحظات:", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(16, y + 2, 150, 28) });
            _txtNotes = new TextBox
            {
                Font = Theme.FontInput, BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
                BorderStyle = BorderStyle.FixedSingle, Bounds = new Rectangle(176, y, 328, 30)
            };
            Controls.Add(_txtNotes);
            y += 48;

            var btnSave = new Button { Text = "💾  حفظ السند", Bounds = new Rectangle(ClientSize.Width - 16 - 200, y, 200, 42) };
            Theme.StyleSaveButton(btnSave, "save.png");
            btnSave.Click += BtnSave_Click;
            var btnCancel = new Button { Text = "✖  إلغاء", Bounds = new Rectangle(ClientSize.Width - 16 - 200 - 12 - 150, y, 150, 42), DialogResult = DialogResult.Cancel };
            Theme.StyleCancelButton(btnCancel, "delete.png");
            Controls.Add(btnSave);
            Controls.Add(btnCancel);
            AcceptButton = btnSave;
            CancelButton = btnCancel;
            ClientSize = new Size(ClientSize.Width, y + 42 + 16);
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            if (_numAmount.Value <= 0)
            {
                MessageBox.Show(this, "أدخل مبلغاً أكبر من صفر.", "تنبيه", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                _numAmount.Focus();
                return;
            }
            int id = Database.AddPaymentVoucher(_sale.Id, (double)_numAmount.Value,
                _cboMethod.SelectedItem?.ToString() ?? "نقدي", _txtNotes.Text.Trim());
            if (id == 0)
            {
                MessageBox.Show(this, "تعذّر حفظ السند:\n" + Database.LastError, "خطأ", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
                return;
            }
            VoucherId = id;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
