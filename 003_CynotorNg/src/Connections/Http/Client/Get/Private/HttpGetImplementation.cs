/*
 * Entry point for HTTP GET requests. Each Start creates a separate HttpGetInstance, returns it as
 * the opaque system reference and launches it. Cancel takes that reference back and only silences
 * the instance's callbacks. Building the shared Instance also installs the process-wide server
 * certificate check.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using Cynotor.Ng.Connections.Ssl.Private;

namespace Cynotor.Ng.Connections.Http.Client.Get.Private
{
    internal class HttpGetImplementation : HttpGet
    {
        public readonly static HttpGetImplementation Instance = new HttpGetImplementation();

        protected HttpGetImplementation()
        {
            // ServicePointManager's callback is static and process-wide, so whichever of this
            // class and the POST implementation is constructed last is the one installed; both
            // accept the same cases.
            ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertficate;
        }

        public void Start(IHttpGet interfaceHttpGet, Object clientReference, out Object systemReferenceGet, string uriRequest, string contentType = "text/html", string useClientCertificate = "")
        {
            HttpGetInstance httpGetInstance = new HttpGetInstance();
            systemReferenceGet = httpGetInstance;
            httpGetInstance.Start(interfaceHttpGet, clientReference, uriRequest, contentType, useClientCertificate);
        }

        /// <summary>
        /// Throws a plain Exception when the reference did not come from this Start, for example a
        /// POST reference or null.
        /// </summary>
        public void Cancel(Object systemReferencePost)
        {
            HttpGetInstance httpGetInstance = systemReferencePost as HttpGetInstance;
            if (httpGetInstance == null)
            {
                throw new Exception("The supplied systemreference is not a HttpGet systemreference");
            }
            httpGetInstance.Cancel();
        }

        /// <summary>
        /// Clears the caller's variable after cancelling, so the stale reference cannot be passed
        /// again.
        /// </summary>
        public void Cancel(ref Object systemReferencePost)
        {
            Cancel(systemReferencePost);
            systemReferencePost = null;
        }

        private static bool ValidateServerCertficate(
                Object sender,
                X509Certificate cert,
                X509Chain chain,
                SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            // In the test environment, any error set that includes a name mismatch is accepted,
            // even alongside chain errors, because HasFlag tests only that one bit. Every other
            // error set returns false.
            if (cynotor.RunningInTestEnvironment)
            {
                // We're running in the nunit based test environment so we accept what we have...
                if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
