namespace QuateFen.Domain.Returns
{
    /// <summary>رد فلوس المرتجع: نقدي من الدرج ولا على المحفظة الإلكترونية.</summary>
    public static class ReturnRefundPolicy
    {
        /// <summary>
        /// True only for a return disbursement whose description names the e-wallet ("محفظة");
        /// such a refund never left the drawer.
        /// </summary>
        public static bool IsWalletRefund(string typeSand, string description)
        {
            if (typeSand != Journal.JournalEntryClassifier.SALES_RETURN_DISBURSE
                && typeSand != Journal.JournalEntryClassifier.PURCHASE_RETURN_DISBURSE) return false;
            return description != null && description.Contains("محفظة");
        }
    }
}
