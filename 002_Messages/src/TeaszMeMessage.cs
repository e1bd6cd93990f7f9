/*
 * Declares the fields of a second CMessage class that carries requests and results for user
 * accounts: sign-up, sign-in and password reset, user search, contacts and blocking, sending,
 * fetching and removing teaszers, notification subscriptions, and bug or abuse reports. Like the
 * other message class, it holds only public fields and nested element classes. EMessageType names
 * the operation, and Result carries a success flag, text and error codes. List data use CIEArray
 * for elements and CFieldArray for Result's error codes.
 */
using System;
using Cynotor.Ng.Messaging;

namespace Messages
{
  public class TeaszMeMessage : CMessage
  {
    public TeaszMeMessage.MessageType ieMessageType;
    public TeaszMeMessage.Result ieResult;
    public TeaszMeMessage.ChunkSize ieChunkSize;
    public CIEArray<TeaszMeMessage.ContactId> ieContactIds;
    public CIEArray<TeaszMeMessage.EmailAddress> ieEmailAddresses;
    public TeaszMeMessage.BirthDate ieBirthDate;
    public TeaszMeMessage.Username ieUsername;
    public TeaszMeMessage.Password iePassword;
    public TeaszMeMessage.UserId ieUserId;
    public TeaszMeMessage.ExactMatch ieExactMatch;
    public TeaszMeMessage.TotalSuggestions ieTotalSuggestions;
    public CIEArray<TeaszMeMessage.User> ieUsers;
    public TeaszMeMessage.Guid ieGuid;
    public TeaszMeMessage.AuthToken ieAuthToken;
    public CIEArray<TeaszMeMessage.ContactDescription> ieContactDescriptions;
    public CIEArray<TeaszMeMessage.BlockDescription> ieBlockedDescriptions;
    public TeaszMeMessage.TeaszerId ieTeaszerId;
    public CIEArray<TeaszMeMessage.TeaszerDescription> ieTeaszerDescriptions;
    public TeaszMeMessage.TeaszerContent ieTeaszerContent;
    public TeaszMeMessage.PushToken iePushToken;
    public TeaszMeMessage.Filter ieFilter;
    public TeaszMeMessage.BugReport ieBugReport;
    public TeaszMeMessage.AbuseReport ieAbuseReport;

    public class MessageType : CIE
    {
      public CEnumField<MessageType.EMessageType> eMessageType;

      /// <summary>
      /// Values run from 0 to 21 with no gaps. Unlike the other message class, there are no
      /// separate response kinds here.
      /// </summary>
      public enum EMessageType
      {
        CheckRegisterPrerequisites = 0,
        SignUp = 1,
        SignIn = 2,
        SignOut = 3,
        FindUsersByName = 4,
        ForgotPassword = 5,
        ResetPassword = 6,
        AddContact = 7,
        RemoveContact = 8,
        GetPendingTeaszers = 9,
        GetTeaszer = 10,
        SendTeaszer = 11,
        GetContacts = 12,
        NextChunkPlease = 13,
        BlockContact = 14,
        UnblockContact = 15,
        SubscribeNotifications = 16,
        UnsubscribeNotifications = 17,
        ClaimTeaszer = 18,
        BugReport = 19,
        AbuseReport = 20,
        RemoveTeaszer = 21,
      }
    }

    public class Result : CIE
    {
      public CBoolField Success;
      public CStringField Description;
      /// <summary>
      /// Errors is a list, so a single Result can report several problems at once, for example
      /// errorPasswordTooWeak (3) together with errorUserNameTooShort (7).
      /// </summary>
      public CFieldArray<CEnumField<TeaszMeMessage.Result.EError>> Errors;

      /// <summary>
      /// Numbering starts at 1, so 0 is not a member of EError.
      /// </summary>
      public enum EError
      {
        errorEmailAddressInvalidFormat = 1,
        errorEmailAddressAlreadyKnown = 2,
        errorPasswordTooWeak = 3,
        errorBirthDateTooYoung = 4,
        errorUserNameInvalidFormat = 5,
        errorUserNameAlreadyKnown = 6,
        errorUserNameTooShort = 7,
        errorUserNotFound = 8,
        errorValidGuidNotFound = 9,
        errorPasswordOrUserIdentifierInvalid = 10,
        errorAuthorisationFailed = 11,
        errorTeaszerNotFound = 12,
        errorTeaszerUnaddressable = 13,
        errorInvalidGuidFormat = 14,
        errorTeaszerDataCorrupt = 15,
        errorThrottled = 16,
      }
    }

