/*
 * Performs one HTTP POST on a pool thread and reports the result to an IHttpPost callback. Start
 * stores the request parts and hands StartInternalThread to the thread pool; that method builds an
 * HttpWebRequest, attaches a client certificate found by name if one is given, writes the body,
 * reads the whole response into a byte array, and calls IHttpPost_Success or IHttpPost_Fail. Every
 * callback runs under the shared cynotor.ng.synchronization lock and only while _InterfaceHttpPost
 * is not null, which is how Cancel suppresses results. The generic subclass encodes a CMessage as
 * the body, acts as its own IHttpPost, and decodes the response into a new TMessage before passing
 * it on.
 */
using System;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Security.Cryptography.X509Certificates;

using Cynotor.Ng.Synchronization1;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.Connections.Ssl.Private;
//======================================== Cynotor.Ng.Connections.Http.Client.Post.Private Begin =========================================
namespace Cynotor.Ng.Connections.Http.Client.Post.Private
{/// <summary>Class to implement http post functionality</summary>
    internal class HttpPostInstance
    {
        #region members
        //---------------------------------------- HttpPostInstance members Begin -----------------------------------------
        private IHttpPost _InterfaceHttpPost;
        /// <summary>
        /// Turns the form body built by the dictionary overload into bytes.
        /// </summary>
        private ASCIIEncoding _Encode = new ASCIIEncoding();
        private Object _ClientReference;
        private string _UriRequest;
        private byte[] _PostContent;
        private string _ContentType;
        /// <summary>
        /// Name of the client certificate to look up; null or empty means no certificate is
        /// attached.
        /// </summary>
        private string _UseClientCertificate;
        private Dictionary<string, string> _HeaderCollection;
        //------------------------------------------ HttpPostInstance members End -----------------------------------------
        #endregion

        public void Start(IHttpPost interfaceHttpPost, Object clientReference, string uriRequest, byte[] postContent, string contentType, string useClientCertificate, Dictionary<string, string> headerCollection)
        {
            // Returns as soon as the thread is started; the result arrives later from the pool
            // thread.
            using (CLogTrace.FwFunctionEntry(Activity.HttpPost, this))
            {
                CLogTrace.Instance.FwTrace(Activity.HttpPost, "Post request to:{0}", uriRequest);
                _InterfaceHttpPost = interfaceHttpPost;
                _ClientReference = clientReference;
                _UriRequest = uriRequest;
                _PostContent = postContent;
                _ContentType = contentType;
                _UseClientCertificate = useClientCertificate;
                _HeaderCollection = headerCollection;
                cynotor.ng.threadpool.StartThread("Http Post request",
                   delegate()
                   {
                       StartInternalThread();
                   }
                );
            }
        }

        /// <summary>
        /// Builds "key=value" pairs joined by "&amp;", with values URL-encoded and keys written as
        /// given. Example: {a:"x y", b:"1"} gives "a=x+y&amp;b=1". A null or empty dictionary is
        /// posted with no body.
        /// </summary>
        public void Start(IHttpPost interfaceHttpPost, Object clientReference, string uriRequest, Dictionary<string, string> postVariables, string useClientCertificate)
        {
            if (postVariables == null || postVariables.Count == 0)
            {
                Start(interfaceHttpPost, clientReference, uriRequest, (byte[])null, "application/x-www-form-urlencoded;charset=UTF-8", useClientCertificate, null);
                return;
            }
            StringBuilder sb = new StringBuilder();
            int iParam = 0;
            foreach (KeyValuePair<string, string> kvp in postVariables)
            {
                // The pre-increment counter detects the last pair, so no trailing "&" is written.
                if (++iParam == postVariables.Count)
                {
                    sb.AppendFormat("{0}={1}", kvp.Key, HttpUtility.UrlEncode(kvp.Value));
                }
                else
                {
                    sb.AppendFormat("{0}={1}&", kvp.Key, HttpUtility.UrlEncode(kvp.Value));
                }
            }
            Start(interfaceHttpPost, clientReference, uriRequest, _Encode.GetBytes(sb.ToString()), "application/x-www-form-urlencoded;charset=UTF-8", useClientCertificate, null);
        }

