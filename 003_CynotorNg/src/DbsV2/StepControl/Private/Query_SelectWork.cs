/*
 * Reads the free rows of the control table that the given handlers can process, without locking
 * them or marking them in use. Start splits the handlers into plain, time-delayed and sub-step
 * groups and writes one select per present group inside a CTE named res, joined by union all.
 * Every value is bound through positional ? markers, in the same order as they appear in the text.
 * res is then wrapped in a per-step row_number filter and an overall row limit. When the pool
 * calls back, rows go to the IQuery_SelectWork caller as a list, zero rows as no work, and errors
 * as failure.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Cynotor.Ng;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.DbsV2;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;

namespace Cynotor.Ng.DbsV2.StepControl.Private
{
    internal class Query_SelectWork : IQueryReader
    {
        /// <summary>
        /// Handle of the running reader. Callbacks and Cancel clear it.
        /// </summary>
        object _SystemReferenceQuery = null;
        /// <summary>
        /// Receiver of the outcome. It is null after Cancel, which turns callbacks into no-ops.
        /// </summary>
        IQuery_SelectWork _Itf = null;

        // select utc, stepsetid, hash1,hash2,step,substepsetid,priority from @table where inuse=0 and (stepsetid,step) in (values (10,1),(20,2)) or (stepsetid=30 and step=3 and utctimestamp <= NOW() - timespanoffset)

        public void Start(IQuery_SelectWork interfaceSelect, object databaseOrTransactionSystemReference, object clientReference, StepControlTables stepControlTables, int maxConcurrentStepsInProgress, int maxStepsInProgress, uint instanceCount, IEnumerable<HandlerInstance> handlersToUse)
        {
            _Itf = interfaceSelect;

            var bindings = new List<ParameterBinding>();
            StringBuilder querybuilder = new StringBuilder();
            // Same text as querybuilder, but with the values written in place of the ? markers. It
            // is only traced and never executed.
            StringBuilder fulltextForTrace = new StringBuilder();

            List<HandlerInstance> nonTimedPulsers = new List<HandlerInstance>();
            List<HandlerInstance> timedPulsers = new List<HandlerInstance>();
            List<HandlerInstance> subpulsers = new List<HandlerInstance>();

            // The sub-step flag is checked first, so sub-step handlers never get a time cutoff.
            foreach (HandlerInstance hi in handlersToUse)
            {
                if (hi.IsSubStep == true)
                {
                    subpulsers.Add(hi);
                }
                else
                {
                    if (hi.TimeSpanOffset == TimeSpan.Zero)
                    {
                        nonTimedPulsers.Add(hi);
                    }
                    else
                    {
                        timedPulsers.Add(hi);
                    }
                }
            }

            // select utc, stepsetid, hash1,hash2,step,substepsetid,priority from @table where inuse=0 and (stepsetid,step) in (values (10,1),(20,2))  or (stepsetid,step,utctimestamp) in (values (30,3,'2013-10-07 09:35:00'))


            querybuilder.AppendFormat("with res(utctimestamp, stepsetid, hash1, hash2, step, substepsetid, priority) as (");
            // Opens the first branch with "and (". Each group's closing text or union all keeps
            // the parentheses balanced, the final " )" closes the last branch, and the leading ")"
            // of subquery closes res.
            querybuilder.AppendFormat("select utctimestamp, stepsetid, hash1, hash2, step, substepsetid, priority from {0} where inuse=0 and ( ", stepControlTables.ControlTableName);
            fulltextForTrace.Append(querybuilder.ToString());

            if (nonTimedPulsers.Count > 0)        // handle time independent stepcontrol elements, explicitly get only those we need to advance
            {
                int cntrint = 0;
                foreach (HandlerInstance hi in nonTimedPulsers)
                {
                    if (cntrint > 0)
                    {
                        // Example: plain handlers (10,1) and (20,2) give "((stepsetid,step) in
                        // (values (?,?),(?,?)))", with bindings 10, 1, 20, 2 appended in that
                        // order.
                        querybuilder.Append(",(?,?)");
                        fulltextForTrace.AppendFormat(",({0},{1})", hi.StepSetIdNumber, hi.StepHashed);
                    }
                    else
                    {
                        querybuilder.Append("((stepsetid,step) in (values (?,?)");
                        fulltextForTrace.AppendFormat("((stepsetid,step) in (values ({0},{1})", hi.StepSetIdNumber, hi.StepHashed);
                    }
                    cntrint++;
                    // Bindings must be added in the same order as the ? markers. The step set id
                    // is bound as a short, so ids above 32767 go in as negative numbers.
                    bindings.Add(new ParameterBindingInteger((short)hi.StepSetIdNumber));
                    bindings.Add(new ParameterBindingInteger(hi.StepHashed));
                }
                querybuilder.Append("))");
                fulltextForTrace.Append("))");
            }
            if (timedPulsers.Count > 0)     // handle time dependent
            {
                if (nonTimedPulsers.Count > 0)
                {
                    // When a plain branch exists, timed handlers get their own select under union
                    // all. Otherwise they fill the first branch.
                    var s = string.Format(") union all select utctimestamp, stepsetid, hash1, hash2, step, substepsetid, priority from {0} where inuse = 0  and (", stepControlTables.ControlTableName);
                    querybuilder.Append(s);
                    fulltextForTrace.Append(s);
                }
                int cntrint = 0;
                foreach (HandlerInstance hi in timedPulsers)
                {
                    if (cntrint > 0)
                    {
                        // Timed handlers in one branch are joined by OR. Each adds three bindings:
                        // step set id, step, and now minus its offset as the cutoff.
                        querybuilder.Append(" or (stepsetid=? and step=? and utctimestamp <= ?)");
                        fulltextForTrace.AppendFormat(" or (stepsetid={0} and step={1} and utctimestamp <= {2})", hi.StepSetIdNumber, hi.StepHashed, DateTime.UtcNow - hi.TimeSpanOffset);
                    }
                    else
                    {
                        querybuilder.Append("((stepsetid=? and step=? and utctimestamp <= ?)");
                        fulltextForTrace.AppendFormat("((stepsetid={0} and step={1} and utctimestamp <= {2})", hi.StepSetIdNumber, hi.StepHashed, DateTime.UtcNow - hi.TimeSpanOffset);
                    }
                    cntrint++;
                    bindings.Add(new ParameterBindingInteger((short)hi.StepSetIdNumber));
                    bindings.Add(new ParameterBindingInteger(hi.StepHashed));
                    // The cutoff is computed again here, apart from the trace text, so the traced
                    // time can differ slightly from the bound one.
                    bindings.Add(new ParameterBindingTimeStamp(DateTime.UtcNow - hi.TimeSpanOffset));
                }
                querybuilder.AppendFormat(")");
                fulltextForTrace.AppendFormat(")");
            }
            if (subpulsers.Count > 0)     // handle substeps
            {
                // A union all is needed whenever any earlier branch was written.
                if (nonTimedPulsers.Count > 0 || timedPulsers.Count > 0)
                {
                    var s = string.Format(") union all select utctimestamp, stepsetid, hash1, hash2, step, substepsetid, priority from {0} where inuse = 0  and (", stepControlTables.ControlTableName);
                    querybuilder.Append(s);
                    fulltextForTrace.Append(s);
                }
                int cntrint = 0;
                foreach (HandlerInstance hi in subpulsers)
                {
                    if (cntrint > 0)
                    {
                        querybuilder.Append(",(?,?)");
                        fulltextForTrace.AppendFormat(",({0},{1})", hi.StepSetIdNumber, hi.StepHashed);
                    }
                    else
                    {
                        // Sub-step rows are matched on substepsetid instead of stepsetid.
                        querybuilder.Append("((substepsetid,step) in (values (?,?)");
                        fulltextForTrace.AppendFormat("((substepsetid,step) in (values ({0},{1})", hi.StepSetIdNumber, hi.StepHashed);
                    }
                    cntrint++;
                    bindings.Add(new ParameterBindingInteger((short)hi.StepSetIdNumber));
                    bindings.Add(new ParameterBindingInteger(hi.StepHashed));
                }                
                querybuilder.Append("))");
                fulltextForTrace.Append("))");
            }
            
            querybuilder.Append(" )");
            fulltextForTrace.Append(" )");

            // Example: with maxStepsInProgress 10, maxConcurrentStepsInProgress 2 and
            // instanceCount 3, at most 6 rows per (stepsetid, step) and 30 rows overall are
            // returned.
            uint maxw = (uint)(maxStepsInProgress * instanceCount);
            int maxscpi = maxConcurrentStepsInProgress * (int)instanceCount;

            // row_number counts the rows of each stepsetid and step from the oldest, and number <=
            // maxscpi keeps only the oldest ones. The survivors are ordered by priority
            // descending, then by age, and cut at maxw. WITH UR reads with uncommitted-read
            // isolation.
            string subquery = string.Format(
                @")
					select utctimestamp, stepsetid, hash1, hash2, step, substepsetid, priority from
					(select row_number() over (partition by stepsetid, step order by utctimestamp) as number, utctimestamp, stepsetid, hash1, hash2, step, substepsetid, priority from res)
					where number <= {0} order by priority desc, utctimestamp fetch first {1} rows only with ur"
                , maxscpi
                , maxw
                );

            querybuilder.Append(subquery);
            fulltextForTrace.Append(subquery);

            String query = querybuilder.ToString();

            CLogTrace.Instance.FwTrace(Activity.StepControlGetWork, "start query:{0}", fulltextForTrace.ToString());

            // maxw is also passed as the reader's row limit.
            cynotor.ng.dbsV2.query.StartReader(databaseOrTransactionSystemReference, this, clientReference, out _SystemReferenceQuery, query, maxw, bindings);
        }

        public void Cancel()
        {
            if (_SystemReferenceQuery != null)
            {
                cynotor.ng.dbsV2.query.Cancel(_SystemReferenceQuery);
                _SystemReferenceQuery = null;
            }
            _Itf = null;
        }

        #region IQueryReader Members

        void IQueryReader.IQueryReaderError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControlGetWork, this))
            {
                _SystemReferenceQuery = null;
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.StepControlGetWork, "Description", description);
                if (_Itf != null)
                {
                    _Itf.IQuery_SelectWork_Failed(this, clientReferenceQuery, description, sqlState);
                }
            }
        }

        void IQueryReader.IQueryReaderData(object systemReferenceQuery, object clientReferenceQuery, IEnumerable<object[]> data, bool endOfData)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControlGetWork, this))
            {
                _SystemReferenceQuery = null;
                // No matching free rows: no list is built, and the caller gets NoWork.
                if (data.Count() == 0)
                {
                    if (_Itf != null)
                    {
                        _Itf.IQuery_SelectWork_NoWork(this, clientReferenceQuery);
                    }
                    return;
                }

                List<SelectedWorkSet> rr = new List<SelectedWorkSet>();

                // select utctimestamp, stepsetid, hash1, hash2, step, substepsetid, priority 
                foreach (object[] ss in data)
                {
                    SelectedWorkSet s = new SelectedWorkSet();
                    s.UtcTime = (DateTime)ss[0];
                    // Indexes follow the select list. stepsetid and substepsetid are signed shorts
                    // reinterpreted as ushort, and priority at index 6 is not read.
                    s.StepSetId = (ushort)(short)ss[1];
                    s.Hash1 = (long)ss[2]; 
                    s.Hash2 = (long)ss[3]; 
                    s.Step = (long)ss[4];
                    s.SubStepSetId = (ushort)(short)ss[5];
                    
                    CLogTrace.Instance.FwTrace(Activity.StepControlGetWork, "Found work:{0}", s);
                    rr.Add(s);
                }

                if (_Itf != null)
                {
                    // Success always receives at least one entry, because the empty case returned
                    // above.
                    _Itf.IQuery_SelectWork_Success(this, clientReferenceQuery, rr);
                }
            }
        }

        #endregion
    }
}
