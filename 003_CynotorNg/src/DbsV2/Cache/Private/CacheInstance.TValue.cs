/*
 * Holds a typed cache whose rows are converted by a caller-supplied converter into a value list,
 * plus secondary dictionary or interval-tree collections built from the same rows. A reload must
 * run in order: BeginReload prepares fresh buffers, ProcessData feeds row batches and builds the
 * remaining collections at end of data, and EndReload swaps everything in on success. Until that
 * swap, readers keep the previous list and collections. A query whose build fails reverts alone
 * and reports the failure without stopping the load. Query<TValue> holds the callback and
 * dependency signalling shared by both collection kinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.DbsV2.ConnectionPool.Private;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.TimersV2;



namespace Cynotor.Ng.DbsV2.Cache.Private
{
	// ***********************************************************************
	internal sealed class CacheInstance<TValue> : CacheInstance
	{
		/// <summary>
		/// Only the converter is kept here; all other settings go to the base CacheInstance.
		/// </summary>
		public CacheInstance(object systemReferenceConnectionPoolOrMirror, ICache ICache, object ClientReference, string Name, string Sql, int ReloadInterval, bool InitialLoadFromDisk, string GeneralInfoID, Converter<object[], TValue> RowToObject, string GeneralInfoTable, string dependencyV1Name, object dependencyV2NameOrEnum, string dependencyV2ConfigurationName, IEnumerable<Tuple<string, string>> tablesToCheck)
			: base(systemReferenceConnectionPoolOrMirror, ICache, ClientReference, Name, Sql, ReloadInterval, InitialLoadFromDisk, GeneralInfoID, GeneralInfoTable, dependencyV1Name, dependencyV2NameOrEnum, dependencyV2ConfigurationName, tablesToCheck)
		{
			this.RowToObject = RowToObject;
		}

		/// <summary>
		/// Secondary collections registered on this cache; each one is rebuilt during every reload.
		/// </summary>
		private readonly List<Query<TValue>> Queries = new List<Query<TValue>>();

		private readonly Converter<object[], TValue> RowToObject;
		/// <summary>
		/// The list being served. It is null until the first successful EndReload, so Values
		/// returns null before then.
		/// </summary>
		private List<TValue> CachedValues = null;
		/// <summary>
		/// Filled between BeginReload and a successful EndReload. ProcessData adds to it without a
		/// null check, so BeginReload must run first.
		/// </summary>
		private List<TValue> LoadingValues = null;
		/// <summary>
		/// Queries that returned true from StartNewCollection and have not failed during this load.
		/// </summary>
		private List<Query<TValue>> QueriesToFillIncrementally = null;


		// =======================================================================
		// Access to cache contents
		// =======================================================================
		public IEnumerable<TValue> Values { get { return this.CachedValues; } }

		// =======================================================================
		internal override void Cancel()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, this))
			{
				// Marks the cache and every query cancelled first, then releases the timer,
				// general-info query and dependency, detaches from pool events and leaves both
				// reload managers.
				this.IsCancelled = true;

				foreach (var query in Queries)
					query.IsCancelled = true;

				if (this.SystemReferenceReloadTimer != null)
					cynotor.ng.timersv2.Cancel(ref this.SystemReferenceReloadTimer);

				if (this.SystemReferenceGeneralInfoQuery != null)
					cynotor.ng.dbsV2.query.Cancel(ref this.SystemReferenceGeneralInfoQuery);

				if (this.SystemReferenceDependencyV1 != null)
					cynotor.ng.dependency.Cancel(ref this.SystemReferenceDependencyV1);

				cynotor.ng.dbsV2.connectionpool.RemoveInterface(this.SystemReferenceConnectionPoolOrMirror, this);

				ReloadManager.Instance.StopReload(this);

				// Auto-reload unregistration is attempted only when the cache has at least one
				// table to check.
				if (this.TablesToCheck is object && this.TablesToCheck.Length > 0)
					AutoReloadManager.Instance.UnregisterForReload(this.SystemReferenceConnectionPoolOrMirror, this);
			}
		}

		// =======================================================================
		protected override int GetRowCount()
		{
			// Returns 0 while no load has finished.
			return this.CachedValues is object ? this.CachedValues.Count : 0;
		}

		protected override int GetCollectionCount()
		{
			return Queries.Count;
		}

		// =======================================================================
		public override void BeginReload()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, this))
			{
				// Fresh buffers on every reload, so partial rows from an earlier failed attempt
				// are dropped here.
				LoadingValues = new List<TValue>();
				QueriesToFillIncrementally = new List<Query<TValue>>();

				foreach (var query in Queries)
				{
					// Dictionary queries return true and are filled as rows arrive. Interval-tree
					// queries return false and are built at end of data from the full list.
					if (query.StartNewCollection())
						QueriesToFillIncrementally.Add(query);
				}
			}
		}

		// =======================================================================
		public override void EndReload(bool Success, bool FromDisk, string Description)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, this))
			{
				if (Success)
				{
					// Each query switches only if it still holds a prepared collection. Queries
					// that failed keep their old one and are not signalled as loaded.
					foreach (var query in Queries)
						query.SwitchToNewCollection();

					this.CachedValues = LoadingValues;
					this.LoadingValues = null;
					this.QueriesToFillIncrementally = null;

					Statistics.LastReload = DateTime.Now;
					this.Statistics.RowCount = GetRowCount();
					this.Statistics.CollectionCount = GetCollectionCount();
					// Once this is set, ProcessData stops updating RowCount during later reloads,
					// so statistics keep showing the count of the list being served.
					this.InitialLoadCompleted = true;

					cynotor.ng.logtrace.FwTrace(Activity.Cache, "Loaded {0} new rows for Cache: {1}", Statistics.RowCount, Name);

					if (ICache is object)
						ICache.ICacheLoaded(this, ClientReference);

					if (this.SystemReferenceDependencyV1 is object)
						cynotor.ng.dependency.Up(this.SystemReferenceDependencyV1);

					if (!string.IsNullOrEmpty(DependencyV2Name))
						cynotor.ng.dependencyV2.SignalUp(DependencyV2Name);
				}
				else
				{
					// On failure CachedValues is left as it was, so readers keep the previous
					// contents.
					cynotor.ng.logtrace.FwTrace(Activity.Cache, "Faild to load Cache {0}: {1}", Name, Description);

					if (ICache is object)
						ICache.ICacheLoadFailed(this, ClientReference, Description);
				}

				// start reload timer
				if (this.ReloadInterval > 0 || !Success || FromDisk || this.GeneralInfoID is object)
				{
					// A disk load with a general-info ID sets ForceReload before the timer is
					// started.
					if (FromDisk && this.GeneralInfoID is object)
						this.ForceReload = true;

					this.StartReloadTimer(Success, FromDisk);
				}
			}
		}

		// =======================================================================
		public override void ProcessData(IEnumerable<object[]> Data, bool EndOfData)
		{
			// Failed queries are collected here and removed after the inner loop, because removing
			// from QueriesToFillIncrementally while enumerating it would throw.
			var QueriesToBeRemoved = new List<Query<TValue>>();

			foreach (var row in Data)
			{
				TValue Value = RowToObject(row);

				// A converter result of null drops the row from the list and from every
				// collection.
				if (Value is object)
				{
					LoadingValues.Add(Value);

					foreach (var query in QueriesToFillIncrementally)
					{
						try
						{
							// Example: a dictionary query that receives a second row with an
							// existing key throws from Dictionary.Add. That query reverts, reports
							// ICacheLoadFailed and gets no further rows in this load, while the
							// other queries continue.
							query.AddToNewCollection(Value);
						}
						catch (Exception ex)
						{
							// The revert and its failure callback run under the shared
							// synchronization lock.
							lock (cynotor.ng.synchronization)
							{
								using (CLogTrace.FwFunctionEntry(Activity.Cache, this))
									query.RevertToOldCollection(ex.GetBaseException().Message);
							}

							QueriesToBeRemoved.Add(query);
						}
					}

					lock (cynotor.ng.synchronization)
					{
						// loaded rows are not present even if data is loaded from disk
						if (!InitialLoadCompleted)
							Statistics.RowCount = LoadingValues.Count;

						// Statistics and the incremental list are updated under the same shared
						// lock used for reverts.
						if (QueriesToBeRemoved.Count > 0)
						{
							foreach (var query in QueriesToBeRemoved)
								QueriesToFillIncrementally.Remove(query);

							QueriesToBeRemoved.Clear();
						}
					}
				}
			}

			if (EndOfData)
			{
				// Every query outside the incremental list receives the full LoadingValues. For
				// dictionary queries this call does nothing, so in effect it builds the interval
				// trees. A build failure reverts only that query.
				foreach (var query in Queries.Except(QueriesToFillIncrementally))
				{
					try
					{
						query.CreateNewCollection(LoadingValues);
					}
					catch (Exception ex)
					{
						lock (cynotor.ng.synchronization)
						{
							using (CLogTrace.FwFunctionEntry(Activity.Cache, this))
								query.RevertToOldCollection(ex.GetBaseException().Message);
						}
					}
				}
			}
		}


		// =======================================================================
		public void RegisterDictionary<TKey>(ICache ICache, object clientReferenceCollection, out object SystemReferenceCollection, Converter<TValue, TKey> unlockedValueToKey, string dependencyV1Name, object dependencyV2NameOrEnum, string dependencyV2ConfigurationName)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, this))
			{
				// The new query is reloaded through QueueForReload; until that reload succeeds,
				// its Values is null.
				var query = new DictionaryQuery<TKey, TValue>(this, ICache, clientReferenceCollection, unlockedValueToKey, dependencyV1Name, dependencyV2NameOrEnum, dependencyV2ConfigurationName);

				Queries.Add(query);
				// The query object itself is handed back as the collection's system reference.
				SystemReferenceCollection = query;

				// reload it
				this.QueueForReload();
			}
		}


		// =======================================================================
		public void RegisterIntervalTree(ICache interfaceCache, object clientReferenceCollection, out object systemReferenceCollection, Converter<TValue, Range<TValue>> unlockedValueToRange, string dependencyV1Name, object dependencyV2NameOrEnum, string dependencyV2ConfigurationName)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, this))
			{
				// Each value is mapped to a Range when the tree is built at end of data. As with
				// dictionaries, a reload is queued so the new tree gets filled.
				var query = new IntervalTreeQuery<TValue>(this, interfaceCache, clientReferenceCollection, unlockedValueToRange, dependencyV1Name, dependencyV2NameOrEnum, dependencyV2ConfigurationName);

				Queries.Add(query);
				systemReferenceCollection = query;

				// reload it
				this.QueueForReload();
			}
		}
	}

	// ***********************************************************************
	// Results are stored in a dictionary
	// ***********************************************************************
	internal class DictionaryQuery<TKey, TValue> : Query<TValue>
	{
		/// <summary>
		/// Key extractor applied to each row value; values whose key is null are skipped.
		/// </summary>
		private readonly Converter<TValue, TKey> ValueToKey;
		private Dictionary<TKey, TValue> ActiveValues = null;
		private Dictionary<TKey, TValue> PreparingValues = null;

		// =======================================================================
		public DictionaryQuery(CacheInstance<TValue> Cache, ICache ICache, object ClientReference, Converter<TValue, TKey> ValueToKey, string dependencyV1Name, object dependencyV2NameOrEnum, string dependencyV2ConfigurationName)
			: base(Cache, ICache, ClientReference, dependencyV1Name, dependencyV2NameOrEnum, dependencyV2ConfigurationName)
		{
			this.ValueToKey = ValueToKey;
		}

		/// <summary>
		/// Null until the first successful switch; after that it is replaced as a whole at each
		/// reload.
		/// </summary>
		public Dictionary<TKey, TValue> Values { get { return this.ActiveValues; } }

		// =======================================================================
		public override void AddToNewCollection(TValue Value)
		{
			lock (this)
			{
				// PreparingValues is null after a revert or a switch, so any rows arriving then
				// are ignored.
				if (PreparingValues is object)
				{
					var Key = ValueToKey(Value);

					// A duplicate non-null key makes Dictionary.Add throw ArgumentException, which
					// ProcessData catches to revert this query.
					if (Key is object)
						PreparingValues.Add(Key, Value);
				}
			}
		}

		// =======================================================================
		public override bool StartNewCollection()
		{
			lock (this)
			{
				// Returning true puts this query on the row-by-row list for the current load.
				PreparingValues = new Dictionary<TKey, TValue>();
				return true;
			}
		}

		// =======================================================================
		protected override bool switchToNewCollection()
		{
			lock (this)
			{
				// Returns false when nothing was prepared (for example after a revert), which
				// suppresses the loaded callbacks in SwitchToNewCollection.
				if (PreparingValues is object)
				{
					this.ActiveValues = this.PreparingValues;
					this.PreparingValues = null;
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		// =======================================================================
		protected override void revertToOldCollection()
		{
			lock (this)
			{
				PreparingValues = null;
			}
		}

		// =======================================================================
		public override void CreateNewCollection(IEnumerable<TValue> Values)
		{
			// do nothing, collection is filled one by one when now rows are loaded
		}
	}

	// ***********************************************************************
	public class GarbageDisposal : ITimers
	{
		public static readonly GarbageDisposal Instance = new GarbageDisposal();
		// =======================================================================
		private GarbageDisposal()
		{
		}

		// =======================================================================
		public void Start()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, null))
			{
			}
		}

		// =======================================================================
		public void AddGarbage(System.Collections.ICollection Garbage)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, null))
			{
			}
		}

		// =======================================================================
		private void StartTimer()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, null))
			{
			}
		}

		// =======================================================================
		void ITimers.Expired(object systemReference, object clientReference)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, null))
			{
			}
		}
	}

	// ***********************************************************************
	// Results are stored in an IntervalTree
	// ***********************************************************************
	internal class IntervalTreeQuery<TValue> : Query<TValue>
	{
		/// <summary>
		/// Active tree served to readers and the tree built during a reload; ActiveValues is null
		/// until the first successful switch.
		/// </summary>
		private IntervalTree<TValue> ActiveValues = null;
		private IntervalTree<TValue> PreparingValues = null;
		private readonly Converter<TValue, Range<TValue>> ValueToRange;

		public IntervalTree<TValue> Values { get { return this.ActiveValues; } }

		// =======================================================================
		public IntervalTreeQuery(CacheInstance<TValue> Cache, ICache ICache, object ClientReference, Converter<TValue, Range<TValue>> ValueToRange, string dependencyV1Name, object dependencyV2NameOrEnum, string dependencyV2ConfigurationName)
			: base(Cache, ICache, ClientReference, dependencyV1Name, dependencyV2NameOrEnum, dependencyV2ConfigurationName)
		{
			this.ValueToRange = ValueToRange;
		}

		// =======================================================================
		public override bool StartNewCollection()
		{
			lock (this)
			{
				// not filled row by row, the collection is created at the end of the load
				return false;
			}
		}

		// =======================================================================
		public override void AddToNewCollection(TValue Value)
		{
			// do nothing, collection is created all at once
		}

		// =======================================================================
		protected override void revertToOldCollection()
		{
			lock (this)
			{
				PreparingValues = null;
			}
		}

		// =======================================================================
		protected override bool switchToNewCollection()
		{
			lock (this)
			{
				if (PreparingValues is object)
				{
					this.ActiveValues = this.PreparingValues;
					this.PreparingValues = null;
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		// =======================================================================
		public override void CreateNewCollection(IEnumerable<TValue> Values)
		{
			lock (this)
			{
				// Count() walks the sequence once to size the list before a second pass converts
				// each value. If the converter or the tree constructor throws, PreparingValues is
				// not assigned and ProcessData reverts the query.
				var Ranges = new List<Range<TValue>>(Values.Count());

				foreach (var Value in Values)
					Ranges.Add(ValueToRange(Value));

				PreparingValues = new IntervalTree<TValue>(Ranges);
			}
		}
	}

	// ***********************************************************************
	// Base class for result processing
	// ***********************************************************************
	internal abstract class Query<TValue>
	{
		// =======================================================================
		public Query(CacheInstance<TValue> Cache, ICache ICache, object ClientReference, string dependencyV1Name, object dependencyV2NameOrEnum, string dependencyV2ConfigurationName)
		{
			this.Cache = Cache;
			this.ICache = ICache;
			this.ClientReference = ClientReference;
			DependencyV1Name = dependencyV1Name;

			// The V2 dependency name comes from ToString of the name or enum. The configuration
			// name is stored only in that case and is passed as empty when null.
			if (dependencyV2NameOrEnum is object)
			{
				DependencyV2Name = dependencyV2NameOrEnum.ToString();
				this.DependencyV2ConfigurationName = dependencyV2ConfigurationName;
			}

			// Dependencies are created in the constructor, so each query registers them once when
			// it is built.
			if (!string.IsNullOrEmpty(DependencyV1Name))
				cynotor.ng.dependency.Create(DependencyV1Name, null, out SystemReferenceDependencyV1);

			if (!string.IsNullOrEmpty(DependencyV2Name))
				cynotor.ng.dependencyV2.Created(DependencyV2Name, this, DependencyV2ConfigurationName ?? string.Empty);
		}

		protected readonly CacheInstance<TValue> Cache;
		private readonly ICache ICache;
		private readonly object ClientReference;
		private readonly string DependencyV1Name;
		private readonly string DependencyV2Name;
		private readonly string DependencyV2ConfigurationName;
		private object SystemReferenceDependencyV1;

		public abstract bool StartNewCollection();

		public abstract void AddToNewCollection(TValue Value);
		protected abstract void revertToOldCollection();  // cannot be public as it will be called when reverting, e.g. after an error
		protected abstract bool switchToNewCollection();  // cannot be public as it will be called when switching, e.g. when ending the load successfully
		public abstract void CreateNewCollection(IEnumerable<TValue> Values);
		/// <summary>
		/// Set to true by the cache's Cancel for every registered query.
		/// </summary>
		public bool IsCancelled { get; set; }

		// This method is called by the cache, so it needs to be public
		public void RevertToOldCollection(string Description)
		{
			// Discards the prepared collection first, then reports ICacheLoadFailed with this
			// query as the sender, so the client is told only after the old collection is back in
			// force.
			revertToOldCollection();

			if (ICache is object)
				ICache.ICacheLoadFailed(this, ClientReference, Description);
		}

		// This method is called by the cache, so it needs to be public
		public void SwitchToNewCollection()
		{
			// Callbacks and dependency up signals fire only when a prepared collection was
			// actually swapped in.
			if (switchToNewCollection())
			{
				if (ICache is object)
					ICache.ICacheLoaded(this, ClientReference);

				if (this.SystemReferenceDependencyV1 is object)
					cynotor.ng.dependency.Up(this.SystemReferenceDependencyV1);

				if (!string.IsNullOrEmpty(DependencyV2Name))
					cynotor.ng.dependencyV2.SignalUp(DependencyV2Name);
			}
		}
	}
}
