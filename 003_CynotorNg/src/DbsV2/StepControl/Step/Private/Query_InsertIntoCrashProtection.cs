/*
 * Records a step in the crashed-step table, tagged with this machine and instance and with a UTC
 * time five minutes ahead, and reports the outcome to an IQuery_InsertIntoCrashProtection. Start
 * keeps the table set and hashes for the error mail, binds the keys and starts the insert on a
 * pool-or-mirror reference with this object as the callback. A unique-key violation is treated as
 * an existing entry: error forwarding is switched off for that query and a duplicate is reported.
 * Any other error mails the programmer and reports failure. Success is reported only when the
 * caller passed a client reference.
 */
namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
	using System;
	using Cynotor.Ng.DbsV2.ConnectionPool;
	using Cynotor.Ng.DbsV2.ConnectionPool.Query;
	using Cynotor.Ng.DbsV2.StepControl.Private;
	using Cynotor.Ng.LogTrace;

	internal class Query_InsertIntoCrashProtection : INonQuery
	{
		/// <summary>
		/// Added to the current UTC time in Start, so an insert at 12:00:00 stores 12:05:00 in the
		/// utc column.
		/// </summary>
		private const int AutoRetryCrashedStepAfterSeconds = 300;	// 5 minutes fixed intervals

		private object _SystemRefQuery = null;
		private IQuery_InsertIntoCrashProtection _Itf;
		private StepControlTables _StepControlTables;
		/// <summary>
		/// The hashes and the table set are kept only to fill in the error mail.
		/// </summary>
		private Int64 _Hash1;
		private Int64 _Hash2;



		public void Start(
			IQuery_InsertIntoCrashProtection interfaceInsertIntoCrashProtection,
			object clientReference,
			object systemReferencePoolOrMirror,
			StepControlTables stepControlTables,

			UInt16 stepSetId,
			Int64 hash1,
			Int64 hash2,
			Int64 step
		){
			_Itf = interfaceInsertIntoCrashProtection;
			_StepControlTables = stepControlTables;
			_Hash1 = hash1;
			_Hash2 = hash2;


			CLogTrace.Instance.FwTrace(Activity.StepControl, 
				"insert into {0} (stepsetid,hash1,hash2,step,generationpoint,utc) values ( {1},{2},{3},{4},{5},{6} )", 

				stepControlTables.CrashedStepTableName,
				stepSetId,
				hash1,
				hash2,
				step,
				Environment.MachineName.Truncate(26)+"["+cynotor.ng.ApplicationInstance+"]",
				DateTime.UtcNow.AddSeconds(AutoRetryCrashedStepAfterSeconds)
			);


			// generationpoint is the machine name passed through Truncate(26), followed by the
			// application instance in square brackets.
			ParameterBinding[] ParameterList = new ParameterBinding[] { 
				new ParameterBindingInteger((Int16)stepSetId,"@stepsetid"),
				new ParameterBindingInteger(hash1,"@hash1"),
				new ParameterBindingInteger(hash2,"@hash2"),
				new ParameterBindingInteger(step,"@step"),
				new ParameterBindingString(Environment.MachineName.Truncate(26)+"["+cynotor.ng.ApplicationInstance+"]","@generationpoint"),
				new ParameterBindingTimeStamp(DateTime.UtcNow.AddSeconds(AutoRetryCrashedStepAfterSeconds),"@utc")
			};


			string SqlString = string.Format("insert into {0} (stepsetid,hash1,hash2,step,generationpoint,utc) values ( @stepsetid,@hash1,@hash2,@step,@generationpoint,@utc )", stepControlTables.CrashedStepTableName);
			cynotor.ng.dbsV2.query.StartNonQuery(
				systemReferencePoolOrMirror,	// i_ConnectionPoolOrMirror,
				this,							// i_QueryCallback,
				clientReference,				// i_QueryReference,
				out _SystemRefQuery,			// Query, returned from prog.sys.
				SqlString, ParameterList);		// Sql
		} // Query_InsertIntoCrashProtection.Start



		#region IQueryCallbacks interface
		void INonQuery.INonQueryError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
		{
			_SystemRefQuery = null;

			// CompareTo returns 0 only for exactly "23505". Every other state, including other
			// constraint errors, takes the failure branch.
			if (sqlState.CompareTo("23505") == 0) {
				// 23505 = unique violation (duplicate key)
				// Only relevant for the query just below, because it must not report on data_problem

				// End of line for this query
				cynotor.ng.dbsV2.query.SendFcrOnError(systemReferenceQuery, false);

				// Both callbacks tolerate a null interface. In that case the outcome is acted on
				// only through the mail or the SendFcrOnError call.
				if (_Itf != null) {
					_Itf.IQuery_CrashProtection_Duplicate(this, clientReferenceQuery);
				}
			} else {
				// Error in recovery system
				cynotor.ng.guard.SendMailToProgrammer("Crash recovery is not working correctly probably because something is wrong with table {0} error:{1} hash1:{2} hash2:{3}", _StepControlTables.CrashedStepTableName, description, _Hash1, _Hash2);

				if (_Itf != null) {
					_Itf.IQuery_CrashProtection_Failed(this, clientReferenceQuery, description, sqlState);
				}
			}
		} // Query_InsertIntoCrashProtection.INonQueryError




		void INonQuery.INonQuerySuccess(object systemReferenceQuery, object clientReferenceQuery, int rowsAffected)
		{
			// Clearing the handle marks the query as finished.
			_SystemRefQuery = null;

			// The query referencing this routine, will not have defined any reference
			if (clientReferenceQuery != null) {
				// rowsAffected is not checked, so any count counts as success. A success with a
				// null client reference is dropped without a callback.
				if (_Itf != null) {
					_Itf.IQuery_CrashProtection_Success(this, clientReferenceQuery);
				}
			}
		} // Query_InsertIntoCrashProtection.INonQuerySuccess
		#endregion
	} // Cynotor.Ng.DbsV2.StepControl.Step.Private.Query_InsertIntoCrashProtection
} // Cynotor.Ng.DbsV2.StepControl.Step.Private
