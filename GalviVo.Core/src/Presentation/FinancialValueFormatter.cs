using System;
using System.Globalization;

namespace GalviVo.Core.Presentation
{
    using Math = System.Math;

    /// <summary>
    /// Formats financial amounts for player-facing UI with spaces as grouping separators.
    /// </summary>
    public static class FinancialValueFormatter
    {
        private static readonly CultureInfo NumberCulture = CreateNumberCulture();

        /// <summary>
        /// Formats a non-currency numeric value using the project standard grouping separator.
        /// </summary>
        public static string FormatNumber(double value, string format = "0")
        {
            // NaN and infinity skip the custom format and use invariant text.
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }

            return value.ToString(BuildGroupedNumericFormat(format), NumberCulture);
        }

        /// <summary>
        /// Formats a currency value without decimal places for normal UI display.
        /// </summary>
        public static string FormatCurrency(double value)
        {
            // Rounding happens here, away from zero, so 2.5 becomes 3 and -2.5 becomes -3, rather
            // than being left to the format string. Adding 0 turns a negative zero into zero, which
            // .NET would otherwise print as "$-0".
            double wholeDollars = Math.Round(value, 0, MidpointRounding.AwayFromZero) + 0d;
            return $"${FormatNumber(wholeDollars, "0")}";
        }

        /// <summary>
        /// Formats an editable amount for form fields using a space thousands separator.
        /// </summary>
        public static string FormatInput(double value)
        {
            return FormatNumber(value, "0.##");
        }

        private static CultureInfo CreateNumberCulture()
        {
            // Invariant culture is cloned because the invariant instance is read-only. A space
            // groups digits and a comma marks decimals, so 1234.5 displays as "1 234,5".
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberGroupSeparator = " ";
            culture.NumberFormat.NumberDecimalSeparator = ",";
            culture.NumberFormat.NumberGroupSizes = new[] { 3 };
            return culture;
        }

        private static string BuildGroupedNumericFormat(string format)
        {
            if (string.IsNullOrWhiteSpace(format))
            {
                return "#,##0.###";
            }

            // Formats that are already standard N formats or already contain a group marker are
            // passed through unchanged.
            if (format.StartsWith("N", StringComparison.OrdinalIgnoreCase)
                || format.Contains(','))
            {
                return format;
            }

            // For example, "0.##" becomes "#,##0.##", which adds grouping in front of the caller's
            // digit pattern.
            return $"#,##{format}";
        }
    }
}
