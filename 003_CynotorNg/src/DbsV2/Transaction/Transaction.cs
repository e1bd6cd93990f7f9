/*
 * Database transaction contract: Start opens a transaction on a connection pool or mirror,
 * ReadCommitted unless another isolation level is given, and returns a system reference that every
 * other call takes.
 */
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using log4net.Core;
using log4net.Layout;
using System.Data;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.MemQueue;
using Cynotor.Ng.DbsV2.ConnectionPool.Transaction;

namespace Cynotor.Ng.DbsV2.Transaction
{
    public interface Transaction
    {
        void    Start           (object systemReferenceConnectionPoolorMirror, object clientReferenceTransaction, out object systemReferenceTransaction, System.Data.IsolationLevel IsolationLevel = System.Data.IsolationLevel.ReadCommitted);
        /// <summary>
        /// The commit outcome comes back through the ITransactionStop callback passed here, not
        /// through a return value.
        /// </summary>
        void    StopAndCommit   (object systemReferenceTransaction, ITransactionStop interfaceTransactionStop);
        void    CancelAndRollback(object systemReferenceTransaction);
        void    SendFcrOnError(object systemReferenceTransaction, bool enable);
    }
}
