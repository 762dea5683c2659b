/*
 * Checks the report queries on Database, and two report forms, against one seeded day of trade.
 * xUnit builds a new instance, and so TestDb opens a new database, for each test, so each test
 * calls Seed first. The expected figures follow from the amounts in Seed: the held sale is absent
 * from every total. The return counts against the cash sale, and the purchase only touches stock
 * and input tax.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace CASHIR_C.Tests
{
    /// One day's trade: a taxed cash sale with a discount, a credit sale part paid, a return from
    /// the first sale, a held sale, and a taxed purchase.
    public class ReportsTests : TestDb
    {
        /// <summary>
        /// Taken once, so every query in a test uses the same day.
        /// </summary>
        private readonly DateTime _today = DateTime.Today;
        private Product _a, _b;
        private int _cash, _credit, _return, _customer;

        /// <summary>
        /// Each save's Id is kept so the reports' rows can be matched to it.
        /// </summary>
        private void Seed()
        {
            var c = new Customer { Name = "خالد", Phone = "0500" };
            _customer = Database.SaveCustomer(c);
            var sup = new Supplier { Name = "مورد", TaxNumber = "300123" };
            Database.SaveSupplier(sup);
            _a = Make.Product(qty: 10, sell: 100);
            _b = Make.Product(qty: 10, sell: 40);
            // 2 × 100 = 200, less 20 discount = 180, plus 15% = 27 tax, so 207 is paid in full.
            _cash = Database.SaveSale(Make.Sale(_a, 2, paid: 207, taxRate: 15, discount: 20));      // 180 + 27 tax
            _credit = Database.SaveSale(Make.Sale(_b, 3, paid: 50, pay: "آجل", customerId: _customer));  // 120, 70 owed
            // One unit of the first product comes back against the cash sale, worth 100.
            _return = Database.SaveReturn(_cash, new List<SaleItem> { new SaleItem { ProductId = _a.Id, Quantity = 1, UnitPrice = 100 } }, "نقدي");
            // A held sale, which the figures below leave out.
            Database.SaveHeldSale(Make.Sale(_b, 1, paid: 0, taxRate: 15));
            Database.CreateShipment(new Shipment { SupplierId = sup.Id, TaxRate = 15,
                Items = { new ShipmentItem { ProductId = _a.Id, Quantity = 5, CostPrice = 60 } } });   // 300 + 45 tax
        }

        [Fact]
        public void DailyClosing_SumsEachCashierAndEachPayMethod()
        {
            Seed();
            var rows = Database.GetDailyClosing(_today).ToDictionary(r => r.CashierId);
            // Key 1 is the cashier the seeded sales carry.
            var admin = rows[1];
            Assert.Equal(("Administrator", "الإدارة"), (admin.CashierName, admin.GroupLabel));
            // Sales 327 = 207 + 120; Net 257 = 327 − 70 still owed on credit.
            Assert.Equal((327.0, 20.0, 70.0, 257.0), (admin.Sales, admin.Discount, admin.Credit, admin.Net));
            Assert.Equal((100.0, -100.0), (rows[0].Returns, rows[0].Net));   // returns carry no cashier

            var pm = Database.GetPayMethodSums(_today);
            // Only the two sale methods appear; 207 includes the tax, and the credit sale counts
            // its full 120.
            Assert.Equal((2, 207.0, 120.0), (pm.Count, pm["نقدي"], pm["آجل"]));
        }

        [Fact]
        public void SalesAndReturnsReports_SplitSalesFromReturns()
        {
            Seed();
            var sales = Database.GetSalesReport(_today, _today);
            // The later credit sale is listed first, partly paid, ahead of the fully paid cash
            // sale.
            Assert.Equal(new[] { (_credit, "مسدد جزئي"), (_cash, "مسدد") }, sales.Select(s => (s.Id, s.Status)));
            Assert.Equal("Administrator", sales[0].CashierName);
            var ret = Assert.Single(Database.GetReturnsReport(_today, _today));
            // The return's total is negative.
            Assert.Equal((_return, -100.0), (ret.Id, ret.Total));
            // The next day holds nothing, so the range filters by date.
            Assert.Empty(Database.GetSalesReport(_today.AddDays(1), _today.AddDays(1)));
            // The labels are read without Show, so the form fills them when it is built; 320 = 200
            // + 120 before tax.
            using (var f = new SalesReportForm())   // cards: 320 gross, 20 discount, 300 net
                Assert.Equal(("320.00", "20.00", "300.00"), (Make.Get<System.Windows.Forms.Label>(f, "lblSubtotal").Text,
                    Make.Get<System.Windows.Forms.Label>(f, "lblDiscount").Text, Make.Get<System.Windows.Forms.Label>(f, "lblNet").Text));
        }

        [Fact]
        public void ItemsMovement_CountsSoldQuantityAndRevenue_ShowsStock()
        {
            Seed();
            var rows = Database.GetProductMovement(_today, _today);
            // Stock of the second product is 10 − 3 = 7, the held sale taking none; the first
            // product has 10 − 2 + 1 returned + 5 bought = 14, and revenue 200 before the
            // discount.
            Assert.Equal(new[] { (_b.Id, 3.0, 120.0, 7.0), (_a.Id, 2.0, 200.0, 14.0) },
                         rows.Select(r => (r.ProductId, r.QtySold, r.Revenue, r.CurrentStock)));
        }

        [Fact]
        public void CustomerBalances_AndReceivables_ShowWhatIsStillOwed()
        {
            Seed();
            var row = Database.GetCustomerReport().Single(r => r.CustomerId == _customer);
            // One invoice of 120, 50 paid, 70 balance.
            Assert.Equal((1, 120.0, 50.0, 70.0), (row.InvoiceCount, row.TotalSales, row.TotalPaid, row.Balance));

            // Only the credit sale is still owed, since the cash sale was paid in full.
            var owed = Assert.Single(Database.GetReceivables());
            Assert.Equal((_credit, "خالد", "مسدد جزئي"), (owed.Id, owed.CustomerName, owed.Status));
        }

        [Fact]
        public void TaxDeclaration_SplitsSalesReturnsAndPurchases_AndNetsThem()
        {
            Seed();
            var d = Database.GetTaxDeclaration(_today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), _today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            // The cash sale is the taxed base; the untaxed credit sale counts as exempt.
            Assert.Equal((180.0, 27.0, 120.0), (d.TaxableSalesBase, d.OutputTaxSales, d.ExemptSalesBase));
            Assert.Equal((100.0, 0.0), (d.ReturnsBase, d.OutputTaxReturns));
            Assert.Equal((300.0, 45.0), (d.TaxablePurchasesBase, d.InputTax));
            // Net base 180 − 100 = 80; output 27 − 0 = 27; due 27 − 45 = −18.
            Assert.Equal((80.0, 27.0, -18.0), (d.NetTaxableBase, d.NetOutputTax, d.NetVatDue));

            // A date changed after calculating does not reach the page, which prints the calculated period.
            using var f = new TaxDeclarationForm();
            // Renders one printed page into a bitmap and returns it as PNG bytes, so two renders
            // compare byte for byte.
            byte[] Page()
            {
                using var bmp = new Bitmap(850, 1100);
                using (var g = Graphics.FromImage(bmp))
                    Make.Call(f, "PrintPage", null, new PrintPageEventArgs(g, new Rectangle(50, 50, 750, 1000), new Rectangle(0, 0, 850, 1100), null));
                using var ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
            byte[] before = Page();
            Make.Get<System.Windows.Forms.DateTimePicker>(f, "_dtFrom").Value = _today.AddYears(-1);
            // Identical bytes show the changed picker left the page alone.
            Assert.Equal(before, Page());
        }
    }
}
