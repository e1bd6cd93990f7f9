using Cynotor.Ng.Messaging;

namespace Messages
{
    /// <summary>
    /// Groups a push request, its result, and a feedback-service request and its result as separate
    /// IEs on one message type, each exposed as a property.
    /// </summary>
    public class MobilePushMessage:CMessage
    {
        public MobilePushMessage.PushMessage iePushMessage { get; set; }

        public MobilePushMessage.Result ieResult { get; set; }

        public MobilePushMessage.FeedbackService ieFeedbackService { get; set; }

        public MobilePushMessage.FeedbackServiceResult ieFeedbackServiceResult { get; set; }

        public class PushMessage:CIE
        {
            /// <summary>
			/// One of the possible unique identifiers for an application on a device.
			/// </summary>
            public CStringField PushToken { get; set; }

            /// <summary>
			/// The general PayLoad that will be sent to the device.
			/// </summary>
            public CStringField Payload { get; set; }

            /// <summary>
			/// Apple depended payload for Apple devices with OS 5 supporting
			/// SMS over push.
			/// </summary>
            public MobilePushMessage.Apns Apns { get; set; }

            /// <summary>
			/// The gcm data without the platform name in it.
			/// </summary>
            public MobilePushMessage.Gcm Gcm { get; set; }

            /// <summary>
			/// The designated product to send the push message with.
			/// </summary>
            public CStringField Product { get; set; }

            /// <summary>
			/// The platform that sends the message.
			/// </summary>
            public CEnumField<Cynotor.Enums.EPlatform> Platform { get; set; }
        }
        /// <summary>
        /// Apple-specific part of a push; Alert gives plain text, while AlertBody carries the
        /// title, body and localization keys.
        /// </summary>
        public class Apns:CIE
        {
            /// <summary>
			/// The text that will appear in the PUSH notification
			/// </summary>
            public CStringField Alert { get; set; }

            /// <summary>
			/// Advanced apns alert body
			/// </summary>
            public MobilePushMessage.ApnsAlert AlertBody { get; set; }

            /// <summary>
			/// Filename of the sound that will play when receiving the
			/// PUSH notification.
			/// </summary>
            public CStringField Sound { get; set; }

            /// <summary>
			/// Number that will appear in badge.
			/// </summary>
            public CIntField Badge { get; set; }

            /// <summary>
            /// This is an integer here, but Gcm.ContentAvailable is a boolean, so values are not
            /// copied directly between the two platforms.
            /// </summary>
            public CIntField ContentAvailable { get; set; }

            /// <summary>
			/// If we now the identifier like upgade_is_ready then the push can also
			/// provide a user action implementation.
			/// </summary>
            public CStringField Category { get; set; }

            /// <summary>
			/// Extra meta data that a push could provide
			/// </summary>
            public CIEArray<MobilePushMessage.ApnsMetadata> Metadata { get; set; }

            /// <summary>
			/// Should we use the feed back service to see if the PUSH succeeded.
			/// </summary>
            public CBoolField FeedbackService { get; set; }
        }
        public class ApnsAlert:CIE
        {
            public CStringField Title { get; set; }

            public CStringField Body { get; set; }

            public CStringField TitleLocalizedKey { get; set; }

            public CFieldArray<CStringField> TitleLocalizedArgs { get; set; }

            public CStringField ActionLocalizedKey { get; set; }

            public CStringField LocalizedKey { get; set; }

            public CFieldArray<CStringField> LocalizedArgs { get; set; }

            public CStringField LaunchImage { get; set; }
        }
        /// <summary>
        /// A tree node: each entry may nest further ApnsMetadata through Children, to any depth.
        /// </summary>
        public class ApnsMetadata:CIE
        {
            public CStringField Key { get; set; }

            public CStringField Value { get; set; }

            public CIEArray<MobilePushMessage.ApnsMetadata> Children { get; set; }
        }
        public class FeedbackService:CIE
        {
            public CStringField Product { get; set; }
        }
        /// <summary>
        /// One feedback entry ties a push token to the product it was reported for, with a
        /// timestamp.
        /// </summary>
        public class FeedbackServiceResult:CIE
        {
            public CStringField Product { get; set; }

            public CStringField PushToken { get; set; }

            public CDateTimeField Timestamp { get; set; }
        }
        /// <summary>
        /// Data is a single string, while Notification is a structured IE; both can be set on one
        /// push.
        /// </summary>
        public class Gcm:CIE
        {
            public CStringField CollapseKey { get; set; }

            public CStringField Priority { get; set; }

            public CBoolField ContentAvailable { get; set; }

            public CBoolField DelayWhileIdle { get; set; }

            public CIntField TimeToLive { get; set; }

            public CStringField RestrictedPackageName { get; set; }

            public CBoolField DryRun { get; set; }

            public CStringField Data { get; set; }

            public MobilePushMessage.GcmPayload Notification { get; set; }
        }
        public class GcmPayload:CIE
        {
            public CStringField Title { get; set; }

            public CStringField Body { get; set; }

            public CStringField Icon { get; set; }

            public CStringField Sound { get; set; }

            /// <summary>
            /// Badge is a string here, while Apns.Badge is an integer.
            /// </summary>
            public CStringField Badge { get; set; }

            public CStringField Tag { get; set; }

            public CStringField Color { get; set; }

            public CStringField ClickAction { get; set; }

            public CStringField BodyLocalizedKey { get; set; }

            public CFieldArray<CStringField> BodyLocalizedArgs { get; set; }

            public CStringField TitleLocalizedKey { get; set; }

            public CFieldArray<CStringField> TitleLocalizedArgs { get; set; }
        }
        public class Result:CIE
        {
            public CBoolField Success { get; set; }

            public CStringField Description { get; set; }
        }
    }
}
