/*
 * Handles events in normal mode while the PAS session created after a successful probe is
 * connecting. pasConnected moves to StateProxyWaitingOnPas, starts the response timer and sends
 * the PAS request. A proxy shutdown request drops the link and restarts from StateIdle, and cancel
 * completes the stop. PAS connect errors, refusals and session ends are only traced, so leaving
 * this state on failure depends on noMoreActiveSessions.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.normal
{
	public class StateProxyPasConnecting: State
	{

		internal static readonly State Instance = new StateProxyPasConnecting();

		private StateProxyPasConnecting() : base()
		{
		}

		public override void pasConnected()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				// The state is switched before sendPasRequest, so the response or reject is
				// handled by StateProxyWaitingOnPas.
				setState(StateProxyWaitingOnPas.Instance);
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
			return;
		}

		public override void pasConnectRefused()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
			}
			return;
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
				// Unlike cancel, a shutdown request restarts the connection from StateIdle instead
				// of completing a stop.
				Context.disconnectFromProxy("Proxy shutting down");
				setState(StateIdle.Instance);
				Context.start();
			}
			return;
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

		/// <summary>
		/// Once the failed PAS session is gone, another attempt is scheduled while retries are
		/// left; when they are used up, normal mode goes operational without the PAS settings, as
		/// in StateProxyWaitingOnPas.
		/// </summary>
		public override void noMoreActiveSessions()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				if (Context.checkRetryPasSession())
				{
					setState(StateProxyWaitRetryPas.Instance);
					Context.startSessionRetryTimer();
				}
				else
				{
					setState(StateProxyOperational.Instance);
					Context.notifyProxyConnect();
					Context.notifyPreferredWan();
				}
			}
		}
	}
}
