namespace QuateFen.Domain.Accounts
{
    /// <summary>
    /// درجة خطورة مشكلة في فحص سلامة الحسابات.
    /// </summary>
    public enum AccountIssueSeverity
    {
        /// <summary>
        /// Higher values are more severe, so severities can be compared by value.
        /// </summary>
        Healthy = 0,
        /// <summary>سجلات مش بتأثر على الدفتر المعروض — للمراجعة بس.</summary>
        ForensicOnly = 1,
        /// <summary>خطأ بيأثر على الدفتر المعروض ⇒ يحتاج تصحيح.</summary>
        MoneyError = 2
    }
}
