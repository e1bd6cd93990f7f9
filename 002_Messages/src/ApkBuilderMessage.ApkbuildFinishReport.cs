/*
 * Defines the report that ends an APK build, as a CIE element of the partial ApkBuilderMessage.
 * EResult gives the overall outcome and m_cExtraErrorDescription adds text. m_cPrequisiteErrors
 * lists each rejected input together with the reasons it failed. The unsigned and signed APK
 * travel as two separate elements, each with a file name and its bytes.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
    public partial class ApkBuilderMessage : CMessage
    {
        public class ApkBuildFinishReport : CIE
        {
            public enum EResult
            {
                eR_SUCCESS = 0,
                eR_ERROR_MISSING_IE = 1,
                eR_ERROR_PREREQUISITES_INVALID = 2,
                eR_ERROR_BUILDING = 3,
            }

            public class PrerequisiteError : CIE
            {
                /// <summary>
                /// Elements 0 to 3 follow the order of EDpiType, so an icon's DPI type has the same
                /// number here; 4 and 5 name the package and label fields.
                /// </summary>
                public enum EPrerequisiteElement
                {
                    ePE_LPDI = 0,
                    ePE_MPDI = 1,
                    ePE_HPDI = 2,
                    ePE_XHPDI = 3,
                    ePE_PACKAGENAME = 4,
                    ePE_LABELNAME = 5
                }
                public class PrerequisiteReasonElement : CIE
                {
                    public enum EPrerequisiteReason
                    {
                        ePR_MISSING = 0,
                        ePR_INVALID_FORMAT = 1,
                        ePR_DUPLICATE = 2,
                        ePR_MISSING_PNG_HEADER = 3,
                        ePR_CORRUPT_PNG_HEADER = 4,
                        ePR_MISSING_IMAGE_HEADER = 5,
                        ePR_MISSING_ALFA_CHANNEL = 6,
                        ePR_WRONG_DPI_SIZE = 7,
                        ePR_CORRUPT_IMAGE_TRAILER = 8,
                        ePR_WRONG_BIT_DEPTH = 9
                    }
                    public CEnumField<EPrerequisiteReason> m_eReason = new CEnumField<EPrerequisiteReason>();
                }
                public CEnumField<EPrerequisiteElement>     m_eElement = new CEnumField<EPrerequisiteElement>();
                /// <summary>
                /// This is an array, so one element can be reported with several reasons, for
                /// example ePR_MISSING_ALFA_CHANNEL and ePR_WRONG_DPI_SIZE together.
                /// </summary>
                public CIEArray<PrerequisiteReasonElement>  m_cReasons = new CIEArray<PrerequisiteReasonElement>();
            }
            public class ApkFile : CIE
            {
                public CStringField m_cFileName = new CStringField();
                public CBinaryField m_cData = new CBinaryField();
            }
            /// <summary>
            /// Has the same fields as ApkFile but is its own type, so the signed build gets a
            /// separate member next to the unsigned one.
            /// </summary>
            public class ApkFileSigned : CIE
            {
                public CStringField m_cFileName = new CStringField();
                public CBinaryField m_cData = new CBinaryField();
            }

            public CEnumField<EResult>                  m_eResult = new CEnumField<EResult>();
            public CStringField                         m_cExtraErrorDescription = new CStringField();
            public CIEArray<PrerequisiteError>          m_cPrequisiteErrors = new CIEArray<PrerequisiteError>();

            public ApkFile                              m_cApkFile = new ApkFile();
            public ApkFileSigned                        m_cApkFileSigned = new ApkFileSigned();
        }
    }
}
