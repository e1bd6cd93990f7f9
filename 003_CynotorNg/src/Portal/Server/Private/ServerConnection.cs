/*
 * Represents one portal client connected to this server. IConnection.Data decodes each incoming
 * portal message into the shared _mesPortal buffer and dispatches it by type to a handler, and the
 * handlers report events to the IServerConnection callback _Itf. Client requests are tracked as
 * ServerSession entries in _dbsSession, keyed by query id. Final and failed responses remove those
 * entries before sending through Send, which stamps, encodes and writes the message. A three-value
 * state starts at csDown and is changed through SetNewState; it gates what is delivered, and an
 * AckDown from the client or the transport stopping while csGoingDown raises ConnectionDownAck.
 */
using System;
using System.Collections.Generic;

using Cynotor.Ng.Messaging;
using Cynotor.Ng.LogTrace;

using Cynotor.Ng.Connections;

using Cynotor.Ng.Portal;
using Cynotor.Ng.Portal.Private;

namespace Cynotor.Ng.Portal.Server.Private
{
	internal class ServerConnection : IConnection
	{
		/// <summary>
		/// Connection states: csDown blocks responses, notifications and cancels and makes client
		/// messages fail. csGoingDown still serves traffic but waits for the client's AckDown.
		/// </summary>
		public enum EConnectionState
		{
			csUp = 1,
			csGoingDown = 2,
			csDown = 3
		}

		private IServerConnection			_Itf;
		private EConnectionState            _eMyState;
		
		/// <summary>
		/// Pending sessions keyed by query id. HandleSessionMessage adds them; they are removed by
		/// a final or failed response or a cancel, and Stop clears them all.
		/// </summary>
		private dbsSession					_dbsSession;
		private object						_SystemReferenceConnection;              
		private String						_RemoteEndPoint;
		private PortalConnection			_portalCon;

		/// <summary>
		/// Reused both for every decoded incoming message and for responses built in SendResponse
		/// and SendFailedResponse, so each builder calls Clear first.
		/// </summary>
		private PortalMessage				_mesPortal;

		private PortalInfo					_portalInfo;

		/// <summary>
		/// Reports the connection to itf at once through ConnectStatus, with a PortalInfo holding
		/// only the server's distribution values. Client details arrive later in
		/// HandleIdentification, which calls ConnectStatus again.
		/// </summary>
		public ServerConnection(object systemReferenceConnection, IServerConnection itf, int iDistribution, int iDistributionSize)
		{
			_dbsSession					= new dbsSession();
			_eMyState					= EConnectionState.csDown;
			_RemoteEndPoint				= cynotor.ng.connections.configured.connection.RemoteEndPoint(systemReferenceConnection);
			_mesPortal					= new PortalMessage();
			_portalInfo					= new PortalInfo(iDistribution, iDistributionSize);

			_Itf						= itf;
			_SystemReferenceConnection	= systemReferenceConnection;
			_portalCon					= new PortalConnection(systemReferenceConnection);

			_Itf.ConnectStatus(this, _portalInfo);
		}

