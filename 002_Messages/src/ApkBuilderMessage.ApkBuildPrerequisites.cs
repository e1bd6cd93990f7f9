/*
 * Describes the inputs for building an APK as one CIE element of the partial ApkBuilderMessage: a
 * label name, a package name and an array of icons, each icon holding its DPI class and raw image
 * bytes.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
    public partial class ApkBuilderMessage : CMessage
    {
        public class ApkBuildPrerequisites : CIE
        {
            public class CApkIconElement : CIE
            {
                /// <summary>
                /// Numbered 0 to 3, in the same order as ePE_LPDI to ePE_XHPDI in the finish
                /// report's EPrerequisiteElement.
                /// </summary>
                public enum EDpiType
                {
                    eDPI_LOW,
                    eDPI_MEDIUM,
                    eDPI_HIGH,
                    eDPI_XHIGH
                }
                public CEnumField<EDpiType> m_eDpiType = new CEnumField<EDpiType>();
                public CBinaryField m_cData = new CBinaryField();
                public CApkIconElement() { }
            }

            public CStringField         m_cLabelName = new CStringField();
            public CStringField         m_cPackageName = new CStringField();
            public CIEArray<CApkIconElement>   m_cApkIcons = new CIEArray<CApkIconElement>();
        }
    }
}
