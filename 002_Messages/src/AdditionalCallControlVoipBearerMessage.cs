/*
 * Describes the media bearer of a call as a message built from nested CIE subclasses, each
 * grouping typed field objects for one concern: codec list, media address, RFC 2833 payload type,
 * T.38 fax, HTTPS proxy, keys, STUN and ICE data, DTLS, RTCP and SSRC. The message holds one
 * instance of each group in a public field. Repeating groups such as payload infos, ICE candidates
 * and extra media endpoints sit in CIEArray fields. The only logic is MediaAddress.EndPoint, which
 * turns the stored address and port into an IPEndPoint, and Instance hands out one object shared
 * by all callers.
 */
using System;
using System.Net;

using Cynotor.Ng.Messaging;
using Cynotor.Ng.Codecs;

namespace Messages
{
    public partial class AdditionalCallControlVoipBearerMessage : CMessage
    {
        /// <summary>
        /// Array field, so one message can list several codecs; each PayLoadInfo ties one codec to
        /// its payload type byte, frame size, data rate and sample rate.
        /// </summary>
        public CIEArray<PayLoadInfo> iePayLoadInfo = new CIEArray<PayLoadInfo>();
        public MediaAddress ieMediaAddress = new MediaAddress();
        public Rfc2833PayloadType ieRfc2833PayloadType = new Rfc2833PayloadType();
        public Rfc2833Disabled ieRfc2833Disabled = new Rfc2833Disabled();
        public T38 ieT38 = new T38();
        public UseHttpsConnection ieUseHttpsConnection = new UseHttpsConnection();
        public HttpsProxyAddress ieHttpsProxyAddress = new HttpsProxyAddress();
        public Encryption ieEncryption = new Encryption();
        public EncryptionV2 ieEncryptionV2 = new EncryptionV2();
        public StunInfo ieStunInfo = new StunInfo();
        public CIEArray<IceCandidate> ieIceCandidates = new CIEArray<IceCandidate>();
        public Dtls ieDtls = new Dtls();
        public Rtcp ieRtcp = new Rtcp();
        public RtpSsrc ieRtpSsrc = new RtpSsrc();

        /// <summary>
        /// Built once by the static initializer; Instance always returns this same object, so any
        /// field set through it is seen by every other caller of Instance.
        /// </summary>
        private static AdditionalCallControlVoipBearerMessage _instance = new AdditionalCallControlVoipBearerMessage();
        public static AdditionalCallControlVoipBearerMessage Instance
        {
            get { return _instance; }
        }

        #region PayLoadInfo
        public partial class PayLoadInfo : CIE
        {
            public CEnumField<ECodec> m_eCodec = new CEnumField<ECodec>();
            public CByteField m_btPayloadType = new CByteField();
            public CUIntField m_uiFrameSize = new CUIntField();
            public CIntField m_iDataRate = new CIntField();
            public CUIntField m_uiSampleRate = new CUIntField();
        }
        #endregion
        
        #region MediaAddress
        public partial class MediaAddress : CIE
        {
            [BackwardsCompatible]
            public CIPv64AddressField m_cIPAddress = new CIPv64AddressField();
            public CUIntField m_uiPort = new CUIntField();

            /// <summary>
            /// Repeats the outer address and port pair so that further endpoints can be listed in
            /// m_acMediaEndPoints.
            /// </summary>
            public class MediaEndPoint : CIE
            {
                [BackwardsCompatible]
                public CIPv64AddressField m_cIPAddress = new CIPv64AddressField();
                public CUIntField m_uiPort = new CUIntField();
            }

            public CIEArray<MediaEndPoint> m_acMediaEndPoints = new CIEArray<MediaEndPoint>();

            /// <summary>
            /// Builds a new IPEndPoint on every read from the outer address and port only, ignoring
            /// m_acMediaEndPoints. The port goes from uint to int through Convert.ToInt32, which
            /// throws OverflowException above int.MaxValue, and the IPEndPoint constructor then
            /// throws ArgumentOutOfRangeException above 65535: a stored 5004 gives port 5004, while
            /// a stored 70000 throws.
            /// </summary>
            public IPEndPoint EndPoint
            {
                get { return new IPEndPoint(m_cIPAddress.Value, Convert.ToInt32((uint)m_uiPort)); }
            }
        }
        #endregion

        #region Rfc2833PayloadType
        public partial class Rfc2833PayloadType : CIE
        {
            public CByteField m_btRfc2833PayloadType = new CByteField();
        }
        #endregion 
        
        #region Rfc2833Disabled
        public partial class Rfc2833Disabled : CIE 
        {
        }
        #endregion

        #region T.38
        public partial class T38 : CIE
        {     
            public CUIntField m_uiFaxMaxDatagram = new CUIntField();
            public CUIntField m_uiFaxSpeed = new CUIntField();
        }
        #endregion

        #region UseHttpsConnection
        public partial class UseHttpsConnection : CIE
        {
        }
        #endregion

