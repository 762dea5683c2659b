/*
 * Builds a one-page payment receipt from a PaymentVoucher and the shop settings, then shows it in
 * a right-to-left print preview from which it can be printed. Each public entry point loads the
 * settings once and sets up a PrintDocument with its own paper size and margins. It then hooks
 * PrintPage to a matching drawing method, which lays the receipt out top to bottom by moving a
 * running y coordinate down. Both layouts reuse the three shared StringFormat fields for centred,
 * right-edge and left-edge text.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace CASHIR_C
{
    /// <summary>
    /// Holds no state apart from the three read-only formats, so PrintThermal and PrintA4 can be
    /// called any number of times.
    /// </summary>
    internal static class VoucherPrinter
    {
        /// <summary>
        /// Centres text both ways inside its rectangle; used for titles, amounts, table cells and
        /// footers.
        /// </summary>
        private static readonly StringFormat FmtRtlCenter = new StringFormat(StringFormatFlags.DirectionRightToLeft)
            { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

        /// <summary>
        /// Under the right-to-left flag, Near means the right edge and Far means the left edge.
        /// That is why FmtRtlRight uses Near and FmtRtlLeft uses Far: the field names follow the
        /// visible edge, not the enum value.
        /// </summary>
        private static readonly StringFormat FmtRtlRight = new StringFormat(StringFormatFlags.DirectionRightToLeft)
            { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };

        private static readonly StringFormat FmtRtlLeft = new StringFormat(StringFormatFlags.DirectionRightToLeft)
            { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };

        // ─── Thermal (80 mm) ──────────────────────────────────────────────────
        public static void PrintThermal(IWin32Window owner, PaymentVoucher v)
        {
            // A null voucher returns at once, without loading settings or opening a preview.
            if (v == null) return;
            // Settings are read once here and captured by the PrintPage handler, so the preview
            // and any print started from the dialog use this same snapshot.
            var biz = Database.LoadSettings();

            using (var pd = new PrintDocument())
            {
                // Sizes and margins are in hundredths of an inch: 315 wide is about 80 mm, and 900
                // gives a nine-inch page, which limits how long the receipt can grow.
                pd.DefaultPageSettings.PaperSize = new PaperSize("Thermal 80mm", 315, 900);
                pd.DefaultPageSettings.Margins   = new Margins(8, 8, 6, 6);
                // The drawing starts at MarginBounds, so the origin stays at the page corner.
                pd.OriginAtMargins = false;
                // The handler never sets HasMorePages, so every preview or print run produces
                // exactly one page.
                pd.PrintPage += (s, e) => DrawThermal(e.Graphics, e.MarginBounds, v, biz);

                var dlg = new PrintPreviewDialog
                {
                    Document          = pd,
                    ClientSize        = new Size(640, 700),
                    StartPosition     = FormStartPosition.CenterParent,
                    Text              = "معاينة سند القبض: " + v.VoucherNo,
                    RightToLeft       = RightToLeft.Yes,
                    RightToLeftLayout = true
                };
                // The usings are nested, so the dialog is disposed before the PrintDocument;
                // ShowDialog blocks until the preview is closed.
                using (dlg)
                {
                    // Enlarges the narrow roll to 150 percent in the preview only; it does not
                    // affect the printed size.
                    dlg.PrintPreviewControl.Zoom = 1.5;
                    dlg.ShowDialog(owner);
                }
            }
        }

        /// <summary>
        /// Draws every element in one column, moving y down by each element's height plus a small
        /// gap. Each position depends on everything drawn above it, so adding or removing an
        /// element shifts all that follow.
        /// </summary>
        private static void DrawThermal(Graphics g, Rectangle area, PaymentVoucher v, BusinessSettings biz)
        {
            g.SmoothingMode     = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

            // x and w stay fixed for the whole receipt; only y changes.
            int x = area.X, y = area.Y, w = area.Width;
            using (var fBig   = new Font("Tahoma", 13, FontStyle.Bold))
            using (var fMed   = new Font("Tahoma", 10, FontStyle.Bold))
            using (var fBody  = new Font("Tahoma", 8,  FontStyle.Regular))
            using (var fSmall = new Font("Tahoma", 7.5f, FontStyle.Regular))
            {
                // Puts the label and the value in the same full-width rectangle, the label against
                // the right edge and the value against the left. It then moves y down one body
                // line plus three units.
                void Row(string label, string value)
                {
                    g.DrawString(label, fBody, Brushes.Black,
                        new RectangleF(x, y, w, fBody.Height + 2), FmtRtlRight);
                    g.DrawString(value, fBody, Brushes.Black,
                        new RectangleF(x, y, w, fBody.Height + 2), FmtRtlLeft);
                    y += fBody.Height + 3;
                }

                // Business header
                if (!string.IsNullOrWhiteSpace(biz.Name))
                {
                    // The shop name is drawn only when it is non-blank; otherwise the double rule
                    // below starts at the top of the area.
                    g.DrawString(biz.Name, fMed, Brushes.Black,
                        new RectangleF(x, y, w, fMed.Height + 4), FmtRtlCenter);
                    y += fMed.Height + 4;
                }
                // A thick rule followed two units lower by a thin one forms a double line.
                using (var p = new Pen(Color.Black, 1.2f)) g.DrawLine(p, x, y, x + w, y);
                y += 2;
                using (var p = new Pen(Color.Black, 0.5f)) g.DrawLine(p, x, y, x + w, y);
                y += 6;

                g.DrawString("سند قبض", fBig, Brushes.Black,
                    new RectangleF(x, y, w, fBig.Height + 4), FmtRtlCenter);
                y += fBig.Height + 6;
                using (var p = new Pen(Color.Black, 0.5f)) { g.DrawLine(p, x, y, x + w, y); y += 6; }

                Row("رقم السند:", v.VoucherNo);
                // Values of ten or more characters are cut to their first ten, and shorter values
                // print whole. A null date prints empty, because the lifted comparison null >= 10
                // is false and the ?? fallback applies.
                Row("التاريخ:",  v.PaymentDate?.Length >= 10 ? v.PaymentDate.Substring(0,10) : v.PaymentDate ?? "");
                Row("رقم الفاتورة:", v.InvoiceNo);
                // A blank customer name prints a dash, while a blank phone leaves out the whole
                // row.
                Row("العميل:",   string.IsNullOrWhiteSpace(v.CustomerName)  ? "—" : v.CustomerName);
                if (!string.IsNullOrWhiteSpace(v.CustomerPhone))
                    Row("الجوال:", v.CustomerPhone);

                y += 4;
                using (var p = new Pen(Color.Black, 0.5f)) { g.DrawLine(p, x, y, x + w, y); y += 6; }

                g.DrawString("المبلغ المستلم", fMed, Brushes.Black,
                    new RectangleF(x, y, w, fMed.Height + 2), FmtRtlCenter);
                y += fMed.Height + 4;
                using (var green = new SolidBrush(Color.FromArgb(15, 118, 56)))
                    g.DrawString(v.Amount.ToString("N2") + "  ريال", fBig, green,
                        new RectangleF(x, y, w, fBig.Height + 6), FmtRtlCenter);
                y += fBig.Height + 8;

                // Only a null method falls back to the default label; an empty string prints as
                // empty.
                Row("طريقة الدفع:", v.PayMethod ?? "نقدي");
                Row("إجمالي الفاتورة:", v.InvoiceTotal.ToString("N2") + " ريال");
                Row("إجمالي المدفوع:",  v.SalePaid.ToString("N2")    + " ريال");
                // The balance is clamped at zero, so overpayment never prints a negative value.
                // Total 150 with 200 paid gives 0, while total 150 with 100 paid gives 50.
                double remaining = Math.Max(0, v.InvoiceTotal - v.SalePaid);
                g.DrawString("المتبقي:",
                    fBody, Brushes.Black,
                    new RectangleF(x, y, w, fBody.Height + 2), FmtRtlRight);
                // Because of the clamp, remaining is never negative, so <= 0 means fully paid
                // (shown in green) and anything above zero is shown in red.
                using (var remBrush = new SolidBrush(remaining <= 0 ? Color.FromArgb(15, 118, 56) : Color.FromArgb(180, 30, 30)))
                    g.DrawString(remaining.ToString("N2") + " ريال",
                        fBody, remBrush,
                        new RectangleF(x, y, w, fBody.Height + 2), FmtRtlLeft);
                y += fBody.Height + 4;

                // Notes are optional and take one small line only when present.
                if (!string.IsNullOrWhiteSpace(v.Notes))
                {
                    y += 2;
                    g.DrawString("ملاحظات: " + v.Notes, fSmall, Brushes.Black,
                        new RectangleF(x, y, w, fSmall.Height + 4), FmtRtlRight);
                    y += fSmall.Height + 4;
                }

                y += 4;
                using (var p = new Pen(Color.Black, 0.5f)) { g.DrawLine(p, x, y, x + w, y); y += 6; }

                // The signature box is 36 units tall and inset four units from each side of the
                // column.
                const int sigH = 36;
                g.DrawString("توقيع المستلم:", fSmall, Brushes.Black,
                    new RectangleF(x, y, w, fSmall.Height + 2), FmtRtlRight);
                y += fSmall.Height + 2;
                using (var p = new Pen(Color.Black, 0.6f))
                    g.DrawRectangle(p, x + 4, y, w - 8, sigH);
                y += sigH + 10;

                // A blank footer message in the settings falls back to the built-in closing text.
                string footer = string.IsNullOrWhiteSpace(biz.InvoiceFooterMessage) ? "شكراً لكم" : biz.InvoiceFooterMessage;
                g.DrawString(footer, fSmall, Brushes.Gray,
                    new RectangleF(x, y, w, fSmall.Height + 2), FmtRtlCenter);
            }
        }

        // ─── A4 ───────────────────────────────────────────────────────────────
        public static void PrintA4(IWin32Window owner, PaymentVoucher v)
        {
            // A null voucher returns at once, without loading settings or opening a preview.
            if (v == null) return;
            var biz = Database.LoadSettings();

            using (var pd = new PrintDocument())
            {
                // 827 by 1169 hundredths of an inch is A4. With 60-unit margins, the margin
                // rectangle is 707 wide and ends at 1109; DrawA4 uses that bottom edge to place
                // its footer.
                pd.DefaultPageSettings.PaperSize = new PaperSize("A4", 827, 1169);
                pd.DefaultPageSettings.Margins   = new Margins(60, 60, 60, 60);
                // The drawing starts at MarginBounds, so the origin stays at the page corner.
                pd.OriginAtMargins = false;
                pd.PrintPage += (s, e) => DrawA4(e.Graphics, e.MarginBounds, v, biz);

                var dlg = new PrintPreviewDialog
                {
                    Document          = pd,
                    ClientSize        = new Size(900, 900),
                    StartPosition     = FormStartPosition.CenterParent,
                    Text              = "معاينة سند القبض A4: " + v.VoucherNo,
                    RightToLeft       = RightToLeft.Yes,
                    RightToLeftLayout = true
                };
                using (dlg)
                {
                    // Shows the page at its natural size inside the 900-square preview window.
                    dlg.PrintPreviewControl.Zoom = 1.0;
                    dlg.ShowDialog(owner);
                }
            }
        }

        /// <summary>
        /// Lays out a full-page receipt in order: centred shop details, two-column details, a
        /// shaded amount box, a centred totals table, optional notes, two signature boxes, and a
        /// footer pinned near the bottom.
        /// </summary>
        private static void DrawA4(Graphics g, Rectangle area, PaymentVoucher v, BusinessSettings biz)
        {
            g.SmoothingMode     = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

            // Content is inset 20 units on each side of the margin area; with the 707-wide A4
            // area, w is 667.
            const int pad = 20;
            int x = area.X + pad;
            int w = area.Width - pad * 2;
            int y = area.Y;

            using (var fHead  = new Font("Tahoma", 26, FontStyle.Bold))
            using (var fBig   = new Font("Tahoma", 18, FontStyle.Bold))
            using (var fMed   = new Font("Tahoma", 12, FontStyle.Bold))
            using (var fBody  = new Font("Tahoma", 11, FontStyle.Regular))
            using (var fSmall = new Font("Tahoma", 10, FontStyle.Regular))
            {
                // Business header
                if (!string.IsNullOrWhiteSpace(biz.Name))
                {
                    // Each shop detail line appears only when its setting is non-blank, and only a
                    // drawn line moves y down, so missing details leave no gap.
                    g.DrawString(biz.Name, fHead, Brushes.Black,
                        new RectangleF(x, y, w, 40), FmtRtlCenter);
                    y += 44;
                }
                if (!string.IsNullOrWhiteSpace(biz.Address))
                {
                    g.DrawString(biz.Address, fSmall, Brushes.Black,
                        new RectangleF(x, y, w, 20), FmtRtlCenter);
                    y += 22;
                }
                if (!string.IsNullOrWhiteSpace(biz.Phone))
                {
                    g.DrawString("هاتف: " + biz.Phone, fSmall, Brushes.Black,
                        new RectangleF(x, y, w, 20), FmtRtlCenter);
                    y += 22;
                }
                if (!string.IsNullOrWhiteSpace(biz.TaxNumber))
                {
                    g.DrawString("الرقم الضريبي: " + biz.TaxNumber, fSmall, Brushes.Black,
                        new RectangleF(x, y, w, 20), FmtRtlCenter);
                    y += 22;
                }
                y += 8;
                using (var p = new Pen(Color.Black, 2f)) g.DrawLine(p, x, y, x + w, y);
                y += 2;
                using (var p = new Pen(Color.Black, 0.8f)) g.DrawLine(p, x, y, x + w, y);
                y += 14;

                // Title bar "سند قبض"
                g.DrawString("سند قبض", fBig, Brushes.Black,
                    new RectangleF(x, y, w, 36), FmtRtlCenter);
                y += 40;

                // Meta two-column rows
                int col = w / 2;
                int rowH = 30;
                // Writes two label/value pairs on one 30-unit row: the first pair starts at x +
                // col in the right half, the second starts at x in the left half. Each pair shares
                // a rectangle about a quarter of the width, with the label at its right end and
                // the value at its left. With w = 667, col is 333 and each rectangle is about 166
                // wide.
                void MetaRow(string labelR, string valueR, string labelL, string valueL)
                {
                    using (var fLabel = new Font("Tahoma", 10, FontStyle.Bold))
                    using (var fValue = new Font("Tahoma", 10, FontStyle.Regular))
                    using (var blue = new SolidBrush(Color.FromArgb(29, 78, 216)))
                    {
                        g.DrawString(labelR, fLabel, Brushes.Black, new RectangleF(x + col + 4, y, col / 2 - 4, rowH), FmtRtlRight);
                        g.DrawString(valueR, fValue, blue, new RectangleF(x + col, y, col / 2, rowH), FmtRtlLeft);

                        g.DrawString(labelL, fLabel, Brushes.Black, new RectangleF(x + 4, y, col / 2 - 4, rowH), FmtRtlRight);
                        g.DrawString(valueL, fValue, blue, new RectangleF(x, y, col / 2, rowH), FmtRtlLeft);
                        y += rowH;
                    }
                }
                // Uses the same date rule as the thermal layout: ten characters or more are cut to
                // ten, and null prints empty.
                MetaRow(
                    "رقم السند:", v.VoucherNo,
                    "التاريخ:", v.PaymentDate?.Length >= 10 ? v.PaymentDate.Substring(0, 10) : v.PaymentDate ?? "");
                MetaRow(
                    "رقم الفاتورة:", v.InvoiceNo,
                    "طريقة الدفع:", v.PayMethod ?? "نقدي");
                // Unlike the thermal layout, the phone is always shown here, as a dash when blank.
                MetaRow(
                    "العميل:", string.IsNullOrWhiteSpace(v.CustomerName) ? "—" : v.CustomerName,
                    "جوال العميل:", string.IsNullOrWhiteSpace(v.CustomerPhone) ? "—" : v.CustomerPhone);
                y += 10;

                using (var p = new Pen(Color.Gray, 0.8f)) g.DrawLine(p, x, y, x + w, y);
                y += 20;

                // Amount box
                using (var bg2 = new SolidBrush(Color.FromArgb(240, 253, 244)))
                {
                    // A 64-unit shaded box holds a caption near its top and the amount below it; y
                    // then moves past the box plus 12, and then 10 more before the table.
                    g.FillRectangle(bg2, x, y, w, 64);
                    using (var border = new Pen(Color.FromArgb(134, 239, 172), 1.5f))
                        g.DrawRectangle(border, x, y, w, 64);
                }
                using (var green = new SolidBrush(Color.FromArgb(15, 118, 56)))
                {
                    g.DrawString("المبلغ المستلم", fMed, green,
                        new RectangleF(x, y + 4, w, 26), FmtRtlCenter);
                    g.DrawString(v.Amount.ToString("N2") + "  ريال", fBig, green,
                        new RectangleF(x, y + 30, w, 32), FmtRtlCenter);
                }
                y += 64 + 12;

                y += 10; // spacing before table

                // Compact centered table 400px wide
                int tableW = 400;
                // Centres the 400-wide table, which with w = 667 starts 133 units in from x. The
                // value column is on the left and the label column on the right, following
                // right-to-left reading order.
                int tableX = x + (w - tableW) / 2;
                int tRowH  = 32;
                int lblCW  = tableW / 2;
                int valCW  = tableW - lblCW;

                // Header row
                using (var headBg = new SolidBrush(Color.FromArgb(226, 232, 240)))
                {
                    // The header row is shaded and bordered, with column captions placed above the
                    // matching value and label cells.
                    g.FillRectangle(headBg, tableX, y, tableW, tRowH);
                    using (var pen = new Pen(Color.Gray, 0.8f)) g.DrawRectangle(pen, tableX, y, tableW, tRowH);
                    g.DrawString("المبلغ", fMed, Brushes.Black,
                        new RectangleF(tableX, y, valCW, tRowH), FmtRtlCenter);
                    g.DrawString("البيان", fMed, Brushes.Black,
                        new RectangleF(tableX + valCW, y, lblCW, tRowH), FmtRtlCenter);
                    y += tRowH;
                }

                // Financial data rows
                double remaining = Math.Max(0, v.InvoiceTotal - v.SalePaid);
                // Draws one bordered row with the value in two-decimal form in the left cell and
                // the label in the right cell, then moves y down by one row height.
                void FinRow(string label, double value, Color valColor)
                {
                    using (var lp = new Pen(Color.FromArgb(200, 200, 200), 0.5f))
                        g.DrawRectangle(lp, tableX, y, tableW, tRowH);

                    using (var valBrush = new SolidBrush(valColor))
                        g.DrawString(value.ToString("N2") + " ريال", fBody, valBrush,
                            new RectangleF(tableX, y, valCW, tRowH), FmtRtlCenter);

                    g.DrawString(label, fBody, Brushes.Black,
                        new RectangleF(tableX + valCW, y, lblCW, tRowH), FmtRtlCenter);
                    y += tRowH;
                }
                FinRow("إجمالي الفاتورة", v.InvoiceTotal, Color.Black);
                FinRow("إجمالي المدفوع", v.SalePaid, Color.FromArgb(29, 78, 216));
                // Uses the same colour rule as the thermal layout: green when nothing is owed, red
                // otherwise.
                FinRow("المبلغ المتبقي", remaining,
                    remaining <= 0 ? Color.FromArgb(15, 118, 56) : Color.FromArgb(180, 30, 30));
                y += 10;

                // Notes add 26 units only when present, and y always gains 20 more before the
                // signature rule.
                if (!string.IsNullOrWhiteSpace(v.Notes))
                {
                    g.DrawString("ملاحظات: " + v.Notes, fSmall, Brushes.Black,
                        new RectangleF(x, y, w, 22), FmtRtlRight);
                    y += 26;
                }
                y += 20;

                // Footer: two signature boxes
                using (var p = new Pen(Color.Gray, 0.8f)) g.DrawLine(p, x, y, x + w, y);
                y += 20;
                // The two boxes split the width minus a 40-unit gap: with w = 667, each box is 313
                // wide and the second starts at x + 353.
                int sigBoxW = (w - 40) / 2;
                int sigBoxH = 60;
                using (var p = new Pen(Color.Black, 0.8f))
                {
                    g.DrawRectangle(p, x, y, sigBoxW, sigBoxH);
                    g.DrawRectangle(p, x + sigBoxW + 40, y, sigBoxW, sigBoxH);
                }
                // Captions sit four units below each box, and y then skips the box height plus 30
                // to clear them.
                g.DrawString("توقيع المستلم", fSmall, Brushes.Black,
                    new RectangleF(x, y + sigBoxH + 4, sigBoxW, 20), FmtRtlCenter);
                g.DrawString("توقيع المسؤول", fSmall, Brushes.Black,
                    new RectangleF(x + sigBoxW + 40, y + sigBoxH + 4, sigBoxW, 20), FmtRtlCenter);
                y += sigBoxH + 30;

                // The footer is pinned 30 units above the bottom of the margin area, which is 1079
                // on A4. It is drawn only when the content has not already passed that line, so on
                // a crowded page it is left out rather than overlapping the signatures.
                int footY = area.Bottom - 30;
                if (footY > y)
                {
                    using (var p = new Pen(Color.Gray, 0.5f)) g.DrawLine(p, x, footY, x + w, footY);
                    string footer = string.IsNullOrWhiteSpace(biz.InvoiceFooterMessage) ? "شكراً لكم" : biz.InvoiceFooterMessage;
                    g.DrawString(footer, fSmall, Brushes.Gray,
                        new RectangleF(x, footY + 6, w, 22), FmtRtlCenter);
                }
            }
        }
    }
}
