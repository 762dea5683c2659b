/*
 * Prints product shelf labels, one small label a page, and shows them in a modal right-to-left
 * print preview from which the user prints. CreateDocument loads the business settings once and
 * builds a PrintDocument on a fixed 60 x 40 mm label whose PrintPage draws one label and asks for
 * another page until the requested number of copies is drawn; BeginPrint resets that count, so the
 * preview and the final print each get every copy. Each label shows the business name, the product
 * name, its Code 128 barcode (bars made by ZXing.Net, the code written under them) and the active
 * sell price. A product with no barcode gets the name and price only.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace CASHIR_C
{
    /// <summary>طباعة ملصقات المنتجات (باركود Code 128 + الاسم + السعر) مع معاينة طباعة بعرض RTL.</summary>
    internal static class LabelPrinter
    {
        /// <summary>Centred right-to-left text kept on one line; what does not fit ends in an ellipsis.</summary>
        private static readonly StringFormat FmtRtlCenter = new StringFormat(StringFormatFlags.DirectionRightToLeft | StringFormatFlags.NoWrap)
            { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter };

        /// <summary>The code under the bars is Latin digits and letters, so it is centred left-to-right.</summary>
        private static readonly StringFormat FmtCenter = new StringFormat
            { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

        public static void Print(IWin32Window owner, Product p, int copies)
        {
            using (PrintDocument pd = CreateDocument(p, copies))
            using (PrintPreviewDialog preview = new PrintPreviewDialog())
            {
                preview.Document = pd;
                preview.ClientSize = new Size(720, 820);
                preview.StartPosition = FormStartPosition.CenterParent;
                preview.Text = $"معاينة ملصق: {p.Name} ({copies} نسخة)";
                preview.RightToLeft = RightToLeft.Yes;
                preview.RightToLeftLayout = true;
                // The label is small, so it is shown at twice its size.
                preview.PrintPreviewControl.Zoom = 2.0;
                preview.ShowDialog(owner);
            }
        }

        /// <summary>
        /// Builds the label document that Print shows: one page for each of the copies, all drawn
        /// from the same product and settings snapshot.
        /// </summary>
        internal static PrintDocument CreateDocument(Product p, int copies)
        {
            BusinessSettings biz = Database.LoadSettings();
            PrintDocument pd = new PrintDocument();
            // 236 x 157 hundredths of an inch is a 60 x 40 mm label. With 6 on every side the
            // MarginBounds is 224 x 145.
            pd.DefaultPageSettings.PaperSize = new PaperSize("Label 60x40mm", 236, 157);
            pd.DefaultPageSettings.Margins   = new Margins(6, 6, 6, 6);
            // The drawing starts at MarginBounds, so the origin stays at the page corner.
            pd.OriginAtMargins = false;
            int page = 0;
            // Both the preview and the actual print run the document from its first page, so the
            // counter starts again at every run.
            pd.BeginPrint += (s, e) => page = 0;
            pd.PrintPage += (s, e) =>
            {
                DrawLabel(e.Graphics, e.MarginBounds, p, biz);
                page++;
                e.HasMorePages = page < copies;
            };
            return pd;
        }

        /// <summary>
        /// Lays one label out top to bottom with a running y: business name, product name, bars,
        /// the code under them, then the price in large type.
        /// </summary>
        private static void DrawLabel(Graphics g, Rectangle area, Product p, BusinessSettings biz)
        {
            g.SmoothingMode     = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

            int x = area.X, y = area.Y, w = area.Width;

            using (Font fBiz   = new Font("Tahoma", 7f, FontStyle.Bold))
            using (Font fName  = new Font("Tahoma", 9f, FontStyle.Bold))
            using (Font fCode  = new Font("Tahoma", 7.5f, FontStyle.Regular))
            using (Font fPrice = new Font("Tahoma", 12f, FontStyle.Bold))
            {
                if (!string.IsNullOrWhiteSpace(biz.Name))
                {
                    g.DrawString(biz.Name, fBiz, Brushes.Black, new RectangleF(x, y, w, fBiz.Height + 2), FmtRtlCenter);
                    y += fBiz.Height + 2;
                }

                // A long product name is cut with an ellipsis on its one line.
                g.DrawString(p.Name, fName, Brushes.Black, new RectangleF(x, y, w, fName.Height + 2), FmtRtlCenter);
                y += fName.Height + 4;

                if (!string.IsNullOrWhiteSpace(p.Barcode))
                {
                    const int barsH = 48;
                    using (Bitmap bars = GenerateCode128(p.Barcode.Trim(), barsH))
                    {
                        if (bars != null)
                        {
                            // Each module is drawn a whole number of units wide, so every bar keeps
                            // its exact width: a short code gets 2 units a module, a 13-digit one 1.
                            // Only a code too long for the label is squeezed to the label's width.
                            int barsW = bars.Width <= w ? bars.Width * (w / bars.Width) : w;
                            InterpolationMode oldMode = g.InterpolationMode;
                            PixelOffsetMode oldOffset = g.PixelOffsetMode;
                            g.InterpolationMode = InterpolationMode.NearestNeighbor;
                            g.PixelOffsetMode   = PixelOffsetMode.Half;
                            g.DrawImage(bars, x + (w - barsW) / 2, y, barsW, barsH);
                            g.InterpolationMode = oldMode;
                            g.PixelOffsetMode   = oldOffset;
                            y += barsH;
                        }
                    }
                    g.DrawString(p.Barcode.Trim(), fCode, Brushes.Black, new RectangleF(x, y, w, fCode.Height + 2), FmtCenter);
                    y += fCode.Height + 4;
                }

                g.DrawString(p.ActiveSellPrice().ToString("0.00") + " ريال", fPrice, Brushes.Black,
                    new RectangleF(x, y, w, fPrice.Height + 4), FmtRtlCenter);
            }
        }

        /// <summary>
        /// Returns the Code 128 bars of the code at one pixel a module, with ZXing's quiet zone of 10
        /// modules on each side, or null if ZXing cannot encode it (Code 128 takes ASCII only). The
        /// caller disposes the bitmap.
        /// </summary>
        private static Bitmap GenerateCode128(string code, int height)
        {
            try
            {
                var writer = new ZXing.BarcodeWriter
                {
                    Format  = ZXing.BarcodeFormat.CODE_128,
                    // Width 0 gives the narrowest bitmap, one pixel a module; PureBarcode leaves
                    // the text out, since DrawLabel writes the code itself.
                    Options = new ZXing.Common.EncodingOptions { Width = 0, Height = height, PureBarcode = true }
                };
                return writer.Write(code);
            }
            catch { return null; }
        }
    }
}
