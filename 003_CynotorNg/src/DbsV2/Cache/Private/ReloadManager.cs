/*
 * Runs cache reloads one at a time on a dedicated thread. Callers queue caches with StartReload.
 * The worker loop in ProcessQueueV2 waits for the queue event, takes the head cache and runs a
 * ReloadTaskV2. That task loads rows from the database reader or from a binary file on disk, and
 * during the initial load it falls back from one source to the other. Database batches are fed to
 * the cache and appended to a temporary file, which replaces the cache file once the last batch is
 * written. When a task finishes, ReloadCompleted dequeues the cache and signals the query event so
 * the loop moves on; Stop signals the stop event and cancels the running task.
 */
namespace Cynotor.Ng.DbsV2.Cache.Private
{
	using System;
	using System.IO;
	using System.Diagnostics;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Threading;
	using Cynotor.Ng.LogTrace;
	using Activity = Cynotor.Ng.LogTrace.Activity;
	using Cynotor.Ng.DbsV2.ConnectionPool;
	using Cynotor.Ng.DbsV2.ConnectionPool.Query;
	using Cynotor.Ng.Stoppable;
	using Cynotor.Ng.Stoppable.Private;

	/// <summary>
	/// Used through the static Instance. Its own IsStopped always reports true and its Cancel does
	/// nothing, so shutting down the reload thread goes through Stop.
	/// </summary>
	internal class ReloadManager : StoppableInstance
	{
		/// <summary>
		/// Set to wake the worker when caches are queued; the worker resets it after each wake.
		/// </summary>
		private ManualResetEvent QueueWaitHandle;
		/// <summary>
		/// Set by Stop; it wakes the worker from either of its waits and ends the loop.
		/// </summary>
		private ManualResetEvent StopWaitHandle;
		/// <summary>
		/// Set by ReloadCompleted when the running task finishes, so the worker can move to the
		/// next queued cache.
		/// </summary>
		private ManualResetEvent QueryWaitHandle;

		/// <summary>
		/// True from the start of the worker thread until Stop; the loop checks it before each wait
		/// and between queued caches.
		/// </summary>
		private bool Running;

		/// <summary>
		/// The head entry is the cache being loaded. It is only dequeued by ReloadCompleted, or by
		/// the worker when that cache is cancelled, so the same cache may appear again behind it.
		/// </summary>
		private readonly Queue<CacheInstance> CachesToReload = new Queue<CacheInstance>();
		private ReloadTaskV2 ReloadTask;
		/// <summary>
		/// Cache whose task is running, cleared in ReloadCompleted; StartReload uses it to decide
		/// whether a repeat request is needed.
		/// </summary>
		private CacheInstance CurrentlyLoadingCache;

		private ReloadManager() : base(StoppableInstanceLevel.Level600, UserStopLevel.First)
		{
		}

