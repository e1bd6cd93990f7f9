/*
 * Three states of the proxy connection state machine used on the emergency path. Each is a
 * singleton reached through Instance with a private constructor. Its overrides trace entry,
 * delegate the work to Context and pick the next state with setState. Waiting-on-proxy turns a
 * retrieved emergency proxy into a connect attempt. Waiting-on-Pas handles the Pas response,
 * reject, timeout and session end. Wait-retry-Pas retries the Pas session on a timer until Context
 * refuses further retries, then goes idle and calls Context.start() again.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy.emergency
{
/*
 * Emergency proxy states
 */
    public class StateEmergencyWaitingOnPas : State
    {
        /// <summary>
        /// The single shared instance. The private constructor keeps others from being created, so
        /// these states must keep no per-connection data.
        /// </summary>
        internal static readonly State Instance = new StateEmergencyWaitingOnPas();

        private StateEmergencyWaitingOnPas()
        { }

        public override void pasResponse(
            messages.PasClientMessage message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // The response timer is stopped before the response is saved and the Pas session
                // is disconnected. The machine then waits in StateEmergencyPasDisconnecting.
                Context.stopPasResponseTimer();
                Context.savePasResponse(message);
                Context.disconnectPasSession();
                setState(StateEmergencyPasDisconnecting.Instance);
            }
        }

        public override void pasReject(
            string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Reason: {0}", reason);

                // The rejection is reported and the proxy dropped, and the state becomes Idle
                // before listeners hear of the disconnect.
                Context.stopPasResponseTimer();
                Context.reportDisconnectDuringPas(reason);
                Context.disconnectFromProxy(reason);
                setState(StateIdle.Instance);
                Context.notifyProxyDisconnected(reason);
            }
        }

        public override void pasSessionEnded()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // Only the timer is stopped here and the state does not change. The next step
                // comes from noMoreActiveSessions.
                Context.stopPasResponseTimer();
            }
        }

        public override void shutdownRequestFromProxy()
        {
            // Only traces the call. A shutdown request changes nothing in this state.
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
            }
        }

        public override void cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // A cancel stops the timer, drops the proxy, goes Idle, reports a connect error
                // and then signals stopCompleted, in that order.
                Context.stopPasResponseTimer();
                Context.disconnectFromProxy("Cancel requested");
                setState(StateIdle.Instance);
                Context.notifyProxyConnectError("Cancel requested");
                Context.stopCompleted();
            }
        }

        public override void pasResponseTimerFired()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Pas request timed out");
                // A timeout only disconnects the Pas session and leaves the state unchanged, so
                // the follow-up handlers for session end apply.
                Context.disconnectPasSession();
            }
        }

        public override void noMoreActiveSessions()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // The state is switched before the timer starts, so the timer's event is handled
                // by StateEmergencyWaitRetryPas.
                setState(StateEmergencyWaitRetryPas.Instance);
                Context.startSessionRetryTimer();
            }
        }
    }

    public class StateEmergencyWaitingOnProxy : State
    {
        internal static readonly State Instance = new StateEmergencyWaitingOnProxy();

        private StateEmergencyWaitingOnProxy()
        { }

        public override void disconnected(
            int error,
            string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // A disconnect while waiting for the proxy is reported on the client's behalf. The
                // retry timer is stopped and the machine restarts from Idle.
                Context.reportDisconnectOnBehalfOfClient();
                setState(StateIdle.Instance);
                Context.stopSessionRetryTimer();

                Context.start();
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
                // Cancelling here stops the emergency-proxy lookup and moves to Idle, with no
                // notification or stopCompleted call.
                Context.CancelGettingEmergencyProxy();
                setState(StateIdle.Instance);
            }
        }

        public override void EmergencyProxyRetrieved(
            VtpSettings.Proxy proxy)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // The state moves to connecting before the attempt is made. If tryConnectToProxy
                // fails, it moves on to StateIdleWaitReportTimer and the report timer starts with
                // the reason. The connect timer starts only after a successful attempt.
                setState(StateEmergencyConnecting.Instance);
                if (!Context.tryConnectToProxy(proxy))
                {
                    setState(StateIdleWaitReportTimer.Instance);
                    cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Could not connect to emergency proxy");
                    Context.startIdleReportTimer("Could not connect to emergency proxy");
                    return;
                }

                Context.startConnectTimer();
            }
        }

        public override void EmergencyProxyRetrieveFinished()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // The lookup finished without a usable proxy. The state becomes Idle before the
                // connect error is reported.
                setState(StateIdle.Instance);
                
                //No emergency proxy found
                Context.notifyProxyConnectError("Could not connect");
            }
        }
    }

    public class StateEmergencyWaitRetryPas : State
    {
        internal static readonly State Instance = new StateEmergencyWaitRetryPas();

        private StateEmergencyWaitRetryPas()
        { }

        public override void disconnected(
            int error, 
            string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // Unlike StateEmergencyWaitingOnProxy, this reports a disconnect during Pas with
                // the given reason before restarting.
                Context.reportDisconnectDuringPas(reason);
                setState(StateIdle.Instance);
                Context.stopSessionRetryTimer();

                Context.start();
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
                // Same order as the cancel in StateEmergencyWaitingOnPas, except that the session
                // retry timer is stopped instead of the response timer.
                Context.stopSessionRetryTimer();
                Context.disconnectFromProxy("Cancel requested");
                setState(StateIdle.Instance);
                Context.notifyProxyConnectError("Cancel requested");
                Context.stopCompleted();
            }
        }

        public override void sessionRetryTimerFired()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, Name))
            {
                // If a retry is allowed, a new Pas session is created. If creation fails or no
                // retries remain, both paths drop the proxy, go Idle and call start() again.
                if (Context.checkRetryPasSession())
                {
                    if (!Context.createPasSession())
                    {
                        Context.disconnectFromProxy("Failed to create Pas Session");
                        setState(StateIdle.Instance);

                        Context.start();
                        return;
                    }

                    // Only reached after createPasSession succeeds.
                    setState(StateEmergencyPasConnecting.Instance);
                }
                else
                {
                    Context.disconnectFromProxy("Max Pas session retries reached");
                    setState(StateIdle.Instance);
                    Context.start();
                }
            }
        }
    }
}
