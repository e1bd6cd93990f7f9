/*
 * Public response type that only adds a parameterless constructor; all its behaviour comes from
 * ResponseInstance.
 */
using Cynotor.Ng.Connections.Http.Server.Private;

namespace Cynotor.Ng.Connections.Http.Server
{
	public class Response : ResponseInstance
	{
		public Response() : base() {}
	}
}
