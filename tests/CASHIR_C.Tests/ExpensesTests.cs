/*
 * Takes ExpensesForm through adding an expense, editing it twice and adding a second. It drives
 * the form's private controls and handlers by reflection and checks the stored rows and the
 * month-total label after saving. A row selected while adding must not turn the save into an edit.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CASHIR_C.Tests
{
    public class ExpensesTests : TestDb
    {
        [Fact]
        public void Expense_AddThenEditThroughTheForm_KeepsOneRowAndTheMonthTotal()
        {
            using var f = new ExpensesForm();
            f.Show();
            var grid = Make.Get<DataGridView>(f, "grid");
            var amount = Make.Get<NumericUpDown>(f, "numAmount");

            Make.Click(f, "BtnNew_Click");
            Make.Get<ComboBox>(f, "cboCategory").SelectedItem = "كهرباء";
            Make.Get<TextBox>(f, "txtDesc").Text = "فاتورة الكهرباء";
            amount.Value = 120.5m;
            Make.Click(f, "BtnSave_Click");

            grid.CurrentCell = grid.Rows[0].Cells["Amount"];
            Make.Click(f, "BtnEdit_Click");
            amount.Value = 150;
            Make.Click(f, "BtnSave_Click");

            // The edit updated the row in place, so there is still one expense, now 150.
            var e = Assert.Single(Database.ListExpenses());
            Assert.Equal(("كهرباء", "فاتورة الكهرباء", 150.0), (e.Category, e.Description, e.Amount));
            // The date is today's, stored as invariant yyyy-MM-dd text.
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), e.Date);
            // The month total shows the single expense with two decimals.
            Assert.Equal("150.00", Make.Get<Label>(f, "lblMonthTotal").Text);

            // The save's reload leaves the row highlighted and the form blank; Edit takes that row up.
            Make.Click(f, "BtnEdit_Click");
            amount.Value = 90;
            Make.Click(f, "BtnSave_Click");
            Assert.Equal(90.0, Assert.Single(Database.ListExpenses()).Amount);

            // A row clicked while adding leaves the new expense as typed.
            Make.Click(f, "BtnNew_Click");
            amount.Value = 500;
            grid.CurrentCell = grid.Rows[0].Cells["Description"];
            Make.Click(f, "BtnSave_Click");
            // Two rows prove the clicked row was not overwritten by the new amount.
            Assert.Equal(new[] { 90.0, 500.0 }, Database.ListExpenses().Select(x => x.Amount).OrderBy(a => a));
        }
    }
}
