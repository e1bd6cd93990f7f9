/*
 * Handles events in normal mode while the PAS session is closed after a response was saved. When
 * no active sessions remain, the state becomes StateProxyOperational and notifyProxyConnect and
 * notifyPreferredWan are called. A proxy shutdown request drops the link and restarts from
 * StateIdle, and cancel completes the stop.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.normal
{
	public class StateProxyPasDisconnecting : State
	{

		internal static readonly State Instance = new StateProxyPasDisconnecting();

		private StateProxyPasDisconnecting() : base()
		{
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
				Context.disconnectFromProxy("Proxy shutting down");
				setState(StateIdle.Instance);
				Context.start();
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
		}

		public override void noMoreActiveSessions()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				setState(StateProxyOperational.Instance);
				Context.notifyProxyConnect();
				Context.notifyPreferredWan();

			}
		}
	}
}
