/*
 * Declares, as a CMessage subclass, the layout of messages exchanged with the management service.
 * Enums name the message kinds, insert or delete operations, the protocol version and the client
 * language, each with explicit numbers so reordering members does not shift their values. Nested
 * CIE classes group typed fields into elements, and the top-level members hold those elements
 * either singly or in CIEArray collections for repeated entries. The constructors shown leave
 * every field unassigned.
 */
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Configuration.Private
{
    public class ManagementServiceMessage : CMessage
    {
        #region Construtor

        public ManagementServiceMessage()
        {
        }
        #endregion

        #region Enums

        /// <summary>
        /// Numbers are explicit; the get, set and application-language requests sit at 100, 101 and
        /// 110, apart from the registration and status kinds.
        /// </summary>
        public enum EMessageType
        {
            eMT_REGISTER_FOR_CONFIGURATION = 0,
            eMT_CONFIGURATION = 2,
            eMT_INITIAL_CONFIGURATION_REQUEST = 3,
            eMT_INITIAL_CONFIGURATION_ANSWER = 4,
            eMT_STATUS = 5,
            eMT_FUNSTATUS = 6,
            eMT_REGISTER_FOR_STATUS = 7,
            eMT_UNREGISTER_FOR_STATUS = 8,
            eMT_GET_CONFIG = 100,
            eMT_SET_CONFIG = 101,
            eMT_GET_APPLICATION_LANGUAGE = 110
        }

        /// <summary>
        /// Tells whether a data element inserts or deletes the value named by its key and value
        /// name.
        /// </summary>
        public enum EOperation
        {
            eO_INSERT = 0,
            eO_DELETE = 1
        }

        /// <summary>
        /// Only one version value exists, 2, used by the eVersion field of MessageInfo.
        /// </summary>
        public enum EVersion
        {
            eV_VERSION = 2
        }
        /// <summary>
        /// Used by ApplicationInfo to identify the client implementation; C# is 1.
        /// </summary>
        public enum EApplicationLanguage
        {
            eCplusplus = 0,
            eCsharp = 1
        }
        #endregion

        #region Messages

        public class MessageType : CIE
        {
            #region Construtor

            public MessageType()
            {
            }
            #endregion

            public CEnumField<EMessageType> eMessageType;
        }

        /// <summary>
        /// One entry per key and value name; bUnregister marks removal instead of registration
        /// within the same element type.
        /// </summary>
        public class RegisterElement : CIE
        {
            #region Construtor

            public RegisterElement()
            {
            }
            #endregion
            public CStringField sKey;
            public CStringField sValueName;
            public CBoolField bUnregister;
        }

        /// <summary>
        /// Integer value change for one key and value name, with eOperation choosing insert or
        /// delete.
        /// </summary>
        public class IntDataElement : CIE
        {
            #region Construtor

            public IntDataElement()
            {
            }
            #endregion

            public CEnumField<EOperation> eOperation;
            public CStringField sKey;
            public CStringField sValueName;
            public CIntField iData;
        }

        /// <summary>
        /// String counterpart of IntDataElement, adding three flags for encryption, hiding the
        /// value from traces and data that is already encrypted.
        /// </summary>
        public class StringDataElement : CIE
        {
            #region Construtor

            public StringDataElement()
            {
            }
            #endregion

            public CEnumField<EOperation> eOperation;
            public CStringField sKey;
            public CStringField sValueName;
            public CStringField sData;
            public CBoolField bEncrypt;
            public CBoolField bHideFromTrace;
            public CBoolField bIsAlreadyEncrypted;
 
        }

        /// <summary>
        /// One-field key element; Initial, Key and KeyArrayElement have the same shape but fill
        /// different members below.
        /// </summary>
        public class KeyDataElement : CIE
        {
            #region Construtor

            public KeyDataElement()
            {
            }
            #endregion

            public CStringField sKey;
        }

        public class Initial : CIE
        {
            #region Construtor

            public Initial()
            {
            }
            #endregion

            public CStringField sKey;
        }

        /// <summary>
        /// Identifies the sending application by name, version and language.
        /// </summary>
        public class ApplicationInfo : CIE
        {
            #region Construtor

            public ApplicationInfo()
            {
            }
            #endregion

            public CStringField sApplicationName;
            public CStringField sApplicationVersion;
            public CEnumField<EApplicationLanguage> eApplicationLanguage;
        }

        public class MessageInfo : CIE
        {
            #region Construtor

            public MessageInfo()
            {
            }
            #endregion

            public CEnumField<EVersion> eVersion;
        }

        /// <summary>
        /// Outcome element: a success flag with a free-text description.
        /// </summary>
        public class Result : CIE
        {
            #region Construtor

            public Result()
            {
            }
            #endregion

            public CBoolField bSuccess;
            public CStringField sDescription;
        }

        public class Key : CIE
        {
            #region Construtor

            public Key()
            {
            }
            #endregion
            public CStringField sKey;
        }

        /// <summary>
        /// Element type of arrKeyArray, so a message can carry many keys where ieKey carries only
        /// one.
        /// </summary>
        public class KeyArrayElement : CIE
        {
            #region Construtor

            public KeyArrayElement()
            {
            }
            #endregion
            public CStringField sKey;
        }

        /// <summary>
        /// Single integer element held in ieLevelCount.
        /// </summary>
        public class LevelCount : CIE
        {
            #region Construtor

            public LevelCount()
            {
            }
            #endregion
            public CIntField iValue;
        }
        #endregion

        #region General Class Members
        /// <summary>
        /// The element types above are reached through these members: arrays for repeated entries,
        /// single members otherwise.
        /// </summary>
        public MessageType CMessageType;
        public CIEArray<RegisterElement> arrRegister;
        public CIEArray<IntDataElement> arrIntData;
        public CIEArray<StringDataElement> arrStringData;
        public CIEArray<KeyDataElement> arrKeyData;

        public Initial CInitial;
        public ApplicationInfo CApplicationInfo;
        public MessageInfo CMessageInfo;

        public Result ieResult;
        public Key ieKey;
        public CIEArray<KeyArrayElement> arrKeyArray;
        public LevelCount ieLevelCount;
        #endregion

    }

}
