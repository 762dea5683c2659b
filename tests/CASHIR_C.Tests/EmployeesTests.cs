using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CASHIR_C.Tests
{
    public class EmployeesTests : TestDb
    {
        private static T Field<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        private static void Call(object o, string name, params object[] args) =>
            o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);

        [Fact]
        public void AddingAnEmployeeThroughTheForm_ShowsInGridAndGroupTile_AndHeCanLogIn()
        {
            using var f = new EmployeesForm();
            Call(f, "BtnNew_Click", null, EventArgs.Empty);
            Field<TextBox>(f, "txtName").Text = "سالم";
            Field<TextBox>(f, "txtPassword").Text = "1234";
            Field<ComboBox>(f, "cboGroup").SelectedItem = "الكاشير";
            Call(f, "BtnSave_Click", null, EventArgs.Empty);

            var grid = Field<DataGridView>(f, "grid");
            Assert.Contains(grid.Rows.Cast<DataGridViewRow>(), r => ((Employee)r.DataBoundItem).Name == "سالم");
            Assert.Equal("1", Field<Label[]>(f, "statGroup")[Array.IndexOf(Employee.Groups, "الكاشير")].Text);

            Assert.True(Database.AuthenticateEmployee("سالم", "1234", out var e));
            Assert.Equal("الكاشير", e.GroupName);

            // A row clicked while adding leaves the new employee as typed.
            Call(f, "BtnNew_Click", null, EventArgs.Empty);
            Field<TextBox>(f, "txtName").Text = "ناصر";
            grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => ((Employee)r.DataBoundItem).Name == "سالم").Cells["Name"];
            Call(f, "BtnSave_Click", null, EventArgs.Empty);
            Assert.Equal(new[] { "سالم", "ناصر" }, Database.ListEmployees().Where(x => x.Id > 0).Select(x => x.Name).OrderBy(n => n));
        }

        [Fact]
        public void EditRightAfterSave_UpdatesTheHighlightedEmployee()
        {
            using var f = new EmployeesForm();
            f.Show();
            Call(f, "BtnNew_Click", null, EventArgs.Empty);
            Field<TextBox>(f, "txtName").Text = "Adam Nour";
            Field<ComboBox>(f, "cboGroup").SelectedItem = "الإدارة";
            Call(f, "BtnSave_Click", null, EventArgs.Empty);

            // The reload highlights Adam, who sorts before Administrator; Edit takes that row up.
            var id = Assert.Single(Database.ListEmployees(), x => x.Id > 0).Id;
            Assert.Equal(id, ((Employee)Field<DataGridView>(f, "grid").CurrentRow.DataBoundItem).Id);
            Call(f, "BtnEdit_Click", null, EventArgs.Empty);
            Field<TextBox>(f, "txtName").Text = "Adam Nour Saleh";
            Call(f, "BtnSave_Click", null, EventArgs.Empty);

            var em = Assert.Single(Database.ListEmployees(), x => x.Id > 0);
            Assert.Equal((id, "Adam Nour Saleh", "الإدارة"), (em.Id, em.Name, em.GroupName));
        }

        [Fact]
        public void PermissionsFormSaves_ReachSessionCanAtNextLogin()
        {
            var emp = new Employee { Name = "سالم", Password = "1234", GroupName = "الكاشير" };
            Database.SaveEmployee(emp);
            int Row(string key) => Array.FindIndex(Perm.All, p => p.Item1 == key);

            using (var f = new PermissionsForm(emp.Id))
            {
                Call(f, "OnLoad", EventArgs.Empty);
                Field<CheckBox[,]>(f, "_groupChecks")[Row("reports"), Array.IndexOf(Employee.Groups, "الكاشير")].Checked = true;
                Call(f, "BtnSaveGroups_Click", null, EventArgs.Empty);
                Field<ComboBox[]>(f, "_empCombos")[Row("sales")].SelectedIndex = 2;   // سحب الصلاحية
                Call(f, "BtnSaveEmployee_Click", null, EventArgs.Empty);
            }

            Assert.True(Database.AuthenticateEmployee("سالم", "1234", out var e));
            Session.SignIn(e);
            Assert.True(Session.Can("reports"));
            Assert.False(Session.Can("sales"));
            Assert.True(Session.Can("invoices"));
        }

        [Fact]
        public void AdminRowFromListEmployees_HasNonPositiveId()
        {
            var emp = new Employee { Name = "سالم" };
            Database.SaveEmployee(emp);
            var list = Database.ListEmployees();
            Assert.True(list.Single(e => e.Name == "Administrator").Id <= 0);
            Assert.Single(list, e => e.Id == emp.Id);
        }
    }
}
