/*
 * Stateless singleton that turns the generic connection calls into calls on an SSL
 * ConnectionInstance, which callers hold only as an opaque object systemReference. Each method
 * casts that reference with "as" and forwards the call to the instance, logging entry under the
 * TcpConnection activity. The ref overloads of Cancel and Stop also null out the caller's variable
 * afterwards.
 */
using SslImplementation = Cynotor.Ng.Connections.Ssl.Private.ConnectionInstance;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections.Ssl.Private;

using System.Net;

namespace Cynotor.Ng.Connections.Ssl.Private
{
  internal class ConnectionImplementation : Connection
  {
    internal static readonly ConnectionImplementation Instance = new ConnectionImplementation();

    /// <summary>
    /// The private constructor leaves the shared Instance as the only object of this class.
    /// </summary>
    private ConnectionImplementation() { }

    /// <summary>
    /// The "as" cast turns a reference of any other type into null, so this call and the other
    /// forwarding calls throw NullReferenceException for it.
    /// </summary>
    public void Send(object systemReference, byte[] data)
    {
      using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
      {
        (systemReference as SslImplementation).Send(data);
      }
    }

    public void Send(object systemReference, byte[] data, int offset, int count)
    {
      using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
      {
        (systemReference as SslImplementation).Send(data, offset, count);
      }
    }

    public void Cancel(object systemReference)
    {
      using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
      {
        (systemReference as SslImplementation).Cancel();
      }
    }

    public void Cancel(ref object systemReference)
    {
      using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
      {
        Cancel(systemReference);
        // The variable is cleared only after Cancel returns, so it stays set if Cancel throws;
        // Stop(ref) follows the same order.
        systemReference = null;
      }
    }

    public void Stop(object systemReference)
    {
      using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
      {
        (systemReference as SslImplementation).Stop();
      }
    }

    public void Stop(ref object systemReference)
    {
      using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
      {
        Stop(systemReference);
        systemReference = null;
      }
    }

    public void DisableWatchdog(object systemReference)
    {
      using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
      {
        (systemReference as SslImplementation).DisableWatchdog();
      }
    }

    public void SetInterface(object systemReference, IConnection interFace)
    {
      // Writes the instance's _ItfConnection field directly, replacing whatever IConnection it
      // held.
      using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
      {
        (systemReference as SslImplementation)._ItfConnection = interFace;
      }
    }
    public string RemoteEndPoint(object systemReference)
    {
      using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
      {
        Private.ConnectionInstance ci = (systemReference as Private.ConnectionInstance);
        // With no remote endpoint this returns the four-character text "null", not a null string.
        if (ci.RemoteEndPoint != null)
        {
          return ci.RemoteEndPoint.ToString();
        }
        else
        {
          return "null";
        }
      }
    }

    public IPEndPoint RemoteEndPointIP(object systemReference)
    {
      using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
      {
        Private.ConnectionInstance ci = (systemReference as Private.ConnectionInstance);
        // The instance's IPEndPoint is returned as it is, or null when it has none.
        if (ci.RemoteEndPointIP != null)
        {
          return ci.RemoteEndPointIP;
        }
        return null;
      }
    }

    public IPEndPoint LocalEndPointIP(object systemReference)
    {
      using (CLogTrace.FwFunctionEntry(Activity.TcpConnection, this))
      {
        Private.ConnectionInstance ci = (systemReference as Private.ConnectionInstance);
        if (ci.LocalEndPointIP != null)
        {
          return ci.LocalEndPointIP;
        }
        return null;
      }
    }

  }
}