        /// <summary>
        /// Only the callback is cleared; a request already running on the pool thread goes on, and
        /// its result is dropped at the next locked null check.
        /// </summary>
        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.HttpPost, this))
            {
                _InterfaceHttpPost = null;
            }
        }

        private void StartInternalThread()
        {
            HttpWebRequest webRequest = null;

            try
            {
                // The cast is inside the try, so both an unusable URI and a non-HTTP request type
                // are reported through IHttpPost_Fail.
                webRequest = (HttpWebRequest)WebRequest.Create(_UriRequest);
            }
            catch(Exception x)
            {
                lock (cynotor.ng.synchronization)
                {
                    if (_InterfaceHttpPost != null)
                    {
                        CLogTrace.Instance.FwTrace(Activity.HttpPost, "Post returned error:{0}", x.Message);
                        _InterfaceHttpPost.IHttpPost_Fail(this, _ClientReference, x.Message);
                    }
                }
                return;
            }

            if (!String.IsNullOrEmpty(_UseClientCertificate))
            {
                X509Certificate2 foundCert = null;
                lock (cynotor.ng.synchronization)
                {
                    // The certificate lookup is done under the shared lock; if no certificate is
                    // found, the thread ends without sending anything.
                    foundCert = CertificateStore.FindByName(_UseClientCertificate);
                    if (foundCert == null)
                    {
                        if (_InterfaceHttpPost != null)
                        {
                            string errorText = string.Format("Post returned error:could not find specified client certificate:{0} in the certificate store(s) on this machine", _UseClientCertificate);
                            CLogTrace.Instance.FwTrace(Activity.HttpPost, errorText);
                            _InterfaceHttpPost.IHttpPost_Fail(this, _ClientReference, errorText);
                        }
                        return;
                    }
                }
                // Attached outside the lock, once the lookup has succeeded.
                webRequest.ClientCertificates.Add(foundCert);
            }

            webRequest.Method = "POST";
            webRequest.ContentType = _ContentType;
            if (_HeaderCollection != null)
            {
                foreach (KeyValuePair<string, string> h in _HeaderCollection)
                {
                    webRequest.Headers.Add(h.Key, h.Value);
                }
            }

            // With no body, the request is sent without setting ContentLength and without opening
            // the request stream.
            if (_PostContent != null)
            {
                webRequest.ContentLength = _PostContent.Length;

                try
                {
                    using (Stream requestStream = webRequest.GetRequestStream())
                    {
                        requestStream.Write(_PostContent, 0, _PostContent.Length);
                    }
                }
                catch (Exception x)
                {
                    lock (cynotor.ng.synchronization)
                    {
                        if (_InterfaceHttpPost != null)
                        {
                            CLogTrace.Instance.FwTrace(Activity.HttpPost, "Post returned error:{0}", x.Message);
                            _InterfaceHttpPost.IHttpPost_Fail(this, _ClientReference, x.Message);
                        }
                    }

                    return;
                }
            }

            WebResponse webResponse = null;
            byte[] contentResponse = null;
            try
            {
                webResponse = webRequest.GetResponse();
                Stream receiveStream = webResponse.GetResponseStream();
                // ContentLength is -1 when the response gives no length; the stream is then read
                // in 4096-byte chunks until Read returns 0.
                if (webResponse.ContentLength != -1)
                {
                    contentResponse = new byte[webResponse.ContentLength];
                    int totalRead = 0;
                    while (totalRead < contentResponse.Length)
                    {
                        int bytesRead = receiveStream.Read(contentResponse, totalRead, contentResponse.Length - totalRead);
                        // If the stream ends early, the rest of the array stays zero, because the
                        // array keeps the length the server declared.
                        if (bytesRead <= 0)
                        {
                            break;
                        }
                        totalRead += bytesRead;
                    }
                }
                else
                {
                    MemoryStream responseBuffer = new MemoryStream();
                    byte[] chunk = new byte[4096];
                    int chunkRead;
                    while ((chunkRead = receiveStream.Read(chunk, 0, chunk.Length)) > 0)
                    {
                        responseBuffer.Write(chunk, 0, chunkRead);
                    }
                    contentResponse = responseBuffer.ToArray();
                }
            }
            catch (Exception x)
            {
                lock (cynotor.ng.synchronization)
                {
                    if (_InterfaceHttpPost != null)
                    {
                        CLogTrace.Instance.FwTrace(Activity.HttpPost, "Post returned error:{0}", x.Message);
                        _InterfaceHttpPost.IHttpPost_Fail(this, _ClientReference, x.Message);
                    }
                }

                return;
            }

            // Success is reported under the same lock and null check as the failure paths, so
            // Cancel suppresses it as well.
            lock (cynotor.ng.synchronization)
            {
                if (_InterfaceHttpPost != null)
                {
                    CLogTrace.Instance.FwTrace(Activity.HttpPost, "Post returned success");
                    _InterfaceHttpPost.IHttpPost_Success(this, _ClientReference, contentResponse, webResponse.Headers);
                }
            }

            // The response is closed after the callback has received its headers.
            webResponse.Close();
        }
    }

    /// <summary>Implementation of initiating http post from ng, while using native CMessage messages</summary>
    /// <typeparam name="TMessage">Message being posted and that is expected as a response</typeparam>
    internal class HttpPostInstance<TMessage> : HttpPostInstance, IHttpPost where TMessage : CMessage, new()
    {
        #region HttpPostInstance<TMessage> members
        //---------------------------------- HttpPostInstance<TMessage> members Begin -------------------------------------
        private IHttpPost<TMessage> _Interface;
        //----------------------------------- HttpPostInstance<TMessage> members End --------------------------------------
        #endregion

        public void Start(IHttpPost<TMessage> interfaceHttpPost, Object clientReference, string uriRequest, TMessage message, string useClientCertificate)
        {
            // Encode the message
            message.Encode();
            // Copies the first EncodedBufferSize bytes into an array of exactly that length, which
            // becomes the POST body.
            byte[] buffMessage = new byte[message.EncodedBufferSize];
            Array.Copy(message.EncodedBuffer, buffMessage, message.EncodedBufferSize);

            _Interface = interfaceHttpPost;
            // Passes itself as the IHttpPost, so the base class reports to the two methods below,
            // which translate the result for IHttpPost<TMessage>; the body is sent as
            // "application/cynotor".
            Start(this, clientReference, uriRequest, buffMessage, "application/cynotor", useClientCertificate, null);
        }

        #region IHttpPost impl
        //------------------------------------ IHttpPost impl Begin --------------------------------------
        void IHttpPost.IHttpPost_Success(Object systemRefHttpPost, Object clientReference, byte[] contentResponse, WebHeaderCollection responseHeaders)
        {
            using (CLogTrace.FwFunctionEntry(Activity.HttpPost, this))
            {
                // A new TMessage is created for each response, and if Decode returns false the
                // success is reported to the caller as a failure.
                TMessage mResp = new TMessage();

                if (!mResp.Decode(contentResponse))
                {
                    CLogTrace.Instance.FwTrace(Activity.HttpPost, "Post returned error:could not decode message from server");
                    _Interface.IHttpPost_Fail(systemRefHttpPost, clientReference, "could not decode message from server");
                    return;
                }

                _Interface.IHttpPost_Success(systemRefHttpPost, clientReference, mResp, responseHeaders);
            }
        }

        /// <summary>
        /// Failures from the base class are traced and passed on unchanged to the typed callback.
        /// </summary>
        void IHttpPost.IHttpPost_Fail(Object systemRefHttpPost, Object clientReference, string failReason)
        {
            using (CLogTrace.FwFunctionEntry(Activity.HttpPost, this))
            {
                CLogTrace.Instance.FwTrace(Activity.HttpPost, "Post returned error:{0}", failReason);
                _Interface.IHttpPost_Fail(systemRefHttpPost, clientReference, failReason);
            }
        }
        //------------------------------------- IHttpPost impl End ---------------------------------------
        #endregion
    }
}
//========================================= Cynotor.Ng.Connections.Http.Client.Post.Private End ==========================================
