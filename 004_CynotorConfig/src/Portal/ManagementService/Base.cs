/*
 * Runs one request-reply exchange with a named management server and reports the outcome to an
 * IBase callback. Start looks the server up in ServerList, creates a per-request Base that holds
 * the callback, and opens a portal session with the message on the server's portal reference. When
 * the session stops, ISessionStopped decodes the reply and calls Success only if the reply has a
 * message type and a result marked successful. Every other ending, including an unexpected
 * in-session message, becomes Failed with a description. Cancel forwards a session reference to
 * the portal.
 */
using Cynotor.Ng.Configuration.Private;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.PortalV2;

namespace Cynotor.Config.Portal.ManagementService
{
    // ReSharper disable ArrangeThisQualifier
    class Base : Portal.Base, ISession
    {
        /// <summary>
        /// Set only on instances made by Start; the static methods never use it.
        /// </summary>
        private IBase _Interface;


        /// <summary>
        /// Start a session to a ManagementService
        /// </summary>
        /// <param name="managementServerName">Name of the ManagementService according to ServerList used</param>
        /// <param name="message">The message that should be sent to the Managementservice</param>
        /// <param name="Interface">An instance of a IBase that may receive callback from this class</param>
        /// <param name="SystemReference">An object that represents the session internally</param>
        /// <returns>The result of the request to start a session</returns>
        public static bool Start(string managementServerName, ManagementServiceMessage message, IBase Interface, out object SystemReference)
        {
            using (CLogTrace.FunctionEntry(1000))
            {
                cynotor.ng.logtrace.TraceMultiLineFunctionParameter(1000, "ManagementServiceMessage", message);
                // Assigned first so the out parameter is null when the server name is unknown.
                SystemReference = null;

                // The name match ignores case. An unknown name yields null, and two servers whose
                // names are equal ignoring case would make the lookup throw.
                var ManagementServerObject = Cynotor.Config.ManagementService.ServerList.Instance[managementServerName];
                if (ManagementServerObject != null)
                {
                    var Session = new Base { _Interface = Interface };
                    // The server's portal reference is set only after its address lookup has
                    // reported a result; before that it is null.
                    if (cynotor.ng.portalV2.StartSession(ManagementServerObject.SystemReferencePortal, message, Session, null, out SystemReference))
                    {
                            return true;
                    }
                    cynotor.ng.logtrace.Trace(1000, "Unable to start session to ManagementService {0}", managementServerName);
                }
                else
                {
                    cynotor.ng.logtrace.Trace(1000, "ManagementService {0} not found", managementServerName);
                }
                return false;
            }
        }

        /// <summary>
        /// Cancel an ongoing session regardless of whether the server has started or not
        /// </summary>
        public static void Cancel(object SystemReference)
        {
            using (CLogTrace.FunctionEntry(1000))
            {
                cynotor.ng.portalV2.session.Cancel(SystemReference);
            }
        }

        #region internal classes (ISession)

        void ISession.ISessionFailed(object SystemReference, object ClientReference, string sError)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                _Interface.Failed(sError);
            }
        }

        void ISession.ISessionStopped(object SystemReference, object ClientReference, CBinaryField Message)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                if (Message != null)
                {
                    var ManagementServiceMessage = new ManagementServiceMessage();
                    // The checks run in order: decode, message type, result element, success flag.
                    // The first check that fails decides the description, and only a reply that
                    // passes all four reaches Success.
                    if (ManagementServiceMessage.Decode(Message))
                    {
                        if (ManagementServiceMessage.CMessageType.Present == false)
                        {
                            _Interface.Failed("Message type is missing from response message from Managementservice (master)");
                            return;
                        }

                        if (ManagementServiceMessage.ieResult.Present)
                        {
                            if (ManagementServiceMessage.ieResult.bSuccess)
                            {
                                _Interface.Success(ManagementServiceMessage);
                            }
                            else
                            {
                                // The server's own failure description is passed through
                                // unchanged.
                                _Interface.Failed(ManagementServiceMessage.ieResult.sDescription);
                            }
                        }
                        else
                        {
                            _Interface.Failed("The IE Result is missing");
                        }
                    }
                    else
                    {
                        _Interface.Failed("Unable to decode message");
                    }
                }
                else
                {
                    _Interface.Failed("No message received");
                }
            }
        }

        void ISession.ISessionMessage(object SystemReference, object ClientReference, CBinaryField Message)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                // This request does not expect to get messages from the Managementservice
                _Interface.Failed("Unexpected message received");

                // Cancelled after Failed has been reported, so the callback learns of the error
                // before the session is torn down.
                cynotor.ng.portalV2.session.Cancel(SystemReference);
            }
        }
        #endregion internal classes
    }
}
