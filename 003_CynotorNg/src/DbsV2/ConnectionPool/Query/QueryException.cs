/*
 * Exception type that carries the query reference it concerns along with its message; only code in
 * the same assembly can create it.
 */
using System;

namespace Cynotor.Ng.DbsV2.ConnectionPool.Query
{
    public sealed class QueryException : System.ApplicationException
    {
        public readonly object SystemReferenceQuery;

        internal QueryException(object SystemReferenceQuery, string Message)
            : base(Message)
        {
            this.SystemReferenceQuery = SystemReferenceQuery;
        }
    }
}
