namespace QuateFen.Domain.Sync
{
    /// <summary>
    /// النص والتلوين لشريط الخطوات الثلاثي (اتحفظت → الخادم → الفرع/المورد) (ع-297).
    /// كل دالة صافية بلا WinForms لتُختبر حالة/حالة.
    /// </summary>
    public static class PendingSyncStepsText
    {
        /// <summary>
        /// حالة الخطوة: لم تُبلغ بعد (رمادي خافت), جارية, تمت (أخضر وعلامة صح),
        /// تحذير (برتقالي), فشل (أحمر).
        /// </summary>
        public enum StageVisual
        {
            NotReached,
            Active,
            Done,
            Warning,
            Failed
        }

        /// <summary>يُعرض الشريط لكل حالة مصنّفة.</summary>
        public static bool ShowSteps(PendingDisplayPolicy.PendingDisplayState state) =>
            state != PendingDisplayPolicy.PendingDisplayState.Unclassified;

        /// <summary>الخطوة الأولى «اتحفظت» — خضراء دائماً: الصف نفسه موجود في العرض.</summary>
        public static StageVisual PhoneStage(PendingDisplayPolicy.PendingDisplayState state) =>
            StageVisual.Done;

        /// <summary>خطوة «الخادم» (ع-298).</summary>
        public static StageVisual ServerStage(PendingDisplayPolicy.PendingDisplayState state)
        {
            switch (state)
            {
                case PendingDisplayPolicy.PendingDisplayState.AtServerAwaitingPeer:
                case PendingDisplayPolicy.PendingDisplayState.Processed:
                    return StageVisual.Done;
                case PendingDisplayPolicy.PendingDisplayState.NeedsReview:
                    return StageVisual.Warning;
                case PendingDisplayPolicy.PendingDisplayState.SyncFailed:
                    return StageVisual.Failed;
                case PendingDisplayPolicy.PendingDisplayState.SavedLocally:
                case PendingDisplayPolicy.PendingDisplayState.Syncing:
                    return StageVisual.Active;
                default:
                    // Unclassified and any new state show as not reached; add a case here when
                    // extending the enum.
                    return StageVisual.NotReached;
            }
        }

        /// <summary>خطوة الفرع/المورد — جارية عند الانتظار، أخضر تمّت عند التسجيل.</summary>
        public static StageVisual PeerStage(PendingDisplayPolicy.PendingDisplayState state) =>
            state == PendingDisplayPolicy.PendingDisplayState.AtServerAwaitingPeer
                ? StageVisual.Active
                : state == PendingDisplayPolicy.PendingDisplayState.Processed
                    ? StageVisual.Done
                    : StageVisual.NotReached;

        /// <summary>التوصيل الأول بين «اتحفظت» و«الخادم» — دائماً مُشرق عند العرض.</summary>
        public static bool Connector1Flowing(PendingDisplayPolicy.PendingDisplayState state) => true;

        /// <summary>التوصيل الثاني بين «الخادم» و«الفرع/المورد» — يشرق مع الوصول/التسجيل.</summary>
        public static bool Connector2Flowing(PendingDisplayPolicy.PendingDisplayState state) =>
            PeerStage(state) != StageVisual.NotReached;

        public static string PhoneStepLabel(PendingDisplayPolicy.PendingDisplayState state) =>
            "اتحفظت";

        public static string ServerStepLabel(PendingDisplayPolicy.PendingDisplayState state)
        {
            switch (state)
            {
                case PendingDisplayPolicy.PendingDisplayState.SavedLocally:
                    return "بتحاول";
                case PendingDisplayPolicy.PendingDisplayState.Syncing:
                    return "بترسل";
                case PendingDisplayPolicy.PendingDisplayState.AtServerAwaitingPeer:
                case PendingDisplayPolicy.PendingDisplayState.Processed:
                    return "وصلت";
                case PendingDisplayPolicy.PendingDisplayState.NeedsReview:
                    return "توقّفت";
                case PendingDisplayPolicy.PendingDisplayState.SyncFailed:
                    return "فشلت";
                default:
                    // Shown for Unclassified, though ShowSteps hides the bar in that state.
                    return "—";
            }
        }

        /// <summary>نص خطوة الطرف: اسمه مع «مستنية» أو «اتسجلت».</summary>
        public static string PeerStepLabel(
            PendingDisplayPolicy.PendingDisplayState state, string peerName) =>
            state == PendingDisplayPolicy.PendingDisplayState.AtServerAwaitingPeer
                ? peerName + " مستنية"
                : state == PendingDisplayPolicy.PendingDisplayState.Processed
                    ? peerName + " اتسجلت"
                    : peerName;

        // --- ألوان الشريط (دوائر + نص الخطوة + الخطوط بينهم) ---
        // الدائرة والنص لونهما واحد (عرض حالة الخطوة)؛ الخط بينهما لون ثانٍ مستقل.

        /// <summary>لون دائرة الخطوة ونصها.</summary>
        public static string StageColor(StageVisual v)
        {
            switch (v)
            {
                case StageVisual.Done:
                    return "#2E7D32";      // أخضر
                case StageVisual.Active:
                    return "#F57F17";      // أصفر داكن — جارية/انتظار
                case StageVisual.Warning:
                    return "#EF6C00";      // برتقالي — توقّف يحتاج مراجعة
                case StageVisual.Failed:
                    return "#D32F2F";      // أحمر — فشل نهائي
                default:
                    return "#BDBDBD";      // رمادي خافت — لم تُبلغ بعد
            }
        }

        /// <summary>رمز ثابت داخل الدائرة.</summary>
        public static string StageGlyph(StageVisual v)
        {
            switch (v)
            {
                case StageVisual.Done:
                    return "✓";
                case StageVisual.Failed:
                    return "✕";
                case StageVisual.Warning:
                    return "!";
                default:
                    // Active and NotReached have no glyph; Active shows a spinner in its place.
                    return string.Empty;
            }
        }

        /// <summary>حركة الانتظار تُعرض للخطوات <em>الجارية</em> الآن فقط.</summary>
        public static bool StageShowsSpinner(StageVisual v) =>
            v == StageVisual.Active;

        /// <summary>لون الخط بين دائرتين — أخضر إن السلاسة ماشية، رمادي مش ماشية.</summary>
        public static string ConnectorColor(bool flowing) =>
            flowing ? "#2E7D32" : "#E0E0E0";
    }
}
