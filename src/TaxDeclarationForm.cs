/*
 * Builds a fixed-size, right-to-left tax return dialog: the constructor loads the business
 * settings, BuildUi places every label and panel at hand-computed pixel positions, then Calculate
 * fills the value labels. Calculate fetches the figures from Database for the two picked dates and
 * keeps them in _data. The print button opens a preview whose PrintPage handler redraws the same
 * three sections from that stored _data. BuildUi must run before Calculate, because Calculate
 * writes into labels that BuildUi creates and reads the date pickers it adds.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Globalization;

namespace CASHIR_C
{
    public class TaxDeclarationForm : Form
    {
        /// <summary>
        /// Dates and amounts are formatted with the invariant culture, so the date text passed to
        /// Database and the numbers shown keep the same digits and separators on any machine
        /// culture.
        /// </summary>
        private static readonly CultureInfo _inv = CultureInfo.InvariantCulture;
        private DateTimePicker _dtFrom;
        private DateTimePicker _dtTo;
        private Label          _lblPeriodVal;
        private Label _vTaxableSalesBase;
        private Label _vOutputTaxSales;
        private Label _vExemptSales;
        private Label _vReturnsBase;
        private Label _vOutputTaxReturns;
        private Label _vNetTaxableBase;
        private Label _vNetOutputTax;
        private Label _vPurchasesBase;
        private Label _vInputTax;
        private Label _vSumOutput;
        private Label _vSumInput;
        private Label _vNetVat;
        private Panel _pnlNetVat;
        /// <summary>
        /// Holds the result of the most recent Calculate; PrintPage draws its figures from this
        /// object rather than fetching them again.
        /// </summary>
        private TaxDeclaration _data;
        /// <summary>
        /// The period _data was calculated for, which PrintPage prints with its figures.
        /// </summary>
        private string _dataFrom, _dataTo;
        /// <summary>
        /// Loaded once in the constructor; the name and tax number are not reloaded while the
        /// dialog stays open.
        /// </summary>
        private BusinessSettings _biz;

        // ── layout constants ──────────────────────────────────────
        private const int FW      = 920;
        private const int LM      = 12;   // left margin
        /// <summary>
        /// Worked out as 920 − 12 = 908, so the description column (310 + 598) and the print button
        /// both end exactly at this edge.
        /// </summary>
        private const int RM      = FW - LM; // 908 right edge (= LM + panel width 896)
        private const int C_TAX_W = 140;
        private const int C_BASE_W= 150;
        /// <summary>
        /// The three columns run left to right as tax 12–152, base 156–306 and description 310–908,
        /// each with a 4 px gap. With RightToLeftLayout off, coordinates are not mirrored, so the
        /// description is placed at the right by these numbers alone.
        /// </summary>
        private const int C_TAX_X = LM;           // 12  — مبلغ الضريبة
        private const int C_BASE_X= LM + C_TAX_W + 4; // 156 — وعاء الضريبة
        private const int C_DESC_X= LM + C_TAX_W + C_BASE_W + 8; // 310 — البيان
        /// <summary>
        /// Worked out as 920 − 310 − 12 = 598.
        /// </summary>
        private const int C_DESC_W= FW - C_DESC_X - LM;          // 598

        public TaxDeclarationForm()
        {
            // Settings must load before BuildUi, which reads _biz.Name and _biz.TaxNumber into the
            // info bar.
            _biz = Database.LoadSettings();
            Icon = Theme.LoadAppIcon();
            this.Text = "الإقرار الضريبي — ضريبة القيمة المضافة";
            // The height of 800 is only provisional; BuildUi resets ClientSize to the height the
            // laid-out rows actually use.
            ClientSize = new Size(FW, 800);
            StartPosition   = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox     = false;
            this.BackColor          = Theme.WindowBg;
            this.Font               = Theme.FontInput;
            this.RightToLeft        = RightToLeft.Yes;
            // RightToLeft reverses the text direction, while keeping RightToLeftLayout off leaves
            // control positions unmirrored, so the explicit x values below stay in effect.
            RightToLeftLayout       = false;
            BuildUi();
            Calculate();
        }

        private void BuildUi()
        {
            // y is the running top of the next control, and every block below advances it by its
            // own height plus a small gap.
            int y = 0;

            // ── title bar ─────────────────────────────────────────
            Controls.Add(new Label
            {
                Text      = "🧾  الإقرار الضريبي — ضريبة القيمة المضافة",
                Font      = new Font("Tahoma", 14, FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = Color.FromArgb(15, 23, 42),
                TextAlign = ContentAlignment.MiddleCenter,
                Bounds    = new Rectangle(0, 0, FW, 52),
            });
            y = 58;

            // ── date-range bar ────────────────────────────────────
            var datePanel = new Panel
            {
                Bounds      = new Rectangle(LM, y, FW - LM*2, 44),
                BackColor   = Color.FromArgb(240, 244, 250),
                BorderStyle = BorderStyle.FixedSingle,
            };
            // Child controls are placed relative to the 896 px wide panel, so with dp = 896 the
            // From label sits at 846 and its picker at 706–841, the To label at 656 and its picker
            // at 516–651, and the button at the far left.
            int dp = datePanel.Width;
            datePanel.Controls.Add(MakeLabel("من:", dp-50, 8, 44, 28, Theme.FontLabel, Theme.MutedText, ContentAlignment.MiddleLeft));
            _dtFrom = new DateTimePicker
                { Format = DateTimePickerFormat.Short, Bounds = new Rectangle(dp-190,8,135,28),
                  Value = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1) };
            datePanel.Controls.Add(_dtFrom);
            datePanel.Controls.Add(MakeLabel("إلى:", dp-240, 8, 44, 28, Theme.FontLabel, Theme.MutedText, ContentAlignment.MiddleLeft));
            _dtTo = new DateTimePicker
                { Format = DateTimePickerFormat.Short, Bounds = new Rectangle(dp-380,8,135,28),
                  Value = DateTime.Today };
            datePanel.Controls.Add(_dtTo);
            var btnRefresh = new Button
                { Text = "⟳  حساب", Bounds = new Rectangle(8,8,120,28), Font = Theme.FontInput, Cursor = Cursors.Hand };
            Theme.StyleSaveButton(btnRefresh);
            // Recalculation happens only in the constructor and on this click, not when a picker
            // value changes.
            btnRefresh.Click += (s,e) => Calculate();
            datePanel.Controls.Add(btnRefresh);
            Controls.Add(datePanel);
            y += 52;

            // ── info bar ──────────────────────────────────────────
            var infoPanel = new Panel
            {
                Bounds      = new Rectangle(LM, y, FW - LM*2, 58),
                BackColor   = Color.FromArgb(235, 244, 255),
                BorderStyle = BorderStyle.FixedSingle,
            };
            // With ip = 896, the business name sits at 596–806 and the tax number at 586–781 (896
            // − 310), while the period label spans both rows on the left half (12 to 12 + 424).
            int ip = infoPanel.Width;
            infoPanel.Controls.Add(MakeLabel("المنشأة:", ip-85,  6, 80,  22, new Font("Tahoma",9), Theme.MutedText, ContentAlignment.MiddleLeft));
            infoPanel.Controls.Add(MakeLabel(_biz.Name,  ip-300, 6, 210, 22, new Font("Tahoma",11,FontStyle.Bold), Theme.TextFg, ContentAlignment.MiddleLeft));
            infoPanel.Controls.Add(MakeLabel("الرقم الضريبي:", ip-110, 32, 105, 22, new Font("Tahoma",9), Theme.MutedText, ContentAlignment.MiddleLeft));
            // A null or empty tax number is shown as a dash.
            infoPanel.Controls.Add(MakeLabel(string.IsNullOrEmpty(_biz.TaxNumber)?"—":_biz.TaxNumber, ip-C_DESC_X, 32, 195, 22, new Font("Tahoma",11,FontStyle.Bold), Color.FromArgb(29,78,216), ContentAlignment.MiddleLeft));
            _lblPeriodVal = MakeLabel("", LM, 6, ip/2-24, 46, new Font("Tahoma",9.5f,FontStyle.Bold), Color.FromArgb(15,118,56), ContentAlignment.MiddleLeft);
            infoPanel.Controls.Add(_lblPeriodVal);
            Controls.Add(infoPanel);
            y += 66;

            // ── column headers ────────────────────────────────────
            {
                // The panel starts at x = LM, so each column x has LM subtracted to land on the
                // same screen positions as the data rows; for example, the base column goes to 156
                // − 12 = 144.
                var hdrPanel = new Panel { Bounds = new Rectangle(LM, y, FW-LM*2, 28), BackColor = Color.FromArgb(30,58,138) };
                hdrPanel.Controls.Add(MakeLabel("مبلغ الضريبة (ريال)", 0,               0, C_TAX_W, 28, new Font("Tahoma",9,FontStyle.Bold), Color.White, ContentAlignment.MiddleCenter));
                hdrPanel.Controls.Add(MakeLabel("وعاء الضريبة (ريال)", C_BASE_X - LM,   0, C_BASE_W,28, new Font("Tahoma",9,FontStyle.Bold), Color.White, ContentAlignment.MiddleCenter));
                hdrPanel.Controls.Add(MakeLabel("البيان",               C_DESC_X - LM,   0, C_DESC_W,28, new Font("Tahoma",9,FontStyle.Bold), Color.White, ContentAlignment.MiddleLeft));
                Controls.Add(hdrPanel); y += 30;
            }

            // ── section A: Output VAT ─────────────────────────────
            y = SectionHeader(y, "أ  —  ضريبة المخرجات  (Output VAT)", Color.FromArgb(29,78,216));
            { var (tb,ot) = DataRow(y, "المبيعات الخاضعة للضريبة الكاملة (15%)", Theme.TextFg); _vTaxableSalesBase=tb; _vOutputTaxSales=ot; } y+=36;
            // Exempt sales carry no tax, so one label replaces the base and tax pair.
            _vExemptSales = SingleRow(y, "المبيعات المعفاة أو الصفرية", Theme.MutedText); y+=36;
            { var (rb,ro) = DataRow(y, "مرتجعات المبيعات  ( − )", Color.FromArgb(180,30,30)); _vReturnsBase=rb; _vOutputTaxReturns=ro; } y+=36;
            y = HRule(y);
            { var (nb,no) = DataRow(y, "إجمالي ضريبة المخرجات الصافية", Color.FromArgb(29,78,216), bold:true); _vNetTaxableBase=nb; _vNetOutputTax=no; } y+=40;
            y += 6;

            // ── section B: Input VAT ──────────────────────────────
            y = SectionHeader(y, "ب  —  ضريبة المدخلات  (Input VAT)", Color.FromArgb(16,125,80));
            { var (pb,pt) = DataRow(y, "المشتريات من موردين مسجلين ضريبياً", Theme.TextFg); _vPurchasesBase=pb; _vInputTax=pt; } y+=36;
            y = HRule(y);
            y += 6;

            // ── section C: net summary ────────────────────────────
            y = SectionHeader(y, "ج  —  صافي الضريبة المستحقة", Color.FromArgb(120,53,15));
            _vSumOutput = SummaryRow(y, "ضريبة المخرجات الصافية",                              Theme.TextFg); y+=36;
            _vSumInput  = SummaryRow(y, "ضريبة المدخلات القابلة للاسترداد  ( − )",             Theme.MutedText); y+=36;
            y = HRule(y);
            _pnlNetVat = new Panel
                { Bounds = new Rectangle(LM,y,FW-LM*2,46), BackColor = Color.FromArgb(235,244,255), BorderStyle = BorderStyle.FixedSingle };
            _pnlNetVat.Controls.Add(MakeLabel("صافي ضريبة القيمة المضافة المستحقة للهيئة", C_DESC_X - LM, 0, C_DESC_W,46,new Font("Tahoma",11,FontStyle.Bold), Color.FromArgb(120,53,15), ContentAlignment.MiddleLeft));
            // Inside the panel the value label covers 0 to 294 (310 − 12 − 4), which is the same
            // span as the tax and base columns above it.
            _vNetVat = MakeLabel("—", 0, 0, C_DESC_X - LM - 4, 46, new Font("Tahoma",13,FontStyle.Bold), Theme.TextFg, ContentAlignment.MiddleCenter);
            _pnlNetVat.Controls.Add(_vNetVat);
            Controls.Add(_pnlNetVat);
            y += 52;

            // ── disclaimer ────────────────────────────────────────
            var disc = new Label
            {
                Text      = "⚠  هذا الإقرار للاسترشاد فقط. يرجى مراجعة المحاسب المعتمد قبل تقديم الإقرار الرسمي للهيئة.",
                Font      = new Font("Tahoma", 9, FontStyle.Italic),
                ForeColor = Color.FromArgb(100,100,100),
                BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleLeft,
                Bounds    = new Rectangle(LM,y,FW-LM*2,24)
            };
            Controls.Add(disc); y += 30;

            // ── bottom buttons ────────────────────────────────────
            var btnPrint = new Button
                { Text="🖨  طباعة / PDF", Font=Theme.FontButton, Bounds=new Rectangle(RM-442,y,442,44), Cursor=Cursors.Hand };
            Theme.StyleSaveButton(btnPrint);
            btnPrint.Click += BtnPrint_Click;
            var btnClose = new Button
                { Text="إغلاق", Font=Theme.FontButton, Bounds=new Rectangle(LM,y,448,44), DialogResult=DialogResult.Cancel };
            Theme.StyleCancelButton(btnClose);
            Controls.Add(btnPrint); Controls.Add(btnClose);
            y += 52;
            // This replaces the provisional 800 px height so that the dialog ends just below the
            // buttons.
            ClientSize = new Size(FW, y);
            // Escape triggers the Close button, whose DialogResult of Cancel closes the modal
            // dialog.
            CancelButton = btnClose;
        }

        private void Calculate()
        {
            // Only the date part is used, written as yyyy-MM-dd; for example, 5 March 2024 becomes
            // "2024-03-05" in any culture.
            string fromDate = _dtFrom.Value.Date.ToString("yyyy-MM-dd", _inv);
            string toDate   = _dtTo.Value.Date.ToString("yyyy-MM-dd", _inv);
            // The returned object replaces _data, so a later print shows these figures.
            _data = Database.GetTaxDeclaration(fromDate, toDate);
            _dataFrom = fromDate; _dataTo = toDate;
            _lblPeriodVal.Text = "الفترة:  " + fromDate + "  →  " + toDate;

            // ── Section A values ──────────────────────────────────
            Set(_vTaxableSalesBase,  _data.TaxableSalesBase);
            Set(_vOutputTaxSales,    _data.OutputTaxSales);
            SetSingle(_vExemptSales, _data.ExemptSalesBase);   // exempt: single col, no tax
            Set(_vReturnsBase,       _data.ReturnsBase);
            Set(_vOutputTaxReturns,  _data.OutputTaxReturns);
            Set(_vNetTaxableBase,    _data.NetTaxableBase);
            Set(_vNetOutputTax,      _data.NetOutputTax);

            // ── Section B values ──────────────────────────────────
            Set(_vPurchasesBase,     _data.TaxablePurchasesBase);
            Set(_vInputTax,          _data.InputTax);

            // ── Section C (net summary) ───────────────────────────
            SetSingle(_vSumOutput, _data.NetOutputTax);
            SetSingle(_vSumInput,  _data.InputTax);
            double net = _data.NetVatDue;
            // A "+" is added only for zero or positive values, since N2 already writes the minus
            // sign. For example, 1234.5 shows as "+1,234.50 ريال" and −200 shows as "-200.00
            // ريال".
            _vNetVat.Text      = (net >= 0 ? "+" : "") + net.ToString("N2", _inv) + " ريال";
            // Zero or more is treated as payable and shown in red on a pink panel; a negative
            // amount is shown in green on a light green panel.
            _vNetVat.ForeColor = net >= 0 ? Color.FromArgb(180,30,30) : Color.FromArgb(15,118,56);
            _pnlNetVat.BackColor = net >= 0 ? Color.FromArgb(255,240,240) : Color.FromArgb(235,255,240);
        }

        /// <summary>
        /// Both helpers produce two decimals with comma thousands separators, so 15000 becomes
        /// "15,000.00".
        /// </summary>
        private static void Set(Label lbl, double v)
            => lbl.Text = v.ToString("N2", CultureInfo.InvariantCulture);
        private static void SetSingle(Label lbl, double v)
            => lbl.Text = v.ToString("N2", CultureInfo.InvariantCulture);

        private void BtnPrint_Click(object sender, EventArgs e)
        {
            using var pd = new PrintDocument();
            pd.DefaultPageSettings.Landscape = false;
            pd.PrintPage += PrintPage;
            // The preview opens modally, owned by this form, and it raises PrintPage for both the
            // preview and any print started from it.
            using var dlg = new PrintPreviewDialog { Document = pd, WindowState = FormWindowState.Maximized };
            dlg.ShowDialog(this);
        }
        /// <summary>
        /// Draws one page top-down from the margin bounds and never sets HasMorePages, so the whole
        /// return must fit on a single page.
        /// </summary>
        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            var g = e.Graphics;
            Rectangle m = e.MarginBounds;
            using var fTitle  = new Font("Tahoma", 14, FontStyle.Bold);
            using var fHead   = new Font("Tahoma", 10, FontStyle.Bold);
            using var fBody   = new Font("Tahoma", 9);
            using var fBig    = new Font("Tahoma", 12, FontStyle.Bold);
            using var sf_r = new StringFormat { Alignment = StringAlignment.Far,    LineAlignment = StringAlignment.Center };
            using var sf_c = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            using var sf_l = new StringFormat { Alignment = StringAlignment.Near,   LineAlignment = StringAlignment.Center };

            // y is shared with the local functions below, and each of them advances it, so the
            // order of calls fixes the vertical order on the page.
            float x = m.Left, y = m.Top;
            float w = m.Width;
            float rowH = 28f, secH = 26f;

            // Title
            g.FillRectangle(new SolidBrush(Color.FromArgb(15,23,42)), x, y, w, 44);
            g.DrawString("الإقرار الضريبي — ضريبة القيمة المضافة", fTitle, Brushes.White, new RectangleF(x,y,w,44), sf_c);
            y += 46;

            // Period / company bar
            g.FillRectangle(new SolidBrush(Color.FromArgb(235,244,255)), x, y, w, 38);
            g.DrawRectangle(Pens.LightSteelBlue, x, y, w, 38);
            g.DrawString($"المنشأة: {_biz.Name}   |   الرقم الضريبي: {_biz.TaxNumber ?? "—"}   |   الفترة: {_dataFrom} → {_dataTo}",
                fHead, new SolidBrush(Theme.TextFg), new RectangleF(x+4, y, w-8, 38), sf_r);
            y += 42;

            // The printed columns are narrower than on screen. With a margin width of 650, the
            // description gets 650 − 120 − 130 − 12 = 388 and starts 258 from the left margin.
            float cTaxW  = 120f, cBaseW = 130f;
            float cTaxX  = x;
            float cBaseX = x + cTaxW + 4;
            float cDescX = x + cTaxW + cBaseW + 8;
            float cDescW = w - cTaxW - cBaseW - 12;

            // Fills a full-width colored band, writes the title in white, and moves y down by the
            // band height plus 2.
            void SecHdr(string title, Color col)
            {
                g.FillRectangle(new SolidBrush(col), x, y, w, secH);
                g.DrawString(title, fHead, Brushes.White, new RectangleF(x+4, y, w-8, secH), sf_r);
                y += secH + 2;
            }
            // When alt is true, the row gets a light background for alternate shading; every row
            // ends with a gray rule along its bottom edge.
            void Row(string desc, double baseV, double taxV, bool alt)
            {
                if (alt) g.FillRectangle(new SolidBrush(Color.FromArgb(248,250,252)), x, y, w, rowH);
                g.DrawString(taxV.ToString("N2", _inv),  fBody, Brushes.Black, new RectangleF(cTaxX,  y, cTaxW,  rowH), sf_c);
                g.DrawString(baseV.ToString("N2", _inv), fBody, Brushes.Black, new RectangleF(cBaseX, y, cBaseW, rowH), sf_c);
                g.DrawString(desc, fBody, Brushes.Black, new RectangleF(cDescX, y, cDescW, rowH), sf_r);
                g.DrawLine(Pens.LightGray, x, y+rowH, x+w, y+rowH);
                y += rowH;
            }
            // Draws a taller, 32 high band in bold blue, then advances by rowH + 8, leaving a 4 px
            // gap below it.
            void TotalRow(string desc, double baseV, double taxV)
            {
                g.FillRectangle(new SolidBrush(Color.FromArgb(235,244,255)), x, y, w, rowH+4);
                g.DrawString(taxV.ToString("N2", _inv),  fHead, new SolidBrush(Color.FromArgb(29,78,216)), new RectangleF(cTaxX,  y, cTaxW,  rowH+4), sf_c);
                g.DrawString(baseV.ToString("N2", _inv), fHead, new SolidBrush(Color.FromArgb(29,78,216)), new RectangleF(cBaseX, y, cBaseW, rowH+4), sf_c);
                g.DrawString(desc, fHead, new SolidBrush(Color.FromArgb(29,78,216)), new RectangleF(cDescX, y, cDescW, rowH+4), sf_r);
                y += rowH+8;
            }

            // Column headers
            g.FillRectangle(new SolidBrush(Color.FromArgb(30,58,138)), x, y, w, 24);
            g.DrawString("مبلغ الضريبة", fHead, Brushes.White, new RectangleF(cTaxX,  y, cTaxW,  24), sf_c);
            g.DrawString("وعاء الضريبة", fHead, Brushes.White, new RectangleF(cBaseX, y, cBaseW, 24), sf_c);
            g.DrawString("البيان",        fHead, Brushes.White, new RectangleF(cDescX, y, cDescW, 24), sf_r);
            y += 26;

            // Section A
            SecHdr("أ — ضريبة المخرجات (Output VAT)", Color.FromArgb(29,78,216));
            Row("المبيعات الخاضعة للضريبة الكاملة (15%)", _data.TaxableSalesBase, _data.OutputTaxSales, false);
            // Exempt sales are printed with a tax of 0 in the tax column, whereas the screen shows
            // a single value for this row.
            Row("المبيعات المعفاة أو الصفرية", _data.ExemptSalesBase, 0, true);
            Row("مرتجعات المبيعات  ( − )", _data.ReturnsBase, _data.OutputTaxReturns, false);
            TotalRow("إجمالي ضريبة المخرجات الصافية", _data.NetTaxableBase, _data.NetOutputTax);
            y += 6;

            // Section B
            SecHdr("ب — ضريبة المدخلات (Input VAT)", Color.FromArgb(16,125,80));
            Row("المشتريات من موردين مسجلين ضريبياً", _data.TaxablePurchasesBase, _data.InputTax, false);
            y += 8;

            // Section C
            SecHdr("ج — صافي الضريبة المستحقة", Color.FromArgb(120,53,15));
            double net = _data.NetVatDue;
            // The page uses the same zero-or-more test as the screen: zero or more is payable with
            // a red frame, and a negative amount is refundable with a green frame.
            g.FillRectangle(net >= 0 ? new SolidBrush(Color.FromArgb(255,240,240)) : new SolidBrush(Color.FromArgb(235,255,240)), x, y, w, 38);
            g.DrawRectangle(net >= 0 ? Pens.Red : Pens.Green, x, y, w, 38);
            string netLbl = net >= 0 ? "مستحق للهيئة: " : "مسترد من الهيئة: ";
            // Unlike the screen, the printed amount is unsigned; the direction comes from the
            // label, so −200 prints as "مسترد من الهيئة: 200.00 ريال".
            g.DrawString(netLbl + Math.Abs(net).ToString("N2", _inv) + " ريال", fBig,
                         net >= 0 ? Brushes.DarkRed : Brushes.DarkGreen,
                         new RectangleF(x, y, w, 38), sf_c);
            y += 44;
            g.DrawString("⚠  هذا الإقرار للاسترشاد فقط — يرجى مراجعة المحاسب المعتمد قبل التقديم الرسمي",
                new Font("Tahoma", 8, FontStyle.Italic), Brushes.Gray, new RectangleF(x, y, w, 20), sf_c);
        }

        // ════ layout helpers ═══════════════════════════════════════

        // ── full-width section header ──────────────────────────────
        private int SectionHeader(int y, string title, Color col)
        {
            // The header spans the full 896 px width, and the 8 px right padding keeps the title
            // off the right border.
            Controls.Add(new Label
            {
                Text      = title,
                Font      = new Font("Tahoma",10,FontStyle.Bold),
                ForeColor = Color.White,
                BackColor = col,
                TextAlign = ContentAlignment.MiddleLeft,
                Bounds    = new Rectangle(LM, y, FW-LM*2, 28),
                Padding   = new Padding(0,0,8,0)
            });
            // Returns the next top after a 28 px band and a 2 px gap.
            return y + 30;
        }

        // ── thin horizontal rule ──────────────────────────────────
        private int HRule(int y)
        {
            Controls.Add(new Panel { Bounds=new Rectangle(LM,y,FW-LM*2,1), BackColor=Color.FromArgb(180,200,220) });
            // The rule is 1 px high, and the returned y leaves 2 px below it.
            return y + 3;
        }

        // ── data row: returns (baseLabel, taxLabel) ───────────────
        private (Label baseVal, Label taxVal) DataRow(int y, string desc, Color color, bool bold=false)
        {
            // Every label in the row shares this font and color, so a total row is bold
            // throughout.
            var f = bold ? new Font("Tahoma",10,FontStyle.Bold) : Theme.FontInput;
            Controls.Add(MakeLabel(desc, C_DESC_X, y, C_DESC_W, 34, f, color, ContentAlignment.MiddleLeft));
            // Both value labels show a dash until Calculate replaces their text.
            var baseLbl = MakeLabel("—", C_BASE_X, y, C_BASE_W, 34, f, color, ContentAlignment.MiddleCenter);
            var taxLbl  = MakeLabel("—", C_TAX_X,  y, C_TAX_W,  34, f, color, ContentAlignment.MiddleCenter);
            Controls.Add(baseLbl); Controls.Add(taxLbl);
            // The caller stores these labels in fields; Calculate can only update the labels whose
            // references were kept.
            return (baseLbl, taxLbl);
        }

        // ── single-column row (exempt sales, no VAT) ──────────────
        private Label SingleRow(int y, string desc, Color color)
        {
            Controls.Add(MakeLabel(desc, C_DESC_X, y, C_DESC_W, 34, Theme.FontInput, color, ContentAlignment.MiddleLeft));
            var lbl = MakeLabel("—", C_TAX_X, y, C_BASE_W+C_TAX_W+4, 34, Theme.FontInput, color, ContentAlignment.MiddleCenter);
            Controls.Add(lbl);
            return lbl;
        }

        // ── net summary row ───────────────────────────────────────
        private Label SummaryRow(int y, string desc, Color color)
        {
            Controls.Add(MakeLabel(desc, C_DESC_X, y, C_DESC_W, 34, Theme.FontInput, color, ContentAlignment.MiddleLeft));
            // This label starts at the tax column and is 140 + 150 + 4 = 294 wide, so it covers
            // both numeric columns and ends at 306.
            var lbl = MakeLabel("—", C_TAX_X, y, C_TAX_W+C_BASE_W+4, 34, new Font("Tahoma",10.5f,FontStyle.Bold), color, ContentAlignment.MiddleCenter);
            Controls.Add(lbl);
            return lbl;
        }

        private static Label MakeLabel(string text, int x,int y,int w,int h, Font font, Color fore,
            ContentAlignment align=ContentAlignment.MiddleLeft)
        {
            // A transparent background lets the parent panel's color show behind the text.
            return new Label { Text=text, Font=font, ForeColor=fore, BackColor=Color.Transparent,
                               TextAlign=align, Bounds=new Rectangle(x,y,w,h) };
        }
    }
}
