using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace CASHIR_C.Tests
{
    public class PrintersTests : TestDb
    {
        /// Draws every page of the document the way a print controller does: BeginPrint, then
        /// PrintPage on a page-sized Bitmap until HasMorePages is false. Without an installed printer
        /// Mono's preview controller and the PaperSize and Margins getters throw, so the page size
        /// is read from PageSettings' fields.
        private static List<Bitmap> Render(PrintDocument pd)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            PageSettings ps = pd.DefaultPageSettings;
            var paper = (PaperSize)typeof(PageSettings).GetField("paperSize", flags).GetValue(ps);
            var m = (Margins)typeof(PageSettings).GetField("margins", flags).GetValue(ps);
            var page = new Rectangle(0, 0, paper.Width, paper.Height);
            var margin = new Rectangle(m.Left, m.Top, paper.Width - m.Left - m.Right, paper.Height - m.Top - m.Bottom);

            typeof(PrintDocument).GetMethod("OnBeginPrint", flags).Invoke(pd, new object[] { new PrintEventArgs() });
            var pages = new List<Bitmap>();
            PrintPageEventArgs e;
            do
            {
                var bmp = new Bitmap(paper.Width, paper.Height);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    // .NET Framework's print controllers move the origin to the margins when asked;
                    // Mono's ignore OriginAtMargins.
                    if (pd.OriginAtMargins) g.TranslateTransform(m.Left, m.Top);
                    e = new PrintPageEventArgs(g, margin, page, ps);
                    typeof(PrintDocument).GetMethod("OnPrintPage", flags).Invoke(pd, new object[] { e });
                }
                pages.Add(bmp);
            } while (e.HasMorePages && pages.Count <= 1000);
            return pages;
        }

        /// Runs a Print call, which shows its document in a modal preview, draws that document's
        /// pages while the preview is open, then closes the preview.
        private static List<Bitmap> RenderShown(Action print)
        {
            List<Bitmap> pages = null;
            using (var t = new Timer { Interval = 100 })
            {
                t.Tick += (s, e) =>
                {
                    var dlg = Application.OpenForms.OfType<PrintPreviewDialog>().FirstOrDefault();
                    if (dlg == null) return;
                    t.Stop();
                    pages = Render(dlg.Document);
                    dlg.Close();
                };
                t.Start();
                print();
            }
            return pages;
        }

        /// Counts the pixels of r on the page that are not white.
        private static int Ink(Bitmap page, Rectangle r)
        {
            BitmapData d = page.LockBits(r, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var row = new int[r.Width];
            int n = 0;
            for (int y = 0; y < r.Height; y++)
            {
                Marshal.Copy(d.Scan0 + y * d.Stride, row, 0, r.Width);
                n += row.Count(c => c != -1);
            }
            page.UnlockBits(d);
            return n;
        }

        /// True when nothing is drawn outside the page's margins (with two pixels of slack).
        private static bool InsideMargins(Bitmap page, int left, int top, int right, int bottom) =>
            Ink(page, new Rectangle(0, 0, page.Width, page.Height)) ==
            Ink(page, Rectangle.FromLTRB(left - 2, top - 2, page.Width - right + 2, page.Height - bottom + 2));

        /// Reads Code 128 bars only, so bars of another symbology do not count.
        private static string Decode(Bitmap page) =>
            new ZXing.BarcodeReader { Options = { PossibleFormats = new[] { ZXing.BarcodeFormat.CODE_128 } } }.Decode(page)?.Text;

        [Fact]
        public void Label_ThreeCopiesAreThreePages_WhoseBarsDecodeToTheBarcode_AgainOnTheSecondRun()
        {
            Assert.True(Database.SaveProduct(new Product { Name = "حليب طازج", Barcode = "6281234567890", SellPrice = 7.5 }) > 0, Database.LastError);
            Product p = Database.ListProducts().Single(x => x.Barcode == "6281234567890");

            using (PrintDocument pd = LabelPrinter.CreateDocument(p, 3))
            {
                List<Bitmap> pages = Render(pd);
                Assert.Equal(3, pages.Count);
                Assert.All(pages, pg => Assert.Equal("6281234567890", Decode(pg)));
                // The preview draws the document, and printing from it draws it again.
                Assert.Equal(3, Render(pd).Count);
            }
        }

        [Fact]
        public void Label_OfProductWithoutBarcode_HasNoBars()
        {
            using (PrintDocument pd = LabelPrinter.CreateDocument(new Product { Name = "خبز", Barcode = "", SellPrice = 2 }, 1))
            {
                List<Bitmap> pages = Render(pd);
                Assert.Single(pages);
                Assert.Null(Decode(pages[0]));
            }
        }

        [Fact]
        public void DailyClosing_OfDayWithTwoSales_IsOnePage()
        {
            Assert.True(Database.SaveSale(new Sale { Total = 100, Paid = 100, PayMethod = "نقدي", CashierId = 1 }) > 0, Database.LastError);
            Assert.True(Database.SaveSale(new Sale { Total = 60, Paid = 20, PayMethod = "شبكة" }) > 0, Database.LastError);
            List<DailyClosingRow> rows = Database.GetDailyClosing(DateTime.Today);
            Assert.Equal(2, rows.Count);

            using (PrintDocument pd = DailyClosingPrinter.CreateDocument(DateTime.Today, rows, Database.GetPayMethodSums(DateTime.Today)))
                Assert.Single(Render(pd));
        }

        [Fact]
        public void InvoiceAndPurchase_OfFiftyLines_RunOnToAnotherPage_AndVouchersStayInsideTheMargins()
        {
            Product p = Make.Product(qty: 100, sell: 10);
            Sale sale = Make.Sale(p, 1, paid: 500);
            for (int i = 1; i < 50; i++) sale.Items.Add(new SaleItem { ProductId = p.Id, Quantity = 1, UnitPrice = 10 });
            sale.Subtotal = sale.Total = 500;
            sale = Database.GetSaleById(Database.SaveSale(sale));

            List<Bitmap> pages = RenderShown(() => InvoicePrinter.PrintA4(null, sale));
            Assert.True(pages.Count > 1);
            Assert.All(pages, pg => Assert.True(InsideMargins(pg, 60, 60, 60, 60)));
            // The totals and the footer under them (1079 to 1109) are on the last page only.
            var footer = Rectangle.FromLTRB(60, 1082, 767, 1109);
            Assert.Equal(new[] { false, true }, new[] { pages[0], pages.Last() }.Select(pg => Ink(pg, footer) > 0));
            pages = RenderShown(() => InvoicePrinter.PrintThermal(null, sale));
            Assert.True(pages.Count > 1);
            Assert.All(pages, pg => Assert.True(InsideMargins(pg, 8, 6, 8, 6)));
            var ship = new Shipment { SupplierName = "مورد" };
            for (int i = 0; i < 50; i++) ship.Items.Add(new ShipmentItem { ProductName = p.Name, Quantity = 1, CostPrice = 5 });
            pages = RenderShown(() => InvoicePrinter.PrintPurchaseA4(null, ship));
            Assert.True(pages.Count > 1);
            Assert.All(pages, pg => Assert.True(InsideMargins(pg, 60, 60, 60, 60)));

            Assert.True(Database.AddPaymentVoucher(sale.Id, 100, "نقدي", "") > 0, Database.LastError);
            PaymentVoucher v = Database.ListVouchersBySale(sale.Id).Single();
            Assert.True(InsideMargins(RenderShown(() => VoucherPrinter.PrintThermal(null, v)).Single(), 8, 6, 8, 6));
            Assert.True(InsideMargins(RenderShown(() => VoucherPrinter.PrintA4(null, v)).Single(), 60, 60, 60, 60));
        }
    }
}
