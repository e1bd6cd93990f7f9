/*
 * Defines a message for user login, registration, status and group operations: the type element
 * names the operation, a result element reports success with a text description, and two user
 * elements carry an identity with e-mail and encrypted password and a display name with an image.
 */
namespace Messages
{
    using Cynotor.Ng.Messaging;

    public class BeeWhereMessage : CMessage
    {
        public enum EMessageType
        {
            Login,
            Register,
            ChangeStatus,
            Grouping,
            MyGroups,
            AddGroup,
            ChangeGroup,

            /// <summary>
            /// The explicit 7 equals the value this member would get anyway, since Login through
            /// ChangeGroup take 0 to 6 implicitly.
            /// </summary>
            ChangeUser = 7,
        }

        public class MessageType : CIE
        {
            public CEnumField<EMessageType> eMessageType = new CEnumField<EMessageType>();
        }

        public class Result : CIE
        {
            public CBoolField Success = new CBoolField();
            public CStringField Description = new CStringField();
        }

        public class UserData : CIE
        {
            public CInt64Field UserID = new CInt64Field();
            public CStringField Email = new CStringField();
            public CEncryptedStringField Password = new CEncryptedStringField();
        }

        public class UserDetails : CIE
        {
            public CStringField DisplayName = new CStringField();
            public CBinaryField Image = new CBinaryField();
        }

        public MessageType ieMessageType = new MessageType();
        public Result ieResult = new Result();
        public UserData ieUserData = new UserData();
        public UserDetails ieUserDetails = new UserDetails();
    }
}
