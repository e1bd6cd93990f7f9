/*
 * Sends messages through the MSMQ sender and reads them back off local private queues to check
 * what arrived. Queues sets one temporary queue folder through an environment variable before the
 * framework starts, and Receive waits for a queue to appear, then decodes its next body.
 * Destinations are made by building the internal configuration bind set by reflection and handing
 * it to the sender's subscription callbacks, keyed by queue name, as a configuration entry would
 * arrive. Random suffixes keep each test's destinations and queues apart. Framework calls are
 * mostly made while holding the framework's synchronization object; one test sends from a worker
 * thread to check that Send waits for it.
 */
using System;
using System.IO;
using System.Linq;
using System.Messaging;
using System.Reflection;
using System.Threading;
using Cynotor.Ng.Configuration.Private;
using Cynotor.Ng.ConfigurationV2;
using Cynotor.Ng.Connections.MsMQ;
using Cynotor.Ng.Connections.MsMQ.Private;
using Cynotor.Ng.Database.Message;
using Cynotor.Ng.Database.Message.Private;
using Cynotor.Ng.Messaging;
using Xunit;

namespace Cynotor.Tests.MsMQ
    {
    /// <summary>The queue folder of the System.Messaging stand-in: one temporary folder for the whole test run.</summary>
    public static class Queues
        {
        /// <summary>
        /// Sets MSMQ_QUEUE_DIRECTORY to a new folder under the temp path only when it is not
        /// already set, so later calls keep the folder already chosen. The lock on the type stops
        /// two test classes that start together from each picking a different folder.
        /// </summary>
        public static void Use()
            {
            lock (typeof(Queues))
                if (Environment.GetEnvironmentVariable("MSMQ_QUEUE_DIRECTORY") == null)
                    Environment.SetEnvironmentVariable("MSMQ_QUEUE_DIRECTORY", Path.Combine(Path.GetTempPath(), "cynotor-msmq-" + Guid.NewGuid().ToString("N")));
            }

        /// <summary>Takes the next message off a local queue and decodes it into a new TMessage.</summary>
        public static TMessage Receive<TMessage>(string queue, out string label) where TMessage : CMessage, new()
            {
            // the queue comes into being with the first message sent to it
            for (int i = 0; i < 100 && !MessageQueue.Exists(".\\Private$\\" + queue); i++)
                Thread.Sleep(100);
            // Opens the local private queue with a formatter that returns the body as a byte
            // array, which the cast below relies on.
            using (var mq = new MessageQueue(".\\Private$\\" + queue) { Formatter = new MQByteBufferFormatter() })
                {
                // Waits up to ten seconds for a message; System.Messaging throws
                // MessageQueueException if none arrives, which fails the test.
                var message = mq.Receive(TimeSpan.FromSeconds(10));
                label = message.Label;
                var body = (byte[])message.Body;
                var decoded = new TMessage();
                Assert.True(decoded.Decode(body, 0, body.Length), "undecodable");
                return decoded;
                }
            }
        }

    /// <summary>
    /// A message with one IE holding a single string, used as the payload of most sends below.
    /// </summary>
    public class Note : CMessage
        {
        public class Text : CIE
            {
            public CStringField Value;
            }

        public Text ieText;
        }

    /// <summary>
    /// cynotor.ng.msmq (MQSender) with a destination handed in as the "connections\msmq" entry would
    /// deliver it, on the System.Messaging stand-in; and the DatabaseMessage / ElasticMessage that go out
    /// through it.
    /// </summary>
    public class MsMQTests
        {
        /// <summary>
        /// Queues.Use runs before Framework.Start, so the queue folder is set before the framework
        /// starts.
        /// </summary>
        static MsMQTests()
            {
            Queues.Use();
            Framework.Start();
            }

        /// <summary>A "connections\msmq" entry as the configuration binds it: name → queue on 127.0.0.1.</summary>
        static object Binding(string name, string queue, string group)
            {
            // The bind set type is internal, so it is looked up by name, throwing if it is not
            // found, and created through its non-public constructor.
            Type type = typeof(cynotor).Assembly.GetType("Cynotor.Ng.Connections.MsMQ.Private.MQConfigBindSet", true);
            object binding = Activator.CreateInstance(type, true);
            // Sets, in order, the destination name, the remote queue, the loopback address and the
            // load-balance group.
            foreach (var value in new[] { Tuple.Create("Name", name), Tuple.Create("_RemoteQueue", queue), Tuple.Create("_RemoteAddress", "127.0.0.1"), Tuple.Create("_LoadBalanceGroup", group) })
                type.GetProperty(value.Item1).SetValue(binding, value.Item2);
            return binding;
            }

        /// <summary>Hands MQSender a "connections\msmq" entry: name → queue on 127.0.0.1.</summary>
        static string Destination(string name, string queue = null, string group = "")
            {
            // Defaults the queue to the lower-cased name plus "_q"; for example "NotesAb12cd34"
            // becomes "notesab12cd34_q".
            queue = queue ?? name.ToLower() + "_q";
            object binding = Binding(name, queue, group);
            // Invokes the sender's ISubScribe_New for the bind set's type through reflection, as a
            // new machine-level entry keyed "connections\msmq\" plus the queue, and holds the
            // framework lock while doing so.
            lock (cynotor.ng.synchronization)
                typeof(ISubScribe<>).MakeGenericType(binding.GetType()).GetMethod("ISubScribe_New").Invoke(cynotor.ng.msmq, new object[] { null, null, EConfigLocation.MACHINE_SYSTEM, "connections\\msmq\\" + queue, binding });
            return queue;
            }

        static string Unique(string prefix)
            {
            // Eight hex digits of a new GUID keep each test's destination and queue names apart
            // from those of other tests and runs.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
            }

        [Fact]
        public void SentMessageLandsOnQueueAndIsCounted()
            {
            string name = Unique("Notes");
            string queue = Destination(name);
            var note = new Note();
            note.ieText.Present = true;
            note.ieText.Value = "hello queue";
            // Send takes the destination name, not the queue, and the label travels with the
            // message.
            lock (cynotor.ng.synchronization)
                cynotor.ng.msmq.Send(name, note, "note label");

            string label;
            Assert.Equal("hello queue", Queues.Receive<Note>(queue, out label).ieText.Value.Value);
            Assert.Equal("note label", label);

            var stats = new MQStatisticsList();
            // The statistics can lag behind delivery, so they are polled up to 50 times, 100 ms
            // apart, until the send is counted.
            for (int i = 0; i < 50; i++)
                {
                lock (cynotor.ng.synchronization)
                    cynotor.ng.msmq.GetStats(stats);
                // Single throws unless exactly one statistics entry carries this destination name.
                if (stats.Single(s => s.DestinationName == name).MessagesSend == 1)
                    break;
                Thread.Sleep(100);
                }
            var stat = stats.Single(s => s.DestinationName == name);
            Assert.Equal(1UL, stat.MessagesSend);
            // After one send, one message has passed through the sender's in-memory queue and none
            // is left waiting in it.
            Assert.Equal(1UL, stat.MemQueueProcessed);
            Assert.Equal(0UL, stat.MemQueueInMemory);
            Assert.EndsWith("127.0.0.1\\Private$\\" + queue, stat.Path);
            }

        [Fact]
        public void DatabaseMessageDecodesBackToWhatWasAdded()
            {
            string name = Unique("Dbs");
            string queue = Destination(name);
            lock (cynotor.ng.synchronization)
                {
                // IgnoreDuplicate set here appears on the decoded side as a present
                // ieIgnoreDuplicate IE.
                var message = new DatabaseMessage() { IgnoreDuplicate = true };
                var insert = message.AddNonQuery("INSERT INTO T (A, B) VALUES (?, ?)");
                // The first two arguments are row and column: column 0 takes strings and column 1
                // ints, over rows 0 and 1. The decoded side reads parameter table 0 as the string
                // column and table 1 as the int column.
                insert.SetParameter_String(0, 0, "first");
                insert.SetParameter_Int(0, 1, 7);
                // A null string is expected to arrive as the null flag for row 1 of the string
                // column.
                insert.SetParameter_String(1, 0, null);
                insert.SetParameter_Int(1, 1, 8);
                var query = message.CreateQuery("SELECT A FROM T WHERE B = ? AND C < ?");
                // Query parameters are appended in order, so the big integer becomes table 0 and
                // the time becomes table 1.
                query.AddParameter_BigInt(8);
                query.AddParameter_Time(new DateTime(2020, 1, 2, 13, 14, 15));
                message.Send(name, "test");
                }

            string label;
            // The queue is read into the private form of the message, which exposes the IEs the
            // sender built.
            var got = Queues.Receive<PrivateDatabaseMessage>(queue, out label);
            // The text given to Send is expected at the end of the queue label, in parentheses.
            Assert.EndsWith("(test)", label);
            Assert.True(got.ieIgnoreDuplicate.Present);
            Assert.False(got.ieSandBoxAction.Present);
            Assert.Equal(cynotor.ng.ApplicationName, got.ieClientIdentification.sClientProcessName.Value);
            // The single INSERT comes back as the one transaction entry.
            var nonQuery = Assert.Single(got.ieTransaction);
            Assert.Equal("INSERT INTO T (A, B) VALUES (?, ?)", nonQuery.sQuery.Value);
            Assert.Equal(PrivateDatabaseMessage.EColumnType.ctString, nonQuery.arrParameterTable[0].eColumnType.Value);
            Assert.Equal("first", nonQuery.arrParameterTable[0].arrRowString[0].Value);
            Assert.True(nonQuery.arrParameterTable[0].arrRowIsNullValue[1].Value);
            // Both int values come back in the big-integer row array, in row order.
            Assert.Equal(new[] { 7L, 8L }, nonQuery.arrParameterTable[1].arrRowBigInt.Select(v => v.Value));
            Assert.Equal("SELECT A FROM T WHERE B = ? AND C < ?", got.ieQuery.sQuery.Value);
            Assert.Equal(PrivateDatabaseMessage.EColumnType.ctBigInt, got.ieQuery.arrParameterTable[0].eColumnType.Value);
            Assert.Equal(8L, got.ieQuery.arrParameterTable[0].arrRowBigInt[0].Value);
            var time = got.ieQuery.arrParameterTable[1].arrRowDateTime[0];
            // Only the time of day is compared.
            Assert.Equal(new[] { 13, 14, 15 }, new[] { time.Hour, time.Minute, time.Second });
            }

        [Fact]
        public void ElasticMessageDecodesBackToWhatWasAdded()
            {
            string name = Unique("Elastic");
            string queue = Destination(name);
            lock (cynotor.ng.synchronization)
                {
                var message = new ElasticMessage();
                // The arguments are, in order, the JSON document, the operation, the default
                // index, the type and the id. The id is expected in an IE of its own.
                message.AddElasticIndexMessage("{\"a\":1}", "index", "events", "event", "id-7");
                message.Send(name);
                }

            string label;
            var got = Queues.Receive<PrivateElasticMessage>(queue, out label);
            Assert.EndsWith("(ElasticMessage)", label);
            Assert.Equal("{\"a\":1}", got.ieElasticIndex.sJsonData.Value);
            Assert.Equal("index", got.ieElasticIndex.sOperator.Value);
            Assert.Equal("events", got.ieElasticIndex.sDefaultIndex.Value);
            Assert.Equal("event", got.ieElasticIndex.sType.Value);
            Assert.Equal("id-7", got.ieElasticIndexId.sId.Value);
            Assert.False(got.ieNotBulkable.Present);
            }

        [Fact]
        public void LoadBalanceGroupSpreadsMessagesOverItsQueues()
            {
            string name = Unique("Spread");
            // Two entries share the name and the group "group" but point at different queues, each
            // keyed by its own queue.
            string first = Destination(name, name.ToLower() + "_a", "group");
            string second = Destination(name, name.ToLower() + "_b", "group");
            var note = new Note();
            note.ieText.Present = true;
            // The same Note is reused, and each Send is expected to carry the text it held at the
            // time of that call.
            for (int i = 0; i < 4; i++)
                {
                note.ieText.Value = "n" + i;
                lock (cynotor.ng.synchronization)
                    cynotor.ng.msmq.Send(name, note, "spread");
                }

            // two to each queue (which two depends on the order the in-memory queue hands them out)
            string label;
            // Reads two messages from each queue. The Select runs only when the assertion
            // enumerates it, and each Receive waits up to ten seconds.
            var received = new[] { first, first, second, second }.Select(q => Queues.Receive<Note>(q, out label).ieText.Value.Value);
            // Sorting makes the check independent of which queue received which text.
            Assert.Equal(new[] { "n0", "n1", "n2", "n3" }, received.OrderBy(t => t));
            }

        /// <summary>Send from a thread of its own waits while a configuration callback holds the framework lock.</summary>
        [Fact]
        public void SendFromAWorkerThreadWaitsForTheFrameworkLock()
            {
            string name = Unique("Worker");
            string queue = Destination(name);
            var note = new Note();
            note.ieText.Present = true;
            note.ieText.Value = "from a worker";
            // Send runs on a thread of its own and does not take the lock itself.
            var worker = new Thread(() => cynotor.ng.msmq.Send(name, note, "worker"));
            lock (cynotor.ng.synchronization)
                {
                worker.Start();
                // While this thread holds the lock, the worker must still be running after 500 ms.
                Assert.False(worker.Join(500), "Send went on while the lock was held");
                }
            // Once the lock is released, the worker has ten seconds to finish.
            Assert.True(worker.Join(10000));
            string label;
            Assert.Equal("from a worker", Queues.Receive<Note>(queue, out label).ieText.Value.Value);
            }

        /// <summary>
        /// An edited "connections\msmq" entry that keeps its queue and address still delivers, also
        /// once the destination it replaced has stopped.
        /// </summary>
        [Fact]
        public void EditedEntryKeepingItsQueueStillDelivers()
            {
            string name = Unique("Edited");
            string queue = Destination(name);
            // A second bind set with the same name and queue, passed as the changed entry.
            object binding = Binding(name, queue, "");
            // ISubScribe_Changed receives the old bind set and the new one for the same key.
            lock (cynotor.ng.synchronization)
                typeof(ISubScribe<>).MakeGenericType(binding.GetType()).GetMethod("ISubScribe_Changed").Invoke(cynotor.ng.msmq, new object[] { null, null, EConfigLocation.MACHINE_SYSTEM, "connections\\msmq\\" + queue, binding, Binding(name, queue, "") });
            // Gives the replaced destination a second to stop before the send.
            Thread.Sleep(1000); // the replaced destination stops
            var note = new Note();
            note.ieText.Present = true;
            note.ieText.Value = "after the edit";
            lock (cynotor.ng.synchronization)
                cynotor.ng.msmq.Send(name, note, "edited");
            string label;
            Assert.Equal("after the edit", Queues.Receive<Note>(queue, out label).ieText.Value.Value);
            }

        /// <summary>
        /// Exit ends every subscription that Init made: a "connections\msmq" entry that the
        /// management service sends afterwards no longer reaches the stopped sender.
        /// </summary>
        [Fact]
        public void ExitEndsEverySubscriptionOfInit()
            {
            // A separate MQSender created through its non-public constructor, so its subscriptions
            // can be ended without touching the framework's own sender.
            var sender = (MQSender)Activator.CreateInstance(typeof(MQSender), true);
            lock (cynotor.ng.synchronization)
                typeof(MQSender).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(sender, null);
            // Init and Exit are non-public and called by reflection; Exit is expected to end every
            // subscription that Init made.
            typeof(MQSender).GetMethod("Exit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(sender, null);

            // The configuration implementation is internal and is reached through its static
            // Instance field.
            Type type = typeof(cynotor).Assembly.GetType("Cynotor.Ng.ConfigurationV2.Private.ConfigurationImplementation", true);
            object configuration = type.GetField("Instance").GetValue(null);
            // The key is the machine-system location prefix followed by "connections\msmq\" and a
            // unique name.
            string key = type.GetMethod("GetLocationString").Invoke(configuration, new object[] { EConfigLocation.MACHINE_SYSTEM }) + "connections\\msmq\\" + Unique("late");
            // A configuration message with three insert elements under that key, one per value
            // name, shaped as the management service would send a new entry.
            var message = new ManagementServiceMessage();
            message.CMessageType.Present = true;
            message.CMessageType.eMessageType.Value = ManagementServiceMessage.EMessageType.eMT_CONFIGURATION;
            foreach (var value in new[] { Tuple.Create("name", "Late"), Tuple.Create("remotequeue", "late_q"), Tuple.Create("remoteaddress", "127.0.0.1") })
                {
                var element = new ManagementServiceMessage.StringDataElement();
                element.Present = true;
                element.eOperation.Value = ManagementServiceMessage.EOperation.eO_INSERT;
                element.sKey = key;
                element.sValueName = value.Item1;
                element.sData = value.Item2;
                message.arrStringData.Add(element);
                }
            lock (cynotor.ng.synchronization)
                type.GetInterface("IManagementServiceConnection", true).GetMethod("IManagementServiceConnection_MessageRxd").Invoke(configuration, new object[] { message });

            var stats = new MQStatisticsList();
            lock (cynotor.ng.synchronization)
                sender.GetStats(stats);
            // An empty list means the stopped sender took no destination from the late entry.
            Assert.Empty(stats);
            }
        }
    }
