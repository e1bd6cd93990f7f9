// Stands in for the PControl agent (pControl.exe) that runs on every remote machine and answers ZENNETRA's
// terminal-server questions over the portal (PortalV2, TCP 20000); not in the repository.
// Own small replacement on 003's PortalV2 server API: each session carries one PControlMessage request and is
// stopped with the reply. It keeps a list of terminal-server sessions: GetTerminalServerStatus answers with the
// first remote one (ieTSInfo) or none, LogoffTerminalServerSession removes the session with the given id.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.PortalV2;
using Messages;

namespace PControlAgent
    {
    /// <summary>One session on the terminal server; Remote marks a remote desktop (rdp) session.</summary>
    public class TerminalServerSession
        {
        public uint SessionId;
        public bool Remote = true;
        public string Username;
        public string ClientName;
        public IPAddress ClientAddress = IPAddress.Loopback;
        }

    public class PControlAgent : ISessionAccepter, ISession
        {
        public const int DefaultPort = 20000;

        /// <summary>The machine's sessions; lock it to change it while the agent runs.</summary>
        public readonly List<TerminalServerSession> Sessions = new List<TerminalServerSession>();

        object portal;

        /// <summary>Listens for ZENNETRA on listenAddress:port.</summary>
        public void Start(int port = DefaultPort, string listenAddress = "127.0.0.1")
            {
            lock (cynotor.ng.synchronization)
                {
                cynotor.ng.portalV2.Start(null, "PControl", out portal);
                cynotor.ng.portalV2.StartAcceptingSessions(portal, this);
                cynotor.ng.portalV2.AddTcpServer(portal, port, listenAddress);
                }
            }

        public void Stop()
            {
            lock (cynotor.ng.synchronization)
                if (portal != null)
                    cynotor.ng.portalV2.Cancel(ref portal);
            }

        void ISessionAccepter.ISessionAccepterNewSession(object SystemReferencePortal, object ClientReferencePortal, object SystemReferenceSession, CBinaryField Message, out ISession ISession, ref object ClientReferenceSession)
            {
            ISession = this;
            var request = new PControlMessage();
            var reply = new PControlMessage();
            reply.ieMessageType.Present = true;
            reply.ieResult.Present = true;
            if (!request.Decode(Message) || !request.ieMessageType.Present)
                Result(reply, false, "Missing IE MessageType");
            else
                {
                reply.ieMessageType.eMessageType.Value = request.ieMessageType.eMessageType.Value;
                lock (Sessions)
                    Handle(request, reply);
                }
            cynotor.ng.portalV2.session.Stop(SystemReferenceSession, reply);
            }

        static void Result(PControlMessage reply, bool success, string description)
            {
            reply.ieResult.Success.Value = success;
            reply.ieResult.Description.Value = description;
            }

        void Handle(PControlMessage request, PControlMessage reply)
            {
            switch (request.ieMessageType.eMessageType.Value)
                {
                case PControlMessage.MessageType.EMessageType.GetTerminalServerStatus:
                    {
                    Result(reply, true, "OK");
                    TerminalServerSession session = Sessions.FirstOrDefault(s => s.Remote);
                    if (session == null)
                        break;
                    reply.ieTSInfo.Present = true;
                    reply.ieTSInfo.SessionId.Value = session.SessionId;
                    reply.ieTSInfo.Remote.Value = true;
                    reply.ieTSInfo.Username.Value = session.Username;
                    reply.ieTSInfo.ClientName.Value = session.ClientName;
                    reply.ieTSInfo.ClientAddress = session.ClientAddress;
                    reply.ieTSInfo.ClientAddressFamily.Value = session.ClientAddress.AddressFamily.ToString();
                    break;
                    }
                case PControlMessage.MessageType.EMessageType.LogoffTerminalServerSession:
                    if (!request.ieLogoffInfo.Present)
                        Result(reply, false, "Missing IE LogoffInfo");
                    else if (Sessions.RemoveAll(s => s.SessionId == request.ieLogoffInfo.SessionId.Value) == 0)
                        Result(reply, false, "No session " + request.ieLogoffInfo.SessionId.Value);
                    else
                        Result(reply, true, "Logged off");
                    break;
                default:
                    Result(reply, false, "Unknown message type");
                    break;
                }
            }

        void ISession.ISessionFailed(object SystemReference, object ClientReference, string sError)
            {
            }

        void ISession.ISessionStopped(object SystemReference, object ClientReference, CBinaryField Message)
            {
            }

        void ISession.ISessionMessage(object SystemReference, object ClientReference, CBinaryField Message)
            {
            }
        }
    }
