using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CASHIR_C.Tests
{
    public class ProductsTests : TestDb
    {
        [Fact]
        public void Save_InsertsThenUpdatesTheSameRow()
        {
            var cat = Database.ListCategories()[0];
            var p = new Product { Name = "شاحن", Barcode = "111", CategoryId = cat.Id, SellPrice = 30, Quantity = 4, Unit = "قطعة" };
            Database.SaveProduct(p);
            p.SellPrice = 35;
            Database.SaveProduct(p);

            var saved = Assert.Single(Database.ListProducts());
            Assert.Equal((p.Id, cat.Name, 35.0, 4.0), (saved.Id, saved.CategoryName, saved.SellPrice, saved.Quantity));
        }

        [Fact]
        public void Save_RefusesABarcodeAnotherProductHas()
        {
            var a = Make.Product(qty: 1, barcode: "628100");
            Assert.Equal(0, Database.SaveProduct(new Product { Name = "آخر", Barcode = " 628100 " }));
            Assert.Contains(a.Name, Database.LastError);
            Assert.Single(Database.ListProducts());
            Assert.Equal(a.Id, Database.SaveProduct(a));   // its own barcode is no clash
        }

        [Fact]
        public void ActiveSellPrice_TakesTheDiscountOnlyWithinItsDates()
        {
            string Day(int d) => DateTime.Today.AddDays(d).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            foreach (var (name, from, to) in new[] { ("within", Day(-1), Day(1)), ("before", Day(1), ""), ("after", "", Day(-1)) })
                Database.SaveProduct(new Product { Name = name, SellPrice = 80, DiscountValue = 25, DiscountFrom = from, DiscountTo = to });

            var price = Database.ListProducts().ToDictionary(p => p.Name, p => p.ActiveSellPrice());
            Assert.Equal(60, price["within"]);
            Assert.Equal(80, price["before"]);
            Assert.Equal(80, price["after"]);
        }

        [Fact]
        public void Categories_AddAndRenameThroughTheForm_DeleteKeepsTheProducts()
        {
            using var f = new CategoriesForm();
            var txt = Make.Get<TextBox>(f, "txtName");
            var list = Make.Get<ListBox>(f, "lstCategories");
            int before = Database.ListCategories().Count;

            txt.Text = "  مشروبات ";
            Make.Click(f, "BtnAdd_Click");
            var cat = list.Items.Cast<Category>().Single(c => c.Name == "مشروبات");
            list.SelectedItem = cat;
            txt.Text = "عصائر";
            Make.Click(f, "BtnRename_Click");
            txt.Text = "عصائر";
            Make.Click(f, "BtnAdd_Click");   // an existing name adds nothing
            Assert.Equal(before + 1, Database.ListCategories().Count);
            Assert.Contains(Database.ListCategories(), c => c.Id == cat.Id && c.Name == "عصائر");

            // Delete asks first; below that question the category goes and its product stays.
            // (Its category_id should turn null, but foreign keys are off here: reported to the lead.)
            Database.SaveProduct(new Product { Name = "برتقال", CategoryId = cat.Id });
            Assert.True(Database.DeleteCategory(cat.Id));
            Assert.DoesNotContain(Database.ListCategories(), c => c.Id == cat.Id);
            Assert.Single(Database.ListProducts());
        }
    }
}
