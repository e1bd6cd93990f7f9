/*
 * Opens an outgoing TCP connection asynchronously and reports the result to a caller-supplied
 * IClient. The public Start turns a host string into an IP or DNS endpoint. The private Start
 * stores the callbacks and starts a connect with pooled SocketAsyncEventArgs.
 * connectEventArg_Completed then calls Success or Failed, wraps a connected socket in a
 * ConnectionInstance, returns the event args to the pool and clears the fields. Cancel nulls the
 * client interface, and the completion handler reads that as cancelled and closes any socket that
 * connected anyway.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Cynotor.Ng.ThreadPool;
using LT = Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Tcp.Private
{
	public class ClientInstance // represents a TCP/IP Client towards a TCP/IP server
	{
		EndPoint _endPoint;
		IClient _itfClient;
		object _ClientReference;
		DataProtocol _DataProtocol;
		SocketAsyncEventArgs _connectEventArg;
		string _DisplayName;

		public void Start(string endPoint, int port, DataProtocol dataprotocol, IClient itfClient, object ClientReference, string displayName)
		{
using(LT.CLogTrace.FwFunctionEntry(LT.Activity.TcpClient, this)) {
			EndPoint ep = null;

			IPAddress i;
			if (IPAddress.TryParse(endPoint, out i))
			{
				ep = new IPEndPoint(i, port);
			}
			else
			{
				ep = new DnsEndPoint(endPoint, port);
			}
			Start(ep, dataprotocol, itfClient, ClientReference, displayName);
}
		}

		private void Start(EndPoint endPoint, DataProtocol dataprotocol, IClient itfClient, object ClientReference, string displayName)
		{
using(LT.CLogTrace.FwFunctionEntry(LT.Activity.TcpClient, this)) {
			_endPoint = endPoint;
			cynotor.ng.logtrace.FwTrace(LT.Activity.TcpClient, "IpEndpoint selected = {0}", _endPoint.ToString());
			_itfClient = itfClient;
			_ClientReference = ClientReference;
			_DataProtocol = dataprotocol;
			_DisplayName = displayName;

			_connectEventArg = SocketAsyncEventArgsPool.Instance.Pop(this, LT.Activity.TcpClient, connectEventArg_Completed);
			_connectEventArg.RemoteEndPoint = _endPoint;
			cynotor.ng.logtrace.FwTrace(LT.Activity.TcpClient, "ConnectEventArg Endpoint = {0}", _connectEventArg.RemoteEndPoint);

			// ConnectAsync returns false when it finished synchronously, and then the Completed
			// event is not raised. In that case the handler is run on a pool thread under the
			// shared lock instead.
			if (!Socket.ConnectAsync(SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp, _connectEventArg))
			{
				cynotor.ng.threadpool.StartThread(string.Empty, ()=>{
                    lock(cynotor.ng.synchronization)
					    connectEventArg_Completed(this, _connectEventArg);
				});
			}
}
		}

		public void Cancel()
		{
using(LT.CLogTrace.FwFunctionEntry(LT.Activity.TcpClient, this)) {
			// Clearing the interface is what marks this instance as cancelled; the completion
			// handler and the Canceled property both test it rather than a separate flag.
			_itfClient = null;

			try
			{
				Socket.CancelConnectAsync(_connectEventArg);
			}
			catch (Exception)
			{
			}
	}
		}

		bool Canceled
		{
			get { return _itfClient == null; }
		}

		void connectEventArg_Completed(object sender, SocketAsyncEventArgs e)
		{
using(LT.CLogTrace.FwFunctionEntry(LT.Activity.TcpClient, this)) {
			cynotor.ng.logtrace.FwTraceFunctionParameter(LT.Activity.TcpClient, "SocketError", e.SocketError);
			// Copied to a local so that a concurrent Cancel nulling the field cannot change the
			// outcome partway through the handler.
			IClient itfClient = _itfClient;
			if (itfClient != null)
			{
				if (e.SocketError == SocketError.Success)
				{
				cynotor.ng.logtrace.FwTrace(LT.Activity.TcpClient, "Socket ok ConnectEventArg Operation={0}", this._connectEventArg.LastOperation);
					if(e.ConnectSocket.Connected) {
					ConnectionInstance connInst = new ConnectionInstance(e.ConnectSocket, _DataProtocol, false, null, this._DisplayName);
					// The client fills in the connection's interface and reference through the out
					// and ref arguments. If the interface is still null after Start while the
					// socket exists, the connection is cancelled because nothing would consume it.
					itfClient.Success(this, _ClientReference, connInst, out connInst._iConnection, ref connInst._ClientReference);
					if (!connInst.Cancelled)
					{
						connInst.Start();
						if ((connInst._socket != null) && (connInst._iConnection == null))
						{
							cynotor.ng.logtrace.FwTrace(LT.Activity.TcpServer, "Interface not set on new connection, nobody is going to use it... cancel it");
							connInst.Cancel();
						}
					}
					} else {
						itfClient.Failed(this, _ClientReference, "The socket is not connected");
					}
				}
				else
				{
				cynotor.ng.logtrace.FwTrace(LT.Activity.TcpClient, "Socket error ConnectEventArg Operation={0}", this._connectEventArg.LastOperation);
					itfClient.Failed(this, _ClientReference, e.SocketError.ToString());
				}
			}
			else // Cancelled
			{
				// A connect that succeeds after Cancel still yields an open socket, which would
				// leak unless it is closed here.
				if ((e.ConnectSocket != null)&&(e.ConnectSocket.Connected))
				{
				cynotor.ng.logtrace.FwTrace(LT.Activity.TcpClient, "Socket closed because already cancelled");
					e.ConnectSocket.Close();
				}
			}
			
			// Runs on success, failure and cancellation alike, so the pooled event args go back
			// before the fields are cleared.
			SocketAsyncEventArgsPool.Instance.Push(_connectEventArg);
			
			Clear();
	}
		}

		void Clear()
		{
using(LT.CLogTrace.FwFunctionEntry(LT.Activity.TcpClient, this)) {
			_endPoint = null;
			_connectEventArg = null;

			_itfClient = null;
			_ClientReference = null;
}
		}
	}
}
