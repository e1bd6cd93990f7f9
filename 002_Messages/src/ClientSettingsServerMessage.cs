/*
 * Groups the data of a client-settings exchange: device, user, product number and application
 * version details, a repeating list of key and value settings, and a success flag with a
 * description. The nested CIE types come first, followed by the message fields holding one
 * instance of each. EPlatform comes from the static import of Cynotor.Enums, and Instance returns
 * a single object shared by all callers.
 */
using System;

using Cynotor.Ng.Messaging;
using static Cynotor.Enums;

namespace Messages
{
    public partial class ClientSettingsServerMessage : CMessage
    {
        #region MessageType
        public partial class MessageType : CIE
        {
            public enum EMessageType
            {
                /// <summary>
                /// The only member has value 0, so the enum's default value is GetClientSettings.
                /// </summary>
                GetClientSettings = 0x00
            }

            public CEnumField<EMessageType> eMessageType = new CEnumField<EMessageType>();
        }
        #endregion

        #region DeviceInfo
        public partial class DeviceInfo : CIE
        {
            public CEnumField<EPlatform> ePlatform = new CEnumField<EPlatform>();
            public CStringField sPlatformVersion = new CStringField();
            public CStringField sManufacturer = new CStringField();
            public CStringField sModel = new CStringField();
			public CStringField sProximitySensorName = new CStringField();
            public CStringField sProcessorType = new CStringField();
        }
        #endregion

        #region UserInformation
        public partial class UserInformation : CIE
        {
            public CStringField sUsername = new CStringField();
            public CIpAddressField cPublicIp = new CIpAddressField();
        }
        #endregion

        #region SelderoProductNr
        public partial class SelderoProductNr : CIE
        {
            public CUIntField uiSelderoProductNr = new CUIntField();
        }
        #endregion 
        
        #region ApplicationInformation
        public partial class ApplicationInformation : CIE
        {
            /// <summary>
            /// Numbered 1 to 7, then 100 for ScydoTest, with nothing at 0, so the enum's default
            /// value is not a named member.
            /// </summary>
            public enum EApplicationType
            {
                MobileVoip = 1,
                Scydo = 2,
                SoftDialer = 3,
                SipGo = 4,
                YourDialer = 5,
                MobiCall = 6,
                WebClient = 7, 
                ScydoTest = 100
            }

            public CEnumField<EApplicationType> eApplicationType = new CEnumField<EApplicationType>();
            /// <summary>
            /// Major, minor and build are three separate unsigned fields, and there is no combined
            /// version field.
            /// </summary>
            public CUIntField uiMajor = new CUIntField();
            public CUIntField uiMinor = new CUIntField();
            public CUIntField uiBuild = new CUIntField();
        }
        #endregion

        #region Setting
        public partial class Setting : CIE
        {
            public enum EValueType
            {
                Boolean = 0x00,
                Integer = 0x01,
                String = 0x02
            }

            /// <summary>
            /// A setting's value is always held as text in sValue, whatever eType says; eType is
            /// only a separate tag, and nothing here checks that, for example, an Integer setting
            /// holds "12" rather than "abc".
            /// </summary>
            public CStringField sKey = new CStringField();
            public CEnumField<EValueType> eType = new CEnumField<EValueType>();
            public CStringField sValue = new CStringField();
        }
        #endregion

        #region Result
        public partial class Result : CIE
        {
            public CBoolField bSuccess = new CBoolField();
            public CStringField sDescription = new CStringField();
        }
        #endregion

        public MessageType ieMessageType = new MessageType();
        public DeviceInfo ieDeviceInfo = new DeviceInfo();
        public UserInformation ieUserInformation = new UserInformation();
        public SelderoProductNr ieSelderoProductNr = new SelderoProductNr();
        public ApplicationInformation ieApplicationInformation = new ApplicationInformation();
        /// <summary>
        /// Array field, so several Setting entries can travel in one message.
        /// </summary>
        public CIEArray<Setting> ieaSettings = new CIEArray<Setting>();
        public Result ieResult = new Result();

        /// <summary>
        /// Created by the static initializer and shared, so every read of Instance returns this
        /// object.
        /// </summary>
        private static ClientSettingsServerMessage _instance = new ClientSettingsServerMessage();
        public static ClientSettingsServerMessage Instance
        {
            get { return _instance; }
        }
    }
}
