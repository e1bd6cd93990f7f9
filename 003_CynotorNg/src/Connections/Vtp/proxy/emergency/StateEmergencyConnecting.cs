/*
 * Handles events while the emergency connection to a proxy is being set up, as one singleton state
 * that the shared Context switches to and from via setState. A successful connect creates a PAS
 * session and moves on to StateEmergencyPasConnecting. A connect error or disconnect asks Context
 * for another emergency proxy and waits in StateEmergencyWaitingOnProxy. A timeout or a failed PAS
 * session creation drops to StateIdle and restarts, and cancel drops to StateIdle and completes
 * the stop.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.emergency
{
	public class StateEmergencyConnecting: State
	{

		internal static readonly State Instance = new StateEmergencyConnecting();

		private StateEmergencyConnecting() : base()
		{
		}

		public override void connected()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				// The connect timer is stopped before either branch, so it does not fire
				// connectTimerFired once the link is up.
				Context.stopConnectTimer();

				if (!Context.createPasSession())
				{
					Context.reportConnectError("Failed to create pas session");
					Context.disconnectFromProxy("Failed to create pas session");
					setState(StateIdle.Instance);
					Context.start();
				}
				else
				{
					// The proxy is reported operational and usable here, before any PAS exchange
					// has run, unlike normal mode, which waits for the echo probe.
					Context.reportEmergencyOperational();
					Context.notifyProxyUsable();
					setState(StateEmergencyPasConnecting.Instance);
				}
			}
			return;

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

		public override void connectTimerFired()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.reportConnectError("Connect timeout");
				Context.disconnectFromProxy("Connect timeout");
				setState(StateIdle.Instance);
				Context.start();
			}
			return;
		}

		public override void cancel()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.stopConnectTimer();
				Context.disconnectFromProxy("Cancel requested");
				setState(StateIdle.Instance);
				Context.notifyProxyConnectError("Cancel requested");
				Context.stopCompleted();
			}
			return;
		}
	}
}
