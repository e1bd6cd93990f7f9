/*
 * Two implementations of the portal connection interface Base that differ only in the transport
 * they hand outgoing bytes to: Configured forwards to
 * cynotor.ng.connections.configured.connection, NonConfigured to
 * cynotor.ng.connections.tcp.connection. Each keeps an opaque handle given at construction,
 * returns it unchanged as SystemReference, and sends dataSize bytes from offset 0. Both interface
 * members are implemented explicitly, so callers reach them only through a Base reference.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.PortalV2.Private.Connection
{
	//******************************************************************* 2012-04-05 *

	internal class Configured : PortalV2.Private.Connection.Base 
	{
		/// <summary>
		/// SignalingImplementation reports identified instances on this class of connection,
		/// passing this handle as their connection reference.
		/// </summary>
		object _FrameworkConnectionReference = null;

		//******************************************************************* 2012-12-20 *

		public Configured(object frameworkConnectionReference)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			  _FrameworkConnectionReference = frameworkConnectionReference;
			 // The handle must not be null, since tracing its hash code here would throw
			 // NullReferenceException.
			 cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "_FrameworkConnectionReference", _FrameworkConnectionReference.GetHashCode());
		  }
		}

		//******************************************************************* 2012-04-05 *

		void PortalV2.Private.Connection.Base.Send(byte[] data, int dataSize)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			 cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "_FrameworkConnectionReference", _FrameworkConnectionReference.GetHashCode());
			 // Only the first dataSize bytes of data reach the transport, so callers may pass a
			 // larger reused buffer.
			 cynotor.ng.connections.configured.connection.Send(_FrameworkConnectionReference, data, 0, dataSize);
		  }
		}

		//******************************************************************* 2012-12-20 *

		object PortalV2.Private.Connection.Base.SystemReference
		{
		  get
		  {
			  return _FrameworkConnectionReference;
		  }
		}

	}

	//******************************************************************* 2012-04-05 *

	internal class NonConfigured : PortalV2.Private.Connection.Base 
	{
		object _SystemReferenceConnection = null;

		public NonConfigured(object systemReferenceConnection)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			  _SystemReferenceConnection = systemReferenceConnection;
			 cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "_SystemReferenceConnection", _SystemReferenceConnection.GetHashCode());
		  }
		}

		//******************************************************************* 2012-04-05 *

		void PortalV2.Private.Connection.Base.Send(byte[] data, int dataSize)
		{
		  using (CLogTrace.FwFunctionEntry(Activity.Portal, this))
		  {
			 cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Portal, "_SystemReferenceConnection", _SystemReferenceConnection.GetHashCode());
			 // Same send path as Configured, but through the TCP connection layer.
			 cynotor.ng.connections.tcp.connection.Send(_SystemReferenceConnection, data, 0, dataSize);
		  }
		}

		//******************************************************************* 2012-12-20 *

		object PortalV2.Private.Connection.Base.SystemReference
		{
		  get
		  {
			  return _SystemReferenceConnection;
		  }
		}
	}
}
