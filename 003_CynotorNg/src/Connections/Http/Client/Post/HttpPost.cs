using System;
using System.Collections.Generic;

using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Connections.Http.Client.Post
{
    /// <summary>
    /// The three Start overloads take the body as raw bytes, as a name-value dictionary, or as a
    /// CMessage. The first two report through IHttpPost. The generic one reports through
    /// IHttpPost&lt;TMessage&gt;, whose Success receives a message of the same type as the one
    /// sent. Only the raw form accepts contentType and extra headers.
    /// </summary>
    public interface HttpPost
    {
        /// <param name="useClientCertificate">Thumbprint of certificate in store to send to peer - empty = don't use a certificate.</param>
        /// <param name="headerCollection">If not null the collection is used to paste headers to the request.</param>
        void Start(IHttpPost interfaceHttpPost, object clientReference, out object systemReferencePost, String uriRequest, byte[] postContent, string contentType = "application/x-www-form-urlencoded;charset=UTF-8", String useClientCertificate = "", Dictionary<string, string> headerCollection = null);

        /// <summary>
        /// Same as above but body content is specified in postVariables Dictionary.
        /// </summary>
        void Start(IHttpPost interfaceHttpPost, object clientReference, out object systemReferencePost, String uriRequest, Dictionary<string, string> postVariables, String useClientCertificate = "");

        /// <summary>
        /// Same as above but body content is specified in CMessage message.
        /// </summary>
        void Start<TMessage>(IHttpPost<TMessage> interfaceHttpPost, object clientReference, out object systemReferencePost, String uriRequest, TMessage message, String useClientCertificate = "") where TMessage : CMessage, new();

        /// <summary>
        /// Cancel, if interface is not given by OS already created systemReferencePost.
        /// </summary>
        void Cancel(object systemReferencePost);

        /// <summary>
        /// Cancel, if interface is not given by OS already created systemReferencePost. The systemReferencePost will get a zero.
        /// </summary>
        void Cancel(ref object systemReferencePost);
    }
}
