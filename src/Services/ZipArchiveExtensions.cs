using System;
using System.Collections.Generic;
using System.IO.Compression;

namespace ElroTro.Services
{
    internal static class ZipArchiveExtensions
    {
        internal static IEnumerable<ZipArchiveEntry> GetEntriesByPath(this ZipArchive archive, string subPathPattern, bool inverse = false)
        {
            // Results are produced lazily, so the archive must stay open while the sequence is
            // enumerated.
            var patternParts = subPathPattern.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var entry in archive.Entries)
            {
                var entryPath = entry.FullName;
                if (entryPath.EndsWith("/"))
                    continue;

                var entryPathParts = entryPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                var match = IsSubPath(entryPathParts, patternParts);

                if(match && !inverse)
                    yield return entry;
                
                if(!match & inverse)
                    yield return entry;
            }
        }

        /// <summary>
        /// A pattern longer than the entry path never matches, and an empty pattern matches every
        /// entry, because the loop then checks nothing.
        /// </summary>
        private static bool IsSubPath(string[] entryPathParts, string[] pathPatternParts)
        {
            if (pathPatternParts.Length > entryPathParts.Length)
                return false;
            
            var match = true;
            for (var i = 0; i < pathPatternParts.Length; i++)
            {
                var pattern = pathPatternParts[i];
                var path = entryPathParts[i];

                if (pattern == "*")
                    continue;
                
                if (!string.Equals(pattern, path, StringComparison.OrdinalIgnoreCase)) // Current RimWorld build not depends on a case-sensitive path.
                {
                    match = false;
                    break;
                }
            }

            return match;
        }

    }
}
