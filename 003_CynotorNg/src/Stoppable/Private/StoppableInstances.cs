/*
 * Runs a staged shutdown of every registered stoppable object. Objects register through Add under
 * a (Level, Id) key that holds only a weak reference. Stop, or its WPF variant, shows a progress
 * form and calls BeginStop, which groups the live objects into one list per level, lowest Level
 * value first. A one-shot 200 ms timer then fires TimerExpired again and again: it starts Stop on
 * one level, polls IsStopped, removes finished objects and moves to the next level once the list
 * is empty. When no levels remain, AllDone cancels the rest and starts a thread that exits the
 * framework and closes the form or window, with shared state guarded by the
 * cynotor.ng.synchronization lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Windows;
using Cynotor.Ng.Stoppable.Private;
using Cynotor.Ng.Properties;

namespace Cynotor.Ng.Stoppable.Private
{
    /// <summary>
    /// class takes  a first  in last out approach to stopping class instances.  This class
    /// also divides classes into levels where higher level objects will be stopped
    /// first, after which the lower levels will be stopped.
    /// 
    /// Levels exist so that higher levels could be producers which might place data
    /// into lower level queueing classes.  This allows the lower level queueing classes
    /// to process the last messages enqueued by the higher level classes.
    /// </summary>
    internal class StoppableInstances
    {
        #region LAZY SINGLETON

        /// <summary>
        /// Created eagerly at type initialization; the protected constructor leaves this as the one
        /// instance that StoppableInstance registers with.
        /// </summary>
        public static readonly StoppableInstances Instance = new StoppableInstances();

        #endregion
        
        #region FIELDS

        /// <summary>
        /// The level currently being stopped; null means no level is in progress, so the next
        /// TimerExpired dequeues a new one.
        /// </summary>
        private List<StoppableInstanceBase> _StoppingList;

        /// <summary>
        /// Callback target and opaque client object passed back in every IStopping notification;
        /// when _ItfStop is null, all notifications are skipped.
        /// </summary>
        private IStopping _ItfStop;
        private object _ClientRef;
        private Form _FormToClose;
        // A System.Windows.Window, typed object so this class also loads where WPF is missing.
        private object _WindowToClose;
        private StoppingForm _StoppingForm;

        /// <summary>
        /// Holds the latest one-shot timer; every tick creates a new timer instead of re-arming
        /// this one.
        /// </summary>
        private System.Threading.Timer _myTimer;

        #endregion

        #region UTILITY FIELDS

        /// <summary>
        /// Advanced on every GetId read, so each registered instance gets its own Id and keys with
        /// the same Level do not collide in _Instances.
        /// </summary>
        private int _IdSequence;

        #endregion

        #region UTILITY COLLECTIONS

        /// <summary>
        /// Sorted by Level, then Id, so iterating Values yields instances grouped by level in
        /// ascending order. Weak references let unreferenced instances be collected, and those are
        /// skipped when Target is null.
        /// </summary>
        private SortedDictionary<Tuple<int, int>, WeakReference> _Instances = 
            new SortedDictionary<Tuple<int, int>, WeakReference>();

        /// <summary>
        /// One list per level, filled by BeginStop in ascending Level order and consumed one at a
        /// time by TimerExpired.
        /// </summary>
        private Queue<List<StoppableInstanceBase>> _Queues =
            new Queue<List<StoppableInstanceBase>>();

        #endregion

        #region CONSTRUCTOR

        protected StoppableInstances()
        {
            StopComplete = false;
            IsStopping = false;
        }

        #endregion

        #region METHODS

        internal void Add(StoppableInstanceBase instance)
        {
            // SortedDictionary.Add throws if the same Level and Id are already present; distinct
            // Ids from GetId prevent that.
            _Instances.Add(new Tuple<int, int>(instance.Level, instance.Id), 
                new WeakReference(instance));
        }

        internal void Remove(StoppableInstanceBase instance)
        {
            var key = new Tuple<int, int>(instance.Level, instance.Id);
            
            try
            {
                _Instances.Remove(key);
            }
            catch
            {
                //ignore failure to remove...
            }
        }

        /// <summary>
        /// Passing a form makes the progress form show as owned by it, and makes StopThread close
        /// that form at the end; with null, no progress form is created.
        /// </summary>
        internal void Stop(Form form = null)
        {
            _FormToClose = form;
            if (_FormToClose != null)
            {
                _StoppingForm = new StoppingForm();
                _StoppingForm.Show(_FormToClose);
            }
            // Held so that building the queues cannot interleave with timer callbacks or other
            // users of the same lock.
            lock (cynotor.ng.synchronization)
            {
                BeginStop(_StoppingForm, null);
            }
        }

        /// <summary>
        /// The window is stored only as an object. A progress form is always shown here without an
        /// owner, and it is closed after the window.
        /// </summary>
        internal void Stop(Window window)
        {
            _WindowToClose = window;

            _StoppingForm = new StoppingForm();
            _StoppingForm.Show();

            lock (cynotor.ng.synchronization)
            {
                BeginStop(_StoppingForm, null);
            }
        }

        internal bool StopComplete { get; private set; }
        internal bool IsStopping { get; private set; }

        #endregion

        #region PRIVATE METHODS

        private void BeginStop(
            IStopping interfaceStop, 
            object clientRef)
        {
            System.Diagnostics.Trace.WriteLine(
                string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff} - STARTING CYNOTOR FRAMEWORK STOP PROCEDURE", DateTime.Now));

            cynotor.ng.logtrace.Log("== STOP PROCEDURE initiated ==");

            IsStopping = true;
            _ItfStop = interfaceStop;
            _ClientRef = clientRef;


            // Clears leftovers from an earlier call before regrouping. Example: live keys (10,3),
            // (10,5) and (20,1) give two lists, [Id 3, Id 5] for level 10 and then [Id 1] for
            // level 20.
            _Queues.Clear();
            int iLevel = -1;
            List<StoppableInstanceBase> list = null;

            foreach (var weakRef in _Instances.Values)
            {
                var item = weakRef.Target as StoppableInstanceBase;
                // Collected instances are skipped and get no Stop call.
                if (item != null)
                {
                    // A change of level closes the current list and starts a new one that holds
                    // this item.
                    if (item.Level != iLevel)
                    {
                        if (list != null)
                        {
                            _Queues.Enqueue(list);
                        }
                        iLevel = item.Level;
                        list = new List<StoppableInstanceBase>();
                        list.Add(item);
                    }
                    else
                    {
                        list.Add(item);
                    }
                }
            }
            // The last list is never closed inside the loop, so it is enqueued here.
            if (list != null)
            {
                _Queues.Enqueue(list);
            }
            // The first tick comes 200 ms later and fires once; each TimerExpired schedules the
            // following tick itself.
            _myTimer = new System.Threading.Timer(TimerExpired, this, 200, Timeout.Infinite);
        }

        public void TimerExpired(object state)
        {
            lock (cynotor.ng.synchronization)
            {
                // Starts a new level by calling Stop on every item in it and reporting StopBegin,
                // then falls through so the same tick also polls.
                if (_StoppingList == null)
                {
                    // With no levels left, finishing returns without scheduling another tick,
                    // which ends the polling.
                    if (_Queues.Count == 0)
                    {
                        //all done
                        AllDone();
                        return;
                    }
                    _StoppingList = _Queues.Dequeue();
                    foreach(var item in _StoppingList)
                    {
                        cynotor.ng.logtrace.Log("{0} - is stopping...", item.InstanceName);
                        item.Stop();
                        if (_ItfStop != null)
                        {
                            _ItfStop.IStopping_StopBegin(this, _ClientRef, item.InstanceName, item.Id);
                        }
                    }
                }
                // Polls in list order and removes at most one stopped item per tick; the break is
                // required because removing from a list inside foreach makes the next iteration
                // throw. Items before the removed one get StopChecked, and items after it wait for
                // a later tick. Example: three items that are all stopped need three ticks, about
                // 600 ms.
                foreach(var item in _StoppingList)
                {
                    if (item.IsStopped)
                    {
                        cynotor.ng.logtrace.Log("{0} - stopped and cancelled", item.InstanceName);
                        item.CancelAndDestroy();
                        if (_ItfStop != null)
                        {
                            _ItfStop.IStopping_StopComplete(this, _ClientRef, item.InstanceName, item.Id);
                        }
                        _StoppingList.Remove(item);
                        break;
                    }
                    else
                    {
                        if (_ItfStop != null)
                        {
                            _ItfStop.IStopping_StopChecked(this, _ClientRef, item.InstanceName, item.StopStatus, item.Id);
                        }
                    }
                }

                // An empty list tells the next tick to dequeue the next level.
                if (_StoppingList.Count == 0)
                {
                    _StoppingList = null;
                }
                    
                // Rescheduled while the lock is still held, so ticks run one after another with
                // 200 ms gaps.
                _myTimer = new System.Threading.Timer(TimerExpired, this, 200, Timeout.Infinite);
            }
        }

        private void AllDone()
        {
            //ok, all stoppables are done...., we can now cancel everything remaining...

            foreach (var weakRef in _Instances.Values)
            {
                // Every instance still registered gets Cancel, including ones that never reported
                // stopped. Instances already finished went through CancelAndDestroy, which removed
                // them, so they are not cancelled again here.
                var item = weakRef.Target as StoppableInstanceBase;
                if (item != null)
                {
                    cynotor.ng.logtrace.Log("{0} - cancelled", item.InstanceName);
                    item.Cancel();
                }
            }

            System.Diagnostics.Trace.WriteLine(
                string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff} - CYNOTOR FRAMEWORK STOP PROCEDURE COMPLETED", DateTime.Now));

            cynotor.ng.logtrace.Log("== STOP PROCEDURE completed ==");

            if (_ItfStop != null)
            {
                // The framework exit is reported as a stop step of its own, named CynotorFramework
                // with Id 0.
                _ItfStop.IStopping_StopBegin(this, _ClientRef, "CynotorFramework", 0);
            }
            // The exit runs on a separate thread, outside the lock held by the timer callback that
            // called AllDone.
            var stopThread = new Thread(StopThread);
            stopThread.Start();
        }

        private void StopThread()
        {
            System.Diagnostics.Trace.WriteLine(
                string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff} - EXITING FRAMEWORK", DateTime.Now));
            
            cynotor.ExitCynotorFramework();

            System.Diagnostics.Trace.WriteLine(
                string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff} - EXIT COMPLETED", DateTime.Now));

            // The final notifications and StopComplete are set under the shared lock, so other
            // holders of that lock see them together.
            lock (cynotor.ng.synchronization)
            {
                if (_ItfStop != null)
                {
                    _ItfStop.IStopping_StopComplete(this, _ClientRef, "CynotorFramework", 0);
                    _ItfStop.IStopping_Done(this, _ClientRef);
                }
                StopComplete = true;
            }

            // Closing is marshalled to each form's UI thread with BeginInvoke because this code
            // runs on a worker thread.
            if (_FormToClose != null)
            {
                System.Diagnostics.Trace.WriteLine(
                    string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff} - CLOSING WINFORMS FORM", DateTime.Now));

                //close winforms form
                _FormToClose.BeginInvoke(new Action(_FormToClose.Close));

            }
            else if (_WindowToClose != null)
            {
                System.Diagnostics.Trace.WriteLine(
                    string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff} - CLOSING WPF FORM", DateTime.Now));

                //close WPF window
                StoppableWpf.CloseWindow(_WindowToClose);

                // With a WPF window, the progress form has no owner, so it is closed separately.
                if (_StoppingForm != null)
                {
                    _StoppingForm.BeginInvoke(new Action(_StoppingForm.Close));
                }

            }
            else
            {
                if (_StoppingForm != null)
                {
                    System.Diagnostics.Trace.WriteLine(
                        string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff} - CLOSING STOPPING FORM", DateTime.Now));

                    _StoppingForm.BeginInvoke(new Action(_StoppingForm.Close));
                }
            }

            System.Diagnostics.Trace.WriteLine(
                string.Format("{0:yyyy-MM-dd HH:mm:ss.ffff} - CYNOTOR FRAMEWORK EXITED", DateTime.Now));
        }

        #endregion

        #region UTILITY FUNCTIONS

        internal int GetId
        {
            get
            {
                // Post-increment returns the current value, starting at 0, and then advances it.
                return _IdSequence++;
            }
        }

        #endregion
    }
}
