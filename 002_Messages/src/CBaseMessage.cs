/*
 * Defines a device-status message: one type element names a request, its response, an event, a log
 * entry, an application payload or a time setting. The other elements hold the readings that kind
 * of message carries, from main board data, fans, temperatures and voltages to SFP, ports,
 * performance figures and an XML configuration string. Requests and their Rsp counterparts are
 * members of the same enum, so both directions use this one class. Piggyback and port information
 * are arrays, since one message can report several boards or ports; the other elements occur once.
 */
namespace Messages
{
    using System;

    using Cynotor.Ng.Messaging;

    public class CBaseMessage : CMessage
    {
        public class MessageType : CIE
        {
            /// <summary>
            /// Members are implicitly numbered from 0, so GetInfoVoltage..GetInfoPiggybackRsp take
            /// 0..11, EventInfoVoltage..AppMessage take 12..16, the explicit values take 17..22 and
            /// SetUtcTime is 23.
            /// </summary>
            public enum EMessageType
            {
                GetInfoVoltage,
                GetInfoVoltageRsp,
                GetInfoTemperature,
                GetInfoTemperatureRsp,
                GetInfoFan,
                GetInfoFanRsp,
                GetInfoSfp,
                GetInfoSfpRsp,
                GetInfoMain,
                GetInfoMainRsp,
                GetInfoPiggyback,
                GetInfoPiggybackRsp,

                /// <summary>
                /// Each request keeps its response at the next value, for example GetInfoPort 17
                /// and GetInfoPortRsp 18.
                /// </summary>
                GetInfoPort = 17,
                GetInfoPortRsp = 18,

                GetInfoPerformance = 19,
                GetInfoPerformanceRsp = 20,

                GetInfoXmlConfig = 21,
                GetInfoXmlConfigRsp = 22,

                /// <summary>
                /// Setting this member to 12 restarts implicit numbering there, so the members
                /// after it get 13 to 16 regardless of where they stand in the source. A member
                /// added between AppMessage and SetUtcTime would take 17, the same value as
                /// GetInfoPort.
                /// </summary>
                EventInfoVoltage = 12,
                EventInfoTemperature,
                EventInfoFan,
                Log,
                AppMessage,
                SetUtcTime = 23,
            }

            public CEnumField<EMessageType> eMessageType = new CEnumField<EMessageType>();
        }

        public class LogMessage : CIE
        {
            /// <summary>
            /// Implicit values run Error 0, Warning 1, Info 2, and inserting a member would shift
            /// the later ones.
            /// </summary>
            public enum ELogPriority
            {
                Error,
                Warning,
                Info,
            }

            public CStringField String = new CStringField();
            public CEnumField<ELogPriority> Priority = new CEnumField<ELogPriority>();
            public CIntField Identifier = new CIntField();
        }

        public class InfoMain : CIE
        {
            public CStringField SerialString = new CStringField();
            public CUInt64Field CpuClock = new CUInt64Field();
            public CUInt64Field DramClock = new CUInt64Field();
            public CUInt64Field DramSize = new CUInt64Field();
            /// <summary>
            /// The base is held in a 64-bit unsigned field, which is wide enough for a 48-bit MAC
            /// address value.
            /// </summary>
            public CUInt64Field MacAddressBase = new CUInt64Field();
            public CIntField MacAddressCount = new CIntField();
            public CIntField FpgaVersion = new CIntField();
        }

        public class InfoFan : CIE
        {
            public CIntField Fan0Control = new CIntField();
            public CIntField Fan0Speed = new CIntField();
            public CIntField Fan1Control = new CIntField();
            public CIntField Fan1Speed = new CIntField();
            public CIntField FanProcessorSpeed = new CIntField();
        }

        public class InfoTemperature : CIE
        {
            public CIntField Core = new CIntField();
            public CIntField CoreAmbient = new CIntField();
            public CIntField AirIn = new CIntField();
            public CIntField AirOut = new CIntField();
        }

