namespace Cynotor.Queues
{
    using System;
    using System.Collections.Generic;
    using System.Net.Sockets;
    using System.Threading;

    /// <summary>
    /// Generic thread safe queue interface.
    /// </summary>
    /// <remarks>Thread Safety: The type implements all members and all instances of the type as thread-safe.</remarks>
    public class CynotorQueue<T>
    {
        // FIFO queue to be used.
        private Queue<T> myqueue;
        /// <summary>
        /// Guarded by the lock on myqueue, like every access to the queue. Reset and Clear keep the
        /// same Queue instance, so the lock object never changes.
        /// </summary>
        private bool bShutdown;

        // Response callback function pointer. Callback will not be made if queue if not StartAutoDequeue started
        public delegate void DequeuedCallback(T tItem);
        /// <summary>
        /// Raised on the reader thread, one item at a time. An exception from a handler ends the
        /// reader loop.
        /// </summary>
        public event DequeuedCallback Dequeued;

        /// <summary>
        /// Manual reset: Write and SignalEnd set it, and only a Read on an empty queue resets it. A
        /// set event therefore wakes every waiting reader.
        /// </summary>
        private ManualResetEvent qEvent = new ManualResetEvent(false);

        /// <summary>
        /// The CynotorQueue class is a first-in, first-out (FIFO) container of objects.
        /// The queue can be shut down with SignalEnd and reinitalized with Reset.
        /// With StartAutoDequeue a background thread of the framework's thread pool reads the queue
        /// and raises Dequeued for each item.
        /// </summary>
        /// <param name="capacity">Initial capacity of the queue</param>
        public CynotorQueue(int capacity)
        {
            myqueue = new Queue<T>(capacity);
            bShutdown = false;
        }

       /// <summary>
       /// Start a background thread that reads the queue and raises Dequeued for each item
       /// until the queue is shut down.
       /// </summary>
        public void StartAutoDequeue()
        {
            lock(myqueue)
            {
                // Each call starts another reader, and several readers then compete for items. The
                // lock does not prevent a second start.
                cynotor.ng.threadpool.StartThread(string.Format("Framework CynotorQueue for {0}", typeof(T)), delegate() { readQueue(); });                
            }
        }

        /// <summary>
        /// Background reader loop... not called by any user directly
        /// </summary>
        private void readQueue()
        {
            T t = default(T);

            // Stops only on shutdown with the queue drained. eTimeout, when another reader took the
            // item that woke this one, just waits again.
            EReadResult eResult;
            while (!(eResult = this.Read(out t)).Equals(EReadResult.eShutdown))
            {
                // Without a subscriber the item is still dequeued and dropped.
                if (eResult.Equals(EReadResult.eOk) && Dequeued != null)
                {
                    this.Dequeued(t);
                }
            }
        }

       /// <summary>
       /// Put task into the queue (called by user)
       /// </summary>
       /// <param name="tObject">an object presenting task, can be anything serialized</param>
       /// <returns>True, if queue was put into queue, false otherwise</returns>
        public bool Write(T tObject)
        {
            lock (myqueue)
            {
                // Once SignalEnd has run, writes are refused until Reset.
                if (bShutdown)
                {
                    return false;
                }

                myqueue.Enqueue(tObject);
                qEvent.Set();
            }
            return true;

        }

       /// <summary>
       /// Read one task from the queue (normally called by user or by StartAutoDequeue subrecries)
       /// Waits without timeout until a task is available or the queue is shut down.
       /// </summary>
       /// <param name="tObject">out tObject that was read</param>
       /// <returns>
       /// eShutdown queue task is shutdown
       /// eOK everything is fine, new task was read from the queue
       /// </returns>
        public EReadResult Read(out T tObject)
        {
            return Read(out tObject, -1);
        }

       /// <summary>
       /// Read one task from the queue (normally called by user)
       /// </summary>
        /// <param name="tObject">out tObject that was read</param>
        /// <param name="iWaitTime">maximun time in milliseconds to wait to read a task from the queue, -1 waits without timeout</param>
       /// <returns>
       /// eTimeout queue is empty up to response timeout
       /// eShutdown queue task is shutdown
       /// eOK everything is fine, new task was read from the queue
       /// </returns>
        public EReadResult Read(out T tObject, int iWaitTime)
        {
            tObject = default(T);

            lock (myqueue)
            {
                // Items are handed out before shutdown is reported, so readers still drain what
                // was written before SignalEnd.
                if (myqueue.Count > 0)
                {
                    tObject = myqueue.Dequeue();
                    return EReadResult.eOk;
                }

                // Queue is empty, return
                if (bShutdown)
                {
                    // Queue is totally closed
                    return EReadResult.eShutdown;
                }

                // A wait time of 0 only polls.
                if (iWaitTime.Equals(0))
                {
                    return EReadResult.eTimeout;
                }

                // Nothing to return reset the blocking event
                qEvent.Reset();
            }

            // The wait is outside the lock so Write and SignalEnd can get in. A value of -1 waits
            // forever.
            if (!qEvent.WaitOne(iWaitTime))
            {
                return EReadResult.eTimeout;
            }

            // Checked again, because another reader may have taken the item or the wake came from
            // SignalEnd.
            lock (myqueue)
            {
                if (myqueue.Count > 0)
                {
                    tObject = myqueue.Dequeue();
                    return EReadResult.eOk;
                }

                return bShutdown ? EReadResult.eShutdown : EReadResult.eTimeout;
            }
        }



        /// <summary>
        /// Shutdown this Queue i.e. no new messages are accepted. Remaining messages can still be read.
        /// </summary>
        public void SignalEnd()
        {
            lock (myqueue)
            {
                bShutdown = true;
                qEvent.Set();
            }
        }

        /// <summary>
        /// Reset the Queue. New threads can be started and reusedn after SignalEnd.
        /// </summary>
       public void Reset()
        {
            lock (myqueue)
            {
                // Items still pending after SignalEnd are discarded. Readers that already returned
                // on eShutdown are not restarted, so StartAutoDequeue must be called again.
                bShutdown = false;
                myqueue.Clear();
            }
        }

        /// <summary>
        /// Number of items in the queue. Info value from the Queue to be used by user.
        /// </summary>
        public int Count
        {
            get
            {
                lock(myqueue)
                {
                    return myqueue.Count;
                }
            }
        }

        /// <summary>
        /// Clear the Queue
        /// </summary>
        public void Clear()
        {
            lock(myqueue)
            {
                myqueue.Clear();
            }
        }
        
        public void Close()
        {
            Clear();
            // After this, Write, SignalEnd and a waiting Read would use a disposed event, so Close
            // must be the last call.
            qEvent.Close();
            qEvent.Dispose();
        }
    }
}
