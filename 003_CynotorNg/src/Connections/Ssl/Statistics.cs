using System.Collections.Generic;




namespace Cynotor.Ng.Connections.Ssl
{
    public interface Statistics
    {
        /// <summary>
        /// Returns StatisticsRecord items from the shared Connections namespace, the same type
        /// Tcp.Statistics returns.
        /// </summary>
        IEnumerable<Cynotor.Ng.Connections.Ssl.StatisticsRecord> Get();
    }

}
