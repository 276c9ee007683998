namespace QuateFen.Domain.Validators
{
    /// <summary>
    /// pure — فترات ورسائل الانتظار لما صنف/عميل جديد يتضاف من داخل شاشة تانية
    /// ولسه مجهزش على الخادم.
    /// </summary>
    public static class CatalogAddWaitPolicy
    {
        /// <summary>أعلى مدة بنستناها (ثواني)</summary>
        public const int MaxWaitSeconds = 240;

        /// <summary>فترة الانتظار بين محاولة والتانية</summary>
        public static int PollIntervalSeconds(int elapsedSeconds)
        {
            // أول 45 ثانية بنجرب كل 3 ثواني — بعدها كل 8
            if (elapsedSeconds >= 45) return 8;
            return 3;
        }

        /// <summary>رسالة الانتظار بناءً على المدة</summary>
        public static string ProgressText(string kind, string name, int elapsedSeconds)
        {
            // Under 20 seconds a short message, 20 to 89 the server-wait note, 90 and above the
            // long-wait note.
            if (elapsedSeconds < 20)
                return "⏳ بنضيف " + kind + " «" + name + "»…";
            if (elapsedSeconds < 90)
                return "⏳ بنجهّز " + kind + " «" + name + "» على الخادم — بتوصل خلال دقيقة تقريباً، سيب الشاشة مفتوحة.";
            return "⏳ لسه بنجهّز " + kind + " «" + name + "» — أخدت وقت أطول من المعتاد، هتظهر تلقائياً أول ما تجهز.";
        }

        /// <summary>رسالة النجاح والاختيار</summary>
        public static string ReadyText(string kind, string name)
        {
            return "✅ تمت إضافة " + kind + " «" + name + "» واتختارت.";
        }

        /// <summary>رسالة انتهاء مدة الانتظار</summary>
        public static string GiveUpText(string kind, string name)
        {
            return "ℹ\uFE0F " + kind + " «" + name + "» اتبعتت وهتظهر في القائمة أول ما تجهز على الخادم — ممكن تكمّل وترجع تختارها.";
        }
    }

}
