/*
 * Handles events in enforced mode while the PAS session is being closed after the exchange. When
 * no active sessions remain, the machine crosses into normal mode's StateProxyOperational and
 * calls notifyProxyConnect and notifyPreferredWan. Cancel drops to StateIdle and completes the
 * stop, while session ends and shutdown requests are only traced.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.enforced
{
	public class StateEnforcedPasDisconnecting: State
	{

		internal static readonly State Instance = new StateEnforcedPasDisconnecting();

		protected StateEnforcedPasDisconnecting() : base()
		{
		}

		public override void pasSessionEnded()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
			}
		}

		public override void shutdownRequestFromProxy()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
			}
		}

		public override void cancel()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				Context.disconnectFromProxy("Cancel requested");
				setState(StateIdle.Instance);
				Context.notifyProxyConnectError("Cancel requested");
				Context.stopCompleted();
			}
		}

		public override void noMoreActiveSessions()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				Context.setState(normal.StateProxyOperational.Instance);				
				Context.notifyProxyConnect();
				Context.notifyPreferredWan();

			}
		}

	}
}
