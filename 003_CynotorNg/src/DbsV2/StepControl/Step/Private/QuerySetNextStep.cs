/*
 * Moves one step-control row on to its next step with a single asynchronous UPDATE on the control
 * table, selecting the row by step set id and the two hashes. Start keeps the callback target and
 * the hashes, builds the parameter list and hands the statement to the shared query layer. It
 * stores the handle that layer returns in _QueryRef. The layer later calls INonQuerySuccess or
 * INonQueryError, and these pass the outcome to the IQueryResult given to Start. An update that
 * touches no row is reported as an error with sqlState "notfound". Cancel can be called before a
 * callback arrives to stop both the query and any report.
 */
using System;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.DbsV2.StepControl.Private;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.StepControl.Step.Private
{
    internal class QuerySetNextStep : INonQuery
    {
        /// <summary>
        /// Receives the final outcome. Cancel sets it to null, so callbacks that arrive afterwards
        /// are dropped instead of reported.
        /// </summary>
        private IQueryResult _ItfResult;
        /// <summary>
        /// Handle from StartNonQuery that is non-null only while the statement runs. Both callbacks
        /// and Cancel clear it, so a finished query is never cancelled.
        /// </summary>
        private object _QueryRef;
        /// <summary>
        /// The two hashes are kept only so that error and mail texts can name the row.
        /// </summary>
        private long _Hash1;
        private long _Hash2;

        /// <summary>
        /// Returns as soon as the update is queued, and the result comes back through the INonQuery
        /// callbacks. currentStepSetId, hash1 and hash2 select the row, the other arguments are
        /// written into it, and inuse is always reset to 0. With stateToSave, the buffer replaces
        /// the stored state and the caller's utcTimestamp is written. Without it, the state column
        /// is not touched and the timestamp comes from ParameterBindingUtcNow, so utcTimestamp is
        /// not used on that path.
        /// </summary>
        public void Start(object transactionObject, IQueryResult interfaceQueryResult, object clientReference, StepControlTables stepControlTables,
                            DateTime utcTimestamp, ushort currentStepSetId, long nextStepHashed, ushort subStepSetId, long hash1, long hash2, long userInfo, 
                            int sequence, StepType stepType, byte[] stateToSave = null)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                HasData = false;
                _ItfResult = interfaceQueryResult;
                _Hash1 = hash1;
                _Hash2 = hash2;
                if (stateToSave != null)
                {
                    // The trace inlines the values, shows the state buffer only as a placeholder
                    // and prints the timestamp with six fractional digits.
                    CLogTrace.Instance.FwTrace(Activity.StepControl, "update {0} set utctimestamp={1}, step={2}, inuse=0, UserInfo={3}, state=<data>, fromsub={4}, substepsetid={5}, sequence={6} where stepsetid={7} and hash1={8} and hash2={9}",
                                                    stepControlTables.ControlTableName, utcTimestamp.ToString("yyyy-MM-dd HH:mm:ss.ffffff"), nextStepHashed, userInfo, stepType, subStepSetId, sequence, currentStepSetId, hash1, hash2);
                    // The ushort step set ids are cast to short for the integer binding, and in an
                    // unchecked context values above 32767 wrap, so 40000 is bound as -25536.
                    // Convert.ToInt16 on stepType throws OverflowException if the enum's value
                    // lies outside the short range.
                    ParameterBinding[] parameterBits = {  new ParameterBindingTimeStamp(utcTimestamp, "@utc"),
                                                            new ParameterBindingInteger(nextStepHashed, "@nextstep"),
                                                            new ParameterBindingInteger(userInfo, "@userinfo" ),
                                                            new ParameterBindingBuffer(stateToSave, "@state"),
                                                            new ParameterBindingInteger(Convert.ToInt16(stepType), "@steptype"),
                                                            new ParameterBindingInteger((short)subStepSetId, "@substepsetid" ),
                                                            new ParameterBindingInteger(sequence, "@sequence"),
                                                            new ParameterBindingInteger((short)currentStepSetId, "@currentstepsetid" ),
                                                            new ParameterBindingInteger(hash1, "@hash1"),
                                                            new ParameterBindingInteger(hash2, "@hash2"),
                                                         };
                    // Only the table name is formatted into the text. Every value goes through a
                    // named parameter that must match a binding above.
                    string sqlUpdateRecords = string.Format(@"update {0} set utctimestamp=@utc, step=@nextstep, inuse=0, UserInfo=@userinfo, state=@state, fromsub=@steptype, substepsetid=@substepsetid, sequence=@sequence where stepsetid=@currentstepsetid and hash1=@hash1 and hash2=@hash2", stepControlTables.ControlTableName);
                    cynotor.ng.dbsV2.query.StartNonQuery(transactionObject, this, clientReference,
                                            out _QueryRef, sqlUpdateRecords, parameterBits, 16, false);
                }
                else
                {
                    CLogTrace.Instance.FwTrace(Activity.StepControl, "update {0} set utctimestamp={1}, step={2}, inuse=0, UserInfo={3}, fromsub={4}, substepsetid={5}, sequence={6} where stepsetid={7} and hash1={8} and hash2={9}", 
                                        stepControlTables.ControlTableName, DateTime.UtcNow, nextStepHashed, userInfo, stepType, subStepSetId, sequence, currentStepSetId, hash1, hash2);
                    // This list has no state binding, and the SQL below has no state assignment,
                    // so the row's stored state is kept.
                    ParameterBinding[] parameterBits = {  new ParameterBindingUtcNow("@utc"),
                                                            new ParameterBindingInteger(nextStepHashed, "@nextstep"),
                                                            new ParameterBindingInteger(userInfo, "@userinfo" ),
                                                            new ParameterBindingInteger(Convert.ToInt16(stepType), "@steptype"),
                                                            new ParameterBindingInteger((short)subStepSetId, "@substepsetid" ),
                                                            new ParameterBindingInteger(sequence, "@sequence"),
                                                            new ParameterBindingInteger((short)currentStepSetId, "@currentstepsetid" ),
                                                            new ParameterBindingInteger(hash1, "@hash1"),
                                                            new ParameterBindingInteger(hash2, "@hash2"),
                                                        };
                    string sqlUpdateRecords = string.Format(@"update {0} set utctimestamp=@utc, step=@nextstep, inuse=0, UserInfo=@userinfo, fromsub=@steptype, substepsetid=@substepsetid, sequence=@sequence where stepsetid=@currentstepsetid and hash1=@hash1 and hash2=@hash2", stepControlTables.ControlTableName);
                    cynotor.ng.dbsV2.query.StartNonQuery(transactionObject, this, clientReference,
                                            out _QueryRef, sqlUpdateRecords, parameterBits, 5, false);
                }
            }
        }

        public bool HasData { get; private set; }

        public int RowsAffected { get; private set; }

        /// <summary>
        /// Clearing _ItfResult first means a callback that still arrives reports nothing. The query
        /// is cancelled only while one is outstanding, so a second call, or a call after
        /// completion, does nothing more.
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
        /// The text with the hashes goes to the trace and the programmer mail, but the caller
        /// receives the original description and sqlState unchanged. Nothing is logged or mailed
        /// once Cancel has cleared _ItfResult.
        /// </summary>
        void INonQuery.INonQueryError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                _QueryRef = null;
                if (_ItfResult != null)
                {
                    string logDescription = string.Format("Set next step error:{0} state:{1} for hash1:{2} hash2:{3}", description, sqlState, _Hash1, _Hash2);
                    CLogTrace.Instance.FwTrace(Activity.StepControl, logDescription);
                    cynotor.ng.guard.SendMailToProgrammer(logDescription);
                    _ItfResult.IQueryResult_Error(this, clientReferenceQuery, description, sqlState);
                }
            }
        }

        /// <summary>
        /// The row count alone decides the outcome. Zero means no row matched that step set id and
        /// hash pair, and it becomes an error with sqlState "notfound". Any other count is reported
        /// as Ok. RowsAffected is set before the check, so the caller can read it in both cases.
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
                        string errorMessage = string.Format("Set next step no row found to update for hash1:{0} hash2:{1}", _Hash1, _Hash2);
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
