/*
 * Loads process, error and field descriptions, and the links from each process to its errors and
 * fields, from the database into observable collections for the GUI. Start opens a connection
 * pool, and the first pool-up after Start runs LoadConfig. LoadConfig queues five reader queries
 * and runs them one after another: each finished query calls QueryCompleted, which starts the next
 * query or, once the queue is empty, raises StoreLoaded. Row callbacks are marshalled to the WPF
 * application dispatcher, so the collections change only on that thread. A failed query empties
 * the queue and StoreLoaded is not raised; Stop clears the queue and cancels the pool.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.XPath;
using System.Windows;
using System.Windows.Threading;
using EventLogGuardModule.GUI.ViewObjects;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.LogTrace;
using MahApps.Metro.Controls;
using Microsoft.Win32;

namespace EventLogGuardModule
{
	#region SrConfigStore
	internal class SrConfigStore : IConnectionPool
	{
		public SrConfigStore()
		{
			// The collections are created once here so the GUI can bind to them before any data
			// arrives; later loads clear and refill these same instances instead of replacing
			// them.
			QueuedQueries = new Queue<Query>();
			FcrProcesses = new ObservableCollection<ViewFcrProcess>();
			FcrErrors = new ObservableCollection<ViewFcrError>();
			FcrFields = new ObservableCollection<ViewFcrField>();
		}

		public void Start()
		{
			using (CLogTrace.FunctionEntry())
			{
				cynotor.ng.dbsV2.connectionpool.Start(this, null, out SystemReferenceConnectionPool, "SR", 2u, "SR", "query", "queryit", 1u, (string)null, (object)null, (string)null);
				// QueryCompleted is called by the pool-up callback, which loads only while this
				// flag is set and then clears it, so a later pool-up after a reconnect does not
				// load again.
				LoadConfigOnPoolUp = true;
			}
		}


		public void Stop()
		{
			using (CLogTrace.FunctionEntry())
			{
				// Repeat calls return at once, and once Stopping is set QueryCompleted ignores
				// queries that finish afterwards.
				if (Stopping) return;
				Stopping = true;
				QueuedQueries.Clear();
				cynotor.ng.dbsV2.connectionpool.Cancel(ref SystemReferenceConnectionPool);
			}
		}
		object SystemReferenceConnectionPool = null;
		bool LoadConfigOnPoolUp = false;
		bool Stopping = false;

		void IConnectionPool.IConnectionPoolUp(object SystemReferenceConnectionPool, object ClientReferenceConnectionPool)
		{
			using (CLogTrace.FunctionEntry())
			{
				if (!LoadConfigOnPoolUp) return;
				LoadConfig();
				LoadConfigOnPoolUp = false;
			}
		}


		/// <summary>
		/// Nothing is cleared when the pool goes down, so loaded data stays visible.
		/// </summary>
		void IConnectionPool.IConnectionPoolDown(object SystemReferenceConnectionPool, object ClientReferenceConnectionPool)
		{
			using (CLogTrace.FunctionEntry())
			{
				// Empty
			}
		}


		readonly Queue<Query> QueuedQueries;

		/// <summary>
		/// Dequeues and starts one query, or returns false when the queue is empty. It is called
		/// only by LoadConfig and QueryCompleted, so only one query runs at a time.
		/// </summary>
		bool NextQuery()
		{
			using (CLogTrace.FunctionEntry())
			{
				if (QueuedQueries.Count > 0) return QueuedQueries.Dequeue().StartQuery();
				return false;
			}
		}


		void LoadConfig()
		{
			using (CLogTrace.FunctionEntry())
			{
				// The order matters: the last two queries look up entries in FcrProcesses,
				// FcrErrors and FcrFields, which the first three queries fill at end of data. For
				// example, an fcrdesc row (7, 12) is attached only if process 7 and error 12 were
				// already loaded.
				QueuedQueries.Enqueue(new QueryProcesses(this));
				QueuedQueries.Enqueue(new QueryErrors(this));
				QueuedQueries.Enqueue(new QueryFields(this));
				QueuedQueries.Enqueue(new QueryProcessErrors(this));
				QueuedQueries.Enqueue(new QueryProcessFields(this));
				NextQuery();
			}
		}


		/// <summary>
		/// Called from a query's reader callbacks when the query ends. A success with an empty
		/// queue means the last of the five queries has finished, so StoreLoaded is raised on the
		/// thread that delivered that query's data.
		/// </summary>
		void QueryCompleted(Query Query)
		{
			using (CLogTrace.FunctionEntry())
			{
				if (Stopping) return;

				if (Query.Success)
				{
					if (QueuedQueries.Count == 0)
					{
						if (StoreLoaded != null)
						{
							StoreLoaded(this, System.EventArgs.Empty);
						}
					}
					else
					{
						NextQuery();
					}
				}
				else
				{
					// Dropping the remaining queries ends the load; collections already filled
					// keep their contents.
					QueuedQueries.Clear();
				}
			}
		}

		/// <summary>
		/// Adapts the IQueryReader callbacks to ReaderData and ReaderEndOfData, which run on the
		/// dispatcher, and records whether the query succeeded before reporting to the store.
		/// </summary>
		abstract class Query : IQueryReader
		{
			protected readonly SrConfigStore SrConfigStore;

			public abstract bool StartQuery();

			public bool Success { get; private set; }

			protected abstract void ReaderData(object ClientReferenceQuery, object FrameworkReferenceQuery, IEnumerable<Object[]> Data);

			protected abstract void ReaderEndOfData(object ClientReferenceQuery, object FrameworkReferenceQuery);

			protected Query(SrConfigStore SrConfigStore)
			{
				this.SrConfigStore = SrConfigStore;
			}

			void IQueryReader.IQueryReaderError(object ClientReferenceQuery, object FrameworkReferenceQuery, string Error, string SqlState)
			{
				using (CLogTrace.FunctionEntry())
				{
					Success = false;
					SrConfigStore.QueryCompleted(this);
				}
			}

			void IQueryReader.IQueryReaderData(object systemReferenceQuery, object clientReferenceQuery, IEnumerable<Object[]> data, bool endOfData)
			{
				// Dispatcher.Invoke blocks until ReaderData has run, so each batch is applied
				// before the end-of-data check and before the store moves on.
				System.Windows.Application.Current.Dispatcher.Invoke(new Action<object, object, IEnumerable<Object[]>>(ReaderData), clientReferenceQuery, systemReferenceQuery, data);

				// Earlier batches only add rows; Success is set before QueryCompleted so the store
				// sees a true result.
				if (!endOfData) return;
				System.Windows.Application.Current.Dispatcher.Invoke(new Action<object, object>(ReaderEndOfData), clientReferenceQuery, systemReferenceQuery);
				Success = true;
				SrConfigStore.QueryCompleted(this);
			}
		}


		class QueryProcesses : Query
		{
			object SystemReferenceQuery = null;
			readonly ObservableCollection<ViewFcrProcess> ViewFcrProcesses;

			public QueryProcesses(SrConfigStore SrConfigStore)
				: base(SrConfigStore)
			{
				ViewFcrProcesses = new ObservableCollection<ViewFcrProcess>();
			}

			public override bool StartQuery()
			{
				// Only processes whose description matches 'EV_%' are loaded, so link rows for any
				// other process number find no process later and are skipped.
				cynotor.ng.dbsV2.query.StartReader(SrConfigStore.SystemReferenceConnectionPool, this, null, out SystemReferenceQuery,
					"SELECT processnr, description FROM config.processdesc WHERE description like 'EV_%' WITH UR",
					50, null, false, 30, false);
					return true;
			}


			/// <summary>
			/// Rows from every batch build up in a private list and are copied to the shared
			/// collection only at end of data, so the GUI gets the full set in one step.
			/// </summary>
			protected override void ReaderData(object ClientReferenceQuery, object FrameworkReferenceQuery, IEnumerable<Object[]> Data)
			{
				foreach (var data in Data)
				{
					var processid = Convert.ToInt32(data[0]);
					var processname = Convert.ToString(data[1]);

					// Errors and Fields start empty; QueryProcessErrors and QueryProcessFields add
					// to them later.
					var processview = new ViewFcrProcess { ProcessID = processid, ProcessName = processname, Errors = new ObservableCollection<ViewFcrError>(), Fields = new ObservableCollection<ViewFcrField>() };
					ViewFcrProcesses.Add(processview);
				}
			}


			protected override void ReaderEndOfData(object ClientReferenceQuery, object FrameworkReferenceQuery)
			{
				// Clearing and re-adding keeps the same collection instance that the GUI is bound
				// to.
				SrConfigStore.FcrProcesses.Clear();
				foreach (var processview in ViewFcrProcesses)
				{
					SrConfigStore.FcrProcesses.Add(processview);
				}
			}
		}


		class QueryErrors : Query
		{
			object SystemReferenceQuery = null;
			readonly ObservableCollection<ViewFcrError> ViewFcrErrors;

			public QueryErrors(SrConfigStore SrConfigStore)
				: base(SrConfigStore)
			{
				ViewFcrErrors = new ObservableCollection<ViewFcrError>();
			}

			public override bool StartQuery()
			{
				cynotor.ng.dbsV2.query.StartReader(SrConfigStore.SystemReferenceConnectionPool, this, null, out SystemReferenceQuery,
					"SELECT errornr, description FROM config.optionerrordesc WITH UR",
					50, null, false, 30, false);
					return true;
			}


			protected override void ReaderData(object ClientReferenceQuery, object FrameworkReferenceQuery, IEnumerable<Object[]> Data)
			{
				foreach (var data in Data)
				{
					var errorid = Convert.ToInt32(data[0]);
					var errorname = Convert.ToString(data[1]);

					var errorview = new ViewFcrError { ErrorID = errorid, ErrorName = errorname };
					ViewFcrErrors.Add(errorview);
				}
			}


			protected override void ReaderEndOfData(object ClientReferenceQuery, object FrameworkReferenceQuery)
			{
				SrConfigStore.FcrErrors.Clear();
				foreach (var errorview in ViewFcrErrors)
				{
					SrConfigStore.FcrErrors.Add(errorview);
				}
			}
		}


		class QueryFields : Query
		{
			object SystemReferenceQuery = null;
			readonly ObservableCollection<ViewFcrField> ViewFcrFields;

			public QueryFields(SrConfigStore SrConfigStore)
				: base(SrConfigStore)
			{
				ViewFcrFields = new ObservableCollection<ViewFcrField>();
			}

			public override bool StartQuery()
			{
				cynotor.ng.dbsV2.query.StartReader(SrConfigStore.SystemReferenceConnectionPool, this, null, out SystemReferenceQuery,
					"SELECT fieldnr, description FROM config.optionfielddesc WITH UR",
					50, null, false, 30, false);
					return true;
			}


			protected override void ReaderData(object ClientReferenceQuery, object FrameworkReferenceQuery, IEnumerable<Object[]> Data)
			{
				foreach (var data in Data)
				{
					var fieldid = Convert.ToInt32(data[0]);
					var fieldname = Convert.ToString(data[1]);

					var fieldview = new ViewFcrField { FieldID = fieldid, FieldName = fieldname };
					ViewFcrFields.Add(fieldview);
				}
			}


			protected override void ReaderEndOfData(object ClientReferenceQuery, object FrameworkReferenceQuery)
			{
				SrConfigStore.FcrFields.Clear();
				foreach (var fieldview in ViewFcrFields)
				{
					SrConfigStore.FcrFields.Add(fieldview);
				}
			}
		}


		class QueryProcessFields : Query
		{
			object SystemReferenceQuery = null;

			public QueryProcessFields(SrConfigStore SrConfigStore)
				: base(SrConfigStore)
			{
			}

			public override bool StartQuery()
			{
				cynotor.ng.dbsV2.query.StartReader(SrConfigStore.SystemReferenceConnectionPool, this, null, out SystemReferenceQuery,
					"SELECT processnr, fieldnr FROM config.fieldjoin WITH UR",
					50, null, false, 30, false);
					return true;
			}


			/// <summary>
			/// Link rows go straight into the shared process objects, so ReaderEndOfData has
			/// nothing left to do. Each row does a linear search in both collections, and a
			/// repeated row adds the same field object again.
			/// </summary>
			protected override void ReaderData(object ClientReferenceQuery, object FrameworkReferenceQuery, IEnumerable<Object[]> Data)
			{
				foreach (var data in Data)
				{
					var processid = Convert.ToInt32(data[0]);
					var fieldid = Convert.ToInt32(data[1]);
					// A row whose process or field is not loaded is skipped without error.
					var processview = SrConfigStore.FcrProcesses.Where(p => p.ProcessID == processid).FirstOrDefault();
					if (processview != null)
					{
						var fieldview = SrConfigStore.FcrFields.Where(f => f.FieldID == fieldid).FirstOrDefault();
						if (fieldview != null)
						{
							processview.Fields.Add(fieldview);
						}
					}
				}
			}


			protected override void ReaderEndOfData(object ClientReferenceQuery, object FrameworkReferenceQuery)
			{
			}
		}


		class QueryProcessErrors : Query
		{
			object SystemReferenceQuery = null;

			public QueryProcessErrors(SrConfigStore SrConfigStore)
				: base(SrConfigStore)
			{
			}

			public override bool StartQuery()
			{
				cynotor.ng.dbsV2.query.StartReader(SrConfigStore.SystemReferenceConnectionPool, this, null, out SystemReferenceQuery,
					"SELECT processnr, errornr FROM config.fcrdesc WITH UR",
					50, null, false, 30, false);
					return true;
			}


			/// <summary>
			/// Works like QueryProcessFields but for errors: each row links a loaded error to a
			/// loaded process, and rows that name an unknown process or error are skipped.
			/// </summary>
			protected override void ReaderData(object ClientReferenceQuery, object FrameworkReferenceQuery, IEnumerable<Object[]> Data)
			{
				foreach (var data in Data)
				{
					var processid = Convert.ToInt32(data[0]);
					var errorid = Convert.ToInt32(data[1]);
					var processview = SrConfigStore.FcrProcesses.Where(p => p.ProcessID == processid).FirstOrDefault();
					if (processview != null)
					{
						var errorview = SrConfigStore.FcrErrors.Where(f => f.ErrorID == errorid).FirstOrDefault();
						if (errorview != null)
						{
							processview.Errors.Add(errorview);
						}
					}
				}
			}


			protected override void ReaderEndOfData(object ClientReferenceQuery, object FrameworkReferenceQuery)
			{
			}
		}


		public event EventHandler StoreLoaded;

		public ObservableCollection<ViewFcrProcess> FcrProcesses
		{
			get;
			private set;
		}

		public ObservableCollection<ViewFcrError> FcrErrors
		{
			get;
			private set;
		}

		public ObservableCollection<ViewFcrField> FcrFields
		{
			get;
			private set;
		}
	}
	#endregion
}
