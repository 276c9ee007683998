/*
 * Arabic strings that name shipping-company ledger entries; ShippingLedger switches on them in
 * Effect and checks kinds against All.
 */
namespace QuateFen.Domain.Shipping
{
    public static class ShippingTxKinds
    {
        public const string CodReceivable = "مستحق شحنة على شركة شحن";
        public const string CollectionCash = "تحصيل من شركة شحن";
        public const string CollectionBank = "تحصيل من شركة شحن بنك";
        public const string CostDeduction = "خصم تكلفة شحن من شركة شحن";
        public const string PaymentCash = "تسديد لشركة شحن";
        public const string PaymentBank = "تسديد لشركة شحن بنك";
        public const string ReceivableReversal = "عكس مستحق شحنة";
        public const string PurchaseFreightDue = "رسوم شحن بضاعة على المحل";
        /// <summary>
        /// IsCodSaleRow finds this marker as a substring of a sales invoice description, and
        /// CodSaleDescription embeds it so that such descriptions match.
        /// </summary>
        public const string CodSaleMarker = "التحصيل عند شركة الشحن";
        public const string CodSaleDescription = "فاتورة مبيعات - " + CodSaleMarker;
        public const string CodPaymentType = "تحصيل عند شركة شحن";
        /// <summary>
        /// Holds the eight transaction kinds only, so Validate and IsShippingCompanyEntry reject
        /// the marker, description and payment-type strings.
        /// </summary>
        public static readonly string[] All =
        {
            CodReceivable,
            CollectionCash,
            CollectionBank,
            CostDeduction,
            PaymentCash,
            PaymentBank,
            ReceivableReversal,
            PurchaseFreightDue
        };
    }
}
