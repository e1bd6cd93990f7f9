using System;
using System.Linq;
using System.Windows.Forms;
using Cynotor.Ng.Stoppable;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.LogTrace;
using System.Messaging;
using System.Threading;
using Cynotor.Ng.Synchronization1;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Storage.SureStore.Private;
using Cynotor.Ng.Storage.SureStore.Reader.Private;
	
namespace Cynotor.Ng.Storage.SureStore.Reader.Private
{
	/// <summary>
	/// Helperclass implementation to support a read client. This class combines the read client with its notification handler and its corresponding SureStore.
	/// </summary>
	internal class ReaderInstance<TMessage> : ReaderInstance, IReaderInstance<TMessage> where TMessage : CMessage, new()
	{
		/// <summary>
		/// Starting retry delay in milliseconds. It is also the unit for the semaphore wait in
		/// StoppedWhileLimittingConcurrent: 10 * 200 = 2000 ms per attempt.
		/// </summary>
		private const int iStartRetryTimeoutMilliSeconds = 10;
		/// <summary>
		/// Upper bound for the retry back-off. Doubling from 10 ms gives 10, 20, 40 ... 20480, and
		/// the next doubling is clamped to 30000.
		/// </summary>
		private const int iMaxWaitRetryTimeMilliSeconds = 30000;

		private IReader<TMessage> _ItfReader;
		private object _ClientReference;
		private bool _EnforceSerialization;
		private bool _DisableCrashProtection;
		private SemaphoreSlim _SemaConcurrent;
		bool _bStop;
		private ManualResetEvent _evRetry;
		private AutoResetEvent _evSerialize;
		private ISureStoreInstance _ItfSureStoreInstance;
		private int _iRetryTimeoutMilliSeconds;
		private bool _bCrashesPresent;
		private string _Name;
		private bool _DelayedWorkQueueStartActive;
		private int _DelayedWorkQueueStartCount;

		//*******************
		// Construction
		//*******************
		public ReaderInstance(IReader<TMessage> interfaceReader, ISureStoreInstance interfaceSureStoreInstance, Object clientReference, bool enforceSerialization, int maxConcurrentReads, bool disableCrashProtection) 
			: base (disableCrashProtection)
		{
			using (CLogTrace.FwFunctionEntry (Activity.SureStore, this))
			{
				_ClientReference = clientReference;
				_ItfReader = interfaceReader;
				_ItfSureStoreInstance = interfaceSureStoreInstance;
				_EnforceSerialization = enforceSerialization;
				// Limits how many messages the client holds at once without a Commit, Abort or
				// CommitToFailedQueue. Each of those calls releases exactly one slot.
				_SemaConcurrent = new SemaphoreSlim(maxConcurrentReads);
				_DisableCrashProtection = disableCrashProtection;

				// Used only to build InstanceName for reporting.
				_Name = interfaceSureStoreInstance.MQSet.MQ_Work.Name;

				// Next are data members to control execution
				_bStop = false;
				_iRetryTimeoutMilliSeconds = 0;
				_evRetry = new ManualResetEvent(false);
				_bCrashesPresent = false;
				_evSerialize = null;

				// The retry queue has to be read before we read the work queue
				// This to avoid session order reversal

				// A serialized session can only start when all posted sessions have been handled
				// The handling of a retryqueue one is a trigger to check if the workqueue can be read
				if (_EnforceSerialization)
				{
					// The events are all initialized like the first session is a retry session
					// This way the first message has to go through the retry queue
					_evSerialize = new AutoResetEvent (true);
					// In serialized mode the work-queue thread is not started here. Because the
					// delayed-start flag is false, helpCheckStartWorkQueueReader does not start it
					// either.
					_DelayedWorkQueueStartActive = false;
				}
				else
				{
					// This count is a snapshot taken at construction. Messages that reach the
					// retry queue later do not delay the start of the work reader.
					int iNrOfEntriesInRetryQueue = _ItfSureStoreInstance.MQSet.MQ_Retry.Count;
					if (iNrOfEntriesInRetryQueue > 0)
					{
						// only after timeout reads are executed
						_DelayedWorkQueueStartActive = true;
						// Example: with 3 retry entries, the work-queue thread starts when the
						// third retry message is handed to the client.
						_DelayedWorkQueueStartCount = iNrOfEntriesInRetryQueue;
					}
					else
					{
						_DelayedWorkQueueStartActive = false;
						// Start the work queue read processing
						StartWorkQueueReadThread();
					}
				}
				//////////////////////////

				if (!_DisableCrashProtection)
				{
					// An Ok status goes out first so the crash-entries state starts out cleared.
					// TestCrashesPresent then sends again only if the crash queue is not empty,
					// because _bCrashesPresent starts false.
					StatusMessage statusMessage = new StatusMessage (StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorSurestoreCrashEntriesPresent);
					statusMessage.AddKeyField (StatusInterfaceData.EField.eFieldSureStoreName, _ItfSureStoreInstance.MQSet.MQ_Retry.Name);
					cynotor.ng.fcr.Send (statusMessage);
					TestCrashesPresent();
				}

				// Start a thread that will process the retry queue
				// This has to start after the evSerioalize is reset in some
				// other cases so this is the last statement in the contructor
				StartRetryQueueReadThread();
            }
		}
		//*******************
		// Stoppable interface
		//*******************
		/// <summary>
		/// Aborts all outstanding requests
		/// </summary>
		public override void Cancel()
		{
			using (CLogTrace.FwFunctionEntry (Activity.SureStore, this))
			{
				// as a precondition for aborting we should have received all acks
				if (_ItfReader != null)
				{
					// Clearing the reader makes any later Cancel call do nothing.
					_ItfReader = null;
					// Teminate read threads
					_bStop = true;
					// Remove queue access
					_ItfSureStoreInstance.MQSet.Close();
					// Get threads running
					_evRetry.Set();
					// A serialized retry thread may be blocked on _evSerialize. Setting it lets
					// that thread wake up and see _bStop.
					if (_EnforceSerialization)
					{
						_evSerialize.Set();
					}
				}
			}
		}
		/// <summary>
		/// Returns the instance name for reporting back to the users
		/// </summary>
		public override string InstanceName
		{
			get
			{
				return "SureStoreReader[" + _Name + "]";
			}
		}

