/*
 * Waits for the idle report timer started in StateIdle. When it fires, the machine returns to
 * StateIdle and the context is told of the connect error with the timer's reason.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.proxy
{
    public class StateIdleWaitReportTimer : State
    {
        internal static readonly State Instance = new StateIdleWaitReportTimer();

        private StateIdleWaitReportTimer()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
            }
        }

        // ================================================================================
        public override void idleReportTimerFired(string reason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                setState(StateIdle.Instance);
                Context.notifyProxyConnectError(reason);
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
