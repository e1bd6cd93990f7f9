/*
 * Lays out the relay message as a type element (Start, Message or End), a relay element with
 * portal name and reference, a binary payload and a result, each allocated on construction so
 * every message carries all four.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
    /// <summary>
    /// Internet Relay Server: Message Interface
    /// </summary>
    public class InternetRelayServerMessage : CMessage
    {
        #region Consts
        public enum EMessageType
        {
            /// <summary>
            /// Start is 0 and is also the value passed to eMessageType below as its starting value.
            /// </summary>
            Start = 0,
            Message = 1,
            End = 2
        }

        public class MessageType : CIE
        {
            public CEnumField<EMessageType> eMessageType = new CEnumField<EMessageType>("InternetRelayMessageType", 
                 EMessageType.Start, false);
        }
        #endregion

        #region declarations
        public MessageType ieMessageType = new MessageType();
        public Relay ieRelay = new Relay();
        public PayLoad iePayLoad = new PayLoad();

        public Result ieResult = new Result();
        #endregion

        #region MsgElement (Relay) - CIE

        public class Relay : CIE
        {
            public CStringField PortalName = new CStringField("PortalName", true);
            public CStringField Reference = new CStringField("Reference", true);
        }

        #endregion

        #region MsgElement (PayLoad) - CIE

        public class PayLoad : CIE
        {
            /// <summary>
            /// The payload is a binary field, while every other data field in this message is a
            /// string or bool.
            /// </summary>
            public CBinaryField Message = new CBinaryField("Message", true);
        }

        #endregion

        #region MsgElement (Result) - CIE
        public class Result : CIE
        {
            public CBoolField Success = new CBoolField("Success", true);
            public CStringField Description = new CStringField("Description", 1024);
        }

        #endregion
    }
}
