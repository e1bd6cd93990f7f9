using Cynotor.Ng.Messaging;
using System.Collections.Generic;

namespace Cynotor.Ng.Connections.Tcp.Private
{
	//!enableCodeCheck
	/// <summary>
	/// Implmentation of statistics. Only to be used with Cynotor.Ng.Connections.Tcp
	/// </summary>
	internal class StatisticsImplementation : Cynotor.Ng.Connections.Tcp.Statistics 
	{
		public IEnumerable<StatisticsRecord> Get()
		{
			// Delegates to the Statistics singleton, so every caller sees the same shared record
			// set rather than one held by this instance.
			return Statistics.Instance.GetStatistics();
		}
		/// <summary>
		/// Singleton instance of Statistics class, only one of these
		/// </summary>
		public static readonly StatisticsImplementation Instance = 
			new StatisticsImplementation();
	}

	//!enableCodeCheck
	/// <summary>
	/// Implementation of the Cynotor.Ng.Connections.Tcp interface
	/// </summary>
	public class Tcp 
	{
		/// <summary>
		/// Implementation of the Tcp.server interface
		/// </summary>
		public Server server = ServerImplementation.Instance;
		/// <summary>
		/// Implementation of the Tcp.Connection class
		/// </summary>
		public Connection connection = ConnectionImplementation.Instance;
 		/// <summary>
		/// Implementation of the Tcp.Client class
		/// </summary>
		public Client client = ClientImplementation.Instance;
		/// <summary>
		/// Implementation of Tcp.Statistics
		/// </summary>
		public Cynotor.Ng.Connections.Tcp.Statistics statistics = StatisticsImplementation.Instance;

		/// <summary>
		/// Private so that Instance is the only Tcp object; each field above is bound once to its
		/// own singleton when that instance is created.
		/// </summary>
		private Tcp()
		{
		}

		/// <summary>
		/// Singleton instance of Tcp class, only one of these (singleton pattern inside nugget)
		/// </summary>
	   internal static readonly Tcp Instance = new Tcp();
	}
}
