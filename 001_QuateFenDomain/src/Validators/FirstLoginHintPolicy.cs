/*
 * Decides whether to show a one-time hint carrying the default sign-in name and password, and
 * holds the hint texts and the preference key.
 */
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Validators
{
    public static class FirstLoginHintPolicy
    {
        public const string DefaultUser = "admin";
        public const string PrefKey = "first_login_hint_shown_v1";

        public const string Title = "👋 أول مرة تدخل؟";
        public const string Body = "اسم المستخدم: admin\n"
                                 + "كلمة المرور: admin\n"
                                 + "غيّر كلمة المرور من الإعدادات بعد ما تدخل.\n"
                                 + "الرسالة دي بتظهر مرة واحدة بس.";
        public const string DismissText = "فهمت";

        public static bool ShouldShow(
            bool mobileOnly, bool isTrial, bool alreadyShown, IEnumerable<string> usernames)
        {
            // Shows only for mobile-only trial installs not shown before, and only while some
            // listed user name equals the default one, ignoring case and surrounding spaces. A
            // null list shows nothing.
            if (!mobileOnly || !isTrial || alreadyShown || usernames == null) return false;
            return usernames.Any(u =>
                string.Equals((u ?? "").Trim(), DefaultUser, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
