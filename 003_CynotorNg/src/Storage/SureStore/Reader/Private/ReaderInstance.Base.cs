using System;
using System.Linq;
using System.Windows.Forms;
using Cynotor.Ng.Stoppable;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Stoppable.Private;
using Cynotor.Ng.Storage.SureStore;
using Cynotor.Ng.Fcr;

namespace Cynotor.Ng.Storage.SureStore.Reader.Private
{
	/// <summary>
	/// Abstract helper class for a read client generalizing the counter that is used for bookkeeping in-flight messages
	/// </summary>
	internal abstract class ReaderInstance : StoppableInstance
	{
		/// <summary>
		/// Messages handed to the client that are not yet committed or aborted. Increments and
		/// decrements happen in the derived class.
		/// </summary>
		private int _InFlightMessages;

		/// <returns>
		/// Returns the numer of in-flight messages
		/// In-flight messages are messages that are received, but not yet processed ( acknowledged)
		/// </returns>
		public int Count
		{
			get
			{
				return _InFlightMessages;
			}
		}

		/// <summary>
		/// Creates the abstract bevause it is a Stoppable with InstanceName for reporting purposes.
		/// </summary>
		protected ReaderInstance (bool UseInMirror)
			:
			base (UseInMirror ? StoppableInstanceLevel.EmbeddedSystemSensor : StoppableInstanceLevel.FunctionalUnit2, UserStopLevel.First)
		{
			// The stop level depends on the flag passed in; the counter starts at zero.
			_InFlightMessages = 0;
		}
		/// <summary>
		/// Keeps track of the number of inflight meesages
		/// </summary>
		protected void IncrementInFlight()
		{
			_InFlightMessages++;
		}
		/// <summary>
		/// Keeps track of the number of inflight meesages
		/// </summary>
		protected void DecrementInFlight()
		{
			_InFlightMessages--;
		}
		/// <summary>
		/// To be implemented by the specific implementation; it must disable callbacks and that the subscription is removed
		/// </summary>
		public override void Stop()
		{
			Cancel();
		}
		/// <summary>
		/// Implemented as the count = 0. It is assumed that there is no backlog of unprocessed messages when this test is done.
		/// </summary>
		public override bool IsStopped
		{
			get
			{
				// Reports stopped once every delivered message has been committed or aborted.
				return _InFlightMessages == 0;
			}
		}
		/// <summary>
		/// User feedback for the number of outstanding messages
		/// </summary>
		public override string StopStatus
		{
			get
			{
				// Singular wording for exactly one message.
				if (_InFlightMessages == 1)
				{
					return "1 Message in progress";
				}
				else
				{
					return String.Format ("{0} Messages in progress", _InFlightMessages);
				}
			}
		}
	}
}
