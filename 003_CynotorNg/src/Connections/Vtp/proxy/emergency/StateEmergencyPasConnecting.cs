/*
 * Handles events in emergency mode after the proxy link is up and a PAS session has been created,
 * while that session is still connecting. pasConnected advances to StateEmergencyWaitingOnPas and
 * sends the PAS request under a response timer. Losing the proxy link falls back to finding
 * another emergency proxy, and the end of all sessions schedules a PAS retry through
 * StateEmergencyWaitRetryPas. PAS connect errors, refusals, session ends and proxy shutdown
 * requests are only traced here and leave the state unchanged.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.emergency
{
	public class StateEmergencyPasConnecting: State
	{

		internal static readonly State Instance = new StateEmergencyPasConnecting();

		private StateEmergencyPasConnecting() : base()
		{
		}

		public override void connectError(int error, string reason)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.reportConnectError(reason);
				Context.stopConnectTimer();
				Context.StartGettingEmergencyProxy();
				setState(StateEmergencyWaitingOnProxy.Instance);
			}
		}

		public override void disconnected(int error, string reason)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.reportConnectError(reason);
				Context.stopConnectTimer();
				Context.StartGettingEmergencyProxy();
				setState(StateEmergencyWaitingOnProxy.Instance);
			}
		}

		public override void pasConnected()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				// The state is switched before the request is sent, so the response to it is
				// handled by StateEmergencyWaitingOnPas.
				setState(StateEmergencyWaitingOnPas.Instance);
				Context.startPasResponseTimer();
				Context.sendPasRequest();
			}
			return;
		}

		public override void pasConnectError(string reason)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
			}
		}

		public override void pasConnectRefused()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
			}
		}

		public override void pasSessionEnded()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
			}
		}

		public override void shutdownRequestFromProxy()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
			}
		}

		public override void cancel()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.disconnectFromProxy("Cancel requested");
				setState(StateIdle.Instance);
				Context.notifyProxyConnectError("Cancel requested");
				Context.stopCompleted();
			}
			return;
		}

		public override void noMoreActiveSessions()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				setState(StateEmergencyWaitRetryPas.Instance);
				Context.startSessionRetryTimer();
			}
		}
	}
}
