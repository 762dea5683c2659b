using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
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
                    e = new PrintPageEventArgs(g, margin, page, ps);
                    typeof(PrintDocument).GetMethod("OnPrintPage", flags).Invoke(pd, new object[] { e });
                }
                pages.Add(bmp);
            } while (e.HasMorePages && pages.Count <= 1000);
            return pages;
        }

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
    }
}
