/*
 * Inserts a step's stepsetid, hash1 and hash2 key into the unique-key table and, through that
 * statement's OUTPUT clause, writes the full step row into the control table. The outcome is then
 * reported to the caller's IQueryResult. The statement is written in T-SQL with named parameters
 * and is converted by PostgreSqlDialect when the transaction is on PostgreSQL. Start launches it,
 * the callbacks record RowsAffected, clear the query reference and forward the result, and Cancel
 * can stop it in between.
 */
using log4net;
using System;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.DbsV2.ConnectionPool.Query.Private;
using Cynotor.Ng.DbsV2.StepControl.Private;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.StepControl.Create.Private
{
    internal class Query_SS_InsertStep : INonQuery
    {
        /// <summary>
        /// Callback target; Cancel nulls it so a callback arriving afterwards is not forwarded.
        /// </summary>
        IQueryResult _ItfResult;
        /// <summary>
        /// Handle of the running query, non-null only between Start and the callback or Cancel.
        /// </summary>
        object _QueryRef;
        string _Query;
        public void Start(object transactionObject, IQueryResult interfaceQueryResult, object clientReference, ushort stepSetId, long stepHash,
                            StepControlTables stepControlTables, long hash1, long hash2, short priority, long userInfo = 0, byte[] userMes = null)
        {
            using (CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.StepControl, this))
                                {
                    _ItfResult = interfaceQueryResult;
                    // Parameters are bound by name, so their order need not follow the statement.
                    // userMes is bound as the already-encoded state, possibly null. stepSetId goes
                    // from ushort to short, so 40000 becomes -25536.
                    var parameters = new ParameterBinding[] {   new ParameterBindingUtcNow("@utc"),
                                                                new ParameterBindingInteger(priority, "@priority"),
                                                                new ParameterBindingInteger(userInfo, "@userinfo"),
                                                                new ParameterBindingInteger(stepHash, "@step"),
                                                                new ParameterBinding(System.Data.DbType.Binary, userMes, "@state"),
                                                                new ParameterBindingInteger((short)stepSetId, "@stepsetid" ),
                                                                new ParameterBindingInteger(hash1, "@hash1" ),
                                                                new ParameterBindingInteger(hash2, "@hash2")};

                    // Copy with values written inline, used only for the callback traces;
                    // queryInsert is what runs.
                    _Query = string.Format("insert into {0} (STEPSETID,HASH1,HASH2) output inserted.STEPSETID, inserted.HASH1, inserted.HASH2," +
                                           "{1},{2},{3},{4},0,[state],0,0,0 into {5} (stepsetid,hash1,hash2,utctimestamp,priority,userinfo,step,inuse,state,fromsub,substepsetid,sequence) " +
                                           "values ({6},{7},{8})",
                                                stepControlTables.StepControlUnique, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fffff"),
                                                priority, userInfo, stepHash, stepControlTables.ControlTableName,
                                                (short)stepSetId, hash1, hash2);

                    // The unique table is the insert target and the control row comes only from
                    // OUTPUT ... INTO, so an existing key makes the single statement fail and
                    // neither table gains a row. inuse, fromsub, substepsetid and sequence are
                    // written as 0.
                    string queryInsert = string.Format("insert into {0} (STEPSETID,HASH1,HASH2) output inserted.STEPSETID, inserted.HASH1, inserted.HASH2," +
                                                       "@utc,@priority,@userinfo,@step,0,@state,0,0,0 into {1} (stepsetid,hash1,hash2,utctimestamp,priority,userinfo,step,inuse,state,fromsub,substepsetid,sequence) " +
                                                       "values (@stepsetid,@hash1,@hash2)", stepControlTables.StepControlUnique, stepControlTables.ControlTableName,
                                                (short)stepSetId, hash1, hash2);

                    // Only PostgreSQL connections get the rewritten text; any other connection
                    // runs the T-SQL as built.
                    if (PostgreSqlDialect.IsPostgreSql(transactionObject))
                        queryInsert = PostgreSqlDialect.FromTSql(queryInsert);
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
                    // 2627 and 2601 are SQL Server duplicate-key errors and 23505 is the SQLSTATE
                    // unique violation, covering both dialects. For these, re-execution on
                    // connection failure is turned off so the duplicate is reported.
                    if (sqlState.CompareTo("2627") == 0 || sqlState.CompareTo("2601") == 0 || sqlState.CompareTo("23505") == 0)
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
                    // read the count there.
                    RowsAffected = rowsAffected;
                    if (_ItfResult != null)
                        _ItfResult.IQueryResult_Ok(this, clientReferenceQuery);
                }
        }
    }
}
