/*
 * Base class of the proxy connection state machine. Each event the context can deliver is a
 * virtual method that throws an exception naming the event and the state, and each concrete state
 * overrides only the events it accepts. States reach the shared context through Context and change
 * the current state through setState, which hands the new state to the context.
 */
using Cynotor.Ng.Connections.Vtp.Private;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Connections.Vtp.messages;

namespace Cynotor.Ng.Connections.Vtp.proxy
{
    public abstract class State
    {
        public string Name { get; private set; }
        /// <summary>
        /// Assigned from outside and must be set before any handler runs, because handlers call
        /// into it without a null check.
        /// </summary>
        public VtpPrivate Context { get; set; }

        // ================================================================================
        protected State()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // GetType returns the runtime subclass, so Name becomes, for example, StateIdle
                // rather than State.
                Name = GetType().Name;
            }
        }

        // ================================================================================
        protected void setState(State state)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // The context owns the current state, and later events go to the given state. The
                // rest of the calling handler still runs in this object, so a state can switch
                // first and then act.
                Context.setState(state);
            }
        }

        // ================================================================================
        public virtual void start(string vtpProxy)
        {
            // Default for every event: throw, so an event that arrives in a state not expecting it
            // shows up at once. The text and the name are joined without a separator, for example
            // "IllegalState: start()StateIdle".
            throw new System.Exception("IllegalState: start()" + this.Name);
        }

        // ================================================================================
        public virtual void EmergencyProxyRetrieved(VtpSettings.Proxy proxy)
        {
            throw new System.Exception("IllegalState: EmergencyProxyRetrieved(VtpSettings.Proxy proxy)" + this.Name);
        }

        // ================================================================================
        public virtual void EmergencyProxyRetrieveFinished()
        {
            throw new System.Exception("IllegalState: EmergencyProxyRetrieveFinished()" + this.Name);
        }

        // ================================================================================
        public virtual void echoResponse(int packetNr)
        {
            // The handlers from here on follow the same default, and only the event text in the
            // message differs.
            throw new System.Exception("IllegalState: " + "echoResponse(int packetNr)" + this.Name);
        }

        // ================================================================================
        public virtual void echoTimerFired()
        {
            throw new System.Exception("IllegalState: " + "echoTimerFired()" + this.Name);
        }

        // ================================================================================
        public virtual void pasResponseTimerFired()
        {
            throw new System.Exception("IllegalState: " + "pasResponseTimerFired()" + this.Name);
        }

        // ================================================================================
        public virtual void pasConnected()
        {
            throw new System.Exception("IllegalState: " + "pasConnected()" + this.Name);
        }

        // ================================================================================
        public virtual void pasConnectError(string reason)
        {
            throw new System.Exception("IllegalState: " + "pasConnectError(String reason)" + this.Name);
        }

        // ================================================================================
        public virtual void pasConnectRefused()
        {
            throw new System.Exception("IllegalState: " + "pasConnectRefused()" + this.Name);
        }

        // ================================================================================
        public virtual void idleReportTimerFired(string reason)
        {
            throw new System.Exception("IllegalState: " + "idleReportTimerFired(String reason)" + this.Name);
        }

        // ================================================================================
        public virtual void sessionRetryTimerFired()
        {
            throw new System.Exception("IllegalState: " + "sessionRetryTimerFired()" + this.Name);
        }

        // ================================================================================
        public virtual void connectTimerFired()
        {
            throw new System.Exception("IllegalState: " + "connectTimerFired()" + this.Name);
        }

        // ================================================================================
        public virtual void connectError(int error, string reason)
        {
            throw new System.Exception("IllegalState: " + "connectError(int error, String reason)" + this.Name);
        }

        // ================================================================================
        public virtual void connected()
        {
            throw new System.Exception("IllegalState: " + "connected()" + this.Name);
        }

        // ================================================================================
        public virtual void disconnected(int error, string reason)
        {
            throw new System.Exception("IllegalState: " + "disconnected(int error, String reason)" + this.Name);
        }

        // ================================================================================
        public virtual void pasResponse(PasClientMessage message)
        {
            throw new System.Exception("IllegalState: " + "pasResponse(PasClientMessage message)" + this.Name);
        }

        // ================================================================================
        public virtual void pasReject(string reason)
        {
            throw new System.Exception("IllegalState: " + "pasReject(String reason)" + this.Name);
        }

        // ================================================================================
        public virtual void pasSessionEnded()
        {
            throw new System.Exception("IllegalState: " + "pasSessionEnded()" + this.Name);
        }

        // ================================================================================
        public virtual void shutdownRequestFromProxy()
        {
            throw new System.Exception("IllegalState: " + "shutdownRequestFromProxy()" + this.Name);
        }

        // ================================================================================
        public virtual void cancel()
        {
            // A state that must tolerate cancellation overrides this with an empty body, as the
            // idle states do.
            throw new System.Exception("IllegalState: " + "cancel()" + this.Name);
        }

        public virtual void noMoreActiveSessions()
        {
            throw new System.Exception("IllegalState: noMoreActiveSessions()" + this.Name);
        }
    }
}
