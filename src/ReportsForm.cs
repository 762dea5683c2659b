/*
 * Builds the main reports page: a header, a scrollable tile area and a bottom bar with a close
 * button. BuildUi creates one tile per report through MakeTile and passes each tile a delegate
 * that opens that report's form as a modal dialog. MakeTile lays out the card and then walks its
 * control tree twice. The first pass routes every click inside the card to the tile's action. The
 * second pass makes hovering anywhere on the card tint the whole card. No state is shared between
 * tiles; each delegate captures only its own form type and the owner window.
 */
using System;
using System.Windows.Forms;

namespace CASHIR_C
{
    /// <summary>صفحة التقارير الرئيسية تفتح التقارير المختلفة.</summary>
    public class ReportsForm : Form
    {
        /// <summary>
        /// All window setup is done before BuildUi, so controls added there inherit the form's font
        /// and right-to-left settings.
        /// </summary>
        public ReportsForm()
        {
            Icon = Theme.LoadAppIcon();
            Text = "التقارير";
            ClientSize = new System.Drawing.Size(1100, 720);
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Theme.WindowBg;
            Font = Theme.FontInput;
            // RightToLeft together with RightToLeftLayout mirrors the whole form, so docked panels
            // and absolute coordinates are measured from the right edge.
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new System.Drawing.Size(900, 600);
            BuildUi();
        }

        /// <summary>
        /// Builds the three regions: header, tile grid and close bar. They are wired only through
        /// Controls and CancelButton.
        /// </summary>
        private void BuildUi()
        {
            Panel pnlHeader = new Panel
            {
                Dock = DockStyle.Top,
                Height = 70,
                BackColor = Theme.SidebarTitleBg,
                RightToLeft = RightToLeft.Yes,
            };
            Label title = new Label
            {
                Text = "📊  التقارير",
                Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Bold),
                ForeColor = System.Drawing.Color.White,
                BackColor = System.Drawing.Color.Transparent,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Dock = DockStyle.Fill,
            };
            pnlHeader.Controls.Add(title);

            Panel bottom = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 60,
                BackColor = Theme.SidebarBg,
                Padding = new Padding(10, 10, 10, 10),
                RightToLeft = RightToLeft.Yes,
            };
            Button btnClose = new Button
            {
                Text = "إغلاق",
                Bounds = new System.Drawing.Rectangle(10, 10, 180, 40),
                DialogResult = DialogResult.Cancel,
            };
            Theme.StyleNeutralButton(btnClose, "close.png");
            btnClose.Click += delegate { Close(); };
            bottom.Controls.Add(btnClose);

