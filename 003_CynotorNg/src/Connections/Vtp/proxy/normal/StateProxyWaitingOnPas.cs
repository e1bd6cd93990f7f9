/*
 * Handles events in normal mode after the PAS request has been sent, under the PAS response timer.
 * A response is saved and the session is closed from StateProxyPasDisconnecting, which then goes
 * operational. A reject or a proxy shutdown request drops the link and restarts from StateIdle. A
 * response timeout only closes the session.
 */
using Cynotor.Ng.Connections.Vtp.messages;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.normal
{
	public class StateProxyWaitingOnPas: State
	{

		internal static readonly State Instance = new StateProxyWaitingOnPas();

		private StateProxyWaitingOnPas() : base()
		{
		}


		public override void pasResponse(PasClientMessage message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				// Because the state is switched before disconnectPasSession, any later
				// noMoreActiveSessions goes to StateProxyPasDisconnecting rather than to this
				// state's retry logic.
				setState(StateProxyPasDisconnecting.Instance);
				Context.stopPasResponseTimer();
				Context.savePasResponse(message);
				Context.disconnectPasSession();
			}
			return;
		}

		public override void pasReject(string reason)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Reason: {0}", reason);
				Context.stopPasResponseTimer();
				Context.reportDisconnectDuringPas(reason);
				Context.disconnectFromProxy(reason);
				setState(StateIdle.Instance);
				Context.start();
			}
			return;
		}

		public override void pasSessionEnded()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.stopPasResponseTimer();
			}
			return;
		}

		public override void pasResponseTimerFired()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				// The state is left unchanged, so the end of the session is handled by
				// noMoreActiveSessions below, where checkRetryPasSession decides between a retry
				// and going operational without a saved response.
				Context.disconnectPasSession();
			}

			return;
		}

		public override void shutdownRequestFromProxy()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.stopPasResponseTimer();
				Context.disconnectFromProxy("Proxy is shutting down");
				setState(StateIdle.Instance);
				Context.start();
			}
		}

		public override void cancel()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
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
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				if (Context.checkRetryPasSession())
				{
					setState(StateProxyWaitRetryPas.Instance);
					Context.startSessionRetryTimer();
				}
				else
				{
					//we are not able to create PAS sessions with normal proxy so continue to operational state
					cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Maximum number of PAS connect attempts retried");
					Context.setState(StateProxyOperational.Instance);
					Context.notifyProxyConnect();
					Context.notifyPreferredWan();
				}
			}
		}

	}
}
