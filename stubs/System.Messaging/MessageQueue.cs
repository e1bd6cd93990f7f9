// Stands in for the framework's System.Messaging (MSMQ client), whose Mono build cannot send and which needs the
// Windows MSMQ service. Own small replacement: every queue is a folder under the directory named by the
// appSetting "System.Messaging.QueueDirectory" or the environment variable MSMQ_QUEUE_DIRECTORY (default
// <temp>/msmq), named after the queue name in lower case whatever machine the path names, so a sender and a
// receiver in different processes on one machine meet there. A message is one file "<ticks>-<n>.msg" (label, id,
// body); a transactional receive renames it to "….claimed-<pid>-<n>" until Commit deletes it or Abort (or the
// death of the receiving process) renames it back.
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace System.Messaging
    {
    public class MessageQueue : IDisposable
        {
        const string Extension = ".msg";
        const string TransactionalMarker = "transactional";
        /// <summary>Error code an asynchronous peek ends with when its queue is closed.</summary>
        const int OperationCancelled = -1073741536;

        static long sequence;
        readonly List<PeekResult> pendingPeeks = new List<PeekResult>();

        public MessageQueue(string path)
            : this(path, QueueAccessMode.SendAndReceive)
            {
            }

        public MessageQueue(string path, QueueAccessMode accessMode)
            {
            Path = path;
            AccessMode = accessMode;
            QueueName = NameOf(path);
            Folder = System.IO.Path.Combine(Directory, QueueName);
            if (System.IO.Directory.Exists(Folder))
                RecoverClaims();
            }

        public string Path { get; private set; }
        public QueueAccessMode AccessMode { get; private set; }
        public IMessageFormatter Formatter { get; set; }
        /// <summary>
        /// Both are fixed at true whatever AccessMode is. In System.Messaging they follow the
        /// access mode and rights the queue was opened with, so here CanWrite is true even for a
        /// queue opened with ReceiveAndAdmin.
        /// </summary>
        public bool CanRead { get { return true; } }
        public bool CanWrite { get { return true; } }
        /// <summary>
        /// For ".\Private$\Orders" this is "orders": only the last path segment, lower-cased, with
        /// the machine and the private$ part dropped. System.Messaging's QueueName keeps the
        /// "private$\" part.
        /// </summary>
        public string QueueName { get; private set; }

        /// <summary>Direct format names address (possibly remote) queues that are created when first sent to.</summary>
        bool IsFormatName { get { return Path.StartsWith("FormatName:", StringComparison.OrdinalIgnoreCase); } }

        public bool Transactional
            {
            get { return File.Exists(System.IO.Path.Combine(Folder, TransactionalMarker)); }
            }

        internal string Folder { get; private set; }

        internal static string Directory
            {
            get
                {
                string dir = null;
                try { dir = ConfigurationManager.AppSettings["System.Messaging.QueueDirectory"]; } catch (ConfigurationException) { }
                if (string.IsNullOrEmpty(dir))
                    dir = Environment.GetEnvironmentVariable("MSMQ_QUEUE_DIRECTORY");
                if (string.IsNullOrEmpty(dir))
                    dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "msmq");
                return dir;
                }
            }

        /// <summary>".\Private$\name", "machine\name" or "FormatName:DIRECT=TCP:ip\Private$\name" → "name".</summary>
        static string NameOf(string path)
            {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentException("Queue path missing", "path");
            string name = path.Substring(path.LastIndexOf('\\') + 1).Trim().ToLowerInvariant();
            if (name.Length == 0 || name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
                throw new MessageQueueException(MessageQueueErrorCode.IllegalQueuePathName, "Invalid queue path: " + path);
            return name;
            }

        public static bool Exists(string path)
            {
            return System.IO.Directory.Exists(System.IO.Path.Combine(Directory, NameOf(path)));
            }

        public static MessageQueue Create(string path)
            {
            return Create(path, false);
            }

        public static MessageQueue Create(string path, bool transactional)
            {
            string folder = System.IO.Path.Combine(Directory, NameOf(path));
            if (System.IO.Directory.Exists(folder))
                throw new MessageQueueException(MessageQueueErrorCode.QueueExists, "A queue with the same path name already exists.");
            System.IO.Directory.CreateDirectory(folder);
            if (transactional)
                File.WriteAllText(System.IO.Path.Combine(folder, TransactionalMarker), string.Empty);
            return new MessageQueue(path);
            }

        /// <summary>Nothing is cached, so there is nothing to reload.</summary>
        public void Refresh()
            {
            }

        /// <summary>Permissions are not kept: every local user may use every queue.</summary>
        public void SetPermissions(string user, MessageQueueAccessRights rights)
            {
            }

        void CheckExists()
            {
            if (!System.IO.Directory.Exists(Folder))
                {
                if (!IsFormatName)
                    throw new MessageQueueException(MessageQueueErrorCode.QueueNotFound, "The queue does not exist: " + Path);
                // Wait also calls CheckExists, so a peek or receive on a format name creates the
                // folder, not only a send. The folder is always marked transactional, so a later
                // Send with MessageQueueTransactionType.None to that name fails with
                // TransactionUsage.
                System.IO.Directory.CreateDirectory(Folder);
                File.WriteAllText(System.IO.Path.Combine(Folder, TransactionalMarker), string.Empty);
                }
            }

        public void Send(object obj)
            {
            Send(obj, null, MessageQueueTransactionType.None);
            }

        public void Send(object obj, MessageQueueTransactionType transactionType)
            {
            Send(obj, null, transactionType);
            }

        /// <summary>Stores the message; it becomes visible to receivers at once and as a whole.</summary>
        public void Send(object obj, string label, MessageQueueTransactionType transactionType)
            {
            CheckExists();
            if (Transactional && transactionType == MessageQueueTransactionType.None)
                throw new MessageQueueException(MessageQueueErrorCode.TransactionUsage, "The transaction usage is invalid.");
            var message = obj as Message ?? new Message(obj, Formatter);
            byte[] body = message.GetBodyBytes(Formatter);
            long n = Interlocked.Increment(ref sequence);
            string name = string.Format("{0:D20}-{1:D6}-{2:D10}", DateTime.UtcNow.Ticks, Process.GetCurrentProcess().Id % 1000000, n);
            message.Id = string.Format("{0}\\{1}", Guid.NewGuid(), n);
            if (label != null)
                message.Label = label;
            string temp = System.IO.Path.Combine(Folder, name + ".tmp");
            using (var writer = new BinaryWriter(File.Create(temp), Encoding.UTF8))
                {
                writer.Write(message.Label ?? string.Empty);
                writer.Write(message.Id);
                writer.Write(body.Length);
                writer.Write(body);
                }
            File.Move(temp, System.IO.Path.Combine(Folder, name + Extension));
            }

        IEnumerable<string> MessageFiles()
            {
            if (!System.IO.Directory.Exists(Folder))
                return Enumerable.Empty<string>();
            return System.IO.Directory.GetFiles(Folder, "*" + Extension).OrderBy(f => f, StringComparer.Ordinal);
            }

        Message Load(string file)
            {
            using (var reader = new BinaryReader(File.OpenRead(file), Encoding.UTF8))
                {
                var message = new Message();
                message.Label = reader.ReadString();
                message.Id = reader.ReadString();
                message.BodyStream = new MemoryStream(reader.ReadBytes(reader.ReadInt32()));
                message.Formatter = Formatter;
                return message;
                }
            }

        /// <summary>The first message, or null; a file a receiver claimed meanwhile is skipped.</summary>
        Message TryPeek()
            {
            foreach (var file in MessageFiles())
                {
                try
                    {
                    return Load(file);
                    }
                catch (FileNotFoundException)
                    {
                    }
                catch (IOException)
                    {
                    }
                }
            return null;
            }

        /// <summary>Claims the first message for a receiver; null when there is none.</summary>
        Message TryReceive(MessageQueueTransaction transaction)
            {
            foreach (var file in MessageFiles())
                {
                string claimed = string.Format("{0}.claimed-{1}-{2}", file, Process.GetCurrentProcess().Id, Interlocked.Increment(ref sequence));
                try
                    {
                    File.Move(file, claimed);
                    }
                catch (IOException)
                    {
                    continue;
                    }
                var message = Load(claimed);
                if (transaction == null)
                    File.Delete(claimed);
                else
                    transaction.Completions.Add(commit =>
                        {
                        if (commit)
                            File.Delete(claimed);
                        else
                            File.Move(claimed, file);
                        });
                return message;
                }
            return null;
            }

        /// <summary>Puts back messages claimed by receivers that are no longer running.</summary>
        void RecoverClaims()
            {
            foreach (var claimed in System.IO.Directory.GetFiles(Folder, "*" + Extension + ".claimed-*"))
                {
                string suffix = claimed.Substring(claimed.LastIndexOf(".claimed-", StringComparison.Ordinal) + 9);
                int pid;
                if (!int.TryParse(suffix.Split('-')[0], out pid) || IsRunning(pid))
                    continue;
                try
                    {
                    File.Move(claimed, claimed.Substring(0, claimed.LastIndexOf(".claimed-", StringComparison.Ordinal)));
                    }
                catch (IOException)
                    {
                    }
                }
            }

        static bool IsRunning(int pid)
            {
            try
                {
                using (var process = Process.GetProcessById(pid))
                    return !process.HasExited;
                }
            catch (ArgumentException)
                {
                return false;
                }
            catch (InvalidOperationException)
                {
                return false;
                }
            }

        Message Wait(Func<Message> attempt, TimeSpan timeout, PeekResult pending = null)
            {
            CheckExists();
            var watch = Stopwatch.StartNew();
            while (true)
                {
                if (pending != null && pending.Cancelled)
                    throw new MessageQueueException((MessageQueueErrorCode)OperationCancelled, "The operation was cancelled.");
                var message = attempt();
                if (message != null)
                    return message;
                if (watch.Elapsed >= timeout)
                    throw new MessageQueueException(MessageQueueErrorCode.IOTimeout, "Timeout for the requested operation has expired.");
                // Peek and Receive work by polling every 20 ms, so a message sent in the meantime
                // is seen up to that much later. With TimeSpan.MaxValue (Receive with only a
                // transaction) the timeout check never fires and the loop waits until a message
                // comes.
                Thread.Sleep(20);
                }
            }

        public Message Peek(TimeSpan timeout)
            {
            return Wait(TryPeek, timeout);
            }

        public Message Receive(TimeSpan timeout)
            {
            return Wait(() => TryReceive(null), timeout);
            }

        public Message Receive(MessageQueueTransaction transaction)
            {
            return Receive(TimeSpan.MaxValue, transaction);
            }

        public Message Receive(TimeSpan timeout, MessageQueueTransaction transaction)
            {
            if (transaction == null || transaction.Status != MessageQueueTransactionStatus.Pending)
                throw new MessageQueueException(MessageQueueErrorCode.TransactionUsage, "The transaction usage is invalid.");
            return Wait(() => TryReceive(transaction), timeout);
            }

        public Message[] GetAllMessages()
            {
            return MessageFiles().Select(f =>
                {
                try { return Load(f); }
                catch (IOException) { return null; }
                }).Where(m => m != null).ToArray();
            }

        public void Purge()
            {
            foreach (var file in MessageFiles())
                {
                try
                    {
                    File.Delete(file);
                    }
                catch (IOException)
                    {
                    }
                }
            }

        sealed class PeekResult : IAsyncResult
            {
            internal readonly ManualResetEvent Done = new ManualResetEvent(false);
            internal volatile bool Cancelled;
            internal Message Message;
            internal Exception Error;

            public object AsyncState { get; internal set; }
            public WaitHandle AsyncWaitHandle { get { return Done; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return Done.WaitOne(0); } }
            }

        public IAsyncResult BeginPeek(TimeSpan timeout, object stateObject, AsyncCallback callback)
            {
            var result = new PeekResult() { AsyncState = stateObject };
            lock (pendingPeeks)
                pendingPeeks.Add(result);
            var thread = new Thread(() =>
                {
                try
                    {
                    result.Message = Wait(TryPeek, timeout, result);
                    }
                catch (Exception e)
                    {
                    result.Error = e;
                    }
                lock (pendingPeeks)
                    pendingPeeks.Remove(result);
                result.Done.Set();
                callback?.Invoke(result);
                });
            thread.IsBackground = true;
            thread.Name = "MessageQueue peek " + QueueName;
            thread.Start();
            return result;
            }

        public Message EndPeek(IAsyncResult asyncResult)
            {
            var result = (PeekResult)asyncResult;
            result.Done.WaitOne();
            if (result.Error != null)
                throw result.Error;
            return result.Message;
            }

        /// <summary>Ends the pending asynchronous peeks (they fail with "operation cancelled").</summary>
        public void Close()
            {
            lock (pendingPeeks)
                foreach (var pending in pendingPeeks)
                    pending.Cancelled = true;
            }

        public void Dispose()
            {
            Close();
            }
        }
    }
