using System.Collections.Generic;




namespace Cynotor.Ng.Connections.Ssl
{
    public interface Statistics
    {
        /// <summary>
        /// Returns the Ssl StatisticsRecord items; Tcp.Statistics has a record of its own.
        /// </summary>
        IEnumerable<Cynotor.Ng.Connections.Ssl.StatisticsRecord> Get();
    }

}
