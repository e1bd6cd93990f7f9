/*
 * An in-memory queue of T served by its own background thread. Writers add at either end. Readers
 * either poll with ReadHead or ReadTail, or register a one-shot ElementRequest that the thread
 * answers with Data for one element, or with Stopped once the queue is stopped and empty. Every
 * state change sets a manual-reset event. The thread wakes, resets the event under the shared lock
 * cynotor.ng.synchronization, and pairs waiting requests with elements from the head. After Stop,
 * once the elements run out, the thread sets _bReadEnded, closes the event and exits.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Collections;

namespace Cynotor.Ng.MemQueue.Private
{
    internal class MemQueue<T>
    {

        public MemQueue()
        {
            // One thread per queue. It runs until Stop has been called and the elements are
            // drained.
            new Thread( () => ReadThread() ).Start();
        }

        /// <summary>
        /// Declare the queue as closed. Elements still in the queue will be sent
        /// to the clients, then they will be called back with a close.
        /// Any element added after stoppped has been called will cause a panic.
        /// </summary>
        /// <param name="ClientReference">Will be passed to each client with the close indication.</param>
        public void Stop( object ClientReference )
        {
            // The client reference is stored before the flag is raised, so the thread has it when
            // it sends Stopped.
            _itfClientRef = ClientReference;
            _bIsStopped = true;
            _event.Set();
        }

        public void AddTail( T element )
        {
            // Writes after Stop throw a plain Exception instead of being queued.
            if ( _bIsStopped )
            {
                throw new Exception( "Written to queue after is was stopped??" );
            }
            {
                _qElements.AddLast( element );
                _event.Set();
            }
        }

        /// <summary>
        /// Used by Reader.UnRead to put an element back so the next head read returns it.
        /// </summary>
        public void AddHead( T element )
        {
            if ( _bIsStopped )
            {
                throw new Exception( "Written to queue after is was stopped??" );
            }
            {
                _qElements.AddFirst( element );
                _event.Set();
            }
        }

        /// <summary>
        /// This is for debugging & tuning purpose.
        /// </summary>
        /// <returns></returns>
        public int Count
        {
            get { return _qElements.Count; }
        }

        public EReadResult ReadHead(out T element)
        {
            // Non-blocking read. Empty and running gives NoElements. Empty and stopped gives
            // Stopped, and also wakes the thread so pending requests get their Stopped callback.
            // The _bReadEnded check is there because the event is closed once the thread ends.
            if (_qElements.Count == 0)
            {
                element = default(T);
                if (!_bIsStopped)
                {
                    return EReadResult.NoElements;
                }
                if (!_bReadEnded)
                {
                    _event.Set();
                }
                return EReadResult.Stopped;
            }
            else
            {
                element = _qElements.First();
                _qElements.RemoveFirst();
                return EReadResult.ElementRead;
            }
        }

        /// <summary>
        /// Like ReadHead, but takes the newest element from the tail.
        /// </summary>
        public EReadResult ReadTail( out T element )
        {
            if ( _qElements.Count == 0 )
            {
                element = default(T);
                if ( !_bIsStopped )
                {
                    return EReadResult.NoElements;
                }
                if ( !_bReadEnded )
                {
                    _event.Set();
                }
                return EReadResult.Stopped;
            }
            else
            {
                element = _qElements.Last();
                _qElements.RemoveLast();
                return EReadResult.ElementRead;
            }
        }

        public void StartRead( IMemQueueReader<T> Itf, object ClientReference, out object SystemReference )
        {
            ElementRequest<T> elementRequest = new ElementRequest<T>( Itf, ClientReference );
            SystemReference = elementRequest;
            // Signals the event, so elements already queued are delivered without waiting for the
            // next write, unread or stop.
            _qRequest.Enqueue( elementRequest );
            // Skipped once the thread has ended, because the event is closed by then.
            if ( !_bReadEnded )
            {
                _event.Set();
            }
        }

        /// <summary>
        /// Only sets the flag. The request stays queued until the thread dequeues and discards it.
        /// </summary>
        public void CancelRead( object SystemReference )
        {
            ( SystemReference as ElementRequest<T> ).Cancelled = true;
        }



        #region implementation

        /// <summary>
        /// The thread that deliver the element and call back the reader.
        /// </summary>
        void ReadThread()
        {
            while ( true )
            {
                // A ManualResetEvent stays signalled until Reset, so signals that come while the
                // thread is busy are not lost.
                _event.WaitOne();
                lock ( cynotor.ng.synchronization )
                {
                    // Resetting before delivering, inside the lock, means a Set that arrives
                    // during delivery triggers one more pass. Resetting after delivering would
                    // erase it.
                    _event.Reset();
                    DeliverWhatIsPossible();
                    // The thread ends only when stopped and empty; a stopped queue that still
                    // holds elements keeps serving requests.
                    if ( _bIsStopped && _qElements.Count == 0 )
                    {
                        _bReadEnded = true;
                        _event.Close();
                        break;
                    }
                }
            }
        }

        void DeliverWhatIsPossible()
        {
            while ( true )
            {
                if ( _qElements.Count == 0 )
                {
                    // Once stopped and empty, each non-cancelled pending request gets Stopped with
                    // the reference from Stop, and cancelled ones are dropped silently.
                    if ( _bIsStopped )
                    {
                        while ( _qRequest.Count > 0 )
                        {
                            ElementRequest<T> Elem = _qRequest.Dequeue();
                            if ( !Elem.Cancelled)
                            {
                                Elem.Itf.Stopped(this, _itfClientRef);
                                Elem.ClientReference = null;
                                Elem.Itf = null;
                            }
                        }
                    }
                    return;
                }
                // Example: with requests [A cancelled, B] and elements [x, y], A is discarded, B
                // receives x, and the next pass finds no requests and breaks with y still queued.
                if ( _qRequest.Count > 0 )
                {
                    ElementRequest<T> Elem;
                    bool bOk = false;
                    do
                    {
                        Elem = _qRequest.Dequeue();
                        bOk = !Elem.Cancelled;
                    } while ( !bOk && _qRequest.Count > 0 );
                    if ( bOk )
                    {
                        T Element = _qElements.First();
                        _qElements.RemoveFirst();

                        // The callback runs while the shared lock is held, and each request
                        // receives only one element.
                        Elem.Itf.Data(this, Elem.ClientReference, Element);
                        Elem.ClientReference = null;
                        Elem.Itf = null;
                    }
                }
                else
                {
                    break;
                }
            }
        }


        bool _bIsStopped = false;

        /// <summary>
        /// Set only by the thread just before it closes the event. Other methods check it before
        /// calling Set.
        /// </summary>
        bool _bReadEnded = false;

        /// <summary>
        /// The reference from Stop, passed to every Stopped callback.
        /// </summary>
        object _itfClientRef;

        Queue<ElementRequest<T>> _qRequest = new Queue<ElementRequest<T>>();

        /// <summary>
        /// A LinkedList so that elements can be added and removed at both ends.
        /// </summary>
        LinkedList<T> _qElements = new LinkedList<T>();

        System.Threading.ManualResetEvent _event = new ManualResetEvent( false ); 
        #endregion
    }
}
