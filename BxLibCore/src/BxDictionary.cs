/*
 * Dictionary used by the executors for counters and lookups.
 */
using System.Collections.Generic;

namespace BxLibCore
{
    public class BxDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public BxDictionary()
        {
        }

        public BxDictionary(IEqualityComparer<TKey> comparer) : base(comparer)
        {
        }
    }
}
