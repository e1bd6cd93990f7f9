/*
 * Groups the HTTP client entry points. The shared Instance exposes post and get properties that
 * return the singleton POST and GET implementations, so callers reach both through one object
 * without constructing either.
 */
using System.Messaging;

namespace Cynotor.Ng.Connections.Http.Client.Private
{
    internal class ClientImplementation : Client
    {
        public readonly static ClientImplementation Instance = new ClientImplementation();

        public Cynotor.Ng.Connections.Http.Client.Post.HttpPost post
        {
            get
            {
                return Cynotor.Ng.Connections.Http.Client.Post.Private.HttpPostImplementation.Instance;
            }
        }

        public Cynotor.Ng.Connections.Http.Client.Get.HttpGet get
        {
            get
            {
                return Cynotor.Ng.Connections.Http.Client.Get.Private.HttpGetImplementation.Instance;
            }
        }
    }
}