		/// <summary>
		/// Must run before StartProcessing, StartReload or Stop, because it creates the events they
		/// signal.
		/// </summary>
		public void Start()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, null))
			{
				QueueWaitHandle = new ManualResetEvent(false);
				QueryWaitHandle = new ManualResetEvent(false);
				StopWaitHandle = new ManualResetEvent(false);
				cynotor.ng.threadpool.StartThread("Cache Reload Thread", () => ProcessQueueV2());
			}
		}

		/// <summary>
		/// Sets the queue event so the worker drains whatever is already queued.
		/// </summary>
		public void StartProcessing()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, null))
			{
				QueueWaitHandle.Set();
			}
		}

		public void StartReload(CacheInstance Cache)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, null))
			{
				// A request is dropped only when Cache is the one loading and its
				// NextLoadTableData exists but is empty: the running task copied and cleared that
				// dictionary when it began, so nothing new is pending.
				if ((CurrentlyLoadingCache == null) || (CurrentlyLoadingCache.NextLoadTableData == null) || (!ReferenceEquals(CurrentlyLoadingCache, Cache)) || (CurrentlyLoadingCache.NextLoadTableData.Count > 0))
				{
					// The head is skipped when it is the loading cache, because it stays queued
					// until ReloadCompleted. With queue [A, B] while A loads, StartReload(A)
					// checks only [B] and appends A, giving [A, B, A]; a second StartReload(A)
					// then finds that A and logs that it is already queued.
					if (!CachesToReload.Skip(ReferenceEquals(CurrentlyLoadingCache, Cache) ? 1 : 0).Contains(Cache))
					{
						CachesToReload.Enqueue(Cache);
						QueueWaitHandle.Set();
						cynotor.ng.logtrace.Trace("Cache {0} is now queued for reload", Cache.Name);
						return;
					}
				}

				cynotor.ng.logtrace.Trace("Cache {0} is already queued for reload", Cache.Name);
			}
		}

		/// <summary>
		/// Only cancels when Cache is the one loading; waiting entries stay queued, though the
		/// worker dequeues them unprocessed once Cache.IsCancelled is set.
		/// </summary>
		public void StopReload(CacheInstance Cache)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, null))
			{
				if (ReferenceEquals(CurrentlyLoadingCache, Cache))
				{
					if (ReloadTask != null)
					{
						ReloadTask.Cancel();
					}
				}
			}
		}

		private void ProcessQueueV2()
		{
			Running = true;

			// Stop is first in both arrays, so WaitAny returns index 0 for it even when the other
			// event is also set.
			ManualResetEvent[] QueueHandles = { StopWaitHandle, QueueWaitHandle };
			ManualResetEvent[] QueryHandles = { StopWaitHandle, QueryWaitHandle };

			while (true)
			{
				lock (cynotor.ng.synchronization)
				{
					if (!Running)
					{
						break;
					}
				}

				int index = WaitHandle.WaitAny(QueueHandles);
				// Manual-reset events stay set until reset; resetting the one that fired keeps the
				// next WaitAny from returning at once.
				QueueHandles[index].Reset();

				switch (index)
				{
					case 0:
						return;

					default:
						// Each pass loads the head cache and blocks until its task completes or
						// Stop is signalled.
						while ((Running) && (CachesToReload.Count > 0))
						{
							lock (cynotor.ng.synchronization)
							{
								ReloadTask = null;
							}

							try
							{
								lock (cynotor.ng.synchronization)
								{
									using (CLogTrace.FwFunctionEntry(Activity.Cache, null))
									{
										// Peek rather than Dequeue: the entry stays at the head
										// while loading, and ReloadCompleted removes it.
										CacheInstance Cache = CachesToReload.Peek();

										if (Cache.IsCancelled)
										{
											CachesToReload.Dequeue();
											// continue still runs the finally below, which finds
											// no task because ReloadTask was cleared above.
											continue;
										}

										CurrentlyLoadingCache = Cache;

										// The task gets a copy of NextLoadTableData and the
										// original is cleared, so entries recorded while this load
										// runs build up for a later reload.
										ReloadTask = new ReloadTaskV2(Cache, ReloadCompleted,
											Cache.NextLoadTableData != null
												? new Dictionary<Tuple<String, String>, TableData>(Cache.NextLoadTableData)
												: null);
										if (Cache.NextLoadTableData != null)
										{
											Cache.NextLoadTableData.Clear();
										}
										ReloadTask.Start();
									}
								}

								// Waits for ReloadCompleted or Stop; on Stop the running task is
								// cancelled before the finally disposes it.
								index = WaitHandle.WaitAny(QueryHandles);
								QueryHandles[index].Reset();
								switch (index)
								{
									case 0:
										lock (cynotor.ng.synchronization)
										{
											if (ReloadTask != null)
											{
												ReloadTask.Cancel();
											}
										}

										break;
								}
							}
							finally
							{
								lock (cynotor.ng.synchronization)
								{
									if (ReloadTask != null)
									{
										ReloadTask.Dispose();
										ReloadTask = null;
									}
								}
							}
						}

						break;
				}
			}
		}

		/// <summary>
		/// Called through the task's Done while it holds cynotor.ng.synchronization. It removes the
		/// head entry (the cache just loaded), passes the result to EndReload unless the cache was
		/// cancelled, then wakes the worker.
		/// </summary>
		private void ReloadCompleted(object sender, ReloadTaskV2.ReloadEventArgs e)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, null))
			{
				CachesToReload.Dequeue();
				if (!e.Cache.IsCancelled)
				{
					e.Cache.EndReload(e.Success, e.FromDisk, e.Description);
				}
				QueryWaitHandle.Set();
				CurrentlyLoadingCache = null;
			}
		}

		internal static readonly ReloadManager Instance = new ReloadManager();

		public override string InstanceName
		{
			get { return "CacheV2 ReloadManager"; }
		}

		public override void Cancel()
		{
		}

		public override bool IsStopped
		{
			get { return true; }
		}

		public override string StopStatus
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Does nothing unless the worker is running. Clearing Running ends the drain loop, the
		/// stop event wakes whichever wait the worker is in, and the running task is cancelled and
		/// disposed here.
		/// </summary>
		public override void Stop()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Cache, null))
			{
				if (Running)
				{
					Running = false;

					StopWaitHandle.Set();

					if (ReloadTask != null)
					{
						ReloadTask.Cancel();
						ReloadTask.Dispose();
						ReloadTask = null;
					}
				}
			}
		}

		/// <summary>
		/// Loads one cache once. It receives database batches as an IQueryReader or reads the cache
		/// file, feeds rows to Cache.ProcessData and reports the outcome through Done.
		/// </summary>
		private class ReloadTaskV2 : IQueryReader, IDisposable
		{
			public class ReloadEventArgs : EventArgs
			{
				public readonly CacheInstance Cache;
				public readonly bool Success;
				public readonly bool FromDisk;
				public readonly string Description;

				public ReloadEventArgs(CacheInstance Cache, bool Success, bool FromDisk, string Description)
				{
					this.Cache = Cache;
					this.Success = Success;
					this.FromDisk = FromDisk;
					this.Description = Description;
				}
			}

			private readonly CacheInstance Cache;
			/// <summary>
			/// Handle of the running database reader; null when no query is active, so Cancel and
			/// Done only cancel a live one.
			/// </summary>
			private object SystemReferenceQuery;
			private bool Cancelled;
			/// <summary>
			/// Set once reading the file fails, so StartDatabase does not go back to the file.
			/// </summary>
			private bool FileLoadFailed;

			private readonly System.Runtime.Serialization.Formatters.Binary.BinaryFormatter BinaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			/// <summary>
			/// Turned off after a write failure; later database batches of this load are then not
			/// written to disk.
			/// </summary>
			private bool SaveToDisk;
			private FileStream FileStream;
			private readonly string FilePath;
			private string CompletePathTmp;
			private string CompletePath;

			/// <summary>
			/// Snapshot of the cache's pending NextLoadTableData; merged into LastLoadTableData
			/// only after a successful database load.
			/// </summary>
			private readonly Dictionary<Tuple<string, string>, TableData> ReloadTableData;

			private event EventHandler<ReloadEventArgs> ReloadCompleted;

			public ReloadTaskV2(CacheInstance Cache, EventHandler<ReloadEventArgs> ReloadCompleted, Dictionary<Tuple<string, string>, TableData> ReloadTableData)
			{
				this.Cache = Cache;
				this.ReloadCompleted = ReloadCompleted;

				SaveToDisk = true;
				FilePath = CacheImplementation.Instance.CacheFileLocation;

				// Rows go to the .tmpcache file and are moved over the .cache file only after the
				// last batch is written.
				CompletePathTmp = Path.Combine(FilePath, string.Format("[V2NG]{0}.tmpcache", Cache.Name));
				CompletePath = Path.Combine(FilePath, string.Format("[V2NG]{0}.cache", Cache.Name));

				this.ReloadTableData = ReloadTableData;
			}

			/// <summary>
			/// Closes a temporary stream left open by an unfinished write; errors while closing are
			/// ignored.
			/// </summary>
			public void Dispose()
			{
				lock (this)
				{
					if (FileStream != null)
					{
						try
						{
							FileStream.Flush();
							FileStream.Dispose();
						}
						catch
						{
						}

						FileStream = null;
					}
				}

				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Opens the temporary file on first use, truncating any earlier one, and writes
			/// Cache.Sql as its first record, which LoadFromFile later compares with the current
			/// query. Returns whether batches should be written.
			/// </summary>
			private bool PrepareWriteToDisk()
			{
				lock (this)
				{
					if (SaveToDisk)
					{
						if (FileStream == null)
						{
							if (!Directory.Exists(FilePath))
							{
								Directory.CreateDirectory(FilePath);
							}

							try
							{
								FileStream = File.Open(CompletePathTmp, FileMode.Create, FileAccess.Write, FileShare.None);
								BinaryFormatter.Serialize(FileStream, Cache.Sql);
								FileStream.Flush(true);
							}
							catch
							{
								lock (this)
								{
									if (FileStream != null)
									{
										try
										{
											FileStream.Dispose();
										}
										catch
										{
										}

										FileStream = null;

										SaveToDisk = false;
									}
								}
							}
						}

						return SaveToDisk;
					}

					return false;
				}
			}

			/// <summary>
			/// Each batch becomes one serialized record after the query string. On the last batch
			/// the stream is closed and the temporary file replaces the cache file. A failure stops
			/// saving for the rest of this load, while the cache itself still receives the rows.
			/// </summary>
			private void AppendToFile(IEnumerable<object[]> data, bool endOfData)
			{
				lock (this)
				{
					if (PrepareWriteToDisk())
					{
						try
						{
							BinaryFormatter.Serialize(FileStream, data);
							FileStream.Flush(true);

							if (endOfData)
							{
								FileStream.Close();
								FileStream.Dispose();
								FileStream = null;

								if (File.Exists(CompletePath))
								{
									File.Delete(CompletePath);
								}

								File.Move(CompletePathTmp, CompletePath);
							}
						}
						catch
						{
							SaveToDisk = false;

							lock (this)
							{
								if (FileStream != null)
								{
									try
									{
										FileStream.Dispose();
									}
									catch
									{
									}

									FileStream = null;
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// The file is tried first only for an initial load marked to come from disk; every
			/// later reload goes to the database.
			/// </summary>
			public void Start()
			{
				using (CLogTrace.FwFunctionEntry(Activity.Cache, Cache))
				{
					if ((!Cache.InitialLoadCompleted) && (Cache.InitialLoadFromDisk))
					{
						StartFile();
					}
					else
					{
						StartDatabase();
					}
				}
			}

			/// <summary>
			/// Stops the database reader and sets Cancelled; the data callbacks and LoadFromFile
			/// check the flag and finish with a "Cancelled" result.
			/// </summary>
			public void Cancel()
			{
				using (CLogTrace.FwFunctionEntry(Activity.Cache, Cache))
				{
					if (SystemReferenceQuery != null)
					{
						cynotor.ng.dbsV2.query.Cancel(SystemReferenceQuery);
						SystemReferenceQuery = null;
					}

					Cancelled = true;
				}
			}

			/// <summary>
			/// Cancels any live reader and, on a successful database load, merges the table
			/// snapshot into LastLoadTableData. It then raises ReloadCompleted and drops the
			/// handler; loads from disk skip the merge.
			/// </summary>
			private void Done(bool Success, bool FromDisk, string Description = null)
			{
				lock (cynotor.ng.synchronization)
				{
					using (CLogTrace.FwFunctionEntry(Activity.Cache, Cache))
					{
						if (SystemReferenceQuery != null)
						{
							cynotor.ng.dbsV2.query.Cancel(SystemReferenceQuery);
							SystemReferenceQuery = null;
						}

						if (Success && (!FromDisk))
						{
							if (ReloadTableData != null)
							{
								foreach (var kvp in ReloadTableData)
								{
									Cache.LastLoadTableData[kvp.Key] = kvp.Value;
								}
							}
						}

						ReloadCompleted(this, new ReloadEventArgs(Cache, Success, FromDisk, Description ?? string.Empty));
						ReloadCompleted = null;
					}
				}
			}

			private void StartDatabase()
			{
				using (CLogTrace.FwFunctionEntry(Activity.Cache, Cache))
				{
					if (Cache.IsPoolOrMirrorUp)
					{
						Cache.BeginReload();

						// Rows arrive in batches through IQueryReaderData.
						cynotor.ng.dbsV2.query.StartReader(Cache.SystemReferenceConnectionPoolOrMirror, this, null, out SystemReferenceQuery,
							Cache.Sql, 1000, null, true, 30, false);
					}
					else
					{
						// With the database down, an initial load falls back to the file unless
						// reading it already failed; otherwise the reload fails.
						if ((!Cache.InitialLoadCompleted) && (!FileLoadFailed))
						{
							StartFile();
						}
						else
						{
							Done(false, false, "ConnectionPool or Mirror is down");
						}
					}
				}
			}

			/// <summary>
			/// Reads the file on a separate pool thread.
			/// </summary>
			private void StartFile()
			{
				using (CLogTrace.FwFunctionEntry(Activity.Cache, Cache))
				{
					Cache.BeginReload();
					cynotor.ng.threadpool.StartThread("LoadCacheFromFile", () => LoadFromFile());
				}
			}

			void IQueryReader.IQueryReaderError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Cache, Cache))
				{
					if (!Cancelled)
					{
						cynotor.ng.logtrace.Log("Load {0} from database failed: {1}", Cache.Name, description);

						SystemReferenceQuery = null;

						// A database failure during an initial load that did not start from disk
						// falls back to the file; with InitialLoadFromDisk the file was already
						// tried first, so the error ends the load.
						if ((!Cache.InitialLoadCompleted) && (!Cache.InitialLoadFromDisk))
						{
							StartFile();
						}
						else
						{
							Done(false, false, description);
						}
					}
				}
			}

			void IQueryReader.IQueryReaderData(object systemReferenceQuery, object clientReferenceQuery, IEnumerable<object[]> data, bool endOfData)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Cache, Cache))
				{
					if (!Cancelled)
					{
						if (!endOfData)
						{
							// Pausing means the next batch is requested only after
							// ProcessRowsAsync has handled this one and called ResumeReader.
							cynotor.ng.dbsV2.query.PauseReader(systemReferenceQuery);
						}
						else
						{
							SystemReferenceQuery = null;
						}

						// The batch is copied into a list that the worker thread owns.
						var Rows = new List<object[]>(data);

						cynotor.ng.threadpool.StartThread("ProcessCacheRows", () => ProcessRowsAsync(systemReferenceQuery, Rows, endOfData));
					}
				}
			}

			/// <summary>
			/// Reads records until the end of the file or cancellation. The query string must match
			/// Cache.Sql, and each row batch goes to ProcessData with endOfData true once the
			/// position reaches the length. Failures are kept in Exception and handled after the
			/// file is closed.
			/// </summary>
			private void LoadFromFile()
			{
				Exception Exception = null;
				FileStream FS = null;

				lock (this)
				{
					try
					{
						FS = File.Open(CompletePath, FileMode.Open, FileAccess.Read, FileShare.None);

						while ((FS.Position < FS.Length) && (!Cancelled))
						{
							var obj = BinaryFormatter.Deserialize(FS);

							if (obj is string)
							{
								if ((string) obj != Cache.Sql)
								{
									Exception = new Exception("The query for this cache does not equal the query in this file");
									break;
								}
							}
							else if (obj is IEnumerable<object[]>)
							{
								var data = (IEnumerable<object[]>) obj;
								Cache.ProcessData(data, FS.Position == FS.Length);
							}

							GC.Collect(0);
						}
					}
					catch (Exception e)
					{
						Exception = e;
					}
					finally
					{
						if (FS != null)
						{
							try
							{
								FS.Close();
								FS.Dispose();
							}
							catch
							{
							}

							FS = null;
						}
					}
				}

				lock (cynotor.ng.synchronization)
				{
					using (CLogTrace.FwFunctionEntry(Activity.Cache, Cache))
					{
						if (!Cancelled)
						{
							if (Exception == null)
							{
								Done(true, true);
							}
							else
							{
								// With InitialLoadFromDisk the database is tried next;
								// FileLoadFailed keeps StartDatabase from returning to the file if
								// the database is down too.
								FileLoadFailed = true;
								cynotor.ng.logtrace.Log("Load {0} from disk failed: {1}", Cache.Name, Exception.GetBaseException().Message);

								if (Cache.InitialLoadFromDisk)
								{
									StartDatabase();
								}
								else
								{
									Done(false, false, Exception.GetBaseException().Message);
								}
							}
						}
						else
						{
							Done(false, false, "Cancelled");
						}
					}
				}
			}

			/// <summary>
			/// Runs on a pool thread for each batch: the cache gets the rows before they are
			/// written to disk. The reader is then resumed, or on the last batch the load completes
			/// as a success from the database.
			/// </summary>
			private void ProcessRowsAsync(object systemReferenceQuery, IEnumerable<object[]> data, bool endOfData)
			{
				Cache.ProcessData(data, endOfData);

				AppendToFile(data, endOfData);

				GC.Collect(0);

				lock (cynotor.ng.synchronization)
				{
					using (CLogTrace.FwFunctionEntry(Activity.Cache, Cache))
					{
						if (!Cancelled)
						{
							if (!endOfData)
							{
								cynotor.ng.dbsV2.query.ResumeReader(systemReferenceQuery);
							}
							else
							{
								Done(true, false);
							}
						}
						else
						{
							Done(false, false, "Cancelled");
						}
					}
				}
			}
		}
	}
}
