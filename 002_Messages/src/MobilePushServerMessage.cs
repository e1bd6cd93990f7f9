using Cynotor.Ng.Messaging;
using static Cynotor.Enums;

namespace Messages
{
    /// <summary>
    /// Unlike MobilePushMessage, the IEs here are public fields rather than properties.
    /// </summary>
    public class MobilePushServerMessage:CMessage
    {
        public MobilePushServerMessage.MessageType MessageTypeIE;

        public MobilePushServerMessage.DisplayName DisplayNameIE;

        public MobilePushServerMessage.Platform PlatformIE;

        public MobilePushServerMessage.PushToken PushTokenIE;

        public MobilePushServerMessage.PhoneNumber PhoneNumberIE;

        public MobilePushServerMessage.SelderoProductNumber SelderoProductNumberIE;

        public MobilePushServerMessage.ApplicationVersion ApplicationVersionIE;

        public MobilePushServerMessage.PushTokenIsInvalid iePushTokenIsInvalid;

        public MobilePushServerMessage.Result ResultIE;

        public MobilePushServerMessage.PushMessage PushMessageIE;

        public MobilePushServerMessage.PushTitle PushTitleIE;

        public MobilePushServerMessage.ApplicationData ApplicationDataIE;

        /// <summary>
        /// Each device id carries its own platform, so one message can target devices on different
        /// platforms.
        /// </summary>
        public CIEArray<MobilePushServerMessage.DeviceId> DeviceIds;

        public MobilePushServerMessage.ProductId ProductIdIE;

        public MobilePushServerMessage.Android AndroidIE;

        public MobilePushServerMessage.Apple AppleIE;

        /// <summary>
        /// The field name differs from its type name WindowsPhone.
        /// </summary>
        public MobilePushServerMessage.WindowsPhone WindowPhoneIE;

        public MobilePushServerMessage.MessageSound MessageSoundIE;

        /// <summary>
        /// One shared instance for every caller of Instance; any field set on it is seen by all of
        /// them.
        /// </summary>
        private static readonly MobilePushServerMessage _instance = new MobilePushServerMessage();

        /// <summary>
        /// Values 0 to 3 are implicit and mtMultiRecipientPush is pinned to 6, so 4 and 5 are
        /// unused; adding a member before mtGenericPush would shift the implicit values.
        /// </summary>
        public enum EMessageType
        {
            /// <summary>
			/// P2P Apn push - a push sent to one particular ( so not iPhone specific in it )
			/// </summary>
            mtP2PPush,

            /// <summary>
			/// Used for friend registered event
			/// </summary>
            mtFriendRegisteredPush,

            /// <summary>
			/// Chat
			/// </summary>
            mtChatPush,

            /// <summary>
			/// A generic Push that can be anything it likes. Its platform depended json that will be forwarded
			/// </summary>
            mtGenericPush,

            /// <summary>
			/// A multi push. Can have multiple recipients ( can be used for multicast messages to registered users. ).
			/// Support for multi recipients is dependant on the platforms supported for Push message by this message ( see platforms member variable )
			/// In general if we support a platform we will do notifications through gcm
			/// </summary>
            mtMultiRecipientPush = 6
        }
        public class MessageType:CIE
        {
            public CEnumField<MobilePushServerMessage.EMessageType> eMessageType;
        }
        public class DisplayName:CIE
        {
            public CStringField sDisplayName;
        }
        public class Platform:CIE
        {
            public CEnumField<EPlatform> ePlatform;
        }
        public class PushToken:CIE
        {
            public CStringField sToken;
        }
        public class PhoneNumber:CIE
        {
            public CStringField sPhoneNumber;
        }
        public class SelderoProductNumber:CIE
        {
            public CIntField iSelderoProductNumber;
        }
        /// <summary>
        /// Three integer parts, for example major 2, minor 1, build 305 for version 2.1.305.
        /// </summary>
        public class ApplicationVersion:CIE
        {
            public CIntField iMajor;

            public CIntField iMinor;

            public CIntField iBuild;
        }
        /// <summary>
        /// Has no fields; only whether it is present carries meaning.
        /// </summary>
        public class PushTokenIsInvalid:CIE
        {
        }
        public class Result:CIE
        {
            public CBoolField bResult;
            public CStringField sResult;
        }

        /// <summary>
		/// This is the Human Readable message that the recipient will see
		/// </summary>
        public class PushMessage:CIE
        {
            public CStringField sPushMessage;
        }

        /// <summary>
		/// This is the title of the notification that will be shown to the user. only supported on android
		/// </summary>
        public class PushTitle:CIE
        {
            public CStringField sPushTitle;
        }

        public class ApplicationData:CIE
        {
            public CStringField sApiKey;

            public CStringField sApplicationName;

            public CStringField sApplicationDescription;

            public CUIntField uiId;

            public CDateTimeField utcDate;
        }

        public class DeviceId:CIE
        {
            public CEnumField<EPlatform> ePlatform;

            public CStringField sDeviceId;
        }

        public class ProductId:CIE
        {
            public CStringField sProductId;
        }
        public class Android:CIE
        {
            public CStringField sPayLoad;
        }
        /// <summary>
        /// Apple alert, badge, sound, category and a metadata tree, each as its own IE so they can
        /// be left out independently.
        /// </summary>
        public class Apple:CIE
        {
            public class Alert:CIE
            {
                public CStringField body;
            }
            public class Badge:CIE
            {
                public CIntField number;
            }
            public class Sound:CIE
            {
                public CStringField filename;
            }
            public class MetaData:CIE
            {
                public CStringField key;

