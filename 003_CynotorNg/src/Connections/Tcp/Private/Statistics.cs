/*
 * Keeps one process-wide list of connection statistics, made of configured client instances, live
 * connections and connections that were unregistered a short time ago. ConnectionInstance
 * registers itself when it is built and unregisters itself when it disconnects; unregistering
 * moves the connection to a removed list and starts a timer whose expiry removes it, so
 * GetStatistics still reports the final Disconnected record for a while.
 */
using System.Collections.Generic;
using Cynotor.Ng.Connections.Configured.Private;
using Cynotor.Ng.TimersV2;

namespace Cynotor.Ng.Connections.Tcp.Private
{
    class Statistics : ITimers
    {

        public static readonly Statistics Instance = new Statistics();
        private Statistics()
        {
            // Keyed by the instance itself and used as a set; a duplicate Add throws, and
            // RegisterConfiguredConnection swallows that, which makes re-registering have no
            // effect.
            _ConfiguredConnections = new Dictionary<Configured.Private.ClientInstance, Configured.Private.ClientInstance>();
        }
        IDictionary<Configured.Private.ClientInstance, Configured.Private.ClientInstance> _ConfiguredConnections;

        /// <summary>
        /// Also searched by ConnectionInstance.HandleIdentification to find connections with the
        /// same remote endpoint.
        /// </summary>
        internal List<ConnectionInstance> Connections { get { return _Connections; } }
        List<ConnectionInstance> _Connections = new List<ConnectionInstance>();
        List<ConnectionInstance> _RemovedConnections = new List<ConnectionInstance>();

        public void RegisterConfiguredConnection(Configured.Private.ClientInstance instance)
        {
            try
            {
                _ConfiguredConnections.Add(instance, instance);
            }
            catch
            {

            }
        }
        public void UnregisterConfiguredConnection(Configured.Private.ClientInstance instance)
        {
            _ConfiguredConnections.Remove(instance);
        }
        public void RegisterConnection(ConnectionInstance connection)
        {
            try
            {
                _Connections.Add(connection);
            }
            catch
            {
            }
        }
        public void UnregisterConnection(ConnectionInstance connection)
        {
            // List.Remove returns false for a connection that is not in the list, so a repeated
            // call does not throw here.
            _Connections.Remove(connection);
            try
            {
                _RemovedConnections.Add(connection);
            }
            catch
            {
                cynotor.ng.guard.SendMailToProgrammer("A problem exist in the ConnectionInstance flow because unregister is called more than once for the same connection");
                return;
            }
            object systemReference;
            // The connection is passed as the timer's client reference, so Expired knows which
            // entry to remove; it is started with 3000.
            cynotor.ng.timersv2.Start(3000, this, connection, out systemReference);
        }
        public List<StatisticsRecord> GetStatistics()
        {
            List<StatisticsRecord> list = new List<StatisticsRecord>();
            // The result lists configured instances first, then live connections, then recently
            // removed ones.
            foreach (Configured.Private.ClientInstance instance in _ConfiguredConnections.Keys)
            {
                list.Add(instance.TcpStatistics);
            }
            foreach (ConnectionInstance connection in _Connections)
            {
                list.Add(connection.StatRecord);
            }
            foreach (ConnectionInstance connection in _RemovedConnections)
            {
                list.Add(connection.StatRecord);
            }
            return list;
        }

        #region ITimers Members
        void ITimers.Expired(object systemReference, object clientReference)
        {
            ConnectionInstance connection = clientReference as ConnectionInstance;
            // Removes only the first matching entry.
            _RemovedConnections.Remove(connection);
        }
        #endregion
    }
}
