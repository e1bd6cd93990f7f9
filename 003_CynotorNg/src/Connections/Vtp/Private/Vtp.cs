namespace Cynotor.Ng.Connections.Vtp.Private
{
  /// <summary>
  /// Entry to the VTP parts (cynotor.ng.connections.vtp): the tunnel client and the channels on it.
  /// </summary>
  public class Vtp
  {
    public Client client = ClientImplementation.Instance;
    public ConnectionServer connectionserver = ConnectionServerImplementation.Instance;
    public Media media = MediaImplementation.Instance;
    public WebGateway webgateway = WebGatewayImplementation.Instance;

    internal static readonly Vtp Instance = new Vtp();
    private Vtp()
    {
    }
  }
}