    public class PushToken : CIE
    {
      /// <summary>
      /// The platform comes from an enum defined elsewhere in the Cynotor namespace and is paired
      /// with the token text.
      /// </summary>
      public CEnumField<Cynotor.Enums.EPlatform> Platform;
      public CStringField Token;
    }

    public class EmailAddress : CIE
    {
      public CStringField Email;
    }

    public class BirthDate : CIE
    {
      /// <summary>
      /// Uses a date field, whereas TeaszerDescription.SentTimeUtc uses a date-time field.
      /// </summary>
      public CDateField Date;
    }

    public class Username : CIE
    {
      public CStringField Name;
    }

    public class Password : CIE
    {
      public CStringField pw;
    }

    public class UserId : CIE
    {
      /// <summary>
      /// Identifiers in this class are signed 64-bit fields, and the same holds for User,
      /// AuthToken, ContactId and TeaszerId.
      /// </summary>
      public CInt64Field Id;
    }

    public class ExactMatch : CIE
    {
      public CBoolField Exact;
    }


    public class TotalSuggestions : CIE
    {
      public CIntField Total;
    }

    public class User : CIE
    {
      public CInt64Field UserId;
      public CStringField UserName;
    }

    public class Guid : CIE
    {
      /// <summary>
      /// The identifier is held as plain text, not as System.Guid, so its format is not checked by
      /// this type; errorInvalidGuidFormat exists for malformed text.
      /// </summary>
      public CStringField uid;
    }

    public class PasswordHash : CIE
    {
      public CStringField Hash;
    }

    public class AuthToken : CIE
    {
      public CInt64Field Id;
    }

    public class ContactId : CIE
    {
      public CInt64Field Id;
    }

    public class ContactDescription : CIE
    {
      public CInt64Field Id;
      public CStringField UserName;
    }

    public class BlockDescription : CIE
    {
      public CInt64Field Id;
      public CStringField UserName;
    }

    public class TeaszerId : CIE
    {
      public CInt64Field Id;
    }

    /// <summary>
    /// Identifies one teaszer together with its sender's id and name and the time it was sent, in
    /// UTC.
    /// </summary>
    public class TeaszerDescription : CIE
    {
      public CInt64Field Id;
      public CInt64Field FromId;
      public CStringField FromUserName;
      public CDateTimeField SentTimeUtc;
    }

    public class TeaszerContent : CIE
    {
      /// <summary>
      /// Raw bytes, with no length or type information carried next to them.
      /// </summary>
      public CBinaryField content;
    }

    public class ChunkSize : CIE
    {
      public CIntField KiloBytes;
    }

    public class Attachment : CIE
    {
      public CEnumField<Attachment.EType> Type;
      public CUIntField Size;
      
      /// <summary>
      /// Implicit values run from PNG = 0 to MPEG2 = 6, so a member inserted in the middle
      /// renumbers every member after it.
      /// </summary>
      public enum EType
      {
        PNG,
        BITMAP,
        JPEG,
        V3GPP,
        V3GPP2,
        MPEG,
        MPEG2,
      }
    }

    public class KeyValue : CIE
    {
      public CStringField Key;
      public CStringField Value;
    }

    /// <summary>
    /// Combines a list of attachment types and sizes with a list of free-form key/value pairs.
    /// </summary>
    public class Filter : CIE
    {
      public CIEArray<TeaszMeMessage.Attachment> Attachments;
      public CIEArray<TeaszMeMessage.KeyValue> Details;
    }

    public class BugReport : CIE
    {
      public CEnumField<BugReport.BugType> Type;
      public CStringField Email;
      public CStringField Username;
      public CStringField DeviceType;
      public CStringField DetailedDescription;

      /// <summary>
      /// Implicitly numbered from 0, with Other last at 7, so a member added before Other moves its
      /// number.
      /// </summary>
      public enum BugType
      {
        IssuesWithFilters,
        TeaszersFailedToSend,
        IssuesWithTeaszerPlayback,
        SignUpIssues,
        SignInIssues,
        IssuesWithContactList,
        FeatureRequest,
        Other,
      }
    }

    public class AbuseReport : CIE
    {
      public CEnumField<AbuseReport.AbuseType> Type;
      public CStringField Email;
      public CStringField Username;
      public CStringField ReportedUsername;
      /// <summary>
      /// The time is free text, not a date field, so any format passes through unchanged.
      /// </summary>
      public CStringField TimeIndication;
      public CStringField DetailedDescription;

      /// <summary>
      /// Implicit values from ObjectionableContent = 0 to Other = 4.
      /// </summary>
      public enum AbuseType
      {
        ObjectionableContent,
        Abuse,
        Spam,
        SafetyIssue,
        Other,
      }
    }
  }
}
