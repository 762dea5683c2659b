/*
 * Enters one purchase line through PurchasesForm and checks that saving it updates the product's
 * stock, cost and sell price. It also checks that the save records a shipment whose tax comes from
 * the settings rate, because the supplier has a tax number.
 */
using System.Windows.Forms;
using Xunit;

namespace CASHIR_C.Tests
{
    public class PurchasesTests : TestDb
    {
        [Fact]
        public void PurchaseInvoice_RaisesStockAndPrices_AndAddsTaxForATaxedSupplier()
        {
            Database.SaveSupplier(new Supplier { Name = "مورد", TaxNumber = "300123" });
            var p = Make.Product(qty: 2, sell: 10);
            using var f = new PurchasesForm();
            f.Show();
            // The inputs start from the product's current cost and sell prices, 5 and 10.
            Assert.Equal((5m, 10m), (Make.Get<NumericUpDown>(f, "numCost").Value, Make.Get<NumericUpDown>(f, "numSell").Value));

            Make.Get<NumericUpDown>(f, "numQty").Value = 10;
            Make.Get<NumericUpDown>(f, "numCost").Value = 7;
            Make.Get<NumericUpDown>(f, "numSell").Value = 12;
            // The line must be added to the invoice before Save picks it up.
            Make.Click(f, "BtnAddItem_Click");
            Make.Click(f, "BtnSave_Click");

            var saved = Assert.Single(Database.ListProducts());
            // Stock goes 2 + 10 = 12, and both prices take the values entered.
            Assert.Equal((12.0, 7.0, 12.0), (saved.Quantity, saved.CostPrice, saved.SellPrice));
            var sh = Assert.Single(Database.ListShipments());
            // 10 × 7 = 70 subtotal, 70 × 0.15 = 10.5 tax, 80.5 total.
            Assert.Equal((70.0, 10.5, 80.5), (sh.Subtotal, sh.TaxAmount, sh.Total));   // 15% from the settings
            Assert.Equal(p.Id, Assert.Single(Database.GetShipmentItems(sh.Id)).ProductId);
        }
    }
}
