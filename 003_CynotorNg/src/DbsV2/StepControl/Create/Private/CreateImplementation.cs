/*
 * Creates a new step row and its first history row in the step control tables, then reports the
 * outcome to an ICreate callback. CreateImplementation validates references and hands each call to
 * a fresh CreateInstance, which is returned as the opaque reference that Cancel later takes back.
 * CreateInstance runs an asynchronous chain. First comes an insert into the step table
 * (QueryInsertStep on DB2, Query_SS_InsertStep otherwise), then on its success a
 * QueryInsertHistory insert, then a commit when it owns the transaction. Each query reports back
 * through IQueryResult and the commit through ITransactionStop, so the outcome arrives as
 * callbacks, not return values. When the caller supplies a step transaction, no commit or rollback
 * is issued here.
 */
using Cynotor.Ng.DbsV2.StepControl.Private;
using System;
using System.Data;
using Cynotor.Ng.DbsV2.ConnectionPool;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction;
using Cynotor.Ng.DbsV2.ConnectionPool.Query;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using System.Data.SqlClient;

namespace Cynotor.Ng.DbsV2.StepControl.Create.Private
{
    /// <summary>
    /// Interface to StepControl commands.
    /// </summary>
    /// <remarks>
    /// This class is intended for internal use only.
    /// </remarks>
    internal class CreateImplementation : Create
    {
        /// <summary>
        /// Shared instance; CreateImplementation keeps no fields, so one object can serve every
        /// call while each Start still builds its own CreateInstance.
        /// </summary>
        public static readonly CreateImplementation     Instance = new CreateImplementation(); 

        public CreateImplementation()
        {
        }

        #region Create interface function
        /// <summary>
        /// Command to create a Create instance.
        /// </summary>
        /// <param name="systemReferenceStepControl">System reference of an already created step control instance.</param>
        /// <param name="interfaceCreate">Interface to receive cancel and execute calls on.</param>
        /// <param name="clientReference">Optional value that will be passed during calls to interface.</param>
        /// <param name="systemReferenceCreate">System reference instance of the Create instance created</param>
        public void Start(  object          systemReferenceStepControl, 
                            ICreate         interfaceCreate, 
                            object          clientReference, 
                            out object      systemReferenceCreate, 
                            System.Enum     stepSetId, 
                            System.Enum     firstStepName, 
                            Int64           hash1, 
                            Int64           hash2, 
                            Int16           priority, 
                            Int64           userInfo = 0, 
                            CMessage        userMessage = null, 
                            string          comment = "", 
                            object          systemReferenceStepTransaction = null)
        {
            // The object returned here is disposed when the block exits, also when Start throws,
            // so the trace entry is closed on every path.
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // A separate CreateInstance per call keeps each create's queries, transaction
                // reference and hashes apart, so several creates can run side by side.
                CreateInstance       myCreateSystem = new CreateInstance();

                // firstStepName is handed on as its enum name through ToString, e.g. a member
                // Validate becomes "Validate", and that string is what gets hashed and
                // synchronized. If this call throws, systemReferenceCreate is never handed back,
                // so the caller has nothing to cancel.
                myCreateSystem.Start(   systemReferenceStepControl, 
                                        interfaceCreate, 
                                        clientReference, 
                                        stepSetId,
                                        firstStepName.ToString(), 
                                        hash1, 
                                        hash2, 
                                        priority, 
                                        userInfo, 
                                        userMessage, 
                                        comment, 
                                        systemReferenceStepTransaction);

                // The CreateInstance itself is the opaque reference; Cancel casts it back to reach
                // the running chain.
                systemReferenceCreate = myCreateSystem;
            }
        }
        public void Cancel(object systemReferenceCreate)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                CreateInstance   myCreateSystem = systemReferenceCreate as CreateInstance;

                // The is test rejects null as well as objects of other types, so the
                // ArgumentException is thrown before myCreateSystem, which is null in those cases,
                // is used.
                if (!(systemReferenceCreate is CreateInstance))
                {
                    throw new ArgumentException("systemReferenceCreate appears not be a valid system reference of type Create");
                }

