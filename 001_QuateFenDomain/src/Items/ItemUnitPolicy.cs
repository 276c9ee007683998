namespace QuateFen.Domain.Items
{
    /// <summary>
    /// أوضاع البيع: الوحدة أو التجزئة.
    /// </summary>
    public static class UnitSalesModes
    {
        public const string Unit = "الوحدة";
        public const string Retail = "التجزئة";

        public static bool IsRetail(string mode)
        {
            // Only the exact trimmed retail word counts; anything else, null included, is a unit.
            return mode != null && mode.Trim() == Retail;
        }

        public static string Normalize(string mode)
        {
            return IsRetail(mode) ? Retail : Unit;
        }
    }

    /// <summary>
    /// قواعد الوضع/الوحدة/العدد في العبوة وعناوين الأسعار.
    /// </summary>
    public static class ItemUnitPolicy
    {
        public static decimal EffectiveQtyInQty(string typeSales, decimal entered)
        {
            // The count per pack applies only in retail mode; otherwise it is 1.
            return UnitSalesModes.IsRetail(typeSales) ? entered : 1m;
        }

        /// <summary>
        /// null لو مفيش مشكلة — أو السبب في رسالة عربية ثابتة.
        /// </summary>
        public static string ValidateQtyInQty(string typeSales, decimal entered)
        {
            if (!UnitSalesModes.IsRetail(typeSales)) return null;
            // Zero or negative counts are rejected in retail mode only.
            return entered <= 0m ? "رجاء تحديد العدد  !!" : null;
        }

        public static string QtyInQtyLabel(string bigUnit)
        {
            return "عدد داخل(" + (bigUnit ?? string.Empty).Trim() + ")";
        }

        /// <summary>
        /// عنوان سعر الوحدة الصغرى.
        /// </summary>
        public static string RetailPriceLabel(string smallUnit)
        {
            return "سعر (" + (smallUnit ?? string.Empty).Trim() + ")";
        }

        /// <summary>
        /// عنوان سعر الوحدة الكبرى.
        /// </summary>
        public static string UnitPriceLabel(string bigUnit)
        {
            return "سعر (" + (bigUnit ?? string.Empty).Trim() + ")";
        }

        /// <summary>
        /// لو وحدة التجزئة فاضية بنستخدم وحدة الصنف الكبرى.
        /// </summary>
        public static string ResolveSmallUnit(string bigUnit, string smallUnit)
        {
            return string.IsNullOrWhiteSpace(smallUnit)
                ? (bigUnit ?? string.Empty).Trim()
                : smallUnit.Trim();
        }
    }
}
