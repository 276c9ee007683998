/*
 * Turns a stored license record and the current time into an allow, warn or lock decision.
 * EnforcementDecision carries the action, the reason and the title and message for the screen.
 * Evaluate checks the rules in a fixed order and returns at the first match. No trusted record
 * allows. A trusted stopped device status locks, then a banned serial type locks. A trial is
 * decided by TrialPolicy, and a reached end date locks. IsDeviceStatusTrusted requires Verified
 * trust and a "v3" signature contract.
 */
using System;

namespace QuateFen.Domain.License
{
    /// <summary>نتيجة قرار ما نوع الإقفال لو لازم (ولا لأ).</summary>
    public sealed class EnforcementDecision
    {
        public EnforcementAction Action { get; set; }
        public LockReason Reason { get; set; }
        public string Title { get; set; } = "";
        public string Message { get; set; } = "";
        /// <summary>
        /// True only for Lock; Warn and Allow both give false.
        /// </summary>
        public bool IsLocked => Action == EnforcementAction.Lock;
    }

    /// <summary>
    /// منطق نقي بيحوّل سجل الترخيص المحفوظ + الوقت الحالي
    /// → قرار تنفيذي (allow/warn/lock).
    ///
    /// الترتيب مهم من الأعلى للأسفل:
    ///   device stopped أولاً، ثم حظر السيريال، ثم التجربة، ثم الاشتراك المنتهي، وإلا Allow.
    /// </summary>
    public static class LicenseEnforcementPolicy
    {
        public struct Inputs
        {
            /// <summary>
            /// When false, Evaluate allows at once, even for banned serials or past end dates.
            /// </summary>
            public bool HaveTrustedRecord;
            public string SerialType;            // نوع السيريال
            public DateTime? EndUtc;             // null = لا تاريخ انتهاء
            public bool IsTrial;
            public int TrialInvoiceCount;
            public int TrialMaxInvoices;
            public DateTime? TrialStartUtc;
            public string DeviceStatus;
            public bool DeviceStatusTrusted;     // حالة الجهاز جاية من سجل موثوق
            public DateTime NowUtc;
            public string SupportPhone;
        }

        public static EnforcementDecision Evaluate(Inputs x)
        {
            // ===== قبل كل القواعد: مفيش سجل ثقة =====
            if (!x.HaveTrustedRecord)
            {
                // Reason is left at its default value.
                return new EnforcementDecision { Action = EnforcementAction.Allow };
            }

            // ===== 1) الجهاز موقوف من الإدارة =====
            if (x.DeviceStatusTrusted && IsDeviceStopped(x.DeviceStatus))
            {
                // The status only counts when DeviceStatusTrusted is set. An untrusted "stopped"
                // status falls through to the later rules.
                return Lock(LockReason.DeviceStopped, "النسخة موقوفة",
                    "تم إيقاف هذا الجهاز من الإدارة." + Environment.NewLine + Environment.NewLine +
                    "بياناتك محفوظة بالكامل. لإعادة تشغيل الجهاز تواصل مع سوليك للبرمجيات" +
                    PhoneSuffix(x.SupportPhone) + ".");
            }

            // ===== 2) نسخة "حظر" =====
            if (LicenseBanPolicy.IsBanned(x.SerialType))
            {
                // The ban is checked before trial and expiry, so a banned trial serial locks with
                // the Banned reason.
                return Lock(LockReason.Banned, "النسخة موقوفة",
                    LicenseBanPolicy.BuildLockMessage(x.SupportPhone));
            }

            // ===== 3) فترة تجريبية =====
            if (x.IsTrial)
            {
                // For trials, EndUtc serves as the trial end, together with the invoice count and
                // limit. This branch always returns, so the general expiry rule below never
                // applies to trials.
                var trial = TrialPolicy.Evaluate(x.NowUtc, x.EndUtc, x.TrialInvoiceCount, x.TrialMaxInvoices);
                if (trial == TrialState.Expired)
                {
                    return Lock(LockReason.TrialEnded, "انتهت الفترة التجريبية",
                        TrialPolicy.BuildExpiredMessage());
                }

                if (trial == TrialState.Warning)
                {
                    // The warning text shows the days and invoices left, both taken from
                    // TrialPolicy.
                    var daysLeft = TrialPolicy.DaysLeft(x.NowUtc, x.EndUtc);
                    var invoicesLeft = TrialPolicy.InvoicesLeft(x.TrialInvoiceCount, x.TrialMaxInvoices);
                    return new EnforcementDecision
                    {
                        Action = EnforcementAction.Warn,
                        Reason = LockReason.None,
                        Title = "تنبيه — النسخة التجريبية",
                        Message = TrialPolicy.BuildWarningMessage(daysLeft, invoicesLeft)
                    };
                }

                // تجربة صالحة
                return new EnforcementDecision { Action = EnforcementAction.Allow };
            }

            // ===== 4) اشتراك منتهي الصلاحية =====
            if (x.EndUtc.HasValue && x.NowUtc >= x.EndUtc.Value)
            {
                // The test is NowUtc >= EndUtc, so the lock starts at the exact end instant. For
                // example, an EndUtc of 10:00 with NowUtc at 10:00 locks with Expired. A null
                // EndUtc never expires.
                return Lock(LockReason.Expired, "انتهى الاشتراك",
                    "انتهى اشتراكك في النظام." + Environment.NewLine + Environment.NewLine +
                    "بياناتك محفوظة بالكامل — جدّد الاشتراك وهترجع تشتغل بكل بياناتك." + Environment.NewLine +
                    "للتجديد تواصل مع سوليك للبرمجيات" + PhoneSuffix(x.SupportPhone) + ".");
            }

            // Reached only by a non-trial, unbanned, unstopped record that has no end date or an
            // end date still in the future.
            return new EnforcementDecision { Action = EnforcementAction.Allow };
        }

        /// <param name="trust">نتيجة التحقق من ترخيص الجهاز.</param>
        /// <param name="sigContract">عقد التوقيع من السيرفر — لازم يكون "v3" عشان يتحسب.</param>
        public static bool IsDeviceStatusTrusted(ProfileTrust trust, string sigContract)
        {
            // The contract is trimmed and compared case-insensitively, so " V3 " counts and a null
            // contract does not.
            return trust == ProfileTrust.Verified &&
                   string.Equals(sigContract?.Trim(), "v3", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>حالات الجهاز اللي بتوقف البرنامج.</summary>
        public static bool IsDeviceStopped(string status)
        {
            if (string.IsNullOrWhiteSpace(status)) return false;
            // Matching is case-insensitive after trimming, so "Suspended " stops the device and
            // any other value, such as "paused", does not.
            var s = status.Trim().ToLowerInvariant();
            return s == "banned" || s == "stopped" || s == "suspended" || s == "revoked";
        }

        private static EnforcementDecision Lock(LockReason r, string title, string msg)
        {
            return new EnforcementDecision
            {
                Action = EnforcementAction.Lock,
                Reason = r,
                Title = title,
                Message = msg
            };
        }

        private static string PhoneSuffix(string phone)
        {
            // Returns ": " plus the trimmed phone, or "" so the message ends directly with a
            // period.
            return !string.IsNullOrWhiteSpace(phone) ? ": " + phone.Trim() : "";
        }
    }
}
