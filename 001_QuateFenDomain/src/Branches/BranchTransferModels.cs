using QuateFen.Domain.DTOs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Branches
{
    /// <summary>
    /// سطر واحد في طلب فاتورة لفرع تاني، نفس شكل SalesInvoiceItemDto في العقد
    /// المشترك لكن من غير حقول الجرد.
    /// </summary>
    public sealed class RemoteLine
    {
        public int ProductId { get; set; }
        public string Name { get; set; }
        public string Barcode { get; set; }
        public string Unit { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// The line total is rounded to 2 places. Total rounds the full sum instead, so it can
        /// differ from the sum of these line totals.
        /// </summary>
        public decimal Total { get { return Math.Round(Quantity * Price, 2); } }
    }

    /// <summary>
    /// بناء الرسالة اللي بتتبعت لسيرفر فرع تاني كـطلب فاتورة بعيد، من غير
    /// تسجيل حاجة على الفرع الحالي.
    /// </summary>
    public static class RemoteInvoiceBuilder
    {
        /// <summary>
        /// بادئة رقم الفاتورة المؤقت لو مفيش رقم: البادئة المختلفة للبيع والشراء
        /// بتخلي نوع الطلب واضح من الرقم المؤقت.
        /// </summary>
        public const string SaleIdPrefix = "BRC-S-";
        public const string PurchaseIdPrefix = "BRC-P-";

        public static decimal Total(IEnumerable<RemoteLine> lines)
        {
            return Math.Round((lines ?? Enumerable.Empty<RemoteLine>()).Where((RemoteLine l) => l != null).Sum(l => l.Quantity * l.Price), 2);
        }

        /// <summary>
        /// نتيجة التحقق قبل الإرسال كمفاتيح لغة ثابتة، قائمة فاضية معناها تقدر تبعت.
        /// بيتحقق من: فيه أصناف بكمية وصنف صح وسعر مش بالسالب، المستودع محدد، مصدر
        /// الفرع موجود، المدفوع بين صفر والإجمالي، العميل محدد في البيع الآجل،
        /// والمورد محدد في الشراء.
        /// </summary>
        public static List<string> Validate(bool isSale, IList<RemoteLine> lines, int storeId, int? partyId, decimal paid, BranchSourceDto source)
        {
            List<string> errors = new List<string>();
            // Null lines are dropped before any check, and the same filter is applied again in the
            // builders.
            List<RemoteLine> real = (lines ?? new List<RemoteLine>()).Where((RemoteLine l) => l != null).ToList();
            if (real.Count == 0) errors.Add(Errors.NoLines);
            if (real.Any((RemoteLine l) => l.Quantity <= 0 || l.ProductId <= 0)) errors.Add(Errors.BadQuantity);
            if (real.Any((RemoteLine l) => l.Price < 0)) errors.Add(Errors.BadPrice);
            if (storeId <= 0) errors.Add(Errors.NoStore);
            if (source == null) errors.Add(Errors.NoSource);
            decimal total = Total(real);
            // Paid must lie between zero and the rounded total, inclusive. All errors are
            // collected rather than stopping at the first.
            if (paid < 0 || paid > total) errors.Add(Errors.PaidOverTotal);
            // For example, a total of 100 with 60 paid leaves 40 on credit, so a sale then needs a
            // customer.
            bool hasCredit = paid < total;
            if (isSale && hasCredit && (partyId ?? 0) <= 0) errors.Add(Errors.CreditNeedsCustomer);
            // A purchase always needs a supplier, even when it is fully paid.
            if (!isSale && (partyId ?? 0) <= 0) errors.Add(Errors.NoSupplier);
            return errors;
        }

        /// <summary>رقم مؤقت فريد لو الويزارد فاضي (GUID بدل M-/B- المحجوز محلياً).</summary>
        public static string NewTempId(bool isSale)
        {
            // The "N" format gives 32 hex digits without dashes after the prefix.
            return (isSale ? SaleIdPrefix : PurchaseIdPrefix) + Guid.NewGuid().ToString("N");
        }

        public static SalesInvoiceMessage BuildSale(IList<RemoteLine> lines, int storeId, string storeName, int? customerId, string customerName, decimal paid, string senderUser, BranchSourceDto source, string tempId)
        {
            // The lines are dereferenced directly here, so a null list throws. Validate is
            // expected to have passed first.
            decimal total = Total(lines);
            return new SalesInvoiceMessage
            {
                MobileTempInvoiceId = string.IsNullOrWhiteSpace(tempId) ? NewTempId(true) : tempId,
                CustomerId = (customerId ?? 0) > 0 ? customerId : null,
                CustomerName = customerName ?? "",
                Items = lines.Where((RemoteLine l) => l != null)
                    .Select(l => new SalesInvoiceItemDto { Product_ID = l.ProductId, Name = l.Name ?? "", Barcode = l.Barcode ?? "", Unit = l.Unit ?? "", Price = l.Price, Quantity = l.Quantity, StoreId = storeId })
                    .ToList(),
                PaidAmount = paid,
                RemainingAmount = Math.Max(0, Math.Round(total - paid, 2)),
                Discount = 0,
                Vat = 0,
                StoreId = storeId,
                StoreName = storeName ?? "",
                AccountantUsername = senderUser ?? "",
                PaymentMethod = null,
                BranchSource = source,
                Status = "pending",
                CreatedAtUtc = DateTime.UtcNow
            };
        }

        /// <summary>
        /// When paid reaches the total, the bill type becomes "Cash", otherwise "Postpay". This
        /// uses the same total as RemainingAmount.
        /// </summary>
        public static PurchaseInvoiceMessage BuildPurchase(IList<RemoteLine> lines, int storeId, string storeName, int supplierId, string supplierName, decimal paid, string notes, string senderUser, BranchSourceDto source, string tempId)
        {
            decimal total = Total(lines);
            return new PurchaseInvoiceMessage
            {
                MobileTempInvoiceId = string.IsNullOrWhiteSpace(tempId) ? NewTempId(false) : tempId,
                SupplierId = supplierId,
                SupplierName = supplierName ?? "",
                Items = lines.Where((RemoteLine l) => l != null)
                    .Select(l => new PurchaseInvoiceItemDto { Product_ID = l.ProductId, Name = l.Name ?? "", Barcode = l.Barcode ?? "", Unit = l.Unit ?? "", Price = l.Price, Quantity = l.Quantity, StoreId = storeId })
                    .ToList(),
                PaidAmount = paid,
                RemainingAmount = Math.Max(0, Math.Round(total - paid, 2)),
                Discount = 0,
                Vat = 0,
                StoreId = storeId,
                StoreName = storeName ?? "",
                AccountantUsername = senderUser ?? "",
                Notes = notes ?? "",
                BillType = paid >= total ? "Cash" : "Postpay",
                BranchSource = source,
                Status = "pending",
                CreatedAtUtc = DateTime.UtcNow
            };
        }

        /// <summary>
        /// أسماء مفاتيح التعريب اللي بترجع من Validate، مجموعة هنا
        /// عشان الشاشة تترجمها لنصوص العرض.
        /// </summary>
        public static class Errors
        {
            public const string NoLines = "RBI_ErrNoLines";
            public const string BadQuantity = "RBI_ErrBadQty";
            public const string BadPrice = "RBI_ErrBadPrice";
            public const string NoStore = "RBI_ErrNoStore";
            public const string CreditNeedsCustomer = "RBI_ErrCreditNeedsCustomer";
            public const string NoSupplier = "RBI_ErrNoSupplier";
            public const string PaidOverTotal = "RBI_ErrPaidOverTotal";
            public const string NoSource = "RBI_ErrNoSource";
        }
    }
}
