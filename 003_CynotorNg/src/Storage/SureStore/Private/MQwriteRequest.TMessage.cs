/*
 * Ties a queued write request to the writer interface of its message type. The outcome of sending
 * the stored bytes is reported back with the caller's reference and, on failure, with a decoded
 * copy of the message.
 */
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Storage.SureStore.Writer;

namespace Cynotor.Ng.Storage.SureStore.Private
{
    class MQwriteRequest<TMessage> : MQwriteRequest where TMessage : CMessage, new()
    {
        /// <summary>
        /// Null after Cancel; both notify methods then do nothing.
        /// </summary>
        public IWriter<TMessage> _itf;

        public MQwriteRequest(
            IWriter<TMessage> interfaceWriter,
            TMessage message,
            object clientReference,
            string mQlabel )
            : base( message, clientReference, mQlabel )
        {
            _itf = interfaceWriter;
        }

        public override void NotifySendFailure( string description )
        {
            if( _itf == null )
                return;

            // The request holds only encoded bytes, so a fresh TMessage is decoded from them to
            // give the writer its message back.
            TMessage mes = new TMessage();
            if( mes.Decode( EncodedMessage ) )
            {
                _itf.IWriter_Error( this, ClientReference, mes, description );
                return;
            }

            // When decoding fails, the writer still hears of the failure, with a null message and
            // the reason prefixed.
            _itf.IWriter_Error( this, ClientReference, null, "Decode error and " + description );
        }

        public override void NotifySendOk()
        {
            if( _itf == null )
                return;

            _itf.IWriter_Success( this, ClientReference );
        }

        public override void Cancel()
        {
            _itf = null;
        }
    }
}