            // With RightToLeft set, a LeftToRight flow starts at the right edge, so the first tile
            // added appears top-right. WrapContents moves extra tiles to a new row, and AutoScroll
            // adds a scrollbar if the window is too small to show them all.
            FlowLayoutPanel gridPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                BackColor = Theme.WindowBg,
                AutoScroll = true,
                Padding = new Padding(24, 24, 24, 24),
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = true,
                RightToLeft = RightToLeft.Yes,
            };

            // بطاقات التقارير.
            gridPanel.Controls.Add(MakeTile(
                "🧾", "الإقفال اليومي",
                "دخول اليوم — المرتجع — المتبقي — العجز حسب الموظف",
                System.Drawing.Color.FromArgb(34, 197, 94),
                delegate { using (var f = new DailyClosingForm()) f.ShowDialog(this); }));

            // Each report form is created only when its tile is clicked and shown modally with
            // this page as owner. The using block disposes it once the dialog closes, so every
            // click opens a fresh instance.
            gridPanel.Controls.Add(MakeTile(
                "📈", "تقرير المبيعات",
                "إجمالي مبيعات الفترة، حسب الصنف والقسم",
                System.Drawing.Color.FromArgb(59, 130, 246),
                delegate { using (var f = new SalesReportForm()) f.ShowDialog(this); }));

            gridPanel.Controls.Add(MakeTile(
                "↩\uFE0F", "تقرير المرتجعات",
                "الفواتير المرتجعة وقيمة الأصناف المُعادة",
                System.Drawing.Color.FromArgb(245, 158, 11),
                delegate { using (var f = new ReturnsReportForm()) f.ShowDialog(this); }));

            gridPanel.Controls.Add(MakeTile(
                "🏷\uFE0F", "حركة الأصناف",
                "الأكثر مبيعاً، الراكد، المنتهي الكمية",
                System.Drawing.Color.FromArgb(168, 85, 247),
                delegate { using (var f = new ItemsMovementForm()) f.ShowDialog(this); }));

            gridPanel.Controls.Add(MakeTile(
                "👥", "تقرير العملاء",
                "أرصدة العملاء وعدد فواتيرهم",
                System.Drawing.Color.FromArgb(20, 184, 166),
                delegate { using (var f = new CustomerReportForm()) f.ShowDialog(this); }));

            gridPanel.Controls.Add(MakeTile(
                "💵", "الذمم والآجل",
                "كشف بالفواتير غير المسدّدة أو المسدّدة جزئياً",
                System.Drawing.Color.FromArgb(220, 38, 38),
                delegate { using (var f = new ReceivablesForm()) f.ShowDialog(this); }));

            gridPanel.Controls.Add(MakeTile(
                "🧾", "الإقرار الضريبي",
                "ضريبة المخرجات والمدخلات وصافي الضريبة المستحقة للهيئة",
                System.Drawing.Color.FromArgb(120, 53, 15),
                delegate { using (var f = new TaxDeclarationForm()) f.ShowDialog(this); }));

            // Docking is laid out from the last-added control backwards. The header and bottom bar
            // claim their edges first, and the Fill grid, added first, gets whatever space is
            // left.
            Controls.Add(gridPanel);
            Controls.Add(bottom);
            Controls.Add(pnlHeader);
            // Pressing Escape clicks btnClose, which closes the page.
            CancelButton = btnClose;
        }

        /// <summary>
        /// Returns a fixed-size card with a coloured strip, an icon, a title and a hint. Clicking
        /// anywhere on it runs onClick.
        /// </summary>
        private Panel MakeTile(string emoji, string title, string hint,
            System.Drawing.Color accent, Action onClick)
        {
            // Each tile takes 320 + 2×12 = 344 px of width including margins. At the default 1100
            // px width the grid has 1100 − 48 = 1052 px, so three tiles fit per row.
            Panel card = new Panel
            {
                Size = new System.Drawing.Size(320, 150),
                Margin = new Padding(12),
                BackColor = System.Drawing.Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                Cursor = Cursors.Hand,
            };
            Panel strip = new Panel
            {
                Dock = DockStyle.Left,
                Width = 6,
                BackColor = accent,
            };
            Label lblE = new Label
            {
                Text = emoji,
                Font = new System.Drawing.Font("Segoe UI Emoji", 28F, System.Drawing.FontStyle.Bold),
                ForeColor = accent,
                BackColor = System.Drawing.Color.Transparent,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Bounds = new System.Drawing.Rectangle(12, 10, 70, 70),
            };
            Label lblT = new Label
            {
                Text = title,
                Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold),
                ForeColor = Theme.TextFg,
                BackColor = System.Drawing.Color.Transparent,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Bounds = new System.Drawing.Rectangle(95, 18, 215, 30),
            };
            Label lblH = new Label
            {
                Text = hint,
                Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular),
                ForeColor = Theme.MutedText,
                BackColor = System.Drawing.Color.Transparent,
                TextAlign = System.Drawing.ContentAlignment.TopRight,
                Bounds = new System.Drawing.Rectangle(15, 55, 295, 80),
            };
            card.Controls.Add(strip);
            card.Controls.Add(lblE);
            card.Controls.Add(lblT);
            card.Controls.Add(lblH);

            // Both wiring passes run after all child labels are added, because they only reach the
            // controls present in card.Controls at that moment.
            WireClick(card, onClick);
            WireHover(card, card);
            return card;
        }

        /// <summary>
        /// Attaches onClick to c and, recursively, to every descendant. Without the recursion,
        /// clicks landing on the icon, title or hint labels would do nothing, since labels swallow
        /// their own clicks.
        /// </summary>
        private void WireClick(Control c, Action onClick)
        {
            c.Click += delegate { onClick(); };
            foreach (Control k in c.Controls) WireClick(k, onClick);
        }

        /// <summary>
        /// Hooks enter and leave on c and every descendant, but always tints the card passed in.
        /// Moving from the card onto a child label fires the card's leave and then the child's
        /// enter, so the highlight is set again.
        /// </summary>
        private void WireHover(Control c, Control card)
        {
            c.MouseEnter += delegate { ApplyHover(true, card); };
            c.MouseLeave += delegate { ApplyHover(false, card); };
            foreach (Control k in c.Controls) WireHover(k, card);
        }

        /// <summary>
        /// Toggles only the card's own background. The labels are transparent, so the tint shows
        /// through them, while the accent strip keeps its colour.
        /// </summary>
        private void ApplyHover(bool on, Control card)
        {
            card.BackColor = on ? System.Drawing.Color.FromArgb(245, 248, 252) : System.Drawing.Color.White;
        }
    }
}
