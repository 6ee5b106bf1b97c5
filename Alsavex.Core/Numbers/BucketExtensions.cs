using System;
using System.Collections.Generic;
using System.Linq;

namespace Alsavex.Core.Numbers
{
    public static class BucketExtensions
    {
        /// <summary>
        /// Spreads the items over bucketCount buckets of about equal total weight: the heaviest
        /// item first, each into the bucket that is lightest so far. Empty buckets are left out.
        /// </summary>
        public static List<List<T>> SortIntoBuckets<T>(this IEnumerable<T> items, int bucketCount, Func<T, decimal> weight)
        {
            if (bucketCount <= 0)
                return new List<List<T>>();

            var buckets = Enumerable.Range(0, bucketCount).Select(i => new List<T>()).ToList();
            var totals = new decimal[bucketCount];
            foreach (var item in items.OrderByDescending(weight))
            {
                var lightest = Array.IndexOf(totals, totals.Min());
                buckets[lightest].Add(item);
                totals[lightest] += weight(item);
            }

            return buckets.Where(bucket => bucket.Count > 0).ToList();
        }
    }
}
