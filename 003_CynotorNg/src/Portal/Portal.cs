using Cynotor.Ng.Portal.Client;
using Cynotor.Ng.Portal.Server;

namespace Cynotor.Ng.Portal
{
  /// <summary>
  /// Illegal keys for message dictionary: InstanceName, Distribution and DistributionSize. These three keys will be
  /// used by PortalClient/Portal/ProcessCommandClient, ProcessCommandServer respectivly to pass identity of current
  /// PortalClient/Portal/Server to incoming message.
  /// 
  /// All other keys can be used by product.
  /// 
  /// </summary>
  public sealed class Portal
  {
    #region LAZY SINGLETON

    internal static Portal Instance
    {
      get { return instance; }
    }

    private static readonly Portal instance = new Portal();

    #endregion

    #region PUBLIC FIELDS

    /// <summary>
    /// Server part
    /// </summary>
    public PortalServer server = PortalServer.Instance;

    /// <summary>
    /// Client part
    /// </summary>
    public PortalClient client = PortalClient.Instance;
    
    #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// client.Init runs only if server.Init returned true.
    /// </summary>
    public bool Init()
    {
      if (server.Init() && client.Init())
      {
        return true;
      }
      return false;
    }

    public void Exit()
    {
      // The server exits before the client, whatever Init returned.
      server.Exit();
      client.Exit();
    }
    #endregion
  }
}
