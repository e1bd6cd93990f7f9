/*
 * Handles events in emergency mode while the PAS session is being closed. When no active sessions
 * remain, the proxy link is dropped and the state machine restarts from StateIdle. Cancel drops to
 * StateIdle and completes the stop, and session ends and proxy shutdown requests are only traced.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.emergency
{
	public class StateEmergencyPasDisconnecting: State
	{

		internal static readonly State Instance = new StateEmergencyPasDisconnecting();

		private StateEmergencyPasDisconnecting() : base()
		{
		}


		public override void pasSessionEnded()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
			}
			return;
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
				Context.disconnectFromProxy("No more active sessions");
				setState(StateIdle.Instance);
				Context.start();
			}
		}
	}
}
