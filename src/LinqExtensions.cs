using System;
using System.Collections.Generic;
using System.Linq;

namespace MimeTro.Core
{
    // WinPhone doesn't support "Enumerable.None" so we have to add our own version which performs the equivalent.
    public static class LinqExtensions
    {
        /// <summary>
        /// A null source counts as empty and returns true, where Any would throw.
        /// </summary>
        public static bool None<TSource>(this IEnumerable<TSource> source) {
            if (source == null) {
                return true;
            }
            return !source.Any();
        }

        /// <summary>
        /// A null source returns true before the predicate is used, even when the predicate is
        /// null.
        /// </summary>
        public static bool None<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate) {
            if (source == null) {
                return true;
            }
            return !source.Any(predicate);
        }
    }
}
