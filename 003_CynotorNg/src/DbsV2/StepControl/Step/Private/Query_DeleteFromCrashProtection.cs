/*
 * Removes one crash-protection entry, matched on step set, both hashes and step, from the
 * crashed-step table and reports the result to an IQuery_DeleteFromCrashProtection. Start keeps
 * the keys and the table set because the error callback needs them to rebuild the entry. It then
 * starts the delete on the given pool-or-mirror reference rather than on a transaction. When the
 * delete fails, the entry is handed to CrashProtectionStores instead, a programmer mail is sent,
 * and the failure is reported. A delete that removes no row is also reported as a failure.
 */
namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
	using System;
	using Cynotor.Ng.DbsV2.ConnectionPool;
	using Cynotor.Ng.DbsV2.ConnectionPool.Query;
	using Cynotor.Ng.DbsV2.StepControl.Private;
	using Cynotor.Ng.LogTrace;
	using Cynotor.Ng.DbsV2.StepControl.Private.CrashProtection;


	internal class Query_DeleteFromCrashProtection : INonQuery
	{
		private IQuery_DeleteFromCrashProtection _Itf;
		/// <summary>
		/// Set by StartNonQuery and cleared in both callbacks; this class offers no Cancel.
		/// </summary>
		private object _SystemRefQuery = null;
		private Int64 _Hash1;
		private Int64 _Hash2;
		private UInt16 _StepSetId;
		private Int64 _Step;
		private StepControlTables _StepControlTables;
		

		
		// 2011-02-15: Slette i OldStepSet er ikke relevant for CrashProtection
		public void Start(
			IQuery_DeleteFromCrashProtection interfaceDeleteFromCrashProtection,
			object clientReference,
			object systemReferencePoolOrMirror,
			StepControlTables stepControlTables,
			UInt16 stepSetId,
			Int64 hash1,
			Int64 hash2,
			Int64 step
		){
			_Itf = interfaceDeleteFromCrashProtection;
			_Hash1 = hash1;
			_Hash2 = hash2;
			_StepSetId = stepSetId;
			_Step = step;
			// Kept so a failed delete can pass the same table set to AddCrashEntry.
			_StepControlTables = stepControlTables;

			CLogTrace.Instance.FwTrace(Activity.StepControl, "delete from {0} where stepsetid={1} and hash1={2} and hash2={3} and step={4}", stepControlTables.CrashedStepTableName, stepSetId, hash1, hash2, step);

			string QueryText;
			ParameterBinding[] ParameterList;

			ParameterList = new ParameterBinding[] { 
				new ParameterBindingInteger((Int16)stepSetId,"@stepsetid"),
				new ParameterBindingInteger(hash1,"@hash1"),
				new ParameterBindingInteger(hash2,"@hash2"),
				new ParameterBindingInteger(step,"@step")
			};

			QueryText = string.Format("delete from {0} where stepsetid=@stepsetid and hash1=@hash1 and hash2=@hash2 and step=@step", stepControlTables.CrashedStepTableName);
			
			// The delete runs on the pool-or-mirror reference passed in, not on a transaction
			// object as the step queries do.
			cynotor.ng.dbsV2.query.StartNonQuery(
				systemReferencePoolOrMirror,
				this,
				clientReference,
				out _SystemRefQuery,
				QueryText, ParameterList);
		}



		#region INonQuery interface
		void INonQuery.INonQueryError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
		{
			_SystemRefQuery = null;

			string TheText = string.Format("Error:{0} when deleting crashentry hash1:{1} hash2:{2}", description, _Hash1, _Hash2);
			CLogTrace.Instance.FwTrace(Activity.StepControl, TheText);

			// Nothing to recover anyway, recover in passive
			CrashProtectionStores.CrashEntry ce = new CrashProtectionStores.CrashEntry();
			// The entry carries the same four keys the delete used, so it names the same step as
			// the failed delete.
			ce.StepSetId = _StepSetId;
			ce.Step = _Step;
			ce.Hash1 = _Hash1;
			ce.Hash2 = _Hash2;

			// A false return only extends the mail and failure text; the failure is reported
			// either way.
			if(!CrashProtectionStores.Instance.AddCrashEntry(_StepControlTables, ce)){
				TheText += " could not store in crashprotectionstore either??";
			}

			cynotor.ng.guard.SendMailToProgrammer(TheText);
			_Itf.IQuery_DeleteFromCrashProtection_Failed(this, clientReferenceQuery, TheText, sqlState);
		} // INonQuery.INonQueryError



		void INonQuery.INonQuerySuccess(object systemReferenceQuery, object clientReferenceQuery, int rowsAffected)
		{
			_SystemRefQuery = null;

			// Zero rows means no entry matched. The caller gets a failure with sqlState
			// "notfound", and, unlike the error path, nothing is added to CrashProtectionStores.
			if (rowsAffected == 0) {
				string TheText = string.Format("Record not found when deleting crashentry hash1:{0} hash2:{1}", _Hash1, _Hash2);
				CLogTrace.Instance.FwTrace(Activity.StepControl, TheText);

				cynotor.ng.guard.SendMailToProgrammer(TheText);
				_Itf.IQuery_DeleteFromCrashProtection_Failed(this, clientReferenceQuery, TheText, "notfound");
			} else {
				_Itf.IQuery_DeleteFromCrashProtection_Success(this, clientReferenceQuery);
			}
		}
		#endregion
	} // Cynotor.Ng.DbsV2.StepControl.Step.Private.Query_DeleteFromCrashProtection
} // Cynotor.Ng.DbsV2.StepControl.Step.Private
