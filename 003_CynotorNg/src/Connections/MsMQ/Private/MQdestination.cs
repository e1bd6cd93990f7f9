namespace Cynotor.Ng.Connections.MsMQ.Private
{
    using System;
    using System.Net;
    using System.Messaging;

    /// <summary>
    /// Outbound connection to one private queue. Creating it purges that queue before the
    /// constructor returns.
    /// </summary>
    class MQDestination
    {
        private MessageQueue _mq;
        private bool _bFlushAll;

            /// <summary>
            /// Starts a MS MQ connection to a certain MS MQ mq on given address
            /// </summary>
            /// <param name="sName"></param>
            /// <param name="sQueueName"></param>
            /// <param name="sQueueAddress"></param>
            /// <param name="bFlushAll"></param>
            public MQDestination(string sName, string sQueueName, string sQueueAddress, bool bFlushAll)
            {
                QueueName = sQueueName;
                QueueAddress = sQueueAddress;
                Name = sName;
                TotalSent = 0;
                _bFlushAll = bFlushAll;

                // create outbound MQ Connection
                _mq = new MessageQueue(GetPath(sQueueAddress, sQueueName));
                // The purge runs before the constructor returns, so the queue is emptied before any
                // message can be sent.
                Purge();
            }

            /// <summary>
            /// Stop mq channel and close connection to it
            /// </summary>
            public void Close()
            {
                try
                {
                    // Errors on close are ignored so that shutdown goes on.
                    _mq.Close();
                }
                catch
                {
                    // ignore
                }
            }

            /// <summary>
            /// Purge a queue
            /// </summary>
            public void Purge()
            {
                try
                {
                    // A separate handle is opened with admin access, because the send handle
                    // cannot purge.
                    var mq = new MessageQueue(GetPath(QueueAddress, QueueName), QueueAccessMode.ReceiveAndAdmin);
                    mq.Purge();
                }
                catch (Exception e)
                {
                    // Logging is done under the shared synchronization lock, because this runs on
                    // the purge thread.
                    lock (cynotor.ng.synchronization)
                    {
                        cynotor.ng.logtrace.Log("Could not purge queue {0} @ {1}: {2}", QueueName, QueueAddress, e.GetAllMessages());
                    }
                }
            }

            /// <summary>
            /// Send a message to the remote MS MQ mq
            /// </summary>
            /// <param name="mqMessage"></param>
            public void Send(MQmessage mqMessage)
            {
                // When flush-all is set, messages are dropped without being sent or counted.
                if (!_bFlushAll)
                {
                    _mq.Send(
                        mqMessage.Message,  // body
                        mqMessage.MessageHeader, // header
                        MessageQueueTransactionType.Single); // Transactional message

                    this.TotalSent++;
                }
            }

            public UInt32 OutboundCount { get { return MessageQueueExtensions.GetOutboundCount(QueueAddress, QueueName); } }

            public string QueueName { get; private set; }

            public string QueueAddress { get; private set; }

            public string Name { get; private set; }

            public string Path { get { return _mq.Path.Replace("FormatName:", ""); } }

            public bool Open
            {
                get
                {
                    // Refresh reloads the queue properties so that CanWrite reflects the current
                    // state.
                    _mq.Refresh();
                    return _mq.CanWrite;
                }
            }

            public UInt64 TotalSent { get; private set; }

            /// <summary>
            /// Get fully qualified name for a name and address
            /// </summary>
            /// <param name="sAddress"></param>
            /// <param name="sQueueName"></param>
            /// <returns></returns>
            private string GetPath(string sAddress, string sQueueName)
            {
                // IP addresses use the TCP protocol, and anything that fails to parse as an IP
                // address uses OS: naming.
                try
                {
                    var ipAddress = IPAddress.Parse(sAddress);
                    return $"FormatName:DIRECT=TCP:{ipAddress.ToString()}\\Private$\\{sQueueName.ToLower()}";
                }
                catch (Exception)
                {
                    return $"FormatName:DIRECT=OS:{sAddress}\\Private$\\{sQueueName.ToLower()}";
                }
            }
    }
}
