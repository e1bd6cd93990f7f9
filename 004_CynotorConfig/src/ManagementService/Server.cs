using System.Net;
using Cynotor.Config.Get;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.PortalV2.Signaling;
using Cynotor.Ng.TimersV2;

namespace Cynotor.Config.ManagementService
{
    // ReSharper disable ArrangeThisQualifier
    // ReSharper disable InconsistentNaming
    /// <summary>
    /// Class holding a single management service object
    /// </summary>
    internal sealed class Server : IRemoteStatus, IGet, ITimers, IGetManagementServiceIpAddress
    {
        object _SystemReferencePortal;
        object _SystemReferencePortalSignaling;
        object _SystemReferenceMachineQuery;
        object _SystemReferenceRetryTimer;

        private readonly int _Port;

        private string _Endpoint;
        /// <summary>
        /// Name of this particular server
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        ///SystemReference to use when using various portal functions
        /// </summary>
        public object SystemReferencePortal { get { return _SystemReferencePortal; } }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Preferred name of this management server entry</param>
        public Server(string name, string host, int port)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                Name = name;
                _Port = port;
                GetManagementServiceIpAddress.Start(host, this);
            }
        }
        /// <summary>
        /// Called if a remote CID goes up. Starts a query of the machine list.
        /// </summary>
        void IRemoteStatus.IRemoteStatusUp(object SystemReference, object ClientReference)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                // Asks for the machine list each time the connection comes up; if the request
                // cannot start, retries after 10 seconds.
                if (!vsnconfig.config.get.Start(Name, "\\Tooling\\Machines\\", this, null, out _SystemReferenceMachineQuery))
                {
                    cynotor.ng.timersv2.Start(10000, this, null, out _SystemReferenceRetryTimer);
                }
            }
        }

        /// <summary>
        /// Called when the portal detects a dropped connection. We do nothing.
        /// </summary>
        void IRemoteStatus.IRemoteStatusDown(object SystemReference, object ClientReference)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
            }
        }

        void IGet.Success(object SystemReference, object ClientReference, NodeList Nodes, string[] rootkey)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                // Clears the reference first since the request has ended; each top-level key
                // becomes one machine entry for this server.
                _SystemReferenceMachineQuery = null;
                foreach (Node aNode in Nodes)
                {
                    // A machine this server listed before, on an earlier connection-up, is not added again.
                    bool bKnown = false;
                    for (int i = 0; i < vsnconfig.config.machinelist.Count && !bKnown; i++)
                    {
                        bKnown = vsnconfig.config.machinelist.GetAt(i).ManagementService == Name && string.Compare(vsnconfig.config.machinelist.GetAt(i).Name, aNode.Key, true) == 0;
                    }
                    if (!bKnown)
                    {
                        vsnconfig.config.machinelist.Add(new Machines.Machine { ManagementService = Name, Name = aNode.Key });
                    }
                }
            }
        }

        void IGet.Failed(object SystemReference, object ClientReference, string Description)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                cynotor.ng.logtrace.Trace("Received error: {0}", Description);
                _SystemReferenceMachineQuery = null;
                // Retries the machine query every 10 seconds until it succeeds.
                cynotor.ng.timersv2.Start(10000, this, null, out _SystemReferenceRetryTimer);
            }
        }

        void ITimers.Expired(object SystemReference, object ClientReference)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                // Cleared before retrying so the reference field holds only a live timer.
                _SystemReferenceRetryTimer = null;

                if (!vsnconfig.config.get.Start(Name, "\\Tooling\\Machines\\", this, null, out _SystemReferenceMachineQuery))
                {
                    cynotor.ng.timersv2.Start(10000, this, null, out _SystemReferenceRetryTimer);
                }
            }
        }

                    /// <summary>
            /// Called once the IP address of the management service has been found
            /// </summary>
            void StartPortal(string endpoint, int endpointport)
            {
                using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
                {
                    // Order matters: the portal must exist before the TCP client and signaling are
                    // attached to its reference.
                    cynotor.ng.portalV2.Start(null, null, out _SystemReferencePortal);

                    cynotor.ng.portalV2.AddTcpClient(_SystemReferencePortal, endpoint, endpointport, "");
                    cynotor.ng.portalV2.signaling.Start(_SystemReferencePortal, this, null, out _SystemReferencePortalSignaling);
                }
            }
        void IGetManagementServiceIpAddress.Result(IPAddress address)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                // The address is the one picked from DNS TXT data matched to the local subnet.
                _Endpoint = address.ToString();
                StartPortal(_Endpoint, _Port);
            }
        }
    }
    // ReSharper restore InconsistentNaming
}
