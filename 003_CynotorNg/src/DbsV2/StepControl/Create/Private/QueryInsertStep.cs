/*
 * Inserts one step row into a step-control table and, in the same SQL statement, copies its
 * stepsetid, hash1 and hash2 key into the unique-key table. The outcome is then reported to the
 * caller's IQueryResult. Start binds the values and launches the insert; the pool later calls
 * INonQuerySuccess or INonQueryError. These callbacks record RowsAffected, clear the pending query
 * reference and forward the result, and Cancel can stop the query in between.
 */
using log4net;
using System;
using System.Linq;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.DbsV2.StepControl.Private;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.DbsV2.StepControl.Create.Private
{
    internal class QueryInsertStep : INonQuery
    {
        /// <summary>
        /// Callback target set by Start; Cancel nulls it so that a late callback is dropped instead
        /// of reaching the client.
        /// </summary>
        IQueryResult _ItfResult;
        /// <summary>
        /// Handle of the running query, non-null only between Start and the callback or Cancel.
        /// </summary>
        object _QueryRef;
        /// <summary>
        /// Same statement with values written inline, used only for the traces in the callbacks;
        /// the statement actually sent is queryInsert.
        /// </summary>
        string _Query;
        public void Start(object transactionObject, IQueryResult interfaceQueryResult, object clientReference, ushort stepSetId, long stepHash, StepControlTables stepControlTables, long hash1, long hash2, short priority, long userInfo = 0, CMessage userMes = null)
        {
            using (CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.StepControl, this))
                                {
                    _ItfResult = interfaceQueryResult;
                    byte[] state = null;
                    if (userMes != null)
                    {
                        // Copies exactly EncodedBufferSize bytes so the stored state has the
                        // encoded length; with no message, state stays null and the trace prints
                        // (null).
                        userMes.Encode();
                        state = new byte[userMes.EncodedBufferSize];
                        Array.Copy(userMes.EncodedBuffer, state, userMes.EncodedBufferSize);
                    }
                    CLogTrace.Instance.FwTrace(Cynotor.Ng.LogTrace.Activity.StepControl, "Attempt to insert step-> Priority:{0} StepSetId:{1} Step:{2} Hash1:{3} Hash2:{4} UserInfo:{5} State:{6}",
                                              priority, stepSetId, stepHash, hash1, hash2, userInfo, state == null ? "(null)" : Convert.ToBase64String(state));
                    // Binding is positional, so the order must match the eight ? markers:
                    // timestamp, priority, stepsetid, hash1, hash2, userinfo, step, state. The
                    // ushort stepSetId is cast to short, so 40000 is bound as -25536.
                    var parameters = new ParameterBinding[] {   new ParameterBindingUtcNow(),
                                                                new ParameterBindingInteger(priority),
                                                                new ParameterBindingInteger((short)stepSetId),
                                                                new ParameterBindingInteger(hash1),
                                                                new ParameterBindingInteger(hash2),
                                                                new ParameterBindingInteger(userInfo),
                                                                new ParameterBindingInteger(stepHash),
                                                                new ParameterBinding(System.Data.DbType.Binary, state)};
                    _Query = string.Format("with res as (select hash1,hash2,stepsetid from " +
                               " new table (insert into {0} (utctimestamp,priority,stepsetid,hash1,hash2,userinfo,step,inuse,state,fromsub,substepsetid) " +
                               "values ({1},{2},{3},{4},{5},{6},{7},0,[state],0,0))) " +
                               "select * from new table (insert into {8} select * from res)",
                               stepControlTables.ControlTableName, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fffff"),
                               priority, (short)stepSetId, hash1, hash2, userInfo, stepHash, stepControlTables.StepControlUnique);

                    // The inner insert writes the control row and returns its key through a
                    // new-table reference. The outer insert puts that key into the unique table,
                    // so a key already present fails the whole statement.
                    string queryInsert = string.Format("with res as (select hash1,hash2,stepsetid from " +
                               " new table (insert into {0} (utctimestamp,priority,stepsetid,hash1,hash2,userinfo,step,inuse,state,fromsub,substepsetid) " +
                               "values (?,?,?,?,?,?,?,0,?,0,0))) " +
                               "select * from new table (insert into {1} select * from res)",
                               stepControlTables.ControlTableName, stepControlTables.StepControlUnique);;
                
                    // 16 sits in StartNonQuery's commandTimeout position; the returned reference
                    // is kept for Cancel.
                    cynotor.ng.dbsV2.query.StartNonQuery(transactionObject, this, clientReference, out _QueryRef, queryInsert, parameters, 16);
                }
        }

        public int RowsAffected
        {
            get;
            private set;
        }

        public void Cancel()
        {
            _ItfResult = null;
            if (_QueryRef != null)
            {
                cynotor.ng.dbsV2.query.Cancel(_QueryRef);
                _QueryRef = null;
            }
        }

        void INonQuery.INonQueryError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.StepControl, this))
                                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.StepControl, _Query);
                    // SQLSTATE 23505 is a unique-key violation; re-execution on connection failure
                    // is switched off so the duplicate is reported, not rerun.
                    if (sqlState.CompareTo("23505") == 0)
                    {
                        cynotor.ng.dbsV2.query.SendFcrOnError(systemReferenceQuery, false);
                    }
                    // Cleared before notifying so a later Cancel does not target a finished query.
                    _QueryRef = null;
                    if (_ItfResult != null)
                        _ItfResult.IQueryResult_Error(this, clientReferenceQuery, description, sqlState);
                }
        }

        void INonQuery.INonQuerySuccess(object systemReferenceQuery, object clientReferenceQuery, int rowsAffected)
        {
            using (CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.StepControl, this))
                                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.StepControl, _Query);
                    _QueryRef = null;
                    // Set before IQueryResult_Ok, which receives this object, so the client can
                    // read it there.
                    RowsAffected = rowsAffected;
                    if (_ItfResult != null)
                        _ItfResult.IQueryResult_Ok(this, clientReferenceQuery);
                }
        }
    }
}
