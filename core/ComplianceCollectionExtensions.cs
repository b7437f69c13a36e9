/*
 * Adds two collection helpers: a null-or-empty test and an eager ForEach over any sequence.
 */
using System;
using System.Collections.Generic;

namespace Peltafen.Compliance
{
    public static class ComplianceCollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this ICollection<T> source)
        {
            // A null collection counts as empty, so callers need no separate null check.
            return source == null || source.Count == 0;
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // Runs the action at once on each item in order; a null source throws as soon as the
            // loop starts.
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
