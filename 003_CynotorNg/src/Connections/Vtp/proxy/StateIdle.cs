/*
 * Starting state of the machine. On start it either takes a manually given address, or asks
 * ProxySelection for the next proxy and moves to a connecting, waiting or emergency state
 * according to the result. A failed connect attempt leads to the report-timer state, whose reason
 * text reaches the context when the timer fires.
 */
using Cynotor.Ng.Connections.Vtp.Private;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy
{
    public class StateIdle : State
    {
        /// <summary>
        /// Single shared instance; the private constructor keeps others from being made.
        /// </summary>
        internal static readonly State Instance = new StateIdle();

        private StateIdle()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
            }
        }

        // ================================================================================
        public override void start(string vtpProxy)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                VtpSettings.Proxy proxy = null;

                // A non-null vtpProxy is an address string turned into a proxy, and it goes
                // through the enforced connecting path below.
                if (vtpProxy != null)
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Manual proxy selection");
                    proxy = new VtpSettings.Proxy
                    {
                        Address = IpAddress.StringToInt(vtpProxy),
                        Emergency = false,
                        ServiceName = "manual selected proxy"
                    };
                }
                if (proxy == null)
                {
                    // normal selection
                    proxy = Context.ProxySelection.getProxy();
                    if (proxy == null)
                    {
                        // A null result with TimeLimited means the next group is still in its
                        // slowdown wait, so the idle report timer runs. A null result without it,
                        // from an empty list or a slot past the end, starts the emergency proxy
                        // retrieval.
                        if (Context.ProxySelection.TimeLimited)
                        {
                            setState(StateIdleWaitReportTimer.Instance);
                            cynotor.ng.logtrace.FwTrace(Activity.Vtp, "All proxies used. Time limit active.");
                            Context.startIdleReportTimer("All proxies used. Time limit active.");
                        }
                        else
                        {
                            Context.StartGettingEmergencyProxy();
                            setState(emergency.StateEmergencyWaitingOnProxy.Instance);
                        }
                    }
                    else
                    {
                        // The state is switched before the attempt, so events the context delivers
                        // from then on reach the connecting state; a failed attempt replaces it
                        // with the report-timer state.
                        setState(normal.StateProxyConnecting.Instance);
                        if (!Context.tryConnectToProxy(proxy))
                        {
                            setState(StateIdleWaitReportTimer.Instance);
                            cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Could not connect to proxy");
                            Context.startIdleReportTimer("Could not connect to proxy");
                        }
                        else
                        {
                            Context.startConnectTimer();
                        }
                    }
                }
                else
                {
                    // selection for enforced clients
                    cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Found enforced proxy: {0} ({1})", proxy.Address, proxy.ServiceName);
                    setState(enforced.StateEnforcedConnecting.Instance);
                    if (!Context.tryConnectToProxy(proxy))
                    {
                        setState(StateIdleWaitReportTimer.Instance);
                        cynotor.ng.logtrace.FwTrace(Activity.Vtp, "Could not connect to enforced proxy");
                        Context.startIdleReportTimer("Could not connect to enforced proxy");
                    }
                    else
                    {
                        Context.startConnectTimer();
                    }
                }
            }
        }

        //================================================================================
        public override void cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
            }
        }
    }
}
