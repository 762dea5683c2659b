/*
 * The permission keys the program checks, with their Arabic labels (PermissionsForm lays out one
 * row per key in this order), and each group's default keys, which Database.SeedDefaults writes
 * into group_perms on a new database.
 */
namespace CASHIR_C
{
    internal static class Perm
    {
        public static readonly (string, string)[] All =
        {
            ("sales",      "شاشة البيع"),
            ("invoices",   "الفواتير"),
            ("products",   "المخزن والأصناف"),
            ("customers",  "العملاء"),
            ("employees",  "الموظفون"),
            ("accounting", "المحاسبة"),
            ("reports",    "التقارير"),
            ("settings",   "الإعدادات"),
        };

        public static readonly (string, string[])[] GroupDefaults =
        {
            ("الإدارة", new[] { "sales", "invoices", "products", "customers", "employees", "accounting", "reports", "settings" }),
            ("الكاشير", new[] { "sales", "invoices", "customers" }),
        };
    }
}
