/*
 * Probes a freshly connected normal-mode proxy with echo requests. Each echo timer tick sends
 * another request. The probe ends only on the response that isLastEchoResponse accepts, and then
 * either marks the proxy usable and creates a PAS session, moving to StateProxyPasConnecting, or
 * drops the link and restarts from StateIdle. A disconnect or shutdown request stops the echo
 * timer and restarts, and cancel completes the stop.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.normal
{
	public class StateProxyProbing: State
	{

		internal static readonly State Instance = new StateProxyProbing();

		private StateProxyProbing() : base()
		{
		}

		public override void echoResponse(int packetNr)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				// Responses that isLastEchoResponse rejects are ignored, so the probe continues
				// until the matching packet number arrives.
				if (Context.isLastEchoResponse(packetNr))
				{
					if (Context.isEchoResponseWithinLimit())
					{
						// The proxy is announced usable before PAS session creation, so a creation
						// failure below restarts a proxy that was already reported usable.
						Context.notifyProxyUsable();

						if (!Context.createPasSession())
						{
							Context.reportDisconnectDuringProbe("Failed to create PAS session");
							Context.disconnectFromProxy("Failed to create PAS session");
							setState(StateIdle.Instance);
							Context.start();
						}
						else
						{
							setState(StateProxyPasConnecting.Instance);
						}
					}
					else
					{
						Context.disconnectFromProxy("Proxy probe failed");
						setState(StateIdle.Instance);
						Context.start();
					}
				}
			}
			return;
		}

		public override void echoTimerFired()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.sendEchoRequest();
			}

			return;
		}

		public override void disconnected(int error, string reason)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.reportDisconnectDuringProbe(reason);
				Context.stopEchoTimer();
				setState(StateIdle.Instance);
				Context.start();
			}
		}

		public override void shutdownRequestFromProxy()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.stopEchoTimer();
				Context.reportDisconnectDuringProbe("Proxy is shutting down");
				Context.disconnectFromProxy("Proxy is shutting down");
				setState(StateIdle.Instance);
				Context.start();
			}
		}

		public override void cancel()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
			{
				Context.stopEchoTimer();
				// As in other states, cancel here stays idle and completes the stop.
				Context.reportDisconnectOnBehalfOfClient();
				Context.disconnectFromProxy("Cancel requested");
				setState(StateIdle.Instance);
				Context.stopCompleted();
			}
			return;
		}
	}
}
