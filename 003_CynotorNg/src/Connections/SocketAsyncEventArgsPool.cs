using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections
{
    public static class SocketAsyncEventArgsExtensions
    {
        public static bool TraceDisabled(this SocketAsyncEventArgs arg)
        {
            return (arg.UserToken as SocketAsyncEventArgsUserToken).TraceDisabled;
        }

        public static object Owner(this SocketAsyncEventArgs arg)
        {
            return (arg.UserToken as SocketAsyncEventArgsUserToken).Owner;
        }
    }

    /// <summary>
    /// Stored in SocketAsyncEventArgs.UserToken
    /// </summary>
    internal class SocketAsyncEventArgsUserToken
    {
        public object Owner { get; set; }                               // which class instance
        public EventHandler<SocketAsyncEventArgs> eventhandler;         // which callback (this ought to have been part of the pool)
        public Activity Activity { get; set; }                          // which activity
        public byte[] DataBuffer { get; set; }                          // used for faster memory pool solution (.Send and .Rx reuse the same DataBuffer)
        public bool TraceDisabled { get; set; }                         // inherit transparently from TraceDisabler class instances
    }

    /// <summary>
    /// A single process-wide pool of SocketAsyncEventArgs with no locking of its own, so callers
    /// must serialize Pop and Push. _TotalSize counts every object ever created; _InUse counts the
    /// ones handed out.
    /// </summary>
    public class SocketAsyncEventArgsPool
    {
        public int _TotalSize;                      // serves both as stack size
        public int _InUse;                          // and monitor of memory pool operation

        public static SocketAsyncEventArgsPool Instance { get { return _instance; } }
        public static Stack<SocketAsyncEventArgs> _stack = new Stack<SocketAsyncEventArgs>();

        private static SocketAsyncEventArgsPool _instance = new SocketAsyncEventArgsPool();

        private SocketAsyncEventArgsPool()
        { }

        ~SocketAsyncEventArgsPool()
        {
            while (_stack.Count > 0)
            {
                _stack.Pop().Dispose();
            }
        }

        internal SocketAsyncEventArgs Pop(object Owner, Activity activity, EventHandler<SocketAsyncEventArgs> e)
        {
            return Pop(Owner, activity, e, null, null, null);
        }

        internal SocketAsyncEventArgs Pop(object Owner, Activity activity, EventHandler<SocketAsyncEventArgs> e, byte[] Data, int DataSize)
        {
            return Pop(Owner, activity, e, Data, DataSize, null);
        }

        internal SocketAsyncEventArgs Pop(object Owner, Activity activity, EventHandler<SocketAsyncEventArgs> e, int BufferSize)
        {
            return Pop(Owner, activity, e, null, null, BufferSize);
        }

        private SocketAsyncEventArgs Pop(object Owner, Activity activity, EventHandler<SocketAsyncEventArgs> e, byte[] Data, int? DataSize, int? BufferSize)
        {
            SocketAsyncEventArgs result = null;

            // No available items in stack, create a new item
            if (_stack.Count == 0)
            {
                _TotalSize++;
                result = new SocketAsyncEventArgs();
                result.UserToken = new SocketAsyncEventArgsUserToken();
            }
            // or use an available item
            else
            {
                result = _stack.Pop();
            }
            _InUse++;

            SocketAsyncEventArgsUserToken userToken = result.UserToken as SocketAsyncEventArgsUserToken;

            userToken.Owner = Owner;
            userToken.TraceDisabled = TraceDisabler.Active;
            userToken.eventhandler = e;
            userToken.Activity = activity;      // static
            // Subscribed on every Pop and removed on Push. If an item is pushed back twice or
            // popped without a Push, the handler runs more than once.
            result.Completed += new EventHandler<SocketAsyncEventArgs>(SocketAsyncEventArg_Completed);

            // if used for rx/tx - reuse the memory pool for payload data
            if (Data != null)
            {
                // allocate socket data buffer of sufficient size
                if (userToken.DataBuffer == null || userToken.DataBuffer.Length < DataSize.Value)
                {
                    // payload^2 -> same memory pool for config + user payload
                    userToken.DataBuffer = new byte[DataSize.Value];
                }
                // The payload is copied, so the caller's array may be reused as soon as Pop
                // returns.
                Buffer.BlockCopy(Data, 0, userToken.DataBuffer, 0, DataSize.Value);
                // The buffer window is DataSize bytes, even when the pooled buffer is larger from
                // an earlier use.
                result.SetBuffer(userToken.DataBuffer, 0, DataSize.Value);
            }
            // if only mempool space for receive check size and set
            else if (BufferSize.HasValue)  // .Accept only demands a buffer to be enlarged
            {
                // allocate socket data buffer of sufficient size
                if (userToken.DataBuffer == null || userToken.DataBuffer.Length < BufferSize.Value)
                {
                    userToken.DataBuffer = new byte[BufferSize.Value];
                }
                result.SetBuffer(userToken.DataBuffer, 0, BufferSize.Value);
            }

            return result;
        }

        internal void Push(SocketAsyncEventArgs item)
        {
            // The token is read before the null check, so a null item fails here with a
            // NullReferenceException rather than the message below.
            SocketAsyncEventArgsUserToken userToken = item.UserToken as SocketAsyncEventArgsUserToken;

            if (item == null) { throw new Exception("null item pushed back on the stack"); }

            // NOTE:  ServiceWorker uses replacement BufferList instead of Buffer to achieve a memory pool for async receive
            if (item.BufferList != null)
            {
                item.BufferList = null;// memory pool
            }

            if (item.Buffer != null)
            {
                item.SetBuffer(null, 0, 0);
            }

            if (item.AcceptSocket != null)
            {
                item.AcceptSocket = null;
            }
            // remove property SocketAsyncEventArg_Completed
            //     cannot reverse order of operations because item.UserToken.Activity is used by the event reporting mechanism (not very perty)
            // unset SocketAsyncEventArgUserToken.Activity
            item.Completed -= SocketAsyncEventArg_Completed;
            userToken.eventhandler = null;
            userToken.Owner = null;
            // free allocated memory pool if large
            if (userToken.DataBuffer != null && userToken.DataBuffer.Length > 8192)
            {
                userToken.DataBuffer = null;    // memory pool
            }
            _InUse--;
            _stack.Push(item);
        }

        private void SocketAsyncEventArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            // All completions run under the global lock, so handlers are serialized with code that
            // also takes Synchronization.Lock.
            using (Synchronization.Lock())
            {
                SocketAsyncEventArgsUserToken userToken = e.UserToken as SocketAsyncEventArgsUserToken;

                // Restores the trace-suppression state that was active when Pop was called onto
                // the completion thread.
                using (userToken.TraceDisabled ? new TraceDisabler() : null)
                {
                    userToken.eventhandler(sender, e);
                }
            }
        }
    }
}
