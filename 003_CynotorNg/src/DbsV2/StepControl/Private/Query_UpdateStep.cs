/*
 * Claims one step-control row for the current work set with a single statement that flips inuse
 * from 0 to 1 and reads back that row's fromsub, sequence, state and userinfo. Start builds the
 * statement and its six bound parameters from the work set. It then hands ConvertRow to the shared
 * query reader, which calls back on this object through the IQueryReader interface. The outcome
 * goes to the IQuery_UpdateStep given to Start: success only when exactly one row comes back,
 * failure otherwise or on a database error. Cancel stops the outstanding query and drops that
 * interface so later callbacks report nothing.
 */
using System.Linq;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    internal class Query_UpdateStep : ConnectionPool.Query.IQueryReader<UpdateStepResult>
    {
        /// <summary>
        /// Receiver of the outcome. Cancel sets it to null, and every callback checks it, so a
        /// cancelled query reports nothing.
        /// </summary>
        private IQuery_UpdateStep _ItfResult;
        /// <summary>
        /// Handle of the running query filled by StartReader; cleared when the query ends or fails,
        /// so Cancel only cancels a live query.
        /// </summary>
        private object _SystemReferenceQuery;
        private object _ClientReference;
        private object _TransactionObject;

        private string _Query;
        private ConnectionPool.Query.ParameterBinding[] _Parameters;

        /// <summary>
        /// The two hashes are kept only to identify the work set in the error text.
        /// </summary>
        private long _Hash1;
        private long _Hash2;

        public void Start(IQuery_UpdateStep interfaceQueryResult, object clientReference, StepControlTables stepControlTables, SelectedWorkSet workSet)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.StepControl, this))
            {
                _ItfResult = interfaceQueryResult;
                _ClientReference = clientReference;
                _TransactionObject = workSet.Transaction;
                _Hash1 = workSet.Hash1;
                _Hash2 = workSet.Hash2;

                // The inuse = 0 condition makes the claim exclusive: if the row is already in use
                // the update matches nothing, no row comes back and the data callback reports
                // failure. Wrapping the update in new table makes the select read the rows as they
                // are after the update.
                _Query = string.Format("select fromsub,sequence,state,userinfo from new table (update {0} set inuse = 1 where stepsetid=? and step=? and hash1=? and hash2=? and substepsetid=? and utctimestamp=? and inuse = 0 )",
                    stepControlTables.ControlTableName);
                // Traces the statement with the values written inline; the timestamp is formatted
                // down to microseconds.
                Cynotor.Ng.LogTrace.CLogTrace.Instance.FwTrace(Cynotor.Ng.LogTrace.Activity.StepControl, "select fromsub,sequence,state from new table (update {0} set inuse = 1 where stepsetid={1} and step={2} and hash1={3} and hash2={4} and substepsetid={5} and utctimestamp={6} and inuse = 0 )",
                    stepControlTables.ControlTableName,
                    workSet.StepSetId,
                    workSet.Step,
                    workSet.Hash1,
                    workSet.Hash2,
                    workSet.SubStepSetId,
                    workSet.UtcTime.ToString("yyyy-MM-dd HH:mm:ss.ffffff"));
                // The order must match the ? markers: stepsetid, step, hash1, hash2, substepsetid,
                // utctimestamp. Both set ids are bound as short.
                _Parameters = new ConnectionPool.Query.ParameterBinding[]
                {
                    new ConnectionPool.Query.ParameterBindingInteger((short)workSet.StepSetId),
                    new ConnectionPool.Query.ParameterBindingInteger(workSet.Step),
                    new ConnectionPool.Query.ParameterBindingInteger(workSet.Hash1),
                    new ConnectionPool.Query.ParameterBindingInteger(workSet.Hash2),
                    new ConnectionPool.Query.ParameterBindingInteger((short)workSet.SubStepSetId),
                    new ConnectionPool.Query.ParameterBindingTimeStamp(workSet.UtcTime)
                };
                cynotor.ng.dbsV2.query.StartReader(_TransactionObject, this, null, out _SystemReferenceQuery,
                    _Query, ConvertRow, 1, _Parameters, false, 16, true);
            }
        }

        public void Cancel()
        {
            if (_SystemReferenceQuery != null)
            {
                cynotor.ng.dbsV2.query.Cancel(_SystemReferenceQuery);
                _SystemReferenceQuery = null;
            }
            _ItfResult = null;
        }

        /// <summary>
        /// Maps one result row by its position in the select list: fromsub as short, sequence as
        /// int, state as a byte array, userinfo as long. A database NULL in state leaves State at
        /// its default.
        /// </summary>
        private static UpdateStepResult ConvertRow(object[] input)
        {
            var output = new UpdateStepResult();
            output.FromSub = (short)input[0];
            output.Sequence = (int)input[1];
            if (input[2].GetType() != typeof(System.DBNull)) //NULL
                output.State = (byte[])input[2];
            output.UserInfo = (long)input[3];

            return output;
        }

        void ConnectionPool.Query.IQueryReader<UpdateStepResult>.IQueryReaderError(object systemReferenceQuery,
            object clientReferenceQuery, string description, string sqlState)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.StepControl, this))
            {
                // SQLSTATE 40001 is the standard code for a transaction rolled back by a
                // serialization failure or deadlock. That case goes to SendFcrOnError; every other
                // error is traced and mailed.
                if (sqlState.CompareTo("40001") == 0)
                {
					cynotor.ng.dbsV2.query.SendFcrOnError(systemReferenceQuery, false);
                }
                else
                {
                    string ErrorText = string.Format("Query update step error:{0} state:{1} for hash1:{2} hash2:{3}", description, sqlState, _Hash1, _Hash2);
                    Cynotor.Ng.LogTrace.CLogTrace.Instance.FwTrace(Cynotor.Ng.LogTrace.Activity.StepControl, ErrorText);
                    cynotor.ng.guard.SendMailToProgrammer(ErrorText);
                }

                // The query is over either way, so the handle is dropped before the failure is
                // reported.
                _SystemReferenceQuery = null;
                if (_ItfResult != null)
                {
                    _ItfResult.IQuery_UpdateSet_Failed(this, _ClientReference, description, sqlState);
                }
            }
        }

        void ConnectionPool.Query.IQueryReader<UpdateStepResult>.IQueryReaderData(object systemReferenceQuery, object clientReferenceQuery, System.Collections.Generic.IEnumerable<UpdateStepResult> data, bool endOfData)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.StepControl, this))
            {
                _SystemReferenceQuery = null;

                if (_ItfResult != null)
                {
                    // Success needs exactly one row plus the end of data in the same callback.
                    // Zero rows (row already in use, or keys that match nothing) and more than one
                    // row both report "No rows updated".
                    if (data.Count() == 1 && endOfData == true)
                    {
                        foreach (var row in data)
                        {
                            if (_ItfResult != null)
                            {
                                _ItfResult.IQuery_UpdateSet_Success(this, _ClientReference, row);
                                break;
                            }
                        }
                    }
                    else
                    {
                        _ItfResult.IQuery_UpdateSet_Failed(this, _ClientReference, "No rows updated", "");
                    }
                }

            }
        }
    }
}
