using System;

namespace QuateFen.Domain.Reports
{
    /// <summary>
    /// Geometry of the monthly-close strip, kept apart from the drawing so the
    /// rules can be pinned without a canvas.
    ///  - ZeroBar: zero/unscored renders as a hairline floor, never a real near-zero bar.
    ///  - MinBar: any scored day clears this floor.
    /// And the label rule: labels only appear when the bar is tall enough to carry them.
    /// </summary>
    public static class MonthStripLayout
    {
        /// <summary>Height of the hairline floor drawn for zero/unscored days.</summary>
        public const double ZeroBar = 3d;

        /// <summary>Smallest height a *scored* bar may draw — below this it looks unscored.</summary>
        public const double MinBar = 10d;

        /// <summary>Below this height the count/figure would overflow the bar, or read as tiny.</summary>
        public const double LabelRoom = 34d;

        /// <summary>
        /// Height in DIPs of a bar whose driver runs 0..1, in the space left above the labels.
        /// Scored days never drop below MinBar; zero/unknown days sit on the hairline floor.
        /// </summary>
        public static double BarHeight(double ratio, double available)
        {
            // NaN or non-positive ratios, and space no taller than the hairline, all fall back to
            // the floor, so callers never get NaN or a negative height.
            if (double.IsNaN(ratio) || ratio <= 0 || double.IsNaN(available) || available <= ZeroBar)
                return ZeroBar;

            // Ratios above 1 are clamped so a bar never exceeds the available height.
            var r = Math.Min(1d, ratio);
            // The floor is capped by the available space: with available 8 a tiny ratio draws 8,
            // not 10; with ratio 0.5 and 200 it draws 100.
            return Math.Max(Math.Min(MinBar, available), r * available);
        }

        /// <summary>Whether a cell in the strip is tall enough to carry its labels.</summary>
        public static bool ShowLabels(double barHeight)
            => !double.IsNaN(barHeight) && barHeight >= LabelRoom;
    }
}
