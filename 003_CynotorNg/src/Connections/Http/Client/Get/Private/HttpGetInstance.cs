/*
 * Runs one HTTP GET on a pool thread and reports the outcome at most once, through
 * IHttpGet_Success or IHttpGet_Fail. Start stores the request settings and queues
 * StartInternalThread. That method builds an HttpWebRequest, optionally attaches a client
 * certificate, blocks until the response arrives, follows up to five 302 redirects by calling
 * itself, and reads the body. Every report is made under cynotor.ng.synchronization and only while
 * _Interface is set. Cancel clears _Interface, which silences the instance without aborting the
 * network request.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;

using Cynotor.Ng;
using Cynotor.Ng.Connections.Ssl.Private;
using Cynotor.Ng.LogTrace;
using Ng = Cynotor.Ng;

namespace Cynotor.Ng.Connections.Http.Client.Get.Private
{
    internal class HttpGetInstance
    {
        /// <summary>
        /// Caller callback. Cancel sets it to null, and every report checks it under the shared
        /// lock.
        /// </summary>
        private IHttpGet _Interface;
        private Object _ClientReference;
        private string _UriRequest;
        private string _ContentType;
        private string _UseClientCertificate;
        /// <summary>
        /// Number of 302 responses followed so far. It is reset in Start and compared against 5
        /// before each further hop.
        /// </summary>
        int _Redirects;

        public void Start(IHttpGet interfaceHttpGet, Object clientReference, string uriRequest, string contentType = "text/html", string useClientCertificate = "")
        {
            using (var logEnter = Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.HttpGet, this))
            {
                CLogTrace.Instance.FwTrace(Ng.LogTrace.Activity.HttpPost, "Get request to:{0}", uriRequest);
                _Interface = interfaceHttpGet;
                _ClientReference = clientReference;
                _UriRequest = uriRequest;
                _ContentType = contentType;
                _UseClientCertificate = useClientCertificate;
                _Redirects = 0;

                // Start returns at once; the result is reported later from the pool thread.
                cynotor.ng.threadpool.StartThread("Http Get request",
                    delegate()
                    {
                        StartInternalThread();
                    });
            }
        }

        /// <summary>
        /// Only drops the callback. A request already in flight keeps running, and its result is
        /// discarded.
        /// </summary>
        public void Cancel()
        {
            using (var logEnter = Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.HttpGet, this))
            {
                _Interface = null;
            }
        }

        private void StartInternalThread()
        {
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse response = null;
            byte[] responseContent = null;

            try
            {
                // A malformed URI makes Create throw, and a scheme that yields a non-HTTP request
                // makes the cast throw. Both are reported as failures and the thread ends.
                httpWebRequest = (HttpWebRequest)WebRequest.Create(_UriRequest);
            }
            catch (Exception e)
            {
                lock (cynotor.ng.synchronization)
                {
                    if (_Interface != null)
                    {
                        using (var logEnter = Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.HttpGet, this))
                        {
                            CLogTrace.Instance.FwTrace(Ng.LogTrace.Activity.HttpGet, "Get returned error:{0}", e.Message);
                            _Interface.IHttpGet_Fail(this, _ClientReference, e.Message);
                        }
                    }
                }
                return;
            }

            // A null or empty certificate name means no client certificate is sent.
            if (!string.IsNullOrEmpty(_UseClientCertificate))
            {
                System.Security.Cryptography.X509Certificates.X509Certificate2 clientCertificate = null;

                lock (cynotor.ng.synchronization)
                {
                    // A certificate that cannot be found ends the request with a failure report
                    // before anything is sent.
                    clientCertificate = CertificateStore.FindByName(_UseClientCertificate);
                    if (clientCertificate == null)
                    {
                        if (_Interface != null)
                        {
                            string msg = string.Format("Post returned error:could not find specified client certificate:{0} in the certificate store(s) on this machine", _UseClientCertificate);
                            CLogTrace.Instance.FwTrace(Ng.LogTrace.Activity.HttpPost, msg);
                            _Interface.IHttpGet_Fail(this, _ClientReference, msg);
                        }
                        return;
                    }
                }
                httpWebRequest.ClientCertificates.Add(clientCertificate);
            }

            httpWebRequest.Method = "GET";
            httpWebRequest.ContentType = _ContentType;

            try
            {
                // The asynchronous call is turned into a blocking one. The callback only signals
                // the event, this thread waits on it with no timeout, and then EndGetResponse
                // returns the response or throws.
                var waitHandle = new ManualResetEvent(false);

                IAsyncResult ar = httpWebRequest.BeginGetResponse(new AsyncCallback((IAsyncResult) => { waitHandle.Set(); }), this);

                waitHandle.WaitOne();
                waitHandle.Dispose();
                waitHandle = null; // no longer needed, Garbage Collector will take care of it
                // EndGetResponse throws WebException for error statuses and network failures; the
                // catch below reports those.
                response = (HttpWebResponse)httpWebRequest.EndGetResponse(ar);

                HttpStatusCode status = response.StatusCode;

                switch(status)
                {
                    case HttpStatusCode.Found: // redirect
                    // Values 0 to 4 each allow one more hop. The request is therefore sent at most
                    // six times, and a sixth 302 reports "Maximum redirects reached".
                    if (_Redirects < 5)
                    {
                        _Redirects++;
                        if (response.Headers.Count > 0)
                        {
                            // WebHeaderCollection lookups are case-insensitive, so this also
                            // matches "Location". An empty value breaks out of the switch and
                            // reaches the success report with responseContent still null.
                            var locHeader = response.Headers["location"];
                            if (string.IsNullOrEmpty(locHeader))
                            {
                                break;
                            }

                            _UriRequest = locHeader;

                            // The new URI is requested by recursion on the same thread. This frame
                            // then returns without reporting, because the nested call makes the
                            // report.
                            StartInternalThread();
                            return;
                        }
                        else
                        {
                            lock (cynotor.ng.synchronization)
                            {
                                if (_Interface != null)
                                {
                                    using (var logEnter = Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.HttpGet, this))
                                    {
                                        _Interface.IHttpGet_Fail(this, _ClientReference, "Missing location header for redirect");
                                    }
                                }
                            }
                            return;
                        }
                    }

                    lock (cynotor.ng.synchronization)
                    {
                        if (_Interface != null)
                        {
                            using (var logEnter = Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.HttpGet, this))
                            {
                                _Interface.IHttpGet_Fail(this, _ClientReference, "Maximum redirects reached");
                            }
                        }
                    }
                    return;

                    // Only 200 reads a body. Any other status that gets this far leaves the switch
                    // and is reported as success with a null body.
                    case HttpStatusCode.OK:
                    bool chunkedHandled = false;

                    if (response.Headers.Count > 0)
                    {
                        // Not the best way to handle different responses that are chunked or not, but for this case it works
                        var chunked = response.Headers["transfer-encoding"];
                        // The comparison is ordinal and exact, so "Chunked" or "gzip, chunked"
                        // take the ContentLength path. That path still reads to end of stream when
                        // no length is given.
                        if (!string.IsNullOrEmpty(chunked) && string.CompareOrdinal(chunked, "chunked") == 0)
                        {
                            chunkedHandled = true;
                            using (System.IO.Stream responseStream = response.GetResponseStream())
                            {
                                HandleChunked(responseStream, out responseContent);
                            }
                        }
                    }

                    if (!chunkedHandled)
                    {
                        using (System.IO.Stream responseStream = response.GetResponseStream())
                        {
                            HandleRaw(responseStream, response.ContentLength, out responseContent);
                        }
                    }
                    break;
                }

            }
            catch (Exception e)
            {
                // Covers failures from waiting, status handling and body reading. The message is
                // reported, and the response is closed if one was obtained.
                lock (cynotor.ng.synchronization)
                {
                    if (_Interface != null)
                    {
                        using (var logEnter = Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.HttpGet, this))
                        {
                            Ng.LogTrace.CLogTrace.Instance.FwTrace(Ng.LogTrace.Activity.HttpGet, "Get returned error:{0}", e.Message);
                            _Interface.IHttpGet_Fail(this, _ClientReference, e.Message);
                        }
                    }
                }

                if (response != null)
                {
                    response.Close();
                }
                return;
            }

            // Reached after a 200 body is read, or when the switch exits without returning. The
            // response headers go to the callback, and the response is closed only after the
            // callback returns.
            lock (cynotor.ng.synchronization)
            {
                if (_Interface != null)
                {
                    using (var logEnter = Ng.LogTrace.CLogTrace.FwFunctionEntry(Ng.LogTrace.Activity.HttpGet, this))
                    {
                        CLogTrace.Instance.FwTrace(Ng.LogTrace.Activity.HttpPost, "Get returned success");
                        _Interface.IHttpGet_Success(this, _ClientReference, responseContent, response.Headers);
                    }
                }
            }

            response.Close();
        }

        /// <summary>
        /// A negative length means the size is unknown and falls back to reading until end of
        /// stream. Otherwise exactly contentLength bytes are allocated.
        /// </summary>
        private void HandleRaw(System.IO.Stream responseStream, long contentLength, out byte[] responseContent)
        {
            if (contentLength < 0)
            {
                HandleChunked(responseStream, out responseContent);
                return;
            }

            responseContent = new byte[contentLength];

            // Read the http content
            int totalRead = 0;
            int read;

            // Read may return fewer bytes than requested, so each pass continues at totalRead.
            // Once the buffer is full, the requested count is 0 and Read returns 0. Example: a
            // length of 10 read as 6 then 4 bytes ends on the next call. If the stream ends early,
            // the rest of the array stays zero.
            while ((read = responseStream.Read(responseContent, totalRead, responseContent.Length - totalRead)) != 0)
            {
                totalRead += read;
            }
        }

        private void HandleChunked(System.IO.Stream responseStream, out byte[] responseContent)
        {
            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
            {
                int d;
                // Copies one byte at a time until ReadByte returns -1, so the array has whatever
                // length the stream delivered. No chunk decoding happens here.
                while ((d = responseStream.ReadByte()) != -1)
                {
                    memoryStream.WriteByte((byte)d);
                }

                responseContent = memoryStream.ToArray();
                memoryStream.Close();
            }
        }
    }
}
