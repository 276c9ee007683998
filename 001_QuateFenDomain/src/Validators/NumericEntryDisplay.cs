/*
 * Formats numbers for entry fields in invariant culture. When the converter parameter is the text
 * blankzero, zero is shown as an empty field.
 */
using System.Globalization;

namespace QuateFen.Domain.Validators
{
    public static class NumericEntryDisplay
    {
        public const string BlankZeroParameter = "blankzero";

        /// <summary>
        /// Matches case-insensitively and ignores surrounding spaces; any non-string parameter
        /// gives false.
        /// </summary>
        public static bool IsBlankZero(object parameter)
            => parameter is string s
               && string.Equals(s.Trim(), BlankZeroParameter, System.StringComparison.OrdinalIgnoreCase);

        public static string Format(object value, bool blankZero)
        {
            switch (value)
            {
                case null:
                    return "";
                case decimal d:
                    // Shows up to two decimals with no trailing zeros: 3.14159 shows 3.14, and
                    // 12.50 shows 12.5.
                    return blankZero && d == 0m ? "" : d.ToString("0.##", CultureInfo.InvariantCulture);
                case double x:
                    return blankZero && x == 0d ? "" : x.ToString("0.##", CultureInfo.InvariantCulture);
                case int i:
                    return blankZero && i == 0 ? "" : i.ToString(CultureInfo.InvariantCulture);
                default:
                    // Other types use their own ToString, so blankZero has no effect on them.
                    return value.ToString() ?? "";
            }
        }
    }
}
