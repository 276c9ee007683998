namespace QuateFen.Domain.DTOs
{
    // طرق الدفع أونلاين اللي المتجر بيعرضها. دلوقتي فودافون كاش بس (فلوس حقيقية في حساب الشركة عند
    // VODAFONE_PAY). "بنك" هيتفعّل بعدين لما نعمل كانكت مع Paymob (iframe/IPN).
    // PaymobTxnId للي اتدفع بفودافون بتاعة Paymob.
    public class WebOrderPayment
    {
        /// <summary>
        /// Method holds "vodafone" or "bank"; nothing in this type checks the value.
        /// </summary>
        public string Method { get; set; }      // "vodafone" | "bank"
        public string Status { get; set; }      // لدفع أونلاين: "pending" لحد ما التحويل نفسه يتأكد.
        public string PaymobTxnId { get; set; } // رقم معاملة فودافون كاش (مفتاح إرجاع الفلوس إن استلزم)
    }
}
