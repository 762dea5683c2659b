/*
 * An on-screen keypad edits one NumericUpDown at a time: it builds the typed number as a string
 * and writes it into that field's inner text box. Attach hooks focus events so that the attached
 * field that last gained focus becomes the target. Each key press updates the _raw buffer and
 * copies it into the target. SwitchTarget keeps _raw in step with the current target by reloading
 * it from the field's value.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace CASHIR_C
{
    public class NumericKeypad : Panel
    {
        private NumericUpDown _target;
        /// <summary>
        /// Holds the text typed so far for the current target. "0" stands for empty, so the next
        /// digit replaces it instead of being appended.
        /// </summary>
        private string        _raw  = "0";
        /// <summary>
        /// Set when a shown field's text changes other than by a key here: typing in the field,
        /// its spin arrows or a transfer button.
        /// </summary>
        private bool          _edited;

        public static readonly int PanelWidth  = 206;
        public static readonly int PanelHeight = 280;

        /// <summary>
        /// Three 66-wide columns with two 4-unit gaps make exactly the 206-unit panel width, and
        /// five 52-high rows with gaps take 276 of the 280-unit height.
        /// </summary>
        private const int BW = 66, BH = 52, GAP = 4;

        public NumericKeypad()
        {
            Size      = new Size(PanelWidth, PanelHeight);
            BackColor = Color.FromArgb(15, 23, 42);
            Build();
        }

        // ── Attach to one or more NumericUpDown fields ────────────────────────
        public void Attach(params NumericUpDown[] fields)
        {
            // Both the field and its child text box are hooked, because focus can land on either
            // one. Null entries are skipped, but a null array itself would throw in the foreach.
            foreach (var f in fields)
            {
                if (f == null) continue;
                f.GotFocus += (s, e) => SwitchTarget(f);
                foreach (Control c in f.Controls)
                {
                    if (c is TextBox tb)
                    {
                        tb.GotFocus += (s, e) => SwitchTarget(f);
                        tb.TextChanged += (s, e) => { if (f.Visible && tb.Text != _raw) _edited = true; };
                    }
                }
            }
            // The first non-null field becomes the target straight away, so the keys work before
            // any field is focused.
            foreach (var f in fields) { if (f != null) { SwitchTarget(f); break; } }
        }

        private void SwitchTarget(NumericUpDown field)
        {
            // When focus returns to the current target, _raw is left as it is, so a half-typed
            // value such as "12." is not reset.
            if (_target == field) return;
            _target = field;
            double v = (double)field.Value;
            // Invariant culture keeps the decimal point as '.', which matches the keypad's '.'
            // key; a value of 12.50 loads as "12.5".
            _raw = v == 0 ? "0" : v.ToString(CultureInfo.InvariantCulture);
        }

        // ── Build UI ─────────────────────────────────────────────────────────
        private void Build()
        {
            string[][] rows =
            {
                new[] { "7", "8", "9" },
                new[] { "4", "5", "6" },
                new[] { "1", "2", "3" },
                new[] { "⌫", "0", "." }
            };
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < 3; c++)
                    MakeBtn(rows[r][c], c * (BW + GAP), r * (BH + GAP), BW, BH);

            // The clear key spans the full width on a fifth row.
            MakeBtn("C", 0, 4 * (BH + GAP), PanelWidth, BH);
        }

        private void MakeBtn(string key, int x, int y, int w, int h)
        {
            bool isClear = key == "C";
            bool isBack  = key == "⌫";
            var  btn     = new Button
            {
                Text        = key,
                Font        = new Font("Segoe UI", isClear ? 13 : isBack ? 14 : 17, FontStyle.Bold),
                ForeColor   = Color.White,
                BackColor   = isClear ? Color.FromArgb(153, 27,  27)
                            : isBack  ? Color.FromArgb(55,  65,  81)
                            :           Color.FromArgb(30,  58, 138),
                FlatStyle   = FlatStyle.Flat,
                Bounds      = new Rectangle(x, y, w, h),
                TabStop     = false,
                Cursor      = Cursors.Hand
            };
            btn.FlatAppearance.BorderColor = Color.FromArgb(15, 23, 42);
            btn.FlatAppearance.BorderSize  = 1;
            btn.FlatAppearance.MouseOverBackColor = isClear
                ? Color.FromArgb(185, 28, 28)
                : isBack
                ? Color.FromArgb(75, 85, 99)
                : Color.FromArgb(37, 99, 235);
            btn.Click += (s, e) => PressKey(key);
            Controls.Add(btn);
        }

        // ── Key logic ────────────────────────────────────────────────────────
        private void PressKey(string key)
        {
            if (_target == null) return;
            var tb = GetInnerTb(_target);
            if (tb == null) return;
            if (_edited)
            {
                // The buffer goes on from the field's value, unless only its shown form changed
                // ("12." shown as "12.00").
                double v = (double)_target.Value;
                _edited = false;
                if (v != double.Parse(_raw, CultureInfo.InvariantCulture))
                    _raw = v == 0 ? "0" : v.ToString(CultureInfo.InvariantCulture);
            }

            switch (key)
            {
                case "C":
                    _raw = "0";
                    break;
                case "⌫":
                    // Backspace on a single character falls back to "0": "75" becomes "7", and "7"
                    // becomes "0".
                    _raw = _raw.Length > 1 ? _raw.Substring(0, _raw.Length - 1) : "0";
                    break;
                case ".":
                    // Only one decimal point is accepted. Pressing '.' on "0" gives "0.", and a
                    // following 5 gives "0.5", because only an exact "0" is replaced.
                    if (!_raw.Contains(".")) _raw += ".";
                    break;
                default:
                    _raw = _raw == "0" ? key : _raw + key;
                    break;
            }

            // The caret is moved to the end so that typing on a physical keyboard keeps appending.
            // The box reads its text in the current culture, so '.' goes in as its decimal sign.
            tb.Text = _raw.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            tb.SelectionStart  = tb.Text.Length;
            tb.SelectionLength = 0;
        }

        /// <summary>
        /// Returns the first child that is a TextBox, or null, in which case PressKey does nothing.
        /// </summary>
        private static TextBox GetInnerTb(NumericUpDown num)
        {
            foreach (Control c in num.Controls)
                if (c is TextBox tb) return tb;
            return null;
        }
    }
}
