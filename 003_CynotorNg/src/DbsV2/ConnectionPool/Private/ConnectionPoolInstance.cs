/*
 * Pools ADO.NET connections of one provider type, tracks whether the pool as a whole is up or
 * down, and reports each change to the owning pool interface, to registered monitors and to the
 * dependency services. Connections raise Available, Unavailable and status-changed events, and
 * each of these can lead to CheckPoolStatus, which decides up or down from the counts of
 * connected, available and busy connections. When the first connection connects, a GetSchema query
 * finds the database type, and the pool can only come up the first time once that answer or its
 * error has arrived. GetConnection hands out idle connections first, then connecting ones, and
 * creates extra connections up to a fixed maximum. HandleConfiguration resizes the pool or changes
 * its connection string, and Cancel stops and drops every connection.
 */
#pragma warning disable 1591

namespace Cynotor.Ng.DbsV2.ConnectionPool.Private
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Data;
    using System.Collections;

    using Cynotor.Ng.Fcr;
    using Cynotor.Ng.Stoppable;
    using Cynotor.Ng.Stoppable.Private;
    using Cynotor.Ng.DbsV2.ConnectionPool.Query;
    using Cynotor.Ng.DbsV2.ConnectionPool.Query.Private;

    /// <summary>
    /// Connection pool for one provider type; it also receives the results of the test queries and
    /// of the database-type query it starts itself, through the IQueryScalar and IGetSchema
    /// callbacks.
    /// </summary>
    internal class ConnectionPoolInstance<TConnection> : StoppableInstance, IConnectionPoolInstance, IQueryScalar<object>, IGetSchema
        where TConnection : IDbConnection, new()
    {
        /// <summary>
        /// Opaque client value passed back unchanged with every up and down callback to
        /// IConnectionPool.
        /// </summary>
        private readonly object ClientReferenceConnectionPool;
        private readonly IConnectionPool IConnectionPool;

        /// <summary>
        /// Last connect error message sent to the status registrations; kept so the same message is
        /// reported only once until a connection connects again and clears it.
        /// </summary>
        private string LastConnectStatusCallbackError;

        private readonly string _Name;
        private readonly bool _UsesNgConfiguration;
        /// <summary>
        /// Required number of free connections; CheckPoolStatus only enforces it once the pool
        /// holds enough connections, see there.
        /// </summary>
        private readonly uint DownOnAvailableConnectionsBelow;
        internal readonly ConnectionPoolStatistics Statistics;


        #region Properties
        public string Name { get { return _Name; } }
        public bool UsesNgConfiguration { get { return _UsesNgConfiguration; } }

        public string DataSource { get; private set; }

        /// <summary>
        /// True only when the database is not marked down, the pool has fewer than
        /// MAX_AUTO_CONNECTION_COUNT connections, no connection has ConnectFailed set to true, and
        /// at least one connection is connected. The loop returns false as soon as it meets a
        /// failed connect, so one failed connection blocks growth even while others are connected.
        /// </summary>
        private bool IsCreateConnectionAllowed
        {
            get
            {
                if (DatabaseIsDown)
                {
                    return false;
                }
                if (Connections.Count < MAX_AUTO_CONNECTION_COUNT)
                {
                    bool isAnyConnected = false;
                    foreach (DatabaseConnection<TConnection> Connection in Connections)
                    {
                        if (Connection.ConnectionHandle.IsConnected)
                        {
                            isAnyConnected = true;
                        }
                        if (Connection.ConnectionHandle.ConnectFailed.HasValue && Connection.ConnectionHandle.ConnectFailed.Value == true)
                        {
                            return false;
                        }
                    }
                    return isAnyConnected;
                }
                return false;
            }
        }

        private bool Cancelled;
        private bool DatabaseIsDown;
        private string ConnectionString;

        private readonly List<DatabaseConnection<TConnection>> Connections;
        /// <summary>
        /// Monitors added through AddInterface; each entry pairs the callback interface with its
        /// client reference and gets every up and down change.
        /// </summary>
        private readonly List<Tuple<IConnectionPool, object>> MonitorRegistrations = new List<Tuple<IConnectionPool, object>>();
        /// <summary>
        /// Receivers of connect error messages, added through AddStatusInterface.
        /// </summary>
        private readonly List<Tuple<IConnectionPoolConnectStatus, object>> ConnectStatusRegistrations = new List<Tuple<IConnectionPoolConnectStatus, object>>();

        private readonly LogTrace.Activity _TraceActivity;
        public LogTrace.Activity TraceActivity { get { return _TraceActivity; } }


        /// <summary>
        /// False until the pool has come up for the first time; while false, coming up needs every
        /// connection connected and the database info retrieved. CheckConnections resets it.
        /// </summary>
        private bool InitialUpCompleted;
        public bool IsUp
        {
            get;
            private set;
        }

        /// <summary>
        /// Upper limit on pool size for connections created automatically by GetConnection; it also
        /// sets the headroom figure in CheckPoolStatus.
        /// </summary>
        private const int MAX_AUTO_CONNECTION_COUNT = 100;
        private readonly string DependencyV1Name;
        private readonly string DependencyV2Name;
        private readonly string DependencyV2ConfigurationName;

        private object SystemReferenceDependencyV1;

        /// <summary>
        /// Ring buffer of the last 500 query durations in milliseconds, averaged by GetStatistics.
        /// </summary>
        private readonly int[] QueryDurations = new int[500];
        private uint QueryDurationsIndex;
        private bool QueryDurationsFilled;


        /// <summary>
        /// Set once the database-type query has succeeded or failed, or at once for Cassandra; the
        /// first transition to up waits for it.
        /// </summary>
        private bool RetrievedDatabaseInfo;
        /// <summary>
        /// Provider type name without the "Connection" suffix; GetStatistics shows it.
        /// </summary>
        private readonly string DbConnectionType;

        private DatabaseType _DatabaseType;
        public DatabaseType DatabaseType { get { return _DatabaseType; } }


        private ConnectionType _ConnectionType;
        public ConnectionType ConnectionType { get { return _ConnectionType; } }

        /// <summary>
        /// Holds the running GetSchema query that finds the database type, and is cleared when that
        /// query reports back.
        /// </summary>
        private object SystemReferenceDatabaseTypeQuery;
        /// <summary>
        /// Ensures the database-type lookup is started only by the first connection that connects.
        /// </summary>
        private bool FirstConnectionConnected;

        private bool? _SupportsArrayBinding;
        public bool SupportsArrayBinding
        {
            get
            {
                // Computed on first read from the provider's full type name and cached; only the
                // DB2 provider counts as supporting array binding.
                if (_SupportsArrayBinding == null) _SupportsArrayBinding = typeof(TConnection).FullName == "IBM.Data.DB2.DB2Connection";
                return _SupportsArrayBinding.Value;
            }
        }

        private PropertyInfo _CommandArrayLengthProperty;
        /// <summary>
        /// Looks up the command's "ArrayBindCount" property by reflection once and caches it for
        /// later calls. When array binding is not supported, nothing is looked up and the method
        /// returns false with a null property.
        /// </summary>
        public bool GetArrayBindCountProperty(IDbCommand Command, out PropertyInfo ArrayBindCountProperty)
        {
            if (SupportsArrayBinding && _CommandArrayLengthProperty == null)
            {
                _CommandArrayLengthProperty = Command.GetType().GetProperty("ArrayBindCount");
            }
            ArrayBindCountProperty = _CommandArrayLengthProperty;
            return ArrayBindCountProperty != null;
        }

        private PropertyInfo _ParameterArrayLengthProperty;
        /// <summary>
        /// Same caching pattern as GetArrayBindCountProperty, for the parameter's "ArrayLength"
        /// property.
        /// </summary>
        public bool GetArrayLengthProperty(IDataParameter Parameter, out PropertyInfo ArrayLengthProperty)
        {
            if (SupportsArrayBinding && _ParameterArrayLengthProperty == null)
            {
                _ParameterArrayLengthProperty = Parameter.GetType().GetProperty("ArrayLength");
            }
            ArrayLengthProperty = _ParameterArrayLengthProperty;
            return ArrayLengthProperty != null;
        }
        #endregion


        /// <summary>
        /// Base constructor shared by the others: it sets up the state only and creates no
        /// connections. The pool starts with the database marked down and not up. The dependency V2
        /// name and its configuration name are only kept when a V2 name or enum is passed.
        /// </summary>
        public ConnectionPoolInstance(
            IConnectionPool interfaceConnectionPool,
            object clientReferenceConnectionPool,
            string name,
            uint downOnAvailableConnectionsBelow,
            LogTrace.Activity TraceActivity,
            bool usesNgConfiguration,
            string dependencyV1Name,
            object dependencyV2NameOrEnum,
            string dependencyV2ConfigurationName)
            : base(StoppableInstanceLevel.Level900, UserStopLevel.First)
        {
            IConnectionPool = interfaceConnectionPool;

            ClientReferenceConnectionPool = clientReferenceConnectionPool;

            this._Name = name;
            this.DownOnAvailableConnectionsBelow = downOnAvailableConnectionsBelow;
            this._UsesNgConfiguration = usesNgConfiguration;
            this._TraceActivity = TraceActivity;
            this.Cancelled = false;
            this.DatabaseIsDown = true;
            Connections = new List<DatabaseConnection<TConnection>>();
            this.Statistics = new ConnectionPoolStatistics(this);
            InitialUpCompleted = false;
            IsUp = false;

            DependencyV1Name = dependencyV1Name;
            if (dependencyV2NameOrEnum != null)
            {
                DependencyV2Name = dependencyV2NameOrEnum.ToString();
                DependencyV2ConfigurationName = dependencyV2ConfigurationName;
            }

            // Removes the 10-character "Connection" suffix, so SqlConnection gives "Sql"; a type
            // name without that suffix is kept whole.
            if (typeof(TConnection).Name.EndsWith("Connection"))
            {
                DbConnectionType = typeof(TConnection).Name.Substring(0, typeof(TConnection).Name.Length - 10);
            }
            else
            {
                DbConnectionType = typeof(TConnection).Name;
            }
            // Maps the provider's full type name to ConnectionType; an unknown provider leaves the
            // enum at its default value.
            switch (typeof(TConnection).FullName)
            {
                case "IBM.Data.DB2.DB2Connection":
                    _ConnectionType = ConnectionType.DB2;
                    break;
                case "System.Data.SqlClient.SqlConnection":
                    _ConnectionType = ConnectionType.SQLClient;
                    break;
                case "System.Data.Odbc.OdbcConnection":
                    _ConnectionType = ConnectionType.ODBC;
                    break;
                case "System.Data.SQLite.SQLiteConnection":
                    _ConnectionType = ConnectionType.SQLite;
                    break;
                case "MySql.Data.MySqlClient.MySqlConnection":
                    _ConnectionType = ConnectionType.MySQL;
                    break;
                case "Cassandra.Data.CqlConnection":
                    _ConnectionType = ConnectionType.Cassandra;
                    break;
                case "Npgsql.NpgsqlConnection":
                    _ConnectionType = ConnectionType.PostgreSQL;
                    break;
            }
        }

        /// <summary>
        /// Sets the connection string before creating connections, because CreateConnection passes
        /// the current ConnectionString to every new connection. At least one connection is created
        /// even when size is 0.
        /// </summary>
        public ConnectionPoolInstance(
            IConnectionPool interfaceConnectionPool,
            object clientReferenceConnectionPool,
            string name,
            uint downOnAvailableConnectionsBelow,
            string connectionString,
            uint size,
            LogTrace.Activity TraceActivity,
            string dependencyV1Name,
            object dependencyV2NameOrEnum,
            string dependencyV2ConfigurationName)
            : this(
            interfaceConnectionPool,
            clientReferenceConnectionPool,
            name,
            downOnAvailableConnectionsBelow,
            TraceActivity,
            false,
            dependencyV1Name,
            dependencyV2NameOrEnum,
            dependencyV2ConfigurationName)
        {
            this.ConnectionString = connectionString;
            this.DataSource = ConnectionPoolImplementation.ExtractDatabaseName(this.ConnectionString);
            CreateConnections(size);
        }

        /// <summary>
        /// Builds a connection string for the provider from the data source and credentials, then
        /// hands over to the connection-string constructor.
        /// </summary>
        public ConnectionPoolInstance(
            IConnectionPool interfaceConnectionPool,
            object clientReferenceConnectionPool,
            string name,
            uint downOnAvailableConnectionsBelow,
            string dataSource,
            string username,
            string password,
            uint size,
            LogTrace.Activity TraceActivity,
            string dependencyV1Name,
            object dependencyV2NameOrEnum,
            string dependencyV2ConfigurationName)
            : this(
            interfaceConnectionPool,
            clientReferenceConnectionPool,
            name,
            downOnAvailableConnectionsBelow,
            ConnectionPoolImplementation.GetConnectionString<TConnection>(dataSource, username, password),
            size,
            TraceActivity,
            dependencyV1Name,
            dependencyV2NameOrEnum,
            dependencyV2ConfigurationName)
        {
        }

        #region Stoppable
        /// <summary>
        /// Starts every connection that was created at construction and creates the dependency
        /// registrations. For a pool that uses NG configuration, a missing-configuration error is
        /// raised first; HandleConfiguration clears it again with an Ok message for the same error.
        /// </summary>
        public void Start()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
            {
                if (UsesNgConfiguration)
                {
                    StatusMessage fcr = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorDbsMissingConfiguration);
                    fcr.AddKeyField(StatusInterfaceData.EField.eFieldDbsPoolName, Name);
                    cynotor.ng.fcr.Send(fcr);
                }

                foreach (DatabaseConnection<TConnection> Connection in Connections)
                {
                    Connection.Start();
                }
                if (!String.IsNullOrEmpty(DependencyV1Name))
                {
                    // Keeps the V1 dependency reference so CheckPoolStatus and Cancel can later
                    // signal up and down on it.
                    cynotor.ng.dependency.Create(DependencyV1Name, null, out SystemReferenceDependencyV1);
                }
                if (!String.IsNullOrEmpty(DependencyV2Name))
                {
                    cynotor.ng.dependencyV2.Created(DependencyV2Name, this, DependencyV2ConfigurationName ?? string.Empty);
                }
            }
        }
        public override string InstanceName { get { return string.Format("ConnectionPool[{0}]", DataSource); } }
        public override void Stop()
        {

        }
        #endregion

        /// <summary>
        /// Writes into the ring buffer at index modulo 500, so the 501st sample overwrites slot 0.
        /// The filled flag turns true once the index passes 500; before that, GetStatistics
        /// averages only the slots written so far.
        /// </summary>
        internal void SetQueryDuration(int durationMs)
        {
            QueryDurations[QueryDurationsIndex++ % QueryDurations.Length] = durationMs;
            if (!QueryDurationsFilled) QueryDurationsFilled = QueryDurationsIndex > QueryDurations.Length;
        }


        /// <summary>
        /// The pool counts as stopped when no connection that is claimed or unavailable is still
        /// connected. A busy connection that has already lost its connection does not hold up
        /// stopping.
        /// </summary>
        public override bool IsStopped
        {
            get
            {
                IEnumerable<IDatabaseConnection> NotAvailableConnections = Connections.Except(GetAvailableConnections());
                int count = NotAvailableConnections.Count();
                foreach (IDatabaseConnection Connection in NotAvailableConnections)
                {
                    if (!Connection.ConnectionHandle.IsConnected)
                    {
                        count--;
                    }
                }

                return count == 0;
            }
        }
        /// <summary>
        /// Reports the same count that IsStopped checks for zero.
        /// </summary>
        public override string StopStatus
        {
            get
            {
                IEnumerable<IDatabaseConnection> NotAvailableConnections = Connections.Except(GetAvailableConnections());
                int count = NotAvailableConnections.Count();
                foreach (IDatabaseConnection Connection in NotAvailableConnections)
                {
                    if (!Connection.ConnectionHandle.IsConnected)
                    {
                        count--;
                    }
                }

                return string.Format("Connections busy: {0}", count);
            }
        }

        /// <summary>
        /// The Cancelled flag makes sure connections are unsubscribed, stopped and cleared only
        /// once. The dependency down signals are sent on every call.
        /// </summary>
        public override void Cancel()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
            {
                if (!Cancelled)
                {
                    Cancelled = true;
                    foreach (DatabaseConnection<TConnection> Connection in Connections)
                    {
                        Connection.Available -= Connection_Available;
                        Connection.Unavailable -= Connection_Unavailable;
                        Connection.Stop();
                    }
                    Connections.Clear();

                }

                if (SystemReferenceDependencyV1 != null)
                {
                    cynotor.ng.dependency.Down(SystemReferenceDependencyV1);
                }
                if (!String.IsNullOrEmpty(DependencyV2Name))
                {
                    cynotor.ng.dependencyV2.SignalDown(DependencyV2Name);
                }
            }
        }
        /// <summary>
        /// The explicit interface Cancel goes through the base class CancelAndDestroy rather than
        /// straight to Cancel.
        /// </summary>
        void IConnectionPoolInstance.Cancel()
        {
            CancelAndDestroy();
        }

        /// <summary>
        /// Runs a test query on each idle connection, or removes it. Resetting InitialUpCompleted
        /// means that the pool, once down, can only come up again when every connection is
        /// connected, as on first start. The available connections are copied into a list first,
        /// because StopConnection removes entries from Connections during the loop.
        /// </summary>
        internal void CheckConnections()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
            {
                InitialUpCompleted = false;
                List<IDatabaseConnection> AvailableConnections = new List<IDatabaseConnection>(GetAvailableConnections());

                string CheckQuery = null;

                // The query is chosen from the database type found by the GetSchema query; an
                // unknown or not yet found type uses the generic query.
                switch (DatabaseType)
                {
                    case DatabaseType.DB2:
                        CheckQuery = "SELECT * FROM sysibm.sysdummy1 WITH UR";
                        break;
                    case DatabaseType.SQLServer:
                        CheckQuery = "SELECT getdate()";
                        break;
                    case DatabaseType.SolidDB:
                        CheckQuery = "SELECT current timestamp";
                        break;
                    default:
                        // Need a query that is:
                        //   - Linked with the database server
                        //   - Does not connect to any specific database on the server
                        //   - Does not read from any tables
                        //   - Does not require any specific permissions
                        CheckQuery = "SELECT 1";
                        break;
                }


                foreach (DatabaseConnection<TConnection> Connection in AvailableConnections)
                {
                    // Only do something if we can claim the connection.
                    // The connection is more likely to be Unavailable because something is wrong with it.
                    if (Connection.Claim())
                    {
                        // Check if connection requires a reconnect. Reconnects are only allowed during
                        // the cleanup phase so only call when cleanup is allowed.
                        if (Connection.IsCleanupAllowed)
                        {
                            cynotor.ng.logtrace.Log("Stopping Connection[{0}] because we encounted an error that requires a reconnect.", Connection.GetHashCode());
                            Connection.Release();
                            StopConnection(Connection);
                        }
                        else if (CheckQuery != null && !Connection.CheckConnectionQueryExecuted)
                        {
                            cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Database, "Executing test query on connection Connection[{0}]", Connection.GetHashCode());
                            Connection.CheckConnectionQueryExecuted = true;
                            ScalarQuery<object> query = new ScalarQuery<object>(this, null, Connection, null, CheckQuery, null, 10, this);
                            query.Start();
                        }
                        else
                        {
                            cynotor.ng.logtrace.Log("Not executing test query on connection Connection[{0}]", Connection.GetHashCode());
                            Connection.Release();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes the pool to the new connection's events and adds it to Connections, but does
        /// not start it; callers start it when needed.
        /// </summary>
        private DatabaseConnection<TConnection> CreateConnection(bool isCleanUpAllowed)
        {
            DatabaseConnection<TConnection> connection = new DatabaseConnection<TConnection>(this, ConnectionString, isCleanUpAllowed);
            connection.ConnectionHandle.ConnectionStatusChanged += ConnectionHandle_ConnectionStatusChanged;
            connection.Available += Connection_Available;
            connection.Unavailable += Connection_Unavailable;
            Connections.Add(connection);
            return connection;
        }
        private int GetConnectedCount()
        {
            return Connections.Where(c => c.ConnectionHandle.IsConnected).Count();
        }
        private int GetHangingCount()
        {
            return Connections.Where(c => c.IsHanging).Count();
        }
        private void CreateConnections(uint count, bool start = false)
        {
            // A requested count of 0 still creates one connection.
            count = Math.Max(count, 1);
            for (uint i = 0; i < count; i++)
            {
                DatabaseConnection<TConnection> Connection = CreateConnection(false);
                if (start) Connection.Start();
            }
        }

        /// <summary>
        /// Decides whether the pool goes up or down and signals every listener, all under the
        /// shared synchronization lock. Callbacks go through a copy of the registration list, so a
        /// listener can add or remove registrations while being called.
        /// </summary>
        private void CheckPoolStatus()
        {
            lock (cynotor.ng.synchronization)
            {
                using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
                {
                    int AvailableCount = GetAvailableConnections().Count();

                    // Below the maximum, "available" becomes the headroom: the maximum minus the
                    // busy connections. For example, 10 connections with 2 free gives 100 - 8 =
                    // 92, because the pool could still grow that far.
                    if (AvailableCount < MAX_AUTO_CONNECTION_COUNT)
                    {
                        AvailableCount = MAX_AUTO_CONNECTION_COUNT - (Connections.Count - AvailableCount);
                    }

                    int ConnectedCount = GetConnectedCount();
                    int HangingCount = GetHangingCount();

                    cynotor.ng.logtrace.FwTrace(TraceActivity, "Connections Connected    : {0,3}", ConnectedCount);
                    cynotor.ng.logtrace.FwTrace(TraceActivity, "Connections Hanging      : {0,3}", HangingCount);
                    cynotor.ng.logtrace.FwTrace(TraceActivity, "Connections Available    : {0,3}", AvailableCount);
                    cynotor.ng.logtrace.FwTrace(TraceActivity, "Connections Not Connected: {0,3}", Connections.Count - ConnectedCount);

                    if (IsUp)
                    {
                        // Going down: we are up and in any of these cases, we must go down:
                        //   - No connections are connected anymore
                        //   - We drop below the required available connections (normal condition)
                        uint downOnAvailableConnectionsBelow = 0;
                        // The required free count only applies once the pool is near the maximum.
                        // With DownOnAvailableConnectionsBelow 5, the threshold holds from 95
                        // connections on; below that it is 0, and the pool goes down only when no
                        // connection is connected.
                        if (Connections.Count >= 100 - DownOnAvailableConnectionsBelow)
                        {
                            downOnAvailableConnectionsBelow = DownOnAvailableConnectionsBelow;
                        }

                        if (ConnectedCount == 0 || AvailableCount < downOnAvailableConnectionsBelow)
                        {
                            IsUp = false;
                            if (IConnectionPool != null)
                            {
                                IConnectionPool.IConnectionPoolDown(this, ClientReferenceConnectionPool);
                            }
                            foreach (var item in new List<Tuple<IConnectionPool, object>>(MonitorRegistrations))
                            {
                                item.Item1.IConnectionPoolDown(this, item.Item2);
                            }
                            if (SystemReferenceDependencyV1 != null)
                            {
                                cynotor.ng.dependency.Down(SystemReferenceDependencyV1);
                            }
                            if (!String.IsNullOrEmpty(DependencyV2Name))
                            {
                                cynotor.ng.dependencyV2.SignalDown(DependencyV2Name);
                            }
                        }
                    }
                    else
                    {
                        // Going up: we are down and in one of these cases, we must go up:
                        //   - Initial connection: all connections are connected (also informed happens once we receive the database type).
                        //   - We regain the required available connections (normal condition)
                        if ((!InitialUpCompleted && ConnectedCount == Connections.Count && RetrievedDatabaseInfo) || (InitialUpCompleted && AvailableCount >= DownOnAvailableConnectionsBelow))
                        {
                            // An empty pool, for example after Cancel, never comes up.
                            if (Connections.Count > 0)
                            {
                                IsUp = true;
                                InitialUpCompleted = true;
                                if (IConnectionPool != null)
                                {
                                    IConnectionPool.IConnectionPoolUp(this, ClientReferenceConnectionPool);
                                }
                                foreach (Tuple<IConnectionPool, object> item in new List<Tuple<IConnectionPool, object>>(MonitorRegistrations))
                                {
                                    item.Item1.IConnectionPoolUp(this, item.Item2);
                                }
                                if (SystemReferenceDependencyV1 != null)
                                {
                                    cynotor.ng.dependency.Up(SystemReferenceDependencyV1);
                                }
                                if (!String.IsNullOrEmpty(DependencyV2Name))
                                {
                                    cynotor.ng.dependencyV2.SignalUp(DependencyV2Name);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-evaluation is only needed while down, because a connection becoming available can
        /// only bring the pool up.
        /// </summary>
        private void Connection_Available(object sender, EventArgs e)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
            {
                if (IsUp == false)
                {
                    CheckPoolStatus();
                }
            }
        }
        /// <summary>
        /// Re-evaluation is only needed while up, because a connection becoming unavailable can
        /// only take the pool down.
        /// </summary>
        private void Connection_Unavailable(object sender, EventArgs e)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
            {
                if (IsUp == true)
                {
                    CheckPoolStatus();
                }
            }
        }
        /// <summary>
        /// A status change that disagrees with the pool state triggers CheckPoolStatus. A connect
        /// also clears the last error and, the first time, starts the database-type lookup. A
        /// failed connect with a message tells the status registrations, skipping a message equal
        /// to the last one reported.
        /// </summary>
        private void ConnectionHandle_ConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            if (e.Connected != IsUp)
            {
                using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
                {
                    cynotor.ng.logtrace.FwTraceFunctionParameter(TraceActivity, "Connected", e.Connected);
                    CheckPoolStatus();
                }
            }
            if (e.Connected)
            {
                LastConnectStatusCallbackError = null;
                if (!FirstConnectionConnected)
                {
                    FirstConnectionConnected = true;
                    // Cassandra gets no schema query: its type is set directly and the pool status
                    // is checked at once.
                    if (_ConnectionType == ConnectionType.Cassandra)
                    {
                        _DatabaseType = DatabaseType.Cassandra;
                        RetrievedDatabaseInfo = true;
                        CheckPoolStatus();
                    }
                    else
                    {
                        // Claims the connection so that GetConnection cannot hand it out while the
                        // schema query is using it; the result comes back through the IGetSchema
                        // callbacks.
                        e.DatabaseConnection.Claim();
                        GetSchemaQuery query = new GetSchemaQuery(this, null, e.DatabaseConnection, null, "DataSourceInformation", null, this);
                        query.Start();
                        SystemReferenceDatabaseTypeQuery = query;
                    }
                }
            }
            else
            {
                if (e.Message != null)
                {
                    if (LastConnectStatusCallbackError == null || String.Compare(e.Message, LastConnectStatusCallbackError) != 0)
                    {
                        using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
                        {
                            LastConnectStatusCallbackError = e.Message;
                            foreach (var item in new List<Tuple<IConnectionPoolConnectStatus, object>>(ConnectStatusRegistrations))
                            {
                                item.Item1.IConnectionPoolConnectError(this, item.Item2, Name, e.Message);
                            }

                        }
                    }
                }
            }
        }

        #region Configuration
        /// <summary>
        /// Configuration from an NG binding uses either its full connection string or one built
        /// from data source and credentials, depending on UseConnectionString.
        /// </summary>
        public void HandleConfiguration(ConnectionPoolBinding Binding)
        {
            this.HandleConfiguration(true, Binding.PoolSize, Binding.UseConnectionString ? Binding.ConnectionString : ConnectionPoolImplementation.GetConnectionString<TConnection>(Binding.DataSource, Binding.Username, Binding.Password));
        }
        public void HandleConfiguration(uint PoolSize, string DataSource, string Username, string Password)
        {
            this.HandleConfiguration(false, PoolSize, ConnectionPoolImplementation.GetConnectionString<TConnection>(DataSource, Username, Password));
        }
        public void HandleConfiguration(uint PoolSize, string ConnectionString)
        {
            this.HandleConfiguration(false, PoolSize, ConnectionString);
        }
        /// <summary>
        /// Changes are applied only when the source matches how the pool was set up, so NG
        /// configuration cannot override a pool configured in code, and the other way round. The
        /// new connection string is stored before new connections are created so that they pick it
        /// up. The copy made before growing excludes new connections from the string update, which
        /// they do not need.
        /// </summary>
        private void HandleConfiguration(bool FromNgConfiguration, uint PoolSize, string ConnectionString)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
            {
                if (UsesNgConfiguration == FromNgConfiguration)
                {
                    int CurrentPoolSize = Connections.Count;
                    string CurrentConnectionString = this.ConnectionString;

                    this.ConnectionString = ConnectionString;
                    this.DataSource = ConnectionPoolImplementation.ExtractDatabaseName(ConnectionString);

                    List<DatabaseConnection<TConnection>> Configuration = new List<DatabaseConnection<TConnection>>(Connections);
                    if (CurrentPoolSize < PoolSize)
                    {
                        cynotor.ng.logtrace.FwTrace(TraceActivity, "ConnectionPool size increased. Adding new connections.");
                        CreateConnections((uint)(PoolSize - CurrentPoolSize), true);
                    }
                    else if (CurrentPoolSize > PoolSize)
                    {
                        cynotor.ng.logtrace.FwTrace(TraceActivity, "ConnectionPool size decreased. Removing connections.");
                        // Shrinking removes connections from the end of the list, whether busy or
                        // idle, and stops each one. The status-changed handler stays subscribed
                        // here.
                        while (Configuration.Count > PoolSize)
                        {
                            DatabaseConnection<TConnection> Connection = Configuration.Last();
                            Configuration.Remove(Connection);
                            Connections.Remove(Connection);
                            Connection.Available -= Connection_Available;
                            Connection.Unavailable -= Connection_Unavailable;
                            Connection.Stop();
                        }
                    }
                    if (CurrentConnectionString != ConnectionString)
                    {
                        cynotor.ng.logtrace.FwTrace(TraceActivity, "ConnectionString changed.");
                        foreach (DatabaseConnection<TConnection> Connection in Configuration)
                        {
                            Connection.UpdateConnectionString(ConnectionString);
                        }
                    }
                }

                // Clears the missing-configuration error raised in Start, even when the settings
                // were ignored.
                if (UsesNgConfiguration)
                {
                    StatusMessage fcr = new StatusMessage(StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorDbsMissingConfiguration);
                    fcr.AddKeyField(StatusInterfaceData.EField.eFieldDbsPoolName, Name);
                    cynotor.ng.fcr.Send(fcr);
                }
            }
        }
        #endregion

        /// <summary>
        /// Idle connections: not claimed and reported available.
        /// </summary>
        private IEnumerable<IDatabaseConnection> GetAvailableConnections()
        {
            return Connections.Where(
                c => !c.IsClaimed && c.IsAvailable);
        }
        /// <summary>
        /// Fallback candidates: unclaimed, not stopping, with no open transactions, and not known
        /// to have failed to connect; these may still be connecting.
        /// </summary>
        private IEnumerable<IDatabaseConnection> GetAvailableConnectingConnections()
        {
            return Connections.Where(
                c => !c.IsClaimed && !c.IsStopping && c.CurrentTransactions.Count == 0 && (c.ConnectionHandle.ConnectFailed == null || c.ConnectionHandle.ConnectFailed.Value == false));
        }

        /// <summary>
        /// Returns an idle connection first, then a connecting one, and otherwise creates a new one
        /// when growth is allowed and at least one connection is connected and not waiting to
        /// reconnect. The returned connection is already claimed. After claiming the last free
        /// connection, a spare one is started ahead of the next request.
        /// </summary>
        public bool GetConnection(out IDatabaseConnection DatabaseConnection)
        {
            DatabaseConnection = GetAvailableConnections().FirstOrDefault();
            if (DatabaseConnection != null)
            {
                DatabaseConnection.Claim();
                if (GetAvailableConnections().Count() == 0 && IsCreateConnectionAllowed && GetAvailableConnectingConnections().Count() == 0)
                {
                    cynotor.ng.logtrace.FwTrace(TraceActivity, "Just claimed the last connection. Creating a new one.");
                    CreateConnection(true).Start();
                }
                return true;
            }
            DatabaseConnection = GetAvailableConnectingConnections().FirstOrDefault();
            if (DatabaseConnection != null)
            {
                DatabaseConnection.Claim();
                if (IsCreateConnectionAllowed && GetAvailableConnectingConnections().Count() == 0)
                {
                    cynotor.ng.logtrace.FwTrace(TraceActivity, "Just claimed the last (connecting) connection. Creating a new one.");
                    CreateConnection(true).Start();
                }
                return true;
            }
            else if (IsCreateConnectionAllowed)
            {
                if (Connections.Where(c => c.ConnectionHandle.IsConnected && !c.ConnectionHandle.MustReconnect).Count() > 0)
                {
                    cynotor.ng.logtrace.FwTrace(TraceActivity, "All connections are in use. Creating a new one.");
                    DatabaseConnection<TConnection> NewConnection = CreateConnection(true);
                    NewConnection.Start();
                    NewConnection.Claim();
                    DatabaseConnection = NewConnection;
                    // When the new connection reaches the maximum, the headroom in CheckPoolStatus
                    // drops to the real free count, so the pool status is checked again on a
                    // separate thread.
                    if (Connections.Count >= MAX_AUTO_CONNECTION_COUNT)
                    {
                        cynotor.ng.threadpool.StartThread("CheckPoolStatus", delegate
                        {
                            CheckPoolStatus();
                        });
                    }
                    return true;
                }
                cynotor.ng.logtrace.FwTrace(TraceActivity, "There are no connections currently connected. Not creating a new one because the DB is probably down.");
            }
            else
            {
                cynotor.ng.logtrace.FwTrace(TraceActivity, "Creating a new connection is not allowed.");
            }
            return false;
        }
        /// <summary>
        /// Removes the connection from the pool and stops it; callers must release any claim on it
        /// first, as CheckConnections does.
        /// </summary>
        internal void StopConnection(DatabaseConnection<TConnection> Connection)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
            {
                Connection.ConnectionHandle.ConnectionStatusChanged -= ConnectionHandle_ConnectionStatusChanged;
                Connections.Remove(Connection);
                Connection.Stop();
            }
        }
        /// <summary>
        /// Logs and acts only when the state changes; going down also checks the connections so
        /// that broken or extra ones are cleared.
        /// </summary>
        public void SetDatabaseDown(bool down = true)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(TraceActivity, "Down", down);
                if (DatabaseIsDown != down)
                {
                    cynotor.ng.logtrace.Log(
                        down ? "Database {0} is DOWN" : "Database {0} is UP",
                        string.Compare(Name, DataSource, true) != 0 ? string.Format("{0} ({1})", Name, DataSource) : Name);
                    if (down)
                    {
                        CheckConnections();
                    }
                }
                DatabaseIsDown = down;
            }
        }
        /// <summary>
        /// Fills the shared statistics object and returns it. In-use is connections with an open
        /// DbConnection minus free ones, and InUseMax keeps the highest in-use value seen across
        /// calls.
        /// </summary>
        public ConnectionPoolStatistics GetStatistics()
        {
            Statistics.PoolSize = Connections.Count;
            Statistics.Free = Connections.Where(c => (c.IsAvailable && !c.IsClaimed)).Count();
            Statistics.Connected = Connections.Where(c => (c.DbConnection != null && c.DbConnection.State == ConnectionState.Open)).Count();
            Statistics.InUse = Statistics.Connected - Statistics.Free;
            Statistics.InUseMax = Math.Max(Statistics.InUseMax, Statistics.InUse);
            Statistics.Database =
                string.Compare(Name, DataSource, true) != 0 ? string.Format("{0} ({1})", Name, DataSource) : Name;
            Statistics.DatabaseType = string.Format("{0} ({1})", DatabaseType, DbConnectionType);
            Statistics.LastConnectionError = Connections.Where(c => c.LastConnectionError != null).Select(c => c.LastConnectionError).FirstOrDefault();
            Statistics.AverageDurationMs = (int)(QueryDurationsFilled ? QueryDurations.Average() : QueryDurations.Average(QueryDurationsIndex));
            return Statistics;
        }

        /// <summary>
        /// Registers a monitor and, on a thread-pool thread under the synchronization lock, tells
        /// it right away if the pool is already up, because it would otherwise wait for the next
        /// change.
        /// </summary>
        public void AddInterface(IConnectionPool interfaceConnectionPool, object clientReference = null)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
            {
                MonitorRegistrations.Add(Tuple.Create(interfaceConnectionPool, clientReference));
                cynotor.ng.threadpool.StartThread("Callback", delegate()
                {
                    lock (cynotor.ng.synchronization)
                    {
                        if (IsUp)
                        {
                            interfaceConnectionPool.IConnectionPoolUp(this, clientReference);
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Tuple equality compares both items, so a new tuple with the same interface and client
        /// reference matches the registered one; only the first match is removed.
        /// </summary>
        public void RemoveInterface(IConnectionPool interfaceConnectionPool, object clientReference = null)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
            {
                MonitorRegistrations.Remove(Tuple.Create(interfaceConnectionPool, clientReference));
            }
        }
        public void AddStatusInterface(IConnectionPoolConnectStatus interfaceConnectionPoolConnectStatus, object clientReference = null)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
            {
                ConnectStatusRegistrations.Add(Tuple.Create(interfaceConnectionPoolConnectStatus, clientReference));
            }
        }
        public void RemoveStatusInterface(IConnectionPoolConnectStatus interfaceConnectionPoolConnectStatus, object clientReference = null)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
            {
                ConnectStatusRegistrations.Remove(Tuple.Create(interfaceConnectionPoolConnectStatus, clientReference));
            }
        }

        #region IQueryScalar
        /// <summary>
        /// A failed test query from CheckConnections only produces a status message.
        /// </summary>
        void IQueryScalar<object>.IQueryScalarError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
            {
                cynotor.ng.dbsV2.query.SendFcrOnError(systemReferenceQuery, false);
            }
        }
        void IQueryScalar<object>.IQueryScalarData(object systemReferenceQuery, object clientReferenceQuery, object data)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
            {
            }
        }
        #endregion

        #region IGetSchema
        /// <summary>
        /// A failed type query still counts as retrieved, so the first transition to up is not
        /// blocked; the database type stays at its default, and CheckConnections then uses the
        /// generic check query.
        /// </summary>
        void IGetSchema.IGetSchemaError(object systemReferenceQuery, object clientReferenceQuery, string description)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
            {
                SystemReferenceDatabaseTypeQuery = null;
                RetrievedDatabaseInfo = true;
                cynotor.ng.logtrace.Log("DatabaseType query failed: {0}", description);
                CheckPoolStatus();
            }
        }
        /// <summary>
        /// Reads DataSourceProductName from the first schema row and matches it against known
        /// prefixes or names. An unknown name, or a response without that data, raises a repeating
        /// status message and leaves the type unchanged. Either way the info counts as retrieved
        /// and the pool status is checked again.
        /// </summary>
        void IGetSchema.IGetSchemaSuccess(object systemReferenceQuery, object clientReferenceQuery, DataTable schema, ref bool disposeData)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(TraceActivity, this))
            {
                SystemReferenceDatabaseTypeQuery = null;
                RetrievedDatabaseInfo = true;
                if (schema.Rows.Count > 0 && schema.Columns.Contains("DataSourceProductName"))
                {
                    string ProductName = schema.Rows[0]["DataSourceProductName"].ToString();
                    if (ProductName.StartsWith("DB2"))
                    {
                        _DatabaseType = DatabaseType.DB2;
                    }
                    else if (ProductName.Equals("Microsoft SQL Server"))
                    {
                        _DatabaseType = DatabaseType.SQLServer;
                    }
                    else if (ProductName.StartsWith("IBM solidDB"))
                    {
                        _DatabaseType = DatabaseType.SolidDB;
                    }
                    else if (ProductName.StartsWith("SQLite"))
                    {
                        _DatabaseType = DatabaseType.SQLite;
                    }
                    else if (ProductName.StartsWith("Impala"))
                    {
                        _DatabaseType = DatabaseType.Impala;
                    }
                    else if (ProductName.StartsWith("PostgreSQL") || ProductName.Equals("Npgsql"))
                    {
                        _DatabaseType = DatabaseType.PostgreSQL;
                    }
                    else if (ProductName.StartsWith("MySQL"))
                    {
                        _DatabaseType = DatabaseType.MySQL;
                    }
                    else
                    {
                        StatusMessage fcr = new StatusMessage(StatusInterfaceData.EErrorType.eRepeating, StatusInterfaceData.EError.eErrorDatabaseTypeUnknown);
                        fcr.AddKeyField(StatusInterfaceData.EField.eFieldDbsPoolName, Name);
                        fcr.AddField(StatusInterfaceData.EField.eFieldDbsType, ProductName);
                        fcr.AddField(StatusInterfaceData.EField.eFieldDescription, "Database Type is not known, needs to be added to the framework DatabaseType determination code. Inform framework Dbs programmers (PeterK, AnnaS)");
                        cynotor.ng.fcr.Send(fcr);
                    }
                }
                else
                {
                    StatusMessage fcr = new StatusMessage(StatusInterfaceData.EErrorType.eRepeating, StatusInterfaceData.EError.eErrorDatabaseTypeUnknown);
                    fcr.AddKeyField(StatusInterfaceData.EField.eFieldDbsPoolName, Name);
                    fcr.AddField(StatusInterfaceData.EField.eFieldDescription, "Database Type could not be determined, required data is not present in GetSchema response. Inform framework Dbs programmers (PeterK, AnnaS)");
                    cynotor.ng.fcr.Send(fcr);
                }
                CheckPoolStatus();
            }
        }
        #endregion
    }
}
#pragma warning restore 1591
