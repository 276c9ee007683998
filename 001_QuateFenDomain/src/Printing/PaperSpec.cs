/*
 * Supplies fixed layout metrics for the three page formats and the height rule for the continuous
 * roll. For returns a new spec on each call. A5 and A4 have a fixed height. The roll has
 * HeightHundredths of 0 because its page height is known only after the content is measured and
 * passed through RollHeight.
 */
using System;

namespace QuateFen.Domain.Printing
{
    /// <summary>Target page size.</summary>
    public sealed class PaperSpec
    {
        public const int MinRollHeight = 400;
        public const int MaxRollHeight = 20000;
        public const int RollCutMargin = 30;   // trailing unprinted band on rolls

        public PaperKind Kind { get; private set; }
        public int WidthHundredths { get; private set; }   // 315 (80mm roll), 583 (A5), 827 (A4)
        public int HeightHundredths { get; private set; }  // 0 for a roll
        public float DrawWidth { get; private set; }
        public float MarginX { get; private set; }
        public float MarginY { get; private set; }

        public bool IsRoll { get { return Kind == PaperKind.Roll80; } }

        public static PaperSpec For(PaperKind k)
        {
            switch (k)
            {
                // A5 portrait 148×210 mm.
                case PaperKind.A5:
                    return new PaperSpec { Kind = k, WidthHundredths = 583, HeightHundredths = 827,
                                            DrawWidth = 523f, MarginX = 30f, MarginY = 30f };
                // A4 portrait 210×297 mm.
                case PaperKind.A4:
                    return new PaperSpec { Kind = k, WidthHundredths = 827, HeightHundredths = 1169,
                                            DrawWidth = 747f, MarginX = 40f, MarginY = 40f };
                // Any other kind, including undefined enum values, falls back to the roll. Kind is
                // set to Roll80 rather than copied, so IsRoll is true on the result.
                default:
                    return new PaperSpec { Kind = PaperKind.Roll80, WidthHundredths = 315,
                                            HeightHundredths = 0, DrawWidth = 270f, MarginX = 7f, MarginY = 4f };
            }
        }

        /// <summary>Roll page height follows the measured content plus the cut margin, clamped to
        /// <see cref="MinRollHeight"/>..<see cref="MaxRollHeight"/>.</summary>
        public static int RollHeight(float contentHeight)
        {
            // Example: 1234.2 rounds up to 1235, and adding 30 gives 1265. An input of 100 gives
            // 130, which is lifted to 400. Clamping runs on the double before the int cast.
            var h = Math.Ceiling(contentHeight) + RollCutMargin;
            if (h < MinRollHeight) return MinRollHeight;
            if (h > MaxRollHeight) return MaxRollHeight;
            return (int)h;
        }
    }
}