                // Stops whichever query is outstanding and rolls back a transaction this instance
                // opened; CreateInstance.Cancel itself makes no ICreate call.
                myCreateSystem.Cancel();
            }
        }
        #endregion


    }


    /// <summary>
    /// Instance class to handle a create instance
    /// </summary>
    internal class CreateInstance :   IQueryResult, ITransactionStop
    {
        /// <summary>
        /// Transaction every query of this create runs under, either opened in Start or supplied by
        /// the caller; it is set to null once the create has committed, rolled back or failed,
        /// which lets Cancel skip a second rollback.
        /// </summary>
        private object                      _SystemRefTransaction;

        /// <summary>
        /// Receives the single final result, ICreate_Ok or ICreate_Error.
        /// </summary>
        private ICreate                     _ItfCreate;
        /// <summary>
        /// In the normal chain an insert-step query field is cleared when that query reports back,
        /// just before the history query is created, so Cancel only targets the query still
        /// running.
        /// </summary>
        private QueryInsertStep             _QueryInsertStep;
        private QueryInsertHistory          _QueryInsertHistory;
        private Query_SS_InsertStep         _Query_SS_InsertStep;
        private string                      _FirstStepName;
        /// <summary>
        /// Hash of the first step's name; the step insert stores it and the history row uses it as
        /// nextstep.
        /// </summary>
        private Int64                       _FirstStepHash;
        /// <summary>
        /// Hash of the fixed name "(created)"; the history row uses it as step, so the row records
        /// a move from "(created)" to the first step.
        /// </summary>
        private Int64                       _CreatedStepHash;
        private StepControlInstance         _StepControlInstance;
        private Int64                       _Hash1;
        private Int64                       _Hash2;
        private Int64                       _UserInfo;
        private System.Enum                 _StepSetId;
        /// <summary>
        /// Numeric value of the step set enum, the form the queries bind.
        /// </summary>
        private ushort                      _StepSetIdNr;
        private string                      _Comment;
        /// <summary>
        /// Encoded copy of the user message, built only on the non-DB2 path; it stays null when no
        /// message was given.
        /// </summary>
        private byte[]                      _UserMessage;
        private Int16                       _Priority;
        private DatabaseType                _DbsType;
        /// <summary>
        /// True when the caller's step transaction is used; every commit and rollback in this class
        /// is skipped while it is set.
        /// </summary>
        private bool                        _UsingStepTransaction;

        public void Start(  object          systemReferenceStepControl, 
                            ICreate         interfaceCreate, 
                            object          clientReference, 
                            System.Enum     stepSetId, 
                            string          firstStepName, 
                            Int64           hash1, 
                            Int64           hash2, 
                            Int16           priority, 
                            Int64           userInfo = 0, 
                            CMessage        userMessage = null, 
                            string          comment = "", 
                            object          systemReferenceStepTransaction = null)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                this._FirstStepName         = firstStepName;
                this._Hash1                 = hash1;
                this._Hash2                 = hash2;
                this._UserInfo              = userInfo;
                this._StepSetId             = stepSetId;
                // Convert.ToUInt16 reads the enum's underlying value and throws OverflowException
                // when it is negative or above 65535, e.g. a member with value 70000; this happens
                // before any job is queued or any transaction opened.
                this._StepSetIdNr           = Convert.ToUInt16(this._StepSetId);
                this._Comment               = comment;
                this._Priority              = priority;

                // as yields null for a null or foreign reference, and the check below turns that
                // into an ArgumentException before anything is queued or opened.
                this._StepControlInstance = systemReferenceStepControl as StepControlInstance;

                if (this._StepControlInstance == null)
                {
                    throw new System.ArgumentException("systemReferenceStepControl appears not to be a valid StepControl reference");
                }

                this._ItfCreate         = interfaceCreate;

                // Both names are hashed through HandlerInstance.CreateStepHash with the step
                // control's UseMachineExclusiveStepSet flag; the rows store these hashes, not the
                // names.
                this._FirstStepHash  = HandlerInstance.CreateStepHash(  firstStepName, 
                                                                        this._StepControlInstance.UseMachineExclusiveStepSet);
                this._CreatedStepHash = HandlerInstance.CreateStepHash( "(created)", 
                                                                        this._StepControlInstance.UseMachineExclusiveStepSet);

                /*
                 * Add jobs to synchronize the _StepSetName and _FirstStepName and the created step name 
                 * with the database
                 */
                SynchronizeJob      syncJob = new SynchronizeJob(this._StepSetId);

                // Each hash is queued together with its plain name so the name behind a stored
                // hash can be synchronized with the database.
                syncJob.AddStepNameJob(new StepNameJob(this._FirstStepHash,     firstStepName));
                syncJob.AddStepNameJob(new StepNameJob(this._CreatedStepHash,   "(created)"));
                this._StepControlInstance.AddSynchronizeJob(syncJob);

                /*
                 * Locate database type Db2 or Mssql
                 */
                this._DbsType = cynotor.ng.dbsV2.connectionpool.GetDatabaseType(_StepControlInstance.PoolOrMirrorReference);
                // A null step transaction means this instance opens its own ReadCommitted
                // transaction and later owns its commit or rollback; otherwise the caller's
                // transaction is reused and left for the caller to finish.
                if (systemReferenceStepTransaction == null)
                {   //There is no step transaction, we have local transaction sceneral
                    cynotor.ng.dbsV2.transaction.Start( this._StepControlInstance.PoolOrMirrorReference,
                                                    clientReference, 
                                                    out this._SystemRefTransaction, 
                                                    System.Data.IsolationLevel.ReadCommitted);
                    this._UsingStepTransaction  = false;
                }
                else
                {   //There exist a step transaction, we use raw query without transactions
                    this._SystemRefTransaction  = systemReferenceStepTransaction;
                    this._UsingStepTransaction  = true;
                }
                
                // Only DB2 gives the CMessage itself to QueryInsertStep; every other database type
                // falls to default and gives Query_SS_InsertStep a pre-encoded byte copy.
                switch (this._DbsType)
                {
                    case DatabaseType.DB2:
                        {
                            this._QueryInsertStep    = new QueryInsertStep();
                            this._QueryInsertStep.Start(    this._SystemRefTransaction,
                                                            this,
                                                            clientReference,
                                                            this._StepSetIdNr,
                                                            this._FirstStepHash,
                                                            this._StepControlInstance.StepControlTables,
                                                            hash1,
                                                            hash2,
                                                            priority,
                                                            userInfo,
                                                            userMessage);
                        }
                        break;
                    default:
                        // The message is encoded and its first EncodedBufferSize bytes are copied
                        // into an array of exactly that size, e.g. a 40-byte encoding gives a
                        // 40-byte _UserMessage.
                        if (userMessage != null)
                        {
                            userMessage.Encode();
                            _UserMessage = new byte[userMessage.EncodedBufferSize];
                            Array.Copy((Array)userMessage.EncodedBuffer, (Array)_UserMessage, userMessage.EncodedBufferSize);
                        }
                        //else we do not need to encode!
                        _Query_SS_InsertStep = new Query_SS_InsertStep();
                        // Both insert queries report to this instance through IQueryResult; the
                        // history insert starts only from that callback.
                        _Query_SS_InsertStep.Start( this._SystemRefTransaction,
                                                    this,
                                                    clientReference,
                                                    this._StepSetIdNr,
                                                    this._FirstStepHash,
                                                    this._StepControlInstance.StepControlTables,
                                                    this._Hash1,
                                                    this._Hash2,
                                                    this._Priority,
                                                    this._UserInfo,
                                                    _UserMessage);
                        break;
                }
            }
        }
        /// <summary>
        /// A null query field means that query has finished or never started. The transaction is
        /// rolled back only when this instance opened it, and its reference is cleared in both
        /// cases, so a repeated Cancel does not roll back again.
        /// </summary>
        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                if (_QueryInsertStep != null)
                {
                    _QueryInsertStep.Cancel();
                }
                if (_QueryInsertHistory != null)
                {
                    _QueryInsertHistory.Cancel();
                }
                if (_Query_SS_InsertStep != null)
                {
                    _Query_SS_InsertStep.Cancel();
                }
                if (_SystemRefTransaction != null)
                {
                    if (!this._UsingStepTransaction)
                    {
                        cynotor.ng.dbsV2.transaction.CancelAndRollback(_SystemRefTransaction);
                    }
                    this._SystemRefTransaction = null;
                }
            }
        }

        /// <summary>
        /// Called when a non sequery completes with a result set
        /// </summary>
        void IQueryResult.IQueryResult_Ok(object systemReferenceQuery, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
               
                // Dispatches on the type of the query that finished. Either insert-step query
                // leads to the same history insert, and the history query leads to a commit or,
                // under a step transaction, straight to ICreate_Ok with false.
                if (systemReferenceQuery is Query_SS_InsertStep)
                {
                    // The finished query's field is cleared before the next query starts, so
                    // Cancel no longer targets it.
                    _Query_SS_InsertStep   = null;
                    this._QueryInsertHistory    = new QueryInsertHistory();
                    // The history row runs under the same transaction as the step insert, so both
                    // rows commit or roll back together when this instance owns the transaction.
                    this._QueryInsertHistory.Start(     this._SystemRefTransaction,
                                                        this,
                                                        clientReference,
                                                        this._StepSetIdNr,
                                                        this._CreatedStepHash,
                                                        this._FirstStepHash,
                                                        this._StepControlInstance.StepControlTables,
                                                        this._Hash1,
                                                        this._Hash2,
                                                        this._UserInfo,
                                                        this._Comment);
                }
                else if (systemReferenceQuery is QueryInsertStep)
                {
                    _QueryInsertStep    = null;
                    this._QueryInsertHistory    = new QueryInsertHistory();
                    this._QueryInsertHistory.Start(     this._SystemRefTransaction,
                                                        this,
                                                        clientReference,
                                                        this._StepSetIdNr,
                                                        this._CreatedStepHash,
                                                        this._FirstStepHash,
                                                        this._StepControlInstance.StepControlTables,
                                                        this._Hash1,
                                                        this._Hash2,
                                                        this._UserInfo,
                                                        this._Comment);
                }
                else if (systemReferenceQuery is QueryInsertHistory)
                {
                    _QueryInsertHistory     = null; 
                    // With an owned transaction the result comes later through
                    // ITransactionStopSuccess or ITransactionStopFailed; under a step transaction
                    // nothing is committed here.
                    if (!this._UsingStepTransaction)
                    {
                        cynotor.ng.dbsV2.transaction.StopAndCommit(this._SystemRefTransaction, this);
                    }
                    else
                    {
                        _SystemRefTransaction   = null;
                        this._ItfCreate.ICreate_Ok(this, clientReference, false);
                    }
                }
                else
                {
                    // For an unknown query type this path only sends a programmer notice; no
                    // ICreate call is made.
                    cynotor.ng.guard.SendMailToProgrammer("Program logic error occurred in function {0}", CLogTrace.Instance.Function);
                }
            }
        }
        /// <summary>
        /// If we get here then we have either gotten a buisness exception
        /// or something that should not have happend
        /// </summary>
        void IQueryResult.IQueryResult_Error(object systemReferenceQuery, object clientReference, string errorDescription, string sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                CLogTrace.Instance.FwTraceFunctionParameter(Activity.StepControl, "Error", errorDescription);
                // Every branch below clears the failed query and the transaction reference, rolls
                // back only an owned transaction, and ends in one ICreate call.
                if (systemReferenceQuery is QueryInsertStep)
                {
                    this._QueryInsertStep   = null;
                    if (!this._UsingStepTransaction)
                    {
                        cynotor.ng.dbsV2.transaction.CancelAndRollback(this._SystemRefTransaction);
                    }
                    this._SystemRefTransaction  = null;
                    CLogTrace.Instance.FwTraceFunctionParameter(Activity.StepControl, "sqlState", sqlState);
                    //http://stackoverflow.com/questions/36608531/unable-to-knowexecutionstrategy-catch-specific-excecption
                    if (sqlState.CompareTo("23505") == 0)
                    {
                        this._ItfCreate.ICreate_Ok(this, clientReference, true);
                    }
                    else
                    {
                        this._ItfCreate.ICreate_Error(this, clientReference, errorDescription);
                    }
                }
                else if (systemReferenceQuery is Query_SS_InsertStep)
                {
                    this._Query_SS_InsertStep = null;
                    if (!this._UsingStepTransaction)
                    {
                        cynotor.ng.dbsV2.transaction.CancelAndRollback(this._SystemRefTransaction);
                    }
                    this._SystemRefTransaction  = null;
                    CLogTrace.Instance.FwTraceFunctionParameter(Activity.StepControl, "sqlState", sqlState);
                    //http://stackoverflow.com/questions/7925182/how-to-detect-mssql-2627-duplicate-entry-unique-index-error-in-csharp
                    // 23505 is the same duplicate key on PostgreSQL, which takes this branch too.
                    if (sqlState.CompareTo("2627") == 0  || sqlState.CompareTo("2601") == 0 || sqlState.CompareTo("23505") == 0)
                    {
                        this._ItfCreate.ICreate_Ok(this, clientReference, true);
                    }
                    else
                    {
                        this._ItfCreate.ICreate_Error(this, clientReference, errorDescription);
                    }
                }
                else if (systemReferenceQuery is QueryInsertHistory)
                {
                    // No sqlState is checked for the history insert: any failure becomes
                    // ICreate_Error, and with an owned transaction the rollback also undoes the
                    // step insert that already ran.
                    this._QueryInsertHistory = null;
                    if (!this._UsingStepTransaction)
                    {
                        cynotor.ng.dbsV2.transaction.CancelAndRollback(this._SystemRefTransaction);
                    }
                    this._SystemRefTransaction  = null;
                    this._ItfCreate.ICreate_Error(this, clientReference, errorDescription);
                }
                else
                {
                    // A query of unknown type still rolls back an owned transaction, sends a
                    // programmer notice and reports ICreate_Error.
                    if (!this._UsingStepTransaction)
                    {
                        cynotor.ng.dbsV2.transaction.CancelAndRollback(this._SystemRefTransaction);
                    }
                    this._SystemRefTransaction  = null;
                    cynotor.ng.guard.SendMailToProgrammer("Program logic error occurred in function {0}", CLogTrace.Instance.Function);
                    this._ItfCreate.ICreate_Error(this, clientReference, errorDescription);
                }
            }
        }
        /// <summary>
        /// Called when the transaction stop is a success
        /// </summary>
        void ITransactionStop.ITransactionStopSuccess(object systemReferenceTransaction, object clientReferenceTransaction)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // The commit succeeded, so the reference is cleared first; a later Cancel then
                // finds nothing to roll back. The result is ICreate_Ok with false.
                this._SystemRefTransaction  = null;
                this._ItfCreate.ICreate_Ok(this, clientReferenceTransaction, false);
            }
        }
        /// <summary>
        /// Called when the transaction stop is a failure
        /// </summary>
        void ITransactionStop.ITransactionStopFailed(   object systemReferenceTransaction, 
                                                        object clientReferenceTransaction,
                                                        string description, string sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // The commit failed, so the description goes to ICreate_Error; sqlState is not
                // examined here.
                this._SystemRefTransaction  = null;
                this._ItfCreate.ICreate_Error(this, clientReferenceTransaction, description);
            }
        }

    }

    /// <summary>
    /// This class handles the insert command into the history table.
    /// </summary>   
    internal class QueryInsertHistory : INonQuery
    {
        /// <summary>
        /// Cleared by Cancel, which stops later query callbacks from being forwarded.
        /// </summary>
        private IQueryResult                _ItfResult;
        /// <summary>
        /// Running query, kept for Cancel until the query completes or is cancelled.
        /// </summary>
        private object                      _QueryRef;

        /// <summary>
        /// Start an insert 
        /// </summary>
        public void Start(  object                                      transactionObject, 
                            IQueryResult                                interfaceQueryResult, 
                            object                                      clientReference, 
                            ushort                                      StepSetId,
                            Int64                                       createdStepHash,
                            Int64                                       firstStepHash,
                            StepControlTables                           stepcontrolTables,
                            Int64                                       hash1,
                            Int64                                       hash2,
                            Int64                                       userInfo = 0, 
                            string                                      comment = "")
        {
            // Builds the history insert with named parameters and starts it as a non-query under
            // the given transaction; the result comes back through INonQuery.
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                this._ItfResult         = interfaceQueryResult;
            
                // machineid joins the machine name and application instance, e.g. host WORKER01
                // with instance 2 gives "WORKER01[2]", bound with size 30. The comment passes
                // through MyExtensions.Truncate with 80 to match the 80 declared for @comment.
                ParameterBinding[]  parameters = new ParameterBinding[]{    new ParameterBindingUtcNow("@utc"),                
                                                                            new ParameterBindingInteger(hash1, "@hash1"),
                                                                            new ParameterBindingInteger(hash2, "@hash2"),
                                                                            new ParameterBindingInteger(userInfo,   "@userinfo"),
                                                                            new ParameterBindingInteger((Int16)StepSetId,  "@stepsetid"),
                                                                            new ParameterBindingInteger(createdStepHash, "@step"),
                                                                            new ParameterBindingInteger(firstStepHash, "@nextstep"),
                                                                            new ParameterBindingString( Environment.MachineName +"[" 
                                                                                                            + cynotor.ng.ApplicationInstance +"]", 30, "@machineid"),
                                                                            new ParameterBindingString(MyExtensions.Truncate(comment, 80), 80, "@comment")};
                // @stepsetid fills both stepsetid and nextstepsetid, so the row records a move
                // inside one step set, and sequence is written as 0. Only the table name is
                // formatted into the text; all values are parameters.
                string              sqlQuery       = string.Format("insert into {0} (utcexecutetime,hash1,hash2,userinfo,stepsetid,step,nextstepsetid,nextstep,machineid,comment,sequence) " +
                                                                    "values (@utc,@hash1,@hash2,@userinfo,@stepsetid,@step,@stepsetid,@nextstep,@machineid,@comment,0)",
                                                                    stepcontrolTables.HistoryTableName);

		        
                // The query reference comes back through the out parameter and is kept for Cancel.
                cynotor.ng.dbsV2.query.StartNonQuery(   transactionObject,
                                                    this, 
                                                    clientReference, 
                                                    out this._QueryRef, 
                                                    sqlQuery, 
                                                    parameters, 
                                                    16,
                                                    false,
                                                    null);
            }
        }
        /// <summary>
        /// Set only in the success callback; it stays 0 until then.
        /// </summary>
        public Int32 RowsAffected{get; private set;}


        public void Cancel()
        {
            // Clearing _ItfResult first means a completion that still arrives after cancellation
            // is dropped by the null checks in both callbacks.
            _ItfResult = null;
            if (_QueryRef != null)
            {
                cynotor.ng.dbsV2.query.Cancel(_QueryRef);
                _QueryRef = null;
            }
        }


        /// <summary>
        /// If we get here then we have either gotten a buisness exception
        /// or something that should not have happend
        /// Call the callback located in _itf with the error
        /// </summary>
        void INonQuery.INonQueryError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                // The query has ended, so its reference is cleared and a later Cancel will not try
                // to cancel it.
                this._QueryRef   = null;
                if (this._ItfResult != null)
                {
                    this._ItfResult.IQueryResult_Error(this, clientReferenceQuery, description, sqlState);
                }
            }
        }
        /// <summary>
        /// success for query execution
        /// </summary>
        void INonQuery.INonQuerySuccess(object systemReferenceQuery, object clientReferenceQuery, int rowsAffected)
        {
            using (CLogTrace.FwFunctionEntry(Activity.StepControl, this))
            {
                this._QueryRef   = null;
                // Records the driver's count before forwarding success, so the receiver can read
                // it during IQueryResult_Ok.
                this.RowsAffected = rowsAffected;
                if (this._ItfResult != null)
                {
                    this._ItfResult.IQueryResult_Ok(this, clientReferenceQuery);
                }
            }
        }
    }
}
