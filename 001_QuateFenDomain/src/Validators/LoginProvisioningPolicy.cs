/*
 * Drives the provisioning wait screen from the seconds elapsed since it opened. Poll rate,
 * progress lines, headline and estimate all derive from that one number. MaxWatchSeconds (12
 * minutes) is the point where the texts switch to their overdue versions.
 */
namespace QuateFen.Domain.Validators
{
    public static class LoginProvisioningPolicy
    {
        public const int MaxWatchSeconds = 720;

        public const string ReadyText = "✅ حسابك جاهز — اختر المستخدم وسجّل الدخول";

        public static bool ShowUsersFromDesktopNote(bool licenseKnown, bool mobileOnly)
            => licenseKnown && !mobileOnly;

        /// <summary>
        /// Polls every 5 seconds for the first 3 minutes, then every 15.
        /// </summary>
        public static int PollIntervalSeconds(int elapsedSeconds)
            => elapsedSeconds < 180 ? 5 : 15;

        public static int Stage(int elapsedSeconds)
        {
            if (elapsedSeconds < 15)  return 1;
            if (elapsedSeconds < 60)  return 2;
            return 3;
        }

        public static string[] StepLines(int elapsedSeconds)
        {
            // Stage 1, before 15 seconds, shows the server step in progress. Stages 2 and 3
            // produce identical lines, with the data step in progress.
            int s = Stage(elapsedSeconds);
            return new[]
            {
                "✅ تم تفعيل الترخيص",
                s <= 1 ? "⏳ بنجهّز خادمك الخاص على ixvora"  : "✅ تم تجهيز خادمك الخاص",
                s <= 1 ? "▫ تحميل المستخدمين والبيانات"      : "⏳ بنحمّل المستخدمين والبيانات"
            };
        }

        public static string Headline(int elapsedSeconds)
            => elapsedSeconds < MaxWatchSeconds
                ? "بنجهّز حسابك ✨"
                : "التجهيز أخد وقت أطول من المتوقَّع";

        public static string EtaText(int elapsedSeconds)
        {
            if (elapsedSeconds >= MaxWatchSeconds)
                return "لسه الحساب ما جهزش. كلّم الدعم ومعاك رقم السيريال وهنخلّصه معاك.";
            // From 4 minutes up to the 12-minute limit, the longer-than-usual message is shown.
            if (elapsedSeconds >= 240)
                return "العملية أخدت وقت أطول من المعتاد — لسه شغّالين عليها، سيب التطبيق مفتوح وهيكمّل لوحده.";
            return "عادةً بتخلص في أقل من دقيقتين — سيب الشاشة مفتوحة وهتكمّل لوحدها.";
        }

        public static string ElapsedText(int elapsedSeconds)
        {
            // Negative input shows 00:00; for example, 125 seconds gives 02:05.
            if (elapsedSeconds < 0) elapsedSeconds = 0;
            return (elapsedSeconds / 60).ToString("00") + ":" + (elapsedSeconds % 60).ToString("00");
        }
    }
}
