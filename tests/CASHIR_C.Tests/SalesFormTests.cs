/*
 * Drives the cashier screens by reflection: SalesForm for retail scanning and totals,
 * PaymentDialog for splitting payments, and RestaurantSalesForm for the tile cart, hold and
 * resume. Field and Call reach private fields and handlers by name. OnModal closes or drives the
 * message boxes and dialogs that the code under test opens modally. Where a sale is built, an
 * administrator is signed in first through Session, so the sale carries a cashier Id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CASHIR_C.Tests
{
    public class SalesFormTests : TestDb
    {
        /// <summary>
        /// Reads a private instance field and casts it to T.
        /// </summary>
        private static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

        /// <summary>
        /// Invokes a private instance method and returns whatever it returns.
        /// </summary>
        private static object Call(object o, string name, params object[] args) =>
            o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);

        [Fact]
        public void RetailSale_ScanAddByNameEditQty_TotalsWithTax_CreditPartStaysOwed()
        {
            Assert.True(Database.AuthenticateUser("admin", "admin", out var admin));
            // Signing in gives the built sale its CashierId.
            Session.SignIn(admin);
            // The products are saved with no quantity, so AllowNoQty is set on each.
            Database.SaveProduct(new Product { Barcode = "111", Name = "حليب", SellPrice = 10.10, AllowNoQty = true });
            Database.SaveProduct(new Product { Barcode = "222", Name = "خبز", SellPrice = 3.30, AllowNoQty = true });
            Database.SaveProduct(new Product { Barcode = "333", Name = "كيس", SellPrice = 0.35, AllowNoQty = true });

            using (var f = new SalesForm())
            {
                f.Show();   // OnLoad: settings (tax 15% by default), customers, products
                var barcode = Field<TextBox>(f, "_txtBarcode");
                // Types a code and fires the Enter key handler, as a scanner would.
                void Scan(string code)
                {
                    barcode.Text = code;
                    Call(f, "TxtBarcode_KeyDown", barcode, new KeyEventArgs(Keys.Return));
                }
                // Scanning the first code twice makes a single line with quantity 2, not two
                // lines.
                Scan("111"); Scan("111"); Scan("222");
                // The box is cleared after each scan.
                Assert.Equal("", barcode.Text);
                Field<ComboBox>(f, "_cboSearch").Text = "كيس";
                Call(f, "BtnAdd_Click", null, System.EventArgs.Empty);

                var grid = Field<DataGridView>(f, "_grid");
                Assert.Equal(3, grid.Rows.Count);
                Assert.Equal("2", grid.Rows[0].Cells["ColQty"].Value);
                // The quantity cell is changed and CellEndEdit is fired, as after a user's edit;
                // the line becomes 3 × 3.30 = 9.90.
                grid.Rows[1].Cells["ColQty"].Value = "3";
                Call(f, "Grid_CellEndEdit", grid, new DataGridViewCellEventArgs(grid.Columns["ColQty"].Index, 1));
                Assert.Equal("9.90", grid.Rows[1].Cells["ColTotal"].Value);
                // 2 × 10.10 + 3 × 3.30 + 0.35 = 30.45; tax 4.57; total 35.02 (unrounded 35.019999…)
                Assert.Equal("35.02", Field<Label>(f, "_lblTotal").Text);

                // The dialog is built and filled directly, without being shown.
                var dlg = new PaymentDialog(35.02, Database.LoadSettings());
                // Half is paid in cash and half on credit.
                dlg.PaidCash = 17.51; dlg.PaidCredit = 17.51; dlg.PrimaryMethod = "نقدي";
                var s = (Sale)Call(f, "BuildPaidSale", dlg);
                dlg.Dispose();
                // A fresh database gives invoice number 1.
                Assert.Equal("1", s.InvoiceNo);
                // No customer was chosen, even with part of the sale on credit.
                Assert.Null(s.CustomerId);
                Assert.Equal(30.45, s.Subtotal, 2);
                Assert.Equal(15, s.TaxRate);
                // 30.45 × 0.15 = 4.5675, rounded to 4.57.
                Assert.Equal(4.57, s.TaxAmount);
                Assert.Equal(35.02, s.Total);
                // Paid counts only the non-credit part, 17.51.
                Assert.Equal(17.51, s.Paid, 2);
                Assert.Equal(0, s.Change, 2);
                Assert.Equal(admin.Id, s.CashierId);
                Assert.Equal(new[] { 2.0, 3.0, 1.0 }, s.Items.Select(i => i.Quantity));

                // A split payment whose doubles fall short by a hair is still paid in full.
                var split = new PaymentDialog(35.02, Database.LoadSettings());
                split.PaidCash = 17.52; split.PaidCard = 17.50; split.PaidCredit = 35.02 - (17.52 + 17.50);
                Assert.Equal("مسدد", ((Sale)Call(f, "BuildPaidSale", split)).Status);
                split.Dispose();

                Assert.True(Database.SaveSale(s) > 0, Database.LastError);
                var owed = Database.GetReceivables().Single();
                // The credit half, 17.51, is what the receivable still shows.
                Assert.Equal(17.51, owed.Total - owed.Paid, 2);
                f.Close();
            }
        }

        [Fact]
        public void NextInvoiceNumber_IsNewAfterAHeldSaleIsDropped()
        {
            var p = Make.Product(qty: 5);
            // The held sale takes number 1 and the saved sale takes 2.
            int held = Database.SaveHeldSale(Make.Sale(p, 1, paid: 0));   // "1"
            Database.SaveSale(Make.Sale(p, 1, paid: 10));                  // "2"
            Database.DeleteHeldSale(held);
            using (var f = new SalesForm())
            {
                f.Show();
                // Number 1 is not handed out again after the held sale is dropped, so the next one
                // is 3.
                Assert.Equal("3", Field<TextBox>(f, "_txtInvNo").Text);
                f.Close();
            }
        }

        [Fact]
        public void PaymentDialog_CreditOnlyWhatIsUnpaid_CommaCultureCents_KeypadGoesOnFromTypedValue()
        {
            using (var dlg = new PaymentDialog(100, Database.LoadSettings()))
            {
                // Credit of 50 is asked for on a total that cash already covers.
                Make.Get<NumericUpDown>(dlg, "numCredit").Value = 50;   // cash already holds the 100
                Make.Click(dlg, "BtnConfirm_Click");
                // Credit falls to 0 because nothing is left unpaid.
                Assert.Equal((100.0, 0.0, "نقدي"), (dlg.TotalPaid, dlg.PaidCredit, dlg.PrimaryMethod));
            }

            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // German formatting uses a comma as decimal separator; the keypad's point must still
            // work, and the finally block restores the culture.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                using (var dlg = new PaymentDialog(35.02, Database.LoadSettings()))
                {
                    Assert.Equal(35.02, dlg.PaidCash);
                    // C clears the preset 35.02, then the keys build 1.5.
                    foreach (var key in new[] { "C", "1", ".", "5" }) Make.Call(dlg.Controls.OfType<NumericKeypad>().Single(), "PressKey", key);
                    Assert.Equal(1.5, dlg.PaidCash);
                }
            }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }

            using (var dlg = new PaymentDialog(35.02, Database.LoadSettings()))
            {
                dlg.Show();
                // The NumericUpDown's inner TextBox, where a user's typing goes before it is
                // committed.
                var box = Make.Get<NumericUpDown>(dlg, "numCash").Controls.OfType<TextBox>().Single();
                box.Text = "20";   // typed in the box itself
                Make.Call(dlg.Controls.OfType<NumericKeypad>().Single(), "PressKey", "5");
                // The keypad continues from the typed 20, not from the control's stored value.
                Assert.Equal("205", box.Text);
            }
        }

        /// Runs act on the next modal window (a message box or a dialog) once it is shown.
        private static void OnModal(Action<Form> act)
        {
            // This is the Windows Forms timer, so its ticks run on the UI thread while a modal
            // loop pumps messages.
            var t = new Timer { Interval = 50 };
            t.Tick += (o, e) =>
            {
                var m = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Modal);
                // The timer is disposed before act runs, so act fires once per call.
                if (m != null) { t.Dispose(); act(m); }
            };
            t.Start();
        }

        [Fact]
        public void RestaurantCart_MinusKeepsLineDiscountToLine_RebuildsDisposeOldRows_HoldResumeKeepsTotal()
        {
            Assert.True(Database.AuthenticateUser("admin", "admin", out var admin));
            Session.SignIn(admin);
            string img = Path.GetTempFileName();
            // A real 8×8 PNG gives the burger a thumbnail to load.
            using (var bmp = new Bitmap(8, 8)) bmp.Save(img, System.Drawing.Imaging.ImageFormat.Png);
            var burger = Make.Product(0, 12.5, noQty: true);
            burger.ImagePath = img; Database.SaveProduct(burger);
            var tea = Make.Product(0, 10, noQty: true);
            Database.SaveCustomer(new Customer { Name = "سالم" });

            using (var f = new RestaurantSalesForm())
            {
                f.Show();   // tax 15% by default
                // The two burgers share one line and the tea takes a second.
                Call(f, "AddToCart", burger); Call(f, "AddToCart", burger); Call(f, "AddToCart", tea);
                var line = ((IList)Field<object>(f, "_cart"))[0];
                // Discount is set through reflection on the first line's field: 25 over 2 × 12.50.
                line.GetType().GetField("Discount").SetValue(line, 25.0);   // the whole line
                var scroll = Field<Panel>(f, "pnlCartScroll");
                Call(f, "RenderCart");
                // The rows are taken before the click, to check later that they were disposed.
                var rows = scroll.Controls.Cast<Control>().ToList();
                var tiles = Field<FlowLayoutPanel>(f, "flpTiles").Controls.Cast<Control>().ToList();
                // After the minus, the line is 12.50 and its 25 discount is capped at 12.50.
                rows[0].Controls.OfType<Button>().First(b => b.Text == "−").PerformClick();
                // 12.50 − 12.50 + 10.00, plus 1.50 tax: the discount no longer takes from the tea.
                var total = Field<Label>(f, "lblTotal");
                // Tax is 15% of the 10.00 tea = 1.50, so 11.50.
                Assert.Equal("11.50", total.Text);
                Call(f, "RefreshTiles");
                Assert.True(rows.Concat(tiles).All(c => c.IsDisposed));
                // The cached thumbnail, shared by the rows, outlives the rows that showed it.
                var thumb = Field<Dictionary<int, Image>>(f, "_thumbCache")[burger.Id];
                using (var g = f.CreateGraphics()) g.DrawImage(thumb, 0, 0);

                // Closes the message box that HoldOrder opens.
                OnModal(m => m.Close());
                Call(f, "HoldOrder");
                Assert.Equal(11.50, Database.ListHeldSales().Single().Total, 2);
                var cust = Field<ComboBox>(f, "cmbCustomer");
                // A customer is picked before resuming, to check that resume resets it.
                cust.SelectedIndex = 1;
                // In the held-orders dialog, the first held order is selected and resumed.
                OnModal(m =>
                {
                    var grid = Field<DataGridView>(m, "_grid");
                    grid.CurrentCell = grid.Rows[0].Cells[0];
                    Call(m, "BtnResume_Click", m, EventArgs.Empty);
                });
                Call(f, "ResumeOrder");
                Assert.Equal("11.50", total.Text);
                Assert.Equal(0, cust.SelectedIndex);   // a held cash order
                f.Close();
            }
            File.Delete(img);
        }
    }
}
