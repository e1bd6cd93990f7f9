/*
 * Defines a message for client research data. A type field selects audio statistics, a UDP test
 * result or a UDP VTP parameter request. Other sections carry device model and version,
 * application type, platform and version, a user name, moving average audio results, UDP test
 * counts and VTP test settings.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
    public class ResearchServerMessage : CMessage
    {
        public MessageType ieMessageType;
        public class MessageType : CIE
        {
            public CEnumField<EMessageType> eMessageType;

            public enum EMessageType
            {
                AndroidAudioStatistics = 0,

                // from client to server: send a UDP test result
                // from server to client: the OK that the test has been received
                UdpTestResult = 1,

                // from client to server: send an UDP VTP parameters request
                // from server to client: the results of the parameter request
                GetUdpVtpParameters = 2,
            }
        }

        public DeviceInfo ieDeviceInfo;
        public class DeviceInfo : CIE
        {
            public CStringField sModel;
            public CStringField sVersion;
        }

        public AppInfo ieAppInfo;
        public class AppInfo : CIE
        {
            public CEnumField<EApplicationType> eApplicationType;
            /// <summary>
            /// Values 1 to 7 are contiguous; the test variant is set apart at 100.
            /// </summary>
            public enum EApplicationType
            {
                applicationTypeMobileVoip = 1,
                applicationTypeScydo = 2,
                applicationTypeSoftDialer = 3,
                applicationTypeSipGo = 4,
                applicationTypeYourDialer = 5,
                applicationTypeMobiCall = 6,
                applicationTypeWebClient = 7,

                applicationTypeScydoTest = 100,
            }
            
            public CEnumField<EPlatform> ePlatform;
            /// <summary>
            /// Nested in AppInfo, so code elsewhere must write AppInfo.EPlatform. platformError at
            /// -1 is kept apart from platformUnknown at 0, which is the enum default.
            /// </summary>
            public enum EPlatform
            {
                platformError = -1,
                platformUnknown = 0,
                platformWindows = 1,
                platformiOS = 2,
                platformAndroid = 3,
                platformSymbian = 4,
                platformBlackBerry = 5,
                platformWindowsPhone7 = 6,
                platformVoipClientMac = 7,
                platformWindowsMobile = 8,
                platformWindowsPhone8 = 9,
                platformWindowsRT = 10,
                platformHTML = 11
			}
            
			/// <summary>
			/// The version is split into three unsigned parts; version 2.5.113 would be sent as
			/// uiMajor 2, uiMinor 5 and uiBuild 113.
			/// </summary>
			public CUIntField uiMajor;
            public CUIntField uiMinor;
            public CUIntField uiBuild;
        }
		
		public Username ieUsername;
        public class Username : CIE
        {
            public CStringField sUsername;
        }

        public MovingAverageResults ieMovingAverageResults;
        public class MovingAverageResults : CIE
        {
            public CEnumField<EMethod> eMethod;
            /// <summary>
            /// eUnknown is -1, so a raw value of 0 reads as eJava, not as unknown.
            /// </summary>
            public enum EMethod
            {
                eUnknown = -1,
                eJava = 0,
                eOpenSLES = 1
            }

            public CIntField iNumberOfMethodSwitches;
            public CBoolField bReceivedData;
            /// <summary>
            /// Peaks and average are signed ints, so the negative peak can hold values below zero.
            /// </summary>
            public CIntField iNegativePeak;
            public CIntField iPositivePeak;
            public CIntField iAverage;
        }

        public UdpTestResult ieUdpTestResult;
        /// <summary>
        /// The class shares its name with the UdpTestResult member of EMessageType; they live in
        /// different scopes and do not clash.
        /// </summary>
        public class UdpTestResult : CIE
        {
            // test parameters
            public CIntField iParamTxCount;
            /// <summary>
            /// Parameters and actual counts sit side by side, so one entry holds both the requested
            /// counts and what was really sent and received.
            /// </summary>
            public CIntField iParamMinRxCount;
            public CIntField iParamTotalFailureRxCount;

            // test results
            public CIntField iActualTxCount;
            public CIntField iActualRxCount;

            // test status
            public CBoolField bTimedOut; // test exceeded the expected timeout period
        }

        public UdpVtpParameters ieUdpVtpParameters;
        public class UdpVtpParameters : CIE
        {
            public CIntField iUdpTestTxPackets;
            public CIntField iUdpTestRxFailPackets;
            public CIntField iUdpTestRxTotalFailPackets;

            /// <summary>
            /// Three deviation factors: one default and two variants whose names refer to 150 ms
            /// and 300 ms.
            /// </summary>
            public CIntField iVtpTestDeviationFactorDefault;
            public CIntField iVtpTestDeviationFactorSub150Ms;
            public CIntField iVtpTestDeviationFactorSub300Ms;
        }
    }
}
