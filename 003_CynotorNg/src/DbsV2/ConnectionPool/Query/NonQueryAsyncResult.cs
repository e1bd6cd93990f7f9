using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DbsV2.ConnectionPool.Query
{
    // This file contains classes derived from 'Query-classes', 
    // that can be used in calls to ConnectionPool.NonQuery / StartAsynchronousQuery / StartQuery,
    // so that the caller class does not have to create a class derived from 'Query-classes' anymore

    public class NonQueryAsyncResult : AsyncResult, INonQuery
    {
        /// <summary>
        /// Set only on success; it stays 0 when the query failed.
        /// </summary>
        public int RowsAffected { get; private set; }

        #region Implementation of Interface INonQuery

        /// <summary>
        /// Only the description is passed on; the SQL state is dropped.
        /// </summary>
        void INonQuery.INonQueryError(object systemReferenceQuery, object clientReferenceQuery, string description, string sqlState)
        {
            using (CLogTrace.FunctionEntry(LogTrace.Activity.Database))
            {
                this.Failed(description);
            }
        }

        void INonQuery.INonQuerySuccess(object systemReferenceQuery, object clientReferenceQuery, int rowsAffected)
        {
            using (CLogTrace.FunctionEntry(LogTrace.Activity.Database))
            {
                this.RowsAffected = rowsAffected;
                this.Success();
            }
        }

        #endregion
    }
}
