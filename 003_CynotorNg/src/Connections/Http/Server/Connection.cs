/*
 * Adapts one accepted transport connection to the HTTP server. Incoming bytes arrive through Data
 * and build up in the current Request. Once that request is complete, it is handed to the server
 * interface and a fresh Request takes its place. Replies go out through SendResponse. Each
 * transport call is routed by the connection mode to the tcp, ssl or configured connection
 * helpers, using the stored system reference. The owning connection interface hears of request
 * starts, answered requests and the final stop through its increment, decrement and stopped calls.
 */
using System.Net;
using System.Linq;
using System.Text;
using Cynotor.Ng.Connections.Http.Server.Private;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Http.Server;


namespace Cynotor.Ng.Connections.Http.Server
{
	public class Connection : Cynotor.Ng.Connections.IConnection
	{
		/// <summary>
		/// Set once the transport reports the connection stopped; from then on SendResponse sends
		/// nothing.
		/// </summary>
		private bool _IsStopped = false;
		private object _SystemReferenceConnection;
		private IHttpServer _ItfHtmlServer;
		private object _ClientReference;
		private Request _Reader = null;
		private IConnection _ItfHtmlConnection;
		/// <summary>
		/// Chooses which transport helper (tcp, ssl or configured) receives every send, stop and
		/// endpoint lookup.
		/// </summary>
		private HttpServerInstance.EMode _ConnectionMode;

		internal Connection(IHttpServer interfaceHtmlServer, IConnection interfaceHtmlConnection, object clientReference, object systemReferenceConnection, HttpServerInstance.EMode mode)
		{
			_ItfHtmlServer = interfaceHtmlServer;
			_ItfHtmlConnection = interfaceHtmlConnection;
			_ClientReference = clientReference;
			_SystemReferenceConnection = systemReferenceConnection;
			_ConnectionMode = mode;
			// The first Request is created here so the first Data call already has a reader to
			// write into.
			_Reader = new Request(this);
			cynotor.ng.logtrace.FwTrace(LogTrace.Activity.HttpServer, "connection start from: {0}", EndPoint);
		}

		internal bool SendResponse(ResponseInstance response)
		{
			// The decrement happens before the stopped check, so a response for a connection that
			// is already closed still counts as answered on the owner.
			_ItfHtmlConnection.IConnection_Decrement();
			if (_IsStopped)
				return false;

			switch (_ConnectionMode)
			{
				case HttpServerInstance.EMode.tcp:
					cynotor.ng.connections.tcp.connection.Send(_SystemReferenceConnection, response.BufferToSend);
					// Without keep-alive the transport connection is stopped right after the
					// buffer is handed over; with keep-alive it stays open for the next request.
					if (!response.KeepConnection)
					{
						cynotor.ng.connections.tcp.connection.Stop(_SystemReferenceConnection);
					}
					break;
				case HttpServerInstance.EMode.ssl:
					cynotor.ng.connections.ssl.connection.Send(_SystemReferenceConnection, response.BufferToSend);
					if (!response.KeepConnection)
					{
						cynotor.ng.connections.ssl.connection.Stop(_SystemReferenceConnection);
					}
					break;
				case HttpServerInstance.EMode.configured:
					cynotor.ng.connections.configured.connection.Send(_SystemReferenceConnection, response.BufferToSend);
					if (!response.KeepConnection)
					{
						cynotor.ng.connections.configured.connection.Stop(_SystemReferenceConnection);
					}
					break;
				default:
					// An unknown mode sends nothing but still returns true; only a stopped
					// connection returns false.
					cynotor.ng.guard.SendMailToProgrammer("Unsupported connectionmode used:{0}", _ConnectionMode);
					break;
			}
			return true;
		}

		/// <summary>
		/// Looked up from the transport on each read; null for an unknown mode.
		/// </summary>
		public IPEndPoint EndPoint
		{
			get {
				switch (_ConnectionMode)
				{
					case HttpServerInstance.EMode.tcp:
						return cynotor.ng.connections.tcp.connection.RemoteEndPointIP(_SystemReferenceConnection);
					case HttpServerInstance.EMode.ssl:
						return cynotor.ng.connections.ssl.connection.RemoteEndPointIP(_SystemReferenceConnection);
					case HttpServerInstance.EMode.configured:
						return cynotor.ng.connections.configured.connection.RemoteEndPointIP(_SystemReferenceConnection);
					default:
						cynotor.ng.guard.SendMailToProgrammer("Unsupported connectionmode used:{0}", _ConnectionMode);
						return null;
				}
			}
		}

		#region Implement IConnection
		void Cynotor.Ng.Connections.IConnection.Data(object SystemReference, object ClientReference, byte[] Data, int Offset, int Count)
		{
			// Read before Write because BeginsReading is true only while the request buffer is
			// still empty, that is, when this chunk is the first of a new request.
			bool bBeginReading = _Reader.BeginsReading;
			bool bClose;
			_Reader.Write(Data, Offset, Count, out bClose);
			// The decoder asks for a disconnect on a bad header, a bad content-length, a body
			// without content-type, or more bytes than content-length allows; the transport
			// connection is then stopped and nothing is dispatched.
			if (bClose)
			{
				_ItfHtmlConnection.IConnection_Decrement();
				cynotor.ng.logtrace.FwTrace(LogTrace.Activity.HttpServer, "Raw - Decoder disconnects connection {0}", EndPoint);

				switch (_ConnectionMode)
				{
					case HttpServerInstance.EMode.tcp:
						cynotor.ng.connections.tcp.connection.Stop(SystemReference);
						break;
					case HttpServerInstance.EMode.ssl:
						cynotor.ng.connections.ssl.connection.Stop(SystemReference);
						break;
					case HttpServerInstance.EMode.configured:
						cynotor.ng.connections.configured.connection.Stop(SystemReference);
						break;
					default:
						cynotor.ng.guard.SendMailToProgrammer("Unsupported connectionmode used:{0}", _ConnectionMode);
						break;
				}
				return;
			}
			else if (bBeginReading)
			{
				// The first chunk of each request increments the owner's count, and SendResponse
				// decrements it when the answer goes out.
				_ItfHtmlConnection.IConnection_Increment();
			}

			if (_Reader.Completed)
			{
				// The finished request is swapped out before dispatch, so bytes arriving while the
				// server handles it go into a new, empty Request.
				Request mem = _Reader;
				_Reader = new Request(this);
				_ItfHtmlServer.IHttpServerRequestReceived(this, _ClientReference, mem);
			}
		}

		void Cynotor.Ng.Connections.IConnection.Stopped(object SystemReference, object ClientReference, bool bAbnormal, string abnormalReason)
		{
			cynotor.ng.logtrace.FwTrace(LogTrace.Activity.HttpServer, "connection closed from: {0} Reason:{1}", EndPoint, bAbnormal ? abnormalReason : "Normal close");
			_IsStopped = true;
			// The stored reference is passed on, not the SystemReference argument of this call.
			_ItfHtmlConnection.IConnection_Stopped(_SystemReferenceConnection);
		}
		#endregion Implement IConnection
	}
}
