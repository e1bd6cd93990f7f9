/*
 * Immutable wrapper that pairs a transport's connection handle with its transport class,
 * registration key and name, so ConnectionImplementation can pick the transport to call from the
 * wrapper alone.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Configured.Connection.Private
{
    internal class ConnectionInstance
    {
        /// <summary>
        /// No argument is checked; nulls are stored as given.
        /// </summary>
        public ConnectionInstance(EConnectionClass eType, object systemRefConnection, string registrationKey, string name)
        {
            this.ConnectionClass = eType;
            this.SystemRefConnection = systemRefConnection;
            this.RegistrationKey = registrationKey;
            this.Name = name;
        }

        public EConnectionClass ConnectionClass
        {
            get;

            private set;
        }

        public object SystemRefConnection
        {
            get;

            private set;
        }

        public string RegistrationKey
        {
            get;

            private set;
        }

        public string Name
        {
            get;

            private set;
        }
    }
}
