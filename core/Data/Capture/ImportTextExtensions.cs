using System;
using System.Collections.Generic;

namespace Peltafen.Compliance.Data.Capture
{
    public static class ImportTextExtensions
    {
        public static string NullIfEmpty(this string text)
        {
            return string.IsNullOrEmpty(text) ? null : text;
        }

        public static bool IsNotNullOrWhiteSpace(this string text)
        {
            return !string.IsNullOrWhiteSpace(text);
        }

        /// <summary>
        /// The value kept within min and max.
        /// </summary>
        public static int Between(this int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        /// <summary>
        /// The records of a fixed-length text, one every length characters (line breaks between them skipped), with
        /// their record number from 1.
        /// </summary>
        public static IEnumerable<(string chunck, long line)> ParseIntoLinesOfFixedLength(this string text, int length)
        {
            var records = text.Replace("\r", string.Empty).Replace("\n", string.Empty);
            long line = 0;
            for (var start = 0; start < records.Length; start += length)
            {
                yield return (records.Substring(start, Math.Min(length, records.Length - start)), ++line);
            }
        }

        /// <summary>
        /// The non-empty lines of a text split at any of the separators, with their number from 1.
        /// </summary>
        public static IEnumerable<(string chunck, long line)> ParseIntoLinesWithSeparator(this string text, char[] separators)
        {
            long line = 0;
            foreach (var chunck in text.Split(separators, StringSplitOptions.RemoveEmptyEntries))
            {
                yield return (chunck, ++line);
            }
        }
    }
}
