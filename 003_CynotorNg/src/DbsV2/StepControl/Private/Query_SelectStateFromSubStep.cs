/*
 * Reads the stored orgstate bytes of one sub-step entry, identified by its two hashes, its
 * originating step set id and its UTC timestamp. Start issues a parameterised select, and the pool
 * later calls IQueryReaderData or IQueryReaderError. Exactly one row is reported to the
 * IQuery_SelectStateFromSubStep caller as Ok, with the bytes or with null for a NULL column. Any
 * other row count, or a query error, is traced, mailed to the programmer and reported as Error.
 * Cancel stops a pending query and detaches the caller.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Cynotor.Ng;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.DbsV2;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    internal class Query_SelectStateFromSubStep : IQueryReader
    {
        object _SystemReferenceQuery = null;
        IQuery_SelectStateFromSubStep _Itf = null;
		/// <summary>
		/// Both hashes are kept only so that error texts can name the entry.
		/// </summary>
		long _Hash1;
		long _Hash2;

        public void Start(IQuery_SelectStateFromSubStep interfaceSelect, object databaseOrTransactionSystemReference, object clientReference, StepControlTables stepTables, DateTime utcTimeStamp, long hash1, long hash2, ushort originatingStepSetId)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _Itf = interfaceSelect;
				_Hash1 = hash1;
				_Hash2 = hash2;

                // The trace shows the values inline, with the timestamp to microseconds. The
                // statement actually run uses the bound parameters below.
                CLogTrace.Instance.FwTrace(Activity.StepControl, "select orgstate from {0} where hash1={1} and hash2={2} and orgstepsetid={3} and utcTime={4}", stepTables.SubStepTableName, hash1, hash2, originatingStepSetId, utcTimeStamp.ToString("yyyy-MM-dd HH:mm:ss.ffffff"));
                // The ushort id is bound through short. In the default unchecked context, values
                // above 32767 go in as negative numbers, for example 40000 as -25536.
                var bindings = new ParameterBinding[] { new ParameterBindingInteger(hash1, "@hash1"), new ParameterBindingInteger(hash2, "@hash2"), new ParameterBindingInteger((short)originatingStepSetId, "@origstepsetid"), new ParameterBindingTimeStamp(utcTimeStamp, "@utc") };
                string sql = string.Format("select orgstate from {0} where hash1=@hash1 and hash2=@hash2 and orgstepsetid=@origstepsetid and utctimestamp=@utc", stepTables.SubStepTableName);
                cynotor.ng.dbsV2.query.StartReader(databaseOrTransactionSystemReference, this, clientReference, out _SystemReferenceQuery, sql, 1, bindings);
            }
        }

        /// <summary>
        /// Clearing _Itf afterwards turns any callback that still arrives into a no-op.
        /// </summary>
        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                if (_SystemReferenceQuery != null)
                {
                    cynotor.ng.dbsV2.query.Cancel(_SystemReferenceQuery);
                    _SystemReferenceQuery = null;
                }
            }
			if(_Itf != null)
			{
				_Itf = null;
			}
        }

        #region IQueryReader Members

        void IQueryReader.IQueryReaderError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _SystemReferenceQuery = null;
                // Tracing, mail and reporting happen only while a caller is attached. After
                // Cancel, an error is dropped silently.
                if (_Itf != null)
                {
                    var txt = string.Format("Query select state from substep error:{0} for hash1:{1} hash2:{2}", description, _Hash1, _Hash2);
                    CLogTrace.Instance.FwTrace(Activity.StepControl, txt);
					cynotor.ng.guard.SendMailToProgrammer(txt);
                    _Itf.IQuery_SelectStateFromSubStep_Error(this, clientReferenceQuery, txt);
                }
            }
        }

        void IQueryReader.IQueryReaderData(object systemReferenceQuery, object clientReferenceQuery, IEnumerable<object[]> data, bool endOfData)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _SystemReferenceQuery = null;
				// check if we have exactly 1 row
                if (data.Count() != 1)
                {
                    if (_Itf != null)
                    {
                        // Zero rows and several rows both end here, and the text carries the
                        // actual count.
                        var txt = string.Format("Query select state from substep did not return 1 row but {0} row(s) for hash1={1} and hash2={2}", data.Count(), _Hash1, _Hash2);
                        CLogTrace.Instance.FwTrace(Activity.StepControl, txt);
						cynotor.ng.guard.SendMailToProgrammer(txt);
                        _Itf.IQuery_SelectStateFromSubStep_Error(this, clientReferenceQuery, txt);
                    }
                    return;
                }

                foreach (object[] oa in data)
                {
								// A NULL orgstate is passed on as null rather than cast, so
								// callers of Ok must accept a null state.
								if(oa[0].GetType()!=typeof(DBNull))
								{
                    if (_Itf != null)
                    {
                        _Itf.IQuery_SelectStateFromSubStep_Ok(this, clientReferenceQuery, (byte[])oa[0]);
                    }
								}
								else
								{
                    if (_Itf != null)
                    {
                        _Itf.IQuery_SelectStateFromSubStep_Ok(this, clientReferenceQuery, null);
                    }
								}
                }
            
            }
        }

        #endregion
    }
}
