/*
 * Asks the pControl service whether a terminal server session is active and reports the answer
 * through IGetTerminalServerStatus. Start opens a "PControl" portal, attaches signaling with this
 * object as listener and adds a TCP client. When the link comes up, the request is sent as a
 * session, and the session's end delivers the reply. Each outcome (a failed session, a bad or
 * unsuccessful reply, or a success) calls exactly one interface method, then Cleanup and Finished.
 * These cancel the portal handles and the Base watchdog timer.
 */
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Messages;

namespace ZENNETRA
{
namespace Portal
{
  namespace PControl
  {
    class GetTerminalServerStatus :
      Base,
      Cynotor.Ng.PortalV2.Signaling.IRemoteStatus,
      Cynotor.Ng.PortalV2.ISession
    {
      private object _SystemReferencePortal;
      private object _SystemReferencePortalSignaling;
      private object _SystemReferencePortalSession;
      private IGetTerminalServerStatus _Interface;
      private PControlMessage _Message = new PControlMessage();

      /// <summary>
      /// The new object is handed back as systemReference for Cancel; the Base constructor has
      /// already started its watchdog.
      /// </summary>
      public static void Start(IGetTerminalServerStatus itf, object clientReference, out object systemReference, string endpoint)
      {
        using (CLogTrace.FunctionEntry(0))
        {
          GetTerminalServerStatus v = new GetTerminalServerStatus();

          v._Interface = itf;
          cynotor.ng.portalV2.Start("PControl", null, out v._SystemReferencePortal);
          cynotor.ng.portalV2.signaling.Start(v._SystemReferencePortal, v, clientReference, out v._SystemReferencePortalSignaling);
          // The PControlAddress and PControlPort app settings override the endpoint argument and
          // port 20000 when present. A non-numeric port makes int.Parse throw FormatException
          // before systemReference is set.
          cynotor.ng.portalV2.AddTcpClient(v._SystemReferencePortal, System.Configuration.ConfigurationManager.AppSettings["PControlAddress"] ?? endpoint, int.Parse(System.Configuration.ConfigurationManager.AppSettings["PControlPort"] ?? "20000"), "");
          systemReference = v;
        } //Function
      } //Start

      /// <summary>
      /// Lets the caller abort: it tears down the portal handles, stops the watchdog and clears the
      /// caller's reference.
      /// </summary>
      public static void Cancel(ref object systemReference)
      {
        using (CLogTrace.FunctionEntry(0))
        {
          GetTerminalServerStatus v = systemReference as GetTerminalServerStatus;

          v.Cleanup();
          v.Finished();
          systemReference = null;
        } //Function
      } //Cancel

      void Cynotor.Ng.PortalV2.Signaling.IRemoteStatus.IRemoteStatusUp(object SystemReference, object ClientReference)
      {
        using (CLogTrace.FunctionEntry(0, this))
        {
          // The same message object later decodes the reply, so it is cleared before the request
          // type is set.
          _Message.Clear();
          _Message.ieMessageType.Present = true;
          _Message.ieMessageType.eMessageType.Value = PControlMessage.MessageType.EMessageType.GetTerminalServerStatus;
          // The session handle is kept so Cleanup can cancel it.
          cynotor.ng.portalV2.StartSession(_SystemReferencePortal, _Message, this,ClientReference, out _SystemReferencePortalSession);
        } //Function
      } //IRemoteStatusUp

      /// <summary>
      /// Nothing is done on link loss, so the request stays open until a session callback, Cancel
      /// or the watchdog acts.
      /// </summary>
      void Cynotor.Ng.PortalV2.Signaling.IRemoteStatus.IRemoteStatusDown(object SystemReference, object ClientReference)
      {
        using (CLogTrace.FunctionEntry(0, this))
        {
        } //Function
      } // IRemoteStatusDown

      void Cynotor.Ng.PortalV2.ISession.ISessionFailed(object SystemReference, object ClientReference, string sError)
      {
        using (CLogTrace.FunctionEntry(0, this))
        {
          Failed(ClientReference, sError);
        } //Function
      } //ISessionFailed

      void Cynotor.Ng.PortalV2.ISession.ISessionStopped(object SystemReference, object ClientReference, CBinaryField Message)
      {
        using (CLogTrace.FunctionEntry(0, this))
        {
          // Checks run in order, and each failure ends the request: no message, an undecodable
          // message, a missing Result, or a Result that is not success.
          if (Message == null)
          {
            Failed(ClientReference, "No message available in result from pControl");
            return ;
          }

          if (!_Message.Decode(Message))
          {
            Failed(ClientReference, "Unable to decode message from pControl");
            return ;
          }
          cynotor.ng.logtrace.TraceMultiLineFunctionParameter(0, "PControlMessage", _Message);


          if (!_Message.ieResult.Present)
          {
            Failed(ClientReference, "Missing mandatory IE Result in message from pControl");
            return ;
          }

          if (!_Message.ieResult.Success)
          {
            Failed(ClientReference, "Result is not success ({0})", _Message.ieResult.Description.Value);
            return ;
          }

          // A reply without TSInfo, or with Remote false, counts as success with no remote
          // session.
          if (!_Message.ieTSInfo.Present)
          {
            _Interface.SuccessNoRemoteSession(this, ClientReference);
            Cleanup();
            Finished();
            return ;
          }

          if (_Message.ieTSInfo.Remote == false)
          {
            _Interface.SuccessNoRemoteSession(this, ClientReference);
          }
          else
          {
            _Interface.SuccessRemoteSession(this, ClientReference, _Message.ieTSInfo.Username, _Message.ieTSInfo.ClientName, _Message.ieTSInfo.ClientAddress.Value.ToString(), _Message.ieTSInfo.SessionId);
          }
          Cleanup();
          Finished();
        } //Function
      } //ISessionStopped

      /// <summary>
      /// The reply is taken only from ISessionStopped; messages during the session are logged and
      /// dropped.
      /// </summary>
      void Cynotor.Ng.PortalV2.ISession.ISessionMessage(object SystemReference, object ClientReference, Cynotor.Ng.Messaging.CBinaryField Message)
      {
        using (CLogTrace.FunctionEntry(0, this))
        {
          cynotor.ng.logtrace.Log("Unexpected messsage received from pControl");
        } //Function
      } //ISessionMessage

      private void Failed(object clientReference, string format, params object[] args)
      {
        using (CLogTrace.FunctionEntry(0, this))
        {
          _Interface.Failed(this, clientReference);
          Cleanup();
          Finished();
        } //Function
      } //Failed

      private void Cleanup()
      {
        using (CLogTrace.FunctionEntry(0, this))
        {
          cynotor.ng.portalV2.signaling.Cancel(ref _SystemReferencePortalSignaling);
          // The session exists only after IRemoteStatusUp, so a Cancel or failure before the link
          // came up has no session to cancel.
          if (_SystemReferencePortalSession != null)
            cynotor.ng.portalV2.session.Cancel(ref _SystemReferencePortalSession);
          cynotor.ng.portalV2.Cancel(ref _SystemReferencePortal);
        } //Function
      } //Cleanup
    }  //class
  } //namespace pControl
} //namespace
} //namespace ZENNETRA
