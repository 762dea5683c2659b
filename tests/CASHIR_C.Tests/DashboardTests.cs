/*
 * Checks the two dashboard queries against figures worked out by hand. GetDashboardStats gives
 * all-time sales, purchases, expenses and the net result, and GetTodayStats gives today's sales,
 * invoice count, stock-outs and money still owed. Each test builds its rows in TestDb's database
 * with the Make builders and reads the stats. It then saves one more sale and reads them again to
 * see the figures move.
 */
using System;
using System.Globalization;
using Xunit;

namespace CASHIR_C.Tests
{
    public class DashboardTests : TestDb
    {
        [Fact]
        public void SalePurchaseAndExpense_GiveTotalsAndNetProfitOrLoss()
        {
            var sup = new Supplier { Name = "مورد" };
            Database.SaveSupplier(sup);
            var p = Make.Product(qty: 10, sell: 50);
            Database.SaveSale(Make.Sale(p, 2, paid: 100));
            Database.SaveHeldSale(Make.Sale(p, 1, paid: 0));   // held: not a sale yet
            // Four units at a cost of 30 make the 120 of purchases.
            Database.CreateShipment(new Shipment { SupplierId = sup.Id,
                Items = { new ShipmentItem { ProductId = p.Id, Quantity = 4, CostPrice = 30 } } });
            Database.SaveExpense(new Expense { Date = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                Category = "إيجار", Description = "إيجار", Amount = 25 });

            var d = Database.GetDashboardStats();
            Assert.Equal((100.0, 120.0, 25.0), (d.SalesTotal, d.PurchasesTotal, d.ExpensesTotal));
            // Net is 100 of sales less 120 of purchases less 25 of expense, so -45, and Loss
            // carries its size as a positive 45.
            Assert.Equal((-45.0, 45.0), (d.NetProfit, d.Loss));

            Database.SaveSale(Make.Sale(p, 1, paid: 50));
            d = Database.GetDashboardStats();
            // One more sale of 50 lifts sales to 150, so 150 - 120 - 25 = 5 and Loss falls back to
            // zero.
            Assert.Equal((5.0, 0.0), (d.NetProfit, d.Loss));
        }

        [Fact]
        public void TodayStats_CountTodaysSalesStockOutsAndCreditOwed()
        {
            var p = Make.Product(qty: 3, sell: 10);
            var service = Make.Product(qty: 0, sell: 20, noQty: true);
            Database.SaveSale(Make.Sale(p, 3, paid: 30));                       // sells p out
            Database.SaveSale(Make.Sale(service, 1, paid: 5, pay: "آجل"));     // 15 still owed
            Database.SaveHeldSale(Make.Sale(service, 1, paid: 0));

            var t = Database.GetTodayStats();
            // SalesToday adds invoice totals, 30 + 20 = 50, not the 35 paid, and the held sale
            // counts in neither figure.
            Assert.Equal((50.0, 2), (t.SalesToday, t.InvoicesToday));
            // Only p counts: the service product allows no quantity, so its zero stock is not a
            // stock-out.
            Assert.Equal(1, t.OutOfStock);
            Assert.Equal((15.0, 1), (t.ReceivablesTotal, t.ReceivablesCount));

            Database.SaveSale(Make.Sale(p, 1, paid: 8));   // cash 8 of 10: the 2 left is owed too
            t = Database.GetTodayStats();
            // The cash sale paid 8 of 10, so its 2 joins the 15 owed and the count rises to 2.
            Assert.Equal((17.0, 2), (t.ReceivablesTotal, t.ReceivablesCount));
        }
    }
}
