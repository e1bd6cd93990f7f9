/*
 * Tracks SSL objects for statistics reporting, using dictionaries as sets that map each key to
 * itself. Configured clients and live connections are registered and unregistered directly. An
 * unregistered connection moves into a removed set, and a 3000 ms timer keeps it there until
 * Expired drops it. GetStatistics collects one record per entry from all three sets.
 */
using System.Collections.Generic;
using Cynotor.Ng.Connections.Configured.Private;

namespace Cynotor.Ng.Connections.Ssl.Private
{
  internal class Statistics : Cynotor.Ng.TimersV2.ITimers
  {
    public static readonly Statistics Instance = new Statistics();
    Dictionary<ConnectionInstance, ConnectionInstance> _Connections;
    Dictionary<ConnectionInstance, ConnectionInstance> _RemovedConnections;
    Dictionary<Cynotor.Ng.Connections.Configured.Private.ClientInstance, Cynotor.Ng.Connections.Configured.Private.ClientInstance> _ConfiguredConnections;

    private Statistics()
    {
      _Connections = new Dictionary<ConnectionInstance, ConnectionInstance>();
      _RemovedConnections = new Dictionary<ConnectionInstance, ConnectionInstance>();
      _ConfiguredConnections = new Dictionary<Configured.Private.ClientInstance, Configured.Private.ClientInstance>();
    }

    public void RegisterConfiguredConnection(Cynotor.Ng.Connections.Configured.Private.ClientInstance instance)
    {
      // Dictionary.Add throws on a duplicate key; the empty catch turns a second registration of
      // the same instance into a no-op.
      try
      {
        _ConfiguredConnections.Add(instance, instance);
      }
      catch
      {
      }
    }

    public void UnregisterConfiguredConnection(Cynotor.Ng.Connections.Configured.Private.ClientInstance instance)
    {
      // Remove returns false for an absent key, so unregistering an unknown instance does nothing.
      _ConfiguredConnections.Remove(instance);
    }

    public void RegisterConnection(ConnectionInstance connection)
    {
      try
      {
        _Connections.Add(connection, connection);
      }
      catch
      {
      }
    }

    public void UnregisterConnection(ConnectionInstance connection)
    {
      _Connections.Remove(connection);
      // we need to keep the statistics awhile after a lost connection so that someone will never miss seeing a lost connection.
      _RemovedConnections.Add(connection, connection);
      object sysref;
      // The connection is passed as clientReference, and Expired gets it back to find the entry to
      // drop; the timer's system reference is not kept.
      cynotor.ng.timersv2.Start(3000, this, connection, out sysref);
    }

    public List<StatisticsRecord> GetStatistics()
    {
      List<StatisticsRecord> retarr = new List<StatisticsRecord>();

      // Configured clients contribute their SslStatistics record and connections their StatRecord,
      // so a connection unregistered less than 3000 ms ago is still listed.
      foreach (Configured.Private.ClientInstance con in _ConfiguredConnections.Keys)
      {
        retarr.Add(con.SslStatistics);
      }

      foreach (ConnectionInstance con in _Connections.Keys)
      {
        retarr.Add(con.StatRecord);
      }

      foreach (ConnectionInstance con in _RemovedConnections.Keys)
      {
        retarr.Add(con.StatRecord);
      }

      return retarr;
    }

    void Cynotor.Ng.TimersV2.ITimers.Expired(object systemReference, object clientReference)
    {
      // This ends the grace period, and GetStatistics stops reporting the connection from here on.
      ConnectionInstance ci = clientReference as ConnectionInstance;
      _RemovedConnections.Remove(ci);
    }
  }
}
