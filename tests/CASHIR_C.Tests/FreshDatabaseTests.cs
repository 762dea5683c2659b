/*
 * On a brand-new database, a sold sale and a held sale each land only in their own list, and
 * today's sales report sees only the sold one.
 */
using System;
using System.Linq;
using Xunit;

namespace CASHIR_C.Tests
{
    public class FreshDatabaseTests : TestDb
    {
        // TestDb opens a brand-new file, so this is the program's first run on it.
        [Fact]
        public void FirstRun_SavedAndHeldSalesReachTheirLists()
        {
            var p = Make.Product(qty: 5);
            int sold = Database.SaveSale(Make.Sale(p, 1, paid: 10));
            int held = Database.SaveHeldSale(Make.Sale(p, 2, paid: 0));

            // A held id above zero is taken as success; otherwise LastError becomes the failure
            // message.
            Assert.True(held > 0, Database.LastError);
            Assert.Equal(new[] { sold }, Database.ListSales().Select(s => s.Id));
            Assert.Equal(new[] { held }, Database.ListHeldSales().Select(s => s.Id));
            Assert.Equal(new[] { sold }, Database.GetSalesReport(DateTime.Today, DateTime.Today).Select(s => s.Id));
        }
    }
}
