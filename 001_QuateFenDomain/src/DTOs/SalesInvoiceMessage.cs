/*
 * Carries one sales invoice with the same layout as the purchase message, but naming a customer
 * and a PaymentMethod where that one has a supplier and a BillType. CustomerId is nullable, so an
 * invoice may hold only a CustomerName; its lines are SalesInvoiceItemDto.
 */
using System;
using System.Collections.Generic;

namespace QuateFen.Domain.DTOs
{
    /// <summary>فاتورة بيع مبعوتة للسيرفر.</summary>
    public sealed class SalesInvoiceMessage
    {
        public string MobileTempInvoiceId { get; set; }
        public string CustomerName { get; set; }
        public string StoreName { get; set; }
        public string AccountantUsername { get; set; }
        public string PaymentMethod { get; set; }
        public string Status { get; set; }
        public int? CustomerId { get; set; }
        public int StoreId { get; set; }
        public List<SalesInvoiceItemDto> Items { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal RemainingAmount { get; set; }
        public decimal Discount { get; set; }
        public decimal Vat { get; set; }
        public BranchSourceDto BranchSource { get; set; }
        public DateTime CreatedAtUtc { get; set; }
    }
}
