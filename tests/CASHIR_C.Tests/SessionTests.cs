using Xunit;

namespace CASHIR_C.Tests
{
    public class SessionTests : TestDb
    {
        [Fact]
        public void AdminMayDoEverything_EmployeeFollowsGroupAndOverrides_WrongPasswordRefused()
        {
            Assert.True(Database.AuthenticateUser("admin", "admin", out var admin));
            Session.SignIn(admin);
            foreach (var (key, _) in Perm.All) Assert.True(Session.Can(key), key);

            var emp = new Employee { Name = "سالم", Password = "1234", GroupName = "الكاشير" };
            Database.SaveEmployee(emp);
            Database.SaveEmployeePermOverrides(emp.Id, new System.Collections.Generic.Dictionary<string, bool>
                { ["invoices"] = false, ["reports"] = true });

            Assert.False(Database.AuthenticateUser("سالم", "1234", out _));
            Assert.True(Database.AuthenticateEmployee("سالم", "1234", out var e));
            Session.SignIn(e);
            Assert.True(Session.Can("sales"));
            Assert.False(Session.Can("invoices"));
            Assert.True(Session.Can("reports"));
            Assert.False(Session.Can("settings"));
            Assert.Equal(emp.Id, Session.UserId);

            Assert.False(Database.AuthenticateEmployee("سالم", "wrong", out _));
        }
    }
}
