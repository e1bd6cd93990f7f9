/*
 * Defines a message pairing a device push token, its application identifier and platform with a
 * user name and logged-on flag. Unlike the other messages, its sections and fields are properties
 * rather than public fields.
 */
using static Cynotor.Enums;
using Cynotor.Ng.Messaging;

namespace Messages
{
    public class PushTokenMessage : CMessage
    {
        public PushToken iePushToken { get; set; }
        public class PushToken : CIE
        {
            public CStringField Token { get; set; }
            public CStringField ApplicationIdentifier { get; set; }
            /// <summary>
            /// EPlatform comes from Cynotor.Enums here, not
            /// ResearchServerMessage.AppInfo.EPlatform, which has the same name.
            /// </summary>
            public CEnumField<EPlatform> Platform { get; set; }
        };

        public Username ieUser { get; set; }
        
        public class Username : CIE
        {
            public CStringField Name { get; set; }
            public CBoolField LoggedOn { get; set; }
        };
    }
}
