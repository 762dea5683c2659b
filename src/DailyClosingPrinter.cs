/*
 * Prints the daily closing report on one A4 page and shows it in a modal right-to-left print
 * preview from which the user prints. It draws exactly the rows and payment-method sums the
 * closing form has on screen and queries no sales itself; only the business settings are loaded,
 * for the name at the top. The page is a centred header with the date, an eight-column table with
 * one line per cashier and a shaded totals line, then one line per payment method. Each net is
 * sales - returns - credit - shortage, the same formula the form uses; the discount is shown but
 * not subtracted. An empty day prints the header, the column heads and a totals line of zeros.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace CASHIR_C
{
    /// <summary>طباعة تقرير الإقفال اليومي A4 مع معاينة طباعة بعرض RTL.</summary>
    internal static class DailyClosingPrinter
    {
        private static readonly StringFormat FmtRtlCenter = new StringFormat(StringFormatFlags.DirectionRightToLeft)
            { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        /// <summary>Under the right-to-left flag, Near is the right edge and Far the left edge.</summary>
        private static readonly StringFormat FmtRtlRight = new StringFormat(StringFormatFlags.DirectionRightToLeft)
            { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };
        private static readonly StringFormat FmtRtlLeft = new StringFormat(StringFormatFlags.DirectionRightToLeft)
            { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };

        public static void Print(IWin32Window owner, DateTime date, List<DailyClosingRow> rows, Dictionary<string, double> payMethods)
        {
            using (PrintDocument pd = CreateDocument(date, rows, payMethods))
            using (PrintPreviewDialog preview = new PrintPreviewDialog())
            {
                preview.Document = pd;
                preview.ClientSize = new Size(900, 900);
                preview.StartPosition = FormStartPosition.CenterParent;
                preview.Text = "معاينة الإقفال اليومي: " + date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                preview.RightToLeft = RightToLeft.Yes;
                preview.RightToLeftLayout = true;
                preview.PrintPreviewControl.Zoom = 1;
                preview.ShowDialog(owner);
            }
        }

        /// <summary>Builds the one-page A4 document that Print shows.</summary>
        internal static PrintDocument CreateDocument(DateTime date, List<DailyClosingRow> rows, Dictionary<string, double> payMethods)
        {
            BusinessSettings biz = Database.LoadSettings();
            PrintDocument pd = new PrintDocument();
            // 827 x 1169 hundredths of an inch is A4; with 60 on each side MarginBounds is 707 wide.
            pd.DefaultPageSettings.PaperSize = new PaperSize("A4", 827, 1169);
            pd.DefaultPageSettings.Margins   = new Margins(60, 60, 60, 60);
            // The drawing starts at MarginBounds, so the origin stays at the page corner.
            pd.OriginAtMargins = false;
            pd.PrintPage += (s, e) => Draw(e.Graphics, e.MarginBounds, date, rows, payMethods, biz);
            return pd;
        }

        /// <summary>
        /// Lays the page out top to bottom with a running y: header, table with totals line,
        /// then one line per payment method.
        /// </summary>
        private static void Draw(Graphics g, Rectangle area, DateTime date, List<DailyClosingRow> rows,
                                 Dictionary<string, double> payMethods, BusinessSettings biz)
        {
            g.SmoothingMode     = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

            int x = area.X, y = area.Y, w = area.Width;

            using (Font fHeader = new Font("Tahoma", 20, FontStyle.Bold))
            using (Font fTitle  = new Font("Tahoma", 14, FontStyle.Bold))
            using (Font fBold   = new Font("Tahoma", 9, FontStyle.Bold))
            using (Font fBody   = new Font("Tahoma", 9, FontStyle.Regular))
            using (Pen line = new Pen(Color.Gray, 0.8f))
            using (Brush headBg = new SolidBrush(Color.FromArgb(226, 232, 240)))
            using (Brush totalBg = new SolidBrush(Color.FromArgb(240, 253, 244)))
            {
                // ===== رأس التقرير =====
                if (!string.IsNullOrWhiteSpace(biz.Name))
                {
                    g.DrawString(biz.Name, fHeader, Brushes.Black, new RectangleF(x, y, w, 34), FmtRtlCenter);
                    y += 38;
                }
                g.DrawString("تقرير الإقفال اليومي", fTitle, Brushes.Black, new RectangleF(x, y, w, 28), FmtRtlCenter);
                y += 30;
                g.DrawString("التاريخ: " + date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
                    fBody, Brushes.Black, new RectangleF(x, y, w, 20), FmtRtlCenter);
                y += 26;
                using (Pen pen = new Pen(Color.Black, 1.5f)) g.DrawLine(pen, x, y, x + w, y);
                y += 12;

                // ===== جدول الموظفين =====
                // Columns run right to left in the form's order. The two text columns take 160 and
                // 95; the six amount columns share the rest (452 / 6 = 75 each for w = 707).
                string[] heads = { "الموظف", "المجموعة", "دخول اليوم", "الخصم", "المرتجع", "المتبقي (آجل)", "العجز", "الصافي" };
                int[] widths = new int[8];
                widths[0] = 160;
                widths[1] = 95;
                for (int i = 2; i < 8; i++) widths[i] = (w - 160 - 95) / 6;
                widths[7] += w - 160 - 95 - 6 * widths[2];
                const int rowH = 26;

                // Draws one table line h high: cell i starts at the right edge minus the widths
                // before it.
                void Row(string[] cells, Font f, Brush bg, int h)
                {
                    if (bg != null) g.FillRectangle(bg, x, y, w, h);
                    int right = x + w;
                    for (int i = 0; i < 8; i++)
                    {
                        int cx = right - widths[i];
                        g.DrawRectangle(line, cx, y, widths[i], h);
                        g.DrawString(cells[i], f, Brushes.Black, new RectangleF(cx + 3, y, widths[i] - 6, h), i < 2 ? FmtRtlRight : FmtRtlCenter);
                        right = cx;
                    }
                    y += h;
                }

                // The heads row is taller, since "المتبقي (آجل)" takes two lines in its column.
                Row(heads, fBold, headBg, 38);
                double tSales = 0, tDiscount = 0, tReturns = 0, tCredit = 0, tShort = 0;
                foreach (DailyClosingRow r in rows)
                {
                    double net = r.Sales - r.Returns - r.Credit - r.Shortage;
                    Row(new[] { r.CashierName, r.GroupLabel, r.Sales.ToString("0.00"), r.Discount.ToString("0.00"),
                                r.Returns.ToString("0.00"), r.Credit.ToString("0.00"), r.Shortage.ToString("0.00"), net.ToString("0.00") },
                        fBody, null, rowH);
                    tSales    += r.Sales;
                    tDiscount += r.Discount;
                    tReturns  += r.Returns;
                    tCredit   += r.Credit;
                    tShort    += r.Shortage;
                }
                double tNet = tSales - tReturns - tCredit - tShort;
                Row(new[] { "الإجمالي", "", tSales.ToString("0.00"), tDiscount.ToString("0.00"), tReturns.ToString("0.00"),
                            tCredit.ToString("0.00"), tShort.ToString("0.00"), tNet.ToString("0.00") },
                    fBold, totalBg, rowH);
                y += 24;

                // ===== توزيع طرق الدفع =====
                g.DrawString("توزيع طرق الدفع", fTitle, Brushes.Black, new RectangleF(x, y, w, 26), FmtRtlRight);
                y += 30;
                // A right-aligned block 300 wide: the method on its right, the sum on its left.
                int pmW = 300, pmX = x + w - pmW;
                foreach (KeyValuePair<string, double> kv in payMethods)
                {
                    g.DrawRectangle(line, pmX, y, pmW, rowH);
                    g.DrawString(kv.Key, fBody, Brushes.Black, new RectangleF(pmX + 6, y, pmW - 12, rowH), FmtRtlRight);
                    g.DrawString(kv.Value.ToString("0.00"), fBody, Brushes.Black, new RectangleF(pmX + 6, y, pmW - 12, rowH), FmtRtlLeft);
                    y += rowH;
                }
            }
        }
    }
}
