/*
 * Handles events in enforced mode while the PAS session is connecting. pasConnected moves to
 * StateEnforcedWaitingOnPas, starts the response timer and sends the PAS request. The end of all
 * sessions moves to StateEnforcedWaitRetryPas and starts the retry timer; the retry limit is
 * checked there when the timer fires. Cancel drops the link and completes the stop, and other PAS
 * events and proxy shutdown requests are only traced.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.enforced
{
	public class StateEnforcedPasConnecting: State
	{

		internal static readonly State Instance = new StateEnforcedPasConnecting();

		protected StateEnforcedPasConnecting() : base()
		{
		}

		public override void pasConnected()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				setState(StateEnforcedWaitingOnPas.Instance);
				Context.startPasResponseTimer();
				Context.sendPasRequest();
			}
			return;
		}

		public override void pasConnectError(string reason)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
			}
		}

		public override void pasConnectRefused()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
			}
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
				setState(StateEnforcedWaitRetryPas.Instance);
				Context.startSessionRetryTimer();
			}
		}
	}
}
