using System.Windows.Forms;
using Xunit;

namespace CASHIR_C.Tests
{
    public class PeopleTests : TestDb
    {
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
            Assert.Equal("1", Make.Get<Label>(f, "statHasTax").Text);

            grid.CurrentCell = grid.Rows[0].Cells["Name"];
            Make.Click(f, "BtnEdit_Click");
            hasTax.Checked = false;
            Make.Click(f, "BtnSave_Click");
            s = Assert.Single(Database.ListSuppliers());
            Assert.Equal("", s.TaxNumber);
            Assert.Equal("1", Make.Get<Label>(f, "statNoTax").Text);
        }
    }
}
