/*
 * It contains types and constants required by the private implementation of the ConnectionPool.
 * In order to keep the public interface of the ConnectionPool clean, they have been placed in this file.
 */

namespace Cynotor.Ng.DbsV2.ConnectionPool.Private
{
    /// <summary>
    /// The first six values are in milliseconds; DB_CONNECT_TIMEOUT alone is in seconds, so do not
    /// mix the two when adding constants.
    /// </summary>
    public class TimerValues
    {
        public const int RECONNECT_INTERVAL = 5000;                // delay interval to try re-connection
        public const int DATATABLE_GROW_CHECK = 15 * 1000;
        public const int READER_GROW_CHECK = 15 * 1000;
        public const int TRANSACTION_START = 10 * 1000;
        public const int TRANSACTION_COMMIT = 10 * 1000;
        public const int TRANSACTION_ROLLBACK = 10 * 1000;

        public const int DB_CONNECT_TIMEOUT = 15;           // seconds until the .NET connection times out
        /// <summary>
        /// Kept above DB_CONNECT_TIMEOUT (20000 ms against 15 s), so the driver's own timeout fires
        /// before this one.
        /// </summary>
        public const int CONNECT_TIMEOUT = 20 * 1000;       // milliseconds until we give up
        public const int GETSCHEMA_QUERY_TIMEOUT = 15 * 1000;       // milliseconds until we give up

    }
}
