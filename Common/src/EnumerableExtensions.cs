/*
 * Wraps Enumerable.Max so that an empty sequence yields null without Max being called. Each method
 * calls Any before Max, so the source is enumerated twice, and a lazily built query must give the
 * same items on both passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    public static class EnumerableExtensions
    {
        public static double? SafeMax<T>(this IEnumerable<T> enumerable, Func<T, double?> selector)
        {
            return enumerable.Any() ? enumerable.Max(selector) : (double?)null;
        }

        public static long? SafeMax(this IEnumerable<long> enumerable)
        {
            return enumerable.Any() ? enumerable.Max() : (long?)null;
        }

        public static int? SafeMax<T>(this IEnumerable<T> enumerable, Func<T, int?> selector)
        {
            return enumerable.Any() ? enumerable.Max(selector) : (int?)null;
        }

        public static DateTime? SafeMax(this IEnumerable<DateTime?> enumerable)
        {
            return enumerable.Any() ? enumerable.Max() : (DateTime?)null;
        }

        public static DateTime? SafeMax(this IEnumerable<DateTime> enumerable)
        {
            return enumerable.Any() ? enumerable.Max() : (DateTime?)null;
        }
    }
}
