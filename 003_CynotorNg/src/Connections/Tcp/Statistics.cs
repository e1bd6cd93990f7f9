using System.Collections.Generic;

namespace Cynotor.Ng.Connections.Tcp
{
    public interface Statistics
    {
        /// <summary>
        /// Returns the Tcp StatisticsRecord; Ssl.Statistics has a record of its own.
        /// </summary>
        IEnumerable<Cynotor.Ng.Connections.Tcp.StatisticsRecord> Get();
    }
}
