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
            int id = Database.SaveSale(Make.Sale(a, 2, paid: 46, taxRate: 15));
            using var f = new EditInvoiceForm(Database.ListSales().Single());
            var grid = Make.Get<DataGridView>(f, "_grid");

            grid.Rows[0].Cells["ColQty"].Value = "3";
            Make.Call(f, "Grid_CellEndEdit", grid, new DataGridViewCellEventArgs(grid.Columns["ColQty"].Index, 0));
            Make.Get<TextBox>(f, "_txtBarcode").Text = "B1";
            Make.Click(f, "BtnAdd_Click");
            Make.Click(f, "BtnSave_Click");

            Assert.Equal(DialogResult.OK, f.DialogResult);
            var stock = Database.ListProducts().ToDictionary(p => p.Id, p => p.Quantity);
            Assert.Equal((7.0, 4.0), (stock[a.Id], stock[b.Id]));
            var sale = Database.GetSaleById(id);
            Assert.Equal((110.0, 16.5, 126.5, 46.0), (sale.Subtotal, sale.TaxAmount, sale.Total, sale.Paid));
            Assert.Equal(new[] { 3.0, 1.0 }, Database.GetSaleItems(id).Select(i => i.Quantity));
        }

        [Fact]
        public void Vouchers_RaisePaidAndList_DeleteTakesTheAmountBack()
        {
            var p = Make.Product(qty: 1, sell: 100);
            int id = Database.SaveSale(Make.Sale(p, 1, paid: 0, pay: "آجل"));
            int first = Database.AddPaymentVoucher(id, 30, "نقدي", "");
            Database.AddPaymentVoucher(id, 20, "شبكة", "");

            var list = Database.ListAllVouchers();
            Assert.Equal(new[] { "VCH-2", "VCH-1" }, list.Select(v => v.VoucherNo));
            Assert.All(list, v => Assert.Equal(50, v.Remaining));

            // Delete asks first; below that question:
            Assert.True(Database.DeleteVoucher(first));
            Assert.Equal(20.0, Assert.Single(Database.ListAllVouchers()).Amount);
            Assert.Equal(20.0, Database.GetSaleById(id).Paid);
        }
    }
}
