/*
 * Drives EmployeesForm and PermissionsForm by setting their private controls and invoking their
 * handlers by reflection, then checks the result through Database and Session. It covers adding
 * and then editing an employee, and saving group and per-employee permissions that show at the
 * next sign-in. It also covers the administrator row that ListEmployees returns with an id of zero
 * or below, which is why other queries here filter on Id > 0.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CASHIR_C.Tests
{
    public class EmployeesTests : TestDb
    {
        [Fact]
        public void AddingAnEmployeeThroughTheForm_ShowsInGridAndGroupTile_AndHeCanLogIn()
        {
            using var f = new EmployeesForm();
            Make.Click(f, "BtnNew_Click");
            Make.Get<TextBox>(f, "txtName").Text = "سالم";
            Make.Get<TextBox>(f, "txtPassword").Text = "1234";
            Make.Get<ComboBox>(f, "cboGroup").SelectedItem = "الكاشير";
            Make.Click(f, "BtnSave_Click");

            var grid = Make.Get<DataGridView>(f, "grid");
            Assert.Contains(grid.Rows.Cast<DataGridViewRow>(), r => ((Employee)r.DataBoundItem).Name == "سالم");
            // statGroup holds one count label per entry of Employee.Groups, so the cashier group's
            // label is found by that group's index.
            Assert.Equal("1", Make.Get<Label[]>(f, "statGroup")[Array.IndexOf(Employee.Groups, "الكاشير")].Text);

            // The password typed into the form is the one that signs him in.
            Assert.True(Database.AuthenticateEmployee("سالم", "1234", out var e));
            Assert.Equal("الكاشير", e.GroupName);

            // A row clicked while adding leaves the new employee as typed.
            Make.Click(f, "BtnNew_Click");
            Make.Get<TextBox>(f, "txtName").Text = "ناصر";
            // Setting CurrentCell stands in for the user clicking the first employee's row.
            grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => ((Employee)r.DataBoundItem).Name == "سالم").Cells["Name"];
            Make.Click(f, "BtnSave_Click");
            // Id > 0 leaves out the administrator row; two names prove the click did not turn the
            // add into an edit of the first employee.
            Assert.Equal(new[] { "سالم", "ناصر" }, Database.ListEmployees().Where(x => x.Id > 0).Select(x => x.Name).OrderBy(n => n));
        }

        [Fact]
        public void EditRightAfterSave_UpdatesTheHighlightedEmployee()
        {
            using var f = new EmployeesForm();
            f.Show();
            Make.Click(f, "BtnNew_Click");
            Make.Get<TextBox>(f, "txtName").Text = "Adam Nour";
            Make.Get<ComboBox>(f, "cboGroup").SelectedItem = "الإدارة";
            Make.Click(f, "BtnSave_Click");

            // The reload highlights Adam, who sorts before Administrator; Edit takes that row up.
            var id = Assert.Single(Database.ListEmployees(), x => x.Id > 0).Id;
            Assert.Equal(id, ((Employee)Make.Get<DataGridView>(f, "grid").CurrentRow.DataBoundItem).Id);
            Make.Click(f, "BtnEdit_Click");
            Make.Get<TextBox>(f, "txtName").Text = "Adam Nour Saleh";
            Make.Click(f, "BtnSave_Click");

            var em = Assert.Single(Database.ListEmployees(), x => x.Id > 0);
            // The edit kept the same id and group and changed only the name.
            Assert.Equal((id, "Adam Nour Saleh", "الإدارة"), (em.Id, em.Name, em.GroupName));
        }

        [Fact]
        public void PermissionsFormSaves_ReachSessionCanAtNextLogin()
        {
            var emp = new Employee { Name = "سالم", Password = "1234", GroupName = "الكاشير" };
            Database.SaveEmployee(emp);
            // Finds a permission's row by its key in Perm.All; the same index serves both the
            // check-box grid and the combo array.
            int Row(string key) => Array.FindIndex(Perm.All, p => p.Item1 == key);

            using (var f = new PermissionsForm(emp.Id))
            {
                // OnLoad normally runs when a form is shown; this form is never shown, so it is
                // called directly before its controls are used.
                Make.Call(f, "OnLoad", EventArgs.Empty);
                // _groupChecks is indexed by permission row and by group column, in
                // Employee.Groups order.
                Make.Get<CheckBox[,]>(f, "_groupChecks")[Row("reports"), Array.IndexOf(Employee.Groups, "الكاشير")].Checked = true;
                Make.Click(f, "BtnSaveGroups_Click");
                // _empCombos holds one choice per permission row for this employee alone.
                Make.Get<ComboBox[]>(f, "_empCombos")[Row("sales")].SelectedIndex = 2;   // سحب الصلاحية
                Make.Click(f, "BtnSaveEmployee_Click");
            }

            Assert.True(Database.AuthenticateEmployee("سالم", "1234", out var e));
            Session.SignIn(e);
            // Reports comes from the cashier group's new check, sales is withdrawn for this
            // employee alone, and invoices, touched by neither save, stays allowed.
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
            // The administrator row is listed with an id of zero or below, apart from the saved
            // employee's own positive id.
            Assert.True(list.Single(e => e.Name == "Administrator").Id <= 0);
            Assert.Single(list, e => e.Id == emp.Id);
        }
    }
}
