/*
 * Holds the connections of one distribution and spreads work over them: a request goes to one
 * connection picked from its reference and repost count, while a notification goes to the first
 * connection in list order that accepts it. Both send methods return false at once when no
 * connection is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Portal.Client.Private
{
  /// <summary>
  /// A Distribution is one row in the distributions of the portal names. A row contains a list of connections to server parts related to a portal
  /// </summary>
  class Distribution
  {
    /// <summary>
    /// Saved order decides which connection a notification tries first and which connection each
    /// request index maps to.
    /// </summary>
    List<Connection> _listCon;
    int _iMyDistribution;

    public Distribution(int iMyDistribution)
    {
      _listCon = new List<Connection>();
      _iMyDistribution = iMyDistribution;
    }

    public void SaveNewConnection(Connection con)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal))
      {
        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Saving connection {{{1}}}", this, con);
        _listCon.Add(con);
      }
    }

    public bool RemoveConnection(Connection con)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal))
      {
        if (_listCon.Remove(con)) 
        {
          cynotor.ng.logtrace.FwTrace(Activity.Portal,"{0} Successfully removed {{{1}}}", this, con);
          return true;
        }
        cynotor.ng.logtrace.FwTrace(Activity.Portal,"{0} Tried to remove {{{1}}} which was not up before so we could not find it", this, con);
        return false;
      }
    }

    public bool CanProcessRequests
    {
      get
      {
        return _listCon.Count > 0;
      }
    }
    public int Size
    {
      get
      {
        return _listCon.Count;
      }
    }

    public bool SendRequest(ClientSession request)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal))
      {
        if (_listCon.Count == 0)
        {
          cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} No connections exists", this);
          return false;
        }
        // The sum is cast to int before the modulo, and Math.Abs keeps a negative remainder in
        // range. For example, reference 10 with 3 connections picks index 1, and after the
        // increment below a repost of the same request picks index 2, so each retry moves on to
        // the next connection.
        int iUseConnection = Math.Abs((int)(request.RequestRef + request.RepostCount) % _listCon.Count);
        request.IncrementRepostCount();
        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Trying to send to {{{1}}}", this, _listCon[iUseConnection]);
        return _listCon[iUseConnection].SendClientMessage(request);
      }
    }

    public bool SendNotification(byte[] buf, int iLength)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal))
      {
        if (_listCon.Count == 0)
        {
          cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} No connections exists", this);
          return false;
        }
        
        int iCount = _listCon.Count;
        // Stops at the first connection whose send succeeds, so at most one connection receives
        // the notification.
        for (int i = 0; i < iCount; i++)
          if (_listCon[i].SendNotification(buf, iLength))
            return true;

        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} I was not able to send the notification on the current existing connections", this);
        return false;
      }
    }

    public override string ToString()
    {
      return string.Format("Distribution:{{{0}}} with {1} Connections", _iMyDistribution, _listCon.Count);
    }
  }
}
