/*
 * Builds from one base name the four queues a store uses (work, retry, crash and failed), each
 * opened or created through MQ, and closes their underlying queues together.
 */
using Cynotor.Ng.Configuration;

namespace Cynotor.Ng.Storage.SureStore.Private
{
    class MQset
    {
        public MQset( string QueueName )
        {
            // Instance "0" keeps the bare name; any other instance appends its id first, so
            // "Orders" on instance "2" gives "Orders2", "Orders2$Retry", "Orders2$Crash" and
            // "Orders2$Fail".
            if( cynotor.ng.ApplicationInstance == "0" )
            {
                MQ_Work = new MQ( QueueName );
                MQ_Retry = new MQ( QueueName + "$Retry" );
                MQ_Crash = new MQ( QueueName + "$Crash" );
                MQ_Failed = new MQ( QueueName + "$Fail" );
            }
            else
            {
                MQ_Work = new MQ( QueueName + cynotor.ng.ApplicationInstance );
                MQ_Retry = new MQ( QueueName + cynotor.ng.ApplicationInstance + "$Retry" );
                MQ_Crash = new MQ( QueueName + cynotor.ng.ApplicationInstance + "$Crash" );
                MQ_Failed = new MQ( QueueName + cynotor.ng.ApplicationInstance + "$Fail" );
            }
        }
        public MQ MQ_Work { get; private set; }
        public MQ MQ_Retry { get; private set; }
        public MQ MQ_Crash { get; private set; }
        public MQ MQ_Failed { get; private set; }
        /// <summary>
        /// Closes the MessageQueue of each of the four queues in turn.
        /// </summary>
        public void Close()
        {
            MQ_Work.mqueue.Close();
            MQ_Retry.mqueue.Close();
            MQ_Crash.mqueue.Close();
            MQ_Failed.mqueue.Close();
        }
    }
}
