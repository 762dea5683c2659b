/*
 * A small non-blocking popup shown over the bottom of its owner: green for success, red
 * otherwise. It closes itself after the given time, so the caller goes on at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CASHIR_C
{
    internal class Toast : Form
    {
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so its Tick handler can close the form
        /// directly.
        /// </summary>
        private readonly Timer _timer;

        private Toast(string message, bool success, int durationMs)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            RightToLeft = RightToLeft.Yes;
            BackColor = success ? Color.FromArgb(22, 163, 74) : Color.FromArgb(220, 38, 38);
            Size = new Size(420, 56);
            Controls.Add(new Label
            {
                Text = message, Dock = DockStyle.Fill, ForeColor = Color.White,
                Font = Theme.FontButton, TextAlign = ContentAlignment.MiddleCenter
            });
            // Timer rejects an interval of 0 or less, so it is raised to 1 ms. A duration of 0
            // therefore closes the toast almost at once.
            _timer = new Timer { Interval = Math.Max(1, durationMs) };
            _timer.Tick += (s, e) => Close();
        }

        /// <summary>
        /// The toast appears without taking focus from the window in use.
        /// </summary>
        protected override bool ShowWithoutActivation => true;

        /// <summary>
        /// The countdown starts once the toast is on screen, not when it is constructed.
        /// </summary>
        protected override void OnShown(EventArgs e) { base.OnShown(e); _timer.Start(); }

        protected override void OnFormClosed(FormClosedEventArgs e) { _timer.Dispose(); base.OnFormClosed(e); }

        public static void Show(Form owner, string message, bool success, int durationMs)
        {
            var t = new Toast(message, success, durationMs);
            // A null or hidden owner makes the toast unowned and places it against the primary
            // screen's working area instead.
            if (owner != null && owner.Visible)
            {
                Rectangle r = owner.Bounds;
                // The toast is centred horizontally and sits 70 pixels above the bottom edge. For
                // example, an owner at Left 100 with Width 1000 gives x = 100 + (1000 - 420) / 2 =
                // 390.
                t.Location = new Point(r.Left + (r.Width - t.Width) / 2, r.Bottom - t.Height - 70);
                t.Show(owner);
            }
            else
            {
                Rectangle r = Screen.PrimaryScreen.WorkingArea;
                t.Location = new Point(r.Left + (r.Width - t.Width) / 2, r.Bottom - t.Height - 70);
                t.Show();
            }
        }
    }
}
