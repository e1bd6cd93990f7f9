/*
 * Wraps three whole messages (simple call control, VoIP bearer and VoIP signaling), each inside a
 * CIE whose CMessageField holds the namespace-level message of the same name; unlike the other
 * messages, this one has no shared Instance.
 */
using Cynotor.Ng.Messaging;

namespace Messages
{
    public partial class CallControlMessage : CMessage
    {
        public SimpleCallControlMessage          ieSimpleCallControlMessage = new SimpleCallControlMessage();
        public AdditionalCallControlVoipBearerMessage ieAdditionalCallControlVoipBearerMessage = new AdditionalCallControlVoipBearerMessage();
        public AdditionalCynotorVoipSignalingMessage      ieAdditionalCynotorVoipSignalingMessage = new AdditionalCynotorVoipSignalingMessage();

        #region SimpleCallControlMessage
        public partial class SimpleCallControlMessage : CIE
        {
            /// <summary>
            /// Inside this class the bare name resolves to the nested wrapper, which hides the
            /// namespace-level type, so the Messages. prefix is needed to reach the real message.
            /// </summary>
            public CMessageField<Messages.SimpleCallControlMessage> Message = new CMessageField<Messages.SimpleCallControlMessage>();
        }
        #endregion

        #region AdditionalCallControlVoipBearerMessage
        public partial class AdditionalCallControlVoipBearerMessage : CIE
        {
            public CMessageField<Messages.AdditionalCallControlVoipBearerMessage> Message = new CMessageField<Messages.AdditionalCallControlVoipBearerMessage>();
        }
        #endregion


        #region AdditionalCynotorVoipSignalingMessage
        public partial class AdditionalCynotorVoipSignalingMessage : CIE
        {
            public CMessageField<Messages.AdditionalCynotorVoipSignalingMessage> Message = new CMessageField<Messages.AdditionalCynotorVoipSignalingMessage>();
        }
        #endregion
    }
}
