using System.Collections.Generic;

namespace Cynotor.Ng.Connections.Tcp
{
    public interface Statistics
    {
        /// <summary>
        /// Shares StatisticsRecord with Ssl.Statistics.
        /// </summary>
        IEnumerable<Cynotor.Ng.Connections.Tcp.StatisticsRecord> Get();
    }
}
