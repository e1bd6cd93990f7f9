/*
 * Inserts one sub-step row asynchronously into the sub-step table. The row stores a new hash pair
 * together with the originating step set id, step hash and state. Start binds the values and
 * passes the insert to the shared query layer. That layer's success or error callback forwards the
 * outcome to the IQueryResult given to Start, unless Cancel was called first. Success does not
 * look at the row count.
 */
using System;
using System.Data.SqlClient;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.DbsV2.StepControl.Private;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    internal class Query_InsertSubStep : INonQuery
    {
        /// <summary>
        /// Set to null by Cancel, so later callbacks report nothing.
        /// </summary>
        private IQueryResult _ItfResult;
        private object _QueryRef;
        private long _Hash1;
        private long _Hash2;

        /// <summary>
        /// Returns as soon as the insert is queued. originatingState is written as a binary buffer
        /// and utcTimeStamp is stored as given. originatingStepSetId is cast to short, so 40000
        /// would be stored as -25536.
        /// </summary>
        public void Start(object transactionObject, IQueryResult interfaceQueryResult, object clientReference, StepControlTables stepTables,
                            DateTime utcTimeStamp, long hash1, long hash2, ushort originatingStepSetId, long originatingStepHash, byte[] originatingState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _ItfResult = interfaceQueryResult;
                _Hash1 = hash1;
                _Hash2 = hash2;
                // The values are inlined for the trace only, with the state shown as a
                // placeholder. The real statement below uses parameters.
                CLogTrace.Instance.FwTrace(Activity.StepControl, "insert into {0} (hash1,hash2,orgstepsetid,orgstep,orgstate,utctimestamp) values ({1},{2},{3},{4},[data],{5})", stepTables.SubStepTableName, hash1, hash2, 
                                                                    originatingStepSetId, originatingStepHash, utcTimeStamp.ToString("yyyy-MM-dd HH:mm:ss.ffffff"));
                ParameterBinding[] parameterBits = { new ParameterBindingInteger(hash1, "@hash1"), 
                                                        new ParameterBindingInteger(hash2, "@hash2"),
                                                        new ParameterBindingInteger((short)originatingStepSetId, "@origstepsetid"),
                                                        new ParameterBindingInteger(originatingStepHash, "@origstep"),
                                                        new ParameterBindingBuffer(originatingState, "@origstate"),
                                                        new ParameterBindingTimeStamp(utcTimeStamp, "@utc"),
                                                            };
                string sqlInsert = string.Format(@"insert into {0} (hash1,hash2,orgstepsetid,orgstep,orgstate,utctimestamp) values (@hash1,@hash2,@origstepsetid,@origstep,@origstate,@utc)", stepTables.SubStepTableName);
                cynotor.ng.dbsV2.query.StartNonQuery(transactionObject, this, clientReference,
                                        out _QueryRef, sqlInsert, parameterBits, 16, false);
            }
        }

        public int RowsAffected { get; private set; }

        /// <summary>
        /// Drops the result receiver before cancelling, so nothing is reported afterwards. The
        /// handle is cancelled only while a query is running.
        /// </summary>
        public void Cancel()
        {
            _ItfResult = null;
            if (_QueryRef != null)
            {
                cynotor.ng.dbsV2.query.Cancel(_QueryRef);
                _QueryRef = null;
            }
        }

        /// <summary>
        /// The caller gets the message with the hashes added, not the raw database description,
        /// while sqlState is passed through. Tracing and mail are skipped once Cancel has run.
        /// </summary>
        void INonQuery.INonQueryError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _QueryRef = null;
                if (_ItfResult != null)
                {
                    var errorMessage = string.Format("Error insert substep:{0} Hash1:{1} Hash2:{2}", description, _Hash1, _Hash2);
                    CLogTrace.Instance.FwTrace(Activity.StepControl, errorMessage);
                    cynotor.ng.guard.SendMailToProgrammer(errorMessage);
                    _ItfResult.IQueryResult_Error(this, clientReferenceQuery, errorMessage, sqlState);
                }
            }
        }

        /// <summary>
        /// Every row count, 0 included, is reported as Ok. RowsAffected lets the caller check how
        /// many rows were actually inserted.
        /// </summary>
        void INonQuery.INonQuerySuccess(object systemReferenceQuery, object clientReferenceQuery, int rowsAffected)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _QueryRef = null;
                RowsAffected = rowsAffected;
                if (_ItfResult != null)
                {
                    _ItfResult.IQueryResult_Ok(this, clientReferenceQuery);
                }
            }
        }
    }
}
