/*
 * Averages only the first N elements of a double sequence.
 */
using System.Collections.Generic;
using System.Linq;

namespace Cynotor.Ng.Database.Dbs.Private
{
    internal static class IEnumerableExtensions
    {
        /// <summary>
        /// {2, 4, 9} with N = 2 gives 3. An N above the count is clamped, N ≤ 0 gives 0.0, and an
        /// empty source yields 0.0 / 0, which is NaN.
        /// </summary>
        internal static double Average(this IEnumerable<double> source, int NumberOfElementsToCheck)
        {
            if (NumberOfElementsToCheck <= 0)
                return 0.0;

            NumberOfElementsToCheck = System.Math.Min(source.Count(), NumberOfElementsToCheck);

            double Total = 0.0;
            for (int i = 0; i < NumberOfElementsToCheck; i++)
                Total += source.ElementAt(i);

            return Total / NumberOfElementsToCheck;
        }
    }
}
