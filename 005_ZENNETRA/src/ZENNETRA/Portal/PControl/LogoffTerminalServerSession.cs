/*
 * Asks the PControl service to log off one terminal-server session and reports the outcome through
 * ILogoffTerminalServerSession. Start opens a "PControl" portal, starts signaling with the new
 * instance as listener, and adds a TCP client. When the remote side reports up, IRemoteStatusUp
 * sends a logoff message that carries the session id. A stopped session then reports Success and a
 * failed one reports Failed, each followed by Cleanup and Finished. Unexpected messages are only
 * logged, and a down report does nothing.
 */
using ZENNETRA.kernel.Connections;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.PortalV2;
using Cynotor.Ng.PortalV2.Signaling;

namespace ZENNETRA.Portal.PControl
{
    internal partial class LogoffTerminalServerSession : Base, IRemoteStatus, ISession
    {
        /// <summary>
        /// Each session has its own message instance, so concurrent sessions do not overwrite each
        /// other's contents between Clear and StartSession.
        /// </summary>
        private Messages.PControlMessage _Message = new Messages.PControlMessage();

        /// <summary>
        /// Handles from the portal calls. Cleanup cancels the signaling and session handles first
        /// and the portal handle last.
        /// </summary>
        private object _SystemReferencePortal;
        private object _SystemReferencePortalSignaling;
        private object _SystemReferencePortalSession;
        private ILogoffTerminalServerSession _Interface;
        private uint _SessionID;

        /// <summary>
        /// The new instance is returned as systemReference, and the caller keeps it. The
        /// PControlAddress and PControlPort app settings override the endpoint argument and the
        /// default port 20000. A non-numeric port setting makes int.Parse throw.
        /// </summary>
        public static void Start(ILogoffTerminalServerSession itf, object clientReference, out object systemReference, string endpoint, uint sessionID)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                var session = new LogoffTerminalServerSession();
                session._Interface = itf;
                session._SessionID = sessionID;
                cynotor.ng.portalV2.Start("PControl", null, out session._SystemReferencePortal);
                cynotor.ng.portalV2.signaling.Start(session._SystemReferencePortal, session, clientReference, out session._SystemReferencePortalSignaling);
                // The portal and its signaling are started before the TCP client is added.
                cynotor.ng.portalV2.AddTcpClient(session._SystemReferencePortal, System.Configuration.ConfigurationManager.AppSettings["PControlAddress"] ?? endpoint, int.Parse(System.Configuration.ConfigurationManager.AppSettings["PControlPort"] ?? "20000"), "");
                systemReference = session;
            }
        }

        void IRemoteStatus.IRemoteStatusUp(object SystemReference, object ClientReference)
        {
            using (CLogTrace.FunctionEntry(0, this))
            {
                // The message is cleared and rebuilt on every up report. A later reconnect
                // therefore sends a fresh request and replaces the stored session handle.
                _Message.Clear();
                _Message.ieMessageType.Present = true;
                _Message.ieMessageType.eMessageType.Value = Messages.PControlMessage.MessageType.EMessageType.LogoffTerminalServerSession;
                _Message.ieLogoffInfo.Present = true;
                _Message.ieLogoffInfo.SessionId.Value = _SessionID;
                cynotor.ng.portalV2.StartSession(_SystemReferencePortal, _Message, this, ClientReference, out _SystemReferencePortalSession);
            }
        }

        /// <summary>
        /// A down report is ignored; session failures arrive through ISessionFailed.
        /// </summary>
        void IRemoteStatus.IRemoteStatusDown(object SystemReference, object ClientReference)
        {
            using (CLogTrace.FunctionEntry(0, this))
            {
            }
        }

        void ISession.ISessionFailed(object SystemReference, object ClientReference, string sError)
        {
            using (CLogTrace.FunctionEntry(0, this))
            {
                // Failed ignores its format and args, so the error text is not passed on to the
                // interface.
                Failed(ClientReference, sError);
            }
        }

        void ISession.ISessionStopped(object SystemReference, object ClientReference, CBinaryField Message)
        {
            using (CLogTrace.FunctionEntry(0, this))
            {
                // Success is reported before Cleanup, so the handler runs while the portal handles
                // are still open.
                _Interface.Success(this, ClientReference);
                Cleanup();
                Finished();
            }
        }

        void ISession.ISessionMessage(object SystemReference, object ClientReference, CBinaryField Message)
        {
            using (CLogTrace.FunctionEntry(0, this))
            {
                // Any reply other than the session stop is logged and otherwise ignored.
                cynotor.ng.logtrace.Log("Unexpected messsage received from pControl");
            }
        }

        private void Failed(object clientReference, string format, params object[] args)
        {
            using (CLogTrace.FunctionEntry(0, this))
            {
                _Interface.Failed(this, clientReference);
                Cleanup();
                Finished();
            }
        }

        private void Cleanup()
        {
            using (CLogTrace.FunctionEntry(0, this))
            {
                cynotor.ng.portalV2.signaling.Cancel(ref _SystemReferencePortalSignaling);
                // The session handle is null when the remote side never came up, so it is
                // cancelled only when present; the other two handles are cancelled in every case.
                if (_SystemReferencePortalSession != null)
                    cynotor.ng.portalV2.session.Cancel(ref _SystemReferencePortalSession);
                cynotor.ng.portalV2.Cancel(ref _SystemReferencePortal);
            }
        }
    }
}
