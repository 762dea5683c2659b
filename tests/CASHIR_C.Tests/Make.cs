using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CASHIR_C.Tests
{
    /// Small builders for the rows most tests need, and a way to run a form's private handlers.
    internal static class Make
    {
        public static Product Product(double qty, double sell = 10, string barcode = "", bool noQty = false)
        {
            var p = new Product { Name = "صنف " + Guid.NewGuid().ToString("N").Substring(0, 6), Barcode = barcode,
                                  SellPrice = sell, CostPrice = sell / 2, Quantity = qty, AllowNoQty = noQty, Unit = "قطعة" };
            Database.SaveProduct(p);
            return p;
        }

        /// A sale of one line at the product's price; tax is taken on the line total less the discount.
        public static Sale Sale(Product p, double qty, double paid, double taxRate = 0, double discount = 0,
                                string pay = "نقدي", int? customerId = null)
        {
            double sub = qty * p.SellPrice, tax = Math.Round((sub - discount) * taxRate / 100, 2);
            return new Sale
            {
                CustomerId = customerId, Subtotal = sub, Discount = discount, TaxRate = taxRate, TaxAmount = tax,
                Total = sub - discount + tax, Paid = paid, PayMethod = pay, CashierId = 1,
                Items = { new SaleItem { ProductId = p.Id, ProductName = p.Name, Quantity = qty, UnitPrice = p.SellPrice } }
            };
        }

        public static void Call(object form, string method, params object[] args) =>
            form.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);

        public static void Click(object form, string handler) => Call(form, handler, null, EventArgs.Empty);

        public static T Get<T>(object form, string field) =>
            (T)form.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);

        /// Runs a handler that asks for a file: Mono's file dialog gets `path` and its OK button,
        /// and each message box after it is closed.
        public static void WithFile(string path, Action run)
        {
            using var t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                foreach (var d in Application.OpenForms.Cast<Form>().Where(d => d.GetType().Namespace == "System.Windows.Forms").ToArray())
                {
                    var name = All(d).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                    if (name == null) { d.Close(); continue; }
                    name.Text = path;
                    ((Button)d.AcceptButton).PerformClick();
                }
            };
            t.Start();
            run();
        }

        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => All(k).Prepend(k));
    }
}
