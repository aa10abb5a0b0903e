/*
 * True when more than threshold values are true, e.g. three trues with threshold 2; exactly
 * threshold gives false.
 */
using System.Collections.Generic;
using System.Linq;

namespace ObbeRio.Model
{
    public static class IEnumerableExtensions
    {
        public static bool ExceedsThreshold(this IEnumerable<bool> bools, int threshold)
        {
            return bools.Count(b => b) > threshold;
        }
    }
}
