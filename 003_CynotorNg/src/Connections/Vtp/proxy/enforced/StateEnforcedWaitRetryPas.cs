/*
 * Handles events in enforced mode while waiting for the session retry timer before another PAS
 * attempt. When the timer fires, checkRetryPasSession decides whether a new PAS session is created
 * or the retries are used up. On success the machine returns to StateEnforcedPasConnecting, and
 * each failure drops the link, reports a disconnect during PAS and restarts from StateIdle. A
 * disconnect stops the timer and restarts, and cancel stops it and completes the stop.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.enforced
{
	public class StateEnforcedWaitRetryPas: State
	{

		internal static readonly State Instance = new StateEnforcedWaitRetryPas();

		protected StateEnforcedWaitRetryPas() : base()
		{
		}

		public override void disconnected(int error, string reason)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				Context.reportDisconnectDuringPas(reason);
				setState(StateIdle.Instance);
				// The retry timer is stopped so that sessionRetryTimerFired does not run after the
				// restart.
				Context.stopSessionRetryTimer();
				Context.start();
			}
		}

		public override void shutdownRequestFromProxy()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{	//ignore
			}
		}

		public override void cancel()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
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
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				if (Context.checkRetryPasSession())
				{
					if (!Context.createPasSession())
					{
						Context.reportDisconnectDuringPas("Failed to create Pas session");
						Context.disconnectFromProxy("Failed to create Pas session");
						setState(StateIdle.Instance);
						Context.start();
					}
					else
					{
						setState(StateEnforcedPasConnecting.Instance);
					}
				}
				else
				{
					Context.reportDisconnectDuringPas("Max Pas session retries reached");
					Context.disconnectFromProxy("Max Pas session retries reached");
					setState(StateIdle.Instance);
					Context.start();
				}
			}
			return;
		}
	}
}
