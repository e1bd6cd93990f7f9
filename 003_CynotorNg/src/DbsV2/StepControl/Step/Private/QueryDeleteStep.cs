/*
 * Deletes one step from the step-control tables as an asynchronous non-query and passes the
 * outcome to an IQueryResult. Start stores the result interface and the two hashes. It then builds
 * a single SQL statement that removes the row from the control table, then removes the rows with
 * the same keys from the unique table, and hands the statement to the query layer with this object
 * as the callback. Each callback clears the pending query reference. Cancel nulls the result
 * interface, so a callback that arrives afterwards reports nothing.
 */
namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
	using System;
	using Cynotor.Ng.DbsV2.ConnectionPool;
	using Cynotor.Ng.DbsV2.ConnectionPool.Query;
	using Cynotor.Ng.DbsV2.StepControl.Private;
	using Cynotor.Ng.LogTrace;

	internal class QueryDeleteStep : INonQuery
	{
		/// <summary>
		/// Receiver of the outcome. Start sets it and Cancel nulls it; both callbacks check it for
		/// null before reporting.
		/// </summary>
		private IQueryResult _ItfResult;
		/// <summary>
		/// Handle returned by StartNonQuery while the query is pending. It becomes null once a
		/// callback has run or Cancel has cancelled it, so Cancel does not cancel a query that has
		/// already finished.
		/// </summary>
		private object _QueryRef = null;
		/// <summary>
		/// Kept only so the error texts can name the step being deleted.
		/// </summary>
		Int64 _Hash1;
		Int64 _Hash2;

		public void Start(
			object transactionObject,
			IQueryResult interfaceQueryResult,
			object clientReference,
			StepControlTables stepControlTables,
			UInt16 stepSetId,
			Int64 hash1,
			Int64 hash2
		){
			using(CLogTrace.FwFunctionEntry(Activity.StepControl, this)){
				_ItfResult = interfaceQueryResult;

				_Hash1 = hash1;
				_Hash2 = hash2;

				CLogTrace.Instance.FwTrace(Activity.StepControl, "with res_active (hash1,hash2,stepsetid) as (select hash1,hash2,stepsetid from old table (delete from {0} where stepsetid={1} and hash1={2} and hash2={3})) select count(*) from old table (delete from {4} where (hash1,hash2,stepsetid) in (select hash1,hash2,stepsetid from res_active))", stepControlTables.ControlTableName, stepSetId, hash1, hash2, stepControlTables.StepControlUnique);

				// In an unchecked context the (Int16) cast reinterprets the UInt16 set id, so
				// 40000 is bound as -25536. Values up to 32767 pass through unchanged.
				ParameterBinding[] ParameterList = new ParameterBinding[] { 
					new ParameterBindingInteger((Int16)stepSetId,"@stepsetid"),
					new ParameterBindingInteger(hash1,"@hash1"),
					new ParameterBindingInteger(hash2,"@hash2")
				};

				// The CTE collects the keys of the rows that the first delete removed from the
				// control table. The second delete removes only rows in the unique table that have
				// those same keys, so nothing is removed there when no control row matched. Table
				// names are formatted into the text; values are bound as parameters.
				string SqlString = string.Format("with res_active (hash1,hash2,stepsetid) as (select hash1,hash2,stepsetid from old table (delete from {0} where stepsetid=@stepsetid and hash1=@hash1 and hash2=@hash2)) select count(*) from old table (delete from {1} where (hash1,hash2,stepsetid) in (select hash1,hash2,stepsetid from res_active))", stepControlTables.ControlTableName, stepControlTables.StepControlUnique);
				
				cynotor.ng.dbsV2.query.StartNonQuery(
					transactionObject,
					this,	// Is the callback-object
					clientReference,
					out _QueryRef,
					SqlString,
					ParameterList
				);
			}
		} // QueryDeleteStep.Start





		/// <returns>RowsAffected</returns>
		public Int32 RowsAffected{get; private set;}





		public void Cancel()
		{
			// Cleared before cancelling, so a callback that still arrives is ignored.
			_ItfResult = null;

			if (_QueryRef != null) {
				cynotor.ng.dbsV2.query.Cancel(_QueryRef);

				_QueryRef = null;
			}
		} // Query.Cancel





		#region INonQuery interface
		void INonQuery.INonQueryError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
		{
			using (CLogTrace.FwFunctionEntry(Activity.StepControl, this)) {
				// The query is over, so a later Cancel must not try to cancel it.
				_QueryRef = null;

				if (_ItfResult != null) {
					string TheText = string.Format("Error:{0} deleting step hash1:{1} hash2:{2}", description, _Hash1, _Hash2);
					CLogTrace.Instance.FwTrace(Activity.StepControl, TheText);

					cynotor.ng.guard.SendMailToProgrammer(TheText);
					// The client receives the composed text with the hashes, not the raw
					// description.
					_ItfResult.IQueryResult_Error(this, clientReferenceQuery, TheText, sqlState);
				}
			}
		} // INonQuery.INonQueryError


		void INonQuery.INonQuerySuccess(object systemReferenceQuery, object clientReferenceQuery, int rowsAffected)
		{
			using (CLogTrace.FwFunctionEntry(Activity.StepControl, this)) {
				_QueryRef = null;

				RowsAffected = rowsAffected;	// Hvis <> 1, er der noget galt!
				// A zero count is reported as an error with sqlState "notfound". Any other count,
				// including one above 1, is reported as Ok.
				if (RowsAffected == 0) {
					if (_ItfResult != null) {
						string TheText = string.Format("Error step not found for deletion hash1:{0} hash2:{1}", _Hash1, _Hash2);
						CLogTrace.Instance.FwTrace(Activity.StepControl, TheText);

						cynotor.ng.guard.SendMailToProgrammer(TheText);
						_ItfResult.IQueryResult_Error(this, clientReferenceQuery, TheText, "notfound");
					}
				} else {
					if (_ItfResult != null) {
						_ItfResult.IQueryResult_Ok(this, clientReferenceQuery);
						//NuÂ skal Transaktionen committes....
					}
				}
			}
		} // INonQuery.INonQuerySuccess
		#endregion
	} // Cynotor.Ng.DbsV2.StepControl.Step.Private.QueryDeleteStep
} // Cynotor.Ng.DbsV2.StepControl.Step.Private
