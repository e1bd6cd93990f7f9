/*
 * Tests that a SureStore store delivers a written message to its reader and commits it, moves a
 * message that was aborted and then failed to the fail queue, spools a write to its data file
 * while the work queue is gone, queues a half-appended data-file record only once it is whole, and
 * counts a kept message after a restart. One Client serves as both writer and reader callback and
 * signals through two events. Run drives the usual order: start the store, write, wait for
 * Written, start the reader, wait for Done. Every framework call is made under
 * cynotor.ng.synchronization. A random suffix on each store name keeps tests from sharing queues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Storage.SureStore.Reader;
using Cynotor.Ng.Storage.SureStore.Writer;
using Xunit;

namespace Cynotor.Tests.Storage
    {
    /// <summary>
    /// Message with a single IE holding a string and an int; reads are recorded as "text/number" so
    /// the tests can compare both fields at once.
    /// </summary>
    public class StoredMessage : CMessage
        {
        public class Order : CIE
            {
            public CStringField Text;
            public CIntField Number;
            }

        public Order ieOrder;
        }

    /// <summary>
    /// SureStore write and read through cynotor.ng.storage.surestore, on the System.Messaging stand-in (queues are
    /// folders under a temporary directory).
    /// </summary>
    public class SureStoreTests
        {
        static SureStoreTests()
            {
            MsMQ.Queues.Use();
            Framework.Start();
            }

        /// <summary>
        /// Written is set on write success, and Done is set only on a final decision (commit or
        /// fail queue), never on an abort. AbortFirst counts the deliveries to abort before that
        /// decision.
        /// </summary>
        class Client : IWriter<StoredMessage>, IReader<StoredMessage>
            {
            public readonly ManualResetEventSlim Written = new ManualResetEventSlim();
            public readonly List<string> Read = new List<string>();
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            public int AbortFirst;
            public bool FailAfterAbort;

            public void IWriter_Success(object systemReferenceWriter, object clientReference)
                {
                Written.Set();
                }

            /// <summary>
            /// Write errors are ignored here; a failed write shows up as Run's Written wait timing
            /// out.
            /// </summary>
            public void IWriter_Error(object systemReferenceWriter, object clientReference, StoredMessage message, string description)
                {
                }

            public void IReader_Data(object systemReferenceReader, object clientReference, Data<StoredMessage> data)
                {
                // Read is locked because the callback comes on a framework thread while the test
                // thread reads the list.
                lock (Read)
                    Read.Add(data.Message.ieOrder.Text.Value + "/" + data.Message.ieOrder.Number.Value);
                // With AbortFirst = 1 the first delivery tests 1 > 0, leaves 0 and aborts with
                // 100; the redelivery tests 0 > 0, which is false, so it is committed or sent to
                // the fail queue, and Read holds the message twice.
                if (AbortFirst-- > 0)
                    data.Abort(100);
                else if (FailAfterAbort)
                    {
                    data.CommitToFailedQueue();
                    Done.Set();
                    }
                else
                    {
                    data.Commit();
                    Done.Set();
                    }
                }
            }

        static StoredMessage Order(string text, int number)
            {
            var message = new StoredMessage();
            // Present is set so the IE is part of the message along with its two fields.
            message.ieOrder.Present = true;
            message.ieOrder.Text = text;
            message.ieOrder.Number = number;
            return message;
            }

        /// <summary>The work queue of a store, as Storage.SureStore names it: store_App[instance].</summary>
        static string QueueOf(string store)
            {
            // For store "Kept1a2b3c" this gives "Kept1a2b3c_" + ApplicationName + "[" +
            // ApplicationInstance + "]"; the fail queue adds "$Fail" to this name.
            return store + "_" + cynotor.ng.ApplicationName + "[" + cynotor.ng.ApplicationInstance + "]";
            }

        /// <summary>
        /// The optional written hook runs twice: once after the store starts and before the write,
        /// and once after the write is confirmed and before the reader starts. The default store
        /// name is "Orders" plus 6 hex characters. The returned reference is what MessagesInStore
        /// and Cancel take.
        /// </summary>
        object Run(Client client, string text, int number, string name = null, Action written = null)
            {
            var store = cynotor.ng.storage.surestore;
            object reference, writer, reader;
            // framework calls are made under its lock, as from its own callbacks
            lock (cynotor.ng.synchronization)
                store.Start<StoredMessage>(name ?? "Orders" + Guid.NewGuid().ToString("N").Substring(0, 6), out reference);
            written?.Invoke();
            lock (cynotor.ng.synchronization)
                store.writer.Start(reference, client, null, out writer, Order(text, number));
            Assert.True(client.Written.Wait(10000), "not written");
            written?.Invoke();
            lock (cynotor.ng.synchronization)
                store.reader.Start<StoredMessage>(reference, client, null, out reader);
            Assert.True(client.Done.Wait(15000), "not read");
            return reference;
            }

        [Fact]
        public void WrittenMessageIsReadAndCommitted()
            {
            var client = new Client();
            object reference = Run(client, "first", 1);
            // Done is set right after Commit returns inside the callback, so the test pauses
            // before asking the store for its count.
            Thread.Sleep(300);
            Assert.Equal(new[] { "first/1" }, client.Read);
            Assert.Equal(0, cynotor.ng.storage.surestore.MessagesInStore(reference));
            lock (cynotor.ng.synchronization)
                cynotor.ng.storage.surestore.Cancel(reference);
            }

        [Fact]
        public void AbortedThenFailedMessageEndsInFailQueue()
            {
            var client = new Client() { AbortFirst = 1, FailAfterAbort = true };
            string name = "Failing" + Guid.NewGuid().ToString("N").Substring(0, 6);
            object reference = Run(client, "bad", 3, name);
            string label;
            var failed = MsMQ.Queues.Receive<StoredMessage>(QueueOf(name) + "$Fail", out label);
            Assert.Equal("bad", failed.ieOrder.Text.Value);
            Assert.Equal(new[] { "bad/3", "bad/3" }, client.Read);
            Assert.Equal(0, cynotor.ng.storage.surestore.MessagesInStore(reference));
            lock (cynotor.ng.synchronization)
                cynotor.ng.storage.surestore.Cancel(reference);
            }

        [Fact]
        public void MessageWrittenWhileQueueIsGoneIsSpooledAndMovedBack()
            {
            var client = new Client();
            string name = "Spool" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // The work queue is a folder under MSMQ_QUEUE_DIRECTORY, named in lower case.
            string work = Path.Combine(Environment.GetEnvironmentVariable("MSMQ_QUEUE_DIRECTORY"), QueueOf(name).ToLower());
            // The data-file folder is read through reflection from the constFileDirectory field of
            // SureStoreDataFile.
            string dataDirectory = (string)typeof(cynotor).Assembly.GetType("Cynotor.Ng.Storage.SureStore.Private.SureStoreDataFile", true).GetField("constFileDirectory").GetValue(null);
            bool gone = false;
            object reference = Run(client, "spooled", 4, name, () =>
                {
                // On the first call the queue is deleted before the write; on the second call,
                // made once the write is confirmed, the data file is checked and the queue is
                // created again.
                if (!gone)
                    {
                    // the work queue disappears before the write ...
                    Directory.Delete(work, true);
                    gone = true;
                    return;
                    }
                // ... so the record went to the data file; the queue comes back
                var record = new byte[100];
                // FileShare.ReadWrite lets the file be opened while the store may still hold it.
                // Up to 100 bytes are read, and the array is cut to the count actually read.
                using (var file = new FileStream(Path.Combine(dataDirectory, QueueOf(name) + ".00000000"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    Array.Resize(ref record, file.Read(record, 0, record.Length));
                // The first 4 bytes hold the record length. Matching the total read means the file
                // holds exactly this one record, which is shorter than 100 bytes.
                Assert.Equal(record.Length, BitConverter.ToInt32(record, 0));
                Assert.Equal(0, record[4]);
                // The second argument makes the recreated queue transactional.
                System.Messaging.MessageQueue.Create(".\\Private$\\" + QueueOf(name), true);
                });
            // The spooled message reached the reader once it had been moved back.
            Assert.Equal(new[] { "spooled/4" }, client.Read);
            Assert.Equal(0, cynotor.ng.storage.surestore.MessagesInStore(reference));
            lock (cynotor.ng.synchronization)
                cynotor.ng.storage.surestore.Cancel(reference);
            }

        /// <summary>
        /// A record of the data file whose payload is still being appended is queued once it is whole, not as it stood.
        /// </summary>
        [Fact]
        public void RecordStillBeingAppendedToTheDataFileIsQueuedWhole()
            {
            var client = new Client();
            var store = cynotor.ng.storage.surestore;
            string name = "Appended" + Guid.NewGuid().ToString("N").Substring(0, 6);
            string dataDirectory = (string)typeof(cynotor).Assembly.GetType("Cynotor.Ng.Storage.SureStore.Private.SureStoreDataFile", true).GetField("constFileDirectory").GetValue(null);
            Directory.CreateDirectory(dataDirectory);
            StoredMessage message = Order("appended", 6);
            message.Encode();
            // If EncodedBufferSize is 40, half is 20 and the length field is 45: the 40-byte
            // payload, 4 bytes for the int and 1 for the bool, as BinaryWriter writes them.
            int half = message.EncodedBufferSize / 2;
            object reference, reader;
            using (var file = new FileStream(Path.Combine(dataDirectory, QueueOf(name) + ".00000000"), FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                {
                // the record as SureStoreDataFile.Write lays it out, with half of its payload written so far
                var record = new BinaryWriter(file);
                record.Write(message.EncodedBufferSize + 5);
                record.Write(false);
                record.Write(message.EncodedBuffer, 0, half);
                record.Flush();
                // The store starts while the file is still open and holds only half the payload.
                lock (cynotor.ng.synchronization)
                    store.Start<StoredMessage>(name, out reference);
                // The pause gives the store time to see the partial record before the rest is
                // appended and flushed.
                Thread.Sleep(1000);
                record.Write(message.EncodedBuffer, half, message.EncodedBufferSize - half);
                record.Flush();
                }
            // The reader starts only after the file is complete and closed.
            lock (cynotor.ng.synchronization)
                store.reader.Start<StoredMessage>(reference, client, null, out reader);
            Assert.True(client.Done.Wait(30000), "not read");
            // A single, complete read shows the record was not queued in its half-written state.
            Assert.Equal(new[] { "appended/6" }, client.Read);
            lock (cynotor.ng.synchronization)
                store.Cancel(reference);
            }

        [Fact]
        public void RestartedStoreCountsWhatItsQueuesHold()
            {
            var client = new Client();
            var store = cynotor.ng.storage.surestore;
            string name = "Kept" + Guid.NewGuid().ToString("N").Substring(0, 6);
            object first, second, writer;
            lock (cynotor.ng.synchronization)
                {
                // Start and write go under one lock hold; no reader is ever started, so the
                // message stays in the queue.
                store.Start<StoredMessage>(name, out first);
                store.writer.Start(first, client, null, out writer, Order("kept", 5));
                }
            Assert.True(client.Written.Wait(10000), "not written");
            lock (cynotor.ng.synchronization)
                {
                store.Cancel(first);
                // The same name is started again after the cancel, so the new store finds the
                // queue that still holds the one written message.
                store.Start<StoredMessage>(name, out second);
                }
            Assert.Equal(1, store.MessagesInStore(second));
            lock (cynotor.ng.synchronization)
                store.Cancel(second);
            }
        }
    }
