namespace QuateFen.Domain.Items
{
    /// <summary>
    /// أنماط فورم تفاصيل الصنف: الكلاسيكي (الافتراضي)، أوردر جديد بنفس الترتيب،
    /// أو شكل الكروت — تحويل من/إلى القيمة المخزّنة واسم العرض.
    /// </summary>
    public static class ItemFormLayoutPolicy
    {
        /// <summary>
        /// Null or unknown stored values fall back to Classic.
        /// </summary>
        public static ItemFormLayout Resolve(int? stored)
        {
            switch (stored)
            {
                case 1: return ItemFormLayout.Ordered;
                case 2: return ItemFormLayout.Cards;
                default: return ItemFormLayout.Classic;
            }
        }

        public static int ToStored(ItemFormLayout layout)
        {
            // Round-trips with Resolve only while the enum values stay 0, 1 and 2.
            return (int)layout;
        }

        public static string DisplayName(ItemFormLayout layout)
        {
            switch (layout)
            {
                case ItemFormLayout.Ordered: return "شكل جديد بنفس الترتيب";
                case ItemFormLayout.Cards: return "شكل الكروت";
                default: return "الشكل الكلاسيكي (زي القديم)";
            }
        }
    }
}
