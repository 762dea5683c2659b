/*
 * Builds a modal payment dialog that splits an invoice total across up to four amount boxes, one
 * for each payment method enabled in the business settings. The constructor builds the layout,
 * pre-fills the default method with the whole total, then refreshes the summary. Any edit to a box
 * runs RefreshTotals, which copies the typed amounts into the public Paid fields and updates the
 * paid-sum and balance labels. On confirm, BtnConfirm_Click books any shortfall as credit and
 * picks PrimaryMethod. The caller reads the public fields once the dialog closes with
 * DialogResult.OK. The _suppressEvents flag stops bulk value changes from triggering a refresh for
 * each single change.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace CASHIR_C
{
    public class PaymentDialog : Form
    {
        /// <summary>
        /// These hold the per-method amounts. RefreshTotals overwrites them from the boxes on every
        /// edit, and BtnConfirm_Click may add to PaidCredit afterwards, so they only hold their
        /// final values after an OK result.
        /// </summary>
        public double PaidCash, PaidCard, PaidTransfer, PaidCredit;
        /// <summary>
        /// This total includes credit, and for an overpayment it includes the change. For example,
        /// 120 cash against a total of 100 gives 120.
        /// </summary>
        public double TotalPaid => PaidCash + PaidCard + PaidTransfer + PaidCredit;
        /// <summary>
        /// Stays at the cash value unless BtnConfirm_Click sets it before closing with OK.
        /// </summary>
        public string PrimaryMethod = "نقدي";

        private readonly double _totalDue;
        private readonly BusinessSettings _biz;

        // ─── عناصر التحكم ────────────────────────────────────────────
        private Label lblTotalText, lblTotal;
        private Label lblSumText, lblSum, lblChangeText, lblChange;
        /// <summary>
        /// A box stays null when its method is disabled, so every use of these fields is
        /// null-guarded or goes through ReadNum.
        /// </summary>
        private NumericUpDown  numCash, numCard, numTransfer, numCredit;
        private Label lblCash, lblCard, lblTransfer, lblCredit;
        private Button btnConfirm, btnCancel;

        // منع التحديث المتكرر الناجم عن transfer/reset
        private bool _suppressEvents;

        /// <summary>
        /// The order matters. ForceRtl must run after BuildUi so it reaches every control,
        /// including the buttons MakeRow adds. DistributeDefault fills a box with events
        /// suppressed, so the explicit RefreshTotals call is what first updates the Paid fields and
        /// labels.
        /// </summary>
        public PaymentDialog(double totalDue, BusinessSettings biz)
        {
            _totalDue = totalDue;
            _biz      = biz;

            Icon          = Theme.LoadAppIcon();
            this.Text     = "تأكيد الدفع";
            this.ClientSize      = new Size(820, 500);
            this.StartPosition   = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox     = this.MinimizeBox = false;
            this.BackColor       = Theme.WindowBg;
            this.Font            = Theme.FontInput;
            this.RightToLeft     = RightToLeft.Yes;
            this.RightToLeftLayout = true;

            // ─── البناء أولاً ثم ForceRtl ثم قيمة switch الأولية ──
            BuildUi();
            ForceRtl(this);
            DistributeDefault();
            RefreshTotals();
        }

        // ════════════ البناء ════════════
        private void BuildUi()
        {
            // ═══ الإجمالي الكبير في الأعلى (يمين النافذة) ═══
            lblTotalText = new Label
            {
                Text     = "الإجمالي:",
                Font     = new Font("Tahoma", 11, FontStyle.Bold),
                ForeColor = Theme.TextFg, BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleLeft,
                Bounds    = new Rectangle(234, 16, 200, 30)
            };
            lblTotal = new Label
            {
                Text      = _totalDue.ToString("0.00"),
                Font      = new Font("Tahoma", 18, FontStyle.Bold),
                ForeColor = Color.FromArgb(15, 118, 56),  // أخضر غامق للتأكيد
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(444, 12, 340, 40)
            };

            // Rows stack downward 48 pixels apart. A disabled method returns null and does not
            // advance y, so disabled rows leave no gap.
            int y = 70;
            int rowH = 48;
            (lblCash, numCash)       = MakeRow("نقدي",  y, _biz.PayCashEnabled,
                                                234, 200, 444, 240, 694, 90);
            if (numCash != null) { WireRealTime(numCash); y += rowH; }
            // النقدي والشبكة والتحويل قابلة للنقل، والآجل له زر "غير مسدد".
            (lblCard, numCard)       = MakeRow("شبكة",  y, _biz.PayCardEnabled,
                                                234, 200, 444, 240, 694, 90, true);
            if (numCard != null) { WireRealTime(numCard); y += rowH; }
            (lblTransfer, numTransfer)= MakeRow("تحويل", y, _biz.PayTransferEnabled,
                                                234, 200, 444, 240, 694, 90, true);
            if (numTransfer != null) { WireRealTime(numTransfer); y += rowH; }
            // الآجل: لا يحتاج نقل، فقط يدخل المبلغ المتبقي
            (lblCredit, numCredit)   = MakeRow("آجل",   y, _biz.PayCreditEnabled,
                                                234, 200, 444, 240, 694, 90, false);
            if (numCredit != null) { WireRealTime(numCredit); y += rowH; }

            // Extra 12-pixel gap between the payment rows and the summary labels.
            y += 12;
            lblSumText = new Label { Text = "مجموع المدفوع:", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent,
                                      TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(234, y + 2, 200, 28) };
            lblSum = new Label { Text = "0.00", Font = new Font("Tahoma", 13, FontStyle.Bold),
                                  ForeColor = Theme.TextFg, BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle,
                                  TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(444, y, 340, 32) };
            y += 40;
            lblChangeText = new Label { Text = "المتبقي:", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent,
                                        TextAlign = ContentAlignment.MiddleLeft, Bounds = new Rectangle(234, y + 2, 200, 28) };
            lblChange = new Label { Text = "0.00", Font = new Font("Tahoma", 13, FontStyle.Bold),
                                     ForeColor = Color.FromArgb(180, 30, 30), BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle,
                                     TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(444, y, 340, 32) };

            // The buttons sit 52 pixels below the balance row. With all four methods enabled: y =
            // 70 + 4*48 = 262, plus 12 is 274, plus 40 is 314, so btnY is 366.
            int btnY = y + 52;
            const int M = 14;
            // زر "تأكيد الدفع" على اليمين، "إلغاء" بجانبه إلى اليسار (في RTL الأول = يمين)
            int confirmX = ClientSize.Width - M - 220;  // يمين
            // With a client width of 820: confirmX = 820 - 14 - 220 = 586, and cancelX = 586 - 12
            // - 180 = 394, which leaves a 12-pixel gap between the buttons.
            int cancelX  = confirmX - 12 - 180;          // يسار
            btnConfirm = new Button { Text = "تأكيد الدفع", Bounds = new Rectangle(confirmX, btnY, 220, 44) };
            Theme.StyleSaveButton(btnConfirm, "save.png");
            btnConfirm.Click += BtnConfirm_Click;
            btnCancel = new Button { Text = "إلغاء", Bounds = new Rectangle(cancelX, btnY, 180, 44), DialogResult = DialogResult.Cancel };
            Theme.StyleCancelButton(btnCancel, "delete.png");

            // The height is reset to fit the rows actually shown. With all four rows this gives
            // 366 + 44 + 14 = 424, so fewer enabled methods make a shorter dialog.
            ClientSize = new Size(ClientSize.Width, btnY + 44 + 14);

            // تسلسل الإضافة: TabIndex يستقي من هذا الترتيب
            Controls.Add(lblTotalText); Controls.Add(lblTotal);
            // The row buttons were already added inside MakeRow, so they come before these labels
            // and boxes in Controls. They have TabStop off, so they do not affect keyboard order.
            if (lblCash != null) Controls.Add(lblCash);
            if (numCash != null) Controls.Add(numCash);
            if (lblCard != null) Controls.Add(lblCard);
            if (numCard != null) Controls.Add(numCard);
            if (lblTransfer != null) Controls.Add(lblTransfer);
            if (numTransfer != null) Controls.Add(numTransfer);
            if (lblCredit != null) Controls.Add(lblCredit);
            if (numCredit != null) Controls.Add(numCredit);
            Controls.Add(lblSumText); Controls.Add(lblSum);
            Controls.Add(lblChangeText); Controls.Add(lblChange);
            Controls.Add(btnConfirm); Controls.Add(btnCancel);
            // Enter triggers the confirm logic and Escape closes the dialog with
            // DialogResult.Cancel.
            AcceptButton = btnConfirm;
            CancelButton = btnCancel;

            // ═══ لوحة أرقام عائمة لكل حقل مالي (بدون لمس) ═══
            var keypad = new NumericKeypad { Location = new Point(10, 60) };
            // All four fields are passed, including any left null for disabled methods.
            keypad.Attach(numCash, numCard, numTransfer, numCredit);
            Controls.Add(keypad);
        }

        /// <summary>صف وسيلة دفع قابل للنقل: [تسمية] [حقل المبلغ] [زر نقل المبلغ].</summary>
        private (Label lbl, NumericUpDown num) MakeRow(string name, int y, bool enabled,
                                                       int lblX, int lblW, int fldX, int fldW,
                                                       int btnX, int btnW, bool allowTransfer = true)
        {
            // A disabled method gets neither controls nor a button, and the caller skips wiring
            // and layout advance for it.
            if (!enabled) return (null, null);
            var lbl = new Label
            {
                Text = name + ":", Font = Theme.FontLabel, ForeColor = Theme.TextFg, BackColor = Color.Transparent,
                TextAlign = ContentAlignment.MiddleLeft,
                Bounds = new Rectangle(lblX, y + 4, lblW, 28)
            };
            var num = new NumericUpDown
            {
                Font = new Font("Tahoma", 13, FontStyle.Bold), BackColor = Theme.FieldFill, ForeColor = Theme.TextFg,
                BorderStyle = BorderStyle.FixedSingle, Minimum = 0, Maximum = 9999999, DecimalPlaces = 2,
                Bounds = new Rectangle(fldX, y, fldW, 32)
            };

            // Both branches wire the same MoveAllTo call. They differ only in caption, font and
            // colours: the red "unpaid" look marks the credit row.
            if (allowTransfer)
            {
                // زر "نقل المبلغ": يُنقل المبلغ الإجمالي كله إلى هذه الخانة،
                // وتصبح باقي الخانات 0.
                var btn = new Button
                {
                    Text      = "نقل المبلغ",
                    Font      = Theme.FontHint,
                    BackColor = Color.FromArgb(229, 231, 235), ForeColor = Theme.TextFg,
                    FlatStyle = FlatStyle.Flat,
                    Bounds    = new Rectangle(btnX, y, btnW, 32),
                    Cursor    = Cursors.Hand,
                    TabStop   = false
                };
                btn.FlatAppearance.BorderColor = Color.FromArgb(156, 163, 175);
                btn.FlatAppearance.BorderSize  = 1;
                btn.FlatAppearance.MouseOverBackColor = Color.FromArgb(209, 213, 219);
                // The lambda captures this row's box, so each button fills its own field.
                btn.Click += (s, e) => MoveAllTo(num);
                Controls.Add(btn);
            }
            else
            {
                // زر "غير مسدد": للوسائل التي لا تقبل النقل (مثل الآجل) — يضع المبلغ الإجمالي
                // كله في هذه الخانة فتُسجَّل الفاتورة بالكامل كدين على الزبون.
                var btn = new Button
                {
                    Text      = "غير مسدد",
                    Font      = Theme.FontLabel,
                    BackColor = Color.FromArgb(254, 226, 226), ForeColor = Color.FromArgb(153, 27, 27),
                    FlatStyle = FlatStyle.Flat,
                    Bounds    = new Rectangle(btnX, y, btnW, 32),
                    Cursor    = Cursors.Hand,
                    TabStop   = false
                };
                btn.FlatAppearance.BorderColor = Color.FromArgb(220, 38, 38);
                btn.FlatAppearance.BorderSize  = 1;
                btn.FlatAppearance.MouseOverBackColor = Color.FromArgb(252, 165, 165);
                btn.Click += (s, e) => MoveAllTo(num);
                Controls.Add(btn);
            }
            return (lbl, num);
        }

        /// <summary>ينقل المبلغ الإجمالي إلى حقل واحد ويصفّر الباقين.</summary>
        private void MoveAllTo(NumericUpDown target)
        {
            // Suppression stops the zeroing assignments below from each running RefreshTotals
            // through ValueChanged. The single refresh runs after the finally block has cleared
            // the flag.
            _suppressEvents = true;
            try
            {
                if (numCash     != null) numCash.Value     = 0;
                if (numCard     != null) numCard.Value     = 0;
                if (numTransfer != null) numTransfer.Value = 0;
                if (numCredit   != null) numCredit.Value   = 0;
                // A negative total is clamped to 0 before the conversion to decimal, since the box
                // Minimum is 0.
                target.Value = (decimal)Math.Max(0, _totalDue);
            }
            finally { _suppressEvents = false; }
            RefreshTotals();
        }

        private void DistributeDefault()
        {
            _suppressEvents = true;
            try
            {
                // Only cash, card and transfer can be the default. Any other setting value, credit
                // included, maps to null here.
                NumericUpDown fallback = _biz.DefaultPayMethod switch
                {
                    "نقدي"  => numCash,
                    "شبكة"  => numCard,
                    "تحويل" => numTransfer,
                    _       => null
                };
                // If the configured default is disabled or unknown, the first enabled box among
                // cash, card and transfer takes the total. Credit is never pre-filled, and if none
                // of those three is enabled every box stays at 0.
                fallback = fallback ?? numCash ?? numCard ?? numTransfer;
                if (fallback != null) fallback.Value = (decimal)Math.Max(0, _totalDue);
            }
            finally { _suppressEvents = false; }
        }

        /// <summary>يربط كل NumericUpDown بـ RefreshTotals فوريّاً عند أي تغيير
        /// (تعبئة من زر transfer أو كتابة يدوية).</summary>
        private void WireRealTime(NumericUpDown num)
        {
            // Both handlers check the same flag, so MoveAllTo and DistributeDefault can set values
            // without a refresh for every change.
            num.ValueChanged += (s, e) => { if (!_suppressEvents) RefreshTotals(); };
            // الـ TextBox داخل NumericUpDown يُبَث TextChanged أيضاً — نلتقطه كاحتياط
            // لتحديث المجاميع أثناء الكتابة قبل أن يتغير Value
            foreach (Control c in num.Controls)
                if (c is TextBox tb) tb.TextChanged += (s, e) => { if (!_suppressEvents) RefreshTotals(); };
        }

        // ════════════ قراءة المبالغ ════════════
        /// <summary>يقرأ نصّ الـ TextBox الداخلي بدلاً من num.Value لتفادي تقريب
        /// الـ NumericUpDown (DecimalPlaces=2 يقرّب Value لعدد منازل محدد).</summary>
        private static double ReadNum(NumericUpDown num)
        {
            // Parsing the inner TextBox text reflects typing before Value commits. It is read in the
            // current culture, as the box writes it, so "1,250.5" reads as 1250.5 and, where the
            // comma is the decimal sign, "1.250,5" does too.
            // NumberStyles.Any allows forms such as "(5)", which reads as -5 and is then clamped
            // to 0. Text that does not parse, such as an empty box, falls back to Value.
            if (num == null) return 0;
            foreach (Control c in num.Controls)
                if (c is TextBox tb && double.TryParse(tb.Text.Trim(),
                        NumberStyles.Any, CultureInfo.CurrentCulture, out double d))
                    return Math.Max(0, d);
            return Math.Max(0, (double)num.Value);
        }

        private void RefreshTotals()
        {
            // Each refresh replaces all four Paid fields from the boxes, so nothing earlier
            // survives. A credit added on confirm happens after the last refresh. Credit is held to
            // what the settled methods leave unpaid, so it never books debt on a paid total.
            PaidCash     = ReadNum(numCash);
            PaidCard     = ReadNum(numCard);
            PaidTransfer = ReadNum(numTransfer);
            PaidCredit   = ReadNum(numCredit);

            // "مجموع المدفوع" يشمل فقط الوسائل المسدَّدة (نقدي/شبكة/تحويل) — بدون الآجل.
            // Sums are rounded to cents: 11.62 + 11.61 would otherwise fall short of 23.23.
            double paidNow  = Math.Round(PaidCash + PaidCard + PaidTransfer, 2);
            PaidCredit      = Math.Min(PaidCredit, Math.Max(0, Math.Round(_totalDue - paidNow, 2)));
            // The shortfall test uses totalSum, which includes credit, while the change test below
            // uses only paidNow.
            double totalSum = Math.Round(paidNow + PaidCredit, 2);
            lblSum.Text = paidNow.ToString("0.00");

            // Worked cases for a total of 100. Cash 60 shows 40 still owed. Cash 120 shows change
            // of 20. Cash 70 plus credit 30 reaches the third branch and shows 30 on account. Cash
            // 60 plus credit 60 also lands in the third branch and shows the 40 held as credit.
            if (totalSum < _totalDue)
            {
                // المدفوع أقل من المطلوب: الفرق سيُسجَّل كآجل.
                double due = _totalDue - totalSum;
                lblChangeText.Text      = "متبقي عليه:";
                lblChange.Text          = due.ToString("0.00");
                lblChange.ForeColor     = Color.FromArgb(180, 30, 30);
            }
            else if (paidNow > _totalDue)
            {
                // الزائد من المسدَّد يُعتبر "الباقي" للإرجاع للعميل.
                lblChangeText.Text  = "الباقي للعميل:";
                // Change is measured against the settled amount only, so credit never produces
                // change.
                lblChange.Text      = (paidNow - _totalDue).ToString("0.00");
                lblChange.ForeColor = Color.FromArgb(15, 118, 56);
            }
            else if (PaidCredit > 0)
            {
                // جزء من الفاتورة مسجل كآجل، لا يوجد باقي للإعادة
                lblChangeText.Text  = "على الحساب (آجل):";
                lblChange.Text      = PaidCredit.ToString("0.00");
                lblChange.ForeColor = Color.FromArgb(180, 30, 30);
            }
            else
            {
                lblChangeText.Text  = "المتبقي:";
                lblChange.Text      = "0.00";
                lblChange.ForeColor = Color.FromArgb(15, 118, 56);
            }
        }

        /// <summary>
        /// This reads the Paid fields as left by the last RefreshTotals. It does not re-read the
        /// boxes.
        /// </summary>
        private void BtnConfirm_Click(object sender, EventArgs e)
        {
            double paidNow = Math.Round(PaidCash + PaidCard + PaidTransfer, 2);
            double total   = Math.Round(paidNow + PaidCredit, 2);
            // With nothing entered in any box, the question defaults to No (Button2). Yes books
            // the whole total as credit and closes immediately, skipping the largest-method choice
            // below.
            if (total <= 0)
            {
                if (MessageBox.Show(this,
                        $"لا يوجد مبلغ مدفوع.\nتسجيل الفاتورة كآجل غير مسدد ({_totalDue:0.00})؟",
                        "الدفع", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button2,
                        MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) != DialogResult.Yes) return;
                PaidCredit = _totalDue;
                PrimaryMethod = "آجل";
                // Setting DialogResult and then calling Close ends a modal ShowDialog with OK,
                // which the caller uses to know the Paid fields are final.
                DialogResult = DialogResult.OK; Close(); return;
            }
            if (total < _totalDue)
            {
                // The shortfall is added to any credit already entered. For example, a total of
                // 100 with cash 30 and card 20 gives a remainder of 50, so PaidCredit becomes 50.
                // Declining the prompt returns and keeps the dialog open.
                double remainder = _totalDue - total;
                if (MessageBox.Show(this,
                        $"المبلغ المخصص ({total:0.00}) أقل من المطلوب ({_totalDue:0.00}).\n" +
                        $"المتبقي: {remainder:0.00}\nسيُسجَّل الفرق كآجل، هل تريد المتابعة؟", "الدفع",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button2,
                        MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) != DialogResult.Yes) return;
                PaidCredit += remainder;
            }
            // طريقة الدفع الأساسية = الوسيلة الأكبر ضمن الحقول المدفوعة
            double maxVal = Math.Max(Math.Max(PaidCash, PaidCard), Math.Max(PaidTransfer, PaidCredit));
            PrimaryMethod = maxVal == PaidCash ? "نقدي"
                          : maxVal == PaidCard ? "شبكة"
                          : maxVal == PaidTransfer ? "تحويل" : "آجل";
            DialogResult = DialogResult.OK; Close();
        }

        // RTL لأي Label/Button يعلق داخل الحاوية (نفس النمط في MainForm)
        private static void ForceRtl(Control parent)
        {
            // Recursion also reaches nested children, such as the keypad's own controls and the
            // parts inside each NumericUpDown.
            foreach (Control c in parent.Controls)
            {
                c.RightToLeft = RightToLeft.Yes;
                if (c.HasChildren) ForceRtl(c);
            }
        }
    }
}
