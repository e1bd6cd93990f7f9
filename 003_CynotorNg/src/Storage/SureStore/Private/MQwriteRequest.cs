/*
 * Holds the part of a queue write request that does not depend on the message type. That is a
 * private copy of the encoded message, the caller's reference and the queue label, plus the three
 * notifications that subclasses implement.
 */
using System;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Storage.SureStore.Writer;

namespace Cynotor.Ng.Storage.SureStore.Private
{
    abstract class MQwriteRequest
    {
        protected MQwriteRequest( CMessage mes, object clientReference, string mQLabel )
        {
            // A null label becomes "UTC " followed by the current UTC time.
            if( mQLabel == null )
                MQLabel = "UTC " + DateTime.UtcNow.ToString();
            else
                MQLabel = mQLabel;

            // Encode runs first because EncodedBufferSize and EncodedBuffer are read right after
            // it.
            mes.Encode();

            EncodedMessage = new byte[mes.EncodedBufferSize];
            // Only the first EncodedBufferSize bytes are copied, into an array of exactly that
            // size.
            Array.Copy( mes.EncodedBuffer, EncodedMessage, mes.EncodedBufferSize );

            ClientReference = clientReference;
        }
        public byte[] EncodedMessage { get; private set; }
        public object ClientReference { get; private set; }
        public string MQLabel { get; private set; }

        public abstract void NotifySendFailure( string description );

        public abstract void NotifySendOk();

        public abstract void Cancel();
    }
}
