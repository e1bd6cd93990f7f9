// Stands in for the framework's System.Messaging (MSMQ client). Own small replacement: the message, its formatter
// interface and the single-queue transaction.
using System.IO;

namespace System.Messaging
    {
    public interface IMessageFormatter : ICloneable
        {
        bool CanRead(Message message);
        object Read(Message message);
        void Write(Message message, object obj);
        }

    public class Message
        {
        object body;
        bool bodyRead;

        public Message()
            {
            Label = string.Empty;
            Id = string.Empty;
            }

        /// <summary>
        /// Formatter stays null here, unlike System.Messaging, whose Message(body) serializes the
        /// body with an XmlMessageFormatter. Sending such a message therefore uses the queue's
        /// Formatter in GetBodyBytes, and throws InvalidOperationException when that is null too.
        /// </summary>
        public Message(object body)
            : this()
            {
            Body = body;
            }

        public Message(object body, IMessageFormatter formatter)
            : this(body)
            {
            Formatter = formatter;
            }

        /// <summary>The body: written through the formatter when sent, read through it on first use.</summary>
        public object Body
            {
            get
                {
                if (!bodyRead && BodyStream != null)
                    {
                    if (Formatter == null)
                        throw new InvalidOperationException("Cannot read the body without a formatter");
                    body = Formatter.Read(this);
                    bodyRead = true;
                    }
                return body;
                }
            set
                {
                body = value;
                bodyRead = true;
                }
            }

        public Stream BodyStream { get; set; }
        public IMessageFormatter Formatter { get; set; }
        public string Label { get; set; }
        public string Id { get; internal set; }
        /// <summary>
        /// Recoverable and UseDeadLetterQueue are only stored; no code in this stub reads them.
        /// MSMQ uses them to keep a message through a machine failure and to copy an undeliverable
        /// message to the dead-letter queue.
        /// </summary>
        public bool Recoverable { get; set; }
        public bool UseDeadLetterQueue { get; set; }

        /// <summary>The body bytes to store: the formatter's output (or the body stream set by the caller).</summary>
        internal byte[] GetBodyBytes(IMessageFormatter queueFormatter)
            {
            if (body != null && bodyRead)
                {
                var formatter = Formatter ?? queueFormatter;
                if (formatter == null)
                    throw new InvalidOperationException("Cannot send the body without a formatter");
                formatter.Write(this, body);
                }
            if (BodyStream == null)
                return new byte[0];
            var copy = new MemoryStream();
            if (BodyStream.CanSeek)
                BodyStream.Position = 0;
            BodyStream.CopyTo(copy);
            if (BodyStream.CanSeek)
                BodyStream.Position = 0;
            return copy.ToArray();
            }
        }

    /// <summary>
    /// A receive transaction: messages received under it stay claimed until Commit removes them or Abort puts
    /// them back at the head of their queue.
    /// </summary>
    public class MessageQueueTransaction : IDisposable
        {
        internal readonly System.Collections.Generic.List<Action<bool>> Completions = new System.Collections.Generic.List<Action<bool>>();

        public MessageQueueTransaction()
            {
            Status = MessageQueueTransactionStatus.Initialized;
            }

        public MessageQueueTransactionStatus Status { get; private set; }

        public void Begin()
            {
            if (Status == MessageQueueTransactionStatus.Pending)
                throw new InvalidOperationException("Transaction already started");
            Completions.Clear();
            Status = MessageQueueTransactionStatus.Pending;
            }

        public void Commit()
            {
            End(true, MessageQueueTransactionStatus.Committed);
            }

        public void Abort()
            {
            End(false, MessageQueueTransactionStatus.Aborted);
            }

        void End(bool commit, MessageQueueTransactionStatus status)
            {
            if (Status != MessageQueueTransactionStatus.Pending)
                throw new InvalidOperationException("Transaction not started");
            foreach (var completion in Completions)
                completion(commit);
            Completions.Clear();
            Status = status;
            }

        public void Dispose()
            {
            if (Status == MessageQueueTransactionStatus.Pending)
                Abort();
            }
        }
    }
