/*
 * Defines a message whose content is a set of typed information elements: a message-type element
 * chooses among five operations, and the other elements carry the user name, balance or
 * free-minute snapshots, session age and charge settings those operations refer to. Every element
 * field is created together with the message, so a sender fills only the ones its type needs.
 */
namespace Messages
{
    using Cynotor.Ng.Messaging;

    public class BTAV2Message : CMessage
    {
        public class MessageType : CIE
        {
            public enum EMessageType
            {
                chargedSessionStart = 1,
                freeMinutesSessionStart = 2,
                userHasChargedSessionsQueryRequest = 3,
                userHasChargedSessionsQueryResponse = 4,
                chargedSessionChange = 5
            }

            public CEnumField<EMessageType> eMessageType = new CEnumField<EMessageType>();
        }

        public class ChargedSessionInfo : CIE
        {
            public CStringField UserName = new CStringField();
            public CDecimalField balanceSnapshot = new CDecimalField();
            public CIntField balanceSnapshotAge = new CIntField();
            public CDecimalField setupCharge = new CDecimalField();
            public CDecimalField chargePerMinute = new CDecimalField();
        }
        public class FreeMinutesSessionInfo : CIE
        {
            public CStringField UserName = new CStringField();
            public CIntField freeMinutesSnapshot = new CIntField();
            public CIntField freeMinutesSnapshotAge = new CIntField();
        }

        public class SessionAge : CIE
        {
            public CIntField sessionAge = new CIntField();
        }

        public class UserName : CIE
        {
            public CStringField userName = new CStringField();
        }
        /// <summary>
        /// Declares no fields of its own, so any meaning of this element comes from whether it is
        /// present.
        /// </summary>
        public class UserHasChargedSessions : CIE
        {
        }
        public class ChargedSessionChangeInfo : CIE
        {
            public CDecimalField setupCharge = new CDecimalField();
            public CDecimalField chargePerMinute = new CDecimalField();
        }

        public MessageType ieMessageType = new MessageType();
        /// <summary>
        /// ChargedSessionInfo and ChargedSessionChangeInfo are held in arrays, so several can
        /// travel in one message; every other element occurs at most once.
        /// </summary>
        public CIEArray<ChargedSessionInfo> ieChargedSessionInfo = new CIEArray<ChargedSessionInfo>();
        public FreeMinutesSessionInfo ieFreeMinutesSessionInfo = new FreeMinutesSessionInfo();
        public SessionAge ieSessionAge = new SessionAge();
        public UserName ieUserName = new UserName();
        public UserHasChargedSessions ieUserHasChargedSessions = new UserHasChargedSessions();
        public CIEArray<ChargedSessionChangeInfo> ieChargedSessionChangeInfo = new CIEArray<ChargedSessionChangeInfo>();

    }
}
