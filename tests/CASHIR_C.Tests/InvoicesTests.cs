/*
 * Covers invoice editing, stock movement, the invoice list's status filter and payment vouchers.
 * EditInvoiceForm, InvoicesForm and VouchersForm are driven through private controls and handlers
 * by reflection. Each change is then checked against Database: stock per product, sale totals and
 * paid amount, the ids the grid shows under each filter, and voucher figures. Sales come from
 * Make.Sale, so a total is quantity times price, less discount, plus rounded tax.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CASHIR_C.Tests
{
    public class InvoicesTests : TestDb
    {
        [Fact]
        public void EditInvoice_NewQuantitiesAndLinesMoveStockAndTotals_PaidStays()
        {
            var a = Make.Product(qty: 10, sell: 20, barcode: "A1");
            var b = Make.Product(qty: 5, sell: 50, barcode: "B1");
            // Two units at 20 give a subtotal of 40, 15% tax of 6 and a total of 46, all of it
            // paid.
            int id = Database.SaveSale(Make.Sale(a, 2, paid: 46, taxRate: 15));
            var biz = Database.LoadSettings();
            biz.TaxRate = 5;   // the invoice keeps the 15% it was sold at
            Database.SaveSettings(biz);
            using var f = new EditInvoiceForm(Database.ListSales().Single());
            var grid = Make.Get<DataGridView>(f, "_grid");

            grid.Rows[0].Cells["ColQty"].Value = "3";
            // Raising the quantity from 2 to 3 takes one more unit of a, so its stock goes from 8
            // to 7.
            Make.Call(f, "Grid_CellEndEdit", grid, new DataGridViewCellEventArgs(grid.Columns["ColQty"].Index, 0));
            Make.Get<TextBox>(f, "_txtBarcode").Text = "B1";
            // The barcode adds one unit of b as a second line.
            Make.Click(f, "BtnAdd_Click");
            // Enter in the (now empty) barcode box is the box's key, not the form's AcceptButton.
            var box = Make.Get<TextBox>(f, "_txtBarcode");
            // The form is shown and the box focused so the key message goes to a live window
            // handle.
            f.Show(); box.Focus();
            var enter = Message.Create(box.Handle, 0x100, (System.IntPtr)Keys.Return, System.IntPtr.Zero);   // WM_KEYDOWN
            box.PreProcessControlMessage(ref enter);
            // DialogResult stays None, so Enter neither saved nor closed the form.
            Assert.Equal(DialogResult.None, f.DialogResult);
            Make.Click(f, "BtnSave_Click");

            Assert.Equal(DialogResult.OK, f.DialogResult);
            var stock = Database.ListProducts().ToDictionary(p => p.Id, p => p.Quantity);
            Assert.Equal((7.0, 4.0), (stock[a.Id], stock[b.Id]));
            var sale = Database.GetSaleById(id);
            // The new subtotal is 3 × 20 + 50 = 110, and the invoice's own 15% tax makes 16.5, so
            // the total is 126.5; Paid stays at 46.
            Assert.Equal((110.0, 16.5, 126.5, 46.0), (sale.Subtotal, sale.TaxAmount, sale.Total, sale.Paid));
            Assert.Equal(new[] { 3.0, 1.0 }, Database.GetSaleItems(id).Select(i => i.Quantity));
        }

        [Fact]
        public void Stock_SaleBeyondStockGoesBelowZero_EditAndReturnPutBackOnlyWhatWasTaken()
        {
            var p = Make.Product(qty: 1, sell: 10, barcode: "C1");
            double Stock() => Database.ListProducts().Single(x => x.Id == p.Id).Quantity;
            int id = Database.SaveSale(Make.Sale(p, 3, paid: 30));
            // Selling 3 of 1 leaves -2, so stock is not held at zero.
            Assert.Equal(-2, Stock());
            using (var f = new EditInvoiceForm(Database.ListSales().Single()))
            {
                Make.Get<TextBox>(f, "_txtBarcode").Text = "C1";
                Make.Click(f, "BtnAdd_Click");
                // Adding the barcode again takes one more unit, from -2 to -3.
                Make.Click(f, "BtnSave_Click");
            }
            Assert.Equal(-3, Stock());
            Database.SaveReturn(id, new List<SaleItem> { new SaleItem { ProductId = p.Id, Quantity = 4, UnitPrice = 10 } }, "نقدي");
            // Returning all 4 units taken puts 4 back, -3 + 4 = 1, which is the starting stock.
            Assert.Equal(1, Stock());
        }

        [Fact]
        public void InvoiceList_StatusFilterPicksPaidPartPaidUnpaidAndReturns()
        {
            var p = Make.Product(qty: 10, sell: 100);
            int paid = Database.SaveSale(Make.Sale(p, 1, paid: 100));
            int part = Database.SaveSale(Make.Sale(p, 1, paid: 40, pay: "آجل"));
            int unpaid = Database.SaveSale(Make.Sale(p, 1, paid: 0, pay: "آجل"));
            // ret is the id of the return record, which the list shows beside the sales.
            int ret = Database.SaveReturn(paid, new List<SaleItem> { new SaleItem { ProductId = p.Id, Quantity = 1, UnitPrice = 100 } }, "نقدي");
            Database.SaveHeldSale(Make.Sale(p, 1, paid: 0));
            using var f = new InvoicesForm();
            var filter = Make.Get<ComboBox>(f, "cmbFilter");
            // Choosing a filter item refreshes the grid, and its BindingList is read back as ids.
            int[] Shown(string status)
            {
                filter.SelectedItem = status;
                return ((BindingList<Sale>)Make.Get<DataGridView>(f, "grid").DataSource).Select(s => s.Id).ToArray();
            }

            // All lists in reverse order of saving and leaves out the held sale; the returned sale
            // still counts as paid.
            Assert.Equal(new[] { ret, unpaid, part, paid }, Shown("الكل"));
            Assert.Equal(new[] { paid }, Shown("مسدد"));
            Assert.Equal(new[] { part }, Shown("مسدد جزئي"));
            Assert.Equal(new[] { unpaid }, Shown("غير مسدد"));
            Assert.Equal(new[] { ret }, Shown("مرتجعات"));
            // The total of 4 is three sales and the return, without the held sale; each status has
            // one.
            Assert.Equal(new[] { "4", "1", "1", "1", "1" }, new[] { "statTotalNum", "statPaidNum", "statPartialNum", "statUnpaidNum", "statReturnNum" }
                .Select(n => Make.Get<Label>(f, n).Text));
        }

        [Fact]
        public void Vouchers_RaisePaidAndShowInTheList_DeleteTakesTheAmountBack()
        {
            var p = Make.Product(qty: 1, sell: 100);
            int id = Database.SaveSale(Make.Sale(p, 1, paid: 0, pay: "آجل"));
            int first = Database.AddPaymentVoucher(id, 30, "نقدي", "");
            Database.AddPaymentVoucher(id, 20, "شبكة", "");
            using var f = new VouchersForm();
            BindingList<PaymentVoucher> Shown() => (BindingList<PaymentVoucher>)Make.Get<DataGridView>(f, "_grid").DataSource;

            Assert.Equal(new[] { "VCH-2", "VCH-1" }, Shown().Select(v => v.VoucherNo));
            // Each voucher shows what the sale still owes after both of them: 100 - 30 - 20 = 50.
            Assert.All(Shown(), v => Assert.Equal(50, v.Remaining));
            Assert.Equal(("2", "50", "50"), (Make.Get<Label>(f, "_statCount").Text, Make.Get<Label>(f, "_statTotal").Text, Make.Get<Label>(f, "_statRemaining").Text));
            // Remaining is counted once per sale, so two vouchers on one sale give 50, not 100.
            Assert.Equal((2, 50.0, 50.0), Database.VoucherStats());   // the 50 still owed counts once
            // Only panel buttons with text are counted, six of them.
            Assert.Equal(6, f.Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<Button>()).Count(b => b.Text != ""));

            // Delete asks first; below that question:
            Assert.True(Database.DeleteVoucher(first));
            // Reload is called directly because the form's own delete path first shows a
            // confirmation.
            Make.Call(f, "Reload");
            Assert.Equal(20.0, Assert.Single(Shown()).Amount);
            // Deleting the 30 voucher takes it off the sale's Paid, 50 - 30 = 20.
            Assert.Equal(20.0, Database.GetSaleById(id).Paid);
        }
    }
}
