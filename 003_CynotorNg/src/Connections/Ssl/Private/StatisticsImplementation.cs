/*
 * Singleton behind the SSL statistics interface: Get returns the records gathered by the shared
 * Private Statistics instance as a new list on each call.
 */
using System.Collections.Generic;
using Cynotor.Ng.Connections.Ssl.Private;

namespace Cynotor.Ng.Connections.Ssl.Private
{
  internal class StatisticsImplementation : Cynotor.Ng.Connections.Ssl.Statistics
  {
    public static readonly StatisticsImplementation Instance = new StatisticsImplementation();

    public IEnumerable<StatisticsRecord> Get()
    {
      return Statistics.Instance.GetStatistics();
    }
  }
}
