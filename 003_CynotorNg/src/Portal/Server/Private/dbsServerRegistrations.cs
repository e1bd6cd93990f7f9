using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.Portal.Private;

namespace Cynotor.Ng.Portal.Server.Private
{
    /// <summary>
    /// The register registration database
    /// </summary>
    internal class dbsServerRegistrations
    {
        private Dictionary<string, dataServerRegistration> _dbsRegistrations;
        /// <summary>
        /// Constructor
        /// </summary>
        public dbsServerRegistrations()
        {
            // Same case-insensitive keys as the instance table, so lookups between them match.
            _dbsRegistrations = new Dictionary<string, dataServerRegistration>(new CaseInsensitiveFastComparer());
        }

        /// <summary>
        /// Delete complete database
        /// </summary>
        internal void Clear()
        {
            _dbsRegistrations.Clear();
        }
        /// <summary>
        /// Save new registration to database
        /// </summary>
        /// <param name="sPortalName">Key, name of the portal for this server</param>
        /// <param name="dataReg">The data to save</param>
        internal void Insert(string sPortalName, dataServerRegistration dataReg)
        {
            // Overwrites a registration with the same name.
            _dbsRegistrations[sPortalName] = dataReg;
        }

        /// <summary>
        /// Delete a registration with this key
        /// </summary>
        /// <param name="sPortalName">Key, name of the portal for this server</param>
        /// <returns>Returns true if deleted successfully, false if operation failed</returns>
        internal bool Delete(string sPortalName)
        {
            return _dbsRegistrations.Remove(sPortalName);
        }

        /// <summary>
        /// Fetch the registration with this key
        /// </summary>
        /// <param name="sPortalName">Key, name of the portal for this server</param>
        /// <returns>Returns data set if successful, returns null if fetch failed</returns>
        internal dataServerRegistration Fetch(string sPortalName)
        {
            dataServerRegistration reg = null;
            _dbsRegistrations.TryGetValue(sPortalName, out reg);
            return reg;
        }

        /// <summary>
        /// Fetch all Portalnames/Keys
        /// </summary>
        /// <returns>A collection of current used portal names, or NULL if there are no entries</returns>
        internal string[] FetchAllKeys()
        {
            if (_dbsRegistrations.Count == 0)
            {
                return null;
            }
            // A copy, so entries can be replaced while StopAndStart walks the keys.
            return _dbsRegistrations.Keys.ToArray();
        }
    }
}
