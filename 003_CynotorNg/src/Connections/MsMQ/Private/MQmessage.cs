/*
 * Wraps an outgoing payload in a System.Messaging message that is recoverable, uses the
 * dead-letter queue and is built with a byte-buffer formatter. It keeps its own copy of the bytes
 * and the header name given by the caller.
 */
namespace Cynotor.Ng.Connections.MsMQ.Private
{
    internal class MQmessage
    {
        internal byte[] _buffer;

        public System.Messaging.Message Message
        {
            get;
            private set;
        }
        public string MessageHeader
        {
            get;
            private set;
        }

        #region Constructor for MQmessage
        /// <summary>
        /// Constructor for MQmessage, encodes the message and wraps it in an MQ message.
        /// </summary>
        /// <param name="mes">Message payload</param>
        /// <param name="sMessageHeader">Message identifier</param>
        public MQmessage(Cynotor.Ng.Messaging.CMessage mes, string sMessageHeader)
        {
            // Encode runs first so that EncodedBuffer holds the current encoding; only the first
            // EncodedBufferSize bytes are copied.
            mes.Encode();
            _buffer = new byte[mes.EncodedBufferSize];
            System.Buffer.BlockCopy(mes.EncodedBuffer, 0, _buffer, 0, mes.EncodedBufferSize);

            Message = new System.Messaging.Message(_buffer, new MQByteBufferFormatter());
            Message.Recoverable = true;
            Message.UseDeadLetterQueue = true;
            MessageHeader = sMessageHeader;
        }
        public MQmessage(byte[] Buffer, string sMessageHeader)
        {
            // The caller's array is cloned, so later changes to it do not alter the queued
            // message.
            _buffer = Buffer.Clone() as byte[];
            Message = new System.Messaging.Message(_buffer, new MQByteBufferFormatter());
            Message.Recoverable = true;
            Message.UseDeadLetterQueue = true;
            MessageHeader = sMessageHeader;
        }
        #endregion
    }
}
