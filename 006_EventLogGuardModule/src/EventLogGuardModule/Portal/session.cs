/*
 * Base class for portal request sessions. It holds the owning module and the session reference
 * filled in when the portal session starts, and leaves Start and the three ISession callbacks to
 * subclasses.
 */
using Cynotor.Ng.Messaging;
using Cynotor.Ng.PortalV2;

namespace EventLogGuardModule.Portal
{
	public abstract class Session : ISession
	{
		/// <summary>
		/// Static, so every Session instance shares one transmit message and one receive message;
		/// each subclass's Start clears TxMessage before filling it.
		/// </summary>
		protected static readonly EventLogGuard.EventLogGuardMessage TxMessage = new EventLogGuard.EventLogGuardMessage();
		protected static readonly EventLogGuard.EventLogGuardMessage RxMessage = new EventLogGuard.EventLogGuardMessage();
		protected readonly EventLogGuardModule Module;
		protected object SystemReferenceSession = null;

		protected Session(EventLogGuardModule Module)
		{
			this.Module = Module;
		}

		public abstract bool Start();
		public abstract void ISessionFailed(object SystemReference, object ClientReference, string sError);
		public abstract void ISessionStopped(object SystemReference, object ClientReference, CBinaryField Message);
		public abstract void ISessionMessage(object SystemReference, object ClientReference, CBinaryField Message);
	}
}
