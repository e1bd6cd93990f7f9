using System;

namespace Cynotor.Ng.Connections.Http.Client.Get
{
    public interface HttpGet
    {
        /// <summary>
        /// contentType defaults to text/html. Cancel takes the reference produced here, despite its
        /// parameter name systemReferencePost.
        /// </summary>
        void Start(IHttpGet interfaceHttpGet, object clientReference, out object systemReferenceGet, String uriRequest, String contentType = "text/html", String useClientCertificate = "");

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
