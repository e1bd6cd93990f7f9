/*
 * Represents one remote peer reached over a portal connection. It sends its own identification as
 * soon as it is constructed. It learns the peer's identity and up or down state from the message
 * held in the shared PortalMessage.RxMsg. It keeps two dictionaries of sessions, one for sessions
 * opened here and one for sessions the peer opened, both keyed by session id. Every outgoing
 * message is built in the shared PortalMessage.TxMsg and then passed to Send, so the receive
 * handlers must run while their message is the current RxMsg, and each send must finish before the
 * next one fills TxMsg.
 */
namespace Cynotor.Ng.PortalV2.Private
{
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using Cynotor.Ng;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.LogTrace;
using Activity = Cynotor.Ng.LogTrace.Activity;
using Cynotor.Ng.Messaging;

using Cynotor.Ng.Connections.Tcp.Private;
using Cynotor.Ng.Connections.Configured.Private;

  /// <summary> Represents remote Instance. </summary> 
  public class Instance : IComparable<Instance>
  {
    /// <summary>
    /// Stays 0 until an identification carries a portal version. OnServerIsDown sends a down
    /// acknowledgement while the version is below 3, and SendIdentification treats values below 4
    /// as unable to follow a distribution change.
    /// </summary>
    internal int                  m_iOtherPartyPortalVersion                      { get; set; }                   // Version 4: support for distributionnumbers/size
    /// <summary>
    /// OnConnectionClosed sets this to null. Send and OnServerIsDown check it for null, so once it
    /// is cleared nothing more is written to the peer.
    /// </summary>
    internal Connection.Base      _Connection;
    internal Distribution         m_Distribution                                  { get; set; }
    /// <summary>
    /// Only OnIdentificationReceived sets this. Until then OnServerIsUp ignores up reports,
    /// incoming StartSession requests are answered with a fail, and Send traces only the address.
    /// </summary>
    internal bool                 m_bIdentified                                   { get; set; }
    public   string               RemoteIpAddress                                 { get; internal set; }          // [read]
    public   int                  RemotePort                                      { get; internal set; }          // [read]
    public   string               RemoteComputerName                              { get; internal set; }          // [read]
    public   string               RemoteApplicationName                           { get; internal set; }          // [read]
    public   string               RemoteVersion                                   { get; internal set; }          // [read]
    public   string               RemoteInstance                                  { get; internal set; }          // [read]
    public   string               RemoteInstanceSpecifier                         { get; internal set; }          // [read]
    /// <summary>
    /// Computed by PortalV2.Portal.GetInstanceSpecifier, and only when the identification carries
    /// an instance specifier.
    /// </summary>
    internal long                 m_iRemoteInstanceSpecifierHash                  { get; set; }                   // [read]
    /// <summary>
    /// Taken from the peer's identification. CompareTo uses it to order instances that are in the
    /// same remote state.
    /// </summary>
    internal int                  m_iRemotePriority                               { get; set; }                   // [read] 
    public   DateTime             CreationTime                                    { get; set; }                   // [read]
    public   EState               RemoteState                                     { get; internal set; }          // [read]
    public   EState               LocalState                                      { get; internal set; }          // [read]        
    /// <summary>
    /// Sessions opened from this side, keyed by the id this side chose. StartClientSession adds to
    /// it; the stop, fail, cancel and connection-close paths remove from it.
    /// </summary>
    internal Dictionary<ulong, Session>    m_lstSessionsStarted    { get; set; }
    /// <summary>
    /// Sessions the peer opened, keyed by the request id the peer sent. OnStartSessionReceived
    /// fills it.
    /// </summary>
    internal Dictionary<ulong, Session>    m_lstSessionsReceived   { get; set; }
    /// <summary>
    /// High-water mark of the started-session count, recomputed on each add.
    /// </summary>
    public   int                  MaxSessionsStarted                              { get; private set; }           // [read]
    public   int                  MaxSessionsReceived                             { get; private set; }           // [read]
    /// <summary>
    /// Running total of sessions started here; it is never decremented, unlike the dictionary
    /// count.
    /// </summary>
    public   int                  SessionsStarted                                 { get; private set; }           // [read]
    public   int                  SessionsReceived                                { get; private set; }           // [read]

    /// <summary>
    /// -1 means no identification has been attempted yet, so SendIdentification skips its change
    /// report on the first call. Afterwards it holds the portal value used in the last attempt.
    /// </summary>
    private int _iCurrentDistributionNumber   = -1;
    private int _iCurrentDistributionSize     = -1;


