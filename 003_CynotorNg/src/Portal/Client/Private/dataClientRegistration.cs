/*
 * Holds one client's registration for a portal: the portal name, the client interface, the
 * notification interface and the message object used for coding, all fixed at construction and
 * exposed read-only.
 */
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Portal.Client.Private
{
  /// <summary>
  /// A registration in the portal services module of the Cynotor NG framework
  /// </summary>
  public class dataClientRegistration
  {
    CMessage _Mes;
    IPortalClient _Itf;
    IClientNotification _ItfClientNotification;

    string _sPortalName;

    public dataClientRegistration(string sPortalName, IPortalClient Itf, IClientNotification ItfClientNotification, CMessage msgForCoding)
    {
      _sPortalName = sPortalName;
      _Mes = msgForCoding;
      _Itf = Itf;
      _ItfClientNotification = ItfClientNotification;
    }

    public string PortalName { get { return _sPortalName; } }
    public IPortalClient Itf { get { return _Itf; } }

    public IClientNotification ItfClientNotification { get { return _ItfClientNotification; } }

    /// <summary>
    /// Returns the msgForCoding object passed to the constructor.
    /// </summary>
    public CMessage CodingClass { get { return _Mes; } }
  }
}
