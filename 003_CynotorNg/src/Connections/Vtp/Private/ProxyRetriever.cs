using System.Collections.Generic;

using Cynotor.Ng.TimersV2;
using Cynotor.Ng.Connections.Vtp.proxy;

namespace Cynotor.Ng.Connections.Vtp.Private
{
    /// <summary>
    /// Fetches emergency proxies for VtpPrivate. The source is the fixed list of the settings
    /// (ISettings.GetEmergencyProxies): each attempt hands out the next proxy through Success, and
    /// Finished follows once the list is used up. The answer comes from a timer, never inside the
    /// call, because the caller sets its waiting state only after starting the attempt.
    /// </summary>
    public class ProxyRetriever : ITimers
    {
        private IProxyRetrieverInterface _Itf;
        private object _ClientReference;
        private Queue<VtpSettings.Proxy> _Proxies;
        private object _SystemReferenceTimer;

        public static void Start(IProxyRetrieverInterface itf, object clientReference, out object systemReference, ISettings settings)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, null))
            {
                List<VtpSettings.Proxy> proxies = settings.GetEmergencyProxies();
                ProxyRetriever retriever = new ProxyRetriever { _Itf = itf, _ClientReference = clientReference, _Proxies = new Queue<VtpSettings.Proxy>(proxies ?? new List<VtpSettings.Proxy>()) };
                systemReference = retriever;
                StartNextAttempt(retriever);
            }
        }

        public static void StartNextAttempt(object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, null))
            {
                ProxyRetriever retriever = systemReference as ProxyRetriever;
                if (retriever != null && retriever._SystemReferenceTimer == null)
                    cynotor.ng.timersv2.Start(1, retriever, null, out retriever._SystemReferenceTimer);
            }
        }

        public static void Cancel(ref object systemReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, null))
            {
                ProxyRetriever retriever = systemReference as ProxyRetriever;
                if (retriever != null)
                {
                    cynotor.ng.timersv2.Cancel(ref retriever._SystemReferenceTimer);
                    retriever._Itf = null;
                }
                systemReference = null;
            }
        }

        void ITimers.Expired(object systemReference, object clientReference)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this))
            {
                _SystemReferenceTimer = null;
                if (_Itf == null)
                    return;

                if (_Proxies.Count > 0)
                {
                    VtpSettings.Proxy proxy = _Proxies.Dequeue();
                    proxy.Emergency = true;
                    _Itf.Success(this, _ClientReference, proxy);
                }
                else
                    _Itf.Finished(this, _ClientReference);
            }
        }
    }
}
