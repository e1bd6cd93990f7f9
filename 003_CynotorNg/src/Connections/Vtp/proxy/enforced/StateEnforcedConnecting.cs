/*
 * Handles events while an enforced-mode proxy connection is being set up. On connect, a PAS
 * session is created and the machine moves to StateEnforcedPasConnecting. If creation fails or the
 * connect times out, the link is dropped and the machine restarts from StateIdle. A connect error
 * or disconnect goes to StateIdle and reports through notifyProxyConnectError without restarting,
 * and cancel does the same and then completes the stop.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.enforced
{
	public class StateEnforcedConnecting: State
	{

		/// <summary>
		/// Single shared instance; the constructor is protected, so code outside this class and its
		/// subclasses must use Instance.
		/// </summary>
		internal static readonly State Instance = new StateEnforcedConnecting();

		protected StateEnforcedConnecting() : base()
		{
		}

		public override void connected()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.stopConnectTimer();

				if (!Context.createPasSession())
				{
					Context.reportConnectError("Failed to create Pas session");
					Context.disconnectFromProxy("Failed to create Pas session");
					setState(StateIdle.Instance);
					Context.start();
				}
				else
				{
					setState(StateEnforcedPasConnecting.Instance);	
				}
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

		public override void connectError(int error, string reason)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.stopConnectTimer();
				Context.reportConnectError(reason);
				setState(StateIdle.Instance);
				Context.notifyProxyConnectError(reason);
			}
		}

		public override void disconnected(int error, string reason)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.stopConnectTimer();
				Context.reportConnectError(reason);
				setState(StateIdle.Instance);
				Context.notifyProxyConnectError(reason);
			}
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
		}
	}
}
