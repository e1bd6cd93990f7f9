/*
 * Groups the SSL client, server, connection and statistics singletons into one shared Instance, so
 * internal callers reach each SSL facade through Ssl.Instance.
 */
namespace Cynotor.Ng.Connections.Ssl.Private
{
  public class Ssl
  {
    public Client client = ClientImplementation.Instance;
    public Server server = ServerImplementation.Instance;
    public Connection connection = ConnectionImplementation.Instance;
    public Cynotor.Ng.Connections.Ssl.Statistics statistics = StatisticsImplementation.Instance;

    internal static readonly Ssl Instance = new Ssl();
    private Ssl()
    {
    }
  }
}
