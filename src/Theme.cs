/*
 * Shared look of every window: colours, Tahoma fonts, the button and grid styles, locking an edit
 * group for browsing, and a small input box. The program ships no art, so LoadAppIcon returns a
 * blank placeholder and a button icon file that is not beside the program is simply skipped.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CASHIR_C
{
    /// <summary>
    /// Every member is static, so the fonts and colours are created once and shared by every window
    /// that reads them.
    /// </summary>
    internal static class Theme
    {
        // ── COLOURS ───────────────────────────────────────────────────────
        public static readonly Color WindowBg       = Color.FromArgb(245, 247, 250);
        public static readonly Color SidebarBg      = Color.FromArgb(226, 232, 240);
        public static readonly Color SidebarTitleBg = Color.FromArgb(30, 41, 59);
        public static readonly Color TextFg         = Color.FromArgb(30, 41, 59);
        public static readonly Color MutedText      = Color.FromArgb(100, 116, 139);
        public static readonly Color FieldFill      = Color.White;
        public static readonly Color ButtonBg       = Color.FromArgb(241, 245, 249);
        public static readonly Color Border         = Color.FromArgb(203, 213, 225);

        // ── FONTS ─────────────────────────────────────────────────────────
        public static readonly Font FontInput  = new Font("Tahoma", 11F, FontStyle.Regular);
        public static readonly Font FontLabel  = new Font("Tahoma", 10.5F, FontStyle.Bold);
        public static readonly Font FontButton = new Font("Tahoma", 11F, FontStyle.Bold);
        public static readonly Font FontTitle  = new Font("Tahoma", 16F, FontStyle.Bold);
        public static readonly Font FontHint   = new Font("Tahoma", 10F, FontStyle.Italic);

        /// <summary>
        /// Cached after the first successful call, so every window gets the same Icon instance.
        /// </summary>
        private static Icon _appIcon;

        /// A blank placeholder: the program ships no icon of its own.
        public static Icon LoadAppIcon()
        {
            // Any failure is swallowed and null is returned. Because _appIcon stays null, the next
            // call tries again.
            try
            {
                // The bitmap is needed only until GetHicon produces the icon handle, so the using
                // block disposes it straight away.
                if (_appIcon == null)
                    using (var bmp = new Bitmap(32, 32)) _appIcon = Icon.FromHandle(bmp.GetHicon());
                return _appIcon;
            }
            catch { return null; }
        }

        // ── BUTTONS ───────────────────────────────────────────────────────
        public static void StyleNewButton(Button b, string iconFile = null) =>
            StyleButton(b, Color.FromArgb(37, 99, 235), Color.White, iconFile);

        public static void StyleSaveButton(Button b, string iconFile = null) =>
            StyleButton(b, Color.FromArgb(22, 163, 74), Color.White, iconFile);

        public static void StyleCancelButton(Button b, string iconFile = null) =>
            StyleButton(b, Color.FromArgb(220, 38, 38), Color.White, iconFile);

        public static void StyleNeutralButton(Button b, string iconFile = null) =>
            StyleButton(b, ButtonBg, TextFg, iconFile);

        /// <summary>
        /// Sets the flat colours and the button font, then optionally adds a 20×20 image from the
        /// icons folder under the program's base directory. A null or empty name, a missing file or
        /// an unreadable image each leave the button with text only.
        /// </summary>
        private static void StyleButton(Button b, Color back, Color fore, string iconFile)
        {
            b.FlatStyle = FlatStyle.Flat;
            b.FlatAppearance.BorderColor = Border;
            b.FlatAppearance.BorderSize = 1;
            b.BackColor = back;
            b.ForeColor = fore;
            b.Font = FontButton;
            b.Cursor = Cursors.Hand;
            // While this stays true, the visual style paints the button and BackColor is not used.
            b.UseVisualStyleBackColor = false;
            if (string.IsNullOrEmpty(iconFile)) return;
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icons", iconFile);
            if (!File.Exists(path)) return;
            try
            {
                // The picture is copied into a new 20×20 Bitmap so the stream can be closed. An
                // Image from Image.FromStream needs its stream open for its whole lifetime, but
                // the copy does not.
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                using (var img = Image.FromStream(fs))
                    b.Image = new Bitmap(img, 20, 20);
                // This is reached only when the image loaded, so a failed load keeps the caption
                // where it was.
                b.TextImageRelation = TextImageRelation.ImageBeforeText;
            }
            catch { /* a broken icon file leaves the caption alone */ }
        }

        // ── GRID ──────────────────────────────────────────────────────────
        public static void StyleGrid(DataGridView g)
        {
            g.BackgroundColor = FieldFill;
            g.BorderStyle = BorderStyle.FixedSingle;
            g.GridColor = Border;
            g.Font = FontInput;
            // With header visual styles left on, the header back colour set below would not show.
            g.EnableHeadersVisualStyles = false;
            g.ColumnHeadersDefaultCellStyle.BackColor = SidebarBg;
            g.ColumnHeadersDefaultCellStyle.ForeColor = TextFg;
            g.ColumnHeadersDefaultCellStyle.Font = FontLabel;
            g.DefaultCellStyle.BackColor = FieldFill;
            g.DefaultCellStyle.ForeColor = TextFg;
            g.DefaultCellStyle.SelectionBackColor = Color.FromArgb(191, 219, 254);
            g.DefaultCellStyle.SelectionForeColor = TextFg;
            g.AlternatingRowsDefaultCellStyle.BackColor = Color.FromArgb(248, 250, 252);
            g.RowHeadersVisible = false;
        }

        /// locked = true makes the group's input controls read-only (text boxes) or disabled (the
        /// rest) for browsing; false makes them editable again. Labels are left alone.
        public static void LockControls(Control container, bool locked)
        {
            // Only direct children are visited here. Any control type not named below is searched
            // for its own children by the default branch.
            foreach (Control c in container.Controls)
            {
                switch (c)
                {
                    // Label is matched first, so labels are neither changed nor searched as
                    // containers.
                    case Label _: break;
                    // Text boxes, including multi-line and rich text boxes, stay enabled and only
                    // become read-only, so their text can still be selected. The background
                    // switches to the window colour while they are locked.
                    case TextBoxBase t: t.ReadOnly = locked; t.BackColor = locked ? WindowBg : FieldFill; break;
                    // CheckBox and RadioButton need cases of their own because they derive from
                    // ButtonBase, not Button. Buttons inside the container are disabled along with
                    // the rest.
                    case ComboBox _: case NumericUpDown _: case DateTimePicker _:
                    case CheckBox _: case RadioButton _: case Button _:
                        c.Enabled = !locked; break;
                    // For example, a DataGridView or a panel is not disabled itself; only its
                    // child controls are locked or unlocked.
                    default: LockControls(c, locked); break;
                }
            }
        }

        // ── INPUT BOX ─────────────────────────────────────────────────────
        /// A small modal box with the prompt and one text box; returns the text, or null on Cancel.
        public static string ShowInputDialog(IWin32Window owner, string prompt, string title, string defaultValue)
        {
            // The using block disposes the dialog when the method returns, after txt.Text has been
            // read.
            using (var f = new Form
            {
                Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent,
                MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, ClientSize = new Size(420, 170),
                BackColor = WindowBg, Font = FontInput, RightToLeft = RightToLeft.Yes, RightToLeftLayout = true
            })
            {
                var lbl = new Label { Text = prompt, Font = FontLabel, ForeColor = TextFg, Bounds = new Rectangle(12, 10, 396, 56) };
                var txt = new TextBox { Text = defaultValue ?? "", Font = FontInput, BackColor = FieldFill, Bounds = new Rectangle(12, 72, 396, 28) };
                var ok = new Button { Text = "موافق", DialogResult = DialogResult.OK, Bounds = new Rectangle(12, 118, 120, 38) };
                var cancel = new Button { Text = "إلغاء", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(142, 118, 120, 38) };
                StyleSaveButton(ok); StyleNeutralButton(cancel);
                f.Controls.AddRange(new Control[] { lbl, txt, ok, cancel });
                // These let Enter and Escape act as OK and Cancel. The buttons' DialogResult
                // values are what close the modal form.
                f.AcceptButton = ok; f.CancelButton = cancel;
                // OK with an empty box returns "", not null, so callers can tell an empty entry
                // apart from Cancel.
                return f.ShowDialog(owner) == DialogResult.OK ? txt.Text : null;
            }
        }
    }
}
