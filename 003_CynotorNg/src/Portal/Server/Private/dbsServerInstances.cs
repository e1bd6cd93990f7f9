using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.Portal.Private;

namespace Cynotor.Ng.Portal.Server.Private
{
    internal class dbsServerInstances
    {
        private Dictionary<string, ServerInstance> _dbs;
        /// <summary>
        /// Contructor
        /// </summary>
        public dbsServerInstances()
        {
            // Portal names are matched regardless of case, so names differing only in case are one
            // portal.
            _dbs = new Dictionary<string, ServerInstance>(new CaseInsensitiveFastComparer());
        }

        /// <summary>
        /// This functions deletes the complete database
        /// </summary>
        internal void Clear()
        {
            _dbs.Clear();
        }

        internal bool Exists(string sPortalName)
        {
	        return _dbs.ContainsKey(sPortalName);
        }
        /// <summary>
        /// The instance is saved under the given name
        /// </summary>
        /// <param name="sPortalName">The name where the instance will be saved under</param>
        /// <param name="PortalInstance">The registration/instance to save</param>
        internal void SaveInstance(string sPortalName, ServerInstance PortalInstance)
        {
            // Overwrites any existing instance without stopping it; callers stop old instances
            // first.
            _dbs[sPortalName] = PortalInstance;
        }

        internal bool RemoveInstance(string sPortalName)
        {
	        return _dbs.Remove(sPortalName);
        }

        internal ServerInstance Fetch(string sPortalName)
        {
            ServerInstance retInstance=null;
            // Unknown names leave the value null, so callers test for null.
            _dbs.TryGetValue(sPortalName, out retInstance);
            return retInstance;
        }

        /// <summary>
        /// Fetch all server instances
        /// </summary>
        /// <returns>A list with all server instances</returns>
        internal ServerInstance[] FetchAll()
        {
            // Null rather than an empty array when there are no instances, so callers must check
            // for null.
            if (_dbs.Count == 0)
            {
                return null;
            }
            // A copy, so callers may change the table while iterating over it.
            return _dbs.Values.ToArray();
        }
    }
}
