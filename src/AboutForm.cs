/*
 * A small fixed "about" dialog: the program's name, its version read from the assembly, and the
 * business name from the settings. MainForm shows it with ShowDialog; the close button (or Esc)
 * ends it.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace CASHIR_C
{
    public class AboutForm : Form
    {
        public AboutForm()
        {
            Icon = Theme.LoadAppIcon();
            Text = "حول البرنامج";
            ClientSize = new Size(420, 230);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            BackColor = Theme.WindowBg;
            Font = Theme.FontInput;
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;

            // Major.Minor.Build of the assembly, e.g. 1.0.0 for <Version>1.0.0</Version>.
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            string bizName = Database.LoadSettings().Name;

            var lblTitle = new Label
            {
                Text = "CASHIR-C", Font = new Font("Tahoma", 22F, FontStyle.Bold), ForeColor = Theme.SidebarTitleBg,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(10, 22, 400, 48)
            };
            var lblVersion = new Label
            {
                Text = "الإصدار: \u200E" + version, Font = Theme.FontInput, ForeColor = Theme.TextFg,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter, Bounds = new Rectangle(10, 86, 400, 26)
            };
            // Without a business name the line says it is not set yet.
            var lblBiz = new Label
            {
                Text = "النشاط: " + (string.IsNullOrWhiteSpace(bizName) ? "لم يُحدَّد بعد" : bizName), Font = Theme.FontInput, ForeColor = Theme.TextFg,
                BackColor = Color.Transparent, TextAlign = ContentAlignment.MiddleCenter, AutoEllipsis = true, Bounds = new Rectangle(10, 118, 400, 26)
            };
            var btnClose = new Button
            {
                Text = "✖ إغلاق", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(130, 170, 160, 40)
            };
            Theme.StyleNeutralButton(btnClose, "close.png");
            btnClose.Click += (s, e) => Close();

            Controls.AddRange(new Control[] { lblTitle, lblVersion, lblBiz, btnClose });
            AcceptButton = btnClose;
            CancelButton = btnClose;
        }
    }
}
