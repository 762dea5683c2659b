/*
 * Fills SettingsForm's private controls through F and runs its save handler by reflection. It then
 * reloads the settings from the database to check what was stored.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CASHIR_C.Tests
{
    public class SettingsTests : TestDb
    {
        /// <summary>
        /// Reads a private instance field of the form and casts it to T.
        /// </summary>
        private static T F<T>(Form f, string name) =>
            (T)f.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);

        [Fact]
        public void SaveWritesTheFields_DefaultPayFollowsTheEnabledMethods()
        {
            using (var form = new SettingsForm())
            {
                // Spaces are trimmed on save.
                F<TextBox>(form, "txtName").Text = " مقهى الورد ";
                F<TextBox>(form, "txtPhone").Text = "0551234567";
                // A CRLF line break is stored as a plain LF.
                F<TextBox>(form, "txtTerms").Text = "سطر 1\r\nسطر 2";
                F<CheckBox>(form, "chkTaxEnabled").Checked = false;
                F<CheckBox>(form, "chkRestaurantMode").Checked = true;
                F<CheckBox>(form, "chkPrintTwice").Checked = true;
                // The default was cash; switching cash off moves it to the first enabled method.
                F<CheckBox>(form, "chkPayCash").Checked = false;
                // With cash off, only the two other methods remain, in this order.
                Assert.Equal(new object[] { "شبكة", "آجل" }, F<ComboBox>(form, "cboDefaultPay").Items.Cast<object>());
                // The handler runs with a null sender, as no click took place.
                form.GetType().GetMethod("BtnSave_Click", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(form, new object[] { null, EventArgs.Empty });
            }

            // Settings are read back only after the form is disposed, so the values come from the
            // database.
            var s = Database.LoadSettings();
            Assert.Equal("مقهى الورد", s.Name);
            Assert.Equal("0551234567", s.Phone);
            Assert.Equal("سطر 1\nسطر 2", s.InvoiceTerms);
            Assert.False(s.TaxEnabled);
            Assert.True(s.RestaurantMode);
            Assert.True(s.PrintTwice);
            Assert.False(s.PayCashEnabled);
            Assert.Equal("شبكة", s.DefaultPayMethod);
        }
    }
}
