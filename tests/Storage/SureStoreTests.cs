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
            Environment.SetEnvironmentVariable("MSMQ_QUEUE_DIRECTORY", Path.Combine(Path.GetTempPath(), "cynotor-msmq-" + Guid.NewGuid().ToString("N")));
            Framework.Start();
            }

        class Client : IWriter<StoredMessage>, IReader<StoredMessage>
            {
            public readonly ManualResetEventSlim Written = new ManualResetEventSlim();
            public readonly List<string> Read = new List<string>();
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            public int AbortFirst;

            public void IWriter_Success(object systemReferenceWriter, object clientReference)
                {
                Written.Set();
                }

            public void IWriter_Error(object systemReferenceWriter, object clientReference, StoredMessage message, string description)
                {
                }

            public void IReader_Data(object systemReferenceReader, object clientReference, Data<StoredMessage> data)
                {
                lock (Read)
                    Read.Add(data.Message.ieOrder.Text.Value + "/" + data.Message.ieOrder.Number.Value);
                if (AbortFirst-- > 0)
                    data.Abort(100);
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
            message.ieOrder.Present = true;
            message.ieOrder.Text = text;
            message.ieOrder.Number = number;
            return message;
            }

        object Run(Client client, string text, int number)
            {
            var store = cynotor.ng.storage.surestore;
            store.Start<StoredMessage>("Orders" + Guid.NewGuid().ToString("N").Substring(0, 6), out object reference);
            store.writer.Start(reference, client, null, out object writer, Order(text, number));
            Assert.True(client.Written.Wait(10000), "not written");
            store.reader.Start<StoredMessage>(reference, client, null, out object reader);
            Assert.True(client.Done.Wait(15000), "not read");
            return reference;
            }

        [Fact]
        public void WrittenMessageIsReadAndCommitted()
            {
            var client = new Client();
            object reference = Run(client, "first", 1);
            Thread.Sleep(300);
            Assert.Equal(new[] { "first/1" }, client.Read);
            Assert.Equal(0, cynotor.ng.storage.surestore.MessagesInStore(reference));
            cynotor.ng.storage.surestore.Cancel(reference);
            }

        [Fact]
        public void AbortedMessageIsDeliveredAgain()
            {
            var client = new Client() { AbortFirst = 1 };
            object reference = Run(client, "again", 2);
            Assert.Equal(new[] { "again/2", "again/2" }, client.Read);
            cynotor.ng.storage.surestore.Cancel(reference);
            }
        }
    }
