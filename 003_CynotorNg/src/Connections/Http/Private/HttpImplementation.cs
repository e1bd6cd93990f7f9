/*
 * Exposes one shared Http object, the static Instance, whose client and server properties return
 * the ClientImplementation and ServerImplementation singletons on every read.
 */
using Cynotor.Ng.Connections.Http;

namespace Cynotor.Ng.Connections.Http.Private
{
	class HttpImplementation : Http
	{
		#region Singleton instance
		public static readonly HttpImplementation Instance = new HttpImplementation();
		#endregion

		public Cynotor.Ng.Connections.Http.Client.Client client
		{
			get { return Client.Private.ClientImplementation.Instance; }
		}

		public Cynotor.Ng.Connections.Http.Server.Server server
		{
			get { return Server.Private.ServerImplementation.Instance; }
		}
	}
}
