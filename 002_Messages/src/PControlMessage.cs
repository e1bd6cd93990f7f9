/*
 * Defines a control message whose type field picks a test, a terminal server status query or a
 * session logoff. Other sections carry a success flag with description, details of one terminal
 * server session, and a session id for logoff.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
    public class PControlMessage : CMessage
    {
        
        public MessageType ieMessageType;
        
        public class MessageType : CIE
        {
            public CEnumField<EMessageType> eMessageType;
        
            /// <summary>
            /// Members start at 1, so an enum value of 0 matches no named type.
            /// </summary>
            public enum EMessageType
            {
                Test                               = 1,
                GetTerminalServerStatus            = 2,
                LogoffTerminalServerSession        = 3
            }
        }
        
        public Result ieResult;
        
        public class Result : CIE
        {
            public CBoolField Success;
            public CStringField Description;
        }

        public TSInfo ieTSInfo;

        public class TSInfo : CIE
        {
            public CUIntField SessionId;
            public CBoolField Remote; // true if this is a remote rdp session
            public CStringField Username;
            public CStringField ClientName;
            public CIpAddressField ClientAddress;
            public CStringField ClientAddressFamily;
        }

        public LogoffInfo ieLogoffInfo;

        public class LogoffInfo : CIE
        {
            public CUIntField SessionId;
        }
    }
}
