/*
 * Declares the field layout of the Pas client message. A message type (info request, info response
 * or reject) is carried with groups for client identity, proxy candidate lists, failed-proxy
 * details, options, DNS answers, a reject reason, application info and two kinds of statistics.
 * Each nested group derives from CIE and holds typed field objects. The message class exposes one
 * public member per group, some single and some CIEArray lists. The file holds declarations only,
 * with no logic.
 */
using Cynotor.Ng.Messaging;


namespace Cynotor.Ng.Connections.Vtp.messages
{
    /*
     * begin PasClientMessage
     *************************************/
    public class PasClientMessage : CMessage
    {
        // begin MessageType
        public class MessageType : CIE
        {

            // begin enum MessageType
            public enum EMessageType
            {
                /// <summary>
                /// The numbering starts at 1 with explicit values. Changing one changes the number
                /// stored in m_eMessageType for that type.
                /// </summary>
                PasInfoRequest = 1,
                PasInfoResponse = 2,
                PasReject = 3
            };
            // end enum MessageType

            public CEnumField<EMessageType> m_eMessageType;
        };
        // end MessageType

        // begin ClientInfo
        public class ClientInfo : CIE
        {
            public CStringField UniqueKey;
        };
        // end ClientInfo

        // begin ClientIdentification
        public class ClientIdentification : CIE
        {
            /// <summary>
            /// This is a richer identification than VtpClientMessage.ClientIdentification: besides
            /// the version triple and description, it carries device model and version, app type
            /// and an integer platform code.
            /// </summary>
            public CIntField MajorVersion;
            public CIntField MinorVersion;
            public CIntField Build;
            public CStringField Description;
            public CStringField DeviceModel;
            public CStringField DeviceVersion;
            public CStringField AppType;
            public CIntField Platform;
        };
        // end ClientIdentification

        // begin ProxyConnectInfo
        public class ProxyConnectInfo : CIE
        {
            /// <summary>
            /// Names one proxy candidate by address string and service name.
            /// </summary>
            public CStringField Address;
            public CStringField ServiceName;
        }
        // end ProxyConnectInfo

        // begin CProxyFailedInfo
        public class CProxyFailedInfo : CIE
        {
            /// <summary>
            /// Has the same two fields as ProxyConnectInfo. CProxyFailedInfoDetails repeats them
            /// and adds status and measurements.
            /// </summary>
            public CStringField Address;
            public CStringField ServiceName;
        }
        // end CProxyFailedInfo

        // begin CProxyFailedInfoDetails
        public class CProxyFailedInfoDetails : CIE
        {
            /// <summary>
            /// No explicit values are given, so NeverUsed is 0 and EmergencyConnect is 8.
            /// ProxyStatisticsRecord.EConnectStatus has ConnectError where this has CouldNotConnect
            /// and adds CannotConnect at 9, so the two enums must not be converted by name.
            /// </summary>
            public enum EConnectStatus
            {
                NeverUsed,
                ProbedAndConnected,
                ProbeFailed,
                DisconnectedWhileProbing,
                DisconnectedInPasSession,
                DisconnectedByClient,
                CouldNotConnect,
                PasSessionFailedRepeatedly,
                EmergencyConnect
            };

            public CStringField Address;
            public CStringField ServiceName;
            public CEnumField<EConnectStatus> ConnectStatus;
            public CStringField AdditionalInfo;
            public CIntField SocketError;
            /// <summary>
            /// The Applied fields record the thresholds and probe parameters in force. The Measured
            /// fields below record the observed round trip and delay in milliseconds.
            /// </summary>
            public CIntField AppliedMaxRoundTripThresholdMs;
            public CIntField AppliedMaxDelayThresholdMs;
            public CIntField AppliedNrOfProbePackets;
            public CIntField AppliedPayloadSizeBytes;
            public CIntField MeasuredRoundTripMs;
            public CIntField MeasuredDelayMs;
        };
        // end CProxyFailedInfoDetails

        // begin CProxyEmergencyInfo
        public class CProxyEmergencyInfo : CIE
        {
            public CStringField Address;
            public CStringField ServiceName;
        }
        // end CProxyEmergencyInfo

        // begin COptions
        public class COptions : CIE
        {
            /// <summary>
            /// A single option is a free-form name and value, both strings. ieOptionsList carries
            /// any number of them.
            /// </summary>
            public CStringField Name;
            public CStringField Value;
        }
        // end COptions

        // start CDnsResponse
        public class CDnsResponse : CIE
        {
            /// <summary>
            /// A resolved endpoint: an address string with an integer port. CDnsResponse pairs one
            /// queried Name with a list of these.
            /// </summary>
            public class Address : CIE
            {
                public CStringField IpAddress;
                public CIntField Port;
            };

            public CStringField Name;
            public CIEArray<Address> Addresses;
        }
        // end CDnsResponse

        // start CRejectReason
        public class CRejectReason : CIE
        {
            public CStringField Reason;
        }
        // end CRejectReason

