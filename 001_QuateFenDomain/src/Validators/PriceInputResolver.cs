/*
 * Parses typed prices, trying invariant culture before the user's culture, and decides which value
 * an edited field should keep.
 */
using System;
using System.Globalization;

namespace QuateFen.Domain.Validators
{
    public static class PriceInputResolver
    {
        /// <summary>
        /// No thousands separators or exponents are allowed. So "1,5" fails invariant parsing and
        /// is then read in the current culture, giving 1.5 where a comma is the decimal separator.
        /// </summary>
        private const NumberStyles SafeStyles =
              NumberStyles.AllowDecimalPoint
            | NumberStyles.AllowLeadingSign
            | NumberStyles.AllowLeadingWhite
            | NumberStyles.AllowTrailingWhite;

        public static bool TryParse(string text, out decimal value)
            => TryParse(text, null, out value);

        public static bool TryParse(string text, IFormatProvider currentCulture, out decimal value)
        {
            value = 0m;
            if (string.IsNullOrWhiteSpace(text)) return false;

            if (decimal.TryParse(text, SafeStyles, CultureInfo.InvariantCulture, out value))
                return true;

            return decimal.TryParse(text, SafeStyles, currentCulture ?? CultureInfo.CurrentCulture, out value);
        }

        public static decimal Resolve(string currentText, string initialText, decimal initialValue,
            IFormatProvider currentCulture = null)
        {
            // Unchanged text returns initialValue without reparsing.
            if (string.Equals(currentText, initialText, StringComparison.Ordinal))
                return initialValue;

            if (TryParse(currentText, currentCulture, out var parsed) && parsed >= 0m)
                return parsed;

            // Negative or unreadable input falls back to the original value instead of failing.
            return initialValue;
        }

        public static bool IsValid(string text, IFormatProvider currentCulture = null)
            => TryParse(text, currentCulture, out var v) && v >= 0m;
    }
}
