/*
 * Stateless singleton front for SSL clients: Start creates a Private.ClientInstance, hands it back
 * to the caller as an opaque systemReference, then starts it. The Cancel overloads take that same
 * reference back to stop the instance, so callers must keep it from Start onward.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Ssl.Private
{
  internal class ClientImplementation : Client
  {
    public static readonly ClientImplementation Instance = new ClientImplementation();

    public void Start(IClient interfaceClient
      , object clientReference
      , out object systemReference
      , string endpoint
      , int port
      , DataProtocol dataProtocol
      , bool allowUntrustedServerCertificate
      , string displayName
      , string useClientCertificateWithName)
    {
      using (CLogTrace.FwFunctionEntry(Activity.SslClient, this))
      {
        Private.ClientInstance client = new Private.ClientInstance();
        // The reference is assigned before client.Start runs, so the caller already holds the
        // instance if Start throws.
        systemReference = client;
        client.Start(interfaceClient, clientReference
          , endpoint, port, dataProtocol, allowUntrustedServerCertificate, displayName, useClientCertificateWithName);
      }
    }

    public void Cancel(object systemReference)
    {
      using (CLogTrace.FwFunctionEntry(Activity.SslClient, this))
      {
        Private.ClientInstance client = systemReference as Private.ClientInstance;
        // Any other object, null included, is rejected with an exception instead of being
        // dereferenced.
        if (!(systemReference is Private.ClientInstance))
        {
          throw new System.Exception("This systemreference appears not to be a valid client systemreference");
        }
        client.Cancel();
      }
    }

    public void Cancel(ref object systemReference)
    {
      using (CLogTrace.FwFunctionEntry(Activity.SslClient, this))
      {
        // The caller's variable is cleared only after Cancel returns, so it stays set if Cancel
        // throws.
        Cancel(systemReference);
        systemReference = null;
      }
    }
  }
}
