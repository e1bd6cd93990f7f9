// Stands in for the LSR (local status reporter), which takes the status and alarm (FCR) messages
// of every framework process on the machine over TCP 127.0.0.1:10300 (Cynotor framing) and puts
// them into the FCR database: here each message is decoded and written as one line to a file.
using System;
using System.IO;
using Cynotor.Ng.Connections;
using Cynotor.Ng.Connections.Tcp;
using Cynotor.Ng.Fcr.Private;

namespace Cynotor.Stubs.LsrStandIn
{
	/// <summary>
	/// Start listens on 127.0.0.1:port through cynotor.ng.connections.tcp.server (the framework must
	/// be running). Lines: "logon &lt;computer&gt; &lt;process&gt; &lt;instance&gt;" and
	/// "&lt;messagetype&gt; &lt;computer&gt; &lt;process&gt; &lt;instance&gt; &lt;errortype&gt; &lt;error&gt; [&lt;fields&gt;]";
	/// other message types are written by type only.
	/// </summary>
	public class Lsr : IServer, IConnection
	{
		public const int DefaultPort = 10300;

		private readonly string _File;
		private object _ServerReference;

		public Lsr(string file)
		{
			_File = file;
		}

		public void Start(int port = DefaultPort)
		{
			lock (cynotor.ng.synchronization)
				cynotor.ng.connections.tcp.server.Start(this, null, out _ServerReference, "127.0.0.1", port, DataProtocol.Cynotor, "LsrStandIn");
		}

		public void Cancel()
		{
			lock (cynotor.ng.synchronization)
			{
				if (_ServerReference != null)
					cynotor.ng.connections.tcp.server.Cancel(ref _ServerReference, true);
			}
		}

		void IServer.Connected(object systemReferenceServer, object clientReferenceServer, object systemReferenceConnection, out IConnection interfaceConnection, ref object clientReferenceConnection)
		{
			interfaceConnection = this;
		}

		void IConnection.Data(object systemReference, object clientReference, byte[] data, int offset, int count)
		{
			StatusMessageCoder decoder = new StatusMessageCoder();
			string line;
			if (!decoder.Decode(data, offset, count))
				line = "undecodable " + count + " bytes";
			else if (decoder.StatusMes.Present)
			{
				StatusMessageCoder.CStatusMessageV5 status = decoder.StatusMes;
				line = string.Format("{0} {1} {2} {3} {4} {5} {6}", decoder.MessageType.eMessageType, status.ComputerName, status.eProcess, status.Instance,
									 status.Message.ErrorType, status.Message.Error, status.Message).TrimEnd();
			}
			else if (decoder.LogonMessage.Present)
				line = string.Format("logon {0} {1} {2}", decoder.LogonMessage.ComputerName, decoder.LogonMessage.eProcess, decoder.LogonMessage.Instance);
			else
				line = decoder.MessageType.eMessageType.ToString();

			File.AppendAllText(_File, line + Environment.NewLine);
		}

		void IConnection.Stopped(object systemReference, object clientReference, bool bAbnormal, string abnormalReason)
		{
		}
	}
}
