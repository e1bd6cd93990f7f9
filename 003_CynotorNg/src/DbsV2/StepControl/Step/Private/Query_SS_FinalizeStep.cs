/*
 * Finalizes a step by moving its row out of the control table and into the passive table in one
 * statement. It uses a DELETE whose OUTPUT ... INTO clause writes the removed row, with new step,
 * user info, sequence and related values, into the passive table. Start chooses between storing a
 * new state buffer and carrying over the deleted row's state. When the transaction is PostgreSQL
 * it converts the T-SQL, then starts the statement through the shared query layer. The INonQuery
 * callbacks report to the IQueryResult given to Start and treat zero rows as "notfound". Cancel
 * stops a running query and silences those callbacks.
 */
using System;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.DbsV2.StepControl.Private;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    internal class Query_SS_FinalizeStep : INonQuery
    {
        /// <summary>
        /// Set to null by Cancel, so later callbacks report nothing.
        /// </summary>
        private IQueryResult _ItfResult;
        private object _QueryRef;
        /// <summary>
        /// The step set id and both hashes are kept only to identify the row in error and mail
        /// texts.
        /// </summary>
        private ushort _StepSetId;
        private long _Hash1;
        private long _Hash2;

        /// <summary>
        /// Because the delete and the archive insert form one statement, a failing OUTPUT INTO
        /// fails the whole statement and the row stays in the control table. inuse is always
        /// written as 0 to the passive row. With stateToSave, the passive row gets that buffer.
        /// Without it, the row keeps deleted.state.
        /// </summary>
        public void Start(object transactionObject, IQueryResult interfaceQueryResult, object clientReference, StepControlTables stepControlTables,
                            DateTime utcTimestamp, ushort currentStepSetId, long nextStepHashed, ushort subStepSetId, long hash1, long hash2, long userInfo, 
                            int sequence, StepType stepType, byte[] stateToSave = null)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                HasData = false;
                _ItfResult = interfaceQueryResult;
                _StepSetId = currentStepSetId;
                _Hash1 = hash1;
                _Hash2 = hash2;
                if (stateToSave != null)
                {
                    // The trace inlines the values, shows the buffer as [statetosave] and prints
                    // DateTime.UtcNow in place of the bound timestamp.
                    CLogTrace.Instance.FwTrace(Activity.StepControl, @"delete from {0} output {1},deleted.PRIORITY,deleted.STEPSETID,deleted.HASH1,deleted.HASH2,{2},{3},0,[statetosave],{4},{5},{6} into {7} (UTCTIMESTAMP,PRIORITY,STEPSETID,HASH1,HASH2,USERINFO,STEP,INUSE,STATE,FROMSUB,SUBSTEPSETID,SEQUENCE)where STEPSETID={8} and HASH1={9} and hash2={10}",
                                                stepControlTables.ControlTableName, DateTime.UtcNow, userInfo, nextStepHashed, stepType, subStepSetId, sequence, stepControlTables.StepControlPassive, currentStepSetId, hash1, hash2);
                    // The archived row takes the caller's utcTimestamp.
                    ParameterBinding[] parameterBits = {  new ParameterBindingTimeStamp(utcTimestamp, "@utc_time"),
                                                            new ParameterBindingInteger(nextStepHashed, "@nextstephashed"), 
                                                            new ParameterBindingInteger(userInfo, "@userinfo" ),
                                                            new ParameterBindingBuffer(stateToSave, "@statetosave" ),
                                                            new ParameterBindingInteger(Convert.ToInt16(stepType), "@steptype"),
                                                            new ParameterBindingInteger((short)subStepSetId, "@substepsetid" ),
                                                            new ParameterBindingInteger(sequence, "@sequence"),
                                                            new ParameterBindingInteger((short)currentStepSetId, "@currentstepsetid" ),
                                                            new ParameterBindingInteger( hash1, "@hash1"),
                                                            new ParameterBindingInteger( hash2, "@hash2" ),
                                                         };
                    // PRIORITY, STEPSETID, HASH1 and HASH2 are copied from the deleted row, and
                    // every other passive column comes from a parameter or the literal 0. Values
                    // are matched to the INTO column list by position, so both lists must stay in
                    // the same order.
                    string sqlMoveAndUpdateRecords = string.Format(@"delete from {0} output @utc_time,deleted.PRIORITY,deleted.STEPSETID,deleted.HASH1,deleted.HASH2,@userinfo,@nextstephashed,0,@statetosave,@steptype,@substepsetid,@sequence into {1} (UTCTIMESTAMP,PRIORITY,STEPSETID,HASH1,HASH2,USERINFO,STEP,INUSE,STATE,FROMSUB,SUBSTEPSETID,SEQUENCE)where STEPSETID=@currentstepsetid and HASH1=@hash1 and hash2 = @hash2", stepControlTables.ControlTableName, stepControlTables.StepControlPassive);
                    // When PostgreSqlDialect.IsPostgreSql reports true for the transaction, the
                    // T-SQL text is passed through FromTSql before it is started. The parameter
                    // bindings stay the same.
                    if (PostgreSqlDialect.IsPostgreSql(transactionObject))
                        sqlMoveAndUpdateRecords = PostgreSqlDialect.FromTSql(sqlMoveAndUpdateRecords);
                    cynotor.ng.dbsV2.query.StartNonQuery(transactionObject, this, clientReference,
                                            out _QueryRef, sqlMoveAndUpdateRecords, parameterBits, 5, false);
                }
                else
                {
                    CLogTrace.Instance.FwTrace(Activity.StepControl, @"delete from {0} output {1},deleted.PRIORITY,deleted.STEPSETID,deleted.HASH1,deleted.HASH2,{2},{3},0,deleted.state,{4},{5},{6} into {7} (UTCTIMESTAMP,PRIORITY,STEPSETID,HASH1,HASH2,USERINFO,STEP,INUSE,STATE,FROMSUB,SUBSTEPSETID,SEQUENCE)where STEPSETID={8} and HASH1={9} and hash2={10}",
                                                stepControlTables.ControlTableName, DateTime.UtcNow, userInfo, nextStepHashed, stepType, subStepSetId, sequence, stepControlTables.StepControlPassive, currentStepSetId, hash1, hash2);
                    // There is no state parameter here, because the output list below uses
                    // deleted.state and the previous state moves into the passive row unchanged.
                    // The step set ids are cast to short, so 40000 is bound as -25536.
                    ParameterBinding[] parameterBits = {  new ParameterBindingTimeStamp(utcTimestamp, "@utc_time"),
                                                            new ParameterBindingInteger(nextStepHashed, "@nextstephashed"), 
                                                            new ParameterBindingInteger(userInfo, "@userinfo" ),
                                                            new ParameterBindingInteger(Convert.ToInt16(stepType), "@steptype"),
                                                            new ParameterBindingInteger((short)subStepSetId, "@substepsetid" ),
                                                            new ParameterBindingInteger(sequence, "@sequence"),
                                                            new ParameterBindingInteger((short)currentStepSetId, "@currentstepsetid" ),
                                                            new ParameterBindingInteger( hash1, "@hash1"),
                                                            new ParameterBindingInteger( hash2, "@hash2" ),
                                                         };
                    string sqlMoveAndUpdateRecords = string.Format(@"delete from {0} output @utc_time,deleted.PRIORITY,deleted.STEPSETID,deleted.HASH1,deleted.HASH2,@userinfo,@nextstephashed,0,deleted.state,@steptype,@substepsetid,@sequence into {1} (UTCTIMESTAMP,PRIORITY,STEPSETID,HASH1,HASH2,USERINFO,STEP,INUSE,STATE,FROMSUB,SUBSTEPSETID,SEQUENCE)where STEPSETID=@currentstepsetid and HASH1=@hash1 and hash2 = @hash2", stepControlTables.ControlTableName, stepControlTables.StepControlPassive);
                    if (PostgreSqlDialect.IsPostgreSql(transactionObject))
                        sqlMoveAndUpdateRecords = PostgreSqlDialect.FromTSql(sqlMoveAndUpdateRecords);
                    cynotor.ng.dbsV2.query.StartNonQuery(transactionObject, this, clientReference,
                                            out _QueryRef, sqlMoveAndUpdateRecords, parameterBits, 5, false);
                }
            }
        }

        public bool HasData { get; private set; }

        public int RowsAffected { get; private set; }

        /// <summary>
        /// The receiver is cleared before cancelling, so a late callback cannot report. The query
        /// is cancelled only while its handle is still set.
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
        /// The logged and mailed text adds the step set id and hashes, but the caller gets the raw
        /// description and sqlState.
        /// </summary>
        void INonQuery.INonQueryError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _QueryRef = null;
                if (_ItfResult != null)
                {
                    string logDescription = string.Format("Set finalize step error:{0} state:{1} for stepsetid:{2} hash1:{3} hash2:{4}",description, sqlState, _StepSetId, _Hash1, _Hash2);
                    CLogTrace.Instance.FwTrace(Activity.StepControl, logDescription);
                    cynotor.ng.guard.SendMailToProgrammer(logDescription);
                    _ItfResult.IQueryResult_Error(this, clientReferenceQuery, description, sqlState);
                }
            }
        }

        /// <summary>
        /// Zero rows means no control row matched, so nothing was moved, and this is reported as
        /// "notfound". Any other count is Ok, and RowsAffected is set before either report.
        /// </summary>
        void INonQuery.INonQuerySuccess(object systemReferenceQuery, object clientReferenceQuery, int rowsAffected)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _QueryRef = null;
                RowsAffected = rowsAffected;
                if (RowsAffected == 0)
                {
                    if (_ItfResult != null)
                    {
                        string errorMessage = string.Format("Set finalize step no row found to update for stepsetid:{0} hash1:{1} hash2:{2}",_StepSetId, _Hash1, _Hash2);
                        CLogTrace.Instance.FwTrace(Activity.StepControl, errorMessage);
                        cynotor.ng.guard.SendMailToProgrammer(errorMessage);
                        _ItfResult.IQueryResult_Error(this, clientReferenceQuery, errorMessage, "notfound");
                    }
                    return;
                }
                if (_ItfResult != null)
                {
                    _ItfResult.IQueryResult_Ok(this, clientReferenceQuery);
                }
            }
        }
    }
}