                public CStringField value;

                public CIEArray<MobilePushServerMessage.Apple.MetaData> children;
            }
            public class Category:CIE
            {
                public CStringField category;
            }
            public MobilePushServerMessage.Apple.Alert AlertIE;

            public MobilePushServerMessage.Apple.Badge BadgeIE;

            public MobilePushServerMessage.Apple.Sound SoundIE;

            public CIEArray<MobilePushServerMessage.Apple.MetaData> MetaDataIE;

            public MobilePushServerMessage.Apple.Category CategoryIE;
        }
        /// <summary>
        /// Holds one IE per Windows Phone tile, toast or raw push template, next to the shared id,
        /// callback and count fields.
        /// </summary>
        public class WindowsPhone:CIE
        {
            public class CycleTile:CIE
            {
                public CStringField CycleImage1;

                public CStringField CycleImage2;

                public CStringField CycleImage3;

                public CStringField CycleImage4;

                public CStringField CycleImage5;

                public CStringField CycleImage6;

                public CStringField CycleImage7;

                public CStringField CycleImage8;

                public CStringField CycleImage9;

                public CStringField Title;
            }
            public class FlipTile:CIE
            {
                public CStringField BackBackgroundImage;

                public CStringField BackContent;

                public CStringField BackgroundImage;

                public CStringField BackTitle;

                public CStringField SmallBackgroundImage;

                public CStringField Title;

                public CStringField WideBackBackgroundImage;

                public CStringField WideBackContent;

                public CStringField WideBackgroundImage;
            }
            public class IconicTile:CIE
            {
                public CStringField BackgroundColor;

                public CStringField IconImage;

                public CStringField SmallIconImage;

                public CStringField Title;

                public CStringField WideContent1;

                public CStringField WideContent2;

                public CStringField WideContent3;
            }
            public class RawPush:CIE
            {
                public CStringField rawString;
            }
            public class Tile:CIE
            {
                public CStringField BackBackgroundImage;

                public CStringField BackContent;

                public CStringField BackgroundImage;

                public CStringField BackTitle;

                public CStringField TileId;

                public CStringField Title;
            }
            public class Toast:CIE
            {
                public class KeyValuePairs:CIE
                {
                    public CStringField key;

                    public CStringField value;
                }
                public CStringField Title;

                public CStringField Body;

                public CStringField NavigatePath;

                public CIEArray<MobilePushServerMessage.WindowsPhone.Toast.KeyValuePairs> ieKeyValuePairs;
            }

            /// <summary>
			/// If one push message is send with the same value set, any previous pushes with
			/// the same value set cannot be received anymore. It will be warped into de message,
			/// see specifications below.
			/// </summary>
            public CStringField MessageIdGUID;

            /// <summary>
			/// The URI to which informational messages should be sent, see information below, specifications may
			/// changed when it goes forever
			/// </summary>
            public CStringField CallbackUri;

            /// <summary>
			/// The number to show on counter in tile
			/// </summary>
            public CIntField Count;

            public MobilePushServerMessage.WindowsPhone.CycleTile CycleTileIE;

            public MobilePushServerMessage.WindowsPhone.FlipTile FlipTileIE;

            /// <summary>
			/// The new tile template introduced by Windows Phone 8.1
			/// </summary>
            public MobilePushServerMessage.WindowsPhone.IconicTile IconicTileIE;

            public MobilePushServerMessage.WindowsPhone.RawPush RawPushIE;

            public MobilePushServerMessage.WindowsPhone.Tile TileIE;

            public MobilePushServerMessage.WindowsPhone.Toast ToastIE;
        }
        public class MessageSound:CIE
        {
            public CStringField Sound;
        }
        public static MobilePushServerMessage Instance
        {
            get
            {
                return _instance;
            }
        }
        /// <summary>
        /// Encode runs first so the buffer reflects the current field values; the copy is built by
        /// decoding that buffer into a new message, not by copying fields.
        /// </summary>
        public MobilePushServerMessage Clone()
        {
            Encode();
            MobilePushServerMessage newMessage = new MobilePushServerMessage();

            newMessage.Decode(this.EncodedBuffer, this.EncodedBufferSize);

            return newMessage;
        }
        /// <summary>
        /// Only Apple metadata is checked, and only when the Apple IE is present.
        /// </summary>
        public override void PreEncode()
        {
            if(AppleIE.Present)
            {
                foreach(Apple.MetaData metaData in AppleIE.MetaDataIE)
                {
                    CheckMetaDataConsistency(metaData);
                }
            }
        }
        /// <summary>
        /// Walks the metadata tree recursively; a node whose children is null counts as a leaf and
        /// ends the walk there.
        /// </summary>
        void CheckMetaDataConsistency(MobilePushServerMessage.Apple.MetaData current)
        {
            if(current.children != null)
            {
                // A node that has at least one child must not also carry a non-empty value.
                if(current.children.Count > 0
                    && !string.IsNullOrEmpty(current.value.Value))
                {
                    // A violation is only reported by mail; nothing is thrown, so encoding goes on
                    // with the inconsistent node.
                    cynotor.ng.guard.SendMailToProgrammer("Key:{0} - You cannot give a MetaData IE a value when it also contains children", current.key.Value);
                }
                foreach(MobilePushServerMessage.Apple.MetaData child in current.children)
                {
                    CheckMetaDataConsistency(child);
                }
            }
        }
    }
}
