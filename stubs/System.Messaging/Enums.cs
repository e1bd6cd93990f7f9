// Stands in for the framework's System.Messaging (MSMQ client), whose Mono build cannot send and which needs the
// Windows MSMQ service. Own small replacement: enums and exception used by the callers.
using System.Runtime.InteropServices;

namespace System.Messaging
    {
    [Flags]
    public enum MessageQueueAccessRights
        {
        PeekMessage = 2,
        WriteMessage = 4,
        GetQueueProperties = 32,
        GetQueuePermissions = 131072
        }

    public enum QueueAccessMode
        {
        SendAndReceive = 3,
        ReceiveAndAdmin = 129
        }

    public enum MessageQueueTransactionType
        {
        None = 0,
        Single = 3
        }

    public enum MessageQueueTransactionStatus
        {
        Aborted = 0,
        Committed = 1,
        Initialized = 2,
        Pending = 3
        }

    /// <summary>The MSMQ result codes the callers tell apart (values as MSMQ defines them).</summary>
    public enum MessageQueueErrorCode
        {
        QueueNotFound = -1072824317,
        QueueExists = -1072824315,
        IllegalQueuePathName = -1072824300,
        IOTimeout = -1072824293,
        TransactionUsage = -1072824240
        }

    public class MessageQueueException : ExternalException
        {
        public MessageQueueException(MessageQueueErrorCode code, string message)
            : base(message, (int)code)
            {
            MessageQueueErrorCode = code;
            }

        public MessageQueueErrorCode MessageQueueErrorCode { get; private set; }
        }
    }
