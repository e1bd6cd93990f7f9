/*
 * Holds the message-level parts of the partial ApkBuilderMessage: the type enum and the
 * MessageType element that carries it, plus members for the prerequisites and the finish report
 * declared in the other partial files.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
    public partial class ApkBuilderMessage : CMessage
    {
        public enum EMessageType
        {
            eMT_BUILD_APK,
            eMT_BUILD_APK_PROGRESS,
            eMT_BUILD_APK_FINISHED
        }

        public MessageType              m_ieMessageType = new MessageType();
        public ApkBuildPrerequisites    m_ieApkBuildPrerequisites = new ApkBuildPrerequisites();
        public ApkBuildFinishReport     m_cApkBuildFinishReport = new ApkBuildFinishReport();

        public class MessageType : CIE
        {
            public CEnumField<EMessageType> Type = new CEnumField<EMessageType>();
        }
    }
}