		private void StartWorkQueueReadThread()
		{
			Thread workthread = new Thread(
				() =>
				{
					WorkReadThread();
				} );
			workthread.Start();
		}

		private void StartRetryQueueReadThread()
		{
			// This is a thread because we dont want to block the peek operation
			Thread retrythread = new Thread(
				() =>
				{
					RetryReadThread();
				} );
			retrythread.Start();
		}
		// Scenario of bizare call back calling by oursystem 
		// when disposed while pending in beginpeek
		// 88ee2819.
		//
		// When everything is stable this problem dissappears anyway
		// no record so far. 
		private void WorkQueueMessagePeekResult (IAsyncResult result)
		{
			// AsyncState is the event the reader thread is blocked on. Every path must either set
			// it or issue a new peek, or that thread never wakes.
			ManualResetEvent ev = result.AsyncState as ManualResetEvent;
			try
			{
				_ItfSureStoreInstance.MQSet.MQ_Work.mqueue.EndPeek (result);
				ev.Set();
			}
			catch (MessageQueueException e)
			{
				if (e == null)
				{
					ev.Set();
				}
				else if (e.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
				{
					// The peek timeout is 168 hours, one week. On timeout the peek is issued again
					// with the same event, so the waiting thread simply keeps waiting.
					_ItfSureStoreInstance.MQSet.MQ_Work.mqueue.BeginPeek (new TimeSpan (168, 0, 0), ev, 
						new AsyncCallback (WorkQueueMessagePeekResult));
				}
				else
				{
					// -1073741536 = cancelled
					//    object could not be given 
					if (Convert.ToInt32 (e.MessageQueueErrorCode) != (-1073741536))
					{
						lock (cynotor.ng.synchronization)
						{
							cynotor.ng.logtrace.Log ("Exception in {0}:{1}", _ItfSureStoreInstance.MQSet.MQ_Work.Name, e);
						}
					}
					ev.Set();
				}
			}
			catch (Exception e)
			{
				lock (cynotor.ng.synchronization)
				{
					cynotor.ng.logtrace.Log ("Exception in {0}:{1}", _ItfSureStoreInstance.MQSet.MQ_Work.Name, e);
				}
				ev.Set();
			}
		}
		private void WorkReadThread()
		{
			MessageQueueTransaction t = null;
			System.Messaging.Message message = null;
			ManualResetEvent ev = new ManualResetEvent (false);

			while (true)
			{
				try
				{
					// Reset before each peek so a signal left over from the previous round is not
					// taken as a new message.
					ev.Reset();
					_ItfSureStoreInstance.MQSet.MQ_Work.mqueue.BeginPeek (new TimeSpan (168, 0, 0), ev, 
						new AsyncCallback (WorkQueueMessagePeekResult));
					ev.WaitOne();
					// Stop is checked after the peek completes, because Cancel closes the queues
					// and that ends a pending peek.
					lock (cynotor.ng.synchronization)
					{
						if (_bStop)
						{
							ev.Close();
							return;
						}
					}
					// The message is received inside a transaction. It leaves the work queue only
					// when the transaction is committed; an abort puts it back.
					t = new MessageQueueTransaction();
					t.Begin();
					message = _ItfSureStoreInstance.MQSet.MQ_Work.mqueue.Receive (t);
					// false records that the message came from the work queue. This selects the
					// crash-protection name and skips the retry back-off on abort.
					DataImplementation<TMessage> data = new DataImplementation<TMessage> (this, message, t, false);
					bool bCrashRecovery = false;
					lock (cynotor.ng.synchronization)
					{
						if (_bStop)
						{
							data = null;
							if (t.Status == MessageQueueTransactionStatus.Pending)
							{
								// Need to abort; otherwise Dispose goes very wrong
								t.Abort();
								t.Dispose();
							}
							ev.Close();
							return;
						}
						else
						{
							// The crash-restart flag is read under the same lock as the stop
							// check.
							bCrashRecovery = cynotor.ng.IsStartedAfterCrash;
						}
					}
					if (bCrashRecovery && !_DisableCrashProtection)
					{
						// A message still marked pending from before the restart was being
						// processed when the process died. It goes to the crash queue instead of
						// to the client.
						if (MqCrashProtection.WasMessagePending (_ItfSureStoreInstance.MQSet.MQ_Work.Name, message.Id))
						{
							MqCrashProtection.UnmarkMessagePending (_ItfSureStoreInstance.MQSet.MQ_Work.Name, message.Id);
							// move it to crash queue
							try
							{
								_ItfSureStoreInstance.MQSet.MQ_Crash.Send (data.MqMessage);
								// The commit that removes the message from the work queue runs
								// only after Send has returned without an exception.
								t.Commit();
								t.Dispose();
								_ItfSureStoreInstance.ISureStoreInstance_DecrementInFlightMessages();
								DecrementInFlight();
								lock (cynotor.ng.synchronization)
								{
									cynotor.ng.guard.SendMailToProgrammer ("Recovering from crash and moved a suspect message to the crash queue (Store:{0})", _ItfSureStoreInstance.MQSet.MQ_Retry.Name);
								}
								TestCrashesPresent();
							}
							catch (MessageQueueException mqe)
							{
								if (t.Status == MessageQueueTransactionStatus.Pending)
								{
									// Need to abort; otherwise Dispose goes very wrong
									t.Abort();
									t.Dispose();
								}
								lock (cynotor.ng.synchronization)
								{
									cynotor.ng.logtrace.Log ("Could not write to the crash queue [{0}] reason:{1}", _ItfSureStoreInstance.MQSet.MQ_Crash.Name, mqe.Message);
								}
							}
							// Go on to the next message. If the move failed, the transaction was
							// aborted and the message stays in the work queue.
							continue;
						}
					}
					if (!_DisableCrashProtection)
					{
						// The mark is set before the client sees the message, so a crash during
						// client processing leaves the mark behind for the next start.
						MqCrashProtection.MarkMessagePending (_ItfSureStoreInstance.MQSet.MQ_Work.Name, message.Id);
						TestCrashesPresent();
					}
					// Blocks until a concurrency slot is free. It returns true only when a stop
					// was seen; the transaction is then aborted so the message goes back to the
					// queue.
					if (StoppedWhileLimittingConcurrent())
					{
						data = null;
						if (t.Status == MessageQueueTransactionStatus.Pending)
						{
							// Need to abort; otherwise Dispose goes very wrong
							t.Abort();
							t.Dispose();
						}
						ev.Close();
						return;
					}
					// The in-flight counter is raised under the same lock as the client callback.
					lock (cynotor.ng.synchronization)
					{
						IncrementInFlight();
						_ItfReader.IReader_Data (this, _ClientReference, data);
					}
				}
				catch (MessageQueueException mqe)
				{
					lock (cynotor.ng.synchronization)
					{
						try
						{
							// Can be that our system blocks a peek operation
							// with pending... Only when we are stopping the
							// reads which is controlled. Or happens to me that
							// true blocking of threads is there. 
							if (_bStop)
							{
								if (t != null && t.Status == MessageQueueTransactionStatus.Pending)
								{
									// Need to abort; otherwise Dispose goes very wrong
									t.Abort();
									t.Dispose();
								}
								ev.Close();
								return;
							}
						}
						catch
						{
						}
						if (_ItfSureStoreInstance.MQSet != null)
						{
							cynotor.ng.logtrace.Log ("Error [{0}] while reading retry queue [{1}]", mqe.Message, _ItfSureStoreInstance.MQSet.MQ_Work.Name);
						}
						// Pause before the loop peeks again, so a queue that keeps failing does
						// not spin.
						Thread.Sleep (2000);
					}
				}
				catch (System.NullReferenceException)
				{
					// Probably race between use of _MQSet and interface clearing on closedown
					Thread.Sleep (2000);
				}
			}
		}


		private void RetryQueueMessagePeekResult (IAsyncResult result)
		{
			ManualResetEvent ev = result.AsyncState as ManualResetEvent;
			try
			{
				_ItfSureStoreInstance.MQSet.MQ_Retry.mqueue.EndPeek (result);
				ev.Set();
			}
			catch (MessageQueueException e)
			{
				if (e == null)
				{
					ev.Set();
				}
				else if (e.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
				{
					_ItfSureStoreInstance.MQSet.MQ_Retry.mqueue.BeginPeek (new TimeSpan (168, 0, 0), ev, 
						new AsyncCallback (RetryQueueMessagePeekResult));
				}
				else
				{
					// -1073741536 = cancelled
					//    object could not be given 
					if (Convert.ToInt32 (e.MessageQueueErrorCode) != (-1073741536))
					{
						lock (cynotor.ng.synchronization)
						{
							cynotor.ng.logtrace.Log ("Exception in {0}:{1}", _ItfSureStoreInstance.MQSet.MQ_Retry.Name, e);
						}
					}
					ev.Set();
				}
			}
			catch (Exception e)
			{
				lock (cynotor.ng.synchronization)
				{
					cynotor.ng.logtrace.Log ("Exception in {0}:{1}", _ItfSureStoreInstance.MQSet.MQ_Retry.Name, e);
				}
				ev.Set();
			}
		}
		private void RetryReadThread()
		{
			MessageQueueTransaction t = null;
			System.Messaging.Message message = null;
			ManualResetEvent ev = new ManualResetEvent (false);

			while (true)
			{
				try
				{
					if (_EnforceSerialization)
					{
						// Auto-reset event: only one serialized retry session runs at a time. It
						// is set again by Commit, Abort or CommitToFailedQueue of a retry message,
						// or after a read error or a move to the crash queue.
						_evSerialize.WaitOne();		// block until we can proceed with a serial read
						lock (cynotor.ng.synchronization)
						{
							if (_bStop)
							{
								ev.Close();
								return;
							}
						}
					}
					int TimeOutMilliSeconds;
					lock (cynotor.ng.synchronization)
					{
						// The delay is set by Commit and Abort. A value of 0 means read right
						// away.
						TimeOutMilliSeconds = _iRetryTimeoutMilliSeconds;
					}
					if (TimeOutMilliSeconds > 0)
					{
						// _evRetry is set only by Cancel, so otherwise the full delay is waited.
						// It is a manual-reset event, so once set by Cancel it no longer delays
						// anything.
						_evRetry.WaitOne (TimeOutMilliSeconds);		// block timeout, some wait for the next read
					}
					ev.Reset();
					_ItfSureStoreInstance.MQSet.MQ_Retry.mqueue.BeginPeek (new TimeSpan (168, 0, 0), ev, 
						new AsyncCallback (RetryQueueMessagePeekResult));
					ev.WaitOne();
					lock (cynotor.ng.synchronization)
					{
						if (_bStop)
						{
							ev.Close();
							return;
						}
					}
					t = new MessageQueueTransaction();
					t.Begin();
					message = _ItfSureStoreInstance.MQSet.MQ_Retry.mqueue.Receive (t);
					// true marks the message as coming from the retry queue. This selects the
					// retry crash-protection name, the back-off on abort and the serialization
					// release.
					DataImplementation<TMessage> data = new DataImplementation<TMessage> (this, message, t, true);
					bool bCrashRecovery = false;
					lock(cynotor.ng.synchronization)
					{
						if (_bStop)
						{
							if (t.Status == MessageQueueTransactionStatus.Pending)
							{
								// Need to abort; otherwise Dispose goes very wrong
								t.Abort();
								t.Dispose();
							}
							if (_EnforceSerialization)
							{
								_evSerialize.Close();
							}
							ev.Close();
							return;
						}
						else
						{
							bCrashRecovery = cynotor.ng.IsStartedAfterCrash;
						}
					}
					if (bCrashRecovery && !_DisableCrashProtection)
					{
						if (MqCrashProtection.WasMessagePending (_ItfSureStoreInstance.MQSet.MQ_Retry.Name, message.Id))
						{
							MqCrashProtection.UnmarkMessagePending (_ItfSureStoreInstance.MQSet.MQ_Retry.Name, message.Id);
							// move it to crash queue
							try
							{
								_ItfSureStoreInstance.MQSet.MQ_Crash.Send (data.MqMessage);
								t.Commit();
								t.Dispose();
								_ItfSureStoreInstance.ISureStoreInstance_DecrementInFlightMessages();
								DecrementInFlight();
								lock (cynotor.ng.synchronization)
								{
									cynotor.ng.guard.SendMailToProgrammer ("Recovering from crash and moved a suspect message to the crash queue (Store:{0})", _ItfSureStoreInstance.MQSet.MQ_Retry.Name);
								}
								TestCrashesPresent();
							}
							catch (MessageQueueException mqe)
							{
								// We couldn't move the suspect message. Leave it in the retry queue
								// This can happen if the crash queue is (temporarily?) not available
								if (t.Status == MessageQueueTransactionStatus.Pending)
								{
									// Need to abort; otherwise Dispose goes very wrong
									t.Abort();
									t.Dispose();
								}
								lock (cynotor.ng.synchronization)
								{
									cynotor.ng.logtrace.Log ("Could not write to the crash queue [{0}] reason:{1}", _ItfSureStoreInstance.MQSet.MQ_Crash.Name, mqe.Message);
								}
							}
							if (_EnforceSerialization)
							{
								_evSerialize.Set();
							}
							continue;
						}
					}
					if (!_DisableCrashProtection)
					{
						MqCrashProtection.MarkMessagePending (_ItfSureStoreInstance.MQSet.MQ_Retry.Name, message.Id);
						TestCrashesPresent();
					}
					if (StoppedWhileLimittingConcurrent())
					{
						data = null;
						if (t.Status == MessageQueueTransactionStatus.Pending)
						{
							// Need to abort; otherwise Dispose goes very wrong
							t.Abort();
							t.Dispose();
						}
						ev.Close();
						return;
					}
					// This is the point that we have started a retry session
					// In case we have serialization this is the trigger to check if
					// it is time to start the read of the workqueue
					lock (cynotor.ng.synchronization)
					{
						IncrementInFlight();
						_ItfReader.IReader_Data (this, _ClientReference, data);
						// Each retry message handed out counts toward the delayed start of the
						// work-queue reader.
						helpCheckStartWorkQueueReader();
					}
				}
				catch (MessageQueueException mqe)
				{
					lock (cynotor.ng.synchronization)
					{
						if (_bStop)
						{
							if (t != null && t.Status == MessageQueueTransactionStatus.Pending)
							{
								// Need to abort; otherwise Dispose goes very wrong
								t.Abort();
								t.Dispose();
							}
							if (_EnforceSerialization)
							{
								_evSerialize.Close();
							}
							ev.Close();
							return;
						}
					}
					if (_EnforceSerialization)
					{
						// Signal again after an error so the next pass does not block for good on
						// _evSerialize.
						_evSerialize.Set();
					}
					lock(cynotor.ng.synchronization)
					{
						if (_ItfSureStoreInstance.MQSet != null)
						{
							cynotor.ng.logtrace.Log ("Error [{0}] while reading retry queue [{1}]", mqe.Message, _ItfSureStoreInstance.MQSet.MQ_Retry.Name);
						}
					}
					Thread.Sleep (2000);
				}
				catch (System.NullReferenceException)
				{
					// Probably race between use of _MQSet and interface clearing on closedown
					if (_EnforceSerialization)
					{
						_evSerialize.Set();
					}
					Thread.Sleep (2000);
				}
			}
		}
		// Control needed because a peek with a begin on a workqueue while there are entries in the retry queue
		// messes up sequencing
		/* not called when not a retry session
		 */
		private void helpCheckStartWorkQueueReader()
		{
			if (_DelayedWorkQueueStartActive)
			{
				// Only the retry thread calls this, under the lock, once per retry message handed
				// to the client.
				_DelayedWorkQueueStartCount--;
				if (_DelayedWorkQueueStartCount == 0)
				{
					_DelayedWorkQueueStartActive = false;
					// Start the work queue read processing
					StartWorkQueueReadThread();
				}
			}
		}

		private void TestCrashesPresent()
		{
			lock (cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry (Activity.SureStore, this))
				{
					// The new state is compared with the last reported one, so a status message
					// goes out only when it changes.
					bool bCrashesPresentNow = _ItfSureStoreInstance.MQSet.MQ_Crash.Count > 0;
					if (_bCrashesPresent != bCrashesPresentNow)
					{
						_bCrashesPresent = bCrashesPresentNow;
						StatusMessage statusMessage = new StatusMessage (bCrashesPresentNow ? StatusInterfaceData.EErrorType.eError : StatusInterfaceData.EErrorType.eOk, StatusInterfaceData.EError.eErrorSurestoreCrashEntriesPresent);
						statusMessage.AddKeyField (StatusInterfaceData.EField.eFieldSureStoreName, _ItfSureStoreInstance.MQSet.MQ_Retry.Name);
						if (bCrashesPresentNow)
						{
							statusMessage.AddField (StatusInterfaceData.EField.eFieldDescription, "SureStore processing has crash entries in the corresponding queue, application must have crashed during execution of a read operation");
						}
						cynotor.ng.fcr.Send (statusMessage);
					}
				}
			}
		}

		/*
		 * The cancel call needs to work if we are waiting for the semaphore
		 */
		private bool StoppedWhileLimittingConcurrent()
		{
			do
			{
				// Waits 2000 ms per attempt, so _bStop is checked at least every two seconds while
				// no slot is free.
				if (_SemaConcurrent.Wait (iStartRetryTimeoutMilliSeconds * 200))
				{
					break;
				}
				lock (cynotor.ng.synchronization)
				{
					cynotor.ng.logtrace.FwTrace (Activity.SureStore, "Wait timeout for new queue message hit (Stopflag:{0})", _bStop);
				}
			} while (!_bStop);
			return _bStop;
		}
		void IReaderInstance<TMessage>.Commit (DataImplementation<TMessage> data)
		{
			using (CLogTrace.FwFunctionEntry (Activity.SureStore, this))
			{
				// The slot is released before the state check, so even a call that then throws
				// frees the slot.
				_SemaConcurrent.Release();
				// An application is allowed to Commit a session at will.
				if (data.Transaction.Status != MessageQueueTransactionStatus.Pending)
				{
					throw new Exception (String.Format ("You are trying to commit while the message transaction state is {0}", data.Transaction.Status));
				}
				// Reset after a failure
				_iRetryTimeoutMilliSeconds = iStartRetryTimeoutMilliSeconds;

				// Remove from the crash protection
				if (data.FromRetryQueue)
				{
					if (!_DisableCrashProtection)
					{
						MqCrashProtection.UnmarkMessagePending (_ItfSureStoreInstance.MQSet.MQ_Retry.Name, data.MqMessage.Id);
					}
					if (_EnforceSerialization)
					{
						// Lets the next serialized retry read go ahead.
						_evSerialize.Set();
					}
				}
				else
				{
					if (!_DisableCrashProtection)
					{
						MqCrashProtection.UnmarkMessagePending (_ItfSureStoreInstance.MQSet.MQ_Work.Name, data.MqMessage.Id);
					}
				}

				// A commit can be given at any time.
				// The effect of a failing commit can be that a message goes twice in terms of ordered delivery. We can not prevent the duplicates.
				try
				{
					// If the commit fails, the message stays in its queue and can be delivered
					// again.
					data.Transaction.Commit();
					data.Transaction.Dispose();
					_ItfSureStoreInstance.ISureStoreInstance_DecrementInFlightMessages();
					DecrementInFlight();
				}
				catch (MessageQueueException mqe)
				{
					// when one of the queues runs out of capacity the store is unable to commit
					cynotor.ng.logtrace.Log ("Problem while commiting data to the surestore Error:{0}", mqe.Message);
				}
			}
		}
		void IReaderInstance<TMessage>.Abort (DataImplementation<TMessage> data)
		{
			using (CLogTrace.FwFunctionEntry (Activity.SureStore, this))
			{
				_SemaConcurrent.Release();
				// We dont allow an abort after a commit; the SureStore forbids this but we block it in code
				if (data.Transaction.Status != MessageQueueTransactionStatus.Pending)
				{
					throw new Exception (String.Format ("You are trying to abort while the message transaction state is {0}", data.Transaction.Status));
				}
				// 0 means no back-off has been set since start. Any other value is kept and then
				// doubled in helpAbort.
				if (_iRetryTimeoutMilliSeconds == 0)
				{
					// the current value for previous read attempt is valid for the next
					// and we decide on a new timeout already when the session starts
					// therefor is the _iretry already the value we should use and not setting
					// it to start
					_iRetryTimeoutMilliSeconds = iStartRetryTimeoutMilliSeconds;
				}
				helpAbort (data);
			}
		}
		void IReaderInstance<TMessage>.Abort (DataImplementation<TMessage> data, int newTimeoutInMs)
		{
			using (CLogTrace.FwFunctionEntry (Activity.SureStore, this))
			{
				_SemaConcurrent.Release();
				// We dont allow an abort after a commit; the SureStore forbids this but we block it in code
				if (data.Transaction.Status != MessageQueueTransactionStatus.Pending)
				{
					throw new Exception (String.Format ("You are trying to abort while the message transaction state is {0}", data.Transaction.Status));
				}
				// Clamp to the range 10..30000 ms. Examples: 5 -> 10, 45000 -> 30000, 1500 ->
				// 1500. For a retry message helpAbort then doubles it: 1500 -> 3000.
				if (newTimeoutInMs < iStartRetryTimeoutMilliSeconds)
				{
					_iRetryTimeoutMilliSeconds = iStartRetryTimeoutMilliSeconds;
				}
				else if (newTimeoutInMs >= iMaxWaitRetryTimeMilliSeconds)
				{
					_iRetryTimeoutMilliSeconds = iMaxWaitRetryTimeMilliSeconds;		
				}
				else
				{
					_iRetryTimeoutMilliSeconds = newTimeoutInMs;
				}
				helpAbort (data);
			}
		}
		private void helpAbort (DataImplementation<TMessage> data)
		{
			if (data.FromRetryQueue)
			{
				// Back off the retry reads
				_iRetryTimeoutMilliSeconds *= 2;
				if (_iRetryTimeoutMilliSeconds > iMaxWaitRetryTimeMilliSeconds)
				{
					_iRetryTimeoutMilliSeconds = iMaxWaitRetryTimeMilliSeconds;
				}

				// Remove from the crash protection
				if (!_DisableCrashProtection)
				{
					MqCrashProtection.UnmarkMessagePending (_ItfSureStoreInstance.MQSet.MQ_Retry.Name, data.MqMessage.Id);
				}

				// A serialized read leaves the message in the retry queue
				if (_EnforceSerialization)
				{
					// In serialized mode the message is handled by data.Abort rather than being
					// sent back into the retry queue, and the next serial read is released.
					data.Abort();
					_evSerialize.Set();
					return;
				}
			}
			else
			{
				// Remove from the crash protection
				if (!_DisableCrashProtection)
				{
					MqCrashProtection.UnmarkMessagePending (_ItfSureStoreInstance.MQSet.MQ_Work.Name, data.MqMessage.Id);
				}
			}

			// We just try once
			try
			{
				// The message is copied into the retry queue, and the commit then removes the
				// original. The store's in-flight counter is left as is because the message stays
				// in the store.
				_ItfSureStoreInstance.MQSet.MQ_Retry.Send (data.MqMessage);
				data.Transaction.Commit();
				data.Transaction.Dispose();
				DecrementInFlight();
			}
			catch (MessageQueueException mqe)
			{
				cynotor.ng.logtrace.Log ("Could not write to the retry queue [{0}] reason:{1}", _ItfSureStoreInstance.MQSet.MQ_Retry.Name, mqe.Message);
				try
				{
					// On failure, aborting returns the message to the queue it was read from.
					data.Transaction.Abort();
					data.Transaction.Dispose();
				}
				catch
				{
				}
			}
		}
		void IReaderInstance<TMessage>.CommitToFailedQueue (DataImplementation<TMessage> data)
		{
			using (CLogTrace.FwFunctionEntry (Activity.SureStore, this))
			{
				_SemaConcurrent.Release();
				// The difference with the Abort is that we write the message to failed queue instead of to retry queue
				// We also commit to accept that the data will be discarded.

				// An application is allowed to Commit a session at will.
				if (data.Transaction.Status != MessageQueueTransactionStatus.Pending)
				{
					throw new Exception (String.Format ("You are trying to commit while the message transaction state is {0}", data.Transaction.Status));
				}

				// Moving a message to the failed queue resets the back-off to the start value.
				_iRetryTimeoutMilliSeconds = iStartRetryTimeoutMilliSeconds;

				if (data.FromRetryQueue)
				{
					// Remove from the crash protection
					if (!_DisableCrashProtection)
					{
						MqCrashProtection.UnmarkMessagePending (_ItfSureStoreInstance.MQSet.MQ_Retry.Name, data.MqMessage.Id);
					}
				}
				else
				{
					// Remove from the crash protection
					if (!_DisableCrashProtection)
					{
						MqCrashProtection.UnmarkMessagePending (_ItfSureStoreInstance.MQSet.MQ_Work.Name, data.MqMessage.Id);
					}
				}

				// We do not expect an abrupt failure here
				try
				{
					cynotor.ng.logtrace.Log ("Application marked data as unprocessable data:{0}", data.Message.ToString ());
					// The failed queue holds messages the client has declared it cannot process.
					// The commit removes the original only after this Send has returned.
					_ItfSureStoreInstance.MQSet.MQ_Failed.Send (data.MqMessage);
					data.Transaction.Commit();
					data.Transaction.Dispose();
					_ItfSureStoreInstance.ISureStoreInstance_DecrementInFlightMessages();
					DecrementInFlight();
				}
				catch (MessageQueueException mqe)
				{
					cynotor.ng.logtrace.Log ("Could not write to the failqueue [{0}] reason:{1}", _ItfSureStoreInstance.MQSet.MQ_Failed.Name, mqe.Message);
					try
					{
						data.Transaction.Abort();
						data.Transaction.Dispose();
					}
					catch
					{
					}
				}

				if (data.FromRetryQueue)
				{
					if (_EnforceSerialization)
					{
						_evSerialize.Set();
					}
				}
			}
		}
	}
}
