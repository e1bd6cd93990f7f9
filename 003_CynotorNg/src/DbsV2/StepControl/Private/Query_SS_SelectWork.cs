/*
 * Claims one unit of step-control work in a single statement. Start sorts the handlers into plain,
 * time-delayed and sub-step groups and writes each group as a literal row list. It joins those
 * lists against the control table, picks the one free row with the highest priority and the oldest
 * timestamp, and sets inuse to 1 on it while returning its columns. The statement is written in
 * T-SQL and rewritten when the connection is PostgreSQL. The pool then calls IQueryReaderData or
 * IQueryReaderError, and the outcome goes to the IQuery_SS_SelectWork caller as success, no work
 * or failure. Cancel stops a pending query and makes any later callback a no-op.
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
    internal class Query_SS_SelectWork : IQueryReader
    {
        /// <summary>
        /// Handle of the running reader that StartReader fills in. Each callback and Cancel clear
        /// it, so Cancel never cancels a query that has already ended.
        /// </summary>
        object _SystemReferenceQuery = null;
        /// <summary>
        /// Receiver of the outcome. It is null after Cancel, and then every callback does nothing.
        /// </summary>
        IQuery_SS_SelectWork _Itf = null;

        /// <summary>
        /// Full statement text built by Start, after any PostgreSQL rewrite.
        /// </summary>
        string _Query;

        /// <summary>
        /// Builds one statement of comma-separated common table expressions. Each group that has
        /// handlers adds its own CTE ending in "), ", so the next CTE, and finally SELECTED, can
        /// follow directly.
        /// </summary>
        public void Start(IQuery_SS_SelectWork interfaceSelect, object databaseOrTransactionSystemReference, object clientReference, StepControlTables stepControlTables, IEnumerable<HandlerInstance> handlersToUse)
        {
            _Itf = interfaceSelect;

            var bindings = new List<ParameterBinding>();
            StringBuilder querybuilder = new StringBuilder();

            List<HandlerInstance> nonTimedPulsers = new List<HandlerInstance>();
            List<HandlerInstance> timedPulsers = new List<HandlerInstance>();
            List<HandlerInstance> subpulsers = new List<HandlerInstance>();

            // The sub-step flag is checked before the offset. A sub-step handler with a nonzero
            // offset still goes to subpulsers and gets no time cutoff.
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

            // get the single dependant work in one update query

            int cntr = 0;

            if (nonTimedPulsers.Count > 0)        // handle time independent stepcontrol elements, explicitly get only those we need to advance
            {
                // Example: handlers (10,5) and (20,7) give "WITH STEPS(stepsetid,step) as ( select
                // 10,5 union all select 20,7), ". These values are written inline, not bound.
                querybuilder.Append("WITH STEPS(stepsetid,step) as (");
                int cntrint = 0;
                foreach (HandlerInstance hi in nonTimedPulsers)
                {
                    string r;
                    if (cntrint > 0)
                    {
                        r = string.Format(" union all select {0},{1}", hi.StepSetIdNumber, hi.StepHashed); 
                    }
                    else
                    {
                        r = string.Format(" select {0},{1}", hi.StepSetIdNumber, hi.StepHashed);
                    }
                    querybuilder.Append(r);
                    cntrint++;
                }
                querybuilder.Append("), ");
                cntr++;
            }

            // WITH must appear exactly once. Only the STEPS block has raised cntr at this point,
            // so when it was skipped, WITH is added here and STEPTIMED, SUBSTEPS or SELECTED
            // becomes the first CTE.
            if (cntr == 0)
            {
                querybuilder.Append("WITH ");
            }

            if (timedPulsers.Count > 0)     // handle time dependent
            {
                querybuilder.Append("STEPTIMED(stepsetid,step,utctimestamp) as (");
                int cntrint = 0;
                foreach (HandlerInstance hi in timedPulsers)
                {

                    // Each timed handler gets its own parameter @time0, @time1 and so on, holding
                    // now minus its offset. For example, an offset of 5 minutes at 12:00 UTC binds
                    // 11:55, so only rows stamped 11:55 or earlier qualify. The parameter index is
                    // the same cntrint used in the select text below.
                    bindings.Add(new ParameterBindingTimeStamp((DateTime.UtcNow - hi.TimeSpanOffset), string.Format("@time{0}", cntrint)));
                    string r;
                    if (cntrint > 0)
                    {
                        r = string.Format(" union all select {0},{1},@time{2}", hi.StepSetIdNumber, hi.StepHashed, cntrint);
                    }
                    else
                    {
                        r = string.Format(" select {0},{1},@time{2}", hi.StepSetIdNumber, hi.StepHashed, cntrint);
                    }
                    querybuilder.Append(r);
                    cntrint++;
                }
                querybuilder.Append("), ");
                cntr++;
            }

            if (subpulsers.Count > 0)     // handle substeps
            {
                querybuilder.Append("SUBSTEPS(substepsetid,step) as (");
                int cntrint = 0;
                foreach (HandlerInstance hi in subpulsers)
                {
                    string r;
                    if (cntrint > 0)
                    {
                        r = string.Format(" union all select {0},{1}", hi.StepSetIdNumber, hi.StepHashed);
                    }
                    else
                    {
                        r = string.Format(" select {0},{1}", hi.StepSetIdNumber, hi.StepHashed);
                    }
                    querybuilder.Append(r);
                    cntrint++;
                }
                querybuilder.Append("), ");
                cntr++;
            }

            // SELECTED unions the free (inuse=0) matching rows of each present group in the order
            // plain, timed, sub-step. numdiff tells whether a " union all " must come before the
            // next part.
            querybuilder.Append("SELECTED (utctimestamp,stepsetid,hash1,hash2,step,userinfo,state,fromsub,substepsetid,sequence,priority) as (");

            int numdiff = 0;

            // nontimed first
            if (nonTimedPulsers.Count > 0)
            {
                // readpast makes the join skip rows that another session has locked instead of
                // waiting for them, and rowlock asks for row-level locks.
                string r = string.Format("(select utctimestamp, a.stepsetid, hash1, hash2, a.STEP, userinfo, state, fromsub, substepsetid, sequence, priority from {0} a inner join STEPS b with (rowlock,readpast) on a.STEP = b.step and a.STEPSETID = b.stepsetid and inuse=0)", stepControlTables.ControlTableName);
                querybuilder.Append(r);
                numdiff++;
            }

            // timed next
            if (timedPulsers.Count > 0)
            {
                if (numdiff > 0)
                {
                    querybuilder.Append(" union all ");    
                }
                // Timed rows must also have their own timestamp at or before the cutoff bound for
                // their handler.
                string r = string.Format("(select a.utctimestamp, a.stepsetid, hash1, hash2, a.STEP, userinfo, state, fromsub, substepsetid, sequence, priority from {0} a inner join STEPTIMED b with (rowlock,readpast) on a.STEP = b.step and a.STEPSETID = b.stepsetid and a.utctimestamp <= b.utctimestamp and inuse=0)", stepControlTables.ControlTableName);
                querybuilder.Append(r);
                numdiff++;
            }

            // substeps last
            if (subpulsers.Count > 0)
            {
                if (numdiff > 0)
                {
                    querybuilder.Append(" union all ");    
                }
                // Sub-step rows are matched on substepsetid, not on stepsetid.
                string r = string.Format("(select utctimestamp, stepsetid, hash1, hash2, a.STEP, userinfo, state, fromsub, a.substepsetid, sequence, priority from {0} a inner join SUBSTEPS b with (rowlock,readpast) on a.STEP = b.step and a.SUBSTEPSETID = b.substepsetid and inuse=0)", stepControlTables.ControlTableName);
                querybuilder.Append(r);

            }

            // TOPSELECTION keeps a single row, ordered by priority descending and then by oldest
            // timestamp. The update marks every row sharing that row's stepsetid, hash1 and hash2
            // as in use. It outputs ten columns, without priority, in the order read back in
            // IQueryReaderData.
            querybuilder.Append("), TOPSELECTION (utctimestamp,stepsetid,hash1,hash2,step,userinfo,state,fromsub,substepsetid,sequence,priority) as (select top (1) * from selected order by priority desc, utctimestamp) ");
            querybuilder.AppendFormat("update {0} set inuse=1 output inserted.utctimestamp, inserted.stepsetid,inserted.hash1,inserted.hash2,inserted.step,inserted.userinfo,inserted.state,inserted.fromsub,inserted.substepsetid,inserted.sequence where (stepsetid = (select stepsetid from topselection) and hash1 = (select hash1 from topselection) and hash2 = (select hash2 from topselection))", stepControlTables.ControlTableName);

            _Query = querybuilder.ToString();
            // The rewrite is applied to the finished T-SQL text, so the builder above only ever
            // emits T-SQL.
            if (PostgreSqlDialect.IsPostgreSql(databaseOrTransactionSystemReference))
                _Query = PostgreSqlDialect.FromTSql(_Query);

            CLogTrace.Instance.FwTrace(Activity.StepControlGetWork, "start query:{0}", _Query);

            // A row limit of 1 is passed. The bindings hold only the @time parameters, because
            // plain and sub-step values are inline.
            cynotor.ng.dbsV2.query.StartReader(databaseOrTransactionSystemReference, this, clientReference, out _SystemReferenceQuery, _Query, 1, bindings);
        }

        /// <summary>
        /// Can be called whether or not a query is pending. Clearing _Itf means a callback that
        /// still arrives reaches no one.
        /// </summary>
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
                // The query has ended, so its handle is dropped before the caller is told.
                _SystemReferenceQuery = null;
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.StepControlGetWork, "Description", description);
                if (_Itf != null)
                {
                    _Itf.IQuery_SS_SelectWork_Failed(this, clientReferenceQuery, description, sqlState);
                }
            }
        }

        void IQueryReader.IQueryReaderData(object systemReferenceQuery, object clientReferenceQuery, IEnumerable<object[]> data, bool endOfData)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControlGetWork, this))
            {
                _SystemReferenceQuery = null;
                // Zero output rows means no free row matched.
                if (data.Count() == 0)
                {
                    if (_Itf != null)
                    {
                        _Itf.IQuery_SS_SelectWork_NoWork(this, clientReferenceQuery);
                    }
                    return;
                }

                // More than one output row is also reported as no work, not as success.
                if (data.Count() != 1)
                {
                    if (_Itf != null)
                    {
                        _Itf.IQuery_SS_SelectWork_NoWork(this, clientReferenceQuery);
                    }
                    return;

                }

                
                var ss = data.First();
                

                SelectedWorkSet s = new SelectedWorkSet();
                // Indexes follow the output clause: 0 utctimestamp, 1 stepsetid, 2 hash1, 3 hash2,
                // 4 step, 5 userinfo, 6 state, 7 fromsub, 8 substepsetid, 9 sequence.
                s.UtcTime = (DateTime)ss[0];
                // stepsetid comes back as a signed short and is reinterpreted as ushort, so -1
                // becomes 65535. substepsetid below is handled the same way.
                s.StepSetId = (ushort)(short)ss[1];
                s.Hash1 = (long)ss[2];
                s.Hash2 = (long)ss[3];
                s.Step = (long)ss[4];
                s.UserInfo = (long)ss[5];
                // A NULL state leaves s.State at its default.
                if (ss[6].GetType() != typeof(DBNull))
                {
                    s.State = (byte[])ss[6];
                }
                s.FromSub = (short)ss[7];
                s.SubStepSetId = (ushort)(short)ss[8];
                s.Sequence = (int)ss[9];

                CLogTrace.Instance.FwTrace(Activity.StepControlGetWork, "Fetched work:{0}", s.ToString());

                if (_Itf != null)
                {
                    _Itf.IQuery_SS_SelectWork_Success(this, clientReferenceQuery, s);
                }

            }
        }

        #endregion
    }
}
