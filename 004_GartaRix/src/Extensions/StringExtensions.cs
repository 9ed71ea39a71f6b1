/*
 * Builds a string by repeating the input a given number of times.
 */
using System.Text;
using System;

namespace GartaRix.Extensions
{
    public static class StringExtensions
    {
        public static string Repeat(this string input, int times)
        {
            // Whitespace-only input is rejected as well as null or empty. "ab" repeated 3 times
            // gives "ababab", and 0 times gives "".
            if (string.IsNullOrWhiteSpace(input))
                throw new ArgumentNullException(nameof(input));

            if (times < 0)
                throw new ArgumentOutOfRangeException(nameof(times));

            return new StringBuilder(input.Length * times)
                    .Insert(0, input, times)
                    .ToString();
        }
    }
}
