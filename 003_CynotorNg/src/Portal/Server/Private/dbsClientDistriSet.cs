/*
 * Maps client names to their distribution sets, using the shared name comparer for the keys.
 */
using System.Collections.Generic;
using Cynotor.Ng.Portal.Private;

namespace Cynotor.Ng.Portal.Server.Private
{
    internal class dbsClientDistriSet
    {
        Dictionary<string, ClientDistributionSet> _dbs;

        public dbsClientDistriSet()
        {
            _dbs = new Dictionary<string, ClientDistributionSet>(new CaseInsensitiveFastComparer());
        }

        public ClientDistributionSet Fetch(string sClientName)
        {
            ClientDistributionSet set;
            if (_dbs.TryGetValue(sClientName, out set))
            {
                return set;
            }
            return null;
        }

        public void AddSet(string sClientName, ClientDistributionSet mySet)
        {
            // Dictionary.Add throws when the name is already present, so each client can have only
            // one set.
            _dbs.Add(sClientName, mySet);
        }

        public bool RemoveSet(ClientDistributionSet mySet)
        {
            // Removes by the set's own Name, so it only finds sets that were added under that
            // name.
            return _dbs.Remove(mySet.Name);
        }
    }
}