        public class InfoVoltage : CIE
        {
            /// <summary>
            /// Voltages, like the temperatures and fan values above, are carried as plain integers.
            /// The field types set no unit or scale, so sender and receiver must agree on one.
            /// </summary>
            public CIntField Main12VoltPs1 = new CIntField();
            public CIntField Main3300mVolt = new CIntField();
            public CIntField Core = new CIntField();
            public CIntField CoreRgmii0 = new CIntField();
            public CIntField CoreRgmii1 = new CIntField();
            public CIntField Dimm = new CIntField();
            public CIntField DimmTermination = new CIntField();
            public CIntField Switch2500mVolt = new CIntField();
            public CIntField Switch1800mVolt = new CIntField();
            public CIntField Phy1200mVolt = new CIntField();
            public CIntField Main12VoltPs2 = new CIntField();
        }

        public class InfoSfp : CIE
        {
            public CBoolField SfpPresent = new CBoolField();
            public CStringField PartNumber = new CStringField();
            public CStringField UniqueId = new CStringField();
        }

        public class InfoPiggyback : CIE
        {
            public CIntField BoardType = new CIntField();
            public CIntField BoardVersion = new CIntField();
            public CIntField CpldVersion = new CIntField();
        }

        public class InfoPerformance : CIE
        {
            /// <summary>
            /// CoreLoad and FreePool are arrays of fields, so their length is chosen by the sender
            /// and may vary from one message to the next.
            /// </summary>
            public CFieldArray<CIntField> CoreLoad = new CFieldArray<CIntField>();
            public CFieldArray<CUIntField> FreePool = new CFieldArray<CUIntField>();
            public CUInt64Field UptimeSeconds = new CUInt64Field();
        }
        
        public class InfoPort : CIE
        {
            public enum EDuplex
            {
                Half,
                Full,
            }

            public enum ELink
            {
                Down,
                Up,
            }

            /// <summary>
            /// Values are implicit: Gbe0 to Gbe3 take 0 to 3, the plain Gbe 4, Sfp 5, and Int0 and
            /// Int1 take 6 and 7. Inserting a member shifts every later one.
            /// </summary>
            public enum EPortType
            {
                Gbe0,
                Gbe1,
                Gbe2,
                Gbe3,
                Gbe,
                Sfp,
                Int0,
                Int1,
            }

            public enum ESpeed
            {
                /// <summary>
                /// Speed members are the implicit values 0, 1 and 2, not the rates in their names,
                /// so a stored value has to be mapped before it can be used as a rate.
                /// </summary>
                Speed10,
                Speed100,
                Speed1000
            }

            public CEnumField<ESpeed> Speed = new CEnumField<ESpeed>();
            public CEnumField<EDuplex> Duplex = new CEnumField<EDuplex>();
            public CEnumField<ELink> Link = new CEnumField<ELink>();
            public CEnumField<EPortType> Port = new CEnumField<EPortType>();
        }

        public class AppMessage : CIE
        {
            /// <summary>
            /// Holds raw bytes with no structure defined here; it matches by name the AppMessage
            /// type, value 16.
            /// </summary>
            public CBinaryField m_binAppMessage = new CBinaryField();
        }

        public class UtcTime : CIE
        {
            public CDateTimeField dtUtcTime = new CDateTimeField();
        }

        public class XmlConfig : CIE
        {
            public CStringField sXmlConfig = new CStringField();
        }

        public MessageType m_cMessageType = new MessageType();
        public InfoMain m_cInfoMain = new InfoMain();
        public InfoFan m_cInfoFan = new InfoFan();
        public InfoTemperature m_cInfoTemperature = new InfoTemperature();
        public InfoVoltage m_cInfoVoltage = new InfoVoltage();
        public LogMessage m_cLogMessage = new LogMessage();
        public AppMessage m_cAppMessage = new AppMessage();
        public InfoSfp m_cInfoSfp = new InfoSfp();
        public CIEArray<InfoPiggyback> m_acInfoPiggyback = new CIEArray<InfoPiggyback>();
        public CIEArray<InfoPort> m_acInfoPort = new CIEArray<InfoPort>();
        public InfoPerformance m_cInfoPerformance = new InfoPerformance();
        public UtcTime m_cUtcTime = new UtcTime();
        public XmlConfig m_cXmlConfig = new XmlConfig();
    }
}
