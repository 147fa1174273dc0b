/*
 * Two string helpers. SplitByLines breaks text on \n or \r\n, trims each piece and drops blank
 * pieces, so "a\r\n\r\n b \n" gives ["a", "b"]. JoinLines joins with Environment.NewLine, but it
 * does not restore removed blank lines or spacing.
 */
using System;
using System.Linq;

namespace ElroTro.Services
{
    internal static class StringExtensions
    {
        internal static string[] SplitByLines(this string source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return source.Split(new[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                         .Select(x => x.Trim())
                         .Where(x => !String.IsNullOrEmpty(x))
                         .ToArray();
        }

        internal static string JoinLines(this System.Collections.Generic.IEnumerable<string> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            return string.Join(Environment.NewLine, source);
        }
    }
}
