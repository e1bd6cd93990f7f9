/*
 * Reads the originating step set id and step stored in the sub-step table for one entry,
 * identified by its two hashes, its originating step set id and its UTC timestamp. Start issues a
 * parameterised select, and the pool later calls IQueryReaderData or IQueryReaderError. Exactly
 * one row is reported to the IQuery_SelectReturnValuesFromSubSteps caller as Ok. Any other row
 * count, or a query error, is traced, mailed to the programmer and reported as Error. Cancel stops
 * a pending query and detaches the caller.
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
    internal class Query_SelectReturnValuesFromSubStep : IQueryReader
    {
        object _SystemReferenceQuery = null;
        IQuery_SelectReturnValuesFromSubSteps _Itf = null;
		/// <summary>
		/// Both hashes are kept only so that error texts can name the entry.
		/// </summary>
		long _Hash1;
		long _Hash2;

        public void Start(IQuery_SelectReturnValuesFromSubSteps interfaceSelect, object databaseOrTransactionSystemReference, object clientReference, StepControlTables stepTables, DateTime utcTimeStamp, long hash1, long hash2, ushort originatingStepSetId)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _Itf = interfaceSelect;
				_Hash1 = hash1;
				_Hash2 = hash2;

                // The trace shows the values inline for reading. The executed statement below uses
                // bound parameters.
                CLogTrace.Instance.FwTrace(Activity.StepControl, "select orgstepsetid,orgstep from {0} where hash1={1} and hash2={2} and orgstepsetid={3} and timestamp={4}", stepTables.SubStepTableName, hash1, hash2, originatingStepSetId, utcTimeStamp.ToString("yyyy-MM-dd HH:mm:ss.ffffff"));
                // The ushort id is bound through short. In the default unchecked context, 40000
                // goes in as -25536, which matches the (ushort)(short) read-back in the data
                // callback.
                var bindings = new ParameterBinding[] { new ParameterBindingInteger(hash1, "@hash1"), new ParameterBindingInteger(hash2, "@hash2"), new ParameterBindingInteger((short)originatingStepSetId, "@origstepsetid"), new ParameterBindingTimeStamp(utcTimeStamp, "@utc") };
                string sql = string.Format("select orgstepsetid,orgstep from {0} where hash1=@hash1 and hash2=@hash2 and orgstepsetid=@origstepsetid and utctimestamp=@utc", stepTables.SubStepTableName);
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
                    var txt = string.Format("Query select returnvalues from substep Error:{0} for hash1:{1} hash2:{2}", description, _Hash1, _Hash2);
                    CLogTrace.Instance.FwTrace(Activity.StepControl, txt);
					cynotor.ng.guard.SendMailToProgrammer(txt);
                    _Itf.IQuery_SelectReturnValuesFromSubSteps_Error(this, clientReferenceQuery, txt);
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
                        var txt = string.Format("Query select returnvalues from substep did not return 1 row but {0} row(s) for hash1={1} and hash2={2}", data.Count(), _Hash1, _Hash2);
                        CLogTrace.Instance.FwTrace(Activity.StepControl, txt);
						cynotor.ng.guard.SendMailToProgrammer(txt);
                        _Itf.IQuery_SelectReturnValuesFromSubSteps_Error(this, clientReferenceQuery, txt);
                    }
                    return;
                }

                // This loop runs once, since the count was checked to be 1. orgstepsetid is read
                // as a short and reinterpreted as ushort, and orgstep is read as a long.
                foreach (object[] oa in data)
                {
                    if (_Itf != null)
                    {
                        _Itf.IQuery_SelectReturnValuesFromSubSteps_Ok(this, clientReferenceQuery, (ushort)(short)oa[0], (long)oa[1]);
                    }
                }
            }
        }

        #endregion
    }
}
