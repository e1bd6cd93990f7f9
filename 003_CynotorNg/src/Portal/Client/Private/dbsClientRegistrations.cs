/*
 * Maps portal names to client registrations through CaseInsensitiveFastComparer, so each name
 * holds at most one registration and Insert replaces any earlier one.
 */
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.Portal.Private;

namespace Cynotor.Ng.Portal.Client.Private
{
  /// <summary>
  /// A list of registered clients
  /// </summary>
  class dbsClientRegistrations
  {
    Dictionary<string, dataClientRegistration> _dbsRegistrations;

    public dbsClientRegistrations()
    {
      _dbsRegistrations = new Dictionary<string, dataClientRegistration>(new CaseInsensitiveFastComparer());
    }

    public void Clear()
    {
      _dbsRegistrations.Clear();
    }

    public void Insert(string sPortalName, dataClientRegistration dataReg)
    {
      _dbsRegistrations[sPortalName] = dataReg;
    }

    public bool Delete(string sPortalName)
    {
      return _dbsRegistrations.Remove(sPortalName);
    }

    public dataClientRegistration Fetch(string sPortalName)
    {
      dataClientRegistration tmp;
      // TryGetValue leaves tmp null when the name is absent, so a missing portal yields null.
      _dbsRegistrations.TryGetValue(sPortalName, out tmp);
      return tmp;
    }

    public dataClientRegistration[] FetchAll()
    {
      // An empty store gives null, not an empty array, so callers test for null before looping.
      if (_dbsRegistrations.Count == 0)
        return null;
      return _dbsRegistrations.Values.ToArray<dataClientRegistration>();
    }
  }
}
