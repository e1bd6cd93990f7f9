/*
 * Declares the fields of a message class derived from CMessage, covering opening and closing,
 * channel setup and changes, port statistics, status queries, log lines, STUN and DTLS events, and
 * setting the UTC time. Every member is a public field or a nested type, and none holds logic, so
 * the code that builds or reads a message decides which fields are filled for a given kind. The
 * nested classes group related fields into information elements. Their enums fix the numbers that
 * the type and choice fields hold.
 */
using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
  public class CTsdOffloaderMessage : CMessage
  {
    /// <summary>
    /// Each top-level field is one element, except m_acPortIpConfig and m_acStunCandidates, which
    /// are CIEArray fields and hold a list of elements.
    /// </summary>
    public CTsdOffloaderMessage.MessageType m_cMessageType;
    public CTsdOffloaderMessage.MessageResponseType m_cMessageResponseType;
    public CTsdOffloaderMessage.ClientReference m_cClientReference;
    public CTsdOffloaderMessage.FingerPrint m_cFingerPrint;
    public CTsdOffloaderMessage.PortNumber m_cPortNumber;
    public CTsdOffloaderMessage.PortStatus m_cPortStatus;
    public CIEArray<CTsdOffloaderMessage.PortIpConfig> m_acPortIpConfig;
    public CTsdOffloaderMessage.ChannelConfig m_cChannelConfig;
    public CTsdOffloaderMessage.ChannelMode m_cChannelMode;
    public CIEArray<CTsdOffloaderMessage.StunCanditate> m_acStunCandidates;
    public CTsdOffloaderMessage.UtcTime m_cUtcTime;
    public CTsdOffloaderMessage.PortStatistics m_cPortStatistics;
    public CTsdOffloaderMessage.Status m_cStatus;
    public CTsdOffloaderMessage.EventStun m_cEventStun;
    public CTsdOffloaderMessage.EventDtls m_cEventDtls;
    public CTsdOffloaderMessage.LogMessage m_cLogMessage;

    public class MessageType : CIE
    {
      public CEnumField<MessageType.EMessageType> eMessageType;

      /// <summary>
      /// Requests and responses are numbered in pairs, and each response is exactly one above its
      /// request: Open 0 and OpenRsp 1, GetStatus 22 and GetStatusRsp 23. Kinds without a pair sit
      /// in their own ranges: 40 for logging, 80 to 92 for events and 100 for setting the time.
      /// </summary>
      public enum EMessageType
      {
        Open = 0,
        OpenRsp = 1,
        Close = 2,
        CloseRsp = 3,
        OpenChannel = 4,
        OpenChannelRsp = 5,
        CloseChannel = 6,
        CloseChannelRsp = 7,
        ChangeChannel = 8,
        ChangeChannelRsp = 9,
        GetPortStatistics = 20,
        GetPortStatisticsRsp = 21,
        GetStatus = 22,
        GetStatusRsp = 23,
        Log = 40,
        EventPortStatus = 80,
        EventStunAquired = 82,
        EventStunRequestReceived = 83,
        EventDtlsKeysReceived = 90,
        EventDtlsTimeout = 91,
        EventDtlsServerFingerPrintError = 92,
        SetUtcTime = 100,
      }
    }

    public class MessageResponseType : CIE
    {
      public CEnumField<MessageResponseType.EMessageResponseType> eMessageResponse;
      public CStringField AdditionalInfo;

      /// <summary>
      /// Ok is 0 and every other value names a failure reason, while AdditionalInfo carries free
      /// text alongside the code.
      /// </summary>
      public enum EMessageResponseType
      {
        Ok = 0,
        Internal = 1,
        InvalidParameter = 2,
        AlreadyOpen = 3,
        NotOpen = 4,
        NoFreeHandle = 5,
        DestinationUnreachable = 6,
        UnknownMessageType = 7,
      }
    }

    public class ClientReference : CIE
    {
      public CUInt64Field uxClientRef;
    }

    public class FingerPrint : CIE
    {
      public CEnumField<FingerPrint.EHashType> HashType;
      public CBinaryField Hash;

      /// <summary>
      /// eNone at 0 stands for no hash algorithm, and the raw Hash bytes are read according to the
      /// algorithm chosen in HashType.
      /// </summary>
      public enum EHashType
      {
        eNone = 0,
        eSHA1 = 1,
        eSHA224 = 2,
        eSHA256 = 3,
        eSHA384 = 4,
        eSHA512 = 5,
        eMD5 = 6,
        eMD2 = 7,
      }
    }

    public class PortNumber
    {
      public CEnumField<PortNumber.EPortType> Port;

      /// <summary>
      /// Values are implicit and count from 0 in declaration order (PORT_GBE0 = 0 through
      /// PORT_INTERN_1 = 7), so inserting or reordering a member changes the number of every member
      /// after it.
      /// </summary>
      public enum EPortType
      {
        PORT_GBE0,
        PORT_GBE1,
        PORT_GBE2,
        PORT_GBE3,
        PORT_GBE,
        PORT_SFP,
        PORT_INTERN_0,
        PORT_INTERN_1
      };
    }

    public class PortStatus
    {
      public CEnumField<PortStatus.ESpeed> eSpeed;
      public CEnumField<PortStatus.EDuplex> eDuplex;
      public CEnumField<PortStatus.ELink> eLink;

      public enum EDuplex
      {
        DUPLEX_HALF,
        DUPLEX_FULL
      };

      public enum ELink
      {
        LINK_DOWN,
        LINK_UP
      };

      /// <summary>
      /// Also implicitly numbered: SPEED_10 is 0, SPEED_100 is 1 and SPEED_1000 is 2, so the name
      /// gives the speed and the stored number does not.
      /// </summary>
      public enum ESpeed
      {
        SPEED_10,
        SPEED_100,
        SPEED_1000
      };
    }

    public class IpGroupConfig : CIE
    {
      public CIPv64AddressField ipLocal;
      public CIPv64AddressField ipMask;
      public CIPv64AddressField ipDefaultGateway;
    }

    /// <summary>
    /// One VLAN tag setting (CFI bit, priority and VLAN ID) with any number of IP groups beneath
    /// it.
    /// </summary>
    public class VlanGroupConfig : CIE
    {
      public CBoolField bCfi;
      public CIntField iPriority;
      public CIntField iVlanId;

      public CIEArray<IpGroupConfig> acIpGroup;
    }

    /// <summary>
    /// Nesting runs from port to VLAN groups to IP groups, so one PortIpConfig holds every address
    /// of one port, and the message can carry several of them.
    /// </summary>
    public class PortIpConfig : CIE
    {
      /// <summary>
      /// Holds the port as the PortNumber enum value itself, not as a PortNumber object.
      /// </summary>
      public CEnumField<CTsdOffloaderMessage.PortNumber.EPortType> ePort;
      public CIEArray<VlanGroupConfig> VlanGroup;
    }

    /// <summary>
    /// Transport addresses carry no port, while the stream addresses come with a UDP port for both
    /// the local and the remote end.
    /// </summary>
    public class ChannelConfig : CIE
    {
      public CIPv64AddressField TransportRemoteIp;
      public CIPv64AddressField TransportLocalIp;
      public CIPv64AddressField StreamLocalIp;
      public CIntField StreamLocalUdpPort;
      public CIPv64AddressField StreamRemoteIp;
      public CIntField StreamRemoteUdpPort;
    }

    public class ChannelMode : CIE
    {
      public CEnumField<CTsdOffloaderMessage.ChannelMode.EMode> Mode;

      /// <summary>
      /// Implicit values: MODE_STUN is 0, MODE_DTLS is 1 and MODE_IDLE is 2.
      /// </summary>
      public enum EMode
      {
        MODE_STUN,
        MODE_DTLS,
        MODE_IDLE
      }
    }

    public class StunCanditate : CIE
    {
      public CIPv64AddressField IpAddress;
      public CIntField UdpPort;
      public CUIntField Priority;
    }

    public class UtcTime : CIE
    {
      public CDateTimeField dtUtcTime;
    }

    /// <summary>
    /// Every counter is an unsigned 64-bit field. The Drop fields group discarded traffic by cause,
    /// and the Stun and Dtls fields count input, output and errors for each protocol.
    /// </summary>
    public class PortStatistics : CIE
    {
      public CUInt64Field m_uiDropType;
      public CUInt64Field m_uiDropProtocol;
      public CUInt64Field m_uiDropIndex;
      public CUInt64Field m_uiDropSIze;
      public CUInt64Field m_uiDropArpUnknown;
      public CUInt64Field m_uiDropDstUnknown;
      public CUInt64Field m_uiDropDiagnostics;
      public CUInt64Field m_uiDropLayer2;
      public CUInt64Field m_uiDropLayer3;
      public CUInt64Field m_uiDropLayer4;
      public CUInt64Field m_uiStunInput;
      public CUInt64Field m_uiStunOutput;
      public CUInt64Field m_uiStunError;
      public CUInt64Field m_uiDtlsInput;
      public CUInt64Field m_uiDtlsOutput;
      public CUInt64Field m_uiDtlsError;
    }

    /// <summary>
    /// These are 32-bit unsigned fields, so m_uiUptimeSeconds reaches at most 4,294,967,295
    /// seconds, about 136 years.
    /// </summary>
    public class Status : CIE
    {
      public CUIntField m_uiVersion;
      public CUIntField m_uiRelease;
      public CUIntField m_uiCallsActive;
      public CUIntField m_uiCallsTotal;
      public CUIntField m_uiUptimeSeconds;
      public CUIntField m_uiGgd;
    }

    public class EventStun : CIE
    {
      public CIPv64AddressField m_ipRemoteIp;
      public CIntField m_iRemoteUdpPort;
      public CBoolField m_bRemeoteAddressAquired;
      public CUIntField m_uiPriority;
    }

    public class EventDtls : CIE
    {
      /// <summary>
      /// Key and salt are kept as separate byte fields for each direction, egress and ingress.
      /// </summary>
      public CEnumField<EventDtls.EProfile> m_eProfile;
      public CBinaryField m_binEgressMasterKey;
      public CBinaryField m_binEgressMasterSalt;
      public CBinaryField m_binIngressMasterKey;
      public CBinaryField m_binIngressMasterSalt;

      /// <summary>
      /// Values are explicit and have gaps, with 3 and 4 unused, so they cannot serve as indexes
      /// into a table.
      /// </summary>
      public enum EProfile
      {
        PROF_AES128_CM_HMAC_SHA1_80 = 0x0001,
        PROF_AES128_CM_HMAC_SHA1_32 = 0x0002,
        PROF_NULL_HMAC_SHA1_80 = 0x0005,
        PROF_NULL_HMAC_SHA1_32 = 0x0006
      }
    }

    public class LogMessage : CIE
    {
      public CStringField String;
      public CEnumField<LogMessage.ELogPriority> Priority;
      public CIntField Identifier;

      /// <summary>
      /// Numbered from Error 0 through Warning 1 to Info 2.
      /// </summary>
      public enum ELogPriority
      {
        Error = 0,
        Warning = 1,
        Info = 2
      }
    }
  }
}
