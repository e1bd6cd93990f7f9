/*
 * Wraps one local private MSMQ queue. The constructor creates it as transactional, or attaches to
 * it when it already exists. It then refuses any queue it cannot read or write, or that is not
 * transactional. The formatter is set last, so every later receive or peek through mqueue uses
 * MQByteBufferFormatter. Send and Count both rely on the queue opened here.
 */
using System;
using System.Messaging;
using Cynotor.Ng.Connections.MsMQ;

namespace Cynotor.Ng.Storage.SureStore.Private
{
    class MQ
    {
        public MQ( string QueueName )
        {
            Name = (string)QueueName.Clone();

            string MqFullyQualifiedName = ".\\Private$\\" + Name;
            try
            {
                // The second argument creates the queue as transactional, which the single-message
                // sends below and the Transactional check rely on.
                mqueue = MessageQueue.Create( MqFullyQualifiedName, true );
                // Rights are granted only when this call created the queue; a queue that already
                // exists keeps whatever rights it has.
                mqueue.SetPermissions( "everyone", MessageQueueAccessRights.PeekMessage | MessageQueueAccessRights.WriteMessage | MessageQueueAccessRights.GetQueueProperties | MessageQueueAccessRights.GetQueuePermissions );
                mqueue.SetPermissions( "anonymous logon", MessageQueueAccessRights.PeekMessage | MessageQueueAccessRights.WriteMessage | MessageQueueAccessRights.GetQueueProperties | MessageQueueAccessRights.GetQueuePermissions );
            }
            catch( MessageQueueException e )
            {
                // Only QueueExists is recovered from; any other queue error is rethrown as a plain
                // Exception carrying just the message text.
                if( e.MessageQueueErrorCode != MessageQueueErrorCode.QueueExists )
                {
                    throw new Exception( e.Message );
                }
                else
                {
                    mqueue = new MessageQueue( MqFullyQualifiedName );
                }
            }
            if( !mqueue.CanRead )
                throw new Exception( string.Format( "Queue [{0}] has no read access?", Name ) );
            if( !mqueue.CanWrite )
                throw new Exception( string.Format( "Queue [{0}] has no write access?", Name ) );
            // A queue that already existed without transactions ends up here, since it was
            // attached to rather than created.
            if( !mqueue.Transactional )
                throw new Exception( string.Format( "Queue [{0}] is not transactional, probably not created by this program", Name ) );

            mqueue.Formatter = new MQByteBufferFormatter();
        }

        public MessageQueue mqueue { get; private set; }
        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
        public void Send( Message m )
        {
            // Single wraps the send in its own internal transaction, as a transactional queue
            // requires.
            mqueue.Send( m, MessageQueueTransactionType.Single );
        }

        public int Count
        {
            get
            {
                uint count;
                count = MessageQueueExtensions.GetLocalCount( Name );
                // UInt32.MaxValue is treated as meaning no count is available.
                if( count == UInt32.MaxValue )
                {
                    try
                    {
                        // A zero-timeout Peek throws when the queue is empty; any exception is
                        // ignored because only the second count read matters.
                        mqueue.Peek( new TimeSpan( 0 ) );
                    }
                    catch
                    {
                    }
                    count = MessageQueueExtensions.GetLocalCount( Name );
                    // There is still no count after the retry, so -1 tells the caller the count is
                    // unknown.
                    if( count == UInt32.MaxValue )
                        return -1;
                }
                // Clamps instead of overflowing: a count of 3,000,000,000 returns 2,147,483,647.
                return (count > Int32.MaxValue) ? Int32.MaxValue : Convert.ToInt32( count );
            }
        }
    }

}
