/*
 * Result callback for an HTTP GET: the response body bytes and headers on success, or a reason
 * text on failure.
 */
using System.Net;

namespace Cynotor.Ng.Connections.Http.Client.Get
{
    public interface IHttpGet
    {
        void IHttpGet_Success(object systemRefHttpGet, object clientReference, byte[] contentResponse, WebHeaderCollection responseHeaders);
        void IHttpGet_Fail(object systemRefHttpGet, object clientReference, string failReason);
    }
}
