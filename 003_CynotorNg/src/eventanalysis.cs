/*
 * Sends event-analysis messages as UDP datagrams to destinations taken from machine configuration.
 * Configuration subscribes to a configuration key and turns its initial entries, and later new,
 * changed and deleted entries, into ClientInstance objects. Each ClientInstance owns a socket and
 * an endpoint and sits in one shared static list. The public facade hands out the
 * ClientImplementation singleton, whose Send fills one reused message and picks a destination from
 * that list. That ClientInstance then stamps the originator, encodes the message and sends it. The
 * internal EventAnalysis Start and Cancel drive the subscription, and Cancel tears down every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Cynotor.Ng
{         
    namespace EventAnalysis
    {
        using Cynotor.Ng.EventAnalysis.Private;
        /// <summary>
        /// Outside code gets the single Instance, and through its client field the
        /// ClientImplementation singleton.
        /// </summary>
        public class EventAnalysis
        {
            private EventAnalysis() { }
            internal static readonly EventAnalysis Instance = new EventAnalysis();

            /// <summary>
            ///     General access to EventAnalysis stuff
            /// </summary>
            public Client client = ClientImplementation.Instance;
        }
    }

}


namespace Cynotor.Ng.EventAnalysis.Private
{
    using Cynotor.Ng.ConfigurationV2;
    using Cynotor.Ng.ConfigurationV2.SubScribe;
    using System.Net;
    using System.Net.Sockets;
    using System.Linq;

    internal class ClientImplementation : Client
    {
        /// <summary>
        /// Starts at 0 and increases by one for each message built, so the first event sent carries
        /// 0. Under default unchecked arithmetic it wraps to 0 after uint.MaxValue.
        /// </summary>
        private uint _SequenceNumber;
        /// <summary>
        /// One message object is shared by every Send call and refilled each time.
        /// </summary>
        private Messages.CEventAnalysisMessage _message = new Messages.CEventAnalysisMessage();

        private ClientImplementation() { }

        void Client.Send(EventType eventType,
                         IEnumerable<KeyValuePair<string, string>> stringFeatures,
                         IEnumerable<KeyValuePair<string, int>> intFeatures,
                         IEnumerable<KeyValuePair<string, long>> int64Features,
                         IEnumerable<KeyValuePair<string, uint>> uintFeatures,
                         IEnumerable<KeyValuePair<string, IPAddress>> ipAddressFeatures,
                         IEnumerable<KeyValuePair<string, DateTime>> dateTimeFeatures)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.EventAnalysis, null))
            {
                // With no destinations, nothing is built and the sequence number does not advance.
                if (EventAnalysis._ClientInstanceList.Count() == 0)
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.EventAnalysis, "No destinations configured");
                    return;
                }

                // Pick one destination, at random when several are configured
                ClientInstance destination = null;
                if (EventAnalysis._ClientInstanceList.Count() == 1)
                {
                    destination = EventAnalysis._ClientInstanceList.First();
                }
                else
                {
                    // Random.Next excludes its upper bound, so with 3 destinations the index is 0,
                    // 1 or 2. A new Random is created on every call.
                    destination = EventAnalysis._ClientInstanceList[new Random().Next(0, EventAnalysis._ClientInstanceList.Count())];
                }

                // Because the message is reused, it is cleared before this event's values are set.
                _message.Clear();
                _message.ieEventType.Present = true;
                _message.ieEventType.eventType = eventType;
                _message.ieSequenceNumber.Present = true;
                _message.ieSequenceNumber.sequenceNumber = _SequenceNumber++;

                // A null feature collection is skipped, and an empty one adds nothing. The same
                // rule holds for each feature type below.
                if (stringFeatures != null)
                {
                    foreach (KeyValuePair<string, string> feature in stringFeatures)
                    {
                        _message.ieStringFeatures.Add(new Messages.CEventAnalysisMessage.StringFeatures() { name = feature.Key, value = feature.Value });
                    }
                }

                if (intFeatures != null)
                {
                    foreach (KeyValuePair<string, int> feature in intFeatures)
                    {
                        _message.ieIntFeatures.Add(new Messages.CEventAnalysisMessage.IntFeatures() { name = feature.Key, value = feature.Value });
                    }
                }

                if (int64Features != null)
                {
                    foreach (KeyValuePair<string, long> feature in int64Features)
                    {
                        _message.ieInt64Features.Add(new Messages.CEventAnalysisMessage.Int64Features() { name = feature.Key, value = feature.Value });
                    }
                }

                if (uintFeatures != null)
                {
                    foreach (KeyValuePair<string, uint> feature in uintFeatures)
                    {
                        _message.ieUnsignedIntFeatures.Add(new Messages.CEventAnalysisMessage.UnsignedIntFeatures() { name = feature.Key, value = feature.Value });
                    }
                }

                if (ipAddressFeatures != null)
                {
                    foreach (KeyValuePair<string, IPAddress> feature in ipAddressFeatures)
                    {
                        _message.ieIPAddressFeatures.Add(new Messages.CEventAnalysisMessage.IPAddressFeatures() { name = feature.Key, value = feature.Value });
                    }
                }

                if (dateTimeFeatures != null)
                {
                    foreach (KeyValuePair<string, DateTime> feature in dateTimeFeatures)
                    {
                        _message.ieDateTimeFeatures.Add(new Messages.CEventAnalysisMessage.DateTimeFeatures() { name = feature.Key, value = feature.Value });
                    }
                }

                // The chosen destination adds the originator, encodes the message and sends it.
                destination.Send(_message);
            }
        }

        internal static readonly ClientImplementation Instance = new ClientImplementation();
    }

    /// <summary>
    /// One UDP destination built from one configuration entry. It is registered in the shared list
    /// from Start until Cancel.
    /// </summary>
    internal class ClientInstance
    {
        private Socket _socket;
        private EndPoint _endpoint;

        internal Configuration.ClientConfig config { get; private set; }

        internal static void Start(Configuration.ClientConfig config)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.EventAnalysis, null))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.EventAnalysis, "ipAddress", config.destinationaddress);
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.EventAnalysis, "port     ", config.destinationport);

                ClientInstance instance = new ClientInstance();
                instance.config = config;
                // The socket is IPv4 only, which is why host names are later resolved to an
                // InterNetwork address.
                instance._socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                IPAddress ipAddress;
                // An IP literal is fixed now. Anything else is kept as a host name, to be resolved
                // when sending.
                if (IPAddress.TryParse(config.destinationaddress, out ipAddress))
                {
                    instance._endpoint = new IPEndPoint(ipAddress, config.destinationport);
                }
                else
                {
                    instance._endpoint = new DnsEndPoint(config.destinationaddress, config.destinationport);
                }

                // Adding to the shared list is what makes this destination eligible to be picked
                // in ClientImplementation's Send.
                EventAnalysis._ClientInstanceList.Add(instance);
            }
        }

        internal void Cancel()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.EventAnalysis, this))
            {
                _socket.Close();
                _socket.Dispose();
                // Removing itself from the list is required, because the static Cancel loop ends
                // only when the list is empty.
                EventAnalysis._ClientInstanceList.Remove(this);
            }
        }

        internal ClientInstance()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.EventAnalysis, this))
            {
            }
        }

        internal void Send(Messages.CEventAnalysisMessage message)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.EventAnalysis, this))
            {
                if (_socket == null)
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.EventAnalysis, "No destination has been configured");
                    return;
                }

                // Originator details are filled in at send time, overwriting whatever the reused
                // message held before.
                message.ieOriginator.Present = true;
                message.ieOriginator.machineName = Environment.MachineName;
                message.ieOriginator.applicationName = cynotor.ng.ApplicationName;
                message.ieOriginator.applicationInstance = cynotor.ng.ApplicationInstanceNumber;

                cynotor.ng.logtrace.FwTraceMultiLineFunctionParameter(LogTrace.Activity.EventAnalysis, "EventAnalysisMessage", message);

                // Encoding must happen before SendTo, which sends EncodedBuffer up to
                // EncodedBufferSize bytes.
                message.Encode();

                // SendTo takes no DnsEndPoint, so a host name is resolved here, at each send.
                EndPoint endpoint = _endpoint;
                if (_endpoint is DnsEndPoint dnsEndpoint)
                {
                    // First throws if the name resolves to no IPv4 address, and that exception
                    // leaves Send.
                    endpoint = new IPEndPoint(Dns.GetHostAddresses(dnsEndpoint.Host).First(a => a.AddressFamily == AddressFamily.InterNetwork), dnsEndpoint.Port);
                }
                int bytesSent = _socket.SendTo(message.EncodedBuffer, message.EncodedBufferSize, SocketFlags.None, endpoint);

                // This logs the stored endpoint, so a host-name destination appears by name, not
                // by the resolved address.
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.EventAnalysis, "{0} bytes sent to {1}", bytesSent, _endpoint);

                // A short send is only logged. The datagram is not resent.
                if (bytesSent != message.EncodedBufferSize)
                {
                    cynotor.ng.logtrace.Log("Only {0} bytes of {1} have been sent", bytesSent, message.EncodedBufferSize);
                }
            }
        }
    }

    /// <summary>
    /// A singleton that receives configuration callbacks and keeps the ClientInstance list matched
    /// to the configured entries.
    /// </summary>
    internal class Configuration : ISubScribe<Configuration.ClientConfig>
    {
        internal static readonly Configuration Instance = new Configuration();

        private object _SystemReferenceConfiguration;

        private Configuration() { }

        internal void Start()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.EventAnalysis, null))
            {
                IEnumerable<Config<ClientConfig>> initialValues;
                // Subscribes at machine-system level to the client connections key. This returns
                // the handle Cancel needs and the entries already present.
                cynotor.ng.configurationV2.subscribe.Start<ClientConfig>(this, null, out _SystemReferenceConfiguration, out initialValues, EConfigLocation.MACHINE_SYSTEM, "connections\\eventanalysis\\client");

                foreach (Config<ClientConfig> initialValue in initialValues)
                {
                    // Each entry's key is copied into its config because ClientConfig.Equals
                    // compares keys. The change and delete handlers depend on that when finding
                    // the running instance.
                    initialValue.config.key = initialValue.key;
                    ClientInstance.Start(initialValue.config);
                }
            }
        }

        internal void Cancel()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.EventAnalysis, null))
            {
                if (_SystemReferenceConfiguration != null)
                {
                    // Only the subscription is ended here. The running ClientInstances are closed
                    // by the static EventAnalysis.Cancel.
                    cynotor.ng.configurationV2.subscribe.Cancel(ref _SystemReferenceConfiguration);
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.EventAnalysis, "EventAnalysis was not started");
                }
            }
        }

        void ISubScribe<ClientConfig>.ISubScribe_New(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ClientConfig newConfig)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.EventAnalysis, null))
            {
                newConfig.key = key;
                ClientInstance.Start(newConfig);
            }
        }

        void ISubScribe<ClientConfig>.ISubScribe_Changed(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ClientConfig oldConfig, ClientConfig newConfig)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.EventAnalysis, null))
            {
                oldConfig.key = key;
                // Single throws unless exactly one running instance has a config equal to the old
                // one. The old destination is closed before its replacement is started.
                EventAnalysis._ClientInstanceList.Single(x => x.config.Equals(oldConfig)).Cancel();
                newConfig.key = key;
                ClientInstance.Start(newConfig);
            }
        }

        void ISubScribe<ClientConfig>.ISubScribe_Deleted(object systemReferenceSubScribe, object clientReference, EConfigLocation location, string key, ClientConfig deletedConfig)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.EventAnalysis, null))
            {
                deletedConfig.key = key;
                // A deleted entry closes its matching instance. Single throws if none or several
                // match.
                EventAnalysis._ClientInstanceList.Single(x => x.config.Equals(deletedConfig)).Cancel();
            }
        }

        /// <summary>
        /// Values are filled from the configuration names in the attributes. Two configs are equal
        /// when key and address match ignoring case and ports match exactly, so "Host1" and "host1"
        /// on the same key and port are equal.
        /// </summary>
        internal class ClientConfig : IEquatable<ClientConfig>
        {
            [ConfigNameValue("destinationipaddress")]
            public string destinationaddress { get; private set; }

            [ConfigNameValue("destinationport")]
            public int destinationport { get; private set; }

            internal string key { get; set; }

            public bool Equals(ClientConfig other)
            {
                if (string.Compare(other.key, key, true) != 0)
                {
                    return false;
                }

                if (string.Compare(other.destinationaddress, destinationaddress, true) != 0)
                {
                    return false;
                }

                if (other.destinationport != destinationport)
                {
                    return false;
                }

                return true;
            }
        }
    }

    /// <summary>
    /// EventAnalysis is used to send events to event analysis destinations.
    /// 
    /// The typically the destinations are going to drain the traps and put the issued events into a database for reporting purposes.
    /// </summary>
    internal class EventAnalysis
    {
        /// <summary>
        /// Every live ClientInstance is held here. Send reads the list, Start adds to it and Cancel
        /// removes from it.
        /// </summary>
        internal static List<ClientInstance> _ClientInstanceList = new List<ClientInstance>();
        internal static void Start()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.EventAnalysis, null))
            {
                // Without a management-service connection, no configuration is read and no
                // destinations are created here, so Send logs and returns.
                if (cynotor.InitParameters.ConnectToManagementService == true)
                {
                    Configuration.Instance.Start();
                }
            }
        }

        internal static void Cancel()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.EventAnalysis, null))
            {
                if (cynotor.InitParameters.ConnectToManagementService == true)
                {
                    Configuration.Instance.Cancel();
                }

                // Each ClientInstance.Cancel removes its own entry, so taking the first one
                // repeatedly empties the list and ends the loop.
                while( _ClientInstanceList.Count() > 0 ) 
                {
                    _ClientInstanceList.First().Cancel();
                }
            }
        }
    }
}
