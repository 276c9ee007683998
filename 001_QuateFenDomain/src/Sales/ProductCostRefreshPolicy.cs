namespace QuateFen.Domain.Sales
{
    /// <summary>
    /// سياسة خالصة بتقرر إزاي نقرأ تكلفة الصنف من الميموري (اللي ممكن تكون
    /// أقدم من قاعدة البيانات). الحالة والقيم بتتحسب برا السياسة، عشان نقدر
    /// نتست النتيجة من غير Entity Framework.
    /// </summary>
    public static class ProductCostRefreshPolicy
    {
        /// <summary>
        /// يقرر قراءة تكلفة الصنف إزاي.
        ///
        /// <paramref name="trackedInMemory"/> لو الصنف مش متتبع ما نلمسوش.
        ///
        /// <paramref name="entityStateAllowsRefresh"/> لو false نتخطى.
        ///
        /// ترتيب الفحص فيه معنى:
        ///
        /// <para><b>تخطي لو الصنف متعدل</b>
        /// (<paramref name="memoryValue"/> != <paramref name="originalValue"/>).
        /// الفحص ده لازم يسبق المقارنة بـ<paramref name="databaseValue"/>،
        /// وإلا القيمة اللي في قاعدة البيانات هتكسب على تعديل المستخدم.</para>
        ///
        /// <para><b>تحديث من قاعدة البيانات</b>: لو الميموري مختلفة عن
        /// <paramref name="databaseValue"/> ومفيش تعديل معلّق، نقرأ القيمة من جديد.</para>
        /// </summary>
        public static CostRefreshAction Decide(
            bool trackedInMemory,
            bool entityStateAllowsRefresh,
            decimal memoryValue,
            decimal originalValue,
            decimal databaseValue)
        {
            // Tracking is checked before the state flag, so an untracked item always reports
            // SkipNotTracked, whatever the other arguments are.
            if (!trackedInMemory)
                return CostRefreshAction.SkipNotTracked;

            if (!entityStateAllowsRefresh)
                return CostRefreshAction.SkipEntityState;

            // لازم يتفحص قبل المقارنة بقاعدة البيانات — اللي عدل الرقم
            // هو المستخدم، فمنرجعش نقرأ قاعدة البيانات من وراه.
            if (memoryValue != originalValue)
                return CostRefreshAction.SkipPendingEdit;

            // Reached only when memory still equals the original, so AlreadyFresh means memory,
            // original and database all agree.
            if (memoryValue == databaseValue)
                return CostRefreshAction.AlreadyFresh;

            // Memory is unedited but differs from the database, so the stored cost has changed
            // since the item was loaded.
            return CostRefreshAction.Refresh;
        }
    }
}
