/*
 * Carries one purchase invoice to the server: header strings, supplier and store ids, a list of
 * PurchaseInvoiceItemDto lines, decimal paid, remaining, discount and VAT, the sending
 * BranchSourceDto and a creation time. No total is derived from the lines here, and nothing ties
 * RemainingAmount to PaidAmount.
 */
using System;
using System.Collections.Generic;

namespace QuateFen.Domain.DTOs
{
    /// <summary>فاتورة شراء مبعوتة للسيرفر.</summary>
    public sealed class PurchaseInvoiceMessage
    {
        public string MobileTempInvoiceId { get; set; }
        public string SupplierName { get; set; }
        public string StoreName { get; set; }
        public string AccountantUsername { get; set; }
        public string Notes { get; set; }
        public string BillType { get; set; }
        public string Status { get; set; }
        public int SupplierId { get; set; }
        public int StoreId { get; set; }
        public List<PurchaseInvoiceItemDto> Items { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal RemainingAmount { get; set; }
        public decimal Discount { get; set; }
        public decimal Vat { get; set; }
        public BranchSourceDto BranchSource { get; set; }
        public DateTime CreatedAtUtc { get; set; }
    }
}
