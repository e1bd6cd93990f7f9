namespace Cynotor.Ng
{
	using System;
	using System.Threading;
	using System.Collections.Generic;
	using Cynotor.Ng.LogTrace;
	using Cynotor.Ng.ThreadPool;

	public class AsyncResultEventArgs : EventArgs
	{
		public String description;
		public bool success;
	}

	public class AsyncResult
	{

#region Public Properties

		public event EventHandler<AsyncResultEventArgs> Finished
		{
			add
			{
                using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, this))
                {
                    // If the operation has already finished, the event will not fire again. The
                    // handler is instead run once on a new thread, under the shared lock, with the
                    // stored result, and it is not added to the list.
                    if (_WaitObject.WaitOne(0))
                    {
                        cynotor.ng.threadpool.StartThread("AsyncResult event handler", delegate()
                                                         {
                                                             using (Synchronization.Lock())
                                                             {
                                                                 using (CLogTrace.FunctionEntry())
                                                                 {
                                                                     AsyncResultEventArgs EventArgs = new AsyncResultEventArgs();
                                                                     EventArgs.description = Description;
                                                                     EventArgs.success = IsSuccessful;

                                                                     // Handlers added before completion are called with
                                                                     // null args by Success and Failed. Only this late
                                                                     // path passes an AsyncResultEventArgs.
                                                                     value(this, EventArgs);
                                                                 }
                                                             }
                                                         });
                        return;
                    }
                }
                _Finished += value;
			}
			remove
			{
			    using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, this))
			    {
			        if (_WaitObject.WaitOne(0))
			            cynotor.ng.guard.SendMailToProgrammer("Removing an eventhandler while the async operation is already done");
			        _Finished -= value;
			    }
			}
		}

		/// <summary>
		/// A string description available after the call to End, or before the call to End, if the Finished event is used
		/// </summary>
		public string Description { get; private set; }

		/// <summary>
		/// Set by the call to End (or before if the Finished event is used). If true the asynchronous call was succesful.
		/// </summary>
		public bool IsSuccessful { get; private set; }

        
#endregion
        

#region Private Properties
		
		private event EventHandler<AsyncResultEventArgs> _Finished;

		/// <summary>
		/// This is set once by Success or Failed. End disposes it and sets the field to null, so
		/// End, Finished and a second completion must not touch it after End has run.
		/// </summary>
		private ManualResetEvent _WaitObject = new ManualResetEvent(false);

#endregion Private Properties

		public AsyncResult()
		{
		    using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, this))
		    {
		        
		    }
		}

		/// <summary>
		/// This frees the wait handle only when End was never called. End suppresses finalization
		/// after disposing the handle itself.
		/// </summary>
		~AsyncResult()
		{
			if (_WaitObject != null)
			{
				_WaitObject.Dispose();
				_WaitObject = null;
			}
		}

		protected virtual void PreEnd()
		{
		}

		protected virtual void PostEnd()
		{
		}

		/// <summary>
		/// Block until the asynchronous call has completed. After this call the asynchronous call has completed
		/// and the IsSuccessfull property can be used to see if the asynchronous call did succeed
		/// </summary>
		public void End()
		{
            using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, this))
            {
                PreEnd();

                // If the ICR comes to this line, then the blocking call does not at all protect against early
                // completion (for instance because no connection has been made - not even a state transition)
                // In that case something like a timeout will occur
                using(Synchronization.Unlock())
                    _WaitObject.WaitOne();
                _WaitObject.Dispose();
                _WaitObject = null;

                // No point in invoking the fuinalizer, we disposed the object already
                GC.SuppressFinalize(this);

                PostEnd();
            }
        }

		/// <summary>
		/// Convenience method to call End and check IsSuccessful in one expression
		/// </summary>
		public bool EndAndIsSuccessful()
		{
		    using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, this))
		    {
		        End();
		        return IsSuccessful;    
		    }
		}

		protected void Success()
		{
		    using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, this))
		    {
		        Description = "Ok";
		        IsSuccessful = true;

		        // The handle is set before the handlers run, so a handler that calls End does not
		        // block.
		        _WaitObject.Set();
		        if (_Finished != null)
		            _Finished(this, null);
		    }
		}

		protected void Failed(string format, params object[] args)
		{
		    using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, this))
		    {
		        Failed(true, format, args);    
		    }
		}
        
		protected void Failed(bool sendIcr, string format, params object[] args)
		{
		    using (CLogTrace.FwFunctionEntry(Activity.AsyncResult, this))
		    {
		        // Format is applied only when args are given, so a message that contains braces
		        // but has no args is not parsed as a format string.
		        Description = args == null || args.Length == 0 ? format : String.Format(format, args);
		        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.AsyncResult, "Description", Description);
		        
				if (sendIcr)
                    cynotor.ng.guard.SendMailToProgrammer(Description);
		        
                IsSuccessful = false;

		        _WaitObject.Set();
		        if (_Finished != null)
		            _Finished(this, null);
		    }
		}

		public static class Multi
		{
		    /// <summary>
		    /// Waits for each result in turn. Every result must not have been ended already,
		    /// because End disposes its handle.
		    /// </summary>
		    public static void End(IEnumerable<AsyncResult> asyncResults)
		    {
		        using (CLogTrace.FwFunctionEntry(Activity.AsyncResult))
		        {
                    foreach (AsyncResult asyncResult in asyncResults)
	                {
		                asyncResult.End();
	                }    
		        }
		        
		    }

            /// <summary>
            /// Read only after End. An empty collection counts as success.
            /// </summary>
            public static bool IsSuccess(IEnumerable<AsyncResult> asyncResults)
		    {
		        using (CLogTrace.FwFunctionEntry(Activity.AsyncResult))
		        {
		            foreach (AsyncResult asyncResult in asyncResults)
		            {
		                if (!asyncResult.IsSuccessful)
		                    return false;
		            }
		            return true;    
		        }
		        
		    }

		    /// <summary>
		    /// Returns the description of the first failure, or an empty string if none failed.
		    /// </summary>
		    public static string Description(IEnumerable<AsyncResult> asyncResults)
		    {
		        using (CLogTrace.FwFunctionEntry(Activity.AsyncResult))
		        {
		            foreach (AsyncResult asyncResult in asyncResults)
		            {
		                if (!asyncResult.IsSuccessful)
		                    return asyncResult.Description;
		            }
		            return "";    
		        }
		    }
		}
	}
}
