/*
 * Logs in through LoginForm's own handler, builds MainForm and checks what ApplyPermissions
 * enables for each user. One test signs in the built-in administrator; the other saves an employee
 * with a group and per-employee overrides. Session records the signed-in user, which the employee
 * test reads back.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace CASHIR_C.Tests
{
    public class SessionTests : TestDb
    {
        /// Logs in through LoginForm's own handler, then builds MainForm and applies its permissions.
        private static MainForm LogIn(string name, string password)
        {
            using (var login = new LoginForm())
            {
                Make.Get<TextBox>(login, "txtUser").Text = name;
                Make.Get<TextBox>(login, "txtPass").Text = password;
                Make.Click(login, "BtnLogin_Click");
                // A successful login closes the dialog with OK.
                Assert.Equal(DialogResult.OK, login.DialogResult);
            }
            var main = new MainForm();
            Make.Call(main, "ApplyPermissions");
            return main;
        }

        [Fact]
        public void Admin_SeesTheDashboardWithEveryButton_AndTheLicenceExpired()
        {
            // The business name saved here must reach the main window's label.
            Database.SaveSettings(new BusinessSettings { Name = "متجر الأمل", Phone = "0555" });
            using (var main = LogIn("admin", "admin"))
            {
                Assert.Equal("CASHIR-C — Administrator", main.Text);
                Assert.Equal("متجر الأمل", Make.Get<Label>(main, "lblBizName").Text);
                Assert.EndsWith("⛔ الترخيص منتهٍ", Make.Get<Label>(main, "lblHint").Text);
                // The administrator gets every sidebar button.
                foreach (var b in new[] { "btnSales", "btnInvoices", "btnProducts", "btnCustomers", "btnEmployees", "btnAccounting", "btnReports", "btnSettings" })
                    Assert.True(Make.Get<SidebarButton>(main, b).Enabled, b);
            }
        }

        [Fact]
        public void Employee_GetsHisGroupWithHisOverrides_WrongPasswordRefused()
        {
            var emp = new Employee { Name = "سالم", Password = "1234", GroupName = "الكاشير" };
            Database.SaveEmployee(emp);
            // The overrides turn one section off and one on, over the group's defaults.
            Database.SaveEmployeePermOverrides(emp.Id, new Dictionary<string, bool> { ["invoices"] = false, ["reports"] = true });

            using (var main = LogIn("سالم", "1234"))
            {
                // Session holds the employee's own Id.
                Assert.Equal(emp.Id, Session.UserId);
                Assert.True(Make.Get<SidebarButton>(main, "btnSales").Enabled);
                Assert.False(Make.Get<SidebarButton>(main, "btnInvoices").Enabled);
                Assert.True(Make.Get<SidebarButton>(main, "btnReports").Enabled);
                // Settings stays off, with no override to open it.
                Assert.False(Make.Get<SidebarButton>(main, "btnSettings").Enabled);
            }
            // A wrong pair is refused by both tables (LoginForm then shows LastError and stays open).
            Assert.False(Database.AuthenticateUser("سالم", "1234", out _));
            // The employee table refuses the wrong password.
            Assert.False(Database.AuthenticateEmployee("سالم", "wrong", out _));
        }
    }
}
