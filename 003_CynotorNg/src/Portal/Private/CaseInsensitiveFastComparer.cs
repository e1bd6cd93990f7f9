/*
 * Compares strings ordinally ignoring case, and hashes the upper-cased copy so that keys differing
 * only in letter case get the same hash.
 */
using System;
using System.Collections.Generic;

namespace Cynotor.Ng.Portal.Private
{
    class CaseInsensitiveFastComparer : IEqualityComparer<string>
    {
        #region IEqualityComparer<string> Members

        public bool Equals(string x, string y)
        {
            return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(string obj)
        {
            return obj.ToUpper().GetHashCode();
        }

        #endregion
    }
}