        #region HttpsProxyAddress
        public partial class HttpsProxyAddress : CIE
        {
            [BackwardsCompatible]
            public CIPv64AddressField m_cIPAddress = new CIPv64AddressField();
            public CUIntField m_uiPort = new CUIntField();
        }
        #endregion

        #region Encryption
        public partial class Encryption : CIE 
        {
            /// <summary>
            /// Values are implicit: None 0, HMAC_SHA1_32 1, HMAC_SHA1_80 2; inserting a member
            /// anywhere but the end shifts every number after it.
            /// </summary>
            public enum EAuthenticationType
            {
                None = 0,
                HMAC_SHA1_32,
                HMAC_SHA1_80,
            }

            /// <summary>
            /// Keys are kept per direction here, one master key and salt for ingress and one for
            /// egress, whereas EncryptionV2 holds a single key and salt plus a cipher choice.
            /// </summary>
            public CEnumField<EAuthenticationType> m_eAuthenticationType = new CEnumField<EAuthenticationType>();
            public CBinaryField m_btIngressMasterKey = new CBinaryField();
            public CBinaryField m_btIngressMasterSalt = new CBinaryField();

            public CBinaryField m_btEgressMasterKey = new CBinaryField();
            public CBinaryField m_btEgressMasterSalt = new CBinaryField();
        }
        #endregion

        #region EncryptionV2
        public partial class EncryptionV2 : CIE
        {
            public enum EAuthentication
            {
                AUTH_NONE = 0,
                AUTH_HMAC_SHA1_32,
                AUTH_HMAC_SHA1_80,
            }

            /// <summary>
            /// Implicit numbering: CIPHER_NULL 0, CIPHER_AES_CM 1, CIPHER_AES_F8 2.
            /// </summary>
            public enum ECipher
            {
                CIPHER_NULL = 0,
                CIPHER_AES_CM,
                CIPHER_AES_F8,
            }

            public CEnumField<EAuthentication> m_eAuthentication = new CEnumField<EAuthentication>();
            public CEnumField<ECipher> m_eCipher = new CEnumField<ECipher>();
            public CBinaryField m_btMasterKey = new CBinaryField();
            public CBinaryField m_btMasterSalt = new CBinaryField();
        }
        #endregion

        #region StunInfo
        public partial class StunInfo : CIE
        {
            public CStringField m_sLocalUFrag = new CStringField();
            public CStringField m_sRemoteUFrag = new CStringField();
            public CStringField m_sLocalPassword = new CStringField();
            public CStringField m_sRemotePassword = new CStringField();
        }
        #endregion

        #region IceCandidate
        public partial class IceCandidate : CIE
        {
            /// <summary>
            /// Numbering starts at 1, so the enum's default value 0 is not a named member.
            /// </summary>
            public enum ECandidateType
            {
                RTP = 1,
                RTCP = 2
            }

            [BackwardsCompatible]
            public CIPv64AddressField m_cIPAddress = new CIPv64AddressField();
            public CUIntField m_uiPort = new CUIntField();
            public CUIntField m_uiPriority = new CUIntField();
            public CEnumField<ECandidateType> m_eCandidateType = new CEnumField<ECandidateType>();
        }
        #endregion

        #region Dtls
        public partial class Dtls : CIE
        {
            /// <summary>
            /// No explicit values, so eClient is 0 and therefore the enum default, and eServer is
            /// 1.
            /// </summary>
            public enum EMode
            {
                eClient,
                eServer
            }

            /// <summary>
            /// eNone is 0 and the rest follow in order, so eSHA256 is 3 and eMD2 is 7; reordering
            /// changes these numbers.
            /// </summary>
            public enum EHashFunction
            {
                eNone = 0,
                eSHA1,
                eSHA224,
                eSHA256,
                eSHA384,
                eSHA512,
                eMD5,
                eMD2
            }

            public CEnumField<EMode> m_eMode = new CEnumField<EMode>();
            public CEnumField<EHashFunction> m_eHashFunction = new CEnumField<EHashFunction>();
            public CBinaryField m_btFingerprint = new CBinaryField();
        }
        #endregion

        #region Rtcp
        public partial class Rtcp : CIE
        {
            public partial class EndPoint : CIE 
            {
                [BackwardsCompatible]
                public CIPv64AddressField m_cIpAddress = new CIPv64AddressField();
                public CUIntField m_uiPort = new CUIntField();
            }

            public CBoolField m_bEnabled = new CBoolField();
            /// <summary>
            /// This EndPoint is the nested Rtcp.EndPoint class, not the MediaAddress.EndPoint
            /// property, and its address field is spelled m_cIpAddress, unlike m_cIPAddress
            /// elsewhere.
            /// </summary>
            public EndPoint m_ieEndPoint = new EndPoint();
        }
        #endregion

        #region RtpSsrc
        public partial class RtpSsrc : CIE
        {
            public CUIntField m_uiSsrc = new CUIntField();
        }
        #endregion 
    }
}