		/// <summary>
		/// Clears every pending session and drops the PortalConnection, so PortalCon returns null
		/// afterwards. _eMyState is not changed here.
		/// </summary>
		public void Stop()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Portal))
			{
				cynotor.ng.logtrace.FwTrace(Activity.Portal, "Stop called");

				_dbsSession.Clear();

				_portalCon.UserReference    = null;
				_portalCon					= null;
			}//endusing
		}

		//will be NULL if disconnected from portal
		public PortalConnection PortalCon
		{
			get { return _portalCon; }
		}

		/// <summary>
		/// Every outgoing message gets portal version 2 before encoding, and the encoded bytes are
		/// written to the transport reference. The method returns true whenever it returns.
		/// </summary>
		internal bool Send(PortalMessage mes)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Portal))
			{
				mes.iePortalVersion.Present		= true;
				mes.iePortalVersion.iVersion	= (CIntField)2;

				cynotor.ng.logtrace.TraceMultiLineFunctionParameter(0, "message", mes);

				mes.Encode();

				cynotor.ng.connections.configured.connection.Send(_SystemReferenceConnection, mes.EncodedBuffer, 0, mes.EncodedBufferSize);
				cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Successfully written message with length {{{1}}}", this, mes.EncodedBufferSize);

				return true;
			}//endusing
		}

		/// <summary>
		/// Runs under the global synchronization lock. A non-final response leaves the session
		/// pending so more can follow. Example: request 42 gets two responses with bNotLastResponse
		/// true, then a final one that removes 42; a further final response for 42 is logged and
		/// not sent.
		/// </summary>
		public void SendResponse(CMessage usrMes, long iResponseRef, bool bNotLastResponse)
		{
			lock(cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Portal))
				{
					if (_eMyState == EConnectionState.csDown)
					{
						cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Send response failed for request:{1} because my state is down", this, iResponseRef);
						return;
					}//endif

					if (bNotLastResponse)
						cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Not last response is set", this);
					else
					{
						cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Final response", this);
						// Removing before building the reply means a final response for an unknown
						// or already-finished reference is discarded and nothing goes out.
						if (!_dbsSession.Remove(iResponseRef))
						{
							cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Send response failed because no request with reference {1} was pending", this, iResponseRef);
							return;
						}//endif
					}//endif

					// Resets the shared buffer so fields left from the last decoded or sent
					// message do not leak into this reply.
					_mesPortal.Clear();

					_mesPortal.CMessageType.Present			= true;
					_mesPortal.CMessageType.eMesType.Value	= PortalMessage.EMessageType.mtServerMessage;

					_mesPortal.CQuery.Present		= true;
					_mesPortal.CQuery.i64QueryId	= iResponseRef;
					_mesPortal.CQuery.eReserved.Value = PortalMessage.EReserved.reservedValue;

					// With a null usrMes the reply carries only the type and the query id, with no
					// endpoint payload.
					if(usrMes != null)
					{
						cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Has endpoint message", this);
						usrMes.Encode();

						_mesPortal.CEndPointMsg.Present				= true;
						_mesPortal.CEndPointMsg.binMessage.Set(usrMes.EncodedBuffer, usrMes.EncodedBufferSize);
					}
					else
					{
						cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Has no endpoint message", this);
					}//endif

					if (bNotLastResponse)
						_mesPortal.CNotTheLastResponse.Present = true;

					Send(_mesPortal);
				}//endusing
			}//endlock
		}

		/// <summary>
		/// Always final: the pending session must be removed successfully before mtServerFailed
		/// with the reason text is sent, so unknown references are dropped just as in SendResponse.
		/// </summary>
		public void SendFailedResponse(string sFailReason, long iResponseRef)
		{
			lock(cynotor.ng.synchronization)
			{
				using (CLogTrace.FwFunctionEntry(Activity.Portal))
				{
					if (_eMyState == EConnectionState.csDown)
					{
						cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Failed for request:{1} because my state is down", this, iResponseRef);
						return;
					}

					if (!_dbsSession.Remove(iResponseRef))
					{
						cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Failed because no request with reference {1} was pending", this, iResponseRef);
						return;
					}

					_mesPortal.Clear();

					_mesPortal.CMessageType.Present			= true;
					_mesPortal.CMessageType.eMesType.Value	= PortalMessage.EMessageType.mtServerFailed;

					_mesPortal.CQuery.Present		= true;
					_mesPortal.CQuery.i64QueryId	= iResponseRef;
					_mesPortal.CQuery.eReserved.Value = PortalMessage.EReserved.reservedValue;

					_mesPortal.CReason.Present		= true;
					_mesPortal.CReason.sReason		= sFailReason;

					Send(_mesPortal);
				}//endusing
			}//endlock
		}


		/// <summary>
		/// Builds a fresh PortalMessage instead of using _mesPortal. It takes no lock, makes no
		/// state check and carries no query id, so it sends in any state.
		/// </summary>
		public bool SendClientNotify(CMessage message)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Portal))
			{
				message.Encode();

				PortalMessage mesNotify = new PortalMessage();

				mesNotify.CMessageType.Present			= true;
				mesNotify.CMessageType.eMesType.Value	= PortalMessage.EMessageType.mtNotificationForClient;

				mesNotify.CEndPointMsg.Present				= true;
				mesNotify.CEndPointMsg.binMessage.Set(message.EncodedBuffer, message.EncodedBufferSize);

				return Send(mesNotify);
			}//endusing
		}

		public PortalInfo Info
		{
			get { return _portalInfo; }
		}
	
		internal EConnectionState MyState
		{
			get { return _eMyState; }
		}

		/// <summary>
		/// Does not validate transitions, so any state may follow any other. It is also called by
		/// the AckDown handling in HandleIdentification and HandleStateChange.
		/// </summary>
		internal void SetNewState(EConnectionState newState)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Portal))
			{
				cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} State changed from {1} -> {2}", this, _eMyState, newState);
				_eMyState = newState;
			}//endusing
		}

		#region IConnection Members

		/// <summary>
		/// Decodes the bytes of each call as one portal message. A decode failure or a missing
		/// CMessageType drops it after a trace. Each case checks the elements its handler reads
		/// before calling it, and types not listed do nothing.
		/// </summary>
		void IConnection.Data(object systemReference, object clientReference, byte[] data, int offset, int count)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Portal))
			{
				if (!_mesPortal.Decode(data, offset, count))
				{
					cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Failed to decode portal message", this);
					return;
				}
				cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Received message {{{1}}}", this, _mesPortal);

				if (!_mesPortal.CMessageType.Present)
				{
					cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Message did not contain IE CMessageType", this);
					return;
				}//endif

				switch (_mesPortal.CMessageType.eMesType.Value)
				{
					case PortalMessage.EMessageType.mtNotificationForServer:
						if (!_mesPortal.CEndPointMsg.Present)
						{
							cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Missing IE CEndPointMsg in mtNotificationForServer", this);
							return;
						}//endif

						HandleNotification();
						break;

					case PortalMessage.EMessageType.mtStateChange:
						if (!_mesPortal.CState.Present)
						{
							cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Missing IE CState in notification mtStateChange message", this);
							return;
						}//endif

						HandleStateChange();
						break;

					case PortalMessage.EMessageType.mtClientMessage:
						if (!_mesPortal.CQuery.Present || !_mesPortal.CEndPointMsg.Present)
						{
							cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Missing IE CQuery and or CEndPointMSg in mtClientMessage message", this);
							return;
						}//endif
						
						HandleSessionMessage();
						break;

					case PortalMessage.EMessageType.mtIdentification:
						// At least one of CProcessInfo or CState is needed; HandleIdentification
						// processes whichever parts are present.
						if (!_mesPortal.CProcessInfo.Present && !_mesPortal.CState.Present)
						{
							cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Missing relevant IE CProcessInfo and/or CState, message ignored", this);
							return;
						}//endif

						HandleIdentification();
						break;

					case PortalMessage.EMessageType.mtStopSession:
						if (!_mesPortal.CQuery.Present)
						{
							cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Missing IE CQuery in mtCancelRequest message", this);
							return;
						}//endif

						HandleCancelRequest();
						break;

					// These are server-to-client types, so receiving them is only logged.
					case PortalMessage.EMessageType.mtServerFailed:
					case PortalMessage.EMessageType.mtServerMessage:
						cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Message type {1} is an unexpected message type for a server", this, _mesPortal.CMessageType.eMesType.Value);
						break;
				}//endswitch
			}//endusing
		}

		/// <summary>
		/// Called when the transport ends. If the connection was csGoingDown, the client's AckDown
		/// can no longer arrive, so ConnectionDownAck is raised here in its place. Stop then clears
		/// the sessions, but the state itself is left unchanged.
		/// </summary>
		void IConnection.Stopped(object systemReference, object clientReference, bool bAbnormal, string abnormalReason)
		{
			using (CLogTrace.FwFunctionEntry(Activity.Portal))
			{
				_Itf.Disconnected(this, _portalInfo);
				cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Disconnected", this);

				if (_eMyState == EConnectionState.csGoingDown)
				{
					cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Simulate a connectionDownAck because I'm in state going down", this);
					_Itf.ConnectionDownAck(this);
				}

				Stop();
			}//endusing
		}

		#endregion

		/// <summary>
		/// An AckDown in CState completes shutdown only while csGoingDown and is ignored in other
		/// states. CProcessInfo marks the client up, copies its identity and reports the update
		/// again through ConnectStatus.
		/// </summary>
		private void HandleIdentification()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Portal))
			{
				//check for down ack from client
				if (_mesPortal.CState.Present)
				{
					cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} MyState is {1}", this, MyState);

					if (_eMyState == EConnectionState.csGoingDown && _mesPortal.CState.eState.Value == PortalMessage.EState.mtAckDown)
					{
						SetNewState(EConnectionState.csDown);
						cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Received AckDown from client, notify instance we are down", this);
						_Itf.ConnectionDownAck(this);
					}//endif
				}//endif

				if (_mesPortal.CProcessInfo.Present)
				{
					_portalInfo.State			= PortalInfo.ClientState.csUp;
					_portalInfo.ClientDistribution		= (int)_mesPortal.CProcessInfo.iDistribution;
					_portalInfo.ClientDistributionSize	= (int)_mesPortal.CProcessInfo.iDistributionSize;

					// An empty instance string falls back to the numeric instance. For example, an
					// empty string with number 3 gives "3".
					if (_mesPortal.CProcessInfo.sInstanceString.Value.Length == 0)
						_portalInfo.ClientInstance	= _mesPortal.CProcessInfo.iInstanceNumber.Value.ToString();
					else
						_portalInfo.ClientInstance	= _mesPortal.CProcessInfo.sInstanceString;

					_portalInfo.ClientName		= _mesPortal.CProcessInfo.sName;
					_portalInfo.ClientVersion	= _mesPortal.CProcessInfo.sVersion;
					_Itf.ConnectStatus(this, _portalInfo);
				}//endif
			}//endusing
		}
		/// <summary>
		/// Applies the same AckDown check as HandleIdentification, without the process info part.
		/// </summary>
		private void HandleStateChange()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Portal))
			{
				//check for down ack from client
				if (_mesPortal.CState.Present)
				{
					cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} MyState is {1}", this, MyState);

					if (_eMyState == EConnectionState.csGoingDown && _mesPortal.CState.eState.Value == PortalMessage.EState.mtAckDown)
					{
						SetNewState(EConnectionState.csDown);
						cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Received AckDown from client, notify instance we are down", this);
						_Itf.ConnectionDownAck(this);
					}//endif
				}//endif
			}//endusing
		}

		/// <summary>
		/// Notifications are dropped only while csDown; they are delivered in csUp and csGoingDown.
		/// </summary>
		private void HandleNotification()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Portal))
			{
				cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} MyState is {1}", this, MyState);

				if (_eMyState == EConnectionState.csDown)
				{
					cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Ignored notification message because I'm down", this);
					return;
				}//endif

				cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Delivering notification message", this);
				_Itf.NotificationReceived(_mesPortal.CEndPointMsg.binMessage.Value, _mesPortal.CEndPointMsg.binMessage.BufferLength, this);
			}//endusing
		}

		/// <summary>
		/// The first message with an unknown query id creates a session and raises
		/// ServerSessionStarted. Later messages with the same id raise ServerSessionMessage until a
		/// final response, a failure or a cancel removes the session.
		/// </summary>
		private void HandleSessionMessage()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Portal))
			{
				cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} MyState is {1}", this, MyState);

				if (_eMyState == EConnectionState.csDown)
				{
					cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Respond with failed because I'm down", this);

					// Rewrites the decoded message in place, so the failure reply keeps the
					// request's query id while its type becomes mtServerFailed.
					_mesPortal.CMessageType.eMesType.Value = PortalMessage.EMessageType.mtServerFailed;
					_mesPortal.CEndPointMsg.Present		= false;
					_mesPortal.CReason.Present			= true;
					_mesPortal.CReason.sReason			= "Didn't I tell you before I was down??";

					Send(_mesPortal);
					return;
				}//endif

                ServerSession session = _dbsSession.Fetch(_mesPortal.CQuery.i64QueryId.Value);
				if (session == null)
				{
					cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} New serversession", this);

					session = new ServerSession(this, _mesPortal.CQuery.i64QueryId.Value);
					_dbsSession.Save(session);

					_Itf.ServerSessionStarted(_mesPortal.CEndPointMsg.binMessage.Value, _mesPortal.CEndPointMsg.binMessage.BufferLength, session);
				}
				else
				{
					cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Message for session {{{1}}}", this, _mesPortal.CQuery.i64QueryId);
					_Itf.ServerSessionMessage(_mesPortal.CEndPointMsg.binMessage.Value, _mesPortal.CEndPointMsg.binMessage.BufferLength, session);
				}//endif
			}//endusing
		}

		/// <summary>
		/// Passes the optional endpoint payload, or null and 0 when there is none, to
		/// RemoteSessionEndRcvd and then removes the session. After that, any later response for
		/// this reference finds nothing pending and is dropped.
		/// </summary>
		private void HandleCancelRequest()
		{
			using (CLogTrace.FwFunctionEntry(Activity.Portal))
			{
				cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} MyState is {1}", this, MyState);

				if (_eMyState == EConnectionState.csDown)
				{
					cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Ignored remote end session request because I'm down", this);
					return;
				}//endif

                ServerSession session = _dbsSession.Fetch(_mesPortal.CQuery.i64QueryId.Value);
				if (session == null)
				{
					cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Ignored because no serverrequest with id {{{1}}} exists", this, _mesPortal.CQuery.i64QueryId);
					return;
				}//endif

				if(!_mesPortal.CEndPointMsg.Present)
				{
					cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} session {{{1}}} is remotely ended with no endpoint message", this, session);
					_Itf.RemoteSessionEndRcvd(null, 0, session);
				}
				else
				{
					cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} session {{{1}}} is remotely ended with an endpoint message", this, session);
					_Itf.RemoteSessionEndRcvd(_mesPortal.CEndPointMsg.binMessage.Value, _mesPortal.CEndPointMsg.binMessage.BufferLength, session);
				}//endif

				cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} session {{{1}}} is removed", this, session);
				_dbsSession.Remove(session.Reference);
			}//endusing
		}

		/// <summary>
		/// Used as the prefix of every trace line in this class. Client name and instance come from
		/// PortalInfo, which is filled by identification.
		/// </summary>
		public override string ToString()
		{
			return String.Format("{0}[{1}] at {2}", _portalInfo.ClientName, _portalInfo.ClientInstance, _RemoteEndPoint);
		}
	}
}