        // start ApplicationInfo
        public class ApplicationInfo : CIE
        {
            public CStringField Name;
            public CStringField Version;
        }
        // end ApplicationInfo

        // start ProxyStatisticsRecord
        public class ProxyStatisticsRecord : CIE
        {
            /// <summary>
            /// The first six members match CProxyFailedInfoDetails.EConnectStatus in position. From
            /// ConnectError (6) on, the names differ, and this enum adds CannotConnect at 9.
            /// </summary>
            public enum EConnectStatus
            {
                NeverUsed,
                ProbedAndConnected,
                ProbeFailed,
                DisconnectedWhileProbing,
                DisconnectedInPasSession,
                DisconnectedByClient,
                ConnectError,
                PasSessionFailedRepeatedly,
                EmergencyConnect,
                CannotConnect
            };

            /// <summary>
            /// Only -2, 1 and 2 are defined. 0 and -1 have no member here.
            /// </summary>
            public enum EUdpPortTestResult
            {
                NotTested = -2,
                UdpTestFailed = 1,
                UdpTestSucceeded = 2
            }

            public CStringField Address;
            public CStringField ServiceName;
            public CEnumField<EConnectStatus> ConnectStatus;
            public CStringField AdditionalInfo;
            public CIntField SocketError;
            public CIntField AppliedMaxRoundtripThresholdMs;
            public CIntField AppliedMaxDelayThresholdMs;
            public CIntField AppliedNrOfProbePackets;
            public CIntField AppliedPayloadSizeBytes;
            public CIntField MeasuredRoundtripMs;
            public CIntField MeasuredDelayMs;
            public CEnumField<EUdpPortTestResult> UdpPortTestResult;
            public CIntField UdpPortUsed;
            public CIntField UdpRateTestPacketsSent;
            public CIntField UdpRateTestPacketsLost;
            public CIntField UdpRateTestPacketsOutOfSequence;
            public CIntField UdpRateTestAvgRttMs;
            /// <summary>
            /// Average delay and its standard deviation use decimal fields, while the other
            /// measurements are integers.
            /// </summary>
            public CDecimalField AverageDelayMs;
            public CDecimalField DelayStdDeviation;
            public CDateTimeField Timestamp;
        }
        // end ProxyStatisticsRecord

        // start ProxyStatistics
        public class ProxyStatistics : CIE
        {
            /// <summary>
            /// Truncated and UntruncatedSize sit beside the record list, which allows a shortened
            /// list to be marked together with its full size.
            /// </summary>
            public CBoolField Truncated;
            public CIEArray<ProxyStatisticsRecord> RecordList;
            public CUIntField UntruncatedSize;
            public CDateTimeField Timestamp;
        }
        // end ProxyStatistics

        // start AddressRetrieverStatisticsRecord
        public class AddressRetrieverStatisticsRecord : CIE
        {
            /// <summary>
            /// Without explicit values, Unknown is 0 and Unspecified is 1, so the two stay distinct
            /// values.
            /// </summary>
            public enum EType
            {
                Unknown,
                Unspecified,
                Fixed,
                Dns,
                Google,
                Dropbox
            }

            public enum EStatus
            {
                Unspecified,
                Success,
                Failed
            }

            public CEnumField<EType> Type;
            public CEnumField<EStatus> Status;
            public CStringField Address;
            public CStringField Description;
            public CDateTimeField Timestamp;
        }
        // end AddressRetrieverStatisticsRecord

        // start AddressRetrieverStatistics
        public class AddressRetrieverStatistics : CIE
        {
            /// <summary>
            /// This lists RecordList before Truncated, while ProxyStatistics lists Truncated first.
            /// </summary>
            public CIEArray<AddressRetrieverStatisticsRecord> RecordList;
            public CBoolField Truncated;
            public CUIntField UntruncatedSize;
            public CDateTimeField Timestamp;
        }
        // end AddressRetrieverStatistics

        public MessageType ieMessageType;
        /// <summary>
        /// Each group has one member. The list groups use CIEArray, so a single message can carry
        /// several proxies, failures, options or DNS answers.
        /// </summary>
        public ClientInfo ieClientInfo;
        public ClientIdentification ieClientIdentification;
        public CIEArray<ProxyConnectInfo> ieProxyList;
        public CIEArray<CProxyFailedInfo> ieFailedList;
        public CIEArray<CProxyFailedInfoDetails> ieCProxyFailedInfoDetails;
        public CIEArray<CProxyEmergencyInfo> ieEmergencyList;
        public CIEArray<COptions> ieOptionsList;
        public CIEArray<CDnsResponse> ieDnsResponse;
        public CRejectReason ieRejectReason;
        public ApplicationInfo ieApplicationInfo;
        public ProxyStatistics ieProxyStatistics;
        public AddressRetrieverStatistics ieAddressRetrieverStatistics;
    };
    /*
     * end PasClientMessage
     *************************************/
}
