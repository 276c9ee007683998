namespace QuateFen.Domain.Items
{
    /// <summary>وضع الإضافة الذكية السريعة للأصناف: تلقائي / تشغيل / إيقاف.</summary>
    public static class QuickAddSmartPolicy
    {
        public const int OtherActivityTypeN = 8;
        public const int ModeAuto = 0;
        public const int ModeOn = 1;
        public const int ModeOff = 2;

        /// <summary>الإضافة الذكية شغالة في كل الأوضاع ما عدا الإيقاف.</summary>
        public static bool IsSmart(int quickAddSmartMode, int typeN)
        {
            // typeN is not read here, so only the Off mode switches smart add off, whatever the
            // activity type.
            if (quickAddSmartMode == ModeOff)
            {
                return false;
            }

            return true;
        }
    }
}
