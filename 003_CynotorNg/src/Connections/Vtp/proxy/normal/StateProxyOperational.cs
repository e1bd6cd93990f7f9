/*
 * Handles events once the normal-mode proxy connection is operational; the state is also reached
 * from enforced mode and from exhausted PAS retries. A disconnect or cancel returns to StateIdle
 * and reports the loss through notifyProxyDisconnected without restarting. A shutdown request from
 * the proxy is only passed on, and the state stays unchanged.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.normal
{
	public class StateProxyOperational : State
	{

		internal static readonly State Instance = new StateProxyOperational();

		private StateProxyOperational(): base()
		{
		}

		public override void disconnected(int error, string reason)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				setState(StateIdle.Instance);
				Context.notifyProxyDisconnected(reason);
			}
		}

		public override void shutdownRequestFromProxy()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.notifyShutdownRequested();
			}
		}

		public override void cancel()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.disconnectFromProxy("Stop requested");
				setState(StateIdle.Instance);
				Context.notifyProxyDisconnected("Stop requested");
			}
		}

		public override void noMoreActiveSessions()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
			}
		}
	}
}
