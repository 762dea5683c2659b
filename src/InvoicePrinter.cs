/*
 * Renders sales and receiving documents with System.Drawing and shows each one in a modal
 * right-to-left print preview, from which the user prints. Each public Print method loads its data
 * once from Database (sale items and/or business settings) and builds a PrintDocument with a fixed
 * paper size and margins. It then hooks PrintPage to a private Draw routine that captures that
 * loaded snapshot, so every preview render and the final print show the same data. Each Draw
 * routine lays the page out top to bottom by advancing a local y cursor after every block. The
 * thermal receipt also builds a Base64 TLV payload (BuildZatcaQrPayload, WriteTlv,
 * NormalizeIso8601) and turns it into a QR bitmap with GenerateQr. The only shared state is the
 * three static right-to-left StringFormats used by the thermal layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace CASHIR_C
{
    /// <summary>طباعة الفواتير: حرارية 80mm وقياس A4، مع معاينة طباعة بعرض RTL.</summary>
    internal static class InvoicePrinter
    {
        // ---------- حراري 80mm ----------
        public static void PrintThermal(IWin32Window owner, Sale sale)
        {
            // A null sale returns quietly, so no preview window opens at all.
            if (sale == null) return;
            // Items and settings are read here, before the preview opens, and the PrintPage lambda
            // below captures them. Every page the preview renders therefore uses this one snapshot
            // instead of querying again.
            List<SaleItem> items = Database.GetSaleItems(sale.Id);
            BusinessSettings biz  = Database.LoadSettings();

            using (PrintDocument pd = new PrintDocument())
            {
                // ورقة 80mm = 3.15 بوصة، بطول ثابت
                pd.DefaultPageSettings.PaperSize = new PaperSize("Thermal 80mm", 315, 1300);
                // With 8 on the left and right, MarginBounds is 315 - 16 = 299 units wide, and
                // that is the w every thermal column below is computed from.
                pd.DefaultPageSettings.Margins   = new Margins(8, 8, 6, 6);
                // The drawing starts at MarginBounds, so the origin stays at the page corner.
                pd.OriginAtMargins = false;
                // Copies is set on the document's PrinterSettings, so it applies when the user
                // prints from the preview. The preview itself still shows one copy.
                if (biz.PrintTwice) pd.PrinterSettings.Copies = 2;
                // This runs once for each page render, both for the preview and again for the
                // actual print, so DrawThermal must draw the whole receipt from scratch each time.
                // Items that do not fit run on to further pages, and each pass starts at item 0.
                int next = 0;
                pd.BeginPrint += (s, e) => next = 0;
                pd.PrintPage += (s, e) => e.HasMorePages = DrawThermal(e.Graphics, e.MarginBounds, sale, items, biz, ref next);

                using (PrintPreviewDialog preview = new PrintPreviewDialog())
                {
                    preview.Document = pd;
                    preview.ClientSize = new Size(720, 820);
                    preview.StartPosition = FormStartPosition.CenterParent;
                    preview.Text = $"معاينة فاتورة حرارية: {sale.InvoiceNo}";
                    preview.RightToLeft = RightToLeft.Yes;
                    preview.RightToLeftLayout = true;
                    // Zoom 1.5 enlarges the narrow receipt so it is readable in the 720 x 820
                    // preview window.
                    preview.PrintPreviewControl.Zoom = 1.5;
                    preview.ShowDialog(owner);
                }
            }
        }

        /// <summary>
        /// Under DirectionRightToLeft, Near means the right edge. FmtRtlRight therefore puts text
        /// flush right, where an Arabic label starts.
        /// </summary>
        private static readonly StringFormat FmtRtlRight  = new StringFormat(StringFormatFlags.DirectionRightToLeft) { Alignment = StringAlignment.Near  };
        /// <summary>
        /// Far under DirectionRightToLeft means the left edge. Drawing one string with FmtRtlRight
        /// and another with FmtRtlLeft in the same rectangle gives a label on the right and a value
        /// on the left of one line.
        /// </summary>
        private static readonly StringFormat FmtRtlLeft   = new StringFormat(StringFormatFlags.DirectionRightToLeft) { Alignment = StringAlignment.Far   };
        private static readonly StringFormat FmtRtlCenter = new StringFormat(StringFormatFlags.DirectionRightToLeft) { Alignment = StringAlignment.Center };

        /// <summary>
        /// Draws the whole receipt in eleven blocks, from logo down to QR and invoice number. y is the
        /// single running cursor, and each block adds its own height to it. Reordering the blocks
        /// only works if the y increments move with them. Items that do not fit run on to further
        /// pages under the same header, and the blocks after them follow the last item. Returns
        /// true while a further page is needed.
        /// </summary>
        private static bool DrawThermal(Graphics g, Rectangle area, Sale sale, List<SaleItem> items, BusinessSettings biz, ref int next)
        {
            g.SmoothingMode      = SmoothingMode.AntiAlias;
            g.TextRenderingHint  = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

            // x and y start at the margin-bound corner, and w is the usable width (299 for the
            // 80mm paper set above).
            int w = area.Width, x = area.X, y = area.Y;

            using (Font fTitle  = new Font("Tahoma", 11f, FontStyle.Bold))
            using (Font fBold   = new Font("Tahoma", 9f,  FontStyle.Bold))
            using (Font fSmall  = new Font("Tahoma", 7.5f, FontStyle.Regular))
            using (Font fBody   = new Font("Tahoma", 8f,  FontStyle.Regular))
            using (Font fTotals = new Font("Tahoma", 11f, FontStyle.Bold))
            {
                // ===== 1) شعار المؤسسة =====
                if (!string.IsNullOrWhiteSpace(biz.LogoPath) && System.IO.File.Exists(biz.LogoPath))
                {
                    try
                    {
                        // The file is opened read-only through a stream and disposed along with
                        // the Image, so the logo file is not held open after the page is drawn.
                        using (var stream = new System.IO.FileStream(biz.LogoPath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        using (Image logo = Image.FromStream(stream))
                        {
                            // The logo is scaled to 70 units high, keeping its aspect ratio, and
                            // capped at w - 20 wide. For example, a 400x200 logo becomes 140x70. A
                            // 1000x100 logo would be 700 wide, so it is clamped to 279 wide and
                            // its height becomes (int)(100 * 279 / 1000) = 27.
                            int logoH = 70;
                            int logoW = (int)(logo.Width * ((float)logoH / logo.Height));
                            if (logoW > w - 20) { logoW = w - 20; logoH = (int)(logo.Height * ((float)logoW / logo.Width)); }
                            // (w - logoW) / 2 centres the image horizontally. y then advances by
                            // the drawn height plus a 4-unit gap.
                            g.DrawImage(logo, x + (w - logoW) / 2, y, logoW, logoH);
                            y += logoH + 4;
                        }
                    }
                    catch { }
                }

                // ===== 2) اسم المؤسسة + الفرع =====
                if (!string.IsNullOrWhiteSpace(biz.Name))
                {
                    g.DrawString(biz.Name, fTitle, Brushes.Black, new RectangleF(x, y, w, fTitle.Height + 2), FmtRtlCenter);
                    y += fTitle.Height + 4;
                }
                if (!string.IsNullOrWhiteSpace(biz.BranchName))
                {
                    g.DrawString("فرع: " + biz.BranchName, fSmall, Brushes.Black, new RectangleF(x, y, w, fSmall.Height + 2), FmtRtlCenter);
                    y += fSmall.Height + 4;
                }

                // ===== 3) بيانات المؤسسة =====
                void InfoRow(string label, string value)
                {
                    // A blank value skips the whole row and does not advance y, so missing store
                    // details leave no empty lines.
                    if (string.IsNullOrWhiteSpace(value)) return;
                    g.DrawString(label, fBody, Brushes.Black, new RectangleF(x, y, w, fBody.Height + 2), FmtRtlRight);
                    g.DrawString(value, fBody, Brushes.Black, new RectangleF(x, y, w, fBody.Height + 2), FmtRtlLeft);
                    y += fBody.Height + 2;
                }
                InfoRow("العنوان:", biz.Address);
                InfoRow("الرقم الضريبي:", biz.TaxNumber);
                InfoRow("السجل التجاري:", biz.CommercialReg);
                InfoRow("رقم الهاتف:", biz.Phone);

                y += 4;
                y += (int)DrawSeparator(g, x, y, w);

                // ===== 4) عنوان الفاتورة + QR =====
                int headerBoxH = 26;
                using (Pen pen = new Pen(Color.Black, 1f))
                    g.DrawRectangle(pen, x, y, w - 1, headerBoxH);

                // A receipt counts as a return only when the sale has a positive Id and a negative
                // Total. Every other case, including a zero total, gets the simplified tax invoice
                // title.
                string invoiceTitle = sale.Id > 0 && sale.Total < 0 ? "فاتورة مرتجع" : "فاتورة ضريبة مبسطة";
                g.DrawString(invoiceTitle, fTitle, Brushes.Black, new RectangleF(x, y + 4, w, headerBoxH), FmtRtlCenter);
                y += headerBoxH + 6;

                g.DrawString(sale.Date, fSmall, Brushes.Black, new RectangleF(x, y, w, fSmall.Height + 2), FmtRtlCenter);
                y += fSmall.Height + 6;

                // ===== 5) جدول البيانات العلوي =====
                int tableRowH = 36;
                // Three equal columns of w / 3: with w = 299 each is 99 wide, and the last pixel
                // column is left outside them by integer division.
                int colW = w / 3;
                using (Pen pen = new Pen(Color.Black, 1f))
                {
                    // One outer box two rows high (72 units), split by two vertical lines and one
                    // horizontal line. Headers go in the top row and the matching values in the
                    // bottom row.
                    g.DrawRectangle(pen, x, y, w - 1, tableRowH * 2);
                    g.DrawLine(pen, x + colW, y, x + colW, y + tableRowH * 2);
                    g.DrawLine(pen, x + colW * 2, y, x + colW * 2, y + tableRowH * 2);
                    g.DrawLine(pen, x, y + tableRowH, x + w - 1, y + tableRowH);
                }
                string[] tableHdr = { "المحاسب", "المبلغ", "رقم الفاتورة" };
                // tableHdr and tableVal are paired by index, so a column's label and its value
                // must stay at the same position in both arrays. A missing cashier name prints as
                // "admin".
                string[] tableVal = { sale.CashierName ?? "admin", sale.Total.ToString("0.00"), sale.InvoiceNo };
                for (int i = 0; i < 3; i++)
                {
                    RectangleF cellH = new RectangleF(x + colW * i, y, colW, tableRowH);
                    RectangleF cellV = new RectangleF(x + colW * i, y + tableRowH, colW, tableRowH);
                    g.DrawString(tableHdr[i], fBold, Brushes.Black, cellH, new StringFormat(StringFormatFlags.DirectionRightToLeft) { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
                    g.DrawString(tableVal[i], fBody, Brushes.Black, cellV, new StringFormat(StringFormatFlags.DirectionRightToLeft) { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
                }
                y += tableRowH * 2 + 8;

                using (Pen pen = new Pen(Color.Black, 1f)) g.DrawLine(pen, x, y, x + w, y);
                y += 4;

                // ===== 6) جدول الأصناف =====
                int colItem = (int)(w * 0.40);
                int colQty  = (int)(w * 0.13);
                int colPrice= (int)(w * 0.17);
                int colTax  = (int)(w * 0.12);
                int colTotal= w - colItem - colQty - colPrice - colTax;

                // The columns are placed from left to right as total, tax, price, qty, item. That
                // puts the item name in the rightmost column, where a right-to-left reader starts.
                int xTotal = x;
                int xTax   = xTotal + colTotal;
                int xPrice = xTax   + colTax;
                int xQty   = xPrice + colPrice;
                int xItem  = xQty   + colQty;

                using (Font fs = new Font("Tahoma", 7.5f, FontStyle.Bold))
                {
                    g.DrawString("المجموع", fs, Brushes.Black, new RectangleF(xTotal, y, colTotal, fs.Height + 2), FmtRtlCenter);
                    g.DrawString("الضريبة", fs, Brushes.Black, new RectangleF(xTax,   y, colTax,   fs.Height + 2), FmtRtlCenter);
                    g.DrawString("السعر",   fs, Brushes.Black, new RectangleF(xPrice, y, colPrice, fs.Height + 2), FmtRtlCenter);
                    g.DrawString("الكمية",  fs, Brushes.Black, new RectangleF(xQty,   y, colQty,   fs.Height + 2), FmtRtlCenter);
                    g.DrawString("الصنف",   fs, Brushes.Black, new RectangleF(xItem,  y, colItem,  fs.Height + 2), FmtRtlCenter);
                }
                // A fixed 14-unit step past the header row, not based on the font height.
                y += 14;
                using (Pen pen = new Pen(Color.Black, 1f)) g.DrawLine(pen, x, y, x + w, y);
                y += 2;

                // The tax rate comes from the sale if it is positive, otherwise from the settings,
                // otherwise 0. It is stored as a fraction: a rate of 15 gives 0.15.
                double rateFrac = sale.TaxRate > 0 ? sale.TaxRate / 100 : (biz.TaxRate > 0 ? biz.TaxRate / 100 : 0);
                // What follows the last row: at most six body and two large rows with their gaps,
                // the footer, the QR and the invoice number (280 of fixed gaps), and the terms.
                int totalsH = 6 * fBody.Height + 2 * fTotals.Height + 2 * fBold.Height + 280
                    + (string.IsNullOrWhiteSpace(biz.InvoiceTerms) ? 0 : fBold.Height + 6 + (fSmall.Height + 4) * biz.InvoiceTerms.Split('\n').Length);
                for (int first = next; next < items.Count; next++)
                {
                    var it = items[next];
                    // A row that would pass the bottom margin, or the last row when the totals would
                    // not fit under it, goes to the next page; every page holds at least one row.
                    if (next > first && y + fBody.Height + 4 + (next == items.Count - 1 ? totalsH : 0) > area.Bottom) return true;
                    // Math.Abs keeps return lines positive on paper. For example, quantity -2 at
                    // 10.00 prints 20.00 with tax 3.00 at 0.15. The per-line tax is worked out
                    // here for display only, and the totals further down use sale.TaxAmount
                    // instead.
                    double lineRaw   = Math.Abs(it.Quantity * it.UnitPrice);
                    double lineTax   = rateFrac > 0 ? lineRaw * rateFrac : 0;

                    g.DrawString(lineRaw.ToString("0.00"),    fBody, Brushes.Black, new RectangleF(xTotal, y, colTotal, fBody.Height + 2), FmtRtlCenter);
                    g.DrawString(lineTax.ToString("0.00"),    fBody, Brushes.Black, new RectangleF(xTax,   y, colTax,   fBody.Height + 2), FmtRtlCenter);
                    g.DrawString(it.UnitPrice.ToString("0.00"), fBody, Brushes.Black, new RectangleF(xPrice, y, colPrice, fBody.Height + 2), FmtRtlCenter);
                    g.DrawString(Math.Abs(it.Quantity).ToString("0.##"), fBody, Brushes.Black, new RectangleF(xQty,   y, colQty,   fBody.Height + 2), FmtRtlCenter);
                    g.DrawString(it.ProductName ?? "", fBody, Brushes.Black, new RectangleF(xItem,  y, colItem,  fBody.Height + 2), FmtRtlRight);
                    y += fBody.Height + 4;
                }
                y += 4;
                using (Pen pen = new Pen(Color.Black, 1f)) g.DrawLine(pen, x, y, x + w, y);
                y += 6;

                // ===== 7) الإجماليات =====
                int valW = (int)(w * 0.32);
                void TotalRow(string ar, string en, string val, Font f)
                {
                    // The label is printed bilingual as "Arabic / English". An empty English part
                    // leaves just the Arabic text.
                    string label = string.IsNullOrEmpty(en) ? ar : ar + " / " + en;
                    g.DrawString(label, f, Brushes.Black, new RectangleF(x + valW + 4, y, w - valW - 4, f.Height + 4), new StringFormat(StringFormatFlags.DirectionRightToLeft) { Alignment = StringAlignment.Near });
                    g.DrawString(val,   f, Brushes.Black, new RectangleF(x, y, valW, f.Height + 4), new StringFormat() { Alignment = StringAlignment.Center });
                    y += f.Height + 4;
                }
                TotalRow("إجمالي السعر", "Total Price", sale.Subtotal.ToString("0.00"), fBody);
                TotalRow("الخصم", "Discount", sale.Discount.ToString("0.00"), fBody);
                TotalRow("الإجمالي بعد الخصم", "Price After Discount", (sale.Subtotal - sale.Discount).ToString("0.00"), fBody);

                double printTaxRate = sale.TaxRate > 0 ? sale.TaxRate : biz.TaxRate;
                // The tax row appears if either the stored tax amount or the rate in effect is
                // positive. The percentage shown follows the same sale-then-settings fallback as
                // rateFrac.
                if (sale.TaxAmount > 0 || rateFrac > 0) TotalRow($"إجمالي الضريبة ({printTaxRate:0.##}%)", $"Tax ({printTaxRate:0.##}%)", sale.TaxAmount.ToString("0.00"), fBody);
                
                TotalRow("الإجمالي النهائي", "Net", sale.Total.ToString("0.00"), fTotals);
                TotalRow("المدفوع", "Paid", sale.Paid.ToString("0.00"), fBody);
                // Remaining is clamped at zero, so overpayment prints 0.00 here instead of a
                // negative amount.
                TotalRow("المتبقي", "Remaining", Math.Max(0, sale.Total - sale.Paid).ToString("0.00"), fBody);

                y += 4;
                g.DrawString("طريقة الدفع:", fBold, Brushes.Black, new RectangleF(x, y, w, fBold.Height + 4), FmtRtlRight);
                // Label and value share one rectangle: the label goes flush right, and the method
                // in the larger totals font goes flush left. An unset PayMethod prints the default
                // cash wording.
                g.DrawString(sale.PayMethod ?? "نقدي", fTotals, Brushes.Black, new RectangleF(x, y, w, fTotals.Height + 4), FmtRtlLeft);
                y += fTotals.Height + 6;

                // ===== 8) الشروط والأحكام =====
                y += 6;
                using (Pen pen = new Pen(Color.Black, 1f)) g.DrawLine(pen, x, y, x + w, y);
                y += 6;

                if (!string.IsNullOrWhiteSpace(biz.InvoiceTerms))
                {
                    g.DrawString("الشروط:", fBold, Brushes.Black, new RectangleF(x, y, w, fBold.Height + 2), FmtRtlRight);
                    y += fBold.Height + 2;
                    int idx = 1;
                    // Terms are split into lines and leading bullets are stripped, then blank
                    // lines are dropped and the rest numbered. For example, "- first\n\n• second"
                    // prints as "1. first" and "2. second", because idx only increases for
                    // non-empty lines.
                    foreach (var line in biz.InvoiceTerms.Split('\n'))
                    {
                        string t = line.Trim().TrimStart('-', '•', '*').Trim();
                        if (string.IsNullOrEmpty(t)) continue;
                        string numbered = idx.ToString() + ". " + t;
                        g.DrawString(numbered, fSmall, Brushes.Black, new RectangleF(x, y, w, fSmall.Height + 4), FmtRtlRight);
                        y += fSmall.Height + 4;
                        idx++;
                    }
                    y += 4;
                }

                // ===== 9) رسالة الشكر =====
                string footer = string.IsNullOrWhiteSpace(biz.InvoiceFooterMessage) ? "شكراً لزيارتكم" : biz.InvoiceFooterMessage;
                g.DrawString(footer, fBold, Brushes.Black, new RectangleF(x, y + 4, w, fBold.Height + 4), FmtRtlCenter);
                y += fBold.Height + 14;

                // ===== 10) رمز QR =====
                string payload = BuildZatcaQrPayload(biz, sale);
                // The QR side is at most 180, or w - 40 on a narrower page. With w = 299 it is
                // 180, centred at x + (299 - 180) / 2 = x + 59.
                int qrSize = Math.Min(180, w - 40);
                int qrX = x + (w - qrSize) / 2;
                using (Bitmap qrBmp = GenerateQr(payload))
                {
                    // GenerateQr returns null on failure. In that case nothing is drawn and y does
                    // not move, so the invoice number goes directly under the footer.
                    if (qrBmp != null)
                    {
                        g.DrawImage(qrBmp, qrX, y, qrSize, qrSize);
                        y += qrSize + 4;
                    }
                }

                // ===== 11) رقم الفاتورة =====
                using (Font mono = new Font("Consolas", 7.5f, FontStyle.Regular))
                    g.DrawString(sale.InvoiceNo, mono, Brushes.Black, new RectangleF(x, y, w, mono.Height + 2), new StringFormat() { Alignment = StringAlignment.Center });
            }
            return false;
        }

        /// <summary>
        /// Returns a QR bitmap, or null if generation throws. The caller disposes the bitmap
        /// through its using block.
        /// </summary>
        private static Bitmap GenerateQr(string payload)
        {
            try
            {
                using (var gen = new QRCoder.QRCodeGenerator())
                using (var data = gen.CreateQrCode(payload ?? "", QRCoder.QRCodeGenerator.ECCLevel.M))
                using (var qr = new QRCoder.QRCode(data))
                {
                    // Each QR module is drawn as 6x6 pixels, black on white, with the quiet-zone
                    // border included. The bitmap is then scaled to qrSize when it is drawn.
                    return qr.GetGraphic(6, Color.Black, Color.White, true);
                }
            }
            catch { return null; }
        }

        /// <summary>يبني حمولة QR بصيغة TLV (أسلوب ZATCA المبسط: 1=اسم البائع، 2=الرقم الضريبي، 3=التاريخ، 4=الإجمالي، 5=الضريبة) - Base64.</summary>
        private static string BuildZatcaQrPayload(BusinessSettings biz, Sale sale)
        {
            // The fields are encoded in the fixed order 1 to 5. The money values use "0.00", so
            // the amounts in the QR match the printed totals to two decimals.
            string name    = string.IsNullOrWhiteSpace(biz.Name) ? "" : biz.Name;
            string taxNo   = biz.TaxNumber ?? "";
            string dateStr = NormalizeIso8601(sale.Date);
            string total   = sale.Total.ToString("0.00");
            string taxAmount = sale.TaxAmount.ToString("0.00");

            using (var ms = new System.IO.MemoryStream())
            {
                WriteTlv(ms, 1, name);
                WriteTlv(ms, 2, taxNo);
                WriteTlv(ms, 3, dateStr);
                WriteTlv(ms, 4, total);
                WriteTlv(ms, 5, taxAmount);
                // The tag-length-value records are concatenated in the memory stream, and the
                // whole byte sequence is Base64-encoded into the QR text.
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Each record is one tag byte, one length byte holding the UTF-8 byte count, then the
        /// bytes themselves. For example, a total of "115.00" writes 0x04, 0x06, then 6 bytes. The
        /// length counts UTF-8 bytes, not characters, so Arabic names take more than one byte per
        /// letter.
        /// </summary>
        private static void WriteTlv(System.IO.Stream s, byte tag, string value)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(value ?? "");
            s.WriteByte(tag);
            s.WriteByte((byte)bytes.Length);
            s.Write(bytes, 0, bytes.Length);
        }

        private static string NormalizeIso8601(string saved)
        {
            // With no stored date, the current local time is used in the same date-T-time layout.
            if (string.IsNullOrWhiteSpace(saved)) return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            // This only trims the stored text and turns the space between date and time into 'T'.
            // The value is not parsed, so whatever layout is stored is passed through as is.
            return saved.Trim().Replace(' ', 'T');
        }

        // ---------- A4 ----------
        public static void PrintA4(IWin32Window owner, Sale sale)
        {
            if (sale == null) return;
            List<SaleItem> items = Database.GetSaleItems(sale.Id);
            BusinessSettings biz  = Database.LoadSettings();

            using (PrintDocument pd = new PrintDocument())
            {
                // 827 x 1169 hundredths of an inch is the 8.27 x 11.69 in A4 sheet. With 60 on
                // each side, MarginBounds is 707 wide.
                pd.DefaultPageSettings.PaperSize = new PaperSize("A4", 827, 1169);
                pd.DefaultPageSettings.Margins   = new Margins(60, 60, 60, 60);
                // The drawing starts at MarginBounds, so the origin stays at the page corner.
                pd.OriginAtMargins = false;
                if (biz.PrintTwice) pd.PrinterSettings.Copies = 2;
                // As with the thermal receipt, the captured items and settings are drawn on every
                // preview and print pass. DrawA4 draws one page from item next on and asks for
                // another page while items or the totals are left; each pass starts at item 0.
                int next = 0;
                pd.BeginPrint += (s, e) => next = 0;
                pd.PrintPage += (s, e) => e.HasMorePages = DrawA4(e.Graphics, e.MarginBounds, sale, items, biz, ref next);

                using (PrintPreviewDialog preview = new PrintPreviewDialog())
                {
                    preview.Document = pd;
                    preview.ClientSize = new Size(900, 900);
                    preview.StartPosition = FormStartPosition.CenterParent;
                    preview.Text = $"معاينة فاتورة A4: {sale.InvoiceNo}";
                    preview.RightToLeft = RightToLeft.Yes;
                    preview.RightToLeftLayout = true;
                    preview.PrintPreviewControl.Zoom = 1;
                    preview.ShowDialog(owner);
                }
            }
        }

        /// <summary>
        /// Lays out the A4 page as a centred store header, a two-column invoice info block, an item
        /// grid, totals on the right half, numbered terms, and a footer pinned to the bottom of the
        /// page. Rows that do not fit run on to further pages under the same header, and the totals
        /// follow the last row. Returns true while a further page is needed.
        /// </summary>
        private static bool DrawA4(Graphics g, Rectangle area, Sale sale, List<SaleItem> items, BusinessSettings biz, ref int next)
        {
            g.SmoothingMode     = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

            using (Font fHeader = new Font("Tahoma", 22, FontStyle.Bold))
            using (Font fSub    = new Font("Tahoma", 11, FontStyle.Regular))
            using (Font fBold   = new Font("Tahoma", 11, FontStyle.Bold))
            using (Font fBody   = new Font("Tahoma", 10, FontStyle.Regular))
            using (Font fTotal  = new Font("Tahoma", 16, FontStyle.Bold))
            {
                StringFormat fmtCenter = new StringFormat(StringFormatFlags.DirectionRightToLeft) { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                StringFormat fmtRight  = new StringFormat(StringFormatFlags.DirectionRightToLeft) { Alignment = StringAlignment.Near,   LineAlignment = StringAlignment.Center };
                StringFormat fmtLeft   = new StringFormat(StringFormatFlags.DirectionRightToLeft) { Alignment = StringAlignment.Far,    LineAlignment = StringAlignment.Center };
                StringFormat fmtNumC   = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

                // The content is inset 14 units on both sides, so with a 707 margin width w = 679.
                int x = area.X + 14;
                int y = area.Y;
                int w = area.Width - 28;

                // شعار
                if (!string.IsNullOrWhiteSpace(biz.LogoPath) && System.IO.File.Exists(biz.LogoPath))
                {
                    try
                    {
                        using (var stream = new System.IO.FileStream(biz.LogoPath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        using (Image logo = Image.FromStream(stream))
                        {
                            int lh = 90;
                            int lw = (int)(logo.Width * ((float)lh / logo.Height));
                            // The A4 logo is scaled to 90 units high and capped at half the
                            // content width, keeping its aspect ratio.
                            if (lw > w / 2) { lw = w / 2; lh = (int)(logo.Height * ((float)lw / logo.Width)); }
                            g.DrawImage(logo, x + (w - lw) / 2, y, lw, lh);
                            y += lh + 6;
                        }
                    }
                    catch { }
                }

                // رأس الفاتورة
                string storeName = string.IsNullOrWhiteSpace(biz.Name) ? "CASHIR-C" : biz.Name;
                g.DrawString(storeName, fHeader, Brushes.Black, new RectangleF(x, y, w, 36), fmtCenter);
                y += 42;
                if (!string.IsNullOrWhiteSpace(biz.BranchName))
                {
                    g.DrawString("فرع: " + biz.BranchName, fSub, Brushes.Black, new RectangleF(x, y, w, 22), fmtCenter);
                    y += 24;
                }
                if (!string.IsNullOrWhiteSpace(biz.Address))
                {
                    g.DrawString(biz.Address, fSub, Brushes.Black, new RectangleF(x, y, w, 22), fmtCenter);
                    y += 22;
                }
                string sublineA4 = "";
                if (!string.IsNullOrWhiteSpace(biz.Phone))        sublineA4 += "هاتف: " + biz.Phone + "   ";
                if (!string.IsNullOrWhiteSpace(biz.TaxNumber))     sublineA4 += "ر.ض: " + biz.TaxNumber;
                // Phone and tax number are combined into one centred line. The line is drawn only
                // if at least one of them is present.
                if (!string.IsNullOrEmpty(sublineA4)) { g.DrawString(sublineA4, fSub, Brushes.Black, new RectangleF(x, y, w, 22), fmtCenter); y += 26; }

                // عنوان الفاتورة
                string invoiceType = sale.Total < 0 ? "فاتورة مرتجع" : "فاتورة ضريبة مبسطة";
                y += 4;
                g.DrawString(invoiceType, fBold, Brushes.Black, new RectangleF(x, y, w, 26), fmtCenter);
                y += 30;

                using (Pen pen = new Pen(Color.Black, 1.5f)) g.DrawLine(pen, x, y, x + w, y);
                y += 10;

                // بيانات الفاتورة
                int half = w / 2;
                // Each line holds two facts: the right half gets the invoice number or customer,
                // the left half gets the date or payment method. Both halves use right-aligned RTL
                // text.
                g.DrawString("رقم الفاتورة: " + sale.InvoiceNo, fBold,  Brushes.Black, new RectangleF(x + half, y, half, 22), fmtRight);
                g.DrawString("التاريخ: " + sale.Date,           fBold,  Brushes.Black, new RectangleF(x,         y, half, 22), fmtRight);
                y += 24;
                g.DrawString("العميل: " + (string.IsNullOrEmpty(sale.CustomerName) ? "عميل نقدي" : sale.CustomerName), fBody, Brushes.Black, new RectangleF(x + half, y, half, 22), fmtRight);
                g.DrawString("طريقة الدفع: " + sale.PayMethod, fBody, Brushes.Black, new RectangleF(x, y, half, 22), fmtRight);
                y += 30;

                // جدول الأصناف
                int rowHdr = 26;
                // Fractions of w: item 50%, qty 12%, price 18%, total 20%. With w = 679 the total
                // column starts at x, price at x + 135.8, qty at x + 258.0, and the item at x +
                // 339.5. The item name therefore fills the right half of the row.
                float wItem  = w * 0.50f;
                float wQty   = w * 0.12f;
                float wPrice = w * 0.18f;
                float wTotal = w * 0.20f;

                float xTotal = x;
                float xPrice = xTotal + wTotal;
                float xQty   = xPrice + wPrice;
                float xItem  = xQty + wQty;

                // A light grey fill first, then a black border on top, so the header row is shaded
                // and outlined.
                using (SolidBrush br = new SolidBrush(Color.FromArgb(220, 220, 220)))
                    g.FillRectangle(br, x, y, w, rowHdr);
                using (Pen pen = new Pen(Color.Black, 1f))
                    g.DrawRectangle(pen, x, y, w, rowHdr);
                g.DrawString("الصنف",   fBold, Brushes.Black, new RectangleF(xItem,  y, wItem,  rowHdr), fmtCenter);
                g.DrawString("الكمية",  fBold, Brushes.Black, new RectangleF(xQty,   y, wQty,   rowHdr), fmtCenter);
                g.DrawString("السعر",   fBold, Brushes.Black, new RectangleF(xPrice, y, wPrice, rowHdr), fmtCenter);
                g.DrawString("الإجمالي",fBold, Brushes.Black, new RectangleF(xTotal, y, wTotal, rowHdr), fmtCenter);
                y += rowHdr;

                // The totals, terms and footer under the last row: at most six rows of 26 and the
                // gaps, and the terms' title and lines.
                int totalsH = 180 + (string.IsNullOrWhiteSpace(biz.InvoiceTerms) ? 0 : 52 + 18 * biz.InvoiceTerms.Split('\n').Length);
                for (int first = next; next < items.Count; next++)
                {
                    var it = items[next];
                    // A row that would reach the footer line, or the last row when the totals would
                    // not fit under it, goes to the next page; every page holds at least one row.
                    if (next > first && y + rowHdr + (next == items.Count - 1 ? totalsH : 0) > area.Bottom - 30) return true;
                    // The line total keeps its sign here, and only the printed value is made
                    // absolute. Return lines therefore appear as positive amounts, as on the
                    // thermal receipt.
                    double lineT = it.Quantity * it.UnitPrice;
                    using (Pen pen = new Pen(Color.Gray, 0.5f))
                        g.DrawRectangle(pen, x, y, w, rowHdr);
                    g.DrawString(it.ProductName ?? "",                  fBody, Brushes.Black, new RectangleF(xItem,  y, wItem,  rowHdr), fmtRight);
                    g.DrawString(Math.Abs(it.Quantity).ToString("0.##"), fBody, Brushes.Black, new RectangleF(xQty,   y, wQty,   rowHdr), fmtNumC);
                    g.DrawString(it.UnitPrice.ToString("0.00"),          fBody, Brushes.Black, new RectangleF(xPrice, y, wPrice, rowHdr), fmtNumC);
                    g.DrawString(Math.Abs(lineT).ToString("0.00"),       fBody, Brushes.Black, new RectangleF(xTotal, y, wTotal, rowHdr), fmtNumC);
                    y += rowHdr;
                }

                // الإجماليات
                y += 20;
                // The totals block covers the right half of the content area. Labels go in its
                // right quarter (tx + tw / 2) and values in the quarter to their left. With w =
                // 679, tw = 339 and each part is 169 wide.
                int tx = x + w / 2, tw = w / 2;
                void Row(string lbl, string val, Font f)
                {
                    g.DrawString(lbl, f, Brushes.Black, new RectangleF(tx + tw / 2, y, tw / 2, 24), fmtRight);
                    g.DrawString(val, f, Brushes.Black, new RectangleF(tx,     y, tw / 2, 24), fmtNumC);
                    y += 26;
                }
                Row("الإجمالي قبل الخصم:", sale.Subtotal.ToString("0.00"), fBody);
                // Discount, tax and change rows are printed only when they are positive. Subtotal,
                // total and paid are always printed.
                if (sale.Discount > 0) Row("الخصم:",  sale.Discount.ToString("0.00"), fBody);
                if (sale.TaxAmount > 0) Row("الضريبة:", sale.TaxAmount.ToString("0.00"), fBody);
                y += 4;
                Row("الإجمالي:", sale.Total.ToString("0.00"), fTotal);
                Row("المدفوع:",  sale.Paid.ToString("0.00"),  fBody);
                if (sale.Change > 0) Row("الباقي:", sale.Change.ToString("0.00"), fBody);

                // الشروط والأحكام
                if (!string.IsNullOrWhiteSpace(biz.InvoiceTerms))
                {
                    y += 30;
                    g.DrawString("الشروط والأحكام:", fBold, Brushes.Black, new RectangleF(x, y, w, 22), fmtRight);
                    y += 22;
                    int i = 1;
                    foreach (var line in biz.InvoiceTerms.Split('\n'))
                    {
                        // Same bullet stripping and numbering as the thermal terms: blank lines
                        // are skipped without using up a number.
                        string t = line.Trim().TrimStart('-', '•', '*').Trim();
                        if (string.IsNullOrEmpty(t)) continue;
                        string numbered = i.ToString() + ". " + t;
                        g.DrawString(numbered, fBody, Brushes.Black, new RectangleF(x, y, w, 20), fmtRight);
                        y += 18;
                        i++;
                    }
                }

                // نهاية الفاتورة
                string footer = string.IsNullOrWhiteSpace(biz.InvoiceFooterMessage) ? "شكراً لزيارتكم" : biz.InvoiceFooterMessage;
                // The footer is placed 30 units above the bottom of the margin area, whatever y
                // has reached. It sits at the foot of the page even when the item list is short.
                int fy = area.Bottom - 30;
                using (Pen pen = new Pen(Color.Gray, 0.5f)) g.DrawLine(pen, x, fy, x + w, fy);
                g.DrawString(footer, fBold, Brushes.Black, new RectangleF(x, fy + 6, w, 22), fmtCenter);
            }
            return false;
        }

        // ---------- أدوات مساعدة ----------
        private static float DrawCentered(Graphics g, string text, Font f, float x, float y, float w)
        {
            SizeF sz = g.MeasureString(text, f);
            g.DrawString(text, f, Brushes.Black, x + (w - sz.Width) / 2f, y);
            return sz.Height + 2;
        }

        private static float DrawSeparator(Graphics g, float x, float y, float w)
        {
            using (Pen pen = new Pen(Color.Black, 0.6f) { DashStyle = DashStyle.Dash })
                g.DrawLine(pen, x, y + 3, x + w, y + 3);
            return 8;
        }

        /// <summary>
        /// Draws the label at the left edge and the value right-aligned at x + w, using the value's
        /// measured width. Returns the font height plus 2 as the row's height.
        /// </summary>
        private static float DrawRow(Graphics g, Font f, string label, string value, float x, float y, float w)
        {
            g.DrawString(label, f, Brushes.Black, x, y);
            SizeF sz = g.MeasureString(value, f);
            g.DrawString(value, f, Brushes.Black, x + w - sz.Width, y);
            return f.Height + 2;
        }
        // ---------- طباعة أمر الشراء A4 (سند الاستلام) ----------
        public static void PrintPurchaseA4(IWin32Window owner, Shipment ship)
        {
            // A null shipment returns before any settings are read or a window is shown.
            if (ship == null) return;
            BusinessSettings biz = Database.LoadSettings();

            using (PrintDocument pd = new PrintDocument())
            {
                pd.DefaultPageSettings.PaperSize = new PaperSize("A4", 827, 1169);
                pd.DefaultPageSettings.Margins   = new Margins(60, 60, 60, 60);
                // The drawing starts at MarginBounds, so the origin stays at the page corner.
                pd.OriginAtMargins = false;
                // Only the settings are loaded here, and the item lines come from ship.Items.
                // There is no PrintTwice check, so one copy is printed. As with the A4 invoice, a
                // long item list runs on over further pages, and each pass starts at item 0.
                int next = 0;
                pd.BeginPrint += (s, e) => next = 0;
                pd.PrintPage += (s, e) => e.HasMorePages = DrawPurchaseA4(e.Graphics, e.MarginBounds, ship, biz, ref next);

                using (PrintPreviewDialog preview = new PrintPreviewDialog())
                {
                    preview.Document = pd;
                    preview.ClientSize = new Size(900, 900);
                    preview.StartPosition = FormStartPosition.CenterParent;
                    preview.Text = $"معاينة أمر الشراء: شحنة #{ship.Id}";
                    preview.RightToLeft = RightToLeft.Yes;
                    preview.RightToLeftLayout = true;
                    preview.PrintPreviewControl.Zoom = 1;
                    preview.ShowDialog(owner);
                }
            }
        }

        /// <summary>
        /// Lays out the receiving document as store name, title, shipment details, a five-column
        /// item grid, and then totals. The grand total is summed from cost price times quantity
        /// while the rows are drawn. Rows that do not fit run on to further pages under the same
        /// header, and the totals follow the last row. Returns true while a further page is needed.
        /// </summary>
        private static bool DrawPurchaseA4(Graphics g, Rectangle area, Shipment ship, BusinessSettings biz, ref int next)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

            using (Font fStore = new Font("Tahoma", 20, FontStyle.Bold))
            using (Font fHead = new Font("Tahoma", 11, FontStyle.Bold))
            using (Font fBody = new Font("Tahoma", 10, FontStyle.Regular))
            using (Font fSmall = new Font("Tahoma", 10, FontStyle.Regular))
            {
                StringFormat fmtCenter = new StringFormat(StringFormatFlags.DirectionRightToLeft) { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                StringFormat fmtRight  = new StringFormat(StringFormatFlags.DirectionRightToLeft) { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };
                StringFormat fmtLeft   = new StringFormat(StringFormatFlags.DirectionRightToLeft) { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };

                int x = area.X + 14;
                int w = area.Width - 28;
                int y = area.Y;

                if (!string.IsNullOrWhiteSpace(biz.Name))
                    g.DrawString(biz.Name, fStore, Brushes.Black, new RectangleF(x, y, w, 32), fmtCenter);
                // y always advances 36 units, so the title stays at the same height even when
                // there is no store name.
                y += 36;

                g.DrawString("أمر شراء / سند استلام", fHead, Brushes.Black, new RectangleF(x, y, w, 24), fmtCenter);
                y += 28;
                g.DrawLine(Pens.Black, x, y, x + w, y);
                y += 8;

                int half = w / 2;
                // Only the first 10 characters of the stored date are printed, which drops any
                // time part. A shorter or null date prints as stored, with null becoming empty.
                string purchaseDate = (ship.Date ?? "").Length >= 10 ? ship.Date.Substring(0, 10) : (ship.Date ?? "");
                g.DrawString($"رقم الشحنة: {ship.Id}", fSmall, Brushes.Black, new RectangleF(x + half, y, half, 22), fmtRight);
                g.DrawString("التاريخ: " + purchaseDate,  fSmall, Brushes.Black, new RectangleF(x, y, half, 22), fmtLeft);
                y += 24;
                g.DrawString("المورد: " + ship.SupplierName, fSmall, Brushes.Black, new RectangleF(x, y, w, 22), fmtRight);
                y += 24;
                if (!string.IsNullOrWhiteSpace(ship.SupplierTaxNo))
                { g.DrawString("الرقم الضريبي للمورد: " + ship.SupplierTaxNo, fSmall, Brushes.Black, new RectangleF(x, y, w, 22), fmtRight); y += 24; }
                if (!string.IsNullOrWhiteSpace(ship.Notes))
                { g.DrawString("ملاحظات: " + ship.Notes, fSmall, Brushes.Black, new RectangleF(x, y, w, 22), fmtRight); y += 24; }
                y += 6;
                g.DrawLine(Pens.Black, x, y, x + w, y);
                y += 6;

                // The four numeric columns have fixed widths totalling 340 units, and the item
                // name gets what is left. With w = 679 that is 339.
                int wTotal = 90, wSell = 90, wCost = 90, wQty = 70;
                int wItem  = w - wTotal - wSell - wCost - wQty;
                int xTotal = x;
                int xSell  = x + wTotal;
                int xCost  = x + wTotal + wSell;
                int xQty   = x + wTotal + wSell + wCost;
                // The columns go left to right as total, sell, cost, qty, item, so the product
                // name ends up on the right.
                int xItem  = x + wTotal + wSell + wCost + wQty;

                using (SolidBrush br = new SolidBrush(Color.FromArgb(230, 230, 230)))
                    g.FillRectangle(br, x, y, w, 22);
                g.DrawString("الإجمالي", fHead, Brushes.Black, new RectangleF(xTotal, y, wTotal, 22), fmtCenter);
                g.DrawString("سعر البيع",fHead, Brushes.Black, new RectangleF(xSell,  y, wSell,  22), fmtCenter);
                g.DrawString("سعر التكلفة",fHead, Brushes.Black, new RectangleF(xCost,  y, wCost,  22), fmtCenter);
                g.DrawString("الكمية",  fHead, Brushes.Black, new RectangleF(xQty,   y, wQty,   22), fmtCenter);
                g.DrawString("الصنف",   fHead, Brushes.Black, new RectangleF(xItem,  y, wItem,  22), fmtRight);
                y += 22;
                g.DrawLine(Pens.Black, x, y, x + w, y);
                y += 4;

                double grandTotal = 0;
                // A null Items list is treated as empty. The table then has only its header, and
                // grandTotal stays 0.
                var items = ship.Items ?? new List<ShipmentItem>();
                // The rows drawn on earlier pages count in grandTotal too.
                for (int i = 0; i < next; i++) grandTotal += items[i].Quantity * items[i].CostPrice;
                for (int first = next; next < items.Count; next++)
                {
                    var it = items[next];
                    // A row that would pass the bottom margin, or the last row when the three
                    // total lines would not fit under it, goes to the next page.
                    if (next > first && y + 20 + (next == items.Count - 1 ? 100 : 0) > area.Bottom) return true;
                    // The line total and grandTotal come from the cost price. The sell price is
                    // shown for reference only and does not affect any sum.
                    double lineTotal = it.Quantity * it.CostPrice;
                    g.DrawString(lineTotal.ToString("0.00"),    fBody, Brushes.Black, new RectangleF(xTotal, y, wTotal, 20), fmtCenter);
                    g.DrawString(it.SellPrice.ToString("0.00"), fBody, Brushes.Black, new RectangleF(xSell,  y, wSell,  20), fmtCenter);
                    g.DrawString(it.CostPrice.ToString("0.00"), fBody, Brushes.Black, new RectangleF(xCost,  y, wCost,  20), fmtCenter);
                    g.DrawString(it.Quantity.ToString("0.##"),  fBody, Brushes.Black, new RectangleF(xQty,   y, wQty,   20), fmtCenter);
                    g.DrawString(it.ProductName,                fBody, Brushes.Black, new RectangleF(xItem,  y, wItem,  20), fmtRight);
                    y += 20;
                    grandTotal += lineTotal;
                }
                y += 4;
                g.DrawLine(Pens.Black, x, y, x + w, y);
                y += 8;

                // حساب الضريبة وإظهار مبالغ واضحة
                double taxAmt = ship.TaxAmount;                                  // صافي
                // A positive stored Total is printed as the grand total. Otherwise the sum of the
                // lines plus the tax is used: for example 200.00 + 30.00 = 230.00.
                double totalWithTax = ship.Total > 0 ? ship.Total : (grandTotal + taxAmt); // شامل
                int colW = 320;
                // The totals block is a 320-unit strip at the right edge of the content area.
                // Labels go in its right half (less a 6-unit gap) and amounts in its left half.
                int valX = x + w - colW;

                // The pre-tax and tax lines appear only when the shipment has a positive tax.
                // Otherwise only the grand total line is drawn.
                if (taxAmt > 0)
                {
                    TotalLine("الإجمالي قبل الضريبة:", grandTotal, fSmall, Color.Black);
                    TotalLine($"الضريبة ({ship.TaxRate:0.##}%):", taxAmt, fSmall, Color.FromArgb(180, 30, 30));
                }
                TotalLine("الإجمالي الكلي:", totalWithTax, fHead, Color.FromArgb(34, 197, 94));

                // This is a local function, so it can be called above its declaration. It shares
                // the y cursor, so each call moves the next line down by 28 units.
                void TotalLine(string label, double value, Font fontLbl, Color valColor)
                {
                    g.DrawString(label, fontLbl, Brushes.Black, new RectangleF(valX + colW / 2, y, colW / 2 - 6, 26), fmtRight);
                    using (var valBrush = new SolidBrush(valColor))
                        g.DrawString(value.ToString("0.00"), fontLbl, valBrush, new RectangleF(valX, y, colW / 2, 26), fmtCenter);
                    y += 28;
                }
            }
            return false;
        }
    }
}
