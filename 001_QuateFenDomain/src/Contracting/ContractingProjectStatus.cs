#pragma warning disable CS1591
namespace QuateFen.Domain.Contracting
{
    /// <summary>
    /// حالة مشروع المقاولات — ثابت صافي بلا قاعدة بيانات بقيم العمود
    /// (0 جاري / 1 منتهي). أي قيمة تانية = غير معروف.
    /// حالة «جاري» بس هي اللي بتقبل عقود/مصروفات جديدة.
    /// </summary>
    public static class ContractingProjectStatus
    {
        /// <summary>
        /// These values match the stored column values. Changing them changes how existing rows are
        /// read.
        /// </summary>
        public const int Active = 0;
        public const int Finished = 1;

        /// <summary>true فقط للقيم الرسمية الثابتة (0 جاري / 1 منتهي) — أي شيء آخر معاملة غير معروفة.</summary>
        public static bool IsKnown(int status)
        {
            return status == Active || status == Finished;
        }

        /// <summary>تسمية عربية ثابتة للحالة (للتغذية على الشاشة والتقارير).</summary>
        public static string Label(int status)
        {
            switch (status)
            {
                case Active: return "جاري";
                case Finished: return "منتهي";
                default: return "غير معروف";
            }
        }

        /// <summary>عقود/مصروفات جديدة (عمل إداري) مسموحة فقط وقت «جاري».</summary>
        public static bool AcceptsNewCosts(int status)
        {
            // A finished status or an unknown value both block new costs.
            return status == Active;
        }
    }
}
