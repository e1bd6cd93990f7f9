namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
	using System;
	using Cynotor.Ng.DbsV2.ConnectionPool;
	using Cynotor.Ng.DbsV2.ConnectionPool.Query;
	using Cynotor.Ng.DbsV2.StepControl.Private;
	using Cynotor.Ng.LogTrace;

	/// <summary>
	/// Writes one row to the step history table for a processed step; any row count counts as
	/// success.
	/// </summary>
	internal class QueryInsertHistory : INonQuery
	{
		private IQueryResult _ItfResult;
		private object _QueryRef = null;

		public void Start(
			object transactionObject,
			IQueryResult interfaceQueryResult,
			object clientReference,
			UInt16 stepSetIdProcessed,
			Int64 stepProcessed,
			UInt16 nextStepSetId,
			Int64 nextStepName,
			StepControlTables stepControlTables,
			DateTime dateTime,
			Int64 hash1,
			Int64 hash2,
			
			//2014-08-18: Added - we need this for hurparallel tracking purposes 
			Int32 sequence,

			Int64 userInfo = 0, //2014-12-08: Added
			string comment = "" //2021-07-27: Added - This comment is stored into step_history. This is free to use on completion of a step.
		){
			
			// The trace inlines the comment before it is truncated, so the trace can show more
			// text than is actually stored.
			using(CLogTrace.FwFunctionEntry(Activity.StepControl, this)){
				_ItfResult = interfaceQueryResult;

				CLogTrace.Instance.FwTrace(Activity.StepControl,
					"insert into {0} (utcexecutetime,hash1,hash2,userinfo,stepsetid,step,nextstepsetid,nextstep,machineid,comment,sequence) values ({1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11})", 

					stepControlTables.HistoryTableName,
					dateTime.ToString("yyyy-MM-dd HH:mm:ss.ffffff"),
					hash1,
					hash2,
					userInfo,
					stepSetIdProcessed,
					stepProcessed,
					nextStepSetId,
					nextStepName,
					Environment.MachineName + "[" + cynotor.ng.ApplicationInstance + "]",
					comment,
					sequence // 2014-08-18: Added - We want to track changes for sequencing steps
				);

				//Max 80 chars of the comment or binary data is stored.
				comment = comment.TruncateBinary(System.Text.Encoding.UTF8,80); //2021-07-27: To prevent error of exceeding column max chars, we truncate it before storing.

				//Max 30 chars of the machine id or remote agent hostname is stored.
				string messageId = (Environment.MachineName+"["+cynotor.ng.ApplicationInstance+"]").TruncateBinary(System.Text.Encoding.UTF8,30); 

				// Comment is cut to 80 and machine id to 30 by a UTF-8 binary length, so the fixed
				// column widths are not exceeded even with multibyte characters.
				ParameterBinding[] ParameterList = new ParameterBinding[] { 
					new ParameterBindingTimeStamp(dateTime,"@utc"),
					new ParameterBindingInteger(hash1,"@hash1"),
					new ParameterBindingInteger(hash2,"@hash2"),
					new ParameterBindingInteger(userInfo,"@userinfo"),
					new ParameterBindingInteger((Int16)stepSetIdProcessed,"@stepsetid"),
					new ParameterBindingInteger(stepProcessed,"@step"),
					new ParameterBindingInteger((Int16)nextStepSetId,"@nextstepsetid"),
					new ParameterBindingInteger(nextStepName,"@nextstep"),
					new ParameterBindingString(messageId ,"@machineid"),
					new ParameterBindingString(comment,"@comment"),
					// 2014-08-18: Added - We want to track changes for sequencing steps
					new ParameterBindingInteger(sequence,"@sequence")
				};
				string SqlString = string.Format("insert into {0} (utcexecutetime,hash1,hash2,userinfo,stepsetid,step,nextstepsetid,nextstep,machineid,comment,sequence) values (@utc,@hash1,@hash2,@userinfo,@stepsetid,@step,@nextstepsetid,@nextstep,@machineid,@comment,@sequence)", stepControlTables.HistoryTableName);

				cynotor.ng.dbsV2.query.StartNonQuery(
					transactionObject,
					this,	// Is the callback-object
					clientReference,
					out _QueryRef,
					SqlString,
					ParameterList
				);
			}
		} // QueryInsertHistory.Start



		/// <returns>RowsAffected</returns>
		public Int32 RowsAffected{get; private set;}



		public void Cancel()
		{
			_ItfResult = null;

			if (_QueryRef != null) {
				cynotor.ng.dbsV2.query.Cancel(_QueryRef);

				_QueryRef = null;
			}
		} // Query.Cancel





		#region INonQuery interface
		/// <summary>
		/// History errors are passed straight through without mail, unlike the other step queries.
		/// </summary>
		void INonQuery.INonQueryError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
		{
			using (CLogTrace.FwFunctionEntry(Activity.StepControl, this)) {
				CLogTrace.Instance.FwTraceFunctionParameter(Activity.StepControl, "description ", description);
				CLogTrace.Instance.FwTraceFunctionParameter(Activity.StepControl, "sqlstate    ", sqlState);

				_QueryRef = null;

				if (_ItfResult != null) {
					_ItfResult.IQueryResult_Error(this, clientReferenceQuery, description, sqlState);
				}
		    }
		} // INonQuery.INonQueryError


		void INonQuery.INonQuerySuccess(object systemReferenceQuery, object clientReferenceQuery, int rowsAffected)
		{
			using (CLogTrace.FwFunctionEntry(Activity.StepControl, this)) {
				_QueryRef = null;

				RowsAffected = rowsAffected;
				if (_ItfResult != null) {
					_ItfResult.IQueryResult_Ok(this, clientReferenceQuery);
					//NuÂ skal Transaktionen committes....
				}
		    }
		} // INonQuery.INonQuerySuccess
		#endregion
	} // Cynotor.Ng.DbsV2.StepControl.Step.Private.QueryInsertHistory
} // Cynotor.Ng.DbsV2.StepControl.Step.Private
