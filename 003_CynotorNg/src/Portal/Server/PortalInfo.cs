/*
 * Holds what the server side records about one connected client: a connection state that starts at
 * waiting for an id, the client's instance, distribution, distribution size, name and version, and
 * the server's own distribution values passed in at creation. Setters are internal, so only this
 * assembly updates them.
 */
namespace Cynotor.Ng.Portal.Server
{
  public class PortalInfo
  {
    public enum ClientState { csWaitOnId = 1, csUp, csGoingDown, csDown };

    internal PortalInfo(int iMyDistribution, int iMyDistributionSize)
    {
      // Until the client identifies itself, its strings stay empty and its distribution values
      // stay at -1, which marks them as not yet known.
      State = PortalInfo.ClientState.csWaitOnId;
      ClientInstance = string.Empty;
      ClientDistribution = -1;
      ClientDistributionSize = -1;
      ClientName = string.Empty;
      ClientVersion = string.Empty;

      MyDistribution = iMyDistribution;
      MyDistributionSize = iMyDistributionSize;
    }

    public ClientState State
    {
      get;
      internal set;
    }

    public string ClientInstance
    {
      get;
      internal set;
    }

    public int ClientDistribution
    {
      get;
      internal set;
    }

    public int ClientDistributionSize
    {
      get;
      internal set;
    }

    public string ClientName
    {
      get;
      internal set;
    }

    public string ClientVersion
    {
      get;
      internal set;
    }

    public int MyDistribution
    {
      get;
      internal set;
    }

    public int MyDistributionSize
    {
      get;
      internal set;
    }
  }
}
