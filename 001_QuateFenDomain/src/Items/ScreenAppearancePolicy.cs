using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Items
{
    /// <summary>
    /// الاستقلالية البصرية للشاشات (follow-the-app-plan §12-15) — ثابتات + قواعد صرفة بدون WPF:
    /// نسبة التكبير، الثيم، لون الإبراز، الزوايا، ونسبة التباين WCAG بين لونين.
    /// </summary>
    public static class ScreenAppearancePolicy
    {
        // ثابتات الخطة §2/§12 — حد التوسعة والخطوة والافتراضي والمسافة من حافة مساحة العمل.
        public const int MinScale = 90;
        public const int MaxScale = 140;
        public const int Step = 10;
        public const int DefaultScale = 100;
        public const double EdgeMargin = 16.0;

        // ألوان التطبيق الفاتحة/الداكنة (CardBg / TextPrimary).
        public const string LightCard = "#FFFFFF";
        public const string DarkCard = "#2D2D2D";
        public const string LightText = "#1A1D27";
        public const string DarkText = "#E0E0E0";

        // الخطة §14 — الزوايا المستديرة: المدخلة أخف، الكروت أكبر شوية، والكبسولة ليها سقف.
        public const double RoundedInputRadius = 10.0;
        public const double RoundedCardRadius = 16.0;
        public const double MaxPillRadius = 22.0;

        public static ScreenTheme ResolveTheme(string stored)
        {
            if (string.IsNullOrWhiteSpace(stored))
            {
                return ScreenTheme.FollowApp;
            }

            switch (stored.Trim().ToLowerInvariant())
            {
                case "light":
                    return ScreenTheme.Light;
                case "dark":
                    return ScreenTheme.Dark;
                default:
                    return ScreenTheme.FollowApp;
            }
        }

        public static string ToStored(ScreenTheme t)
        {
            switch (t)
            {
                case ScreenTheme.Dark:
                    return "Dark";
                case ScreenTheme.Light:
                    return "Light";
                default:
                    return "FollowApp";
            }
        }

        public static bool IsDark(ScreenTheme t, bool appDark)
            => t == ScreenTheme.Dark || (t == ScreenTheme.FollowApp && appDark);

        /// <summary>
        /// الخطة §12/D8 — أقصى تكبير مسموح لشاشة بعرض تصميم <paramref name="designWidth"/>
        /// جوا مساحة عمل بعرض <paramref name="workAreaWidth"/>: يفضل 16 مساحة آمنة من الحافة،
        /// مقربة لأسفل على خطوة الـ 10 وداخل الحد المسموح. أي قيمة مش صالحة بترجع
        /// التصميم الأصلي بدون توسعة.
        /// </summary>
        public static int MaxScaleFor(double designWidth, double workAreaWidth)
        {
            if (designWidth <= 0 || workAreaWidth <= 0 || double.IsNaN(designWidth) || double.IsNaN(workAreaWidth))
            {
                return DefaultScale;
            }

            // Scale is the work area less the 16 edge margin, over the design width, as a percent
            // floored to a step of 10. Example: design 1000, work area 1300 gives 1284/1000*100 =
            // 128.4, then 120.
            var raw = (int)(Math.Floor((workAreaWidth - EdgeMargin) / designWidth * DefaultScale / Step) * Step);
            // The result never drops below 100, even when the screen is narrower than the design,
            // and never exceeds 140.
            return Math.Max(DefaultScale, Math.Min(MaxScale, raw));
        }

        /// <summary>
        /// الخطة §12/§16/§17 — تثبيت النسبة المحفوظة: ناقصة/غير موجبة ترجع الأصلي، والباقي
        /// بيتقرّب لأقرب خطوة ويتثبت بين 90 وأقصى المسموح.
        /// </summary>
        public static int ClampScale(int? stored, int maxAllowed)
        {
            // maxAllowed is clamped into 100..140 first, so a tiny or huge caller value can't drop
            // the ceiling below 100 or lift it past 140.
            var effectiveMax = Math.Max(DefaultScale, Math.Min(MaxScale, maxAllowed));
            if (!stored.HasValue || stored.Value <= 0)
            {
                return DefaultScale;
            }

            // Halves round away from zero onto the step grid. Example: 115 gives 120 and 114 gives
            // 110.
            var rounded = (int)(Math.Round(stored.Value / (double)Step, MidpointRounding.AwayFromZero) * Step);
            // The floor is MinScale 90, not 100, so a stored 90 survives even though MaxScaleFor
            // never offers less than 100.
            return Math.Max(MinScale, Math.Min(effectiveMax, rounded));
        }

        /// <summary>
        /// الخطوات المعروضة في الاختيار (§16/D8) — من 90 لحد min(140, max المتاح)،
        /// والأصلي 100 مرئي دايماً.
        /// </summary>
        public static int[] Steps(int maxAllowed)
        {
            // Because stepMax is at least 100, the list always holds 90 and 100.
            var stepMax = Math.Max(DefaultScale, Math.Min(MaxScale, maxAllowed));
            var list = new List<int>();
            for (var v = MinScale; v <= stepMax; v += Step)
            {
                list.Add(v);
            }

            return list.ToArray();
        }

        /// <summary>الخطة §16 — تثبيت لون الإبراز المحفوظ: ناقص/فاسد يرجع Default.</summary>
        public static ScreenAccent ResolveAccent(string stored)
        {
            if (string.IsNullOrWhiteSpace(stored))
            {
                return ScreenAccent.Default;
            }

            switch (stored.Trim().ToLowerInvariant())
            {
                case "lightgreen":
                    return ScreenAccent.LightGreen;
                case "skyblue":
                    return ScreenAccent.SkyBlue;
                case "orange":
                    return ScreenAccent.Orange;
                default:
                    return ScreenAccent.Default;
            }
        }

        /// <summary>
        /// Any accent other than Default is stored by its enum name, which matches ResolveAccent's
        /// cases once lower-cased.
        /// </summary>
        public static string ToStored(ScreenAccent a) => a == ScreenAccent.Default
            ? "Default"
            : a.ToString();

        /// <summary>الخطة §16/D7 — تثبيت وضع الزوايا المحفوظ: ناقص/فاسد → Normal.</summary>
        public static ScreenCorners ResolveCorners(string stored) =>
            string.IsNullOrWhiteSpace(stored) ||
            !stored.Trim().Equals("rounded", StringComparison.OrdinalIgnoreCase)
                ? ScreenCorners.Normal
                : ScreenCorners.Rounded;

        /// <summary>
        /// Only the exact word "Rounded", case-insensitive, reads back as Rounded; anything else
        /// comes back as Normal.
        /// </summary>
        public static string ToStored(ScreenCorners c) => c == ScreenCorners.Rounded
            ? "Rounded"
            : "Normal";

        /// <summary>الخطة §13/D6 — طقم الألوان لكل (إبراز، ثيم). null = الوضع الأصلي.</summary>
        public static AccentPalette PaletteFor(ScreenAccent a, bool dark)
        {
            switch (a)
            {
                case ScreenAccent.LightGreen:
                    return dark
                        ? new AccentPalette("#15803D", "#86EFAC", "#173A26")
                        : new AccentPalette("#15803D", "#166534", "#DCFCE7");
                case ScreenAccent.SkyBlue:
                    return dark
                        ? new AccentPalette("#0369A1", "#7DD3FC", "#0C2D44")
                        : new AccentPalette("#0369A1", "#075985", "#E0F2FE");
                case ScreenAccent.Orange:
                    return dark
                        ? new AccentPalette("#C2410C", "#FDBA74", "#3D2412")
                        : new AccentPalette("#C2410C", "#9A3412", "#FFEDD5");
                default:
                    // Callers must handle null, which means keep the app's own colors.
                    return null;
            }
        }

        /// <summary>
        /// الخطة §14/D9 — نصف قطر الكبسولة: نص البعد الأقصر، مع سقف MaxPillRadius،
        /// و0 لو القياس مش متاح.
        /// </summary>
        public static double PillRadius(double height, double width)
        {
            if (height <= 0 || width <= 0 || double.IsNaN(height) || double.IsNaN(width))
            {
                return 0;
            }

            // The radius is half the shorter side, capped at 22. Example: 30x200 gives 15, while
            // 60x200 gives 30, capped to 22.
            return Math.Min(MaxPillRadius, Math.Min(height, width) / 2.0);
        }

        /// <summary>تحلل hex (يقبل AARRGGBB بتاع WPF) لـ (r,g,b) — للتحقق من التباين.</summary>
        public static (int R, int G, int B) Rgb(string hex)
        {
            var h = hex.TrimStart('#');
            if (h.Length == 8)
            {
                // An 8-digit WPF value carries alpha first; dropping it leaves RRGGBB.
                h = h.Substring(2);
            }

            // Only 6 or 8 hex digits parse. Shorter input throws from Substring, and a null hex
            // throws as well.
            return (Convert.ToInt32(h.Substring(0, 2), 16),
                    Convert.ToInt32(h.Substring(2, 2), 16),
                    Convert.ToInt32(h.Substring(4, 2), 16));
        }

        /// <summary>نسبة تباين WCAG بين لونين (4.5:1 للنص الطبيعي).</summary>
        public static double Contrast(string a, string b)
        {
            var la = Luminance(a);
            var lb = Luminance(b);
            // Each luminance gets 0.05 added before the ratio, so the result runs from 1 (same
            // color) to 21 (black on white).
            return (Math.Max(la, lb) + 0.05) / (Math.Min(la, lb) + 0.05);
        }

        private static double Luminance(string hex)
        {
            var (r, g, b) = Rgb(hex);
            double Channel(int v)
            {
                var c = v / 255.0;
                // This is the sRGB linearization: values at or under 0.03928 are scaled linearly
                // and the rest use the 2.4 power curve.
                return c <= 0.03928 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
            }

            return (0.2126 * Channel(r)) + (0.7152 * Channel(g)) + (0.0722 * Channel(b));
        }
    }

    /// <summary>الخطة §13 — ألوان الإبراز المستقل لكل (إبراز مختار، ثيم ساري).</summary>
    public sealed class AccentPalette
    {
        public AccentPalette(string fill, string ink, string tint)
        {
            Fill = fill;
            Ink = ink;
            Tint = tint;
        }

        /// <summary>لون التعبئة — خلفية المختار والزر الأساسي.</summary>
        public string Fill { get; }

        /// <summary>لون الحبر على التعبئة.</summary>
        public string Ink { get; }

        /// <summary>لون التينت — خلفية خفيفة لكن مقروءة.</summary>
        public string Tint { get; }
    }

    /// <summary>طبقة تخطيط التابز — منطق صرف لقياس العرض الفعلي (لا WPF).</summary>
    public static class TabRowLayout
    {
        /// <summary>
        /// التبويبات الظاهرة = السابقون المتتاليون اللي عرضهم التراكمي ≤<paramref name="limit"/>،
        /// وبعدين كل تبويب إلزامي مخفي بيتضاف، ولو مفيش مكان بيشيل غير الإلزامي من آخر الظاهر.
        /// بدون إلزامي النتيجة = كل المتتاليين اللي مجموعهم ≤ الحد.
        /// </summary>
        public static bool[] Fit(IReadOnlyList<double> widths, IReadOnlyList<bool> mustShow, double limit)
        {
            // A missing or short mustShow list treats those indexes as optional.
            bool Must(int l) => mustShow != null && l < mustShow.Count && mustShow[l];

            var count = widths?.Count ?? 0;
            var shown = new bool[count];
            if (count == 0)
            {
                return shown;
            }

            // An infinite or NaN limit means no limit. A negative limit hides every optional tab.
            var budget = double.IsInfinity(limit) || double.IsNaN(limit) ? double.MaxValue : limit;
            double total = 0;
            var picked = new List<int>();
            for (var i = 0; i < count; i++)
            {
                // The 0.5 slack absorbs sub-pixel rounding in measured widths. The first tab that
                // overflows ends the run, so later narrower tabs are not tried.
                if (total + widths[i] > budget + 0.5)
                {
                    break;
                }

                picked.Add(i);
                total += widths[i];
                shown[i] = true;
            }

            // الإلزامي المخفي بيتضاف دايماً — بيستبدل غير الإلزامي من الآخر لحد ما يكفي المكان.
            for (var i = 0; i < count; i++)
            {
                if (shown[i] || !Must(i))
                {
                    continue;
                }

                // Optional tabs are evicted from the end of the shown list; required tabs are
                // skipped. Eviction stops as soon as the required tab fits.
                for (var p = picked.Count - 1; p >= 0 && total + widths[i] > budget + 0.5; p--)
                {
                    var r = picked[p];
                    if (Must(r))
                    {
                        continue;
                    }

                    picked.RemoveAt(p);
                    shown[r] = false;
                    total -= widths[r];
                }

                // A required tab is always added, even if removing every optional one still leaves
                // the row over budget.
                picked.Add(i);
                shown[i] = true;
                total += widths[i];
            }

            return shown;
        }
    }
}
