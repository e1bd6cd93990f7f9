/*
 * A stateless singleton that implements Connection by casting the opaque systemReference to
 * ConnectionInstance and forwarding each call to it. Callers hold only that object reference. The
 * ref overloads of Cancel and Stop also null the caller's variable. Endpoint queries return the
 * text "null" or a null IPEndPoint when the instance has no endpoint.
 */
using System.Net;
using System.Net.Sockets;
using Cynotor.Ng.ThreadPool;
using LT = Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Tcp.Private
{
	internal class ConnectionImplementation: Connection
	{
		/// <summary>
		/// The private constructor leaves Instance as the only object, and since it has no fields
		/// one copy serves every connection.
		/// </summary>
		private ConnectionImplementation(){}
		internal static readonly ConnectionImplementation Instance = new ConnectionImplementation();

		void Connection.Send(object systemReference, byte[] data)
		{
using(LT.CLogTrace.FwFunctionEntry(LT.Activity.TcpConnection, this)) {
			(systemReference as ConnectionInstance).Send(data);
}
		}

		void Connection.Send(object systemReference, byte[] data, int offset, int count)
		{
using(LT.CLogTrace.FwFunctionEntry(LT.Activity.TcpConnection, this)) {
			(systemReference as ConnectionInstance).Send(data, offset, count);
}
		}

		public void Cancel(object systemReference)
		{
using(LT.CLogTrace.FwFunctionEntry(LT.Activity.TcpConnection, this)) {
			(systemReference as ConnectionInstance).Cancel();
}
		}
		/// <summary>
		/// After cancelling, the caller's variable becomes null, so a stored reference is not left
		/// pointing at a cancelled connection.
		/// </summary>
		public void Cancel(ref object systemReference)
		{
using(LT.CLogTrace.FwFunctionEntry(LT.Activity.TcpConnection, this)) {
			Cancel(systemReference);
			systemReference = null;
}
		}

		public void Stop(object systemReference)
		{
using(LT.CLogTrace.FwFunctionEntry(LT.Activity.TcpConnection, this)) {
			(systemReference as ConnectionInstance).Stop();
}
		}
		/// <summary>
		/// Same pattern as the ref Cancel: it stops the connection, then nulls the caller's
		/// reference.
		/// </summary>
		public void Stop(ref object systemReference)
		{
using(LT.CLogTrace.FwFunctionEntry(LT.Activity.TcpConnection, this)) {
			Stop(systemReference);
			systemReference = null;
}
		}

		void Connection.DisableWatchdog(object systemReference)
		{
using(LT.CLogTrace.FwFunctionEntry(LT.Activity.TcpConnection, this)) {
			(systemReference as ConnectionInstance).DisableWatchdog();
}
		}

		/// <summary>
		/// Replaces the IConnection that the ConnectionInstance reports to; ClientInstance cancels
		/// a new connection left without one.
		/// </summary>
		void Connection.SetInterface(object systemReference, IConnection interFace)
		{
using(LT.CLogTrace.FwFunctionEntry(LT.Activity.TcpConnection, this)) {

			(systemReference as ConnectionInstance)._iConnection =	 interFace;
}
		}

		string Connection.RemoteEndPoint(object systemReference)
		{
using(LT.CLogTrace.FwFunctionEntry(LT.Activity.TcpConnection, this)) {
			ConnectionInstance c = systemReference as ConnectionInstance;
			
			if(c.RemoteEndPoint!=null)
				return c.RemoteEndPoint.ToString();

			// Returns the text "null" rather than a null string, so callers can format the result
			// directly.
			return "null";
}
		}

		System.Net.IPEndPoint Connection.RemoteEndPointIP(object systemReference)
		{
using(LT.CLogTrace.FwFunctionEntry(LT.Activity.TcpConnection, this)) {
			ConnectionInstance c = systemReference as ConnectionInstance;
			
			// The 'as' cast also returns null when the endpoint is not an IPEndPoint, for example
			// a DnsEndPoint.
			if(c.RemoteEndPoint!=null)
				return c.RemoteEndPoint as System.Net.IPEndPoint;

			return null;
}
		}

		System.Net.IPEndPoint Connection.LocalEndPointIP(object systemReference)
		{
using(LT.CLogTrace.FwFunctionEntry(LT.Activity.TcpConnection, this)) {
			ConnectionInstance c = systemReference as ConnectionInstance;
			if(c.LocalEndPoint!=null)
				return c.LocalEndPoint as System.Net.IPEndPoint;

			return null;
}
		}
	}
}
