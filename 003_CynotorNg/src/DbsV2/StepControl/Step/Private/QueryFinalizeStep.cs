/*
 * Moves a step row from the control table to the passive table in one asynchronous statement and
 * passes the outcome to an IQueryResult. Start records the keys used in messages and picks one of
 * two SQL variants, depending on whether new state bytes are supplied. It then binds the values
 * and starts the non-query with this object as the callback. The query layer then calls
 * INonQueryError or INonQuerySuccess. Each of these clears the pending reference. Unless Cancel
 * has nulled the result interface, the error path traces, mails and reports, and the success path
 * reports Ok or a "notfound" error.
 */
namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
	using System;
	using Cynotor.Ng.DbsV2.ConnectionPool;
	using Cynotor.Ng.DbsV2.ConnectionPool.Query;
	using Cynotor.Ng.DbsV2.StepControl.Private;
	using Cynotor.Ng.LogTrace;

	internal class QueryFinalizeStep : INonQuery
	{
		private IQueryResult _ItfResult;
		private object _QueryRef = null;
		/// <summary>
		/// Set in Start and used only to build the error texts.
		/// </summary>
		UInt16 _StepSetId;
		Int64 _Hash1;
		Int64 _Hash2;

		public void Start(
			object transactionObject,
			IQueryResult interfaceQueryResult,
			object clientReference,
			StepControlTables stepControlTables,
			DateTime utcTimestamp,	// 2013-03-08: Added - the client needs to suppply this value now
			UInt16 currentStepSetId,
			Int64 nextStepHashed,
			//2014-01-14: Added - we need this to support host redirection
			UInt16 subStepSetId, //for substeps
			Int64 hash1,
			Int64 hash2,
			
			//2014-07-01: Added - we need this for hurparallel
			Int64 userInfo,

			//2014-08-01: Added - we need this for hurparallel for tracking purposes
			int sequence,

			StepType stepType,
			byte[] stateToSave = null
		){
			using(CLogTrace.FwFunctionEntry(Activity.StepControl, this)){
					HasData = false;
					_ItfResult = interfaceQueryResult;

					_StepSetId = currentStepSetId;
					_Hash1 = hash1;
					_Hash2 = hash2;

					string QueryText;
					ParameterBinding[] ParameterList;

					// When stateToSave is given, the new passive row gets those bytes as its
					// state. When it is null, the state column is copied from the deleted control
					// row.
					if ( stateToSave != null ) {
						CLogTrace.Instance.FwTrace(Activity.StepControl,
							"with res (utctimestamp,priority,stepsetid,hash1,hash2,userinfo,step,inuse,state,fromsub,substepsetid,sequence) as (select {0},priority,stepsetid,hash1,hash2,{1},{2},0,<data>,{3},{4},{5} from old table (delete from {6} where stepsetid={7} and hash1={8} and hash2={9}))select count(*) from new table (insert into {10} (utctimestamp,priority,stepsetid,hash1,hash2,userinfo,step,inuse,state,fromsub,substepsetid,sequence) select * from res)",
							DateTime.UtcNow,
							userInfo,
							nextStepHashed,
							stepType,
							subStepSetId,
							sequence,
							stepControlTables.ControlTableName,
							currentStepSetId,
							hash1,
							hash2,
							stepControlTables.StepControlPassive);
						// The timestamp is the caller's utcTimestamp.
						ParameterList = new ParameterBinding[] { 
							new ParameterBindingTimeStamp(utcTimestamp,"@utc_time"),
							new ParameterBindingInteger(nextStepHashed,"@nextstephashed"),
							new ParameterBindingInteger(userInfo,"@userinfo"),
							new ParameterBindingBuffer(stateToSave,"@statetosave"),
							new ParameterBindingInteger(Convert.ToInt16(stepType),"@steptype"),
							new ParameterBindingInteger((Int16)subStepSetId,"@substepsetid"),
							new ParameterBindingInteger(sequence,"@sequence"),
							new ParameterBindingInteger((Int16)currentStepSetId,"@currentstepsetid"),
							new ParameterBindingInteger(hash1,"@hash1"),
							new ParameterBindingInteger(hash2,"@hash2")
						};
						// The deleted row supplies priority, stepsetid, hash1 and hash2. Every
						// other column comes from a parameter: utctimestamp is utcTimestamp, step
						// becomes nextStepHashed, inuse is reset to 0, and fromsub holds the step
						// type. Because the insert selects from the rows the delete removed, a
						// passive row is created only for a control row that actually matched.
						// When nothing matched, count(*) over the inserted rows is 0.
						QueryText = string.Format("with res (utctimestamp,priority,stepsetid,hash1,hash2,userinfo,step,inuse,state,fromsub,substepsetid,sequence) as (select @utc_time,priority,stepsetid,hash1,hash2,@userinfo,@nextstephashed,0,@statetosave,@steptype,@substepsetid,@sequence from old table (delete from {0} where stepsetid=@currentstepsetid and hash1=@hash1 and hash2=@hash2))select count(*) from new table (insert into {1} (utctimestamp,priority,stepsetid,hash1,hash2,userinfo,step,inuse,state,fromsub,substepsetid,sequence) select * from res)", stepControlTables.ControlTableName, stepControlTables.StepControlPassive);
					} else {
						CLogTrace.Instance.FwTrace(Activity.StepControl,
						"with res (utctimestamp,priority,stepsetid,hash1,hash2,userinfo,step,inuse,state,fromsub,substepsetid,sequence) as (select {0},priority,stepsetid,hash1,hash2,{1},{2},0,state,{3},{4},{5} from old table (delete from {6} where stepsetid={7} and hash1={8} and hash2={9}))select count(*) from new table (insert into {10} (utctimestamp,priority,stepsetid,hash1,hash2,userinfo,step,inuse,state,fromsub,substepsetid,sequence) select * from res)",
							DateTime.UtcNow,
							userInfo,
							nextStepHashed,
							stepType,
							subStepSetId,
							sequence,
							stepControlTables.ControlTableName,
							currentStepSetId,
							hash1,
							hash2,
							stepControlTables.StepControlPassive);
						// These are the same bindings as the other branch, without @statetosave.
						// Convert.ToInt16 turns the StepType enum into its numeric value and
						// throws OverflowException if that value lies outside Int16. The (Int16)
						// casts of the UInt16 ids wrap values above 32767 to negatives in an
						// unchecked context.
						ParameterList = new ParameterBinding[] { 
							new ParameterBindingTimeStamp(utcTimestamp,"@utc_time"),
							new ParameterBindingInteger(nextStepHashed,"@nextstephashed"),
							new ParameterBindingInteger(userInfo,"@userinfo"),
							new ParameterBindingInteger(Convert.ToInt16(stepType),"@steptype"),
							new ParameterBindingInteger((Int16)subStepSetId,"@substepsetid"),
							new ParameterBindingInteger(sequence,"@sequence"),
							new ParameterBindingInteger((Int16)currentStepSetId,"@currentstepsetid"),
							new ParameterBindingInteger(hash1,"@hash1"),
							new ParameterBindingInteger(hash2,"@hash2")
						};
						QueryText = string.Format("with res (utctimestamp,priority,stepsetid,hash1,hash2,userinfo,step,inuse,state,fromsub,substepsetid,sequence) as (select @utc_time,priority,stepsetid,hash1,hash2,@userinfo,@nextstephashed,0,state,@steptype,@substepsetid,@sequence from old table (delete from {0} where stepsetid=@currentstepsetid and hash1=@hash1 and hash2=@hash2))select count(*) from new table (insert into {1} (utctimestamp,priority,stepsetid,hash1,hash2,userinfo,step,inuse,state,fromsub,substepsetid,sequence) select * from res)", stepControlTables.ControlTableName, stepControlTables.StepControlPassive);
					}

					// Unlike the other queries in these classes, this call passes a trailing
					// argument of 5 to StartNonQuery.
					cynotor.ng.dbsV2.query.StartNonQuery(
						transactionObject,
						this,	// Is the callback-object
						clientReference,
						out _QueryRef,
						QueryText,
						ParameterList,
						5
					);

			}
		} // QueryFinalizeStep.Start



		public Boolean HasData{get; private set;}
		/// <returns>RowsAffected</returns>
		public Int32 RowsAffected{get; private set;}





		public void Cancel()
		{
			// Nulling the interface first means a callback already on its way still clears
			// _QueryRef but reports nothing.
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
				// The query has ended either way, so Cancel must no longer try to cancel it.
				_QueryRef = null;

				if (_ItfResult != null) {
					string TheText = string.Format("Set finalize step error:{0} state:{1} for stepsetid:{2} hash1:{3} hash2:{4}", description, sqlState, _StepSetId, _Hash1, _Hash2);
					CLogTrace.Instance.FwTrace(Activity.StepControl, TheText);

					cynotor.ng.guard.SendMailToProgrammer(TheText);
					// Unlike the delete step, the client receives the raw description and
					// sqlState. The composed text with the set id and hashes goes only to the
					// trace and the mail.
					_ItfResult.IQueryResult_Error(this, clientReferenceQuery, description, sqlState);
				}
		    }
		} // INonQuery.INonQueryError



		void INonQuery.INonQuerySuccess(object systemReferenceQuery, object clientReferenceQuery, int rowsAffected)
		{
			using (CLogTrace.FwFunctionEntry(Activity.StepControl, this)) {
				_QueryRef = null;

				RowsAffected = rowsAffected;	// Hvis <> 1, er der noget galt!
				// Zero means no control row matched currentStepSetId, hash1 and hash2, so nothing
				// was moved. This is reported as an error with sqlState "notfound", and any
				// non-zero count is reported as Ok.
				if (RowsAffected == 0) {
					if (_ItfResult != null) {
						string TheText = string.Format("Set finalize step no row found to update for stepsetid:{0} hash1:{1} hash2:{2}", _StepSetId, _Hash1, _Hash2);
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
	} // Cynotor.Ng.DbsV2.StepControl.Step.Private.QueryFinalizeStep
} // Cynotor.Ng.DbsV2.StepControl.Step.Private
