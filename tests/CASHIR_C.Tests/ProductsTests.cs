/*
 * Tests product and category handling, both through ProductsForm and CategoriesForm and directly
 * through the static Database, each on the fresh database that TestDb opens. The form tests find
 * private controls by name with Make.Get, fire private handlers by name with Make.Click, and then
 * check what Database.ListProducts, ListUnits and ListCategories return. The CSV tests reach the
 * form's private static QuoteCsvCell and ParseCsvLine by reflection. They also run a full
 * export-then-import, passing a temporary path to Make.WithFile around each handler.
 */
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
        public void Save_ThroughTheForm_AddsThenEditsTheSameProduct_AndKeepsItsUnit()
        {
            using var f = new ProductsForm();
            // Show raises the form's Load event before any control is read or changed.
            f.Show();
            var grid = Make.Get<DataGridView>(f, "grid");
            var category = Make.Get<ComboBox>(f, "cboCategory");
            var sell = Make.Get<NumericUpDown>(f, "numSell");

            Make.Click(f, "BtnNew_Click");
            // The name is padded with spaces, and the check below expects it trimmed.
            Make.Get<TextBox>(f, "txtName").Text = " شاحن ";
            Make.Get<TextBox>(f, "txtBarcode").Text = "111";
            // Index 1 is used, and the expected category name is read back from Items[1], so the
            // test does not depend on what a new database names its categories.
            category.SelectedIndex = 1;
            sell.Value = 30;
            Make.Get<NumericUpDown>(f, "numQty").Value = 4;
            // The unit is typed as free text rather than picked, and the ListUnits check below
            // shows that saving adds it to the units.
            Make.Get<ComboBox>(f, "cboUnit").Text = "درزن";
            Make.Click(f, "BtnSave_Click");

            // Only one product exists at this point, so row 0 is the one just saved.
            grid.CurrentCell = grid.Rows[0].Cells["Name"];
            Make.Click(f, "BtnEdit_Click");
            sell.Value = 35;
            // The second save must update the product rather than insert it; Assert.Single below
            // fails if a copy was added.
            Make.Click(f, "BtnSave_Click");

            var p = Assert.Single(Database.ListProducts());
            // All six fields are compared as one tuple, so a failure shows every value together.
            Assert.Equal(("شاحن", "111", ((Category)category.Items[1]).Name, 35.0, 4.0, "درزن"),
                         (p.Name, p.Barcode, p.CategoryName, p.SellPrice, p.Quantity, p.Unit));
            Assert.Contains(Database.ListUnits(), u => u.Name == "درزن");

            // A row clicked while adding leaves the new product as typed; Edit after the reload
            // takes the highlighted first row into the form.
            Make.Click(f, "BtnNew_Click");
            Make.Get<TextBox>(f, "txtName").Text = "كابل";
            category.SelectedIndex = 1;
            grid.CurrentCell = grid.Rows[0].Cells["Name"];
            Make.Click(f, "BtnSave_Click");
            // Two products prove the row click did not turn the new product's save into an edit of
            // the first one.
            Assert.Equal(2, Database.ListProducts().Count);
            Make.Click(f, "BtnEdit_Click");
            Assert.Equal(((Product)grid.CurrentRow.DataBoundItem).Name, Make.Get<TextBox>(f, "txtName").Text);
        }

        [Fact]
        public void Save_RefusesABarcodeAnotherProductHas()
        {
            // Make.Product saves the product, since the Single check below counts it.
            var a = Make.Product(qty: 1, barcode: "628100");
            // The spaces around the barcode still clash, so barcodes are trimmed before the
            // uniqueness check; a refused save returns 0 and puts the other product's name in
            // LastError.
            Assert.Equal(0, Database.SaveProduct(new Product { Name = "آخر", Barcode = " 628100 " }));
            Assert.Contains(a.Name, Database.LastError);
            Assert.Single(Database.ListProducts());
            // Saving an existing product returns its Id.
            Assert.Equal(a.Id, Database.SaveProduct(a));   // its own barcode is no clash
        }

        [Fact]
        public void ActiveSellPrice_TakesTheDiscountOnlyWithinItsDates()
        {
            // Dates are stored as invariant yyyy-MM-dd strings, relative to today so the test
            // passes on any day.
            string Day(int d) => DateTime.Today.AddDays(d).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // One window spans today, one starts tomorrow and one ended yesterday, each with the
            // same price and discount.
            foreach (var (name, from, to) in new[] { ("within", Day(-1), Day(1)), ("before", Day(1), ""), ("after", "", Day(-1)) })
                Database.SaveProduct(new Product { Name = name, SellPrice = 80, DiscountValue = 25, DiscountFrom = from, DiscountTo = to });

            var price = Database.ListProducts().ToDictionary(p => p.Name, p => p.ActiveSellPrice());
            // The discount works as a percentage: 80 × (1 − 0.25) = 60.
            Assert.Equal(60, price["within"]);
            // A window starting tomorrow leaves the full 80.
            Assert.Equal(80, price["before"]);
            Assert.Equal(80, price["after"]);
        }

        [Fact]
        public void Categories_AddRenameThroughTheForm_DeleteLeavesProductsWithoutOne()
        {
            using var f = new CategoriesForm();
            var txt = Make.Get<TextBox>(f, "txtName");
            var list = Make.Get<ListBox>(f, "lstCategories");
            // The count is taken first, so the test holds whatever categories a new database
            // starts with.
            int before = Database.ListCategories().Count;

            // The spaces are trimmed on add, since the lookup below matches the bare name.
            txt.Text = "  مشروبات ";
            Make.Click(f, "BtnAdd_Click");
            var cat = list.Items.Cast<Category>().Single(c => c.Name == "مشروبات");
            // The list selection tells Rename which category to change.
            list.SelectedItem = cat;
            txt.Text = "عصائر";
            Make.Click(f, "BtnRename_Click");
            txt.Text = "عصائر";
            Make.Click(f, "BtnAdd_Click");   // an existing name adds nothing
            Assert.Equal(before + 1, Database.ListCategories().Count);
            // The same Id carries the new name, so the rename changes the category in place.
            Assert.Contains(Database.ListCategories(), c => c.Id == cat.Id && c.Name == "عصائر");

            // Delete asks first; below that question the product stays, without its category.
            Database.SaveProduct(new Product { Name = "برتقال", CategoryId = cat.Id });
            // DeleteCategory is called directly, which skips the form's question.
            Assert.True(Database.DeleteCategory(cat.Id));
            // The product survives with a null CategoryId.
            Assert.Null(Database.ListProducts().Single().CategoryId);
        }

        [Fact]
        public void Csv_CellsWithCommasQuotesAndArabicSurviveExportThenImportParsing()
        {
            // The two rules that the export and import handlers run on.
            var t = typeof(ProductsForm);
            // The method is static, so Invoke gets a null target.
            Func<string, string> q = c => (string)t.GetMethod("QuoteCsvCell", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { c });
            // The cells cover a plain number, text holding quotes and a comma, an empty cell, a
            // bare comma and a decimal.
            var cells = new[] { "12", "قلم \"أزرق\", كبير", "", "a,b", "1.5" };
            var line = string.Join(",", cells.Select(q));
            // ParseCsvLine returns a List<string>, which is cast so it can be compared cell by
            // cell.
            var parsed = (System.Collections.Generic.List<string>)t.GetMethod("ParseCsvLine", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { line });
            // Every cell, the empty one included, must come back exactly as it went in.
            Assert.Equal(cells, parsed);
        }

        [Fact]
        public void Csv_ExportThenImport_KeepsImageDiscountAndMultiLineNotes_AndOffersNewCategories()
        {
            // The notes span two lines, so the exported cell must hold a line break and still
            // import as one field.
            var p = new Product { Name = "شاحن", Barcode = "1001", SellPrice = 35, ImagePath = "/img/p.png", DiscountValue = 10,
                                  DiscountFrom = "2026-01-01", DiscountTo = "2026-12-31", Notes = "سطر أول" + Environment.NewLine + "سطر ثان" };
            Database.SaveProduct(p);
            // A fresh name per run keeps test runs from sharing a file.
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            using var f = new ProductsForm();
            f.Show();
            Make.WithFile(path, () => Make.Click(f, "BtnExportCsv_Click"));
            // A second product row is appended by hand; its category name is one the test database
            // does not yet hold.
            System.IO.File.AppendAllText(path, ",2001,حامل,إكسسوارات سيارة,,12,25,8,حبة,1,0,,\n");
            Make.WithFile(path, () => Make.Click(f, "BtnImportCsv_Click"));
            System.IO.File.Delete(path);

            var saved = Database.ListProducts().Single(x => x.Id == p.Id);
            Assert.Equal((p.ImagePath, 10.0, p.DiscountFrom, p.DiscountTo, p.Notes),
                         (saved.ImagePath, saved.DiscountValue, saved.DiscountFrom, saved.DiscountTo, saved.Notes));
            var grid = Make.Get<DataGridView>(f, "grid");
            grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => ((Product)r.DataBoundItem).Name == "حامل").Cells["Name"];
            // Selecting the imported row shows its new category name in the combo text.
            Assert.Equal("إكسسوارات سيارة", Make.Get<ComboBox>(f, "cboCategory").Text);
        }
    }
}
