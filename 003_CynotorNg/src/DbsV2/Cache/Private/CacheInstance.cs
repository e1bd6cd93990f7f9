/*
 * Base class for one cache: it holds the query, the reload policy and the statistics, and decides
 * when a reload is requested, while subclasses supply the loading through the abstract
 * BeginReload, ProcessData and EndReload. Reloads are requested through QueueForReload, which
 * hands the instance to ReloadManager. The trigger depends on configuration: a fixed-interval
 * timer, a 60-second timer that first polls a GeneralInfo timestamp row, or, when tables to check
 * are given, AutoReloadManager with no timer at all. Timer and scalar-query callbacks clear their
 * reference field before acting, which keeps at most one reload timer and one GeneralInfo query
 * outstanding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using Cynotor.Ng.TimersV2;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using static Cynotor.Ng.DbsV2.ConnectionPool.Query.ParameterBinding;
using Cynotor.Ng.Synchronization1;
using System.Data;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.Cache.Private
{
    abstract class CacheInstance : ITimers, IQueryScalar, IQueryScalar<object>, IConnectionPool
    {
        public readonly object SystemReferenceConnectionPoolOrMirror;
        protected readonly ICache ICache;
        protected readonly object ClientReference;
        public readonly bool InitialLoadFromDisk;
        public readonly string Sql;
        public readonly Int32 ReloadInterval;
        public readonly string Name;
        /// <summary>
        /// Limits the missing-row mail to one per instance.
        /// </summary>
        private bool GeneralInfoNoIDMailSent = false;

        protected readonly string GeneralInfoID;
        protected readonly string GeneralInfoTable;

        protected bool ForceReload = false;
        /// <summary>
        /// Non-null while a GeneralInfo scalar query is outstanding; StartGeneralInfoQuery will not
        /// start another one until a callback clears it.
        /// </summary>
        protected object SystemReferenceGeneralInfoQuery = null;
        /// <summary>
        /// Non-null while a reload timer is pending; every path that starts a timer or queues a
        /// reload cancels it first.
        /// </summary>
        protected object SystemReferenceReloadTimer = null;

        public readonly CacheStatistics Statistics;

        public readonly Tuple<string, string>[] TablesToCheck;

        public bool InitialLoadCompleted { get; protected set; }

        public bool IsPoolOrMirrorUp { get; private set; }

        public bool IsCancelled { get; set; }

        protected readonly string DependencyV1Name;
        protected readonly string DependencyV2Name;
        protected readonly string DependencyV2ConfigurationName;
        protected object SystemReferenceDependencyV1 = null;

        /// <summary>
        /// Both dictionaries exist only when tablesToCheck was supplied; otherwise they stay null.
        /// </summary>
        internal Dictionary<Tuple<string,string>, TableData> LastLoadTableData { get; private set; }
        internal Dictionary<Tuple<string,string>, TableData> NextLoadTableData { get; private set; }

        public CacheInstance(object SystemReferenceConnectionPoolOrMirror, ICache ICache, object ClientReference,
            string Name, string Sql, Int32 ReloadInterval, bool InitialLoadFromDisk, string GeneralInfoID, string GeneralInfoTable,
                string dependencyV1Name, object dependencyV2NameOrEnum, string dependencyV2ConfigurationName, IEnumerable<Tuple<string, string>> tablesToCheck)
        {
            this.SystemReferenceConnectionPoolOrMirror = SystemReferenceConnectionPoolOrMirror;
            this.ICache = ICache;
            this.ClientReference = ClientReference;
            this.Name = Name;
            this.Sql = Sql;
            this.ReloadInterval = ReloadInterval;
            this.GeneralInfoID = GeneralInfoID;
            this.GeneralInfoTable = GeneralInfoTable;
            this.InitialLoadFromDisk = InitialLoadFromDisk;
            this.IsCancelled = false;
            // The label is chosen in priority order: a non-empty table list gives "AutoReload",
            // then a missing GeneralInfoID gives the interval, for example 3600 as "3,600" in a
            // culture that uses commas for grouping; anything else gives "GeneralInfo (id)".
            Statistics = new CacheStatistics(this, Name, Sql,
                                             tablesToCheck != null && tablesToCheck.Count() > 0 ? @"AutoReload" : GeneralInfoID == null ? ReloadInterval.ToString(@"#,##") : String.Format(@"GeneralInfo ({0})", GeneralInfoID));

            DependencyV1Name = dependencyV1Name;

            if (tablesToCheck != null)
            {
                LastLoadTableData = new Dictionary<Tuple<string, string>, TableData>();
                NextLoadTableData = new Dictionary<Tuple<string, string>, TableData>();
                TablesToCheck = new Tuple<string, string>[tablesToCheck.Count()];
                for (int i = 0; i < tablesToCheck.Count(); i++)
                {
                    // Both parts of each entry are trimmed and upper-cased, so (" dbo ", "orders")
                    // is stored as ("DBO", "ORDERS").
                    TablesToCheck[i] = Tuple.Create(tablesToCheck.ElementAt(i).Item1.Trim().ToUpper(), tablesToCheck.ElementAt(i).Item2.Trim().ToUpper());
                }
            }

            // The V2 dependency name is the ToString of whatever was passed, so an enum value
            // contributes its member name.
            if (dependencyV2NameOrEnum != null)
            {
                DependencyV2Name = dependencyV2NameOrEnum.ToString();
                DependencyV2ConfigurationName = dependencyV2ConfigurationName;
            }
        }

        internal abstract void Cancel();
        public abstract void BeginReload();
        public abstract void ProcessData(IEnumerable<object[]> Data, bool EndOfData);
        public abstract void EndReload(bool Success, bool FromDisk, String Description);

        protected abstract Int32 GetRowCount();
        protected abstract Int32 GetCollectionCount();

        internal void Start()
        {
			using (CLogTrace.FwFunctionEntry(Activity.Cache, this))
			{
				cynotor.ng.dbsV2.connectionpool.AddInterface(SystemReferenceConnectionPoolOrMirror, this, null);

				if (!String.IsNullOrEmpty(DependencyV1Name))
				{
					cynotor.ng.dependency.Create(DependencyV1Name, null, out SystemReferenceDependencyV1);
				}

				if (!String.IsNullOrEmpty(DependencyV2Name))
				{
					cynotor.ng.dependencyV2.Created(DependencyV2Name, this, DependencyV2ConfigurationName ?? String.Empty);
				}

				// IsPoolOrMirrorUp is only set by the IConnectionPoolUp callback, so without a
				// disk load the first reload waits for that callback or for the timer.
				if (InitialLoadFromDisk || IsPoolOrMirrorUp)
				{
					QueueForReload(null, null);
				}
				else
				{
					StartReloadTimer(false, false);
				}

				if (TablesToCheck != null && TablesToCheck.Count() > 0)
				{
					// Only table-checked caches register here; for them StartReloadTimer is a
					// no-op.
					AutoReloadManager.Instance.RegisterForReload(SystemReferenceConnectionPoolOrMirror, this);
				}
			}
        }

        /// <summary>
        /// Computes the delay in seconds: the base is ReloadInterval, or 60 for GeneralInfo caches;
        /// a disk load or a forced reload gives 10, a failure gives half the base once an initial
        /// load has completed and 10 before that, and 0 becomes 10. Example: with ReloadInterval
        /// 300, a failed reload after the initial load waits 150 seconds, and a failed GeneralInfo
        /// check waits 30.
        /// </summary>
        protected void StartReloadTimer(bool Success, bool FromDisk)
        {
			if (TablesToCheck == null || TablesToCheck.Count() == 0)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Cache, this))
				{
					if (SystemReferenceReloadTimer != null)
					{
						cynotor.ng.timersv2.Cancel(SystemReferenceReloadTimer);
						SystemReferenceReloadTimer = null;
					}

					uint Timeout = (uint)(GeneralInfoID == null ? ReloadInterval : 60);
					if (FromDisk || ForceReload)
					{
						Timeout = 10;
					}
					else if (!Success)
					{
						Timeout = (uint)(InitialLoadCompleted ? Timeout / 2 : 10);
					}

					if (Timeout == 0)
					{
						Timeout = 10;
					}

					// The timer takes milliseconds, hence the factor of 1000; expiry arrives at
					// ITimers.Expired.
					cynotor.ng.timersv2.Start(Timeout * 1000, this, null, out SystemReferenceReloadTimer);
				}
			}
        }

        /// <summary>
        /// Table and TableData are passed only by the auto-reload path; other callers pass nulls,
        /// and the entry for a table is replaced by its newest data.
        /// </summary>
        internal void QueueForReload(Tuple<string, string> Table = null, TableData TableData = null)
        {
			using (CLogTrace.FwFunctionEntry(Activity.Cache, this))
			{
				this.ForceReload = false;

				if (SystemReferenceReloadTimer != null)
				{
					cynotor.ng.timersv2.Cancel(SystemReferenceReloadTimer);
					SystemReferenceReloadTimer = null;
				}

				if (this.TablesToCheck != null && Table != null && TableData != null)
				{
					this.NextLoadTableData[Table] = TableData;       // overwrite existing ones if needed
				}

				ReloadManager.Instance.StartReload(this);
			}
        }

        //Called when the 'Reload Every 10 Seconds' or 'ReloadEvery n Seconds' have exired...
        void ITimers.Expired(object SystemReference, object ClientReference)
        {
			using (CLogTrace.FwFunctionEntry(Activity.Cache, this))
			{
				// The timer has fired, so its reference is dropped before deciding what to do
				// next; there is nothing to cancel.
				SystemReferenceReloadTimer = null;

				// Interval caches and forced reloads reload directly; GeneralInfo caches first ask
				// whether the timestamp changed.
				if (this.GeneralInfoID == null || this.ForceReload)
				{
					QueueForReload(null, null);
					return;
				}
				StartGeneralInfoQuery();
			}
        }

        private void StartGeneralInfoQuery()
        {
			using (CLogTrace.FwFunctionEntry(Activity.Cache, this))
			{
				// When the pool is down or a query is still outstanding, the check is skipped and
				// retried at the failure interval.
				if (IsPoolOrMirrorUp && SystemReferenceGeneralInfoQuery == null)
				{
					ConnectionType connectionType = cynotor.ng.dbsV2.connectionpool.GetConnectionType(SystemReferenceConnectionPoolOrMirror);
					string sql = null;
					string parameterName = null;
					switch (connectionType)
					{
						case ConnectionType.DB2:
						case ConnectionType.SQLClient:
						case ConnectionType.PostgreSQL:
							//Default to DB2 and SQLClient syntax
							sql = String.Format(@"SELECT timestamp FROM {0} WHERE id = @id", GeneralInfoTable);
							parameterName = @"id";
							break;
						// ODBC uses a positional parameter, so the binding below gets a null name.
						case ConnectionType.ODBC:
							//ODBC Connections only support ? Syntax
							sql = String.Format(@"SELECT timestamp FROM {0} WHERE id = ?", GeneralInfoTable);
							parameterName = null;
							break;
						// Oracle and unknown types leave sql null, which the next block reports as
						// an unknown database type.
						case ConnectionType.ORACLE:
						default:
							break;
					}
					
					StatusMessage sm = new StatusMessage(StatusInterfaceData.EErrorType.eError, StatusInterfaceData.EError.eErrorDatabaseTypeUnknown);
					sm.AddKeyField(StatusInterfaceData.EField.eFieldCacheName, Name);
					if (sql == null)
					{
						sm.AddField(StatusInterfaceData.EField.eFieldDescription, @"Could not execute GeneralInfo query for this cache because the database connection type is unknown.");
						cynotor.ng.fcr.Send(sm);
						StartReloadTimer(false, false);
						return;
					}
					// The same keyed status is sent with eOk when a query can be built, so a cache
					// that had reported an unknown type reports success under the same cache name.
					sm.ErrorType = StatusInterfaceData.EErrorType.eOk;
					cynotor.ng.fcr.Send(sm);

					// The result comes back through IQueryScalarData or IQueryScalarError, both of
					// which clear SystemReferenceGeneralInfoQuery.
					cynotor.ng.dbsV2.query.StartScalar(SystemReferenceConnectionPoolOrMirror, this, null,
						out SystemReferenceGeneralInfoQuery, sql, new ParameterBinding[1] { new ParameterBinding(DbType.String, GeneralInfoID, parameterName) }, true);
				}
				else
				{
					StartReloadTimer(false, false);
				}
			}
        }

        void IConnectionPool.IConnectionPoolUp(object SystemReferenceConnectionPool, object ClientReferenceConnectionPool)
        {
			using (CLogTrace.FwFunctionEntry(Activity.Cache, this))
			{
				IsPoolOrMirrorUp = true;
				// A reload is queued when the pool comes up only if no initial load has completed;
				// later ups just set the flag.
				if (!InitialLoadCompleted)
				{
					QueueForReload(null, null);
				}
			}
        }

        void IConnectionPool.IConnectionPoolDown(object SystemReferenceConnectionPool, object ClientReferenceConnectionPool)
        {
			using (CLogTrace.FwFunctionEntry(Activity.Cache, this))
			{
				// Pending timers are left running; GeneralInfo checks that fire while the pool is
				// down simply reschedule.
				IsPoolOrMirrorUp = false;
			}
        }

		void IQueryScalar<object>.IQueryScalarError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, this))
			{
				SystemReferenceGeneralInfoQuery = null;
				cynotor.ng.logtrace.FwTrace(Activity.Cache, @"GeneralInfo query failed for cache {1}: {0}", description, Name);
				// Retries at the failure interval: 30 seconds after a completed initial load, 10
				// seconds before it.
				StartReloadTimer(false, false);
            }
		}

		void IQueryScalar<object>.IQueryScalarData(object systemReferenceQuery, object clientReferenceQuery, object data)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, this))
			{
				SystemReferenceGeneralInfoQuery = null;
				// Any result that is not a DateTime, including a null one, is handled like a
				// missing row.
				DateTime? GeneralInfoTS = data as DateTime?;
				if (GeneralInfoTS != null)
				{
					// The comparison uses >=, so a timestamp equal to LastReload still triggers a
					// reload.
					if (GeneralInfoTS.Value >= Statistics.LastReload)
					{
						cynotor.ng.logtrace.FwTrace(Activity.Cache, @"GeneralInfo changed. Start reload.");
						QueueForReload(null, null);
						return;
					}
					else
					{
						cynotor.ng.logtrace.FwTrace(Activity.Cache, @"No change in GeneralInfo. Check again in 1 minute.");
						// Passing Success as true keeps the regular 60-second GeneralInfo
						// interval.
						StartReloadTimer(true, false);
					}
				}
				else
				{
					// When the ID row is missing, polling continues at the failure interval; the
					// mail is sent only once per instance.
					if (!GeneralInfoNoIDMailSent)
					{
						cynotor.ng.guard.SendMailToProgrammer(@"ID '{0}' was not found in STATUSER.GENERALINFO for cache {1}", GeneralInfoID, Name);
						GeneralInfoNoIDMailSent = true;
					}
					StartReloadTimer(false, false);
				}
			}
		}
	}
}
