/*
 * Entry point for HTTP POST requests, mirroring the GET side. Each Start overload builds a fresh
 * request instance, returns it as the opaque system reference and starts it; Cancel takes that
 * reference back. The overloads cover a raw byte body with content type, client certificate and
 * extra headers; a dictionary of form variables; and a typed CMessage with its own callback
 * interface. Building the shared Instance also installs the process-wide server certificate check.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using Cynotor.Ng.Connections.Ssl.Private;
using Cynotor.Ng.Messaging;

namespace Cynotor.Ng.Connections.Http.Client.Post.Private
{
    internal class HttpPostImplementation : HttpPost
    {
        public readonly static HttpPostImplementation Instance = new HttpPostImplementation();

        protected HttpPostImplementation()
        {
            // Overwrites the same static ServicePointManager callback that the GET implementation
            // sets. Both accept the same cases, so construction order does not change behaviour.
            ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertficate;
        }

        /// <summary>
        /// The raw-body form defaults to a UTF-8 form-urlencoded content type and no extra headers.
        /// </summary>
        public void Start(IHttpPost interfaceHttpPost, Object clientReference, out Object systemReferencePost, string uriRequest, byte[] postContent, string contentType = "application/x-www-form-urlencoded;charset=UTF-8", string useClientCertificate = "", Dictionary<string, string> headerCollection = null)
        {
            HttpPostInstance httpPostInstance = new HttpPostInstance();
            systemReferencePost = httpPostInstance;
            httpPostInstance.Start(interfaceHttpPost, clientReference, uriRequest, postContent, contentType, useClientCertificate, headerCollection);
        }

        public void Start(IHttpPost interfaceHttpPost, Object clientReference, out Object systemReferencePost, string uriRequest, Dictionary<string, string> postVariables, string useClientCertificate = "")
        {
            HttpPostInstance httpPostInstance = new HttpPostInstance();
            systemReferencePost = httpPostInstance;
            httpPostInstance.Start(interfaceHttpPost, clientReference, uriRequest, postVariables, useClientCertificate);
        }

        /// <summary>
        /// TMessage must derive from CMessage and have a parameterless constructor; the instance is
        /// typed to match the callback interface.
        /// </summary>
        public void Start<TMessage>(IHttpPost<TMessage> interfaceHttpPost, Object clientReference, out Object systemReferencePost, string uriRequest, TMessage message, string useClientCertificate = "") where TMessage : CMessage, new()
        {
            HttpPostInstance<TMessage> httpPostInstance = new HttpPostInstance<TMessage>();
            systemReferencePost = httpPostInstance;
            httpPostInstance.Start(interfaceHttpPost, clientReference, uriRequest, message, useClientCertificate);
        }

        /// <summary>
        /// Throws a plain Exception for any reference that is not an HttpPostInstance, including a
        /// GET reference or null.
        /// </summary>
        public void Cancel(Object systemReferencePost)
        {
            HttpPostInstance httpPostInstance = systemReferencePost as HttpPostInstance;
            if (httpPostInstance == null)
            {
                throw new Exception("The supplied systemreference is not a HttpPost systemreference");
            }
            httpPostInstance.Cancel();
        }

        /// <summary>
        /// Also clears the caller's variable, so a later Cancel through it passes null and throws.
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

            // In the test environment, an error set that includes a name mismatch is accepted even
            // when other flags are set, since HasFlag tests only that bit. Any other error returns
            // false.
            if (cynotor.RunningInTestEnvironment)
            {
                // We're running in the nunit based test environment so we can ignore the name missmatch
                if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
