/*
 * Handles events in normal mode while waiting for the session retry timer before another PAS
 * attempt. When the timer fires, a new PAS session is created and the machine returns to
 * StateProxyPasConnecting; if creation fails, it drops the link and restarts from StateIdle
 * without a report. A disconnect stops the timer and restarts, cancel stops it and completes the
 * stop, and proxy shutdown requests are ignored.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.normal
{
	public class StateProxyWaitRetryPas : State
	{

		internal static readonly State Instance = new StateProxyWaitRetryPas();

		private StateProxyWaitRetryPas() : base()
		{
		}

		public override void disconnected(int error, string reason)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.reportDisconnectDuringPas(reason);
				setState(StateIdle.Instance);
				Context.stopSessionRetryTimer();
				Context.start();
			}
		}

		public override void shutdownRequestFromProxy()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{	//ignore
			}
		}

		public override void cancel()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.stopSessionRetryTimer();
				Context.disconnectFromProxy("Cancel requested");
				setState(StateIdle.Instance);
				Context.notifyProxyConnectError("Cancel requested");
				Context.stopCompleted();
			}
			return;
		}

		public override void sessionRetryTimerFired()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				// The retry limit is not checked here. StateProxyWaitingOnPas and
				// StateProxyPasConnecting check it before entering this state.
				if (!Context.createPasSession())
				{
					Context.disconnectFromProxy("Failed to create Pas Session");
					setState(StateIdle.Instance);
					Context.start();
				}
				else
				{
					setState(StateProxyPasConnecting.Instance);
				}
			}
			return;
		}
	}
}
