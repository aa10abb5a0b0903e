/*
 * Null-tolerant string checks: white space counts as empty, and the contains test ignores case and
 * is false when either string is null.
 */
using System;

namespace ObbeRio.Util
{
    public static class StringExtensions
    {
        /// <summary>
        /// True for null, empty or white space only
        /// </summary>
        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static bool IsNotEmpty(this string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        public static bool CaseInsensitiveContains(this string value, string part)
        {
            // An empty part matches any non-null value, because IndexOf returns 0 for it.
            return value != null && part != null && value.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
