/*
 * Handles events in enforced mode after the PAS request has been sent and a response is awaited
 * under the PAS response timer. A response is saved and the PAS session is closed from
 * StateEnforcedPasDisconnecting, which later goes operational. A reject drops the proxy link and
 * restarts from StateIdle. A response timeout also closes the session from
 * StateEnforcedPasDisconnecting, and the end of all sessions while still waiting moves to
 * StateEnforcedWaitRetryPas.
 */
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.enforced
{
	public class StateEnforcedWaitingOnPas: State
	{

		internal static readonly State Instance = new StateEnforcedWaitingOnPas();

		protected StateEnforcedWaitingOnPas() : base()
		{
		}

		public override void pasResponse(PasClientMessage message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				// Because the state is switched before disconnectPasSession, any
				// noMoreActiveSessions event after this point reaches
				// StateEnforcedPasDisconnecting rather than this state's retry handler.
				setState(StateEnforcedPasDisconnecting.Instance);
				Context.stopPasResponseTimer();
				Context.savePasResponse(message);
				Context.disconnectPasSession();
			}
			return;
		}

		public override void pasReject(string reason)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Reason: {0}", reason);
				Context.stopPasResponseTimer();
				Context.disconnectFromProxy(reason);
				Context.reportDisconnectDuringPas(reason);
				setState(StateIdle.Instance);
				Context.start();
			}
			return;
		}

		public override void pasSessionEnded()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				// Only the timer is stopped; the state stays until noMoreActiveSessions or another
				// event moves it.
				Context.stopPasResponseTimer();
			}
		}

		public override void pasResponseTimerFired()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
			{
				setState(StateEnforcedPasDisconnecting.Instance);
				Context.disconnectPasSession();
			}
			return;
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
				Context.stopPasResponseTimer();
				Context.disconnectFromProxy("Cancel requested");
				setState(StateIdle.Instance);
				Context.notifyProxyConnectError("Cancel requested");
				Context.stopCompleted();
			}
			return;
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
