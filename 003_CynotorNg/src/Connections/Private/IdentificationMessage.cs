/*
 * Defines the identification message and a process-wide table of which remote endpoints support
 * it. IdentificationMessage carries one Identification element whose fields describe the sender:
 * host, application, instance name and number, version and a reserved integer.
 * IdentifcationSupportedEndpointList keeps a tri-state value per endpoint that reads as Unknown
 * until Set changes it.
 */
using System;
using System.Collections.Generic;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Connections.Private
{
    internal class IdentifcationSupportedEndpointList
    {
        /// <summary>
        /// The private constructor makes this the only instance.
        /// </summary>
        internal static readonly IdentifcationSupportedEndpointList Instance = new IdentifcationSupportedEndpointList();

        public enum SupportedEnum
        {
            Unknown,
            NotSupported,
            Supported
        }

        /// <summary>
        /// A plain Dictionary with no locking, so callers must serialise access, for example under
        /// cynotor.ng.synchronization.
        /// </summary>
        Dictionary<string, SupportedEnum> _List = new Dictionary<string, SupportedEnum>();

        private IdentifcationSupportedEndpointList()
        {

        }

        /// <summary>
        /// Entries are keyed by endpoint.ToString(), so two endpoint objects with the same text
        /// share one entry, and a later Set overwrites the earlier value.
        /// </summary>
        public void Set(System.Net.EndPoint endpoint, SupportedEnum supported)
        {
            string strEndpoint = endpoint.ToString();
            if (_List.ContainsKey(strEndpoint))
            {
                _List[strEndpoint] = supported;
            }
            else
            {
                _List.Add(strEndpoint, supported);
            }
        }

        /// <summary>
        /// An endpoint that was never set reads as Unknown rather than throwing.
        /// </summary>
        public SupportedEnum Get(System.Net.EndPoint endpoint)
        {
            string strEndpoint = endpoint.ToString();
            if (!_List.ContainsKey(strEndpoint))
            {
                return SupportedEnum.Unknown;
            }

            return _List[strEndpoint];
        }
    }
}

namespace Cynotor.Ng.Connections.Private
{
    [CSerializedClass("CYNOTOR-ID")]
    public class IdentificationMessage : CMessage
    {
        public IdentificationMessage()
            : base()
        {
        }

        [CSerializedClass("Identification")]
        public class Identification : CIE
        {
            /// <summary>
            /// Only iReserved is given a value here, 0; the other fields keep their defaults.
            /// </summary>
            public Identification()
                : base()
            {
                iReserved = 0;
            }
            [CSerializedClass("HostName", false)]
            public CStringField sHostName;
            [CSerializedClass("iReserved", false)]
            public CIntField iReserved;
            [CSerializedClass("Application", false)]
            public CStringField sApplication;
            [CSerializedClass("InstanceName", false)]
            public CStringField sInstance;
            [CSerializedClass("InstanceNo", false)]
            public CIntField iInstance;
            [CSerializedClass("Version", false)]
            public CStringField sVersion;
        }

        public Identification ieIdentification;
    }


}
