/*
 * Maps portal names to their client instances through CaseInsensitiveFastComparer. Saving under an
 * existing name replaces the old instance, and looking up a missing name gives null.
 */
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.Portal.Private;

namespace Cynotor.Ng.Portal.Client.Private
{
  /// <summary>
  /// Contains a client portal instance for each instantiated portal
  /// </summary>
  class dbsClientInstances
  {
    Dictionary<string, ClientInstance> _dbs;

    public dbsClientInstances()
    {
      _dbs = new Dictionary<string, ClientInstance>(new CaseInsensitiveFastComparer());
    }

    public void Clear()
    {
      _dbs.Clear();
    }
    public bool Exists(string sPortalName)
    {
      return _dbs.ContainsKey(sPortalName);
    }

    public void SaveInstance(string sPortalName, ClientInstance PortalInstance)
    {
      _dbs[sPortalName] = PortalInstance;
    }

    public bool RemoveInstance(string sPortalName)
    {
      return _dbs.Remove(sPortalName);
    }

    public ClientInstance Fetch(string sPortalName)
    {
      ClientInstance tmp = null;
      _dbs.TryGetValue(sPortalName, out tmp);
      return tmp;
    }

    public ClientInstance[] FetchAll()
    {
      // Gives null rather than an empty array when nothing is stored, so callers must check for
      // null; otherwise the result is a new array that later map changes do not touch.
      if (_dbs.Count == 0)
        return null;
      return _dbs.Values.ToArray<ClientInstance>();
    }
  }
}
