/*
 * Handles events while a normal-mode proxy connection is being set up under the connect timer. On
 * connect, the timer is stopped and the machine moves to StateProxyProbing, starting an echo test
 * with a first echo request. A connect error, disconnect or timeout reports the error and restarts
 * from StateIdle, and cancel drops to StateIdle and completes the stop.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.normal
{
	public class StateProxyConnecting: State
	{

		internal static readonly State Instance = new StateProxyConnecting();

		private StateProxyConnecting() : base()
		{
		}

		public override void connected()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.stopConnectTimer();
				// The state is switched before the echo test starts, so echo responses and echo
				// timer events are handled by StateProxyProbing.
				setState(StateProxyProbing.Instance);
				Context.beginEchoTest();
				Context.sendEchoRequest();
			}
			return;
		}

		public override void connectError(int error, string reason)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.stopConnectTimer();
				Context.reportConnectError(reason);
				setState(StateIdle.Instance);
				Context.start();
			}
			return;
		}

		public override void disconnected(int error, string reason)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.stopConnectTimer();
				Context.reportConnectError(reason);
				setState(StateIdle.Instance);
				Context.start();
			}
			return;
		}

		public override void connectTimerFired()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.disconnectFromProxy("Connect timeout");
				Context.reportConnectError("Connect timeout");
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
