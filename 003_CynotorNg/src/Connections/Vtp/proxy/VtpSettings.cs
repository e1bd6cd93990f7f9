/*
 * Data holder for proxy configuration: normal and emergency proxy lists, string options, DNS
 * entries and per-proxy statistics. The constructor creates all of them empty, so callers can add
 * to them without null checks. Proxy converts to and from a text form. Dns pairs a name with one
 * endpoint, so a name with several addresses has several entries.
 */
using System.Text;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections.Vtp.Private;
using System.Collections.Generic;

namespace Cynotor.Ng.Connections.Vtp.proxy
{
    public class VtpSettings
    {
        public List<Statistics> lStatistics;
        public List<Proxy> lEmergencyProxies;
        public List<Proxy> lNormalProxies;
        public Dictionary<string, string> lOptions;
        public List<Dns> lDns;

        public class Proxy
        {
            public bool Emergency { get; set; }
            /// <summary>
            /// IPv4 address as an integer, converted to and from text with IpAddress.
            /// </summary>
            public uint Address { get; set; }
            public string ServiceName { get; set; }

            public Proxy() { }

            public Proxy(uint address, string serviceName, bool emergency)
            {
                Address = address;
                ServiceName = serviceName;
                Emergency = emergency;
            }

            /// <summary>
            /// Parses the form made by toString: Address[a.b.c.d] ServiceName[name]. An empty
            /// service name leaves a single token and gives an empty ServiceName.
            /// </summary>
            public Proxy(string proxy, bool emergency)
            {
                string[] tokens = proxy.Split(new[] { "Address[", "] ServiceName[", "]" }, System.StringSplitOptions.RemoveEmptyEntries);
                Address = IpAddress.StringToInt(tokens[0]);
                ServiceName = tokens.Length > 1 ? tokens[1] : "";
                Emergency = emergency;
            }

            /// <summary>
            /// Produces the form the string constructor parses; ProxySelection uses it in trace
            /// output.
            /// </summary>
            public string toString()
            {
                using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Address[");
                    sb.Append(IpAddress.IntToString(Address));
                    sb.Append("] ServiceName[");
                    sb.Append(ServiceName);
                    sb.Append("]");
                    return sb.ToString();
                }
            }
        }

        public VtpSettings()
        {
            lStatistics = new List<Statistics>();
            lEmergencyProxies = new List<Proxy>();
            lNormalProxies = new List<Proxy>();
            lOptions = new Dictionary<string, string>();
            lDns = new List<Dns>();
        }

        public class Dns
        {
            public Dns(string name, EndPoint endpoint)
            {
                Name = name;
                Endpoint = endpoint;
            }

            public EndPoint Endpoint { get; private set; }
            public string Name { get; private set; }

            public class EndPoint
            {
                public uint Address { get; private set; }
                public uint Port { get; private set; }

                public EndPoint(uint address, uint port)
                {
                    Address = address;
                    Port = port;
                }
            }
        }

        public class Statistics
        {
            public bool inUse;
            public uint address;
            public string serviceName;
            public int status;
            public string additionalInfo;
            public int socketError;

            public int appliedMaxRoundtripThresholdMs;
            public int appliedMaxDelayThresholdMs;
            public int appliedNrOfProbePackets;
            public int appliedPayloadSizeBytes;

            public int measuredRoundtripMs;
            public int measuredDelayMs;

            /// <summary>
            /// Returns an entry to the unused state: flags and errors are cleared, and every
            /// applied threshold and measured value is set to -1. address and serviceName keep
            /// their values.
            /// </summary>
            public void reset()
            {
                inUse = false;
                status = 0;
                additionalInfo = "";
                socketError = 0;
                appliedMaxRoundtripThresholdMs = -1;
                appliedMaxDelayThresholdMs = -1;
                appliedNrOfProbePackets = -1;
                appliedPayloadSizeBytes = -1;
                measuredDelayMs = -1;
                measuredRoundtripMs = -1;
            }
        }
    }
}
