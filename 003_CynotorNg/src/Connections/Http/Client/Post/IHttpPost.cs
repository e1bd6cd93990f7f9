using System.Net;

using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Connections.Http.Client.Post
{
    /// <summary>
    /// Call back for receipt of body content as a byte[]
    /// </summary>
    public interface IHttpPost
    {
        /// <summary>
        /// Raw byte form, used by the two non-generic Start overloads.
        /// </summary>
        void IHttpPost_Success(object systemRefHttpPost, object clientReference, byte[] contentResponse, WebHeaderCollection responseHeaders);
        void IHttpPost_Fail(object systemRefHttpPost, object clientReference, string failReason);
    }

    /// <summary>
    /// Call back for receipt of body content as a TResponse object where TResponse is CMessage derived
    /// </summary>
    public interface IHttpPost<TResponse>
        where TResponse : CMessage, new()
    {
        /// <summary>
        /// TResponse needs a parameterless constructor, matching the constraint on
        /// HttpPost.Start&lt;TMessage&gt;, which passes its message type here.
        /// </summary>
        void IHttpPost_Success(object systemRefHttpPost, object clientReference, TResponse message, WebHeaderCollection responseHeaders);
        void IHttpPost_Fail(object systemRefHttpPost, object clientReference, string failReason);
    }
}
