/*
 * Keeps one shared SQLite connection and exposes static methods that create and migrate the
 * schema, seed default rows, and read and write the point-of-sale data: products, categories,
 * units, suppliers, customers, employees, shipments, sales, returns, held sales, expenses, payment
 * vouchers, settings and permissions. Open must succeed before any other call, because every
 * method works on the static _conn that it sets. Open runs RunMigrations and then SeedDefaults, so
 * seeding sees every table and added column. Many public methods catch exceptions, store the
 * message in LastError and return 0, false, null or an empty result, while others let exceptions
 * reach the caller. Multi-row writes run inside one transaction, so stock quantities, sale rows
 * and item rows change together or not at all.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace CASHIR_C
{
    /// <summary>
    /// All state is static: one connection in _conn and the last failure text in LastError, shared
    /// by every caller in the process.
    /// </summary>
    internal static class Database
    {
        /// <summary>
        /// Null until Open succeeds, and null again after Close or a failed Open. Every query
        /// method passes it straight to SQLiteCommand, so Open must have succeeded before any of
        /// them runs.
        /// </summary>
        private static SQLiteConnection _conn;

        /// <summary>
        /// Places the database file next to the executing assembly. When GetDirectoryName yields
        /// null, the "." fallback puts the file in the current directory instead.
        /// </summary>
        public static string DefaultDbPath() =>
            Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".", "cashir.db");

        // ── OPEN / CLOSE ──────────────────────────────────────────────────
        public static bool Open(string path)
        {
            // Any failure, including one raised during migration or seeding, disposes and clears
            // the connection so that a later Open starts from scratch, and the exception text is
            // kept in LastError for the caller to show.
            try
            {
                // A second Open while connected returns true without looking at path, so switching
                // to another database file needs Close first.
                if (_conn != null) return true;
                _conn = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = path, ForeignKeys = true }.ConnectionString);
                _conn.Open();
                Exec("PRAGMA foreign_keys = ON;"); // this System.Data.SQLite ignores the builder's ForeignKeys
                // Migrations must run before seeding, because SeedDefaults reads and writes tables
                // and columns (categories, products.category_id, group_perms, units) that exist
                // only once RunMigrations has finished.
                RunMigrations();
                SeedDefaults();
                return true;
            }
            catch (Exception ex) { LastError = ex.Message; _conn?.Dispose(); _conn = null; return false; }
        }

        /// <summary>
        /// Does nothing when no connection is open. Afterwards Open can connect again, to the same
        /// path or another one.
        /// </summary>
        public static void Close()
        {
            if (_conn != null) { _conn.Close(); _conn.Dispose(); _conn = null; }
        }

        // ── HELPERS ───────────────────────────────────────────────────────
        private static void Exec(string sql, params (string, object)[] ps)
        {
            // Runs one statement with named parameters given as (name, value) pairs. A null value
            // is sent as DBNull.Value, so a null C# field is stored as SQL NULL, and the NOT NULL
            // columns then reject it with an exception.
            using var cmd = new SQLiteCommand(sql, _conn);
            foreach (var (k, v) in ps) cmd.Parameters.AddWithValue(k, v ?? DBNull.Value);
            cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Reads last_insert_rowid on the same connection right after the insert, so the result is
        /// the rowid of the row that statement just created. Callers cast it to int for their model
        /// ids.
        /// </summary>
        private static long ExecInsert(string sql, params (string, object)[] ps)
        {
            Exec(sql, ps);
            using var lr = new SQLiteCommand("SELECT last_insert_rowid();", _conn);
            return (long)lr.ExecuteScalar();
        }
        /// <summary>
        /// The table name is placed into the SQL text, not bound as a parameter, so callers pass
        /// fixed table names from this class. An empty table gives 0.
        /// </summary>
        private static long Count(string table)
        {
            using var cmd = new SQLiteCommand($"SELECT COUNT(*) FROM {table};", _conn);
            return (long)cmd.ExecuteScalar();
        }
        /// <summary>
        /// Lets each ALTER TABLE ADD COLUMN run on every startup: on a file that already has the
        /// column, the duplicate-column error is swallowed, so the migration list can be replayed.
        /// Any other error from the statement is swallowed too.
        /// </summary>
        private static void TryExec(string sql)
        {
            try { Exec(sql); } catch { /* column already exists */ }
        }

        // ── SCHEMA ────────────────────────────────────────────────────────
        private static void RunMigrations()
        {
            // Every CREATE uses IF NOT EXISTS and every later column is added through TryExec, so
            // the whole method runs against a new file or an existing one. A table created by an
            // earlier run without the newer columns gains them here.
            Exec(@"
                CREATE TABLE IF NOT EXISTS users (
                    id INTEGER PRIMARY KEY AUTOINCREMENT,
                    username TEXT NOT NULL UNIQUE,
                    password TEXT NOT NULL,
                    full_name TEXT NOT NULL DEFAULT '',
                    role INTEGER NOT NULL DEFAULT 2,
                    created_at TEXT NOT NULL DEFAULT (datetime('now'))
                );");

            // CHECK (id = 1) allows a single row, so settings is a singleton that LoadSettings and
            // SaveSettings address by id = 1.
            Exec(@"
                CREATE TABLE IF NOT EXISTS settings (
                    id INTEGER PRIMARY KEY CHECK (id = 1),
                    business_name TEXT NOT NULL DEFAULT '',
                    commercial_reg TEXT NOT NULL DEFAULT '',
                    address TEXT NOT NULL DEFAULT '',
                    phone TEXT NOT NULL DEFAULT '',
                    tax_number TEXT NOT NULL DEFAULT '',
                    tax_rate REAL NOT NULL DEFAULT 15.0,
                    logo_path TEXT NOT NULL DEFAULT ''
                );");
            // INSERT OR IGNORE creates the single settings row with all column defaults on the
            // first run and does nothing afterwards, so the UPDATE in SaveSettings always has a
            // row to change.
            Exec("INSERT OR IGNORE INTO settings (id) VALUES (1);");

            Exec(@"
                CREATE TABLE IF NOT EXISTS suppliers (
                    id INTEGER PRIMARY KEY AUTOINCREMENT,
                    name TEXT NOT NULL,
                    phone TEXT NOT NULL DEFAULT '',
                    address TEXT NOT NULL DEFAULT '',
                    tax_number TEXT NOT NULL DEFAULT '',
                    notes TEXT NOT NULL DEFAULT '',
                    created_at TEXT NOT NULL DEFAULT (datetime('now'))
                );");

            // Customer names need not be unique. SeedDefaults adds one walk-in customer when this
            // table is empty.
            Exec(@"
                CREATE TABLE IF NOT EXISTS customers (
                    id INTEGER PRIMARY KEY AUTOINCREMENT,
                    name TEXT NOT NULL,
                    phone TEXT NOT NULL DEFAULT '',
                    address TEXT NOT NULL DEFAULT '',
                    notes TEXT NOT NULL DEFAULT '',
                    created_at TEXT NOT NULL DEFAULT (datetime('now'))
                );");

            // group_name is free text, matched against group_perms.group_name when permissions are
            // looked up. Its default is the cashier group label.
            Exec(@"
                CREATE TABLE IF NOT EXISTS employees (
                    id INTEGER PRIMARY KEY AUTOINCREMENT,
                    name TEXT NOT NULL,
                    phone TEXT NOT NULL DEFAULT '',
                    password TEXT NOT NULL DEFAULT '',
                    group_name TEXT NOT NULL DEFAULT 'الكاشير',
                    notes TEXT NOT NULL DEFAULT '',
                    created_at TEXT NOT NULL DEFAULT (datetime('now'))
                );");

            // supplier_id is nullable with ON DELETE SET NULL, so deleting a supplier leaves its
            // products without a supplier instead of blocking the delete. These foreign-key
            // actions take effect only because Open switched foreign keys on.
            Exec(@"
                CREATE TABLE IF NOT EXISTS products (
                    id INTEGER PRIMARY KEY AUTOINCREMENT,
                    barcode TEXT NOT NULL DEFAULT '',
                    name TEXT NOT NULL,
                    supplier_id INTEGER NULL REFERENCES suppliers(id) ON DELETE SET NULL,
                    cost_price REAL NOT NULL DEFAULT 0,
                    sell_price REAL NOT NULL DEFAULT 0,
                    quantity REAL NOT NULL DEFAULT 0,
                    unit TEXT NOT NULL DEFAULT 'حبة',
                    notes TEXT NOT NULL DEFAULT '',
                    created_at TEXT NOT NULL DEFAULT (datetime('now'))
                );");

            // ON DELETE RESTRICT means a supplier that has any shipment cannot be deleted, and
            // DeleteSupplier then throws.
            Exec(@"
                CREATE TABLE IF NOT EXISTS shipments (
                    id INTEGER PRIMARY KEY AUTOINCREMENT,
                    supplier_id INTEGER NOT NULL REFERENCES suppliers(id) ON DELETE RESTRICT,
                    date TEXT NOT NULL DEFAULT (datetime('now')),
                    total REAL NOT NULL DEFAULT 0,
                    notes TEXT NOT NULL DEFAULT ''
                );");

            // Shipment items are removed together with their shipment (CASCADE). A product that
            // appears on any shipment item cannot be deleted (RESTRICT).
            Exec(@"
                CREATE TABLE IF NOT EXISTS shipment_items (
                    id INTEGER PRIMARY KEY AUTOINCREMENT,
                    shipment_id INTEGER NOT NULL REFERENCES shipments(id) ON DELETE CASCADE,
                    product_id INTEGER NOT NULL REFERENCES products(id) ON DELETE RESTRICT,
                    quantity REAL NOT NULL,
                    cost_price REAL NOT NULL
                );");

            // Unit names are UNIQUE, and SaveUnit relies on that when it returns an existing id
            // for a repeated name.
            Exec(@"
                CREATE TABLE IF NOT EXISTS units (
                    id   INTEGER PRIMARY KEY AUTOINCREMENT,
                    name TEXT NOT NULL UNIQUE
                );");

            // allow_no_qty marks products that may be sold without stock. CountOutOfStock only
            // counts products where it is 0.
            TryExec("ALTER TABLE products ADD COLUMN allow_no_qty INTEGER NOT NULL DEFAULT 0;");
            TryExec("ALTER TABLE products ADD COLUMN expiry_date  TEXT NOT NULL DEFAULT '';");
            TryExec("ALTER TABLE products ADD COLUMN image_path   TEXT NOT NULL DEFAULT '';");

            // Tax / discount fields per product
            TryExec("ALTER TABLE products ADD COLUMN is_taxable       INTEGER NOT NULL DEFAULT 1;");
            TryExec("ALTER TABLE products ADD COLUMN discount_value   REAL    NOT NULL DEFAULT 0;");
            // discount_type defaults to '%'. ListProducts and SaveProduct fall back to the same
            // value when it is missing or null.
            TryExec("ALTER TABLE products ADD COLUMN discount_type    TEXT    NOT NULL DEFAULT '%';");
            TryExec("ALTER TABLE products ADD COLUMN discount_from    TEXT    NOT NULL DEFAULT '';");
            TryExec("ALTER TABLE products ADD COLUMN discount_to      TEXT    NOT NULL DEFAULT '';");

            // Branch + general settings (new columns)
            TryExec("ALTER TABLE settings ADD COLUMN branch_name  TEXT NOT NULL DEFAULT 'الرئيسي';");
            // Settings flags are stored as INTEGER 0 or 1. LoadSettings reads any nonzero value as
            // true, and SaveSettings writes 1 or 0.
            TryExec("ALTER TABLE settings ADD COLUMN tax_enabled  INTEGER NOT NULL DEFAULT 1;");
            TryExec("ALTER TABLE settings ADD COLUMN pay_cash_enabled     INTEGER NOT NULL DEFAULT 1;");
            TryExec("ALTER TABLE settings ADD COLUMN pay_card_enabled     INTEGER NOT NULL DEFAULT 1;");
            TryExec("ALTER TABLE settings ADD COLUMN pay_transfer_enabled INTEGER NOT NULL DEFAULT 0;");
            TryExec("ALTER TABLE settings ADD COLUMN pay_credit_enabled   INTEGER NOT NULL DEFAULT 1;");
            TryExec("ALTER TABLE settings ADD COLUMN default_pay_method   TEXT NOT NULL DEFAULT 'نقدي';");

            // Invoice printing (Settings → الفواتير)
            TryExec("ALTER TABLE settings ADD COLUMN invoice_footer_message TEXT NOT NULL DEFAULT 'شكراً لزيارتكم';");
            TryExec("ALTER TABLE settings ADD COLUMN invoice_terms          TEXT NOT NULL DEFAULT '';");
            TryExec("ALTER TABLE settings ADD COLUMN print_twice            INTEGER NOT NULL DEFAULT 0;");
            TryExec("ALTER TABLE settings ADD COLUMN restaurant_mode        INTEGER NOT NULL DEFAULT 0;");

            // Product Categories
            Exec(@"
                CREATE TABLE IF NOT EXISTS categories (
                    id INTEGER PRIMARY KEY AUTOINCREMENT,
                    name TEXT NOT NULL UNIQUE
                );");
            // SQLite lets ALTER TABLE add a REFERENCES column only when its default is NULL, which
            // holds here. ON DELETE SET NULL lets DeleteCategory succeed while the category's
            // products stay, uncategorized.
            TryExec("ALTER TABLE products ADD COLUMN category_id INTEGER NULL REFERENCES categories(id) ON DELETE SET NULL;");

            // Tax + sell price on shipments
            TryExec("ALTER TABLE shipments      ADD COLUMN subtotal   REAL NOT NULL DEFAULT 0;");
            TryExec("ALTER TABLE shipments      ADD COLUMN tax_rate   REAL NOT NULL DEFAULT 0;");
            TryExec("ALTER TABLE shipments      ADD COLUMN tax_amount REAL NOT NULL DEFAULT 0;");
            // sell_price is recorded per shipment item next to the cost. CreateShipment also
            // copies it onto the product when it is positive.
            TryExec("ALTER TABLE shipment_items ADD COLUMN sell_price REAL NOT NULL DEFAULT 0;");

            // One table holds normal sales, held carts and returns, told apart by the is_held and
            // is_return flags added below. Comparing total with paid gives the outstanding credit
            // that receivables and payment vouchers track.
            Exec(@"
                CREATE TABLE IF NOT EXISTS sales (
                    id INTEGER PRIMARY KEY AUTOINCREMENT,
                    invoice_no TEXT NOT NULL DEFAULT '',
                    customer_id INTEGER NULL REFERENCES customers(id) ON DELETE SET NULL,
                    date TEXT NOT NULL DEFAULT (datetime('now')),
                    subtotal REAL NOT NULL DEFAULT 0,
                    tax_rate REAL NOT NULL DEFAULT 0,
                    tax_amount REAL NOT NULL DEFAULT 0,
                    discount REAL NOT NULL DEFAULT 0,
                    total REAL NOT NULL DEFAULT 0,
                    paid REAL NOT NULL DEFAULT 0,
                    change_amount REAL NOT NULL DEFAULT 0,
                    pay_method TEXT NOT NULL DEFAULT 'نقدي',
                    cashier_id INTEGER NULL
                );");

            // Returns ‒ link a return sale back to its original + its own flag
            TryExec("ALTER TABLE sales ADD COLUMN is_return        INTEGER NOT NULL DEFAULT 0;");
            // A return row points at the sale it reverses. SET NULL keeps the return row if the
            // original sale is deleted.
            TryExec("ALTER TABLE sales ADD COLUMN original_sale_id INTEGER NULL REFERENCES sales(id) ON DELETE SET NULL;");

            // Held / pending sales (is_held = 1 → invisible to all reports)
            TryExec("ALTER TABLE sales ADD COLUMN is_held INTEGER NOT NULL DEFAULT 0;");

            // Items cascade with their sale, and RESTRICT blocks deleting any product that was
            // ever sold. Return items are stored with negative quantities.
            Exec(@"
                CREATE TABLE IF NOT EXISTS sale_items (
                    id INTEGER PRIMARY KEY AUTOINCREMENT,
                    sale_id INTEGER NOT NULL REFERENCES sales(id) ON DELETE CASCADE,
                    product_id INTEGER NOT NULL REFERENCES products(id) ON DELETE RESTRICT,
                    quantity REAL NOT NULL,
                    unit_price REAL NOT NULL
                );");

            // The expense date defaults to the local calendar date, unlike the UTC datetime('now')
            // stamped on sales and shipments. Expense filters therefore compare dates directly,
            // with no 'localtime' conversion.
            Exec(@"
                CREATE TABLE IF NOT EXISTS expenses (
                    id          INTEGER PRIMARY KEY AUTOINCREMENT,
                    date        TEXT NOT NULL DEFAULT (date('now','localtime')),
                    category    TEXT NOT NULL DEFAULT '',
                    description TEXT NOT NULL DEFAULT '',
                    amount      REAL NOT NULL DEFAULT 0,
                    pay_method  TEXT NOT NULL DEFAULT 'نقدي',
                    notes       TEXT NOT NULL DEFAULT ''
                );");

            // ── PAYMENT VOUCHERS (إيصال استلام) ─────────────────────
            Exec(@"
                CREATE TABLE IF NOT EXISTS payment_vouchers (
                    id           INTEGER PRIMARY KEY AUTOINCREMENT,
                    voucher_no   TEXT NOT NULL DEFAULT '',
                    sale_id      INTEGER NOT NULL REFERENCES sales(id) ON DELETE CASCADE,
                    amount       REAL NOT NULL DEFAULT 0,
                    pay_method   TEXT NOT NULL DEFAULT 'نقدي',
                    payment_date TEXT NOT NULL DEFAULT (date('now','localtime')),
                    notes        TEXT NOT NULL DEFAULT '',
                    created_at   TEXT NOT NULL DEFAULT (datetime('now'))
                );");

            // ── PERMISSIONS ──────────────────────────────────────────
            Exec(@"
                CREATE TABLE IF NOT EXISTS group_perms (
                    group_name TEXT NOT NULL,
                    perm       TEXT NOT NULL,
                    PRIMARY KEY (group_name, perm)
                );");

            // Holds one override flag per employee and permission, with the pair as primary key.
            // Rows cascade away with the employee. The queries that read and write the flag quote
            // its column as "grant".
            Exec(@"
                CREATE TABLE IF NOT EXISTS emp_perms (
                    emp_id INTEGER NOT NULL REFERENCES employees(id) ON DELETE CASCADE,
                    perm   TEXT NOT NULL,
                    grant  INTEGER NOT NULL DEFAULT 1,
                    PRIMARY KEY (emp_id, perm)
                );");
        }

        // ── HELD SALES ────────────────────────────────────────────────────
        public static int SaveHeldSale(Sale sale)
        {
            // Parks a cart: the sale row gets is_held = 1 with paid and change 0, and its items
            // are inserted, but product quantities are not changed. Held rows are filtered out of
            // the sales lists and reports by their COALESCE(is_held, 0) conditions.
            using var tx = _conn.BeginTransaction();
            try
            {
                // Numbering uses the highest existing sale id plus one, and is read inside the
                // transaction. For example, with ids up to 41 the invoice number becomes "42".
                if (string.IsNullOrEmpty(sale.InvoiceNo))
                    sale.InvoiceNo = (MaxSaleId() + 1).ToString();
                // Customer and cashier are passed as DBNull.Value when absent. A CashierId of 0 or
                // below is stored as NULL, and GetDailyClosing then lists the sale under its
                // no-cashier label.
                var id = ExecInsert(@"INSERT INTO sales (invoice_no, customer_id, date, subtotal, tax_rate,
                                       tax_amount, discount, total, paid, change_amount, pay_method, cashier_id,
                                       is_held) VALUES (@inv, @cust, datetime('now'), @sub, @tr, @ta, @disc, @tot, 0, 0, @pm, @cid, 1);",
                    ("@inv", sale.InvoiceNo),
                    ("@cust", sale.CustomerId.HasValue ? (object)sale.CustomerId.Value : DBNull.Value),
                    ("@sub", sale.Subtotal), ("@tr", sale.TaxRate), ("@ta", sale.TaxAmount),
                    ("@disc", sale.Discount), ("@tot", sale.Total),
                    ("@pm", sale.PayMethod ?? "نقدي"),
                    ("@cid", sale.CashierId > 0 ? (object)sale.CashierId : DBNull.Value));
                foreach (var it in sale.Items)
                    Exec("INSERT INTO sale_items (sale_id, product_id, quantity, unit_price) VALUES (@s, @p, @q, @u);",
                        ("@s", id), ("@p", it.ProductId), ("@q", it.Quantity), ("@u", it.UnitPrice));
                tx.Commit();
                // Id is set only after Commit, so on failure the Sale keeps its previous Id, while
                // an InvoiceNo filled in above stays on the object.
                sale.Id = (int)id;
                return sale.Id;
            }
            catch (Exception ex) { tx.Rollback(); LastError = ex.Message; return 0; }
        }

        /// <summary>
        /// Returns held carts newest first. Paid, change and tax rate are not selected, so they
        /// keep the Sale type's own defaults on the returned objects.
        /// </summary>
        public static List<Sale> ListHeldSales()
        {
            var list = new List<Sale>();
            try
            {
                using var cmd = new SQLiteCommand(@"
                    SELECT s.id, s.invoice_no, s.date, s.subtotal, s.tax_amount,
                           s.discount, s.total, s.pay_method,
                           s.customer_id, COALESCE(c.name, '')
                    FROM sales s
                    LEFT JOIN customers c ON c.id = s.customer_id
                    WHERE COALESCE(s.is_held, 0) = 1
                    ORDER BY s.id DESC;", _conn);
                using var r = cmd.ExecuteReader();
                // The customer name comes through a LEFT JOIN, so a cart whose customer was
                // deleted (customer_id set to NULL) still appears, with an empty name.
                while (r.Read()) list.Add(new Sale
                {
                    Id = r.GetInt32(0), InvoiceNo = r.GetString(1), Date = r.GetString(2),
                    Subtotal = r.GetDouble(3), TaxAmount = r.GetDouble(4), Discount = r.GetDouble(5),
                    Total = r.GetDouble(6), PayMethod = r.GetString(7),
                    CustomerId = r.IsDBNull(8) ? (int?)null : r.GetInt32(8),
                    CustomerName = r.GetString(9)
                });
            }
            catch (Exception ex) { LastError = ex.Message; }
            return list;
        }

        /// <summary>
        /// Any error counts as zero held sales and is not recorded in LastError.
        /// </summary>
        public static int CountHeldSales()
        {
            try
            {
                using var cmd = new SQLiteCommand(
                    "SELECT COUNT(*) FROM sales WHERE COALESCE(is_held, 0) = 1;", _conn);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch { return 0; }
        }

        /// <summary>
        /// Removes the item rows before the sale row. The is_held condition applies to the sale
        /// delete, and the two statements run outside a transaction.
        /// </summary>
        public static bool DeleteHeldSale(int saleId)
        {
            try
            {
                Exec("DELETE FROM sale_items WHERE sale_id = @id;", ("@id", saleId));
                Exec("DELETE FROM sales WHERE id = @id AND COALESCE(is_held, 0) = 1;", ("@id", saleId));
                return true;
            }
            catch (Exception ex) { LastError = ex.Message; return false; }
        }

        // ── SALE BY INVOICE NO (for returns) ─────────────────────────────
        public static Sale GetSaleByInvoiceNo(string invoiceNo)
        {
            try
            {
                // Only finished sales match: held carts and return rows are excluded, so a
                // return's own number cannot be looked up for another return. LIMIT 1 picks a
                // single row if an invoice number repeats.
                using var cmd = new SQLiteCommand(@"
                    SELECT s.id, s.invoice_no, s.date, s.subtotal, s.tax_amount,
                           s.discount, s.total, s.paid, s.change_amount, s.pay_method,
                           s.customer_id, COALESCE(c.name, '')
                    FROM sales s
                    LEFT JOIN customers c ON c.id = s.customer_id
                    WHERE s.invoice_no = @inv AND COALESCE(s.is_return, 0) = 0 AND COALESCE(s.is_held, 0) = 0
                    LIMIT 1;", _conn);
                // A null invoice number searches for the empty string.
                cmd.Parameters.AddWithValue("@inv", invoiceNo ?? "");
                using var r = cmd.ExecuteReader();
                // null means no finished sale matched. Errors also return null, with the message
                // in LastError.
                if (!r.Read()) return null;
                return new Sale
                {
                    Id = r.GetInt32(0), InvoiceNo = r.GetString(1), Date = r.GetString(2),
                    Subtotal = r.GetDouble(3), TaxAmount = r.GetDouble(4), Discount = r.GetDouble(5),
                    Total = r.GetDouble(6), Paid = r.GetDouble(7), Change = r.GetDouble(8),
                    PayMethod = r.GetString(9),
                    CustomerId = r.IsDBNull(10) ? (int?)null : r.GetInt32(10),
                    CustomerName = r.GetString(11)
                };
            }
            catch (Exception ex) { LastError = ex.Message; return null; }
        }

        /// <summary>
        /// Items come back in insertion order, with SaleId filled from the argument. A missing
        /// product name shows as an empty string because of the LEFT JOIN.
        /// </summary>
        public static List<SaleItem> GetSaleItems(int saleId)
        {
            var list = new List<SaleItem>();
            try
            {
                using var cmd = new SQLiteCommand(@"
                    SELECT si.id, si.product_id, COALESCE(p.name, ''), si.quantity, si.unit_price
                    FROM sale_items si
                    LEFT JOIN products p ON p.id = si.product_id
                    WHERE si.sale_id = @sid
                    ORDER BY si.id;", _conn);
                cmd.Parameters.AddWithValue("@sid", saleId);
                using var r = cmd.ExecuteReader();
                while (r.Read()) list.Add(new SaleItem
                {
                    Id = r.GetInt32(0), SaleId = saleId,
                    ProductId = r.GetInt32(1), ProductName = r.GetString(2),
                    Quantity = r.GetDouble(3), UnitPrice = r.GetDouble(4)
                });
            }
            catch (Exception ex) { LastError = ex.Message; }
            return list;
        }

        // ── SAVE RETURN (negative sale linked to original) ────────────────
        public static int SaveReturn(int originalSaleId, List<SaleItem> returnedItems, string payMethod)
        {
            // A null or empty item list returns 0 before any transaction starts, the same value
            // that reports a failure.
            if (returnedItems == null || returnedItems.Count == 0) return 0;
            using var tx = _conn.BeginTransaction();
            try
            {
                double returnTotal = 0;
                // The refund is the plain sum of quantity times unit price of the returned lines,
                // with no tax or discount applied. For example, 2 × 15.5 plus 1 × 9 gives 40,
                // which is stored as -40.
                foreach (var it in returnedItems) returnTotal += it.Quantity * it.UnitPrice;

                long next = MaxSaleId() + 1;
                var inv = next.ToString();
                // The return is its own sales row and takes the next invoice number like any sale.
                // Subtotal, total and paid are negative; tax and discount are 0; customer and
                // cashier are NULL; is_return is 1 and original_sale_id points at the sale being
                // returned.
                var id = ExecInsert(@"INSERT INTO sales (invoice_no, customer_id, date, subtotal, tax_rate,
                                       tax_amount, discount, total, paid, change_amount, pay_method, cashier_id,
                                       is_return, original_sale_id) VALUES
                                       (@inv, NULL, datetime('now'), @sub, 0, 0, 0, @tot, @paid, 0, @pm, NULL, 1, @orig);",
                    ("@inv", inv),
                    ("@sub", -returnTotal), ("@tot", -returnTotal), ("@paid", -returnTotal),
                    ("@pm", payMethod ?? "نقدي"),
                    ("@orig", originalSaleId));

                foreach (var it in returnedItems)
                {
                    // Item quantities are stored negated while the unit price stays positive, so
                    // each line's quantity times price carries the refund's sign.
                    Exec("INSERT INTO sale_items (sale_id, product_id, quantity, unit_price) VALUES (@s, @p, @q, @u);",
                        ("@s", id), ("@p", it.ProductId), ("@q", -it.Quantity), ("@u", it.UnitPrice));
                    // Stock rises by the positive returned quantity, inside the same transaction
                    // as the rows written above.
                    Exec("UPDATE products SET quantity = quantity + @q WHERE id = @p;",
                        ("@q", it.Quantity), ("@p", it.ProductId));
                }
                tx.Commit();
                return (int)id;
            }
            catch (Exception ex) { tx.Rollback(); LastError = ex.Message; return 0; }
        }

        // ── CUSTOMER REPORT ───────────────────────────────────────────────
        public static List<Sale> ListSalesByCustomer(int customerId, int limit = 500)
        {
            // Held carts are excluded, newest first, with at most limit rows. Returns written by
            // SaveReturn have a NULL customer_id, so they never appear in this list.
            var list = new List<Sale>();
            try
            {
                using var cmd = new SQLiteCommand(@"
                    SELECT s.id, s.invoice_no, s.date, s.subtotal, s.tax_amount,
                           s.discount, s.total, s.paid, s.change_amount, s.pay_method,
                           s.customer_id, COALESCE(c.name, ''), s.tax_rate
                    FROM sales s
                    LEFT JOIN customers c ON c.id = s.customer_id
                    WHERE s.customer_id = @cid AND COALESCE(s.is_held, 0) = 0
                    ORDER BY s.id DESC
                    LIMIT @lim;", _conn);
                cmd.Parameters.AddWithValue("@cid", customerId);
                cmd.Parameters.AddWithValue("@lim", limit);
                using var r = cmd.ExecuteReader();
                while (r.Read()) list.Add(new Sale
                {
                    Id = r.GetInt32(0), InvoiceNo = r.GetString(1), Date = r.GetString(2),
                    Subtotal = r.GetDouble(3), TaxAmount = r.GetDouble(4), Discount = r.GetDouble(5),
                    Total = r.GetDouble(6), Paid = r.GetDouble(7), Change = r.GetDouble(8),
                    PayMethod = r.GetString(9),
                    CustomerId = r.IsDBNull(10) ? (int?)null : r.GetInt32(10),
                    CustomerName = r.GetString(11), TaxRate = r.GetDouble(12)
                });
            }
            catch (Exception ex) { LastError = ex.Message; }
            return list;
        }

        /// <summary>
        /// Counts every sales row for the customer with no is_held filter, unlike
        /// ListSalesByCustomer. Errors count as 0.
        /// </summary>
        public static int CountSalesByCustomer(int customerId)
        {
            try
            {
                using var cmd = new SQLiteCommand(
                    "SELECT COUNT(*) FROM sales WHERE customer_id = @cid;", _conn);
                cmd.Parameters.AddWithValue("@cid", customerId);
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch { return 0; }
        }

        // ── SALES INVOICES ────────────────────────────────────────────────
        public static List<Sale> ListSales(int limit = 500)
        {
            // Held carts are left out while return rows stay in, so the list mixes positive and
            // negative totals. limit caps the rows, newest first.
            var list = new List<Sale>();
            try
            {
                using var cmd = new SQLiteCommand(@"
                    SELECT s.id, s.invoice_no, s.date, s.subtotal, s.tax_amount,
                           s.discount, s.total, s.paid, s.change_amount, s.pay_method,
                           s.customer_id, COALESCE(c.name, ''), s.tax_rate
                    FROM sales s
                    LEFT JOIN customers c ON c.id = s.customer_id
                    WHERE COALESCE(s.is_held, 0) = 0
                    ORDER BY s.id DESC
                    LIMIT @lim;", _conn);
                cmd.Parameters.AddWithValue("@lim", limit);
                using var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    list.Add(new Sale
                    {
                        Id = r.GetInt32(0), InvoiceNo = r.GetString(1), Date = r.GetString(2),
                        Subtotal = r.GetDouble(3), TaxAmount = r.GetDouble(4), Discount = r.GetDouble(5),
                        Total = r.GetDouble(6), Paid = r.GetDouble(7), Change = r.GetDouble(8),
                        PayMethod = r.GetString(9),
                        CustomerId = r.IsDBNull(10) ? (int?)null : r.GetInt32(10),
                        CustomerName = r.GetString(11), TaxRate = r.GetDouble(12)
                    });
                }
            }
            catch (Exception ex) { LastError = ex.Message; }
            return list;
        }

        // The highest sale id, not the row count: every invoice number is this plus one, and a
        // count shrinks when a held sale is dropped, which would give an existing number again.
        public static long MaxSaleId()
        {
            try
            {
                // COALESCE gives 0 on an empty table, so the first invoice number is "1". Errors
                // also return 0.
                using var cmd = new SQLiteCommand("SELECT COALESCE(MAX(id), 0) FROM sales;", _conn);
                return (long)cmd.ExecuteScalar();
            }
            catch { return 0; }
        }

        /// <summary>
        /// Errors, including calls made before Open, count as zero. CountProductsTotal below
        /// behaves the same way.
        /// </summary>
        public static long CountCategoriesTotal()
        {
            try { return Count("categories"); } catch { return 0; }
        }

        public static long CountProductsTotal()
        {
            try { return Count("products"); } catch { return 0; }
        }

        /// <summary>
        /// Zero and negative stock both count, and products flagged allow_no_qty are skipped.
        /// SaveSale lowers stock with no floor, so oversold products land here too.
        /// </summary>
        public static long CountOutOfStock()
        {
            try
            {
                using var cmd = new SQLiteCommand(
                    "SELECT COUNT(*) FROM products WHERE allow_no_qty = 0 AND quantity <= 0;", _conn);
                return (long)cmd.ExecuteScalar();
            }
            catch { return 0; }
        }

        // منتجات منتهية الصلاحية (تاريخها أصغر من اليوم)
        public static long CountExpired()
        {
            try
            {
                // expiry_date is compared as text against date('now'), a UTC YYYY-MM-DD string, so
                // the comparison orders correctly only for dates stored in that format. An empty
                // expiry_date is excluded.
                using var cmd = new SQLiteCommand(
                    "SELECT COUNT(*) FROM products WHERE expiry_date <> '' AND expiry_date < date('now');",
                    _conn);
                return (long)cmd.ExecuteScalar();
            }
            catch { return 0; }
        }

        // منتجات ستنتهي قريباً (خلال N يوم)
        public static long CountExpiringSoon(int days = 7)
        {
            try
            {
                // days is joined into a modifier such as '+7 days'. With the default 7, this
                // counts products expiring from today through seven days ahead, both ends
                // included. Already expired dates belong to CountExpired.
                using var cmd = new SQLiteCommand(
                    @"SELECT COUNT(*) FROM products
                      WHERE expiry_date <> ''
                        AND expiry_date >= date('now')
                        AND expiry_date <= date('now', '+' || @d || ' days');", _conn);
                cmd.Parameters.AddWithValue("@d", days);
                return (long)cmd.ExecuteScalar();
            }
            catch { return 0; }
        }

        /// <summary>
        /// Writes the sale row, its items and a stock decrement per item in one transaction. Any
        /// failure rolls everything back, stores the message in LastError and returns 0.
        /// </summary>
        public static int SaveSale(Sale sale)
        {
            using var tx = _conn.BeginTransaction();
            try
            {
                // An invoice number set by the caller is kept as given. Otherwise it is the
                // highest sale id plus one.
                if (string.IsNullOrEmpty(sale.InvoiceNo))
                {
                    long next = MaxSaleId() + 1;
                    sale.InvoiceNo = next.ToString();
                }
                var id = ExecInsert(@"INSERT INTO sales (invoice_no, customer_id, date, subtotal, tax_rate,
                                       tax_amount, discount, total, paid, change_amount, pay_method, cashier_id)
                                       VALUES (@inv, @cust, datetime('now'), @sub, @tr, @ta, @disc, @tot, @paid, @chg, @pm, @cid);",
                    ("@inv", sale.InvoiceNo),
                    ("@cust", sale.CustomerId.HasValue ? (object)sale.CustomerId.Value : DBNull.Value),
                    ("@sub", sale.Subtotal), ("@tr", sale.TaxRate), ("@ta", sale.TaxAmount),
                    ("@disc", sale.Discount), ("@tot", sale.Total), ("@paid", sale.Paid),
                    ("@chg", sale.Change), ("@pm", sale.PayMethod),
                    ("@cid", sale.CashierId > 0 ? (object)sale.CashierId : DBNull.Value));
                // Id is assigned before Commit, unlike SaveHeldSale, so after a rollback the Sale
                // object still carries the id of the row that was discarded.
                sale.Id = (int)id;

                foreach (var it in sale.Items)
                {
                    Exec("INSERT INTO sale_items (sale_id, product_id, quantity, unit_price) VALUES (@s, @p, @q, @u);",
                        ("@s", id), ("@p", it.ProductId), ("@q", it.Quantity), ("@u", it.UnitPrice));
                    // Stock is reduced with no lower bound, so a quantity can go negative;
                    // CountOutOfStock's quantity <= 0 test counts such products.
                    Exec("UPDATE products SET quantity = quantity - @q WHERE id = @p;",
                        ("@q", it.Quantity), ("@p", it.ProductId));
                }
                tx.Commit();
                return sale.Id;
            }
            catch (Exception ex) { tx.Rollback(); LastError = ex.Message; return 0; }
        }

        /// <summary>
        /// originalItems must be the items currently stored for this sale, as read by GetSaleItems,
        /// because their quantities are what gets added back. Paid, change, pay method, date and
        /// invoice number are left unchanged; only customer, amounts and items are rewritten, all
        /// in one transaction.
        /// </summary>
        public static bool UpdateSale(Sale sale, List<SaleItem> originalItems)
        {
            using var tx = _conn.BeginTransaction();
            try
            {
                // 1. إعادة المخزون الأصلي
                foreach (var it in originalItems)
                    Exec("UPDATE products SET quantity = quantity + @q WHERE id = @p;",
                        ("@q", it.Quantity), ("@p", it.ProductId));

                // 2. حذف الأصناف القديمة وإدراج الجديدة
                Exec("DELETE FROM sale_items WHERE sale_id = @sid;", ("@sid", sale.Id));
                // Stock is restored first and then reduced for the new lines. For example, a line
                // of product 5 changed from 3 to 2 units adds 3 and then subtracts 2, leaving
                // stock 1 higher than before the edit.
                foreach (var it in sale.Items)
                {
                    Exec("INSERT INTO sale_items (sale_id, product_id, quantity, unit_price) VALUES (@s,@p,@q,@u);",
                        ("@s", sale.Id), ("@p", it.ProductId), ("@q", it.Quantity), ("@u", it.UnitPrice));
                    Exec("UPDATE products SET quantity = quantity - @q WHERE id = @p;",
                        ("@q", it.Quantity), ("@p", it.ProductId));
                }

                // 3. تحديث بيانات الفاتورة
                Exec(@"UPDATE sales SET customer_id=@cust, subtotal=@sub, tax_rate=@tr,
                           tax_amount=@ta, discount=@disc, total=@tot
                       WHERE id=@id;",
                    ("@cust", sale.CustomerId.HasValue ? (object)sale.CustomerId.Value : DBNull.Value),
                    ("@sub", sale.Subtotal), ("@tr", sale.TaxRate), ("@ta", sale.TaxAmount),
                    ("@disc", sale.Discount), ("@tot", sale.Total), ("@id", sale.Id));

                tx.Commit();
                return true;
            }
            catch (Exception ex) { tx.Rollback(); LastError = ex.Message; return false; }
        }

        // ── SEED ──────────────────────────────────────────────────────────
        private static void SeedDefaults()
        {
            // admin user
            if (Count("users") == 0)
                Exec("INSERT INTO users (username, password, full_name, role) VALUES ('admin', 'admin', 'Administrator', 1);");

            // walk-in customer
            if (Count("customers") == 0)
                Exec("INSERT INTO customers (name, phone, address) VALUES (@n,@p,@a);",
                    ("@n", "عميل نقدي"), ("@p", ""), ("@a", ""));

            // default group permissions
            if (Count("group_perms") == 0)
            {
                // Group defaults are read as pairs of a group name and its permission list. This
                // block runs only while group_perms is empty, so permissions edited later through
                // SaveGroupPerms are not overwritten. INSERT OR IGNORE skips repeated pairs.
                foreach (var (grp, perms) in Perm.GroupDefaults)
                    foreach (var p in perms)
                        Exec("INSERT OR IGNORE INTO group_perms (group_name, perm) VALUES (@g, @p);",
                            ("@g", grp), ("@p", p));
            }

            // default units
            if (Count("units") == 0)
            {
                // Units are seeded only into an empty table. Once any unit exists, none of these
                // names are added again.
                var defaults = new[] { "قطعة", "علبة", "كرتون", "زوج", "متر" };
                foreach (var u in defaults)
                    Exec("INSERT OR IGNORE INTO units (name) VALUES (@n);", ("@n", u));
            }

            // ── SAMPLE CATEGORIES ─────────────────────────────────────
            int catPhones = 0, catCases = 0, catChargers = 0,
                catPowerBanks = 0, catEarphones = 0, catWatches = 0, catAccessories = 0;

            // On a database with no categories, the sample categories are created and their ids
            // kept. Otherwise the ids are found by matching these exact names. A category that was
            // renamed or deleted leaves its variable at 0, and AssignCategoryToMatching then skips
            // that category.
            if (Count("categories") == 0)
            {
                // SaveCategory returns the existing id for a name already present, so these calls
                // do not fail on a repeated name.
                catPhones      = SaveCategory("جوالات");
                catCases       = SaveCategory("كفرات وحمايات شاشة");
                catChargers    = SaveCategory("شواحن وكابلات");
                catPowerBanks  = SaveCategory("باور بانك");
                catEarphones   = SaveCategory("سماعات");
                catWatches     = SaveCategory("ساعات ذكية");
                catAccessories = SaveCategory("ذواكر وإكسسوارات");
            }
            else
            {
                // Only exact name matches fill the ids; categories with any other name are ignored
                // here.
                foreach (var c in ListCategories())
                    switch (c.Name)
                    {
                        case "جوالات": catPhones = c.Id; break;
                        case "كفرات وحمايات شاشة": catCases = c.Id; break;
                        case "شواحن وكابلات": catChargers = c.Id; break;
                        case "باور بانك": catPowerBanks = c.Id; break;
                        case "سماعات": catEarphones = c.Id; break;
                        case "ساعات ذكية": catWatches = c.Id; break;
                        case "ذواكر وإكسسوارات": catAccessories = c.Id; break;
                    }
            }

            // (Re)assign categories to any product whose category is still empty,
            // matched by keyword — runs on EVERY startup, so even products that
            // were seeded earlier (or imported without a category) get classified.
            AssignCategoryToMatching("كفرات وحمايات شاشة", catCases,
                new[] { "كفر ", "حماية شاشة", "حماية كاميرا" });
            // Each call fills only products that still have no category, so the first list that
            // matches a product wins. A name containing keywords from two lists lands in the
            // category processed earlier.
            AssignCategoryToMatching("شواحن وكابلات", catChargers,
                new[] { "شاحن", "كابل" });
            AssignCategoryToMatching("باور بانك", catPowerBanks,
                new[] { "باور بانك", "MagSafe" });
            // Some keywords end with a space, so they match only where another word follows the
            // term inside the product name.
            AssignCategoryToMatching("ساعات ذكية", catWatches,
                new[] { "Apple Watch", "Galaxy Watch", "ساعة " });
            AssignCategoryToMatching("سماعات", catEarphones,
                new[] { "AirPods", "Galaxy Buds", "Redmi Buds", "سماعة" });
            AssignCategoryToMatching("ذواكر وإكسسوارات", catAccessories,
                new[] { "ذاكرة", "Pencil", "حامل", "ستاند" });

            // Phones last so unclassified models land in جوالات.
            AssignCategoryToMatching("جوالات", catPhones,
                new[] { "آيفون", "سامسونج S", "سامسونج A", "شاومي", "هواوي", "ريدمي", "نوفا" });

            // Special case: products whose name starts with "كفر " or "حماية "
            // while incorrectly sitting under جوالات get re-homed to its real
            // category — safe as db `SeedDefaults` only runs once per startup.
            if (catCases > 0 && catPhones > 0)
                Exec(@"UPDATE products SET category_id=@cat
                           WHERE category_id=@phones
                             AND (name LIKE 'كفر %' OR name LIKE 'حماية %');",
                    ("@cat", catCases), ("@phones", catPhones));
        }

        /// <summary>
        /// A category id of 0 or less skips all updates. Each keyword becomes a %keyword% LIKE
        /// pattern, and SQLite's LIKE ignores case only for ASCII letters. Only rows with
        /// category_id IS NULL change, so products that already have a category keep it.
        /// </summary>
        private static void AssignCategoryToMatching(string categoryLabel, int categoryId, string[] keywords)
        {
            if (categoryId <= 0) return;
            foreach (var kw in keywords)
                Exec(@"UPDATE products SET category_id = @cat
                       WHERE category_id IS NULL AND name LIKE @kw;",
                    ("@cat", categoryId), ("@kw", "%" + kw + "%"));
        }

        private static void AddShipmentSeed(int supplierId, (int productId, double qty, double cost)[] items)
        {
            using var tx = _conn.BeginTransaction();
            var shId = ExecInsert("INSERT INTO shipments (supplier_id, date) VALUES (@s, datetime('now'));",
                ("@s", supplierId));
            double total = 0;
            foreach (var it in items)
            {
                total += it.qty * it.cost;
                Exec("INSERT INTO shipment_items (shipment_id, product_id, quantity, cost_price) VALUES (@sh,@p,@q,@c);",
                    ("@sh", shId), ("@p", it.productId), ("@q", it.qty), ("@c", it.cost));
                Exec("UPDATE products SET quantity = quantity + @q WHERE id = @p;",
                    ("@q", it.qty), ("@p", it.productId));
            }
            Exec("UPDATE shipments SET total = @t WHERE id = @id;", ("@t", total), ("@id", shId));
            tx.Commit();
        }

        // ── AUTH ──────────────────────────────────────────────────────────
        public static bool AuthenticateUser(string username, string password, out UserInfo user)
        {
            // Matches username and password exactly in SQL. With no match, user stays null and
            // LastError gets a fixed message; a query error puts the exception text there instead.
            user = null;
            try
            {
                using var cmd = new SQLiteCommand(
                    "SELECT id, username, full_name, role FROM users WHERE username = @u AND password = @p LIMIT 1;", _conn);
                cmd.Parameters.AddWithValue("@u", username);
                cmd.Parameters.AddWithValue("@p", password);
                using var r = cmd.ExecuteReader();
                if (r.Read())
                {
                    user = new UserInfo { Id = r.GetInt32(0), Username = r.GetString(1), FullName = r.GetString(2), Role = r.GetInt32(3) };
                    return true;
                }
                LastError = "بيانات الدخول غير صحيحة";
                return false;
            }
            catch (Exception ex) { LastError = ex.Message; return false; }
        }

        // ── SETTINGS ──────────────────────────────────────────────────────
        public static BusinessSettings LoadSettings()
        {
            // Always returns a BusinessSettings: on failure or a missing row it keeps the type's
            // own defaults. The COALESCE fallbacks repeat the column defaults from the migrations.
            var s = new BusinessSettings();
            try
            {
                using var cmd = new SQLiteCommand(
                    @"SELECT business_name, commercial_reg, address, phone,
                             tax_number, tax_rate, logo_path,
                             COALESCE(branch_name, 'الرئيسي'),
                             COALESCE(tax_enabled, 1),
                             COALESCE(pay_cash_enabled, 1),
                             COALESCE(pay_card_enabled, 1),
                             COALESCE(pay_transfer_enabled, 0),
                             COALESCE(pay_credit_enabled, 1),
                             COALESCE(default_pay_method, 'نقدي'),
                             COALESCE(invoice_footer_message, 'شكراً لزيارتكم'),
                             COALESCE(invoice_terms, ''),
                             COALESCE(print_twice, 0),
                             COALESCE(restaurant_mode, 0)
                      FROM settings WHERE id = 1;", _conn);
                using var r = cmd.ExecuteReader();
                if (r.Read())
                {
                    s.Name              = r.GetString(0);
                    s.CommercialReg     = r.GetString(1);
                    s.Address           = r.GetString(2);
                    s.Phone             = r.GetString(3);
                    s.TaxNumber         = r.GetString(4);
                    s.TaxRate           = r.GetDouble(5);
                    s.LogoPath          = r.GetString(6);
                    s.BranchName        = r.GetString(7);
                    // Integer flags become booleans by != 0, so any nonzero stored value reads as
                    // enabled.
                    s.TaxEnabled        = r.GetInt32(8) != 0;
                    s.PayCashEnabled    = r.GetInt32(9) != 0;
                    s.PayCardEnabled    = r.GetInt32(10) != 0;
                    s.PayTransferEnabled= r.GetInt32(11) != 0;
                    s.PayCreditEnabled  = r.GetInt32(12) != 0;
                    s.DefaultPayMethod  = r.GetString(13);
                    s.InvoiceFooterMessage = r.GetString(14);
                    s.InvoiceTerms         = r.GetString(15);
                    s.PrintTwice           = r.GetInt32(16) != 0;
                    s.RestaurantMode       = r.GetInt32(17) != 0;
                }
            }
            catch (Exception ex) { LastError = ex.Message; }
            return s;
        }

        // ── DASHBOARD ─────────────────────────────────────────────────────
        public static DashboardStats GetDashboardStats()
        {
            // Totals cover all time. Sales exclude held carts and returns, so refunds do not lower
            // SalesTotal. Purchases sum shipment totals, which CreateShipment stores with tax
            // included. A failure partway through leaves the remaining fields at their defaults.
            var stats = new DashboardStats();
            try
            {
                using var cmdSales = new SQLiteCommand("SELECT COALESCE(SUM(total),0) FROM sales WHERE COALESCE(is_held,0)=0 AND COALESCE(is_return,0)=0;", _conn);
                stats.SalesTotal = Convert.ToDouble(cmdSales.ExecuteScalar());

                using var cmdPur = new SQLiteCommand("SELECT COALESCE(SUM(total),0) FROM shipments;", _conn);
                stats.PurchasesTotal = Convert.ToDouble(cmdPur.ExecuteScalar());

                using var cmdExp = new SQLiteCommand("SELECT COALESCE(SUM(amount),0) FROM expenses;", _conn);
                stats.ExpensesTotal = Convert.ToDouble(cmdExp.ExecuteScalar());

                using var cmdCust = new SQLiteCommand("SELECT COUNT(*) FROM customers;", _conn);
                stats.CustomerCount = Convert.ToInt64(cmdCust.ExecuteScalar());
            }
            catch (Exception ex) { LastError = ex.Message; }
            return stats;
        }

        public static TodayStats GetTodayStats()
        {
            var t = new TodayStats();
            try
            {
                // Today is the local date. Each sale's stored date is converted with
                // date(date,'localtime') before comparing, because sales are stamped with UTC
                // datetime('now').
                var today = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                using var cmd = new SQLiteCommand(
                    "SELECT COALESCE(SUM(total),0), COUNT(*) FROM sales WHERE COALESCE(is_held,0)=0 AND COALESCE(is_return,0)=0 AND date(date,'localtime')=@d;", _conn);
                cmd.Parameters.AddWithValue("@d", today);
                using var rd = cmd.ExecuteReader();
                if (rd.Read()) { t.SalesToday = Convert.ToDouble(rd[0]); t.InvoicesToday = Convert.ToInt32(rd[1]); }
                t.OutOfStock = CountOutOfStock();

                // ── ذمم مدينة: فواتير آجل لم تُسدَّد بالكامل ──
                using var recCmd = new SQLiteCommand(@"
                    SELECT COALESCE(SUM(total - paid), 0), COUNT(*)
                    FROM sales
                    WHERE COALESCE(is_held,0)=0
                      AND COALESCE(is_return,0)=0
                      AND total > paid;", _conn);
                // Receivables cover all time, not just today: every finished non-return sale with
                // total above paid adds total - paid. For example, a sale of 100 with 60 paid adds
                // 40 to the total and 1 to the count.
                using var recRd = recCmd.ExecuteReader();
                if (recRd.Read())
                {
                    t.ReceivablesTotal = Convert.ToDouble(recRd[0]);
                    t.ReceivablesCount = Convert.ToInt32(recRd[1]);
                }
            }
            catch (Exception ex) { LastError = ex.Message; }
            return t;
        }

        /// <summary>
        /// Writes every column of the singleton row in one UPDATE. Null strings become empty; a
        /// blank branch name or default pay method falls back to the same literal as the schema
        /// default; the branch name is trimmed.
        /// </summary>
        public static bool SaveSettings(BusinessSettings s)
        {
            try
            {
                Exec(@"UPDATE settings SET business_name=@n, commercial_reg=@cr, address=@a,
                       phone=@ph, tax_number=@tn, tax_rate=@tr, logo_path=@lp,
                       branch_name=@br, tax_enabled=@te,
                       pay_cash_enabled=@pc, pay_card_enabled=@pk,
                       pay_transfer_enabled=@pt, pay_credit_enabled=@pj,
                       default_pay_method=@dpm,
                       invoice_footer_message=@foot, invoice_terms=@term,
                       print_twice=@px2, restaurant_mode=@rm
                       WHERE id = 1;",
                    ("@n",   s.Name            ?? ""),
                    ("@cr",  s.CommercialReg   ?? ""),
                    ("@a",   s.Address         ?? ""),
                    ("@ph",  s.Phone           ?? ""),
                    ("@tn",  s.TaxNumber       ?? ""),
                    ("@tr",  s.TaxRate),
                    ("@lp",  s.LogoPath        ?? ""),
                    ("@br",  string.IsNullOrWhiteSpace(s.BranchName) ? "الرئيسي" : s.BranchName.Trim()),
                    ("@te",  s.TaxEnabled         ? 1 : 0),
                    ("@pc",  s.PayCashEnabled     ? 1 : 0),
                    ("@pk",  s.PayCardEnabled     ? 1 : 0),
                    ("@pt",  s.PayTransferEnabled ? 1 : 0),
                    ("@pj",  s.PayCreditEnabled   ? 1 : 0),
                    ("@dpm", string.IsNullOrWhiteSpace(s.DefaultPayMethod) ? "نقدي" : s.DefaultPayMethod),
                    ("@foot", s.InvoiceFooterMessage ?? ""),
                    ("@term", s.InvoiceTerms ?? ""),
                    ("@px2",  s.PrintTwice       ? 1 : 0),
                    ("@rm",   s.RestaurantMode   ? 1 : 0));
                return true;
            }
            catch (Exception ex) { LastError = ex.Message; return false; }
        }

        // ── SUPPLIERS ─────────────────────────────────────────────────────
        public static List<Supplier> ListSuppliers()
        {
            // No try/catch here: query errors reach the caller instead of LastError. Suppliers are
            // ordered by name.
            var list = new List<Supplier>();
            using var cmd = new SQLiteCommand("SELECT id, name, phone, address, tax_number, notes FROM suppliers ORDER BY name;", _conn);
            using var r = cmd.ExecuteReader();
            while (r.Read()) list.Add(new Supplier
            {
                Id = r.GetInt32(0), Name = r.GetString(1), Phone = r.GetString(2),
                Address = r.GetString(3), TaxNumber = r.GetString(4), Notes = r.GetString(5)
            });
            return list;
        }

        /// <summary>
        /// Id 0 means a new row, and the insert's rowid is written back into s.Id. Any other Id
        /// updates that row; an Id with no row changes nothing and is still returned. Null fields
        /// reach NOT NULL columns as NULL and throw to the caller.
        /// </summary>
        public static int SaveSupplier(Supplier s)
        {
            if (s.Id == 0)
            {
                var id = ExecInsert(@"INSERT INTO suppliers (name, phone, address, tax_number, notes)
                     VALUES (@n,@p,@a,@t,@nt);",
                    ("@n", s.Name), ("@p", s.Phone), ("@a", s.Address), ("@t", s.TaxNumber), ("@nt", s.Notes));
                s.Id = (int)id;
                return s.Id;
            }
            else
            {
                Exec(@"UPDATE suppliers SET name=@n, phone=@p, address=@a, tax_number=@t, notes=@nt WHERE id=@id;",
                    ("@n", s.Name), ("@p", s.Phone), ("@a", s.Address), ("@t", s.TaxNumber), ("@nt", s.Notes), ("@id", s.Id));
                return s.Id;
            }
        }

        /// <summary>
        /// The supplier's products get supplier_id NULL. A supplier with any shipment makes this
        /// throw, because shipments RESTRICT the delete.
        /// </summary>
        public static void DeleteSupplier(int id)
        {
            Exec("DELETE FROM suppliers WHERE id=@id;", ("@id", id));
        }

        // ── CUSTOMERS ─────────────────────────────────────────────────────
        public static List<Customer> ListCustomers()
        {
            var list = new List<Customer>();
            using var cmd = new SQLiteCommand("SELECT id, name, phone, address, notes FROM customers ORDER BY name;", _conn);
            using var r = cmd.ExecuteReader();
            while (r.Read()) list.Add(new Customer
            {
                Id = r.GetInt32(0), Name = r.GetString(1), Phone = r.GetString(2),
                Address = r.GetString(3), Notes = r.GetString(4)
            });
            return list;
        }

        /// <summary>
        /// Same insert-or-update rule as SaveSupplier: Id 0 inserts and receives the new rowid;
        /// errors propagate.
        /// </summary>
        public static int SaveCustomer(Customer c)
        {
            if (c.Id == 0)
            {
                var id = ExecInsert("INSERT INTO customers (name, phone, address, notes) VALUES (@n,@p,@a,@nt);",
                    ("@n", c.Name), ("@p", c.Phone), ("@a", c.Address), ("@nt", c.Notes));
                c.Id = (int)id;
                return c.Id;
            }
            else
            {
                Exec("UPDATE customers SET name=@n, phone=@p, address=@a, notes=@nt WHERE id=@id;",
                    ("@n", c.Name), ("@p", c.Phone), ("@a", c.Address), ("@nt", c.Notes), ("@id", c.Id));
                return c.Id;
            }
        }

        /// <summary>
        /// The customer's sales stay, with customer_id set to NULL, and reports then show them with
        /// an empty customer name.
        /// </summary>
        public static void DeleteCustomer(int id)
        {
            Exec("DELETE FROM customers WHERE id=@id;", ("@id", id));
        }

        // ── EMPLOYEES (الموظفين) ──────────────────────────────────────────
        public static List<Employee> ListEmployees()
        {
            // Merges two sources: every employees row, plus every users row with role 1 under the
            // fixed management group label. User rows get a negated id (user 1 becomes -1) so they
            // differ from employee ids, and their name falls back to username when full_name is
            // empty.
            var list = new List<Employee>();
            try
            {
                // Regular employees from employees table
                using var cmd = new SQLiteCommand(@"
                    SELECT id, name, phone, password, group_name, notes FROM employees
                    UNION ALL
                    SELECT -id, COALESCE(NULLIF(full_name,''),username), '', password, 'الإدارة', ''
                    FROM users WHERE role=1
                    ORDER BY group_name, name;", _conn);
                using var r = cmd.ExecuteReader();
                while (r.Read()) list.Add(new Employee
                {
                    Id = r.GetInt32(0), Name = r.GetString(1), Phone = r.GetString(2),
                    Password = r.GetString(3), GroupName = r.GetString(4), Notes = r.GetString(5)
                });
            }
            catch (Exception ex) { LastError = ex.Message; }
            return list;
        }

        /// <summary>
        /// Id 0 inserts and anything else updates. The negative ids that ListEmployees gives to
        /// user rows match no employees row, so saving one of them updates nothing. Null fields
        /// fall back to empty strings and the cashier group label.
        /// </summary>
        public static int SaveEmployee(Employee e)
        {
            if (e.Id == 0)
            {
                var id = ExecInsert(@"INSERT INTO employees (name, phone, password, group_name, notes)
                     VALUES (@n,@p,@pw,@g,@nt);",
                    ("@n", e.Name ?? ""), ("@p", e.Phone ?? ""), ("@pw", e.Password ?? ""),
                    ("@g", e.GroupName ?? "الكاشير"), ("@nt", e.Notes ?? ""));
                e.Id = (int)id;
                return e.Id;
            }
            else
            {
                Exec(@"UPDATE employees SET name=@n, phone=@p, password=@pw, group_name=@g, notes=@nt
                     WHERE id=@id;",
                    ("@n", e.Name ?? ""), ("@p", e.Phone ?? ""), ("@pw", e.Password ?? ""),
                    ("@g", e.GroupName ?? "الكاشير"), ("@nt", e.Notes ?? ""), ("@id", e.Id));
                return e.Id;
            }
        }

        /// <summary>
        /// The employee's permission overrides go with it through the emp_perms cascade.
        /// </summary>
        public static void DeleteEmployee(int id)
        {
            Exec("DELETE FROM employees WHERE id=@id;", ("@id", id));
        }

        // ── DAILY CLOSING ─────────────────────────────────────────────────
        public static List<DailyClosingRow> GetDailyClosing(DateTime date)
        {
            var list = new List<DailyClosingRow>();
            var d = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            try
            {
                // Groups one day's sales by cashier id. Held carts are filtered inside each SUM
                // rather than in WHERE, so a cashier with only held carts that day still gets a
                // row of zeros. Returns add the absolute value of their negative totals.
                using var cmd = new SQLiteCommand(@"
                    SELECT
                        s.cashier_id,
                        COALESCE(u.full_name, u.username, 'بدون كاشير') AS name,
                        COALESCE(u.role, 0)                              AS role,
                        SUM(CASE WHEN COALESCE(s.is_return,0)=0 AND COALESCE(s.is_held,0)=0
                                 THEN s.total ELSE 0 END)                AS sales,
                        SUM(CASE WHEN COALESCE(s.is_return,0)=0 AND COALESCE(s.is_held,0)=0
                                 THEN s.discount ELSE 0 END)             AS discount,
                        SUM(CASE WHEN COALESCE(s.is_return,0)=1
                                 THEN ABS(s.total) ELSE 0 END)           AS returns,
                        SUM(CASE WHEN COALESCE(s.is_return,0)=0 AND COALESCE(s.is_held,0)=0
                                       AND s.total > s.paid
                                 THEN s.total - s.paid ELSE 0 END)       AS credit
                    FROM sales s
                    LEFT JOIN users u ON u.id = s.cashier_id
                    WHERE date(s.date, 'localtime') = @d
                    GROUP BY s.cashier_id, u.full_name, u.username, u.role
                    ORDER BY name;", _conn);
                cmd.Parameters.AddWithValue("@d", d);
                using var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    // SaveReturn stores returns with a NULL cashier, so all of the day's returns
                    // fall into the row with id 0 and the no-cashier label, together with sales
                    // that had no cashier.
                    var cashierId = r.IsDBNull(0) ? 0 : r.GetInt32(0);
                    var name      = r.IsDBNull(1) ? "بدون كاشير" : r.GetString(1);
                    var role      = r.IsDBNull(2) ? 0 : r.GetInt32(2);
                    var sales     = r.IsDBNull(3) ? 0.0 : r.GetDouble(3);
                    var discount  = r.IsDBNull(4) ? 0.0 : r.GetDouble(4);
                    var returns   = r.IsDBNull(5) ? 0.0 : r.GetDouble(5);
                    var credit    = r.IsDBNull(6) ? 0.0 : r.GetDouble(6);
                    // Roles 1 and 2 map to group labels. Anything else, including the 0 used when
                    // no user matched, gets a dash.
                    var group     = role == 1 ? "الإدارة" : (role == 2 ? "الكاشير" : "—");
                    // Net is sales minus returns minus credit, and Shortage is always 0 here. For
                    // example, 1000 sold, 50 returned and 200 unpaid gives a net of 750.
                    list.Add(new DailyClosingRow
                    {
                        CashierId   = cashierId,
                        CashierName = name,
                        GroupLabel  = group,
                        Sales       = sales,
                        Discount    = discount,
                        Returns     = returns,
                        Credit      = credit,
                        Shortage    = 0,
                        Net         = sales - returns - credit
                    });
                }
            }
            catch (Exception ex) { LastError = ex.Message; }
            return list;
        }

        // ── تجميع المبيعات حسب طريقة الدفع لليوم ──
        public static Dictionary<string, double> GetPayMethodSums(DateTime date)
        {
            // Keys compare case-insensitively, so the += branch merges groups that differ only in
            // ASCII case, which SQL GROUP BY keeps apart. A null pay method is reported under the
            // cash label.
            var dict = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            var d = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            try
            {
                using var cmd = new SQLiteCommand(
                    @"SELECT COALESCE(pay_method,'نقدي'), COALESCE(SUM(total),0) FROM sales
                      WHERE date(date,'localtime')=@d AND COALESCE(is_held,0)=0 AND COALESCE(is_return,0)=0
                      GROUP BY pay_method;", _conn);
                cmd.Parameters.AddWithValue("@d", d);
                using var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    var pm  = r.IsDBNull(0) ? "نقدي" : r.GetString(0);
                    var amt = r.IsDBNull(1) ? 0.0    : r.GetDouble(1);
                    if (dict.ContainsKey(pm)) dict[pm] += amt;
                    else dict[pm] = amt;
                }
            }
            catch (Exception ex) { LastError = ex.Message; }
            return dict;
        }

        // ── SALES REPORT ─────────────────────────────────────────────────
        public static List<Sale> GetSalesReport(DateTime from, DateTime to)
        {
            var list = new List<Sale>();
            try
            {
                // from and to are compared as local calendar dates, both ends inclusive; the time
                // of day on the DateTime arguments is ignored. The cashier name falls back from
                // full name to username to empty.
                using var cmd = new SQLiteCommand(@"
                    SELECT s.id, s.invoice_no, s.date, s.subtotal, s.tax_amount,
                           s.discount, s.total, s.paid, s.change_amount, s.pay_method,
                           s.customer_id, COALESCE(c.name,''),
                           COALESCE(u.full_name, u.username, '')
                    FROM sales s
                    LEFT JOIN customers c ON c.id = s.customer_id
                    LEFT JOIN users     u ON u.id = s.cashier_id
                    WHERE COALESCE(s.is_held,0)=0 AND COALESCE(s.is_return,0)=0
                      AND date(s.date,'localtime') BETWEEN @f AND @t
                    ORDER BY s.id DESC;", _conn);
                cmd.Parameters.AddWithValue("@f", from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                cmd.Parameters.AddWithValue("@t", to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                using var r = cmd.ExecuteReader();
                while (r.Read()) list.Add(new Sale
                {
                    Id = r.GetInt32(0), InvoiceNo = r.GetString(1), Date = r.GetString(2),
                    Subtotal = r.GetDouble(3), TaxAmount = r.GetDouble(4),
                    Discount = r.GetDouble(5), Total = r.GetDouble(6),
                    Paid = r.GetDouble(7), Change = r.GetDouble(8), PayMethod = r.GetString(9),
                    CustomerId = r.IsDBNull(10) ? (int?)null : r.GetInt32(10),
                    CustomerName = r.GetString(11),
                    CashierName  = r.GetString(12)
                });
            }
            catch (Exception ex) { LastError = ex.Message; }
            return list;
        }

        public static List<Sale> GetReturnsReport(DateTime from, DateTime to)
        {
            var list = new List<Sale>();
            try
            {
                // Totals come back negative, as SaveReturn stores them. CashierName is empty for
                // returns written by SaveReturn, because they store no cashier.
                using var cmd = new SQLiteCommand(@"
                    SELECT s.id, s.invoice_no, s.date, s.subtotal, s.tax_amount,
                           s.discount, s.total, s.paid, s.change_amount, s.pay_method,
                           s.customer_id, COALESCE(c.name,''),
                           COALESCE(u.full_name, u.username, '')
                    FROM sales s
                    LEFT JOIN customers c ON c.id = s.customer_id
                    LEFT JOIN users     u ON u.id = s.cashier_id
                    WHERE COALESCE(s.is_return,0)=1
                      AND date(s.date,'localtime') BETWEEN @f AND @t
                    ORDER BY s.id DESC;", _conn);
                cmd.Parameters.AddWithValue("@f", from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                cmd.Parameters.AddWithValue("@t", to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                using var r = cmd.ExecuteReader();
                while (r.Read()) list.Add(new Sale
                {
                    Id = r.GetInt32(0), InvoiceNo = r.GetString(1), Date = r.GetString(2),
                    Subtotal = r.GetDouble(3), TaxAmount = r.GetDouble(4),
                    Discount = r.GetDouble(5), Total = r.GetDouble(6),
                    Paid = r.GetDouble(7), Change = r.GetDouble(8), PayMethod = r.GetString(9),
                    CustomerId = r.IsDBNull(10) ? (int?)null : r.GetInt32(10),
                    CustomerName = r.GetString(11),
                    CashierName  = r.GetString(12)
                });
            }
            catch (Exception ex) { LastError = ex.Message; }
            return list;
        }

        public static List<ProductMovementRow> GetProductMovement(DateTime from, DateTime to)
        {
            var list = new List<ProductMovementRow>();
            try
            {
                // Sums sold quantity and revenue per product over finished non-return sales in the
                // range; returned units are not subtracted. Inner joins leave out products with no
                // sales in the range. stock is the current quantity, not the quantity at the end
                // of the range.
                using var cmd = new SQLiteCommand(@"
                    SELECT p.id, p.name, COALESCE(cat.name,''),
                           SUM(si.quantity)               AS qty_sold,
                           SUM(si.quantity * si.unit_price) AS revenue,
                           p.quantity                     AS stock
                    FROM sale_items si
                    JOIN products p   ON p.id  = si.product_id
                    LEFT JOIN categories cat ON cat.id = p.category_id
                    JOIN sales s      ON s.id  = si.sale_id
                    WHERE COALESCE(s.is_held,0)=0 AND COALESCE(s.is_return,0)=0
                      AND date(s.date,'localtime') BETWEEN @f AND @t
                    GROUP BY p.id, p.name, cat.name, p.quantity
                    ORDER BY qty_sold DESC;", _conn);
                cmd.Parameters.AddWithValue("@f", from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                cmd.Parameters.AddWithValue("@t", to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                using var r = cmd.ExecuteReader();
                while (r.Read()) list.Add(new ProductMovementRow
                {
                    ProductId   = r.GetInt32(0), ProductName  = r.GetString(1),
                    CategoryName= r.GetString(2),
                    QtySold     = r.IsDBNull(3) ? 0 : r.GetDouble(3),
                    Revenue     = r.IsDBNull(4) ? 0 : r.GetDouble(4),
                    CurrentStock= r.GetDouble(5)
                });
            }
            catch (Exception ex) { LastError = ex.Message; }
            return list;
        }

        public static List<CustomerBalanceRow> GetCustomerReport()
        {
            var list = new List<CustomerBalanceRow>();
            try
            {
                // The held filter sits in the LEFT JOIN condition, not in WHERE, so customers with
                // no sales still appear with a zero count and zero totals. Returns carry no
                // customer id, so in practice the count covers finished sales only.
                using var cmd = new SQLiteCommand(@"
                    SELECT c.id, c.name, c.phone,
                           COUNT(s.id)                                           AS inv_count,
                           COALESCE(SUM(CASE WHEN COALESCE(s.is_return,0)=0
                                            THEN s.total ELSE 0 END),0)          AS total_sales,
                           COALESCE(SUM(CASE WHEN COALESCE(s.is_return,0)=0
                                            THEN s.paid ELSE 0 END),0)           AS total_paid
                    FROM customers c
                    LEFT JOIN sales s ON s.customer_id = c.id
                                     AND COALESCE(s.is_held,0)=0
                    GROUP BY c.id, c.name, c.phone
                    ORDER BY total_sales DESC;", _conn);
                using var r = cmd.ExecuteReader();
                while (r.Read()) list.Add(new CustomerBalanceRow
                {
                    CustomerId   = r.GetInt32(0), CustomerName = r.GetString(1),
                    Phone        = r.GetString(2),
                    InvoiceCount = r.GetInt32(3),
                    TotalSales   = r.GetDouble(4),
                    TotalPaid    = r.GetDouble(5)
                });
            }
            catch (Exception ex) { LastError = ex.Message; }
            return list;
        }

        public static List<Sale> GetReceivables()
        {
            var list = new List<Sale>();
            try
            {
                // Lists every finished non-return sale whose total exceeds paid, newest date
                // first. The amount still owed on each is Total - Paid on the returned objects.
                using var cmd = new SQLiteCommand(@"
                    SELECT s.id, s.invoice_no, s.date, s.subtotal, s.tax_amount,
                           s.discount, s.total, s.paid, s.change_amount, s.pay_method,
                           s.customer_id, COALESCE(c.name,''),
                           COALESCE(u.full_name, u.username, '')
                    FROM sales s
                    LEFT JOIN customers c ON c.id = s.customer_id
                    LEFT JOIN users     u ON u.id = s.cashier_id
                    WHERE COALESCE(s.is_held,0)=0 AND COALESCE(s.is_return,0)=0
                      AND s.total > s.paid
                    ORDER BY s.date DESC;", _conn);
                using var r = cmd.ExecuteReader();
                while (r.Read()) list.Add(new Sale
                {
                    Id = r.GetInt32(0), InvoiceNo = r.GetString(1), Date = r.GetString(2),
                    Subtotal = r.GetDouble(3), TaxAmount = r.GetDouble(4),
                    Discount = r.GetDouble(5), Total = r.GetDouble(6),
                    Paid = r.GetDouble(7), Change = r.GetDouble(8), PayMethod = r.GetString(9),
                    CustomerId = r.IsDBNull(10) ? (int?)null : r.GetInt32(10),
                    CustomerName = r.GetString(11),
                    CashierName  = r.GetString(12)
                });
            }
            catch (Exception ex) { LastError = ex.Message; }
            return list;
        }

        public static int CountEmployeesByGroup(string groupName)
        {
            try
            {
                // Counts only the employees table, so users that ListEmployees shows under the
                // management label are not included.
                using var cmd = new SQLiteCommand(
                    "SELECT COUNT(*) FROM employees WHERE group_name = @g;", _conn);
                cmd.Parameters.AddWithValue("@g", groupName ?? "");
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch { return 0; }
        }

        // ── PRODUCTS ──────────────────────────────────────────────────────
        public static List<Product> ListProducts()
        {
            var list = new List<Product>();
            // No try/catch here: errors propagate. Ordering by category name puts products without
            // a category first, because SQLite sorts NULL before any text.
            using var cmd = new SQLiteCommand(@"
                SELECT p.id, p.barcode, p.name, p.supplier_id, COALESCE(s.name,''),
                       p.cost_price, p.sell_price, p.quantity, p.unit, p.notes,
                       p.allow_no_qty, p.expiry_date, p.image_path,
                       p.category_id, COALESCE(c.name,''), p.is_taxable,
                       COALESCE(p.discount_value,0), COALESCE(p.discount_type,'%'),
                       COALESCE(p.discount_from,''),  COALESCE(p.discount_to,'')
                FROM products p
                LEFT JOIN suppliers  s ON s.id = p.supplier_id
                LEFT JOIN categories c ON c.id = p.category_id
                ORDER BY c.name, p.name;", _conn);
            using var r = cmd.ExecuteReader();
            // The discount columns are wrapped in COALESCE and still null-checked here, falling
            // back to '%' and empty strings.
            while (r.Read()) list.Add(new Product
            {
                Id         = r.GetInt32(0),
                Barcode    = r.GetString(1),
                Name       = r.GetString(2),
                SupplierId = r.IsDBNull(3)  ? (int?)null : r.GetInt32(3),
                SupplierName = r.GetString(4),
                CostPrice  = r.GetDouble(5),
                SellPrice  = r.GetDouble(6),
                Quantity   = r.GetDouble(7),
                Unit       = r.GetString(8),
                Notes      = r.GetString(9),
                AllowNoQty = r.GetInt32(10) != 0,
                ExpiryDate = r.GetString(11),
                ImagePath  = r.GetString(12),
                CategoryId = r.IsDBNull(13) ? (int?)null : r.GetInt32(13),
                CategoryName     = r.GetString(14),
                IsTaxable        = r.GetInt32(15) != 0,
                DiscountValue    = r.IsDBNull(16) ? 0    : r.GetDouble(16),
                DiscountType     = r.IsDBNull(17) ? "%"  : r.GetString(17),
                DiscountFrom     = r.IsDBNull(18) ? ""   : r.GetString(18),
                DiscountTo       = r.IsDBNull(19) ? ""   : r.GetString(19)
            });
            return list;
        }

        public static int SaveProduct(Product p)
        {
            var allowNoQty    = p.AllowNoQty    ? 1 : 0;
            var isTaxable     = p.IsTaxable     ? 1 : 0;
            // منع تكرار الباركود — لأن Scanner يبحث بالباركود ويختار أول تطابق فقط
            var bc = (p.Barcode ?? "").Trim();
            // A non-empty trimmed barcode must not belong to another product; id <> @id lets a
            // product keep its own. On a clash it returns 0 and LastError names the product that
            // holds the barcode. Empty barcodes skip the check, so many products can have none.
            if (!string.IsNullOrEmpty(bc))
            {
                using (var chk = new SQLiteCommand(
                    "SELECT id, name FROM products WHERE barcode = @bc AND id <> @id LIMIT 1;", _conn))
                {
                    chk.Parameters.AddWithValue("@bc", bc);
                    chk.Parameters.AddWithValue("@id", p.Id);
                    using (var rdr = chk.ExecuteReader())
                    {
                        if (rdr.Read())
                        {
                            LastError = $"الباركود \"{bc}\" مستخدم مسبقاً للمنتج: {rdr.GetString(1)}";
                            return 0;
                        }
                    }
                }
            }
            // The trimmed barcode is used only for the duplicate check; p.Barcode is stored
            // exactly as given.
            if (p.Id == 0)
            {
                var id = ExecInsert(@"
                    INSERT INTO products
                      (barcode, name, supplier_id, cost_price, sell_price,
                       quantity, unit, notes, allow_no_qty, expiry_date, image_path,
                       category_id, is_taxable,
                       discount_value, discount_type, discount_from, discount_to)
                    VALUES (@bc,@n,@s,@c,@sp,@q,@u,@nt,@anq,@ex,@ip,@cat,@tax,
                            @dv,@dt,@df,@dto);",
                    ("@bc",  p.Barcode),
                    ("@n",   p.Name),
                    ("@s",   p.SupplierId ?? (object)DBNull.Value),
                    ("@c",   p.CostPrice),  ("@sp",  p.SellPrice),
                    ("@q",   p.Quantity),   ("@u",   p.Unit),
                    ("@nt",  p.Notes),
                    ("@anq", allowNoQty),   ("@ex",  p.ExpiryDate ?? ""),
                    ("@ip",  p.ImagePath  ?? ""),
                    ("@cat", p.CategoryId ?? (object)DBNull.Value),
                    ("@tax", isTaxable),
                    ("@dv",  p.DiscountValue),
                    ("@dt",  p.DiscountType ?? "%"),
                    ("@df",  p.DiscountFrom ?? ""),
                    ("@dto", p.DiscountTo   ?? ""));
                p.Id = (int)id;
                return p.Id;
            }
            else
            {
                // The update writes quantity from p.Quantity, replacing the stored stock value
                // rather than adjusting it.
                Exec(@"
                UPDATE products SET barcode=@bc, name=@n, supplier_id=@s,
                  cost_price=@c, sell_price=@sp, quantity=@q, unit=@u, notes=@nt,
                  allow_no_qty=@anq, expiry_date=@ex, image_path=@ip,
                  category_id=@cat, is_taxable=@tax,
                  discount_value=@dv, discount_type=@dt,
                  discount_from=@df, discount_to=@dto
                WHERE id=@id;",
                    ("@bc",  p.Barcode),
                    ("@n",   p.Name),
                    ("@s",   p.SupplierId ?? (object)DBNull.Value),
                    ("@c",   p.CostPrice),  ("@sp",  p.SellPrice),
                    ("@q",   p.Quantity),   ("@u",   p.Unit),
                    ("@nt",  p.Notes),
                    ("@anq", allowNoQty),   ("@ex",  p.ExpiryDate ?? ""),
                    ("@ip",  p.ImagePath  ?? ""),
                    ("@cat", p.CategoryId ?? (object)DBNull.Value),
                    ("@tax", isTaxable),
                    ("@dv",  p.DiscountValue),
                    ("@dt",  p.DiscountType ?? "%"),
                    ("@df",  p.DiscountFrom ?? ""),
                    ("@dto", p.DiscountTo   ?? ""),
                    ("@id",  p.Id));
                return p.Id;
            }
        }

        /// <summary>
        /// Throws if the product appears on any sale or shipment item, because those references
        /// RESTRICT the delete.
        /// </summary>
        public static void DeleteProduct(int id)
        {
            Exec("DELETE FROM products WHERE id=@id;", ("@id", id));
        }

        // ── CATEGORIES ────────────────────────────────────────────────────
        public static List<Category> ListCategories()
        {
            var list = new List<Category>();
            using var cmd = new SQLiteCommand("SELECT id, name FROM categories ORDER BY name;", _conn);
            using var r = cmd.ExecuteReader();
            while (r.Read()) list.Add(new Category { Id = r.GetInt32(0), Name = r.GetString(1) });
            return list;
        }

        /// <summary>
        /// Trims the name and returns 0 for blank input. A name already present returns its
        /// existing id, matched exactly and case-sensitively under SQLite's default collation, so
        /// SeedDefaults can call this on every startup.
        /// </summary>
        public static int SaveCategory(string name)
        {
            name = (name ?? "").Trim();
            if (string.IsNullOrEmpty(name)) return 0;
            // Return existing id instead of throwing a duplicate key error
            using var chk = new SQLiteCommand("SELECT id FROM categories WHERE name=@n LIMIT 1;", _conn);
            chk.Parameters.AddWithValue("@n", name);
            var existing = chk.ExecuteScalar();
            if (existing != null && existing != DBNull.Value) return Convert.ToInt32(existing);
            return (int)ExecInsert("INSERT INTO categories (name) VALUES (@n);", ("@n", name));
        }

        /// <summary>
        /// Renaming to a name another category already uses violates UNIQUE; the error goes to
        /// LastError and false is returned. Renaming a seeded category also stops SeedDefaults from
        /// finding it by name, so keyword assignment skips it from then on.
        /// </summary>
        public static bool RenameCategory(int id, string newName)
        {
            try { Exec("UPDATE categories SET name=@n WHERE id=@id;", ("@n", (newName ?? "").Trim()), ("@id", id)); return true; }
            catch (Exception ex) { LastError = ex.Message; return false; }
        }

        /// <summary>
        /// Products in the category lose it (SET NULL). On the next startup SeedDefaults may put
        /// them into one of the seeded categories by keyword.
        /// </summary>
        public static bool DeleteCategory(int id)
        {
            try { Exec("DELETE FROM categories WHERE id=@id;", ("@id", id)); return true; }
            catch (Exception ex) { LastError = ex.Message; return false; }
        }

        // ── UNITS ─────────────────────────────────────────────────────────
        public static List<Unit> ListUnits()
        {
            var list = new List<Unit>();
            using var cmd = new SQLiteCommand("SELECT id, name FROM units ORDER BY name;", _conn);
            using var r = cmd.ExecuteReader();
            while (r.Read()) list.Add(new Unit { Id = r.GetInt32(0), Name = r.GetString(1) });
            return list;
        }

        /// <summary>
        /// Same find-or-insert rule as SaveCategory: blank names return 0 and existing names return
        /// their id.
        /// </summary>
        public static int SaveUnit(string name)
        {
            name = (name ?? "").Trim();
            if (string.IsNullOrEmpty(name)) return 0;
            using var chk = new SQLiteCommand("SELECT id FROM units WHERE name=@n LIMIT 1;", _conn);
            chk.Parameters.AddWithValue("@n", name);
            var existing = chk.ExecuteScalar();
            if (existing != null && existing != DBNull.Value) return Convert.ToInt32(existing);
            return (int)ExecInsert("INSERT INTO units (name) VALUES (@n);", ("@n", name));
        }

        // ── SHIPMENTS ─────────────────────────────────────────────────────
        public static List<Shipment> ListShipments()
        {
            var list = new List<Shipment>();
            // Newest first, ordered by the date text. Supplier name and tax number come through a
            // LEFT JOIN, and the tax columns use COALESCE to fall back to 0.
            using var cmd = new SQLiteCommand(@"
                SELECT sh.id, sh.supplier_id, COALESCE(s.name,''), COALESCE(s.tax_number,''),
                       sh.date, sh.total, sh.notes,
                       COALESCE(sh.subtotal, 0), COALESCE(sh.tax_rate, 0), COALESCE(sh.tax_amount, 0)
                FROM shipments sh
                LEFT JOIN suppliers s ON s.id = sh.supplier_id
                ORDER BY sh.date DESC;", _conn);
            using var r = cmd.ExecuteReader();
            while (r.Read()) list.Add(new Shipment
            {
                Id = r.GetInt32(0), SupplierId = r.GetInt32(1), SupplierName = r.GetString(2),
                SupplierTaxNo = r.GetString(3),
                Date = r.GetString(4), Total = r.GetDouble(5), Notes = r.GetString(6),
                Subtotal = r.GetDouble(7), TaxRate = r.GetDouble(8), TaxAmount = r.GetDouble(9)
            });
            return list;
        }

        public static List<ShipmentItem> GetShipmentItems(int shipmentId)
        {
            var list = new List<ShipmentItem>();
            try
            {
                // Items come back in insertion order, with ShipmentId filled from the argument and
                // a missing sell price read as 0.
                using var cmd = new SQLiteCommand(@"
                    SELECT si.id, si.product_id, COALESCE(p.name,''),
                           si.quantity, si.cost_price, COALESCE(si.sell_price, 0)
                    FROM shipment_items si
                    LEFT JOIN products p ON p.id = si.product_id
                    WHERE si.shipment_id = @sid
                    ORDER BY si.id;", _conn);
                cmd.Parameters.AddWithValue("@sid", shipmentId);
                using var r = cmd.ExecuteReader();
                while (r.Read()) list.Add(new ShipmentItem
                {
                    Id = r.GetInt32(0), ShipmentId = shipmentId,
                    ProductId = r.GetInt32(1), ProductName = r.GetString(2),
                    Quantity = r.GetDouble(3), CostPrice = r.GetDouble(4), SellPrice = r.GetDouble(5)
                });
            }
            catch (Exception ex) { LastError = ex.Message; }
            return list;
        }

        public static int CreateShipment(Shipment s)
        {
            // Unlike most writers here, it rethrows after rolling back, so callers must catch
            // errors themselves; LastError is not set.
            using var tx = _conn.BeginTransaction();
            try
            {
                double sub = 0;
                foreach (var it in s.Items) sub += it.Quantity * it.CostPrice;
                // لو المستدعي أرسل Subtotal استخدمه (في حال وجود حقول أخرى)
                if (s.Subtotal <= 0) s.Subtotal = sub;
                double tax = s.TaxAmount;
                // Tax is derived only when no positive TaxAmount was given and the rate is
                // positive. For example, items summing 200 at TaxRate 15 give tax 30.00 and a
                // stored total of 230; a positive TaxAmount from the caller is used as is.
                if (tax <= 0 && s.TaxRate > 0) tax = Math.Round(sub * (s.TaxRate / 100.0), 2);
                double grand = sub + tax;

                var id = ExecInsert(@"INSERT INTO shipments (supplier_id, date, total, notes, subtotal, tax_rate, tax_amount)
                     VALUES (@s, datetime('now'), @t, @nt, @sub, @tr, @ta);",
                    ("@s",   s.SupplierId),
                    ("@t",   grand),       // total shipment آخذاً في الحسبان الضريبة
                    ("@nt",  s.Notes ?? ""),
                    ("@sub", sub),
                    ("@tr",  s.TaxRate),
                    ("@ta",  tax));
                foreach (var it in s.Items)
                {
                    // Each item's cost price replaces the product's cost_price, so the latest
                    // shipment sets the cost. The sell price is overwritten only when the item
                    // carries a positive one.
                    Exec("INSERT INTO shipment_items (shipment_id, product_id, quantity, cost_price, sell_price) VALUES (@sh,@p,@q,@c,@sp);",
                        ("@sh", id), ("@p", it.ProductId), ("@q", it.Quantity), ("@c", it.CostPrice), ("@sp", it.SellPrice));
                    // تحديث المنتج مع سعر البيع إذا وُجد
                    if (it.SellPrice > 0)
                        Exec("UPDATE products SET quantity = quantity + @q, cost_price = @c, sell_price = @sp WHERE id = @p;",
                            ("@q", it.Quantity), ("@c", it.CostPrice), ("@sp", it.SellPrice), ("@p", it.ProductId));
                    else
                        Exec("UPDATE products SET quantity = quantity + @q, cost_price = @c WHERE id = @p;",
                            ("@q", it.Quantity), ("@c", it.CostPrice), ("@p", it.ProductId));
                }
                tx.Commit();
                // Id and the computed amounts are written back only after Commit succeeds.
                s.Id = (int)id;
                s.Subtotal = sub; s.TaxAmount = tax; s.Total = grand;
                return s.Id;
            }
            catch { tx.Rollback(); throw; }
        }

        // ── EXPENSES ──────────────────────────────────────────────────────
        public static List<Expense> ListExpenses(string fromDate = null, string toDate = null)
        {
            var list = new List<Expense>();
            try
            {
                // The filter applies only when both dates are given. Expense dates are local
                // YYYY-MM-DD text compared directly, both ends inclusive.
                string where = "";
                if (!string.IsNullOrEmpty(fromDate) && !string.IsNullOrEmpty(toDate))
                    where = " WHERE date BETWEEN @f AND @t";
                using var cmd = new SQLiteCommand(
                    $"SELECT id,date,category,description,amount,pay_method,notes FROM expenses{where} ORDER BY date DESC, id DESC;", _conn);
                if (!string.IsNullOrEmpty(fromDate)) { cmd.Parameters.AddWithValue("@f", fromDate); cmd.Parameters.AddWithValue("@t", toDate); }
                using var r = cmd.ExecuteReader();
                while (r.Read()) list.Add(new Expense {
                    Id=r.GetInt32(0), Date=r.GetString(1), Category=r.GetString(2),
                    Description=r.GetString(3), Amount=r.GetDouble(4), PayMethod=r.GetString(5), Notes=r.GetString(6) });
            }
            catch (Exception ex) { LastError = ex.Message; }
            return list;
        }

        public static int SaveExpense(Expense e)
        {
            try
            {
                // Id 0 inserts and reads the new rowid back into e.Id; any other Id updates. A
                // null field is sent as NULL, which the NOT NULL columns reject, so the call
                // returns 0 with the message in LastError.
                if (e.Id == 0)
                {
                    Exec(@"INSERT INTO expenses (date,category,description,amount,pay_method,notes)
                           VALUES (@d,@c,@desc,@a,@pm,@n);",
                        ("@d",e.Date),("@c",e.Category),("@desc",e.Description),
                        ("@a",e.Amount),("@pm",e.PayMethod),("@n",e.Notes));
                    using var lr = new SQLiteCommand("SELECT last_insert_rowid();", _conn);
                    e.Id = Convert.ToInt32(lr.ExecuteScalar());
                }
                else
                {
                    Exec(@"UPDATE expenses SET date=@d,category=@c,description=@desc,
                           amount=@a,pay_method=@pm,notes=@n WHERE id=@id;",
                        ("@d",e.Date),("@c",e.Category),("@desc",e.Description),
                        ("@a",e.Amount),("@pm",e.PayMethod),("@n",e.Notes),("@id",e.Id));
                }
                return e.Id;
            }
            catch (Exception ex) { LastError = ex.Message; return 0; }
        }

        public static void DeleteExpense(int id)
        {
            Exec("DELETE FROM expenses WHERE id=@id;", ("@id", id));
        }

        // ── PAYMENT VOUCHERS (إيصال استلام) ────────────────────────────
        public static Sale GetSaleById(int id)
        {
            try
            {
                // Finds a sale by its row id. Held carts are excluded but returns are not. null
                // means not found or an error.
                using var cmd = new SQLiteCommand(@"
                    SELECT s.id, s.invoice_no, s.date, s.subtotal, s.tax_amount,
                           s.discount, s.total, s.paid, s.change_amount, s.pay_method,
                           s.customer_id, COALESCE(c.name,''), COALESCE(c.phone,'')
                    FROM sales s
                    LEFT JOIN customers c ON c.id = s.customer_id
                    WHERE s.id = @id AND COALESCE(s.is_held,0)=0 LIMIT 1;", _conn);
                cmd.Parameters.AddWithValue("@id", id);
                using var r = cmd.ExecuteReader();
                if (!r.Read()) return null;
                return new Sale {
                    Id           = r.GetInt32(0),
                    InvoiceNo    = r.GetString(1),
                    Date         = r.GetString(2),
                    Subtotal     = r.GetDouble(3),
                    TaxAmount    = r.GetDouble(4),
                    Discount     = r.GetDouble(5),
                    Total        = r.GetDouble(6),
                    Paid         = r.GetDouble(7),
                    Change       = r.GetDouble(8),
                    PayMethod    = r.GetString(9),
                    CustomerId   = r.IsDBNull(10) ? (int?)null : r.GetInt32(10),
                    CustomerName = r.GetString(11)
                };
            }
            catch (Exception ex) { LastError = ex.Message; return null; }
        }

        public static int AddPaymentVoucher(int saleId, double amount, string method, string notes)
        {
            // A zero or negative amount returns 0 before any transaction starts.
            if (amount <= 0) return 0;
            using var tx = _conn.BeginTransaction();
            try
            {
                // Voucher numbers are the highest voucher id plus one, read inside the transaction
                // and given a fixed prefix, so with a highest id of 7 the new number ends in 8.
                using var cmdNo = new SQLiteCommand(
                    "SELECT COALESCE(MAX(id), 0)+1 FROM payment_vouchers;", _conn);
                long next  = (long)cmdNo.ExecuteScalar();
                var voucherNo = "VCH-" + next;
                var id = ExecInsert(@"INSERT INTO payment_vouchers
                    (voucher_no, sale_id, amount, pay_method, notes)
                    VALUES (@vno, @sid, @amt, @pm, @n);",
                    ("@vno", voucherNo), ("@sid", saleId),
                    ("@amt", amount),    ("@pm",  method ?? "نقدي"), ("@n", notes ?? ""));
                // paid grows by the full amount with no cap. Paying more than the remainder makes
                // paid exceed total, and the sale then drops out of receivables.
                Exec("UPDATE sales SET paid = paid + @amt WHERE id = @sid;",
                    ("@amt", amount), ("@sid", saleId));
                tx.Commit();
                return (int)id;
            }
            catch (Exception ex) { tx.Rollback(); LastError = ex.Message; return 0; }
        }

        public static bool DeleteVoucher(int voucherId)
        {
            using var tx = _conn.BeginTransaction();
            try
            {
                // عكس المبلغ من paid قبل الحذف
                double amount = 0; int saleId = 0;
                // The voucher is read first to learn its amount and sale. A missing voucher rolls
                // back and returns false without setting LastError.
                using (var cmd1 = new SQLiteCommand(
                    "SELECT amount, sale_id FROM payment_vouchers WHERE id=@id;", _conn))
                {
                    cmd1.Parameters.AddWithValue("@id", voucherId);
                    using (var r1 = cmd1.ExecuteReader())
                    {
                        if (!r1.Read()) { tx.Rollback(); return false; }
                        amount = r1.GetDouble(0); saleId = r1.GetInt32(1);
                    }
                }
                Exec("DELETE FROM payment_vouchers WHERE id=@id;", ("@id", voucherId));
                // MAX here is SQLite's two-argument scalar max, which keeps paid from going
                // negative; for example, paid 30 minus a 50 voucher leaves 0.
                Exec("UPDATE sales SET paid = MAX(0, paid - @amt) WHERE id=@sid;",
                    ("@amt", amount), ("@sid", saleId));
                tx.Commit();
                return true;
            }
            catch (Exception ex) { tx.Rollback(); LastError = ex.Message; return false; }
        }

        public static List<PaymentVoucher> ListVouchersBySale(int saleId)
        {
            var list = new List<PaymentVoucher>();
            try
            {
                // Vouchers for one sale in creation order. The column list must keep ReadVoucher's
                // positional order.
                using var cmd = new SQLiteCommand(@"
                    SELECT pv.id, pv.voucher_no, pv.sale_id, s.invoice_no,
                           s.customer_id, COALESCE(c.name,''), COALESCE(c.phone,''),
                           s.total, s.paid, pv.amount, pv.pay_method, pv.payment_date, pv.notes
                    FROM payment_vouchers pv
                    JOIN sales s ON s.id = pv.sale_id
                    LEFT JOIN customers c ON c.id = s.customer_id
                    WHERE pv.sale_id = @sid ORDER BY pv.id;", _conn);
                cmd.Parameters.AddWithValue("@sid", saleId);
                using var r = cmd.ExecuteReader();
                while (r.Read()) list.Add(ReadVoucher(r));
            }
            catch (Exception ex) { LastError = ex.Message; }
            return list;
        }

        public static List<PaymentVoucher> ListAllVouchers(string dateFrom = "", string dateTo = "", string search = "")
        {
            var list = new List<PaymentVoucher>();
            try
            {
                // Empty dates widen the range to fixed far-off bounds. The search text is wrapped
                // in %, so an empty search matches everything, and any % or _ the user types acts
                // as a LIKE wildcard.
                string df = string.IsNullOrEmpty(dateFrom) ? "2000-01-01" : dateFrom;
                string dt = string.IsNullOrEmpty(dateTo)   ? "2099-12-31" : dateTo;
                string q  = "%" + search + "%";
                using var cmd = new SQLiteCommand(@"
                    SELECT pv.id, pv.voucher_no, pv.sale_id, s.invoice_no,
                           s.customer_id, COALESCE(c.name,''), COALESCE(c.phone,''),
                           s.total, s.paid, pv.amount, pv.pay_method, pv.payment_date, pv.notes
                    FROM payment_vouchers pv
                    JOIN sales s ON s.id = pv.sale_id
                    LEFT JOIN customers c ON c.id = s.customer_id
                    WHERE pv.payment_date BETWEEN @f AND @t
                      AND (COALESCE(c.name,'') LIKE @q OR s.invoice_no LIKE @q
                           OR pv.voucher_no LIKE @q)
                    ORDER BY pv.id DESC;", _conn);
                cmd.Parameters.AddWithValue("@f", df);
                cmd.Parameters.AddWithValue("@t", dt);
                cmd.Parameters.AddWithValue("@q", q);
                using var r = cmd.ExecuteReader();
                while (r.Read()) list.Add(ReadVoucher(r));
            }
            catch (Exception ex) { LastError = ex.Message; }
            return list;
        }

        // ── TAX DECLARATION (الإقرار الضريبي) ──────────────────────────
        public static TaxDeclaration GetTaxDeclaration(string dateFrom, string dateTo)
        {
            var d = new TaxDeclaration();
            string df = string.IsNullOrEmpty(dateFrom) ? "2000-01-01" : dateFrom;
            string dt = string.IsNullOrEmpty(dateTo)   ? "2099-12-31" : dateTo;
            // Empty dates fall back to the same fixed far-off bounds used for vouchers. Sales and
            // shipments are both compared by local calendar date.
            try
            {
                // ── المبيعات (وارد من جدول sales)
                using var cmdS = new SQLiteCommand(@"
                    SELECT
                        COALESCE(SUM(CASE WHEN COALESCE(is_return,0)=0 AND tax_amount>0
                                         THEN total - tax_amount ELSE 0 END), 0),
                        COALESCE(SUM(CASE WHEN COALESCE(is_return,0)=0 AND tax_amount>0
                                         THEN tax_amount ELSE 0 END), 0),
                        COALESCE(SUM(CASE WHEN COALESCE(is_return,0)=0 AND tax_amount=0
                                          AND total > 0 THEN total ELSE 0 END), 0),
                        COALESCE(SUM(CASE WHEN COALESCE(is_return,0)=1
                                         THEN ABS(total - tax_amount) ELSE 0 END), 0),
                        COALESCE(SUM(CASE WHEN COALESCE(is_return,0)=1
                                         THEN ABS(tax_amount) ELSE 0 END), 0)
                    FROM sales
                    WHERE COALESCE(is_held,0)=0 AND date(date,'localtime') BETWEEN @f AND @t;", _conn);
                cmdS.Parameters.AddWithValue("@f", df);
                cmdS.Parameters.AddWithValue("@t", dt);
                using var rS = cmdS.ExecuteReader();
                if (rS.Read())
                {
                    // A non-return sale with total 115 and tax_amount 15 adds 100 to
                    // TaxableSalesBase and 15 to OutputTaxSales. A sale with no tax and a positive
                    // total counts as exempt. Returns from SaveReturn carry 0 tax, so only their
                    // absolute total enters ReturnsBase.
                    d.TaxableSalesBase   = rS.GetDouble(0);
                    d.OutputTaxSales     = rS.GetDouble(1);
                    d.ExemptSalesBase    = rS.GetDouble(2);
                    d.ReturnsBase        = rS.GetDouble(3);
                    d.OutputTaxReturns   = rS.GetDouble(4);
                }

                // ── المشتريات (وارد من جدول shipments)
                using var cmdP = new SQLiteCommand(@"
                    SELECT
                        COALESCE(SUM(CASE WHEN tax_amount>0 THEN subtotal   ELSE 0 END), 0),
                        COALESCE(SUM(CASE WHEN tax_amount>0 THEN tax_amount ELSE 0 END), 0)
                    FROM shipments
                    WHERE date(date,'localtime') BETWEEN @f AND @t;", _conn);
                cmdP.Parameters.AddWithValue("@f", df);
                cmdP.Parameters.AddWithValue("@t", dt);
                using var rP = cmdP.ExecuteReader();
                if (rP.Read())
                {
                    // Only shipments with a positive tax amount are counted, contributing their
                    // subtotal as base and their tax as input tax; untaxed shipments appear
                    // nowhere in the declaration.
                    d.TaxablePurchasesBase = rP.GetDouble(0);
                    d.InputTax             = rP.GetDouble(1);
                }
            }
            catch (Exception ex) { LastError = ex.Message; }
            return d;
        }

        public static (int count, double totalPaid, double totalRemaining) VoucherStats(
            string dateFrom = "", string dateTo = "")
        {
            try
            {
                string df = string.IsNullOrEmpty(dateFrom) ? "2000-01-01" : dateFrom;
                string dt = string.IsNullOrEmpty(dateTo)   ? "2099-12-31" : dateTo;
                // count and totalPaid cover vouchers dated in the range. totalRemaining is the
                // current unpaid balance of each sale that got at least one voucher in the range,
                // counted once through IN. For example, vouchers of 20 and 30 on a sale of 100 now
                // paid 50 give (2, 50, 50).
                using var cmd = new SQLiteCommand(@"
                    SELECT COUNT(*), COALESCE(SUM(pv.amount),0),
                           COALESCE((SELECT SUM(total - paid) FROM sales WHERE total > paid AND id IN
                               (SELECT sale_id FROM payment_vouchers WHERE payment_date BETWEEN @f AND @t)),0)
                    FROM payment_vouchers pv
                    JOIN sales s ON s.id = pv.sale_id
                    WHERE pv.payment_date BETWEEN @f AND @t;", _conn);
                cmd.Parameters.AddWithValue("@f", df);
                cmd.Parameters.AddWithValue("@t", dt);
                using var r = cmd.ExecuteReader();
                if (r.Read()) return (r.GetInt32(0), r.GetDouble(1), r.GetDouble(2));
            }
            catch (Exception ex) { LastError = ex.Message; }
            return (0, 0, 0);
        }

        /// <summary>
        /// Maps columns by position, so every voucher query must select these thirteen columns in
        /// this order.
        /// </summary>
        private static PaymentVoucher ReadVoucher(SQLiteDataReader r) => new PaymentVoucher
        {
            Id           = r.GetInt32(0),
            VoucherNo    = r.GetString(1),
            SaleId       = r.GetInt32(2),
            InvoiceNo    = r.GetString(3),
            CustomerId   = r.IsDBNull(4) ? (int?)null : r.GetInt32(4),
            CustomerName = r.GetString(5),
            CustomerPhone= r.GetString(6),
            InvoiceTotal = r.GetDouble(7),
            SalePaid     = r.GetDouble(8),
            Amount       = r.GetDouble(9),
            PayMethod    = r.GetString(10),
            PaymentDate  = r.GetString(11),
            Notes        = r.GetString(12)
        };

        // ── PERMISSIONS ──────────────────────────────────────────────────
        public static List<string> GetGroupPerms(string groupName)
        {
            var list = new List<string>();
            try
            {
                // Returns the permissions stored for one group; an unknown or null group gives an
                // empty list.
                using var cmd = new SQLiteCommand(
                    "SELECT perm FROM group_perms WHERE group_name=@g;", _conn);
                cmd.Parameters.AddWithValue("@g", groupName ?? "");
                using var r = cmd.ExecuteReader();
                while (r.Read()) list.Add(r.GetString(0));
            }
            catch (Exception ex) { LastError = ex.Message; }
            return list;
        }

        public static Dictionary<string, HashSet<string>> GetAllGroupPerms()
        {
            var dict = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            // Starts with an empty set for every name in Employee.Groups, so groups with no stored
            // permissions still appear, then adds any group found only in the table. Group keys
            // compare case-insensitively; permission names compare case-sensitively.
            foreach (var g in Employee.Groups) dict[g] = new HashSet<string>();
            try
            {
                using var cmd = new SQLiteCommand(
                    "SELECT group_name, perm FROM group_perms;", _conn);
                using var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    var grp  = r.GetString(0);
                    var perm = r.GetString(1);
                    if (!dict.ContainsKey(grp)) dict[grp] = new HashSet<string>();
                    dict[grp].Add(perm);
                }
            }
            catch (Exception ex) { LastError = ex.Message; }
            return dict;
        }

        public static Dictionary<string, bool> GetEmployeePermOverrides(int empId)
        {
            var dict = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // Maps each permission to grant != 0. An employee with no overrides gets an empty
                // dictionary.
                using var cmd = new SQLiteCommand(
                    "SELECT perm, \"grant\" FROM emp_perms WHERE emp_id=@id;", _conn);
                cmd.Parameters.AddWithValue("@id", empId);
                using var r = cmd.ExecuteReader();
                while (r.Read()) dict[r.GetString(0)] = r.GetInt32(1) != 0;
            }
            catch (Exception ex) { LastError = ex.Message; }
            return dict;
        }

        public static void SaveGroupPerms(string groupName, IEnumerable<string> perms)
        {
            // Replaces the group's whole set: delete, then insert, in one transaction, so a
            // failure such as a duplicate permission hitting the primary key keeps the previous
            // set. Nothing is returned, so the only failure signal is LastError.
            using var tx = _conn.BeginTransaction();
            try
            {
                Exec("DELETE FROM group_perms WHERE group_name=@g;", ("@g", groupName));
                foreach (var p in perms)
                    Exec("INSERT INTO group_perms (group_name, perm) VALUES (@g, @p);",
                        ("@g", groupName), ("@p", p));
                tx.Commit();
            }
            catch (Exception ex) { tx.Rollback(); LastError = ex.Message; }
        }

        public static void SaveEmployeePermOverrides(int empId, Dictionary<string, bool> overrides)
        {
            // Replaces all of the employee's overrides the same way; an empty dictionary clears
            // them. Failures roll back and show only in LastError.
            using var tx = _conn.BeginTransaction();
            try
            {
                Exec("DELETE FROM emp_perms WHERE emp_id=@id;", ("@id", empId));
                foreach (var kv in overrides)
                    Exec("INSERT INTO emp_perms (emp_id, perm, \"grant\") VALUES (@id, @p, @g);",
                        ("@id", empId), ("@p", kv.Key), ("@g", kv.Value ? 1 : 0));
                tx.Commit();
            }
            catch (Exception ex) { tx.Rollback(); LastError = ex.Message; }
        }

        public static bool AuthenticateEmployee(string name, string password, out Employee emp)
        {
            emp = null;
            try
            {
                // Matches by name and password, with nulls treated as empty strings. If two
                // employees share a name and password, LIMIT 1 returns one of them.
                using var cmd = new SQLiteCommand(
                    "SELECT id, name, phone, password, group_name, notes FROM employees WHERE name=@n AND password=@p LIMIT 1;", _conn);
                cmd.Parameters.AddWithValue("@n", name ?? "");
                cmd.Parameters.AddWithValue("@p", password ?? "");
                using var r = cmd.ExecuteReader();
                if (r.Read())
                {
                    emp = new Employee
                    {
                        Id = r.GetInt32(0), Name = r.GetString(1), Phone = r.GetString(2),
                        Password = r.GetString(3), GroupName = r.GetString(4), Notes = r.GetString(5)
                    };
                    return true;
                }
                LastError = "بيانات الدخول غير صحيحة";
                return false;
            }
            catch (Exception ex) { LastError = ex.Message; return false; }
        }

        /// <summary>
        /// Holds the message of the most recent recorded failure. Successful calls do not clear it,
        /// so read it right after a call reports failure.
        /// </summary>
        public static string LastError { get; private set; } = "";
    }
}
