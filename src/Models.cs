/*
 * Plain data classes for sales, products, people, expenses, purchases, payment vouchers, reports
 * and business settings, with a few computed properties. Every string property starts as an empty
 * string except Sale.CashierName, and lists start empty, so a new object needs no null checks
 * until a setter stores null. Dates are held as text. Sale.Date defaults to the moment of
 * creation, and ActiveSellPrice compares yyyy-MM-dd strings. Derived amounts such as line totals,
 * balances, profit and net tax are recomputed on every read and are not stored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CASHIR_C
{
    // ── SALES ─────────────────────────────────────────────────────────────
    public class Sale
    {
        public int Id { get; set; }
        public string InvoiceNo { get; set; } = "";
        /// <summary>
        /// The invariant culture keeps Latin digits and the Gregorian calendar whatever the thread
        /// culture is. Without it, an Arabic culture could write a different calendar or digits
        /// into the stored date.
        /// </summary>
        public string Date { get; set; } = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        public int? CustomerId { get; set; }
        public string CustomerName { get; set; } = "";
        public double Subtotal { get; set; }
        public double TaxRate { get; set; }
        public double TaxAmount { get; set; }
        public double Discount { get; set; }
        public double Total { get; set; }
        public double Paid { get; set; }
        public double Change { get; set; }
        public string PayMethod { get; set; } = "";
        public int CashierId { get; set; }
        // No Save writes it; null lets InvoicePrinter fall back to its own name for a sale read without it.
        public string CashierName { get; set; }
        public List<SaleItem> Items { get; set; } = new List<SaleItem>();

        /// <summary>
        /// The status is fully paid when Paid is at least Total, partly paid when some amount is
        /// paid, and unpaid otherwise. For example, with a Total of 100, a Paid of 40 is partly
        /// paid and 0 is unpaid. A zero Total with zero Paid counts as fully paid, since 0 &gt;= 0.
        /// </summary>
        public string Status => Paid >= Total ? "مسدد" : (Paid > 0 ? "مسدد جزئي" : "غير مسدد");
    }

    public class SaleItem
    {
        public int Id { get; set; }
        public int SaleId { get; set; }
        public int ProductId { get; set; }
        public string ProductName { get; set; } = "";
        public double Quantity { get; set; }
        public double UnitPrice { get; set; }
        /// <summary>
        /// The product is not rounded, and a fractional quantity is allowed: 1.5 × 4.00 gives 6.
        /// </summary>
        public double LineTotal => Quantity * UnitPrice;
    }

    // ── PRODUCTS ──────────────────────────────────────────────────────────
    public class Product
    {
        public int Id { get; set; }
        public string Barcode { get; set; } = "";
        public string Name { get; set; } = "";
        public int? CategoryId { get; set; }
        public string CategoryName { get; set; } = "";
        public int? SupplierId { get; set; }
        public string SupplierName { get; set; } = "";
        public double CostPrice { get; set; }
        public double SellPrice { get; set; }
        public double Quantity { get; set; }
        public string Unit { get; set; } = "";
        public string Notes { get; set; } = "";
        public bool AllowNoQty { get; set; }
        public string ExpiryDate { get; set; } = "";
        public string ImagePath { get; set; } = "";
        public bool IsTaxable { get; set; } = true;
        public double DiscountValue { get; set; }
        public string DiscountType { get; set; } = "%";
        public string DiscountFrom { get; set; } = "";
        public string DiscountTo { get; set; } = "";

        /// SellPrice less DiscountValue percent while today lies within DiscountFrom..DiscountTo
        /// (an empty date leaves that end open), else SellPrice.
        public double ActiveSellPrice()
        {
            // With no positive discount the date window is never looked at.
            if (DiscountValue <= 0) return SellPrice;
            // Both today and the stored bounds must be zero-padded yyyy-MM-dd strings, so that
            // ordinal string order matches date order.
            string today = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // A DiscountFrom later than today compares greater, so the full price applies. A
            // DiscountFrom equal to today compares 0, so the discount already counts that day.
            if (!string.IsNullOrEmpty(DiscountFrom) && string.CompareOrdinal(today, DiscountFrom) < 0) return SellPrice;
            // The end is inclusive as well: on the DiscountTo day itself the comparison is 0 and
            // the discount still applies.
            if (!string.IsNullOrEmpty(DiscountTo) && string.CompareOrdinal(today, DiscountTo) > 0) return SellPrice;
            // Rounded to two decimals. For example, a SellPrice of 20 with a DiscountValue of 15
            // gives 20 × 0.85 = 17.00.
            return Math.Round(SellPrice * (1 - DiscountValue / 100.0), 2);
        }

        /// <summary>
        /// Returning Name lets a list or combo box show the object by its name when no display
        /// member is set. The same holds for the classes below.
        /// </summary>
        public override string ToString() => Name;
    }

    public class Category
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public override string ToString() => Name;
    }

    public class Unit
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public override string ToString() => Name;
    }

    // ── PEOPLE ────────────────────────────────────────────────────────────
    public class Customer
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Address { get; set; } = "";
        public string Notes { get; set; } = "";
        public override string ToString() => Name;
    }

    public class Supplier
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Address { get; set; } = "";
        public string TaxNumber { get; set; } = "";
        public string Notes { get; set; } = "";
        public override string ToString() => Name;
    }

    public class Employee
    {
        /// Group names in the order PermissionsForm lays out its columns (room for five).
        public static readonly string[] Groups = { "الإدارة", "الكاشير" };

        public int Id { get; set; }
        public string Name { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Password { get; set; } = "";
        public string GroupName { get; set; } = "الكاشير";
        public string Notes { get; set; } = "";
        public override string ToString() => Name;
    }

    public class UserInfo
    {
        public int Id { get; set; }
        public string Username { get; set; } = "";
        public string FullName { get; set; } = "";
        public int Role { get; set; }
    }

    // ── EXPENSES ──────────────────────────────────────────────────────────
    public class Expense
    {
        public static readonly string[] Categories =
            { "إيجار", "رواتب", "كهرباء", "مياه", "صيانة", "نقل", "أخرى" };

        public int Id { get; set; }
        public string Date { get; set; } = "";
        public string Category { get; set; } = "";
        public string Description { get; set; } = "";
        public double Amount { get; set; }
        /// <summary>
        /// The default matches BusinessSettings.DefaultPayMethod.
        /// </summary>
        public string PayMethod { get; set; } = "نقدي";
        public string Notes { get; set; } = "";
    }

    // ── PURCHASES ─────────────────────────────────────────────────────────
    public class Shipment
    {
        public int Id { get; set; }
        public int SupplierId { get; set; }
        public string SupplierName { get; set; } = "";
        public string SupplierTaxNo { get; set; } = "";
        public string Date { get; set; } = "";
        public double Subtotal { get; set; }
        public double TaxRate { get; set; }
        public double TaxAmount { get; set; }
        public double Total { get; set; }
        public string Notes { get; set; } = "";
        public List<ShipmentItem> Items { get; set; } = new List<ShipmentItem>();
    }

    public class ShipmentItem
    {
        public int Id { get; set; }
        public int ShipmentId { get; set; }
        public int ProductId { get; set; }
        public string ProductName { get; set; } = "";
        public double Quantity { get; set; }
        public double CostPrice { get; set; }
        public double SellPrice { get; set; }
        public double TaxRate { get; set; }
        /// <summary>
        /// The line is priced at cost, not at the sell price the item also carries.
        /// </summary>
        public double LineTotal => Quantity * CostPrice;
        /// <summary>
        /// TaxRate is a percentage, and each line's tax is rounded on its own. For example, 10 ×
        /// 3.5 = 35 at 15 gives 5.25.
        /// </summary>
        public double TaxAmount => Math.Round(LineTotal * TaxRate / 100, 2);
    }

    // ── VOUCHERS ──────────────────────────────────────────────────────────
    public class PaymentVoucher
    {
        public int Id { get; set; }
        public string VoucherNo { get; set; } = "";
        public int SaleId { get; set; }
        public string InvoiceNo { get; set; } = "";
        public int? CustomerId { get; set; }
        public string CustomerName { get; set; } = "";
        public string CustomerPhone { get; set; } = "";
        public double InvoiceTotal { get; set; }
        public double SalePaid { get; set; }
        public double Amount { get; set; }
        public string PayMethod { get; set; } = "";
        public string PaymentDate { get; set; } = "";
        public string Notes { get; set; } = "";
        /// <summary>
        /// The remainder comes from the sale's own total and paid amounts; this voucher's Amount is
        /// not subtracted. For example, a total of 200 with 50 paid leaves 150.
        /// </summary>
        public double Remaining => InvoiceTotal - SalePaid;
    }

    // ── REPORTS ───────────────────────────────────────────────────────────
    public class TaxDeclaration
    {
        public double TaxableSalesBase { get; set; }
        public double OutputTaxSales { get; set; }
        public double ExemptSalesBase { get; set; }
        public double ReturnsBase { get; set; }
        public double OutputTaxReturns { get; set; }
        public double TaxablePurchasesBase { get; set; }
        public double InputTax { get; set; }
        /// <summary>
        /// Returns reduce both the base and, in NetOutputTax, the output tax.
        /// </summary>
        public double NetTaxableBase => TaxableSalesBase - ReturnsBase;
        public double NetOutputTax => OutputTaxSales - OutputTaxReturns;
        /// <summary>
        /// For example, output tax 150 less return tax 15 gives 135, and less input tax 60 that is
        /// 75 due. The result goes negative when input tax exceeds net output tax.
        /// </summary>
        public double NetVatDue => NetOutputTax - InputTax;
    }

    public class DailyClosingRow
    {
        public int CashierId { get; set; }
        public string CashierName { get; set; } = "";
        public string GroupLabel { get; set; } = "";
        public double Sales { get; set; }
        public double Discount { get; set; }
        public double Returns { get; set; }
        public double Credit { get; set; }
        public double Shortage { get; set; }
        public double Net { get; set; }
    }

    public class ProductMovementRow
    {
        public int ProductId { get; set; }
        public string ProductName { get; set; } = "";
        public string CategoryName { get; set; } = "";
        public double QtySold { get; set; }
        public double Revenue { get; set; }
        public double CurrentStock { get; set; }
    }

    public class CustomerBalanceRow
    {
        public int CustomerId { get; set; }
        public string CustomerName { get; set; } = "";
        public string Phone { get; set; } = "";
        public int InvoiceCount { get; set; }
        public double TotalSales { get; set; }
        public double TotalPaid { get; set; }
        /// <summary>
        /// Positive while the customer owes money: sales of 500 with 320 paid leave 180.
        /// </summary>
        public double Balance => TotalSales - TotalPaid;
    }

    public class DashboardStats
    {
        public double SalesTotal { get; set; }
        public double PurchasesTotal { get; set; }
        public double ExpensesTotal { get; set; }
        public long CustomerCount { get; set; }
        /// <summary>
        /// For example, sales of 1000, purchases of 700 and expenses of 400 give −100.
        /// </summary>
        public double NetProfit => SalesTotal - PurchasesTotal - ExpensesTotal;
        /// <summary>
        /// Loss is the size of a negative NetProfit (100 in the example above) and 0 whenever there
        /// is a profit, so both are never non-zero together.
        /// </summary>
        public double Loss => NetProfit < 0 ? -NetProfit : 0;
    }

    public class TodayStats
    {
        public double SalesToday { get; set; }
        public int InvoicesToday { get; set; }
        public long OutOfStock { get; set; }
        public double ReceivablesTotal { get; set; }
        public int ReceivablesCount { get; set; }
    }

    // ── SETTINGS ──────────────────────────────────────────────────────────
    public class BusinessSettings
    {
        public string Name { get; set; } = "";
        public string BranchName { get; set; } = "الرئيسي";
        public string CommercialReg { get; set; } = "";
        public string Address { get; set; } = "";
        public string Phone { get; set; } = "";
        public string TaxNumber { get; set; } = "";
        public double TaxRate { get; set; } = 15;
        public bool TaxEnabled { get; set; } = true;
        public string LogoPath { get; set; } = "";
        public bool PayCashEnabled { get; set; } = true;
        public bool PayCardEnabled { get; set; } = true;
        /// <summary>
        /// Of the four payment methods, only transfer starts disabled.
        /// </summary>
        public bool PayTransferEnabled { get; set; }
        public bool PayCreditEnabled { get; set; } = true;
        public string DefaultPayMethod { get; set; } = "نقدي";
        public string InvoiceFooterMessage { get; set; } = "شكراً لزيارتكم";
        public string InvoiceTerms { get; set; } = "";
        public bool PrintTwice { get; set; }
        public bool RestaurantMode { get; set; }
    }
}
