/*
 * Starts a connection set up under a configuration name and reports each link through
 * IConfigured.Connected. Start returns a handle that Cancel takes, and links are operated through
 * connection.
 */
namespace Cynotor.Ng.Connections.Configured
{
    public interface Configured
    {
        Cynotor.Ng.Connections.Configured.Connection.Connection connection { get; }

        void Start(IConfigured interfaceConfigured, object clientReference, out object systemReferenceConfigured, string name);

        void Cancel(object systemReferenceConfigured);
        void Cancel(ref object systemReferenceConfigured);
    }
}
