/*
 * Sends one prepared DNS query to a list of servers and reports the decoded A, MX, TXT or PTR
 * answer, or a failure, through the request's callback interface. BlockingExecutor blocks the
 * calling thread and makes up to three passes over the server list. TXT queries go through the
 * framework's TCP client, and the other types go through a fresh UdpClient per try; each wait is
 * bounded by ResponseTimeout. On TCP, the IClient and IConnection callbacks fill in and signal a
 * TcpState that the waiting thread inspects. On UDP, a framework timer or Cancel closes the socket
 * to end the blocking receive. Reports are made under the shared synchronization lock, and
 * _UserRef is cleared afterwards.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using Cynotor.Ng;

namespace Cynotor.Ng.Dns.Private
{
	class DnsQueryExecutor : Cynotor.Ng.TimersV2.ITimers, Cynotor.Ng.Connections.Tcp.IClient, Cynotor.Ng.Connections.IConnection
	{
		// State object for TCP connections
		private class TcpState : IDisposable
		{
			/// <summary>
			/// Copy of the single framed message received, set by Data; it stays null if the
			/// connection stopped first.
			/// </summary>
			public byte[] data;
			/// <summary>
			/// Non-null while the connect is pending; Success or Failed clears it, so a non-null
			/// value after the wait means the connect never finished.
			/// </summary>
			public object SystemReferenceClient;
			/// <summary>
			/// Set by Success, cleared again by Data or Stopped.
			/// </summary>
			public object SystemReferenceConnection;
			/// <summary>
			/// Signalled by every callback, and used for both the connect wait and the response
			/// wait.
			/// </summary>
			public ManualResetEvent Event = new ManualResetEvent(false);
			public void Dispose()
			{
				Event.Close();
			}
		}

		internal const int DnsPort = 53;
		/// <summary>
		/// Milliseconds. On TCP it bounds the connect wait and the response wait separately, so one
		/// try can take up to twice this.
		/// </summary>
		private const int ResponseTimeout = 3000;
		/// <summary>
		/// Counts passes over the whole server list, so two silent servers give six tries: A, B, A,
		/// B, A, B.
		/// </summary>
		private const int NrOfRetries = 3;
		/// <summary>
		/// DNS TYPE codes compared with each answer's type field; answers of any other type are
		/// skipped using their RdLength.
		/// </summary>
		private enum ERecordTypes : UInt16
		{
			eArecord = 1,
			ePtrRecord = 12,
			eMxRecord = 15,
			eTxtRecord = 16
		}
		private List<IPEndPoint> _dnsServers;
		private QueryPacket _request;
		private DnsRequest _Itf;
		private object _UserRef;
		private System.Text.Encoding _Ascii = System.Text.Encoding.ASCII;

		/// <summary>
		/// Handle of the running UDP timer. Expired clears it when the timer fires, so TryServerUdp
		/// cancels only a timer that is still live.
		/// </summary>
		private object _TimerRef = null;
		// The client of the last UDP try, for Cancel.
		private UdpClient _UdpClient;

		/// <summary>
		/// Only stores its arguments; nothing is sent until BlockingExecutor runs.
		/// </summary>
		public DnsQueryExecutor(List<IPEndPoint> dnsServers, QueryPacket request, Object UserRef, DnsRequest Itf)
		{
			_dnsServers = dnsServers;
			_request = request;
			_UserRef = UserRef;
			_Itf = Itf;
		}

		public void BlockingExecutor()
		{
			byte[] result = null;

			for (int r = 0; r < NrOfRetries; r++)
			{
				foreach (IPEndPoint dnsServer in _dnsServers)
				{
					if (_request.QueryType == QueryPacket.EQueryType.qtTxt)
					{
						// TCP  only TXT
						result = TryServerTcp(dnsServer);
					}
					else
					{
						// UDP
						result = TryServerUdp(dnsServer);
					}

					// A cancelled query tries no further server.
					if (result != null || !_Itf.IsNotCancelled())
						break;
				}

				// Ends the retry passes on the first answer or after cancellation.
				if (result != null || !_Itf.IsNotCancelled())
					break;
			}

			if (result == null)
			{
				// Cancellation is rechecked inside the lock, which Cancel also holds, so a
				// cancelled request is never reported as failed.
				using (Synchronization.Lock())
				{
					if (_Itf.IsNotCancelled())
						_Itf.GetItf.Failed(_UserRef);
				}
				_UserRef = null;
				return;
			}

			// The decoders take the lock themselves for their report.
			if (_Itf.IsNotCancelled())
				ReturnResult(result, _Itf.GetItf);
		}

		private byte[] TryServerTcp(IPEndPoint address)
		{
			TcpState tcpState = new TcpState();

			lock (cynotor.ng.synchronization)
			{
				// Start writes the client handle into tcpState. tcpState is also passed as the
				// reference that the IClient callbacks receive.
				cynotor.ng.connections.tcp.client.Start(this, tcpState, out tcpState.SystemReferenceClient, address.Address.ToString(), address.Port, Cynotor.Ng.Connections.DataProtocol.TwoByteLength, "Dns request");
			}

			// The return value is ignored here; the handles in tcpState tell which outcome
			// occurred.
			tcpState.Event.WaitOne(ResponseTimeout);

			lock (cynotor.ng.synchronization)
			{
				// Neither Success nor Failed arrived within the timeout, so the pending connect is
				// cancelled.
				if (tcpState.SystemReferenceClient != null)
				{
					cynotor.ng.connections.tcp.client.Cancel(tcpState.SystemReferenceClient);
					tcpState.SystemReferenceClient = null;
					tcpState.Dispose();
					return null;
				}
				else if (tcpState.SystemReferenceConnection == null)
				{
					// The client handle was cleared without a connection, meaning Failed (or an
					// early Stopped) was called.
					tcpState.Dispose();
					return null;
				}
			}

			// Without this reset the set left by Success would satisfy the response wait
			// immediately.
			tcpState.Event.Reset();

			lock (cynotor.ng.synchronization)
			{
				cynotor.ng.connections.tcp.connection.Send(tcpState.SystemReferenceConnection, _request.GetBuffer, 0, _request.BufferSize);
			}

			// On timeout, any handle still held is cancelled before the state is disposed.
			if (!tcpState.Event.WaitOne(ResponseTimeout))
			{
				lock (cynotor.ng.synchronization)
				{
					if (tcpState.SystemReferenceClient != null)
					{
						cynotor.ng.connections.tcp.client.Cancel(tcpState.SystemReferenceClient);
						tcpState.SystemReferenceClient = null;
					}

					if (tcpState.SystemReferenceConnection != null)
					{
						cynotor.ng.connections.tcp.connection.Cancel(tcpState.SystemReferenceConnection);
						tcpState.SystemReferenceConnection = null;
					}
				}
				tcpState.Dispose();
				return null;
			}

			// This is null when Stopped signalled instead of Data, and IsResponseToRequest then
			// rejects it.
			byte[] retVal = tcpState.data;
			tcpState.Dispose();
			if (!IsResponseToRequest(retVal))
				return null;
			return retVal;
		}

		/// <summary>
		/// Accepts only data at least as long as the 12-byte DNS header whose first two bytes, the
		/// transaction ID, match the request. For example, request ID 0x1234 requires a response
		/// starting 0x12 0x34.
		/// </summary>
		private bool IsResponseToRequest(byte[] response)
		{
			byte[] request = _request.GetBuffer;
			return response != null && response.Length >= 12 && request.Length >= 2
				&& response[0] == request[0] && response[1] == request[1];
		}

		private byte[] TryServerUdp(IPEndPoint address)
		{
			// Send Request:
			UdpClient udpClient = new UdpClient();

			try
			{
				// A send failure skips this server at once without starting a timer.
				udpClient.Send(_request.GetBuffer, _request.BufferSize, address);
			}
			catch (SocketException)
			{
				return null;
			}

			lock (cynotor.ng.synchronization)
			{
				// The timer carries udpClient as its client reference, and Expired closes it,
				// which makes the blocked Receive throw.
				cynotor.ng.timersv2.Start(ResponseTimeout, (Cynotor.Ng.TimersV2.ITimers)this, udpClient, out _TimerRef);
				// Kept so that Cancel can close the socket of the try in progress.
				_UdpClient = udpClient;
				// Cancelled before this try: the wait ends at once.
				if (!_Itf.IsNotCancelled())
					udpClient.Close();
			}

			IPEndPoint ipEndPoint = null;

			byte[] rawResponse;
			try
			{
				do
				{
					rawResponse = udpClient.Receive(ref ipEndPoint);
				}
				while (!address.Address.Equals(ipEndPoint.Address) || ipEndPoint.Port != address.Port || !IsResponseToRequest(rawResponse));
				udpClient.Close();
			}
			catch (SocketException)
			{
				// Closing the socket from Expired or Cancel surfaces here or in the next catch as
				// an exception, and the try yields null.
				rawResponse = null;
			}
			catch (ObjectDisposedException)
			{
				rawResponse = null;
			}

			lock (cynotor.ng.synchronization)
			{
				// The answer came before the timer fired, so the timer is cancelled.
				if (_TimerRef != null)
				{
					cynotor.ng.timersv2.Cancel(_TimerRef);
					_TimerRef = null;
				}
			}
			return rawResponse;
		}

		/// <summary>
		/// Picks the decoder by the query type; each decoder delivers its own report to itfResult.
		/// </summary>
		private void ReturnResult(byte[] data, IDns itfResult)
		{
			switch (_request.QueryType)
			{
				case QueryPacket.EQueryType.qtMx:
					helpDecodeMx(data, itfResult);
					break;

				case QueryPacket.EQueryType.qtTxt:
					helpDecodeTxt(data, itfResult);
					break;

				case QueryPacket.EQueryType.qtA:
					helpDecodeA(data, itfResult);
					break;

				case QueryPacket.EQueryType.qtPtr:
					helpDecodePtr(data, itfResult);
					break;
			}
		}

		private void helpDecodeA(byte[] data, IDns itfResult)
		{
			string Name = string.Empty;

			// Parse the response:
			RecordReader rr = new RecordReader(data, 0);
			rr.ReadUInt16(); // Transaction ID
			rr.ReadUInt16(); // Flags
			// In the DNS header layout, the third field is the question count, used below to skip
			// the echoed questions, and the fourth is the answer count.
			int nResponses = rr.ReadUInt16();
			int nHostRec = rr.ReadUInt16();
			rr.ReadUInt16(); //NSRec
			rr.ReadUInt16(); //NSAdd

			// A response with no question or no answer is reported as a failure.
			if (nResponses <= 0 || nHostRec <= 0)
			{
				lock (cynotor.ng.synchronization)
				{
					itfResult.Failed(_UserRef);
				}
				_UserRef = null;
				return;
			}

			// skip queries			
			for (int n = 0; n < nResponses; n++)
			{
				// Each echoed question is a name, a type and a class.
				rr.ReadDomainName();
				rr.ReadUInt16();
				rr.ReadUInt16();
			}

			List<IPAddress> results = new List<IPAddress>();

			// Parse all response records
			for (int n = 0; n < nHostRec; n++)
			{
				// Read record header

				Name = rr.ReadDomainName();
				ERecordTypes rType = (ERecordTypes)rr.ReadUInt16();
				rr.ReadUInt16(); // RClass
				rr.ReadUInt32(); // TTL
				ushort RdLength = rr.ReadUInt16();

				// Guards against record data running past the buffer. For example, with Position
				// 60, RdLength 8 and data.Length 64, 68 > 64 gives Failed.
				if (rr.Position + RdLength > data.Length)
				{
					lock (cynotor.ng.synchronization)
					{
						itfResult.Failed(_UserRef);
					}
					_UserRef = null;
					return;
				}

				switch (rType)
				{
					case ERecordTypes.eArecord:
						// Reads exactly four bytes, the IPv4 address.
						RecordA recA = new RecordA(rr);
						if (recA.Address != null)
							results.Add(recA.Address);
						break;
					default:
						rr.Position += RdLength;
						break;
				}
			}

			lock (cynotor.ng.synchronization)
			{
				// The list can be empty if every answer was of another type, such as a CNAME in
				// the chain.
				itfResult.HostResolved(results, _UserRef);
			}
			_UserRef = null;
		}

		/// <summary>
		/// Same parsing as helpDecodeA. Results are exchange names in answer order, and the
		/// preference is dropped.
		/// </summary>
		private void helpDecodeMx(byte[] data, IDns itfResult)
		{
			string Name = string.Empty;

			// Parse the response:
			RecordReader rr = new RecordReader(data, 0);
			rr.ReadUInt16(); // Transaction ID
			rr.ReadUInt16(); // Flags
			int nResponses = rr.ReadUInt16();
			int nHostRec = rr.ReadUInt16();
			rr.ReadUInt16(); //NSRec
			rr.ReadUInt16(); //NSAdd

			if (nResponses <= 0 || nHostRec <= 0)
			{
				lock (cynotor.ng.synchronization)
				{
					itfResult.Failed(_UserRef);
				}
				_UserRef = null;
				return;
			}

			// skip queries			
			for (int n = 0; n < nResponses; n++)
			{
				rr.ReadDomainName();
				rr.ReadUInt16();
				rr.ReadUInt16();
			}

			List<string> results = new List<string>();

			// Parse all response records
			for (int n = 0; n < nHostRec; n++)
			{
				// Read record header

				Name = rr.ReadDomainName();
				ERecordTypes rType = (ERecordTypes)rr.ReadUInt16();
				rr.ReadUInt16(); // RClass
				rr.ReadUInt32(); // TTL
				ushort RdLength = rr.ReadUInt16();

				if (rr.Position + RdLength > data.Length)
				{
					lock (cynotor.ng.synchronization)
					{
						itfResult.Failed(_UserRef);
					}
					_UserRef = null;
					return;
				}

				switch (rType)
				{
					case ERecordTypes.eMxRecord:
						RecordMX recMX = new RecordMX(rr);
						// Empty exchange names are not reported.
						if (recMX.Exchange.Length > 0)
							results.Add(recMX.Exchange);
						break;
					default:
						rr.Position += RdLength;
						break;
				}
			}

			lock (cynotor.ng.synchronization)
			{
				itfResult.Results(results, _UserRef);
			}
			_UserRef = null;
		}

		private void helpDecodeTxt(byte[] data, IDns itfResult)
		{
			string Name = string.Empty;

			// Parse the response:
			RecordReader rr = new RecordReader(data, 0);
			rr.ReadUInt16(); // Transaction ID
			rr.ReadUInt16(); // Flags
			int nResponses = rr.ReadUInt16();
			int nHostRec = rr.ReadUInt16();
			rr.ReadUInt16(); //NSRec
			rr.ReadUInt16(); //NSAdd

			if (nResponses <= 0 || nHostRec <= 0)
			{
				lock (cynotor.ng.synchronization)
				{
					itfResult.Failed(_UserRef);

				}
				_UserRef = null;
				return;
			}

			// skip queries			
			for (int n = 0; n < nResponses; n++)
			{
				rr.ReadDomainName();
				rr.ReadUInt16();
				rr.ReadUInt16();
			}

			List<string> results = new List<string>();

			// Parse all response records
			for (int n = 0; n < nHostRec; n++)
			{
				// Read record header

				Name = rr.ReadDomainName();
				ERecordTypes rType = (ERecordTypes)rr.ReadUInt16();
				rr.ReadUInt16(); // RClass
				rr.ReadUInt32(); // TTL
				ushort RdLength = rr.ReadUInt16();

				if (rr.Position + RdLength > data.Length)
				{
					lock (cynotor.ng.synchronization)
					{
						itfResult.Failed(_UserRef);
					}
					_UserRef = null;
					return;
				}

				switch (rType)
				{
					// One TXT record can hold several length-prefixed strings, and each becomes
					// its own result. For example, RdLength 12 holding 5 'hello' 5 'world' yields
					// two strings.
					case ERecordTypes.eTxtRecord:

						// recTXT could contain multiple strings
						// RdLength specifies how many octets left in recTXT

						int i = rr.Position + RdLength;

						while (rr.Position < i)
						{
							RecordTXT recTXT = new RecordTXT(rr);
							if (recTXT.TXT.Length > 0)
								results.Add(recTXT.TXT);
						}
						break;
					default:
						rr.Position += RdLength;
						break;
				}
			}

			lock (cynotor.ng.synchronization)
			{
				itfResult.Results(results, _UserRef);
			}
			_UserRef = null;
		}

		/// <summary>
		/// Same parsing as helpDecodeA, collecting the names from PTR answers.
		/// </summary>
		private void helpDecodePtr(byte[] data, IDns itfResult)
		{
			string Name = string.Empty;

			// Parse the response:
			RecordReader rr = new RecordReader(data, 0);
			rr.ReadUInt16(); // Transaction ID
			rr.ReadUInt16(); // Flags
			int nResponses = rr.ReadUInt16();
			int nHostRec = rr.ReadUInt16();
			rr.ReadUInt16(); //NSRec
			rr.ReadUInt16(); //NSAdd

			if (nResponses <= 0 || nHostRec <= 0)
			{
				lock (cynotor.ng.synchronization)
				{
					itfResult.Failed(_UserRef);

				}
				_UserRef = null;
				return;
			}

			// skip queries			
			for (int n = 0; n < nResponses; n++)
			{
				rr.ReadDomainName();
				rr.ReadUInt16();
				rr.ReadUInt16();
			}

			List<string> results = new List<string>();

			// Parse all response records
			for (int n = 0; n < nHostRec; n++)
			{
				// Read record header

				Name = rr.ReadDomainName();
				ERecordTypes rType = (ERecordTypes)rr.ReadUInt16();
				rr.ReadUInt16(); // RClass
				rr.ReadUInt32(); // TTL
				ushort RdLength = rr.ReadUInt16();

				if (rr.Position + RdLength > data.Length)
				{
					lock (cynotor.ng.synchronization)
					{
						itfResult.Failed(_UserRef);
					}
					_UserRef = null;
					return;
				}

				switch (rType)
				{
					case ERecordTypes.ePtrRecord:
						// Names are read until the reader reaches the end offset of this record's
						// data.
						int end = rr.Position + RdLength;
						do
						{
							RecordPTR recPTR = new RecordPTR(rr);
							if (recPTR.PTRDNAME.Length > 0)
								results.Add(recPTR.PTRDNAME);
						}
						while (rr.Position < end);
						break;
					default:
						rr.Position += RdLength;
						break;
				}
			}

			lock (cynotor.ng.synchronization)
			{
				itfResult.Results(results, _UserRef);
			}
			_UserRef = null;
		}

		/// <summary>
		/// Clearing _TimerRef stops TryServerUdp from cancelling a timer that has already fired;
		/// closing the client ends its blocked Receive.
		/// </summary>
		void Cynotor.Ng.TimersV2.ITimers.Expired(object SystemReference, object ClientReference)
		{
			_TimerRef = null;
			UdpClient udpClient = ClientReference as UdpClient;
			if (udpClient != null)
			{
				udpClient.Close();
			}
		}

		/// <summary>
		/// Called by Dns.Exit under the lock: the request reports nothing more, and a UDP wait ends
		/// now, as its timer would have ended it.
		/// </summary>
		internal void Cancel()
		{
			// Marks the request so that no further report is made. Closing the current UDP client
			// ends its wait just as the timer would.
			_Itf.Cancel();
			if (_UdpClient != null)
			{
				_UdpClient.Close();
			}
		}

		#region Cynotor.Ng.Connections.Tcp.IClient Members

		/// <summary>
		/// Moves the handle from the client slot to the connection slot, which TryServerTcp reads
		/// as a successful connect. It also registers this object, with tcpState as the reference,
		/// for the connection callbacks.
		/// </summary>
		void Cynotor.Ng.Connections.Tcp.IClient.Success(object systemReferenceClient, object clientReferenceClient, object systemReferenceConnection, out Cynotor.Ng.Connections.IConnection interfaceConnection, ref object clientReferenceConnection)
		{
			TcpState tcpState = clientReferenceClient as TcpState;
			tcpState.SystemReferenceClient = null;
			tcpState.SystemReferenceConnection = systemReferenceConnection;

			interfaceConnection = this;
			clientReferenceConnection = tcpState;
			tcpState.Event.Set();
		}

		/// <summary>
		/// Clearing the client handle while the connection handle is still null is what
		/// TryServerTcp treats as a failed connect.
		/// </summary>
		void Cynotor.Ng.Connections.Tcp.IClient.Failed(object systemReferenceClient, object clientReferenceClient, string description)
		{
			//Set error flags...
			(clientReferenceClient as TcpState).SystemReferenceClient = null;
			(clientReferenceClient as TcpState).Event.Set();
		}


		#endregion

		#region Cynotor.Ng.Connections.IConnection Members

		//The methods below are implemented as a result of the DnsQueryExecutor class implementing
		// the Cynotor.Ng.Connections.Tcp.IClient interface, and calling cynotor.ng.connections.tcp.client.Start.

		void Cynotor.Ng.Connections.IConnection.Data(object systemReference, object clientReference, byte[] Data, int Offset, int Count)
		{
			// Copies Count bytes from Offset into tcpState, closes the connection because one
			// answer is all that is needed, then wakes the waiting thread.
			TcpState tcpState = clientReference as TcpState;
			tcpState.data = new byte[Count];
			Array.Copy(Data, Offset, tcpState.data, 0, Count);

			cynotor.ng.connections.tcp.connection.Cancel(systemReference);
			tcpState.SystemReferenceConnection = null;
			tcpState.Event.Set();
		}

		/// <summary>
		/// Wakes the waiter with data still null, so the try yields null.
		/// </summary>
		void Cynotor.Ng.Connections.IConnection.Stopped(object systemReference, object clientReference, bool bAbnormal, string abnormalReason)
		{
			//Set error flags...
			(clientReference as TcpState).SystemReferenceConnection = null;
			(clientReference as TcpState).Event.Set();
		}

		#endregion
	}

}
