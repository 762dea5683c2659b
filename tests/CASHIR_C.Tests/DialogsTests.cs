/*
 * Drives three dialogs through their private fields and handlers by reflection.
 * ReceiptVoucherDialog takes payments on a credit invoice, HeldSalesDialog resumes a parked sale
 * and ReturnDialog chooses lines to return. Each test seeds TestDb's database, opens the dialog on
 * that data, sets controls as a user would and calls the handler. It then checks both what the
 * dialog hands back and what the database now holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CASHIR_C.Tests
{
    public class DialogsTests : TestDb
    {
        /// <summary>
        /// Looks up a non-public instance method by name and invokes it; a renamed handler makes
        /// GetMethod return null and the call throw.
        /// </summary>
        static object Call(object o, string method, params object[] args) =>
            o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
        /// <summary>
        /// Reads a non-public instance field, such as a designer-made control, and casts it to T.
        /// </summary>
        static T Get<T>(object o, string field) =>
            (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        /// <summary>
        /// Reads current stock by listing every product and picking the one with the given id.
        /// </summary>
        static double Stock(int productId) => Database.ListProducts().First(p => p.Id == productId).Quantity;

        int NewProduct(double qty, double price) =>
            Database.SaveProduct(new Product { Name = "قهوة", SellPrice = price, Quantity = qty, Unit = "قطعة" });

        [Fact]
        public void Vouchers_ThroughDialog_TakeCreditInvoiceFromUnpaidToPartlyToFullyPaid()
        {
            var biz = Database.LoadSettings();
            // Cash is switched off and transfer made the default, so the method list checked below
            // shows whether the dialog follows these settings.
            biz.PayCashEnabled = false; biz.PayTransferEnabled = true; biz.DefaultPayMethod = "تحويل";
            Database.SaveSettings(biz);
            var sale = new Sale { Subtotal = 100, Total = 100, Paid = 0, PayMethod = "آجل", CustomerId = 1 };
            Database.SaveSale(sale);
            Assert.Equal("غير مسدد", Database.GetSaleById(sale.Id).Status);

            // Opens a fresh dialog on the reloaded sale each time and checks that the amount box
            // starts at, and is capped by, what is still owed. It then optionally types an amount,
            // saves and returns the new voucher's id.
            int Pay(decimal? amount, decimal expectedDefault)
            {
                using (var dlg = new ReceiptVoucherDialog(Database.GetSaleById(sale.Id)))
                {
                    var num = Get<NumericUpDown>(dlg, "_numAmount");
                    Assert.Equal((expectedDefault, expectedDefault), (num.Value, num.Maximum));
                    // Enabled methods only, the default first.
                    Assert.Equal(new object[] { "تحويل", "شبكة" }, Get<ComboBox>(dlg, "_cboMethod").Items.Cast<object>());
                    if (amount.HasValue) num.Value = amount.Value;
                    Call(dlg, "BtnSave_Click", dlg, EventArgs.Empty);
                    Assert.Equal(DialogResult.OK, dlg.DialogResult);
                    return dlg.VoucherId;
                }
            }

            // Paying 30 of 100 leaves 70 owed, so the second dialog should open at 70.
            int v1 = Pay(30, 100);
            Assert.Equal("مسدد جزئي", Database.GetSaleById(sale.Id).Status);
            // With no amount typed the default 70 is saved, which settles the invoice.
            int v2 = Pay(null, 70);
            Assert.Equal("مسدد", Database.GetSaleById(sale.Id).Status);
            var vouchers = Database.ListVouchersBySale(sale.Id);
            // Both vouchers carry the default transfer method and are listed in the order they
            // were made.
            Assert.Equal(new[] { (v1, 30.0, "تحويل"), (v2, 70.0, "تحويل") }, vouchers.Select(v => (v.Id, v.Amount, v.PayMethod)));
        }

        [Fact]
        public void HeldSale_ResumedThroughDialog_HandsBackSaleAndItems_AndLeavesHeldList()
        {
            int pid = NewProduct(10, 12.5);
            // The line has no product name; the name checked below comes from the product saved
            // above.
            Database.SaveHeldSale(new Sale { InvoiceNo = "7", CustomerId = 1, Discount = 5, Subtotal = 25, Total = 20,
                Items = { new SaleItem { ProductId = pid, Quantity = 2, UnitPrice = 12.5 } } });

            using (var dlg = new HeldSalesDialog())
            {
                var grid = Get<DataGridView>(dlg, "_grid");
                Assert.Equal("7", grid.Rows[0].Cells["ColInv"].Value);
                // The resume handler acts on the grid's current row, so one is chosen first.
                grid.CurrentCell = grid.Rows[0].Cells[0];
                Call(dlg, "BtnResume_Click", dlg, EventArgs.Empty);

                Assert.Equal(DialogResult.OK, dlg.DialogResult);
                Assert.Equal(("7", 1, 5.0), (dlg.SelectedSale.InvoiceNo, dlg.SelectedSale.CustomerId, dlg.SelectedSale.Discount));
                var it = Assert.Single(dlg.SelectedItems);
                Assert.Equal((pid, "قهوة", 12.5, 2.0), (it.ProductId, it.ProductName, it.UnitPrice, it.Quantity));
            }
            // Resuming removes the held sale, so both the list and the count drop to nothing.
            Assert.Empty(Database.ListHeldSales());
            Assert.Equal(0, Database.CountHeldSales());
        }

        [Fact]
        public void Return_OneOfTwoItemsChosenInDialog_PutsStockBack_AndShowsAsNegativeSaleInReports()
        {
            int pid = NewProduct(10, 30);
            var sale = new Sale { Subtotal = 60, Total = 60, Paid = 60, PayMethod = "نقدي",
                Items = { new SaleItem { ProductId = pid, Quantity = 2, UnitPrice = 30 } } };
            Database.SaveSale(sale);
            // Selling 2 of 10 leaves 8; the search below uses the invoice number held on sale
            // after SaveSale.
            Assert.Equal(8, Stock(pid));
            // A sale the search cannot find would stop the test on a message box.
            Assert.NotNull(Database.GetSaleByInvoiceNo(sale.InvoiceNo));

            using (var dlg = new ReturnDialog())
            {
                Get<TextBox>(dlg, "_txtInvoiceNo").Text = sale.InvoiceNo;
                Call(dlg, "BtnSearch_Click", dlg, EventArgs.Empty);
                var grid = Get<DataGridView>(dlg, "_grid");
                var cell = grid.Rows[0].Cells["ColReturn"];
                // Each line starts with nothing to return.
                Assert.Equal("0", cell.Value);

                // More than was sold is held to the sold quantity.
                cell.Value = "5";
                Call(dlg, "Grid_CellEndEdit", grid, new DataGridViewCellEventArgs(cell.ColumnIndex, 0));
                Assert.Equal("2", cell.Value);

                cell.Value = "1";
                // The lines are taken from the dialog as it stands, with the return cell at 1.
                var items = (List<SaleItem>)Call(dlg, "ChosenItems");
                // The save handler ends in a confirmation and a print preview, so its call is made here.
                int retId = Database.SaveReturn(sale.Id, items, Get<ComboBox>(dlg, "_cboMethod").SelectedItem.ToString());
                Assert.NotEqual(0, retId);
                // The one returned unit goes back to stock, 8 + 1 = 9.
                Assert.Equal(9, Stock(pid));
                // The return is stored as a sale of its own with a negative total: one unit at 30.
                Assert.Equal(-30, Database.GetSaleById(retId).Total);
                Assert.Equal(retId, Assert.Single(Database.GetReturnsReport(DateTime.Today, DateTime.Today)).Id);
                // The daily closing shows the return as a positive 30.
                Assert.Equal(30, Database.GetDailyClosing(DateTime.Today).Sum(r => r.Returns));
            }
        }
    }
}
