/*
 * Holds the process-wide cache registry: one shared instance checks each Start request, builds a
 * typed CacheInstance, starts it and adds it to a list that is used for duplicate-name checks,
 * cancellation and statistics. Callers get the instance back as an opaque object reference and
 * pass it in again to register dictionaries or interval trees, force reloads, read values or
 * cancel; each of these calls checks the reference's runtime type first. Init must run before any
 * other use: it starts the disposal and reload managers, sets CacheFileLocation, and only then
 * lets the reload manager process work. Exit cancels the location subscription and stops the
 * reload manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.Synchronization1;
using Cynotor.Ng.ConfigurationV2;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.Cache.Private
{
	/// <summary>
	/// Configuration binding for the location of the cache directory, filled from the "location"
	/// name-value entry.
	/// </summary>
	class CacheFileLocationBinding
	{
		[ConfigNameValue("location")]
		public string Location { get; private set; }

		public CacheFileLocationBinding()
		{ }
	}

	/// <summary>
	/// Implements the Cache interface explicitly, so its members can only be reached through a
	/// Cache reference, and receives configuration callbacks for the cache directory location.
	/// </summary>
	public class CacheImplementation: Cache, ISubScribe<CacheFileLocationBinding>
	{
		/// <summary>
		/// The only instance, because the constructor is private; all registered caches live in its
		/// Caches list.
		/// </summary>
		static internal readonly CacheImplementation Instance = new CacheImplementation();

		// privates
		private object _SystemRefRegistration = null;

		// internals
		internal string CacheFileLocation { get; private set; }

		/// <summary>
		/// Registered, not-yet-cancelled instances; Start adds to it, Cancel removes from it, and
		/// it drives the name-uniqueness check and GetStatistics.
		/// </summary>
		private readonly List<CacheInstance> Caches = new List<CacheInstance>();

		private CacheImplementation()
		{ }

		/// <summary>
		/// Always returns true; failures in the started managers or in the subscription surface as
		/// exceptions instead.
		/// </summary>
		internal bool Init()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache))
			{
				GarbageDisposal.Instance.Start();

                // Default location under the process's current directory; Deleted falls back to
                // the same path.
                CacheFileLocation = System.IO.Path.Combine(Environment.CurrentDirectory, @"Caches");
				ReloadManager.Instance.Start();

				if (cynotor.InitParameters.ConnectToManagementService)
				{
					lock (cynotor.ng.synchronization)
					{
						// register for changes of the location for the Caches directory
						IEnumerable<CacheFileLocationBinding> bindings;
						// Subscribes and reads the current bindings in one call under the shared
						// lock, so changes arriving through the callbacks below are applied on top
						// of the value read here.
						cynotor.ng.configurationV2.subscribe.Start<CacheFileLocationBinding>(this, null, out _SystemRefRegistration, out bindings, 
							EConfigLocation.MACHINE_SYSTEM, @"database\cachefilelocation");

						// When several bindings are returned, the last one enumerated decides the
						// location.
						foreach (CacheFileLocationBinding binding in bindings)
						{
							CacheFileLocation = binding.Location;
						}
					}
				}
				// Processing starts only after CacheFileLocation has its initial value, including
				// the value from configuration.
				ReloadManager.Instance.StartProcessing();
				return true;
			}
		}

        /// <summary>
        /// Cancels the subscription only under the same condition Init used to create it, then
        /// stops the reload manager while still holding the shared lock.
        /// </summary>
        internal void Exit()
        {
			lock (cynotor.ng.synchronization)
			{
				if (cynotor.InitParameters.ConnectToManagementService)
				{
					cynotor.ng.configurationV2.subscribe.Cancel(ref this._SystemRefRegistration);
				}
				ReloadManager.Instance.Stop();
            }
        }

        #region Cache
		/// <summary>
		/// Interval-based variant: the cache reloads on a timer of reloadInterval seconds, with no
		/// GeneralInfo row and no tables to check.
		/// </summary>
		void Cache.Start<TValue>(object systemReferenceConnectionPoolOrMirror, ICache interfaceCache, object clientReferenceCache, out object systemReferenceCache, 
                                string name, string sql, Int32 reloadInterval, bool initialLoadFromDisk, Converter<object[], TValue> unlockedRowToObject, string dependencyV1Name, object dependencyV2NameOrEnum, string dependencyV2ConfigurationName)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache))
			{
				if (!(systemReferenceConnectionPoolOrMirror is ConnectionPool.Private.IConnectionPoolInstance))
				{
					throw new ArgumentException(@"systemReferenceConnectionPoolOrMirror is not a valid ConnectionPool reference", @"systemReferenceConnectionPoolOrMirror");
				}

				if (String.IsNullOrWhiteSpace(sql))
				{
					throw new ArgumentNullException(@"sql");
				}

				// Zero is accepted and other values below 60 are rejected, so 30 throws and 60
				// passes; with 0 the reload timer in CacheInstance falls back to 10 seconds.
				if (reloadInterval < 60 && reloadInterval != 0)
				{
					throw new ArgumentException(@"reloadInterval must be at least 60 seconds", @"reloadInterval");
				}

				if (unlockedRowToObject == null)
				{
					throw new ArgumentNullException(@"unlockedRowToObject");
				}

				// Names are compared without regard to case, so "Rates" and "RATES" collide; a
				// second null name also collides because comparing two nulls yields 0.
				if (Caches.Where(c => String.Compare(c.Name, name, true) == 0).Count() > 0)
				{
					throw new ArgumentException(@"name should be unique", @"name");
				}

				CacheInstance<TValue> cacheI = new CacheInstance<TValue>(systemReferenceConnectionPoolOrMirror, interfaceCache, clientReferenceCache,
					name, sql, reloadInterval, initialLoadFromDisk, null, unlockedRowToObject, null, dependencyV1Name, dependencyV2NameOrEnum, dependencyV2ConfigurationName,
					null);

				// Start runs before the instance is added to Caches, so if Start throws, the cache
				// is never registered and no reference is returned.
				cacheI.Start();

				systemReferenceCache = cacheI;
				Caches.Add(cacheI);
			}
		}

		/// <summary>
		/// GeneralInfo variant: instead of reloading blindly, the instance polls a timestamp row
		/// identified by generalInfoID in generalInfoTable and reloads only when it has changed.
		/// </summary>
		void Cache.Start<TValue>(object systemReferenceConnectionPoolOrMirror, ICache interfaceCache, object clientReferenceCache,
			out object systemReferenceCache, string name, string sql, string generalInfoID, bool initialLoadFromDisk,	Converter<object[], TValue> unlockedRowToObject,
			string generalInfoTable, string dependencyV1Name, object dependencyV2NameOrEnum, string dependencyV2ConfigurationName)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache))
			{
				if (!(systemReferenceConnectionPoolOrMirror is ConnectionPool.Private.IConnectionPoolInstance))
				{
					throw new ArgumentException(@"systemReferenceConnectionPoolOrMirror is not a valid ConnectionPool reference", @"systemReferenceConnectionPoolOrMirror");
				}

				if (String.IsNullOrWhiteSpace(sql))
				{
					throw new ArgumentNullException(@"sql");
				}

				if (String.IsNullOrEmpty(generalInfoID))
				{
					throw new ArgumentException(@"generalInfoID cannot be null or empty", @"generalInfoID");
				}

				if (String.IsNullOrEmpty(generalInfoTable))
				{
					throw new ArgumentException(@"generalInfoTable cannot be null or empty", @"generalInfoTable");
				}

				if (unlockedRowToObject == null)
				{
					throw new ArgumentNullException(@"unlockedRowToObject");
				}

				if (Caches.Where(c => String.Compare(c.Name, name, true) == 0).Count() > 0)
				{
					throw new ArgumentException(@"name should be unique", @"name");
				}

				// The interval is fixed at 3600 here, but CacheInstance uses a 60-second polling
				// interval whenever a GeneralInfoID is set, so this value only shows up in the
				// constructor's inputs.
				CacheInstance<TValue> cacheI = new CacheInstance<TValue>(systemReferenceConnectionPoolOrMirror, interfaceCache, clientReferenceCache,
					name, sql, 3600, initialLoadFromDisk, generalInfoID, unlockedRowToObject, generalInfoTable, dependencyV1Name, dependencyV2NameOrEnum, dependencyV2ConfigurationName,
					null);

				cacheI.Start();

				systemReferenceCache = cacheI;
				Caches.Add(cacheI);
			}
		}

		/// <summary>
		/// Table-checked variant: reloads are driven by AutoReloadManager for the given tables
		/// rather than by a timer.
		/// </summary>
		void Cache.Start<TValue>(object systemReferenceConnectionPoolOrMirror, ICache interfaceCache, object clientReferenceCache,
			out object systemReferenceCache, string name, string sql, IEnumerable<Tuple<string, string>> tablesToCheck, bool initialLoadFromDisk, 
			Converter<object[], TValue> unlockedRowToObject, string dependencyV1Name, object dependencyV2NameOrEnum, string dependencyV2ConfigurationName)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache))
			{
				if (!(systemReferenceConnectionPoolOrMirror is ConnectionPool.Private.IConnectionPoolInstance))
				{
					throw new ArgumentException(@"systemReferenceConnectionPoolOrMirror is not a valid ConnectionPool reference", @"systemReferenceConnectionPoolOrMirror");
				}

				if (String.IsNullOrWhiteSpace(sql))
				{
					throw new ArgumentNullException(@"sql");
				}

				// An empty sequence is rejected because CacheInstance registers with
				// AutoReloadManager only when there is at least one table, so an empty list would
				// leave the cache with no reload trigger.
				if (tablesToCheck == null || tablesToCheck.Count() == 0)
				{
					throw new ArgumentException(@"tablesToCheck cannot be null or empty", @"tablesToCheck");
				}

				if (unlockedRowToObject == null)
				{
					throw new ArgumentNullException(@"unlockedRowToObject");
				}

				if (Caches.Where(c => String.Compare(c.Name, name, true) == 0).Count() > 0)
				{
					throw new ArgumentException(@"name should be unique", @"name");
				}

                // The 3600 interval is unused for reload timing here, because StartReloadTimer
                // does nothing when tables to check are present.
                CacheInstance<TValue> cacheI = new CacheInstance<TValue>(systemReferenceConnectionPoolOrMirror, interfaceCache, clientReferenceCache,
					name, sql, 3600, initialLoadFromDisk, null, unlockedRowToObject, null, dependencyV1Name, dependencyV2NameOrEnum, dependencyV2ConfigurationName, tablesToCheck);

				cacheI.Start();

				systemReferenceCache = cacheI;
				Caches.Add(cacheI);
			}
		}
		
		/// <summary>
		/// Registers a keyed view on an existing cache; the returned systemReferenceCollection is
		/// what GetDictionary expects later.
		/// </summary>
		void Cache.RegisterDictionary<TKey,TValue>(object systemReferenceCache, ICache interfaceCache, 
				object clientReferenceCollection, out object systemReferenceCollection, Converter<TValue, TKey> unlockedValueToKey,
                string dependencyV1Name, object dependencyV2NameOrEnum, string dependencyV2ConfigurationName)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache))
			{
				// The cache must have been started with the same TValue; a reference from a cache
				// of another value type fails this check and throws.
				if (!(systemReferenceCache is CacheInstance<TValue>))
				{
					throw new ArgumentException(@"systemReferenceCache is not a valid Cache reference", @"systemReferenceCache");
				}

				((CacheInstance<TValue>)systemReferenceCache).RegisterDictionary<TKey>(interfaceCache, clientReferenceCollection, 
						out systemReferenceCollection, unlockedValueToKey, dependencyV1Name, dependencyV2NameOrEnum, dependencyV2ConfigurationName);
			}
		}

		/// <summary>
		/// Same as RegisterDictionary, but each value is mapped to a Range so the collection can be
		/// read back through GetIntervalTree.
		/// </summary>
		void Cache.RegisterIntervalTree<TValue>(object systemReferenceCache, ICache interfaceCache, 
				object clientReferenceCollection, out object systemReferenceCollection, Converter<TValue, Range<TValue>> unlockedValueToRange,
                string dependencyV1Name, object dependencyV2NameOrEnum, string dependencyV2ConfigurationName)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache))
			{
				if (!(systemReferenceCache is CacheInstance<TValue>))
				{
					throw new ArgumentException(@"systemReferenceCache is not a valid Cache reference", @"systemReferenceCache");
				}

				((CacheInstance<TValue>)systemReferenceCache).RegisterIntervalTree(interfaceCache, clientReferenceCollection, 
						out systemReferenceCollection, unlockedValueToRange, dependencyV1Name, dependencyV2NameOrEnum, dependencyV2ConfigurationName);
			}
		}

		/// <summary>
		/// Queues an immediate reload, which also cancels any pending reload timer; the untyped
		/// base-class check accepts a cache of any value type.
		/// </summary>
		void Cache.ForceReload(object systemReferenceCache)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache))
			{
				if (!(systemReferenceCache is CacheInstance))
				{
					throw new ArgumentException(@"systemReferenceCache is not a valid Cache reference", @"systemReferenceCache");
				}

				((CacheInstance)systemReferenceCache).QueueForReload(null, null);
			}
		}

		/// <summary>
		/// A reference that is not in Caches, for example one already cancelled, is ignored without
		/// error, so calling Cancel twice is harmless.
		/// </summary>
		void Cache.Cancel(object systemReferenceCache)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache))
			{
				if (!(systemReferenceCache is CacheInstance))
				{
					throw new ArgumentException(@"systemReferenceCache is not a valid Cache reference", @"systemReferenceCache");
				}

				if (Caches.Contains(systemReferenceCache))
				{
					CacheInstance cacheI = systemReferenceCache as CacheInstance;
					cacheI.Cancel();
					Caches.Remove(cacheI);
				}
			}
		}

		/// <summary>
		/// Clears the caller's variable after cancelling so the stale reference cannot be reused.
		/// </summary>
		void Cache.Cancel(ref object systemReferenceCache)
		{
            ((Cache)this).Cancel(systemReferenceCache);
            systemReferenceCache = null;
		}

		/// <summary>
		/// Unlike the registration methods, these read accessors open no trace scope; they only
		/// check the reference type and whether the cache has been cancelled.
		/// </summary>
		IEnumerable<TValue> Cache.GetIEnumerable<TValue>(object systemReferenceCache)
		{
			if (!(systemReferenceCache is CacheInstance<TValue>))
			{
				throw new ArgumentException(@"systemReferenceCache is not a valid Cache reference", @"systemReferenceCache");
			}

			if (((CacheInstance<TValue>)systemReferenceCache).IsCancelled)
			{
				throw new ArgumentException(@"systemReferenceCache refers to a Cache that has been cancelled");
			}

			return ((CacheInstance<TValue>)systemReferenceCache).Values;
		}

		/// <summary>
		/// Expects the reference returned by RegisterDictionary, not the cache reference itself.
		/// </summary>
		Dictionary<TKey, TValue> Cache.GetDictionary<TKey, TValue>(object systemReferenceCollection)
		{
			if (!(systemReferenceCollection is DictionaryQuery<TKey, TValue>))
			{
				throw new ArgumentException(@"systemReferenceCollection is not a valid Cache Dictionary reference", @"systemReferenceCollection");
			}

			if (((DictionaryQuery<TKey, TValue>)systemReferenceCollection).IsCancelled)
			{
				throw new ArgumentException(@"systemReferenceCollection refers to a Dictionary belonging to a Cache that has been cancelled");
			}

			return ((DictionaryQuery<TKey, TValue>)systemReferenceCollection).Values;
		}

		/// <summary>
		/// Expects the reference returned by RegisterIntervalTree; a dictionary reference or a
		/// cache reference fails the type check.
		/// </summary>
		IntervalTree<TValue> Cache.GetIntervalTree<TValue>(object systemReferenceCollection)
		{
			if (!(systemReferenceCollection is IntervalTreeQuery<TValue>))
			{
				throw new ArgumentException(@"systemReferenceCollection is not a valid Cache Dictionary reference", @"systemReferenceCollection");
			}

			if (((IntervalTreeQuery<TValue>)systemReferenceCollection).IsCancelled)
			{
				throw new ArgumentException(@"systemReferenceCollection refers to an IntervalTree belonging to a Cache that has been cancelled");
			}

			return ((IntervalTreeQuery<TValue>)systemReferenceCollection).Values;
		}

		/// <summary>
		/// The list is new on each call, but its items are the instances' own Statistics objects,
		/// so a caller sees later updates to RowCount, CollectionCount and LastReload.
		/// </summary>
		IEnumerable<CacheStatistics> Cache.GetStatistics()
		{
			var List = new List<CacheStatistics>(Caches.Count);
			foreach (CacheInstance ci in Caches)
			{
				List.Add(ci.Statistics);
			}

			return List;
		}
		#endregion Cache

		#region ISubScribeV2.CacheFileLocationBinding
		/// <summary>
		/// A binding that appears after Init takes effect immediately for later uses of
		/// CacheFileLocation.
		/// </summary>
		void ISubScribe<CacheFileLocationBinding>.ISubScribe_New(object systemReferenceSubScribe, object clientReference,
			EConfigLocation location, string key, CacheFileLocationBinding newConfig)
		{
            using (CLogTrace.FwFunctionEntry(Activity.Cache))
            {
			    CacheFileLocation = newConfig.Location;
				cynotor.ng.logtrace.FwTrace(Activity.Cache, @"Set CacheFileLocation to: {0}", CacheFileLocation);
            }
		}

		void ISubScribe<CacheFileLocationBinding>.ISubScribe_Changed(object systemReferenceSubScribe, 
			object clientReference, EConfigLocation location, string key, CacheFileLocationBinding oldConfig,
			CacheFileLocationBinding newConfig)
		{
            using (CLogTrace.FwFunctionEntry(Activity.Cache))
            { 
			    CacheFileLocation = newConfig.Location;
				cynotor.ng.logtrace.FwTrace(Activity.Cache, @"Set CacheFileLocation to: {0}", CacheFileLocation);
            }
		}

		void ISubScribe<CacheFileLocationBinding>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference,
			EConfigLocation location, string key, CacheFileLocationBinding deletedConfig)
		{
            using (CLogTrace.FwFunctionEntry(Activity.Cache))
            { 
                    // Removing the configured location restores the same default path that Init
                    // sets.
                    CacheFileLocation = System.IO.Path.Combine(Environment.CurrentDirectory, @"Caches");
				cynotor.ng.logtrace.FwTrace(Activity.Cache, @"Set CacheFileLocation to: {0}", CacheFileLocation);
            }
		}
		#endregion ISubScribeV2.CacheFileLocationBinding
	}
}
