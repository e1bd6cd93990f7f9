/*
 * Carries a message type whose values name relay targets, a success flag with a description, and
 * an opaque binary payload; Instance returns one shared object made by the static initializer.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
    public partial class ConnectionServerMessage : CMessage
    {
        #region MessageType
        public partial class MessageType : CIE
        {
            /// <summary>
            /// Every value is explicit, 0 through 6; the last three carry an mt prefix but continue
            /// the sequence, so mtRelayToClientSettingsServer is 5.
            /// </summary>
            public enum EMessageType
            {
                Unknown = 0x00,
                RelayToUserServer = 0x01,
                RelayToLocalAccessServer = 0x02,
                Test = 0x03,
                mtRelayToResearchServer = 4,
                mtRelayToClientSettingsServer = 5,
                mtRelayToErrorServer = 6
            }

            public CEnumField<EMessageType> m_eMessageType = new CEnumField<EMessageType>();
        }
        #endregion

        #region Result
        public partial class Result : CIE
        {
            public CBoolField m_bSuccess = new CBoolField();
            public CStringField m_sDescription = new CStringField();
        }
        #endregion

        #region Payload
        public partial class Payload : CIE
        {
            /// <summary>
            /// Raw bytes; nothing in this class says which message they hold.
            /// </summary>
            public CBinaryField Data = new CBinaryField();
        }
        #endregion

        public MessageType ieMessageType = new MessageType();
        public Result ieResult = new Result();
        public Payload iePayload = new Payload();

        private static ConnectionServerMessage _instance = new ConnectionServerMessage();
        public static ConnectionServerMessage Instance
        {
            get { return _instance; }
        }
    }
}