    /// <summary>
    /// bConfigured chooses which connection helper resolves the remote endpoint and which
    /// Connection subclass wraps the reference. LocalState and the dictionaries are set before
    /// SendIdentification because that call reads LocalState to decide whether to announce the up
    /// state.
    /// </summary>
    internal Instance(object systemReferenceConnection, Distribution Distribution, EState eLocalState, string sLocalInstanceSpecifier, bool bConfigured)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        if (bConfigured)
        {
          IPEndPoint  remoteEndPoint = cynotor.ng.connections.configured.connection.RemoteEndPointIP(systemReferenceConnection);
          RemoteIpAddress = remoteEndPoint.Address.ToString( );
          RemotePort      = remoteEndPoint.Port;
          _Connection     = new Connection.Configured(systemReferenceConnection);
        }
        else
        {
          IPEndPoint  remoteEndPoint = cynotor.ng.connections.tcp.connection.RemoteEndPointIP(systemReferenceConnection);
          RemoteIpAddress = remoteEndPoint.Address.ToString( );
          RemotePort      = remoteEndPoint.Port;
          _Connection     = new Connection.NonConfigured(systemReferenceConnection);
        }
        m_Distribution = Distribution;
        LocalState = eLocalState;
        CreationTime = DateTime.Now;
        m_lstSessionsStarted = new Dictionary<ulong, Session>( );
        m_lstSessionsReceived = new Dictionary<ulong, Session>( );
        // Identification goes out at once. m_bIdentified is still false here, so the message is
        // sent only when the local distribution number is below the distribution size.
        SendIdentification(sLocalInstanceSpecifier);
      }
    }


    /// <summary>
    /// CleanUp cleans up all resources
    /// </summary>
    internal void CleanUp()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // Each session is cleaned up and both lists are emptied. Unlike OnConnectionClosed, no
        // session callback is told and the distribution is not notified.
        foreach (KeyValuePair<ulong, Session> Session in m_lstSessionsStarted)
          Session.Value.CleanUp();
        m_lstSessionsStarted.Clear();
        foreach (KeyValuePair<ulong, Session> Session in m_lstSessionsReceived)
          Session.Value.CleanUp();
        m_lstSessionsReceived.Clear();
      }
    }


    /// <summary> Start accepting sessions. </summary> 
    internal void StartAcceptingSessions( )
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // The state test makes repeated calls harmless: a second call sends no duplicate up
        // message.
        if (LocalState != EState.eUp)
        {
          LocalState = EState.eUp;
          SendUpMessage( );
        }
      }
    }


    /// <summary> Stop accepting sessions. </summary> 
    internal void StopAcceptingSessions()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // As in StartAcceptingSessions, the down message is sent only on the transition.
        if (LocalState != EState.eDown)
        {
          LocalState = EState.eDown;
          SendDownMessage();
        }
      }
    }


    internal void OnConnectionClosed()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // The connection is cleared first so that OnServerIsDown skips its down acknowledgement
        // and no later Send writes to the closed link.
        _Connection = null;
        OnServerIsDown();
        // The loop walks a copy because it removes entries from the original, and changing a
        // Dictionary while enumerating it throws. Each started session is reported failed with
        // "Connection Closed" and then cleaned up.
        Dictionary<ulong, Session>.Enumerator enumerator = new Dictionary<ulong, Session>(m_lstSessionsStarted).GetEnumerator();
        while (enumerator.MoveNext())
        {
          KeyValuePair< ulong, Session> Session = enumerator.Current;
          m_lstSessionsStarted.Remove(Session.Key);
          Session.Value.m_pISession.ISessionFailed(Session.Value, Session.Value.m_pClientReference, "Connection Closed");
          Session.Value.CleanUp();
        }
        enumerator = new Dictionary<ulong, Session>(m_lstSessionsReceived).GetEnumerator();
        while (enumerator.MoveNext())
        {
          KeyValuePair< ulong, Session> Session = enumerator.Current;
          m_lstSessionsReceived.Remove(Session.Key);
          // A received session whose accepter returned no ISession has no one to tell, so it is
          // only detached from this instance.
          if (Session.Value.m_pISession != null)
          {
            Session.Value.m_pISession.ISessionFailed(Session.Value, Session.Value.m_pClientReference, "Connection Closed");
            Session.Value.CleanUp();
          }
          else
          {
            Session.Value.m_pInstance = null;
          }
        }
        // The distribution is notified last, after both session lists have been emptied.
        m_Distribution.OnInstanceDisconnected(this);
      }
    }


    /// <summary>
    /// Reads the identification currently in PortalMessage.RxMsg, so it must run while that message
    /// is current.
    /// </summary>
    internal void OnIdentificationReceived()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // Set before anything else because OnServerIsUp, called further down, ignores peers that
        // are not yet identified.
        m_bIdentified = true;
        RemoteComputerName    = PortalMessage.RxMsg.m_cProcessInfo.m_sComputerName;
        RemoteApplicationName = PortalMessage.RxMsg.m_cProcessInfo.m_sName;
        RemoteVersion         = PortalMessage.RxMsg.m_cProcessInfo.m_sVersion;
        // An empty instance string falls back to the numeric instance number; for example, number
        // 2 gives "2". In that case the number must have a value.
        if (string.IsNullOrEmpty(PortalMessage.RxMsg.m_cProcessInfo.m_sInstanceString))
        {
          RemoteInstance = PortalMessage.RxMsg.m_cProcessInfo.m_iInstanceNumber.Value.ToString();
        }
        else
        {
          RemoteInstance = PortalMessage.RxMsg.m_cProcessInfo.m_sInstanceString;
        }
        m_iRemotePriority = PortalMessage.RxMsg.m_cProcessInfo.m_iPriority;

        if (PortalMessage.RxMsg.m_cInstanceSpecifier.Present)
        {
          RemoteInstanceSpecifier = PortalMessage.RxMsg.m_cInstanceSpecifier.m_sValue;
          m_iRemoteInstanceSpecifierHash = PortalV2.Portal.GetInstanceSpecifier(PortalMessage.RxMsg.m_cInstanceSpecifier.m_sValue);
        }

        // The distribution hears of the identification before the portal version below is stored.
        // During that call m_iOtherPartyPortalVersion still holds its earlier value, which is 0 on
        // a first identification.
        m_Distribution.OnInstanceIdentified(this);
        if (PortalMessage.RxMsg.m_cPortalVersion.Present)
        {
          m_iOtherPartyPortalVersion = PortalMessage.RxMsg.m_cPortalVersion.m_iVersion;
        }
        // An identification can carry the up state, which spares the peer a separate state-change
        // message.
        if (PortalMessage.RxMsg.m_cState.Present && PortalMessage.RxMsg.m_cState.m_eState == PortalMessage.EState.stUp)
        {
          OnServerIsUp();
        }

        cynotor.ng.logtrace.FwTrace(Activity.Portal, "ComputerName: {0}; Application {1}[{2}]", RemoteComputerName, RemoteApplicationName, RemoteInstance);

        // Only configured connections are reported to the signaling implementation.
        if (_Connection != null && _Connection is Connection.Configured)
        {
          SignalingImplementation.Instance.ConnectionIdentified(_Connection.SystemReference, RemoteApplicationName, RemoteInstance);
        }
        // The remote info text has the form Application[Instance] @ Computer (Version).
        if (ConnectionInstance.CurrentConnectionInstance != null)
        {
          ConnectionInstance.CurrentConnectionInstance.SetRemoteInfo($"{RemoteApplicationName}[{RemoteInstance}] @ {RemoteComputerName} ({RemoteVersion})");
        }
      }
    }


    internal void OnStateChangeReceived()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // stRequestDown is handled the same as stDown, and any other state, such as stAckDown, is
        // ignored. The state element must be present because its Value is read.
        switch (PortalMessage.RxMsg.m_cState.m_eState.Value)
        {
        case PortalMessage.EState.stUp:
          OnServerIsUp();
          break;

        case PortalMessage.EState.stDown:
        case PortalMessage.EState.stRequestDown:
          OnServerIsDown();
          break;
        }
      }
    }


    internal void OnSessionFailed(Session Session)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // The key removed is the request id of the message now in PortalMessage.RxMsg, not the
        // session's own id, so this must run while that message is current. The session's
        // direction flag picks the list.
        if (Session.m_bSessionStartedLocal)
          m_lstSessionsStarted.Remove(PortalMessage.RxMsg.m_cRequest.m_uiId);
        else
          m_lstSessionsReceived.Remove(PortalMessage.RxMsg.m_cRequest.m_uiId);
        Session.m_pInstance = null;
      }
    }


    internal void OnStartSessionReceived()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // A StartSession is accepted only when this side is up and the peer is identified. When
        // this side is down the peer gets an instance-down reply. When the peer is not yet
        // identified it gets a fail-session reply carrying the same request id.
        if (LocalState == EState.eUp)
        {
          if (m_bIdentified)
          {
            Session Session = new Session(this, false, PortalMessage.RxMsg.m_cRequest.m_uiId);
            // Add throws if the peer reuses a request id that is still open.
            m_lstSessionsReceived.Add(Session.m_ui64SessionId, Session);
            ++SessionsReceived;
            MaxSessionsReceived = Math.Max(MaxSessionsReceived, m_lstSessionsReceived.Count);

            ISession pISession;
            object pClientReference = null;
            cynotor.ng.logtrace.FwTrace(Activity.Portal, "Created SystemReferenceSession{{{0}}}", Session.GetHashCode());
            // If the request carries an endpoint message, its type is kept on the session and the
            // message is handed to the accepter; otherwise the accepter receives null.
            if (PortalMessage.RxMsg.m_cEndPointMsg.Present)
            {
              Session.m_eMessageType = PortalMessage.RxMsg.m_cEndPointMsg.m_eType;
              m_Distribution.m_Portal.m_ISessionAccepter.ISessionAccepterNewSession(m_Distribution.m_Portal,
                                                                                    m_Distribution.m_Portal.m_ClientReference,
                                                                                    Session,
                                                                                    PortalMessage.RxMsg.m_cEndPointMsg.m_cMessage,
                                                                                    out pISession,
                                                                                    ref pClientReference);
            }
            else
            {
              m_Distribution.m_Portal.m_ISessionAccepter.ISessionAccepterNewSession(m_Distribution.m_Portal,
                                                                                    m_Distribution.m_Portal.m_ClientReference,
                                                                                    Session,
                                                                                    null,
                                                                                    out pISession,
                                                                                    ref pClientReference);
            }
            // Whatever the accepter returned is stored, even null. Later handlers check
            // m_pISession and skip callbacks and CleanUp when it is null.
            Session.m_pISession = pISession;
            Session.m_pClientReference = pClientReference;
          }
          else
          {
            SendFailSessionMessage(PortalMessage.RxMsg.m_cRequest.m_uiId, false, "Received StartSession before identification");
          }
        }
        else
        {
          SendInstanceDownMessage();
        }
      }
    }


    internal void OnStopSessionReceived()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // Without the Request element the session cannot be located, so the message is dropped
        // after the programmer is mailed.
        if (!PortalMessage.RxMsg.m_cRequest.Present)
        {
          cynotor.ng.guard.SendMailToProgrammer("Portal Missing IE: Request");
          return;
        }
        // m_bIdCreatedBySender tells GetSession which list to search: an id created by the sender
        // means the peer started the session.
        Session Session = GetSession(PortalMessage.RxMsg.m_cRequest.m_bIdCreatedBySender, PortalMessage.RxMsg.m_cRequest.m_uiId);
        // An unknown id is ignored without any reply.
        if (Session != null)
        {
          cynotor.ng.logtrace.FwTrace(Activity.Portal, "Found SystemReferenceSession{{{0}}}", Session.GetHashCode());
          if (Session.m_pISession != null)
          {
            Session.m_pISession.ISessionStopped(Session,
                                                Session.m_pClientReference,
                                                PortalMessage.RxMsg.m_cEndPointMsg.Present ? PortalMessage.RxMsg.m_cEndPointMsg.m_cMessage : null);
          }
          // The callback runs before the session leaves its list, so it still sees the session
          // registered.
          if (Session.m_bSessionStartedLocal)
          {
            m_lstSessionsStarted.Remove(Session.m_ui64SessionId);
          }
          else
          {
            m_lstSessionsReceived.Remove(Session.m_ui64SessionId);
          }
          // CleanUp runs only for sessions that had an ISession, but every session is detached
          // from this instance.
          if (Session.m_pISession != null)
          {
            Session.CleanUp();
          }
          Session.m_pInstance = null;
        }
      }
    }


    internal void OnFailSessionReceived()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        if (!PortalMessage.RxMsg.m_cRequest.Present)
        {
          cynotor.ng.guard.SendMailToProgrammer("Portal Missing IE: Request");
          return;
        }
        Session Session = GetSession(PortalMessage.RxMsg.m_cRequest.m_bIdCreatedBySender, PortalMessage.RxMsg.m_cRequest.m_uiId);
        if (Session != null)
        {
          cynotor.ng.logtrace.FwTrace(Activity.Portal, "Found SystemReferenceSession{{{0}}}", Session.GetHashCode());  
          if (Session.m_pISession != null)
          {
            // The failure reason is taken from the Reason element of the received message.
            Session.m_pISession.ISessionFailed(Session, Session.m_pClientReference, PortalMessage.RxMsg.m_cReason.m_sReason);
          }
          if (Session.m_bSessionStartedLocal)
          {
            m_lstSessionsStarted.Remove(Session.m_ui64SessionId);
          }
          else
          {
            m_lstSessionsReceived.Remove(Session.m_ui64SessionId);
          }
          if (Session.m_pISession != null)
          {
            Session.CleanUp();
          }
          Session.m_pInstance = null;
        }
      }
    }


    internal void OnSessionMessageReceived()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        if (!PortalMessage.RxMsg.m_cRequest.Present)
        {
          cynotor.ng.guard.SendMailToProgrammer("Portal Missing IE: Request");
          return;
        }
        // Both Request and EndPointMsg must be present; if either is missing the message is
        // dropped after the programmer is mailed.
        if (!PortalMessage.RxMsg.m_cEndPointMsg.Present)
        {
          cynotor.ng.guard.SendMailToProgrammer("Portal Missing IE: EndPointMsg");
          return;
        }
        Session Session = GetSession(PortalMessage.RxMsg.m_cRequest.m_bIdCreatedBySender, PortalMessage.RxMsg.m_cRequest.m_uiId);
        if (Session != null)
        {
          cynotor.ng.logtrace.FwTrace(Activity.Portal, "Found SystemReferenceSession{{{0}}}", Session.GetHashCode());
          // The session stays registered. Sessions without an ISession silently lose the payload.
          if (Session.m_pISession != null)
            Session.m_pISession.ISessionMessage(Session, Session.m_pClientReference, PortalMessage.RxMsg.m_cEndPointMsg.m_cMessage);
        }
      }
    }


    internal void OnMessageFromServer()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // The lookup works as in the other handlers. The session found is expected to have an
        // ISession, because the callbacks below are called on it directly.
        Session Session = GetSession(PortalMessage.RxMsg.m_cRequest.m_bIdCreatedBySender, PortalMessage.RxMsg.m_cRequest.m_uiId);
        if (Session != null)
        {
          cynotor.ng.logtrace.FwTrace(Activity.Portal, "Found SystemReferenceSession{{{0}}}", Session.GetHashCode());
          // When m_cNotTheLastResponse is present, the message is passed on as an intermediate
          // one. Otherwise the session ends as stopped, and the session is then removed
          // from the started list and cleaned up.
          if (PortalMessage.RxMsg.m_cNotTheLastResponse.Present)
          {
            // Messages built by SendSessionMessage carry NotTheLastResponse, so they arrive here
            // as intermediate ones.
            Session.m_pISession.ISessionMessage(Session, Session.m_pClientReference, PortalMessage.RxMsg.m_cEndPointMsg.m_cMessage);
          }
          else
          {
            Session.m_pISession.ISessionStopped(Session,
                                                Session.m_pClientReference,
                                                PortalMessage.RxMsg.m_cEndPointMsg.Present ? PortalMessage.RxMsg.m_cEndPointMsg.m_cMessage : null);
            m_lstSessionsStarted.Remove(Session.m_ui64SessionId);
            Session.CleanUp();
          }
        }
      }
    }


    /// <summary>
    /// The caller supplies the session, which the peer opened. An intermediate message is passed
    /// on, while the final one ends the session and removes it from m_lstSessionsReceived.
    /// </summary>
    internal void OnMessageFromClient(Session Session)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        if (PortalMessage.RxMsg.m_cNotTheLastResponse.Present)
        {
          if (Session.m_pISession != null)
          {
            Session.m_pISession.ISessionMessage(Session, Session.m_pClientReference, PortalMessage.RxMsg.m_cEndPointMsg.m_cMessage);
          }
        }
        else
        {
          // On the final message the callback learns the session stopped, together with any
          // endpoint message. The session is then removed, cleaned up if it had an ISession, and
          // detached.
          if (Session.m_pISession != null)
            Session.m_pISession.ISessionStopped(Session, Session.m_pClientReference, PortalMessage.RxMsg.m_cEndPointMsg.Present ? PortalMessage.RxMsg.m_cEndPointMsg.m_cMessage : null);
          m_lstSessionsReceived.Remove(Session.m_ui64SessionId);
          if (Session.m_pISession != null)
          {
            Session.CleanUp();
          }
          Session.m_pInstance = null;
        }
      }
    }
      

    internal void OnServerIsUp()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // Up reports from a peer that has not identified itself yet are dropped.
        // OnIdentificationReceived sets the flag before calling this method.
        if (!m_bIdentified)
        {
          return;
        }

        // The transition check keeps this instance from being added twice to the portal's up list
        // when both the identification and a state change report up.
        if (RemoteState != EState.eUp)
        {
          RemoteState = EState.eUp;
          m_Distribution.m_Portal.m_lstAllInstancesThatAreUp.Add(this);
          m_Distribution.OnInstanceIsUp();
        }

      }
    }


    internal void OnServerIsDown()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // Peers below portal version 3 get a down acknowledgement on every call, even when already
        // down. A null connection suppresses it.
        if (m_iOtherPartyPortalVersion < 3 && _Connection != null)
        {
          SendDownAck();
        }

        // Only the transition updates the portal's up list and tells the distribution.
        if (RemoteState != EState.eDown)
        {
          RemoteState = EState.eDown;
          m_Distribution.m_Portal.m_lstAllInstancesThatAreUp.Remove(this);
          m_Distribution.OnInstanceIsDown();
        }
      }
    }


    internal void StartClientSession(Session Session, CMessage Message)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // The legacy message type reflects the session's direction, and the V2 type marks a
        // session start. m_bIdCreatedBySender is true because this side picked the id.
        PortalMessage.TxMsg.Clear();
        PortalMessage.TxMsg.m_cMessageType.Present = true;
        PortalMessage.TxMsg.m_cMessageType.m_eMessageType = Session.m_bSessionStartedLocal ? PortalMessage.EMessageType.mtMessageFromClient : PortalMessage.EMessageType.mtMessageFromServer;
        PortalMessage.TxMsg.m_cMessageTypeV2.Present = true;
        PortalMessage.TxMsg.m_cMessageTypeV2.m_eMessageType = PortalMessage.EMessageTypeV2.mtStartSession;
        PortalMessage.TxMsg.m_cRequest.Present = true;
        PortalMessage.TxMsg.m_cRequest.m_uiId                  = Session.m_ui64SessionId;
        PortalMessage.TxMsg.m_cRequest.m_bIdCreatedBySender    = true;
        PortalMessage.TxMsg.m_cEndPointMsg.Present = true;
        // With no CMessage, the buffer, size and message type already stored on the session are
        // sent instead, typed with the session's own message type.
        if (Message != null)
        {
          PortalMessage.TxMsg.m_cEndPointMsg.m_cMessage = Message;
          PortalMessage.TxMsg.m_cEndPointMsg.m_eType.Value = MessageTypeEnum.NgMessage;
        }
        else
        {
          PortalMessage.TxMsg.m_cEndPointMsg.m_cMessage.Set(Session.m_pMessage, Session.m_iMessageSize);
          PortalMessage.TxMsg.m_cEndPointMsg.m_eType.Value = Session.m_eMessageType;
        }

        // The session is registered only after Send, and Add throws if the id is already present.
        // For example, with three sessions already open and a maximum of 3, the count becomes 4
        // and so does MaxSessionsStarted.
        Send();
        m_lstSessionsStarted.Add(PortalMessage.TxMsg.m_cRequest.m_uiId, Session);
        ++SessionsStarted;
        MaxSessionsStarted = Math.Max(MaxSessionsStarted, m_lstSessionsStarted.Count);
      }
    }


    /// <summary>
    /// Works like the CMessage overload but sets no legacy message type. The endpoint type comes
    /// from the caller, and the payload from Message.Value and Message.BufferLength.
    /// </summary>
    internal void StartClientSession(Session Session, CBinaryField Message, MessageTypeEnum endpointmessagetype)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        PortalMessage.TxMsg.Clear();
        PortalMessage.TxMsg.m_cMessageTypeV2.Present = true;
        PortalMessage.TxMsg.m_cMessageTypeV2.m_eMessageType = PortalMessage.EMessageTypeV2.mtStartSession;
        PortalMessage.TxMsg.m_cRequest.Present = true;
        PortalMessage.TxMsg.m_cRequest.m_uiId = Session.m_ui64SessionId;
        PortalMessage.TxMsg.m_cRequest.m_bIdCreatedBySender = true;
        PortalMessage.TxMsg.m_cEndPointMsg.Present = true;
        PortalMessage.TxMsg.m_cEndPointMsg.m_eType.Value = endpointmessagetype;
        PortalMessage.TxMsg.m_cEndPointMsg.m_cMessage.Set(Message.Value, Message.BufferLength);

        Send();
        m_lstSessionsStarted.Add(PortalMessage.TxMsg.m_cRequest.m_uiId, Session);
        ++SessionsStarted;
        MaxSessionsStarted = Math.Max(MaxSessionsStarted, m_lstSessionsStarted.Count);
      }
    }


    /// <summary>
    /// Only the local registration is removed; nothing is sent to the peer. A missing entry is
    /// logged, and Remove then does nothing.
    /// </summary>
    internal void CancelSession(Session Session)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        if (Session.m_bSessionStartedLocal)
        {
          if (!m_lstSessionsStarted.ContainsKey(Session.m_ui64SessionId))
          {
            cynotor.ng.logtrace.Log("PortalV2 - CancelSession: Session {0} was already removed from administration", Session.GetHashCode());
          }
          m_lstSessionsStarted.Remove(Session.m_ui64SessionId);
        }
        else
        {
          if (!m_lstSessionsReceived.ContainsKey(Session.m_ui64SessionId))
          {
            cynotor.ng.logtrace.Log("PortalV2 - CancelSession: Session {0} was already removed from administration", Session.GetHashCode());
          }
          m_lstSessionsReceived.Remove(Session.m_ui64SessionId);
        }
      }
    }


    internal void FailSession(Session Session, string sError)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // The peer is told first, then the local entry is removed. The session itself is neither
        // cleaned up nor detached here.
        SendFailSessionMessage(Session, sError);
        if (Session.m_bSessionStartedLocal)
        {
          if (!m_lstSessionsStarted.ContainsKey(Session.m_ui64SessionId))
          {
            cynotor.ng.logtrace.Log("PortalV2 - FailSession: Session {0} was already removed from administration", Session.GetHashCode());
          }
          m_lstSessionsStarted.Remove(Session.m_ui64SessionId);
        }
        else
        {
          if (!m_lstSessionsReceived.ContainsKey(Session.m_ui64SessionId))
          {
            cynotor.ng.logtrace.Log("PortalV2 - FailSession: Session {0} was already removed from administration", Session.GetHashCode());
          }
          m_lstSessionsReceived.Remove(Session.m_ui64SessionId);
        }
      }
    }


    internal void StopSession(Session Session, CBinaryField Message)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // As in FailSession, the peer is told first. A null Message sends the stop without an
        // endpoint message.
        SendStopSessionMessage(Session, Message);
        if (Session.m_bSessionStartedLocal)
        {
          if(!m_lstSessionsStarted.ContainsKey(Session.m_ui64SessionId))
          {
            cynotor.ng.logtrace.Log("PortalV2 - StopSession: Session {0} was already removed from administration", Session.GetHashCode());
          }
          m_lstSessionsStarted.Remove(Session.m_ui64SessionId);
        }
        else
        {
          if (!m_lstSessionsReceived.ContainsKey(Session.m_ui64SessionId))
          {
            cynotor.ng.logtrace.Log("PortalV2 - StopSession: Session {0} was already removed from administration", Session.GetHashCode());
          }
          m_lstSessionsReceived.Remove(Session.m_ui64SessionId);
        }
      }
    }


    internal void MessageSession(Session Session, CBinaryField Message)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // Sends an intermediate message; the session stays registered in its list.
        SendSessionMessage(Session, Message);
      }
    }
 

    internal void Send()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // Every outgoing message passes through here, so each one carries portal version 4 and the
        // C# language marker, whatever the caller filled in.
        cynotor.ng.logtrace.FwTrace(Activity.Portal, "Address      = {0}:{1}", RemoteIpAddress, RemotePort);
        if (m_bIdentified)
        {
          cynotor.ng.logtrace.FwTrace(Activity.Portal, "ComputerName = {0}", RemoteComputerName);
          cynotor.ng.logtrace.FwTrace(Activity.Portal, "Application  = {0}[{1}]", RemoteApplicationName, RemoteInstance);
        }
        PortalMessage.TxMsg.m_cPortalVersion.Present = true;
        PortalMessage.TxMsg.m_cPortalVersion.m_iVersion = 4; // distributionnumbers/size
        PortalMessage.TxMsg.m_cPortalVersion.m_eLanguage = PortalMessage.ELanguage.lCSharp;
        cynotor.ng.logtrace.FwTraceMultiLineFunctionParameter(Activity.Portal, "PortalMessage", PortalMessage.TxMsg);
        // TxMsg is shared, so a caller must fill it completely and call Send before any other
        // message is built.
        PortalMessage.TxMsg.Encode();
        // Without a connection the encoded message is dropped, and an attached debugger is stopped
        // at this point.
        if (_Connection != null)
          _Connection.Send(PortalMessage.TxMsg.EncodedBuffer, PortalMessage.TxMsg.EncodedBufferSize);
        else
        {
          if (Debugger.IsAttached)
            Debugger.Break();
        }
      }
    }

    
    internal void SendIdentification(string sLocalInstanceSpecifier)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        int iLocalPriority = PortalV2.Portal.Instance.m_iPriority;

        // Conditions to report issue to operator
        // 1: _iCurrentDistributionSize != -1 && _iCurrentDistributionSize != Portal.Instance.m_iDistributionSize
        // 2: _iCurrentDistributionNumber != -1 && _iCurrentDistributionNumber != Portal.Instance.m_iDistributionNumber
        // m_bIdentified && m_iOtherPartyPortalVersion < 4 we can only tell the other party to restart their program
        if (_iCurrentDistributionSize != -1 && _iCurrentDistributionSize != PortalV2.Portal.Instance.m_iDistributionSize)
        {
          cynotor.ng.logtrace.FwTrace(Activity.Portal, "The distributionsize changed from {0} to {1}", _iCurrentDistributionSize, PortalV2.Portal.Instance.m_iDistributionSize);
          if (m_bIdentified && m_iOtherPartyPortalVersion < 4)
          {
            StatusMessage SM = new StatusMessage(StatusInterfaceData.EErrorType.eRepeating, StatusInterfaceData.EError.eErrorConfigurationChanged);
            SM.AddField(StatusInterfaceData.EField.eFieldComputerName, RemoteComputerName);
            SM.AddField(StatusInterfaceData.EField.eFieldAppName,      RemoteApplicationName);
            SM.AddField(StatusInterfaceData.EField.eFieldInstance,     RemoteInstance);
            SM.AddField(StatusInterfaceData.EField.eFieldDescription,  "The distributionsize changed, the other party does not support this and needs to be restarted");
            cynotor.ng.fcr.Send(SM);
          }
          else if (!m_bIdentified)
          {
            StatusMessage SM = new StatusMessage(StatusInterfaceData.EErrorType.eRepeating, StatusInterfaceData.EError.eErrorConfigurationChanged);
            SM.AddField(StatusInterfaceData.EField.eFieldIpAddress,    RemoteIpAddress);
            SM.AddField(StatusInterfaceData.EField.eFieldDescription,  "The distributionsize changed, the other party might not support this and needs to be restarted");
            cynotor.ng.fcr.Send(SM);
          }
        }
        // Same report rules as for the distribution size, applied to the distribution number.
        if (_iCurrentDistributionNumber != -1 && _iCurrentDistributionNumber != PortalV2.Portal.Instance.m_iDistributionNumber)
        {
          cynotor.ng.logtrace.FwTrace(Activity.Portal, "The distributionnumber changed from {0} to {1}", _iCurrentDistributionNumber, PortalV2.Portal.Instance.m_iDistributionNumber);
          if (m_bIdentified && m_iOtherPartyPortalVersion < 4)
          {
            StatusMessage SM = new StatusMessage(StatusInterfaceData.EErrorType.eRepeating, StatusInterfaceData.EError.eErrorConfigurationChanged);
            SM.AddField(StatusInterfaceData.EField.eFieldComputerName, RemoteComputerName);
            SM.AddField(StatusInterfaceData.EField.eFieldAppName, RemoteApplicationName);
            SM.AddField(StatusInterfaceData.EField.eFieldInstance, RemoteInstance);
            SM.AddField(StatusInterfaceData.EField.eFieldDescription, "The distributionnumber changed, the other party does not support this and needs to be restarted");
            cynotor.ng.fcr.Send(SM);
          }
          else if (!m_bIdentified)
          {
            StatusMessage SM = new StatusMessage(StatusInterfaceData.EErrorType.eRepeating, StatusInterfaceData.EError.eErrorConfigurationChanged);
            SM.AddField(StatusInterfaceData.EField.eFieldIpAddress,   RemoteIpAddress);
            SM.AddField(StatusInterfaceData.EField.eFieldDescription, "The distributionnumber changed, the other party might not support this and needs to be restarted");
            cynotor.ng.fcr.Send(SM);
          }
        }

        // Stored before the send test, so the next call compares against these values even when no
        // identification goes out.
        _iCurrentDistributionSize   = PortalV2.Portal.Instance.m_iDistributionSize;
        _iCurrentDistributionNumber = PortalV2.Portal.Instance.m_iDistributionNumber;

        // Example: number 2 with size 3 is sent to anyone. Number 3 with size 3 is sent only to an
        // identified peer at version 4 or later; otherwise only a log line is written.
        if ((m_bIdentified && m_iOtherPartyPortalVersion > 3) || _iCurrentDistributionNumber < _iCurrentDistributionSize)  // send unconditional id when other party is ok or we confirm to distribution with out own config
        {
          PortalMessage.TxMsg.Clear();
          PortalMessage.TxMsg.m_cMessageType.Present = true;
          PortalMessage.TxMsg.m_cMessageType.m_eMessageType = PortalMessage.EMessageType.mtIdentification;
          PortalMessage.TxMsg.m_cMessageTypeV2.Present = true;
          PortalMessage.TxMsg.m_cMessageTypeV2.m_eMessageType = PortalMessage.EMessageTypeV2.mtIdentification;
          PortalMessage.TxMsg.m_cProcessInfo.Present = true;
          PortalMessage.TxMsg.m_cProcessInfo.m_sName = cynotor.ng.ApplicationName;
          PortalMessage.TxMsg.m_cProcessInfo.m_iInstanceNumber = cynotor.ng.ApplicationInstanceNumber;
          PortalMessage.TxMsg.m_cProcessInfo.m_iDistributionNumber = _iCurrentDistributionNumber;
          PortalMessage.TxMsg.m_cProcessInfo.m_sVersion = cynotor.ng.ApplicationVersion;
          PortalMessage.TxMsg.m_cProcessInfo.m_iDistributionSize = _iCurrentDistributionSize;
          PortalMessage.TxMsg.m_cProcessInfo.m_sInstanceString = cynotor.ng.ApplicationInstance;
          PortalMessage.TxMsg.m_cProcessInfo.m_sComputerName = Environment.MachineName;
          PortalMessage.TxMsg.m_cProcessInfo.m_iPriority = iLocalPriority;

          // The instance specifier element is included only when a non-empty specifier was given.
          if (string.IsNullOrEmpty(sLocalInstanceSpecifier) == false)
          {
            PortalMessage.TxMsg.m_cInstanceSpecifier.Present = true;
            PortalMessage.TxMsg.m_cInstanceSpecifier.m_sValue = sLocalInstanceSpecifier;
          }

          // Announcing the up state here lets the peer mark this side up without a separate state
          // change.
          if (LocalState == EState.eUp)
          {
            PortalMessage.TxMsg.m_cState.Present = true;
            PortalMessage.TxMsg.m_cState.m_eState = PortalMessage.EState.stUp;
          }

          Send();
        }
        else
        {
          cynotor.ng.logtrace.Log("The distributionnumber {0} does not fall within the distributionsize of {1}, not sending identification info", _iCurrentDistributionNumber, _iCurrentDistributionSize);
        }
      }
    }


    internal void SendDownAck()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // TxMsg is not cleared here, so any fields still set from the previous message are sent
        // along with the state change. The same holds for SendUpMessage and SendDownMessage.
        PortalMessage.TxMsg.m_cMessageType.Present = true;
        PortalMessage.TxMsg.m_cMessageType.m_eMessageType = PortalMessage.EMessageType.mtStateChange;
        PortalMessage.TxMsg.m_cMessageTypeV2.Present = true;
        PortalMessage.TxMsg.m_cMessageTypeV2.m_eMessageType = PortalMessage.EMessageTypeV2.mtStateChange;
        PortalMessage.TxMsg.m_cState.Present = true;
        PortalMessage.TxMsg.m_cState.m_eState = PortalMessage.EState.stAckDown;
        Send();
      }
    }


    internal void SendUpMessage()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // Sent by StartAcceptingSessions when this side turns up.
        PortalMessage.TxMsg.m_cMessageType.Present = true;
        PortalMessage.TxMsg.m_cMessageType.m_eMessageType = PortalMessage.EMessageType.mtStateChange;
        PortalMessage.TxMsg.m_cMessageTypeV2.Present = true;
        PortalMessage.TxMsg.m_cMessageTypeV2.m_eMessageType = PortalMessage.EMessageTypeV2.mtStateChange;
        PortalMessage.TxMsg.m_cState.Present = true;
        PortalMessage.TxMsg.m_cState.m_eState = PortalMessage.EState.stUp;
        Send();
      }
    }


    internal void SendDownMessage()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // Sent by StopAcceptingSessions when this side turns down.
        PortalMessage.TxMsg.m_cMessageType.Present = true;
        PortalMessage.TxMsg.m_cMessageType.m_eMessageType = PortalMessage.EMessageType.mtStateChange;
        PortalMessage.TxMsg.m_cMessageTypeV2.Present = true;
        PortalMessage.TxMsg.m_cMessageTypeV2.m_eMessageType = PortalMessage.EMessageTypeV2.mtStateChange;
        PortalMessage.TxMsg.m_cState.Present = true;
        PortalMessage.TxMsg.m_cState.m_eState = PortalMessage.EState.stDown;
        Send();
      }
    }


    internal void SendStopSessionMessage(Session Session, CBinaryField Message)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        PortalMessage.TxMsg.Clear();
        PortalMessage.TxMsg.m_cMessageType.Present = true;
        // The legacy type reflects the direction. m_bIdCreatedBySender is true for sessions
        // started here, which lets the peer's GetSession search its received list.
        // NotTheLastResponse is not set.
        PortalMessage.TxMsg.m_cMessageType.m_eMessageType = Session.m_bSessionStartedLocal ? PortalMessage.EMessageType.mtMessageFromClient : PortalMessage.EMessageType.mtMessageFromServer;
        PortalMessage.TxMsg.m_cMessageTypeV2.Present = true;
        PortalMessage.TxMsg.m_cMessageTypeV2.m_eMessageType = PortalMessage.EMessageTypeV2.mtStopSession;
        PortalMessage.TxMsg.m_cRequest.Present = true;
        PortalMessage.TxMsg.m_cRequest.m_uiId               = Session.m_ui64SessionId;
        PortalMessage.TxMsg.m_cRequest.m_bIdCreatedBySender = Session.m_bSessionStartedLocal;
        if (Message != null)
        {
          PortalMessage.TxMsg.m_cEndPointMsg.Present = true;
          PortalMessage.TxMsg.m_cEndPointMsg.m_eType.Value = MessageTypeEnum.NgMessage;
          PortalMessage.TxMsg.m_cEndPointMsg.m_cMessage = Message;
        }
        Send();
      }
    }


    internal void SendSessionMessage(Session Session, CBinaryField Message)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        PortalMessage.TxMsg.Clear();
        PortalMessage.TxMsg.m_cMessageType.Present = true;
        // The direction flags are set the same way as in SendStopSessionMessage.
        PortalMessage.TxMsg.m_cMessageType.m_eMessageType = Session.m_bSessionStartedLocal ? PortalMessage.EMessageType.mtMessageFromClient : PortalMessage.EMessageType.mtMessageFromServer;
        PortalMessage.TxMsg.m_cMessageTypeV2.Present = true;
        PortalMessage.TxMsg.m_cMessageTypeV2.m_eMessageType = PortalMessage.EMessageTypeV2.mtSessionMessage;
        PortalMessage.TxMsg.m_cRequest.Present = true;
        PortalMessage.TxMsg.m_cRequest.m_uiId               = Session.m_ui64SessionId;
        PortalMessage.TxMsg.m_cRequest.m_bIdCreatedBySender = Session.m_bSessionStartedLocal;
        PortalMessage.TxMsg.m_cEndPointMsg.Present = true;
        PortalMessage.TxMsg.m_cEndPointMsg.m_eType.Value = MessageTypeEnum.NgMessage;
        PortalMessage.TxMsg.m_cEndPointMsg.m_cMessage    = new CBinaryField(Message);
        // NotTheLastResponse marks the message as intermediate. The receiving OnMessageFromServer
        // or OnMessageFromClient passes such messages on without ending the session.
        PortalMessage.TxMsg.m_cNotTheLastResponse.Present = true;
        Send();
      }
    }


    internal void SendFailSessionMessage(Session Session, string sError)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        SendFailSessionMessage(Session.m_ui64SessionId, Session.m_bSessionStartedLocal, sError);
      }
    }


    internal void SendFailSessionMessage(ulong ui64SessionId, bool bSessionStartedLocal, string sError)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        PortalMessage.TxMsg.Clear();
        PortalMessage.TxMsg.m_cMessageType.Present = true;
        // The legacy type is SessionFailedAtClient for sessions started here and
        // SessionFailedAtServer otherwise. The reason text travels in the Reason element.
        PortalMessage.TxMsg.m_cMessageType.m_eMessageType = bSessionStartedLocal ? PortalMessage.EMessageType.mtSessionFailedAtClient : PortalMessage.EMessageType.mtSessionFailedAtServer;
        PortalMessage.TxMsg.m_cMessageTypeV2.Present = true;
        PortalMessage.TxMsg.m_cMessageTypeV2.m_eMessageType = PortalMessage.EMessageTypeV2.mtFailSession;
        PortalMessage.TxMsg.m_cRequest.Present = true;
        PortalMessage.TxMsg.m_cRequest.m_uiId               = ui64SessionId;
        PortalMessage.TxMsg.m_cRequest.m_bIdCreatedBySender = bSessionStartedLocal;
        PortalMessage.TxMsg.m_cReason.Present = true;
        PortalMessage.TxMsg.m_cReason.m_sReason = sError;
        Send();
      }
    }


    internal void SendInstanceDownMessage()
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        // Echoes the request id from PortalMessage.RxMsg, so it is only meaningful while the
        // rejected StartSession is the current received message. That id must have a value. No V2
        // type or id-creator flag is set.
        PortalMessage.TxMsg.Clear();
        PortalMessage.TxMsg.m_cMessageType.Present = true;
        PortalMessage.TxMsg.m_cMessageType.m_eMessageType = PortalMessage.EMessageType.mtSessionFailedAtServer;
        PortalMessage.TxMsg.m_cRequest.Present = true;
        PortalMessage.TxMsg.m_cRequest.m_uiId   = PortalMessage.RxMsg.m_cRequest.m_uiId.Value;
        PortalMessage.TxMsg.m_cReason.Present = true;
        PortalMessage.TxMsg.m_cReason.m_sReason = "Instance is down";
        PortalMessage.TxMsg.m_cState.Present = true;
        PortalMessage.TxMsg.m_cState.m_eState = PortalMessage.EState.stDown;
        Send();
      }
    }


    internal Session GetSession(bool bStartedRemote, ulong ui64SessionId)
    {
      using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
      {
        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "StartedRemote", bStartedRemote);
        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "SessionID", ui64SessionId);
        // bStartedRemote true searches the sessions the peer opened, and false searches those
        // opened here. The call returns null when the id is absent; for example, (true, 7) returns
        // the session the peer opened with request id 7.
        if (bStartedRemote)
        {
          if (m_lstSessionsReceived.ContainsKey(ui64SessionId))
            return m_lstSessionsReceived[ui64SessionId];
        }
        else
        {
          if (m_lstSessionsStarted.ContainsKey(ui64SessionId))
            return m_lstSessionsStarted[ui64SessionId];
        }
        return null;
      }
    }


    #region IComparable<Instance> Members

    int IComparable<Instance>.CompareTo(Instance other)
    {
      // An up instance sorts before a down one. For any other combination of states, the higher
      // m_iRemotePriority sorts first.
      if (RemoteState == EState.eUp &&
          other.RemoteState == EState.eDown)
      {
        return -1;
      }
      else if (RemoteState == EState.eDown &&
               other.RemoteState == EState.eUp)
      {
        return 1;
      }
      else
      {
        // Example: this priority 2 and other priority 5 give 5 - 2 = 3, so this instance sorts
        // after the other.
        return other.m_iRemotePriority - m_iRemotePriority;
      }
    }

    #endregion
  }
}
