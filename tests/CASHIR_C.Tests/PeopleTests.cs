/*
 * Drives CustomersForm and SuppliersForm through add, edit and re-edit by reflection on their
 * private controls and handlers, then checks the stored rows and stat labels. Names are trimmed on
 * save, and a row clicked while adding leaves the new record as typed. After a save, Edit loads
 * the highlighted row.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CASHIR_C.Tests
{
    public class PeopleTests : TestDb
    {
        [Fact]
        public void Customer_AddThenEditThroughTheForm_KeepsOneNewRow()
        {
            using var f = new CustomersForm();
            f.Show();
            var grid = Make.Get<DataGridView>(f, "grid");
            var phone = Make.Get<TextBox>(f, "txtPhone");
            var name = Make.Get<TextBox>(f, "txtName");

            Make.Click(f, "BtnNew_Click");
            name.Text = " سعيد ";
            phone.Text = "0555";
            Make.Click(f, "BtnSave_Click");

            // A row clicked while adding leaves the new customer as typed.
            Make.Click(f, "BtnNew_Click");
            name.Text = "ناصر";
            // Customer 1 is the seeded walk-in customer, and setting CurrentCell stands in for a
            // user clicking its row.
            grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => ((Customer)r.DataBoundItem).Id == 1).Cells["Name"];
            Make.Click(f, "BtnSave_Click");

            // The name is found without its spaces, so saving trimmed it.
            var row = grid.Rows.Cast<DataGridViewRow>().Single(r => ((Customer)r.DataBoundItem).Name == "سعيد");
            grid.CurrentCell = row.Cells["Name"];
            Make.Click(f, "BtnEdit_Click");
            phone.Text = "0566";
            Make.Click(f, "BtnSave_Click");

            // The walk-in, سعيد and ناصر make three; the phone edit added no row.
            Assert.Equal(3, Database.ListCustomers().Count);   // with the seeded walk-in customer
            Assert.Equal("0566", Database.ListCustomers().Single(c => c.Name == "سعيد").Phone);
            Assert.Contains(Database.ListCustomers(), c => c.Name == "ناصر");

            // After the reload, Edit takes the highlighted first row into the fields.
            Make.Click(f, "BtnEdit_Click");
            Assert.Equal(((Customer)grid.CurrentRow.DataBoundItem).Name, name.Text);
        }

        [Fact]
        public void Supplier_AddWithTaxNumber_ThenEditWithoutIt_KeepsOneRow()
        {
            using var f = new SuppliersForm();
            f.Show();
            var grid = Make.Get<DataGridView>(f, "grid");
            var hasTax = Make.Get<CheckBox>(f, "chkHasTax");

            Make.Click(f, "BtnNew_Click");
            Make.Get<TextBox>(f, "txtName").Text = " مورد الشرق ";
            hasTax.Checked = true;
            Make.Get<TextBox>(f, "txtTax").Text = "300123";
            Make.Click(f, "BtnSave_Click");
            var s = Assert.Single(Database.ListSuppliers());
            Assert.Equal(("مورد الشرق", "300123"), (s.Name, s.TaxNumber));
            // statHasTax counts the suppliers that have a tax number.
            Assert.Equal("1", Make.Get<Label>(f, "statHasTax").Text);

            grid.CurrentCell = grid.Rows[0].Cells["Name"];
            Make.Click(f, "BtnEdit_Click");
            hasTax.Checked = false;
            // Unchecking the box saves an empty tax number, though the text box still holds
            // 300123.
            Make.Click(f, "BtnSave_Click");
            s = Assert.Single(Database.ListSuppliers());
            Assert.Equal("", s.TaxNumber);
            // The same supplier now counts under no tax.
            Assert.Equal("1", Make.Get<Label>(f, "statNoTax").Text);

            // After the reload, Edit takes the highlighted first row into the fields.
            Make.Click(f, "BtnEdit_Click");
            Assert.Equal("مورد الشرق", Make.Get<TextBox>(f, "txtName").Text);
        }
    }
}
