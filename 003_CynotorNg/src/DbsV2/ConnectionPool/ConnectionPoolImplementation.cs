/*
 * Manages the shared set of database connection pools. It starts pool instances from a named
 * configuration, a raw connection string, or a data source with credentials, and hands the caller
 * the instance itself as an opaque reference. Later calls such as change, cancel, status,
 * interfaces and statistics go back to that instance after a type check. Init brings up the query
 * and transaction singletons and, when connected to the management service, subscribes to pool
 * configurations; it caches them by pool name and pushes each one to running pools with a matching
 * name that take their settings from configuration. The ISubScribe callbacks keep that cache
 * current, and Exit shuts the singletons down, drops the subscription and cancels each pool.
 * Static helpers build provider-specific connection strings, pull a database name out of a
 * connection string, and turn a caught exception into SQL state, reconnect and retry flags.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Text.RegularExpressions;
using System.Text;
using System.Reflection;
using System.Threading;
using System.Linq;
using Cynotor.Ng.LogTrace;
using Activity = Cynotor.Ng.LogTrace.Activity;
using Cynotor.Ng.DbsV2.ConnectionPool.Private;
using System.Diagnostics;
using Cynotor.Ng.Synchronization1;
using Cynotor.Ng.ConfigurationV2;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Query.Private;

namespace Cynotor.Ng.DbsV2.ConnectionPool
{
  /// <summary>
  /// Implements both the public pool facade and the configuration subscriber interface for
  /// ConnectionPoolBinding, so the configuration service calls back into the ISubScribe members
  /// near the end.
  /// </summary>
  public sealed class ConnectionPoolImplementation : ConnectionPool, ISubScribe<ConnectionPoolBinding>
  {
    /// <summary>
    /// Single shared instance; the private constructor forces all callers through Instance, so the
    /// pool list and configuration cache are shared by everyone.
    /// </summary>
    internal static readonly ConnectionPoolImplementation Instance = new ConnectionPoolImplementation();

    /// <summary>
    /// Subscription handle filled by the subscribe call in Init and handed back to Cancel in Exit;
    /// stays null when the management service is not used.
    /// </summary>
    private object _SystemReferenceRegistration = null;
    /// <summary>
    /// Every pool started through Start and not removed by Cancel(Object), in start order.
    /// </summary>
    private readonly List<IConnectionPoolInstance> ConnectionPools = new List<IConnectionPoolInstance>();
    /// <summary>
    /// Cached configurations keyed by pool name; the comparer ignores case under the current
    /// culture, so "Orders" and "orders" share one key and lowering a name elsewhere does not
    /// change which entry is found.
    /// </summary>
    private readonly Dictionary<string, ConnectionPoolBinding> Configurations = new Dictionary<string, ConnectionPoolBinding>(StringComparer.CurrentCultureIgnoreCase);

    private ConnectionPoolImplementation()
    { }

    /// <summary>
    /// Starts the query singleton first and the transaction singleton second; if the transaction
    /// one fails, the query one is exited again, so a false result leaves neither running. Returns
    /// true once both are up, whether or not configuration was subscribed.
    /// </summary>
    internal Boolean Init()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Database))
      {
        if (Query.QueryImplementation.Instance.Init())
        {
          if (Transaction.TransactionImplementation.Instance.Init())
          {
            // Configuration is only fetched when connected to the management service; otherwise
            // Configurations stays empty and configuration-named pools report a missing
            // configuration at Start.
            if (cynotor.InitParameters.ConnectToManagementService)
            {
              lock (cynotor.ng.synchronization)
              {
                // Registers this object for later ISubScribe callbacks and, in the same call,
                // returns the entries already stored under the machine system location, which are
                // loaded while the shared synchronization lock is held.
                cynotor.ng.configurationV2.subscribe.Start<ConnectionPoolBinding>(this, null, out _SystemReferenceRegistration, out IEnumerable<ConnectionPoolBinding> configs, EConfigLocation.MACHINE_SYSTEM, "database\\connectionpools");
                foreach (ConnectionPoolBinding binding in configs)
                {
                  // The first entry for a name wins; a later one with the same name, ignoring
                  // case, is only logged. Pools already in the list get the entry if their name
                  // matches ignoring case and they read their settings from configuration.
                  if (!Configurations.ContainsKey(binding.PoolName))
                  {
                    Configurations.Add(binding.PoolName, binding);

                    foreach (IConnectionPoolInstance p in from p in ConnectionPools where string.Compare(binding.PoolName, p.Name, true) == 0 && p.UsesNgConfiguration select p)
                      p.HandleConfiguration(binding);
                  }
                  else
                  { cynotor.ng.logtrace.Log("Found duplicate ConnectionPool configuration for Pool {0}.", binding.PoolName); }
                }
              }
            }

            return true;
          }
          else
            Query.QueryImplementation.Instance.Exit();
        }

        return false;
      }
    }
    /// <summary>
    /// Shuts down transaction, then query, drops the configuration subscription under the same lock
    /// used to create it, and cancels each pool in the list.
    /// </summary>
    internal void Exit()
    {
      Transaction.TransactionImplementation.Instance.Exit();
      Query.QueryImplementation.Instance.Exit();

      if (cynotor.InitParameters.ConnectToManagementService)
        lock (cynotor.ng.synchronization)
          cynotor.ng.configurationV2.subscribe.Cancel(ref _SystemReferenceRegistration);

      foreach (IConnectionPoolInstance ConnectionPool in ConnectionPools)
        ConnectionPool.Cancel();
    }

    /// <summary>
    /// Returns a List of ConnectionPoolStatistics containing information statistics about all pools.
    /// </summary>
    public IEnumerable<ConnectionPoolStatistics> GetStatistics()
    {
      // Builds a new list sized to the pool count, so the caller gets a snapshot with one entry
      // per pool in start order.
      List<ConnectionPoolStatistics> Statistics = new List<ConnectionPoolStatistics>(ConnectionPools.Count);
      foreach (IConnectionPoolInstance ConnectionPool in ConnectionPools)
        Statistics.Add(ConnectionPool.GetStatistics());
      return Statistics;
    }

    /// <summary>
    /// Picks key names by the namespace of TConnection, so every connection type from one provider
    /// namespace gets the same format. User ID and password are only appended when non-empty, and
    /// values are inserted as given without quoting. Example for the ODBC default: DataSource
    /// "SALES", user "app", empty password gives
    /// "dsn=SALES;uid=app;pooling=false;LongDataCompat=1".
    /// </summary>
    public static string GetConnectionString<TConnection>(string DataSource, string Username, string Password) where TConnection : IDbConnection, new()
    {
      StringBuilder ConnectionString = new StringBuilder();

      switch (typeof(TConnection).Namespace)
      {
        case "IBM.Data.DB2":
          ConnectionString.Append($"Database={DataSource}");
          if (!String.IsNullOrEmpty(Username))
            ConnectionString.Append($";User ID={Username}");
          if (!String.IsNullOrEmpty(Password))
            ConnectionString.Append($";Password={Password}");
          // DB2 strings end with a fixed Connection Timeout; the MySQL, PostgreSQL and ODBC
          // strings switch provider pooling off, while SqlClient strings get no extra keys.
          ConnectionString.Append($";Connection Timeout={15}");
          break;
        case "System.Data.SqlClient":
          ConnectionString.Append($"Data source={DataSource}");
          if (!String.IsNullOrEmpty(Username))
            ConnectionString.Append($";User ID={Username}");
          if (!String.IsNullOrEmpty(Password))
            ConnectionString.Append($";Password={Password}");
          break;
        case "MySql.Data.MySqlClient":
          ConnectionString.Append($"Database={DataSource}");
          if (!String.IsNullOrEmpty(Username))
            ConnectionString.Append($";User ID={Username}");
          if (!String.IsNullOrEmpty(Password))
            ConnectionString.Append($";Password={Password}");
          ConnectionString.Append($";SslMode=Preferred;Pooling=false");
          break;
        case "Npgsql":
          // The data source names server and database as in a PostgreSQL URL: host[:port]/database.
          ConnectionString.Append($"Host={DataSource.Split('/')[0]}");
          // Example: "db1:5432/sales" gives "Host=db1:5432;Database=sales"; without a slash only
          // Host is set. A null DataSource throws here because it is split before any check.
          if (DataSource.Contains("/"))
            ConnectionString.Append($";Database={DataSource.Substring(DataSource.IndexOf('/') + 1)}");
          if (!String.IsNullOrEmpty(Username))
            ConnectionString.Append($";Username={Username}");
          if (!String.IsNullOrEmpty(Password))
            ConnectionString.Append($";Password={Password}");
          ConnectionString.Append($";Pooling=false");
          break;
        // Cassandra has no string format here; the call throws NotSupportedException instead of
        // falling through to the ODBC default.
        case "Cassandra.Data.CqlConnection":
          throw new NotSupportedException("Creating Cassandra ConnectionStrings is not supported by this function");
        // Any other provider namespace, OdbcConnection's included, gets an ODBC DSN string.
        default:
          ConnectionString.Append($"dsn={DataSource}");
          if (!String.IsNullOrEmpty(Username))
            ConnectionString.Append($";uid={Username}");
          if (!String.IsNullOrEmpty(Password))
            ConnectionString.Append($";pwd={Password}");
          ConnectionString.Append($";pooling=false;LongDataCompat=1");
          break;
      }
      return ConnectionString.ToString();
    }

    /// <summary>
    /// Splits on ';' and keeps the text after the first '=' of every segment whose upper-cased text
    /// contains DATABASE, DSN, INITIAL CATALOG, DATA SOURCE or CONTACT POINTS; the last such
    /// segment wins. Example: "Data Source=srv1;Initial Catalog=shop;User ID=u" matches the first
    /// two segments and returns "shop". If no segment matches, the whole input is returned
    /// unchanged; a null input throws at Split.
    /// </summary>
    public static string ExtractDatabaseName(string ConnectionString)
    {

      String NormalizedConnectionString = ConnectionString;

      var s1 = ConnectionString.Split(';');

      foreach (var s3 in s1)
      {
        var s2 = s3.ToUpper();
        if (s2.Contains("DATABASE") || s2.Contains("DSN") || s2.Contains("INITIAL CATALOG") || s2.Contains("DATA SOURCE") || s2.Contains("CONTACT POINTS"))
        {
          var equalIndex = s3.IndexOf('=');
          // A segment with no '=' or one starting with '=' is skipped, so a bare keyword does not
          // overwrite an earlier match.
          if (equalIndex > 0 && equalIndex < s3.Length)
            NormalizedConnectionString = s3.Substring(equalIndex + 1);
        }
      }

      return NormalizedConnectionString;

    }

    /// <summary>
    /// Classifies a failure for the caller's retry loop. SqlState is the provider state of a
    /// DbException found on e or one level down, or empty. Reconnect comes from markers in the
    /// innermost message and ignores TryCount. RetryQuery needs TryCount of at most 1: TryCount 1
    /// with a message containing "08S01" gives Reconnect true and RetryQuery true, while TryCount 2
    /// with the same message gives Reconnect true and RetryQuery false.
    /// </summary>
    internal static void CheckException(Activity TraceActivity, Exception e, int TryCount, out string SqlState, out bool Reconnect, out bool RetryQuery, bool Trace = true)
    {
      // With Trace false the using statement gets null, which C# allows, so no entry trace is
      // written and nothing is disposed.
      using (Trace ? CLogTrace.FwFunctionEntry(TraceActivity) : null)
      {
        if (Trace)
          cynotor.ng.logtrace.FwTrace(TraceActivity, $"Exception: {e.GetAllMessages()}");

        // Only e and its direct InnerException are checked; a DbException nested deeper leaves
        // SqlState empty and makes ShouldRetry return false.
        DbException DbException = null;
        if (e is DbException)
          DbException = (DbException)e;
        else if (e.InnerException is DbException)
          DbException = (DbException)e.InnerException;

        SqlState = DbException != null ? GetSqlState(DbException) : String.Empty;

        // GetBaseException walks to the innermost exception, so the markers below are matched
        // against the provider's own message even when e wraps it.
        string Message = e.GetBaseException().Message.TrimEnd(new char[] { '\r', '\n' });

        // Check if we need to reconnect
        Reconnect =
            Message.Contains("HY010") ||
            Message.Contains("SQL30081N") ||  // Communication error
            Message.Contains("SQL1776N") ||   // Recoverable connection error (69)
            Message.Contains("08S01") ||      // Communication error (MSSQL)
            Message.Contains("57P0") ||       // PostgreSQL: the server ended the connection (shutdown, terminated)
            Message.Contains("SQL1224N") ||   // The catalog node is not active (10008)
            Message.Contains("SQL1476N") ||   // The client or application requested a function that is not currently supported when connected to this particular database manager server. (10506)
            Message.Contains("40003") ||      // MySql - driver got unrecoverable error
            Message.Contains("SQL20157N") ||  //DB2 range Security plugin connection 
            Message.Contains("SQL0902C") ||   //DB2 range memory error (5M Default buffer size reached) 
            Message.Contains("An existing connection was forcibly closed by the remote host") ||
            Message.Contains("requires an open connection. The connection's current state is Closed.") ||
            Message.Contains("Invalid operation. The connection is closed.") ||
            Message.Contains("requires an open and available Connection. The connection's current state is") ||  //MsSql exception: This result is timing dependent and has been observed when attempting to recover from a failed broken connection to a failover server
            Message.Contains("A connection was successfully established with the server, but then an error occurred")
            || (Message.Contains("HY000") && !Message.Contains("SOLID SQL Error 1: syntax error (line 1 near 'WITH')"))
            || Message.Contains("ExecuteReader returned null")
            ;

        // Check if we need to retry query
        RetryQuery =
            (TryCount <= 1) &&
            (Reconnect || ShouldRetry(DbException));

        if (Trace)
          cynotor.ng.logtrace.FwTrace(TraceActivity, $"Reconnect[{Reconnect}] Retry[{RetryQuery}]");
      }
    }

    /// <summary>
    /// Decides whether an error earns one more attempt. It returns true for an ODBC error with
    /// native code -30108 on the exception or its inner exception, or for an innermost message
    /// containing SQL30108N or 57016. A null argument means no DbException was found and gives
    /// false.
    /// </summary>
    private static Boolean ShouldRetry(DbException DbException)
    {
      if (DbException == null)
        return false;

      OdbcException OdbcException = DbException as OdbcException;
      if (OdbcException == null && DbException.InnerException != null)
        OdbcException = DbException.InnerException as OdbcException;
      if (OdbcException != null)
      {
        if (OdbcException.Errors.OfType<OdbcError>().Where(er => er.NativeError == -30108).Count() > 0)
          return true;
      }

      if (DbException.GetBaseException() != null && DbException.GetBaseException().Message != null)
      {
        string MSG = DbException.GetBaseException().Message;
        return MSG.Contains("SQL30108N") ||  // Database concurrency Error (Resource deadlock)
                MSG.Contains("57016");       // MSSql: Transaction (Process ID x) was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction.
      }

      return false;
    }
    /// <summary>
    /// Reads the SQL state by reflection, so no provider assembly has to be referenced. It walks
    /// the exception's Errors collection and returns from the first element that yields a value: a
    /// non-null string SQLState property, as on OdbcError, or else an int Number property as text,
    /// as on SqlError. Names are matched case-sensitively. Without Errors, or when no element
    /// yields a value, it falls back to a SqlState property on the exception itself, then to an
    /// empty string.
    /// </summary>
    private static String GetSqlState(DbException DbException)
    {
      Type ExceptionType = DbException.GetType();
      PropertyInfo ErrorsProperty = ExceptionType.GetProperty("Errors");
      if (ErrorsProperty != null)
      {
        IEnumerable ErrorsEnumeration = ErrorsProperty.GetValue(DbException, null) as IEnumerable;
        FieldInfo ErrorsField = ExceptionType.GetField("Errors");
        if (ErrorsEnumeration != null)
        {
          foreach (var single in ErrorsEnumeration)
          {
            Type SingleType = single.GetType();
            var SqlStateProperty = SingleType.GetProperty("SQLState");
            if (SqlStateProperty != null)
            {
              var result = SqlStateProperty.GetValue(single, null) as string;
              if (result != null)
                return result;
            }

            SqlStateProperty = SingleType.GetProperty("Number"); // MySql uses int "Number" for SQLState
            if (SqlStateProperty != null)
              return ((int)SqlStateProperty.GetValue(single, null)).ToString();
          }
        }
      }

      // Npgsql keeps the state on the exception itself.
      PropertyInfo SqlStateOfException = ExceptionType.GetProperty("SqlState");
      if (SqlStateOfException != null)
        return SqlStateOfException.GetValue(DbException, null) as string ?? String.Empty;

      return String.Empty;
    }

    /// <summary>
    /// Exposes the query and transaction singletons that Init and Exit manage, so callers reach
    /// them through this facade.
    /// </summary>
    public Query.Query query { get { return Query.QueryImplementation.Instance; } }
    public Transaction.Transaction transaction { get { return Transaction.TransactionImplementation.Instance; } }

    #region Create ConnectionPool
    /// <summary>
    /// The non-generic overloads pick OdbcConnection and the public generic ones pick
    /// Activity.Database for tracing; the internal overloads do all the work.
    /// </summary>
    public void Start(IConnectionPool interfaceConnectionPool, Object clientReferenceConnectionPool, out Object systemReferenceConnectionPool, String configurationName, UInt32 downOnAvailableConnectionsBelow, String dependencyV1Name, Object dependencyV2NameOrEnum, String dependencyV2ConfigurationName)
    {
      Start<OdbcConnection>(interfaceConnectionPool, clientReferenceConnectionPool, out systemReferenceConnectionPool, configurationName, downOnAvailableConnectionsBelow, dependencyV1Name, dependencyV2NameOrEnum, dependencyV2ConfigurationName);
    }
    public void Start<TConnection>(IConnectionPool interfaceConnectionPool, Object clientReferenceConnectionPool, out Object systemReferenceConnectionPool, String configurationName, UInt32 downOnAvailableConnectionsBelow, String dependencyV1Name, Object dependencyV2NameOrEnum, String dependencyV2ConfigurationName) where TConnection : IDbConnection, new()
    {
      Start<TConnection>(interfaceConnectionPool, clientReferenceConnectionPool, out systemReferenceConnectionPool, configurationName, Activity.Database, downOnAvailableConnectionsBelow, dependencyV1Name, dependencyV2NameOrEnum, dependencyV2ConfigurationName);
    }
    /// <summary>
    /// Starts a pool whose size and connection details come from the configuration named
    /// configurationName. The pool is added and started before the cache is consulted, so it runs
    /// even without an entry; a later ISubScribe_New for that name can still configure it through
    /// the same name match used in Init. Unlike the other two families, the constructor gets a true
    /// flag and no size or connection data.
    /// </summary>
    internal void Start<TConnection>(IConnectionPool interfaceConnectionPool, Object clientReferenceConnectionPool, out Object systemReferenceConnectionPool, String configurationName, Activity TraceActivity, UInt32 downOnAvailableConnectionsBelow, String dependencyV1Name, Object dependencyV2NameOrEnum, String dependencyV2ConfigurationName) where TConnection : IDbConnection, new()
    {
      using (CLogTrace.FwFunctionEntry(TraceActivity))
      {
        if (String.IsNullOrEmpty(configurationName))
          throw new ArgumentException("configurationName cannot be empty", nameof(configurationName));

        if (downOnAvailableConnectionsBelow == 0)
          throw new ArgumentException("downOnAvailableConnectionsBelow should be more than 0", nameof(downOnAvailableConnectionsBelow));

        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "ConfigurationName              ", configurationName);
        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "DownOnAvailableConnectionsBelow", downOnAvailableConnectionsBelow);

        ConnectionPoolInstance<TConnection> ConnectionPool = new ConnectionPoolInstance<TConnection>(
            interfaceConnectionPool,
            clientReferenceConnectionPool,
            configurationName,
            downOnAvailableConnectionsBelow,
            TraceActivity,
            true,
            dependencyV1Name,
            dependencyV2NameOrEnum,
            dependencyV2ConfigurationName);

        ConnectionPools.Add(ConnectionPool);
        ConnectionPool.Start();

        if (Configurations.ContainsKey(configurationName.ToLower()))
          ConnectionPool.HandleConfiguration(Configurations[configurationName.ToLower()]);
        else
        {
          // No cached entry, either because none was delivered or because Init ran without the
          // management service: an error status naming the pool is sent, but the pool is still
          // created and returned.
          var Status = new Fcr.StatusMessage(Fcr.StatusInterfaceData.EErrorType.eError, Fcr.StatusInterfaceData.EError.eErrorDbsMissingConfiguration);
          Status.AddKeyField(Fcr.StatusInterfaceData.EField.eFieldDbsPoolName, configurationName);
          cynotor.ng.fcr.Send(Status);
        }

        // The instance itself is the opaque reference the caller passes back to Change, Cancel,
        // IsUp and the other members.
        systemReferenceConnectionPool = ConnectionPool;
      }
    }
    public void Start(IConnectionPool interfaceConnectionPool, Object clientReferenceConnectionPool, out Object systemReferenceConnectionPool, String name, UInt32 size, String connectionString, UInt32 downOnAvailableConnectionsBelow, String dependencyV1Name, Object dependencyV2NameOrEnum, String dependencyV2ConfigurationName)
    {
      Start<OdbcConnection>(interfaceConnectionPool, clientReferenceConnectionPool, out systemReferenceConnectionPool, name, size, connectionString, downOnAvailableConnectionsBelow, dependencyV1Name, dependencyV2NameOrEnum, dependencyV2ConfigurationName);
    }

    public void Start<TConnection>(IConnectionPool interfaceConnectionPool, Object clientReferenceConnectionPool, out Object systemReferenceConnectionPool, String name, UInt32 size, String connectionString, UInt32 downOnAvailableConnectionsBelow, String dependencyV1Name, Object dependencyV2NameOrEnum, String dependencyV2ConfigurationName) where TConnection : IDbConnection, new()
    {
      Start<TConnection>(interfaceConnectionPool, clientReferenceConnectionPool, out systemReferenceConnectionPool, name, size, connectionString, Activity.Database, downOnAvailableConnectionsBelow, dependencyV1Name, dependencyV2NameOrEnum, dependencyV2ConfigurationName);
    }
    /// <summary>
    /// Starts a pool with a fixed size and a ready connection string; all arguments are validated
    /// before anything is created, so a rejected call leaves the pool list unchanged.
    /// </summary>
    internal void Start<TConnection>(IConnectionPool interfaceConnectionPool, Object clientReferenceConnectionPool, out Object systemReferenceConnectionPool, String name, UInt32 size, String connectionString, Activity TraceActivity, UInt32 downOnAvailableConnectionsBelow, String dependencyV1Name, Object dependencyV2NameOrEnum, String dependencyV2ConfigurationName) where TConnection : IDbConnection, new()
    {
      using (CLogTrace.FwFunctionEntry(TraceActivity))
      {
        if (String.IsNullOrEmpty(name))
          throw new ArgumentException("name cannot be empty", nameof(name));

        if (size == 0)
          throw new ArgumentException("size must be more than 0", nameof(size));

        if (String.IsNullOrEmpty(connectionString))
          throw new ArgumentException("connectionString cannot be empty", nameof(connectionString));

        if (downOnAvailableConnectionsBelow == 0)
          throw new ArgumentException("downOnAvailableConnectionsBelow must be more than 0", nameof(downOnAvailableConnectionsBelow));

        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "Name                           ", name);
        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "Size                           ", size);
        // Masks password values before tracing: the regex matches pwd or password in any case,
        // optional spaces, '=' and everything up to the next ';', and keeps the key as written.
        // Example: "DSN=x;Password = s3;uid=u" is logged as "DSN=x;Password=********;uid=u".
        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "ConnectionString               ", Regex.Replace(connectionString, @"(pwd|password)\s*=[^;]*", "$1=********", RegexOptions.IgnoreCase));
        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "DownOnAvailableConnectionsBelow", downOnAvailableConnectionsBelow);

        ConnectionPoolInstance<TConnection> ConnectionPool = new ConnectionPoolInstance<TConnection>(
            interfaceConnectionPool,
            clientReferenceConnectionPool,
            name,
            downOnAvailableConnectionsBelow,
            connectionString,
            size,
            TraceActivity,
            dependencyV1Name,
            dependencyV2NameOrEnum,
            dependencyV2ConfigurationName);

        // Added to the list before Start is called, so GetStatistics and Exit include the pool
        // from then on.
        ConnectionPools.Add(ConnectionPool);
        ConnectionPool.Start();
        systemReferenceConnectionPool = ConnectionPool;
      }
    }
    public void Start(IConnectionPool interfaceConnectionPool, Object clientReferenceConnectionPool, out Object systemReferenceConnectionPool, String name, UInt32 size, String dataSource, String username, String password, UInt32 downOnAvailableConnectionsBelow, String dependencyV1Name, Object dependencyV2NameOrEnum, String dependencyV2ConfigurationName)
    {
      Start<OdbcConnection>(interfaceConnectionPool, clientReferenceConnectionPool, out systemReferenceConnectionPool, name, size, dataSource, username, password, downOnAvailableConnectionsBelow, dependencyV1Name, dependencyV2NameOrEnum, dependencyV2ConfigurationName);
    }

    public void Start<TConnection>(IConnectionPool interfaceConnectionPool, Object clientReferenceConnectionPool, out Object systemReferenceConnectionPool, String name, UInt32 size, String dataSource, String username, String password, UInt32 downOnAvailableConnectionsBelow, String dependencyV1Name, Object dependencyV2NameOrEnum, String dependencyV2ConfigurationName) where TConnection : IDbConnection, new()
    {
      Start<TConnection>(interfaceConnectionPool, clientReferenceConnectionPool, out systemReferenceConnectionPool, name, size, dataSource, username, password, Activity.Database, downOnAvailableConnectionsBelow, dependencyV1Name, dependencyV2NameOrEnum, dependencyV2ConfigurationName);
    }
    /// <summary>
    /// Starts a pool from a data source and credentials and leaves building the connection string
    /// to the pool instance. Username and password may be empty; only name, size, data source and
    /// the threshold are checked. The username is traced, the password is not.
    /// </summary>
    internal void Start<TConnection>(IConnectionPool interfaceConnectionPool, Object clientReferenceConnectionPool, out Object systemReferenceConnectionPool, String name, UInt32 size, String dataSource, String username, String password, Activity TraceActivity, UInt32 downOnAvailableConnectionsBelow, String dependencyV1Name, Object dependencyV2NameOrEnum, String dependencyV2ConfigurationName) where TConnection : IDbConnection, new()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Database))
      {
        if (String.IsNullOrEmpty(name))
          throw new ArgumentException("name cannot be empty", nameof(name));

        if (size == 0)
          throw new ArgumentException("size must be more than 0", nameof(size));

        if (String.IsNullOrEmpty(dataSource))
          throw new ArgumentException("dataSource cannot be empty", nameof(dataSource));

        if (downOnAvailableConnectionsBelow == 0)
          throw new ArgumentException("downOnAvailableConnectionsBelow must be more than 0", nameof(downOnAvailableConnectionsBelow));

        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "Name                           ", name);
        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "Size                           ", size);
        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "DataSource                     ", dataSource);
        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "Username                       ", username);
        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Database, "DownOnAvailableConnectionsBelow", downOnAvailableConnectionsBelow);

        ConnectionPoolInstance<TConnection> ConnectionPool = new ConnectionPoolInstance<TConnection>(
            interfaceConnectionPool,
            clientReferenceConnectionPool,
            name,
            downOnAvailableConnectionsBelow,
            dataSource,
            username,
            password,
            size,
            TraceActivity,
            dependencyV1Name,
            dependencyV2NameOrEnum,
            dependencyV2ConfigurationName);

        ConnectionPools.Add(ConnectionPool);
        ConnectionPool.Start();
        systemReferenceConnectionPool = ConnectionPool;
      }
    }

    #endregion

    /// <summary>
    /// Only pools started with explicit settings can be changed here; a configuration-driven pool,
    /// a null reference or any other object raises ArgumentException with the same message.
    /// </summary>
    public void Change(Object systemReferenceConnectionPool, UInt32 poolSize, String dataSource, String username, String password)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Database))
      {
        IConnectionPoolInstance ConnectionPool = systemReferenceConnectionPool as IConnectionPoolInstance;
        if (ConnectionPool != null && !ConnectionPool.UsesNgConfiguration)
          ConnectionPool.HandleConfiguration(poolSize, dataSource, username, password);
        else
          throw new ArgumentException("systemReferenceConnectionPool is not a valid ConnectionPool reference", nameof(systemReferenceConnectionPool));
      }
    }
    /// <summary>
    /// Connection-string form of Change, accepting the same references as the other form.
    /// </summary>
    public void Change(Object systemReferenceConnectionPool, UInt32 poolSize, String connectionString)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Database))
      {
        IConnectionPoolInstance ConnectionPool = systemReferenceConnectionPool as IConnectionPoolInstance;
        if (ConnectionPool != null && !ConnectionPool.UsesNgConfiguration)
          ConnectionPool.HandleConfiguration(poolSize, connectionString);
        else
          throw new ArgumentException("systemReferenceConnectionPool is not a valid ConnectionPool reference", nameof(systemReferenceConnectionPool));
      }
    }

    /// <summary>
    /// Cancels the pool before removing it from the list, so Exit and GetStatistics no longer see
    /// it. Anything that is not a pool instance, null included, raises ArgumentException.
    /// </summary>
    public void Cancel(Object systemReferenceConnectionPool)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Database))
      {
        if (systemReferenceConnectionPool is IConnectionPoolInstance)
        {
          ((IConnectionPoolInstance)systemReferenceConnectionPool).Cancel();
          ConnectionPools.Remove((IConnectionPoolInstance)systemReferenceConnectionPool);
        }
        else
          throw new ArgumentException("systemReferenceConnectionPool is not a valid ConnectionPool reference", nameof(systemReferenceConnectionPool));
      }
    }
    /// <summary>
    /// Clears the caller's variable only after Cancel returns; if Cancel throws, the reference is
    /// left as it was.
    /// </summary>
    public void Cancel(ref Object systemReferenceConnectionPool)
    {
      Cancel(systemReferenceConnectionPool);
      systemReferenceConnectionPool = null;
    }
    /// <summary>
    /// Goes straight to the instance rather than the list, so a reference to a cancelled pool still
    /// gets an answer instead of an ArgumentException.
    /// </summary>
    public Boolean IsUp(Object systemReferenceConnectionPool)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Database))
      {
        if (systemReferenceConnectionPool is IConnectionPoolInstance)
          return ((IConnectionPoolInstance)systemReferenceConnectionPool).IsUp;
        else
          throw new ArgumentException("systemReferenceConnectionPool is not a valid ConnectionPool reference", nameof(systemReferenceConnectionPool));
      }
    }

    /// <summary>
    /// Adds a further client interface and reference to an already started pool; the type check is
    /// the only validation done here.
    /// </summary>
    public void AddInterface(Object systemReferenceConnectionPool, IConnectionPool interfaceConnectionPool, Object clientReference)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Database))
      {
        if (systemReferenceConnectionPool is IConnectionPoolInstance)
          ((IConnectionPoolInstance)systemReferenceConnectionPool).AddInterface(interfaceConnectionPool, clientReference);
        else
          throw new ArgumentException("systemReferenceConnectionPool is not a valid ConnectionPool reference", nameof(systemReferenceConnectionPool));
      }
    }
    public void RemoveInterface(Object systemReferenceConnectionPool, IConnectionPool interfaceConnectionPool, Object clientReference)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Database))
      {
        if (systemReferenceConnectionPool is IConnectionPoolInstance)
          ((IConnectionPoolInstance)systemReferenceConnectionPool).RemoveInterface(interfaceConnectionPool, clientReference);
        else
          throw new ArgumentException("systemReferenceConnectionPool is not a valid ConnectionPool reference", nameof(systemReferenceConnectionPool));
      }
    }

    /// <summary>
    /// Same pattern for connect-status listeners, which are registered through their own instance
    /// method.
    /// </summary>
    public void AddStatusInterface(Object systemReferenceConnectionPool, IConnectionPoolConnectStatus interfaceConnectionPoolConnectStatus, Object clientReference)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Database))
      {
        if (systemReferenceConnectionPool is IConnectionPoolInstance)
          ((IConnectionPoolInstance)systemReferenceConnectionPool).AddStatusInterface(interfaceConnectionPoolConnectStatus, clientReference);
        else
          throw new ArgumentException("systemReferenceConnectionPool is not a valid ConnectionPool reference", nameof(systemReferenceConnectionPool));
      }
    }
    public void RemoveStatusInterface(Object systemReferenceConnectionPool, IConnectionPoolConnectStatus interfaceConnectionPoolConnectStatus, Object clientReference)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Database))
      {
        if (systemReferenceConnectionPool is IConnectionPoolInstance)
          ((IConnectionPoolInstance)systemReferenceConnectionPool).RemoveStatusInterface(interfaceConnectionPoolConnectStatus, clientReference);
        else
          throw new ArgumentException("systemReferenceConnectionPool is not a valid ConnectionPool reference", nameof(systemReferenceConnectionPool));
      }
    }

    /// <summary>
    /// Accepts a pool or a transaction reference. For a transaction it asks the pool behind the
    /// transaction's current connection, and a transaction without a connection yields Unknown
    /// rather than an error. Unlike most members, no function-entry trace is written.
    /// </summary>
    public DatabaseType GetDatabaseType(Object systemReferenceConnectionPoolOrTransaction)
    {
      if (systemReferenceConnectionPoolOrTransaction is IConnectionPoolInstance)
        return ((IConnectionPoolInstance)systemReferenceConnectionPoolOrTransaction).DatabaseType;
      else if (systemReferenceConnectionPoolOrTransaction is TransactionInstance)
      {
        TransactionInstance StandardTransaction = (TransactionInstance)systemReferenceConnectionPoolOrTransaction;
        if (StandardTransaction.DatabaseConnection != null)
          return StandardTransaction.DatabaseConnection.ConnectionPool.DatabaseType;
        else
          return DatabaseType.Unknown;
      }
      else
        throw new ArgumentException($"{nameof(systemReferenceConnectionPoolOrTransaction)} is not {nameof(ConnectionPool)} or {nameof(Transaction)} reference", nameof(systemReferenceConnectionPoolOrTransaction));
    }

    /// <summary>
    /// Mirrors GetDatabaseType for the connection type, with the same Unknown result for a
    /// transaction that has no connection.
    /// </summary>
    public ConnectionType GetConnectionType(Object systemReferenceConnectionPoolOrTransaction)
    {
      if (systemReferenceConnectionPoolOrTransaction is IConnectionPoolInstance)
        return ((IConnectionPoolInstance)systemReferenceConnectionPoolOrTransaction).ConnectionType;
      else if (systemReferenceConnectionPoolOrTransaction is TransactionInstance)
      {
        TransactionInstance StandardTransaction = (TransactionInstance)systemReferenceConnectionPoolOrTransaction;
        if (StandardTransaction.DatabaseConnection != null)
          return StandardTransaction.DatabaseConnection.ConnectionPool.ConnectionType;
        else
          return ConnectionType.Unknown;
      }
      else
        throw new ArgumentException($"{nameof(systemReferenceConnectionPoolOrTransaction)} is not {nameof(ConnectionPool)} or {nameof(Transaction)} reference", nameof(systemReferenceConnectionPoolOrTransaction));
    }

    /// <summary>
    /// Statistics for one pool; the parameterless GetStatistics collects the same result for every
    /// pool in the list.
    /// </summary>
    public ConnectionPoolStatistics GetStatistics(Object systemReferenceConnectionPool)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Database))
      {
        if (systemReferenceConnectionPool is IConnectionPoolInstance)
          return ((IConnectionPoolInstance)systemReferenceConnectionPool).GetStatistics();
        else
          throw new ArgumentException("systemReferenceConnectionPool is not a valid ConnectionPool reference", nameof(systemReferenceConnectionPool));
      }
    }

    #region ISubScribe<ConnectionPoolBinding>
    /// <summary>
    /// Called by the configuration service for a newly added entry. A name not yet cached is stored
    /// and pushed to each matching configuration-driven pool, the same way Init loads the initial
    /// set. A name already cached is only logged, and the existing entry is kept.
    /// </summary>
    void ISubScribe<ConnectionPoolBinding>.ISubScribe_New(Object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ConnectionPoolBinding newConfig)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Database))
      {
        if (!Configurations.ContainsKey(newConfig.PoolName))
        {
          Configurations.Add(newConfig.PoolName.ToLower(), newConfig);

          foreach (IConnectionPoolInstance p in from p in ConnectionPools where string.Compare(newConfig.PoolName, p.Name, true) == 0 && p.UsesNgConfiguration select p)
            p.HandleConfiguration(newConfig);
        }
        else
        {
          cynotor.ng.logtrace.Log("Found duplicate ConnectionPool configuration for Pool {0}.", newConfig.PoolName);
        }
      }
    }

    /// <summary>
    /// Handles an edited entry as a remove followed by an add. The entry under the old pool name is
    /// dropped first, so a rename frees the old name. The new entry is then stored and pushed to
    /// matching configuration-driven pools, unless its name is already held by another entry, in
    /// which case only a duplicate message is logged.
    /// </summary>
    void ISubScribe<ConnectionPoolBinding>.ISubScribe_Changed(Object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ConnectionPoolBinding oldConfig, ConnectionPoolBinding newConfig)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Database))
      {
        if (Configurations.ContainsKey(oldConfig.PoolName))
        {
          Configurations.Remove(oldConfig.PoolName);
        }

        if (!Configurations.ContainsKey(newConfig.PoolName))
        {
          Configurations.Add(newConfig.PoolName, newConfig);

          foreach (IConnectionPoolInstance p in from p in ConnectionPools where string.Compare(newConfig.PoolName, p.Name, true) == 0 && p.UsesNgConfiguration select p)
            p.HandleConfiguration(newConfig);
        }
        else
        {
          cynotor.ng.logtrace.Log("Found duplicate ConnectionPool configuration for Pool {0}.", newConfig.PoolName);
        }
      }
    }

    /// <summary>
    /// Only drops the cached entry; pools configured from it keep the settings they already
    /// received, and a later Start for that name reports a missing configuration.
    /// </summary>
    void ISubScribe<ConnectionPoolBinding>.ISubScribe_Deleted(Object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ConnectionPoolBinding deletedConfig)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Database))
      {
        if (Configurations.ContainsKey(deletedConfig.PoolName))
        {
          Configurations.Remove(deletedConfig.PoolName);
        }
      }
    }
    #endregion
  }
}
