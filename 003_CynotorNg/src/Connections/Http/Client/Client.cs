/*
 * Groups the HTTP client's POST and GET request services.
 */
namespace Cynotor.Ng.Connections.Http.Client
{
    public interface Client
    {
        Cynotor.Ng.Connections.Http.Client.Post.HttpPost post { get; }
        Cynotor.Ng.Connections.Http.Client.Get.HttpGet get { get; }
    }
}
