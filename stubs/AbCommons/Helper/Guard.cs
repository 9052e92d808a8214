// Stand-in for the maker's AbCommons.Helper.Guard: argument checks.
using System;

namespace AbCommons.Helper
{
    public static class Guard
    {
        public static void ThrowIfNull(object value, string name = null)
        {
            if (value == null)
                throw new ArgumentNullException(name ?? "value");
        }

        public static void ThrowIfNullOrWhitespace(string value, string name = null)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException("Value must not be empty.", name ?? "value");
        }

        /// <summary>Throws when the value is less than the minimum (1 unless given).</summary>
        public static void ThrowIfNullorLess(int? value, string name = null, int minimum = 1)
        {
            if (value == null || value < minimum)
                throw new ArgumentOutOfRangeException(name ?? "value", value, "Value must be at least " + minimum + ".");
        }
    }
}
