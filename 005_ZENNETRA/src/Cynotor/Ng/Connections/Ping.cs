/*
 * Pings a host asynchronously with a 1000 ms timeout and retries failed replies, reporting each
 * step through IPing. Start, the completion handler, the timer handler and Cancel share _Ping,
 * _IPing, _MaxRetries and _Canceled. With a positive MaxRetries, failures are counted down until
 * Done(false). A negative counter puts the instance into continuous mode, where every reply is
 * passed to IPing_Status and the timer resends a ping each second. Cancel stops this mode.
 */
using System;
using System.Net.NetworkInformation;
using System.Timers;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections
{
    internal class Ping
    {
        private System.Net.NetworkInformation.Ping _Ping;
        private string _HostnameOrAddress;
        private int _MaxRetries;
        private IPing _IPing;
        /// <summary>
        /// Drives the once-a-second resends used in continuous mode.
        /// </summary>
        readonly Timer tmr = new System.Timers.Timer();
      
        private bool _Canceled;

        public void Start(string HostnameOrAddress, int MaxRetries, IPing iPing)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry())
            {
                tmr.Elapsed += tmr_Elapsed;
                _HostnameOrAddress = HostnameOrAddress;
                _MaxRetries = MaxRetries;
                _IPing = iPing;

                _Ping = new System.Net.NetworkInformation.Ping();
                _Ping.PingCompleted += _Ping_PingCompleted;
                // This sends the first ping with a timeout of 1000 ms. Later sends come from the
                // completion handler or the timer.
                _Ping.SendAsync(_HostnameOrAddress, 1000, null);
            }
        }

        private void _Ping_PingCompleted(object sender, PingCompletedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, _HostnameOrAddress))
                {
                    // Once Cancel has run, late replies are dropped without any callback.
                    if (_Canceled)
                    {
                        return;
                    }

                    if (_Ping == null)
                    {
                        _IPing.IPing_Done(false, e);
                        return;
                    }

                    if (_IPing == null)
                    {
                        _Ping = null;
                        return;
                    }

                    // While _MaxRetries is negative, even a successful reply takes this branch, so
                    // continuous mode never finishes with Done(true).
                    if (e.Reply == null || e.Reply.Status != IPStatus.Success || _MaxRetries < 0)
                    {
                        // With a start value of 3, failures move the counter to 2 and then 1, each
                        // time calling Error and Status and sending again. The third failure
                        // brings it to 0 and reports Done(false).
                        if (--_MaxRetries == 0)
                        {
                            _IPing.IPing_Done(false, e);
                            _Ping = null;
                            return;
                        }

                        if (_MaxRetries > 0)
                        {
                            _IPing.IPing_Error();
                        }

                        if (_IPing != null)
                        {
                            _IPing.IPing_Status(e);
                        }
                        else
                        {
                            return;
                        }

                        // With a start value of 0, the first failure moves the counter to -1,
                        // which falls through to this branch and switches the instance to
                        // timer-driven continuous pinging.
                        if (_MaxRetries < 0)
                        {
                            tmr.Interval = 1000;
                            tmr.Start();
                        }
                        else
                        {
                            _Ping.SendAsync(_HostnameOrAddress, 1000, null);
                        }
                    }
                    else
                    {
                        if (_IPing != null)
                        {
                            _IPing.IPing_Done(true, e);
                        }

                        _Ping = null;
                    }
                }
            }
        }

        private void tmr_Elapsed(object sender, EventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                // Mono throws when nothing is pending, where .NET does nothing.
                try { _Ping.SendAsyncCancel(); } catch (InvalidOperationException) { }
                // Each tick throws away any ping still outstanding and sends a fresh one.
                _Ping.SendAsync(_HostnameOrAddress, 1000, null);
            }
        }

        public void Cancel()
        {
            // The flag is set first so the completion handler ignores replies that arrive after
            // cancelling. Closing the timer stops further resends.
            _Canceled = true;
            tmr.Close();
            using (Cynotor.Ng.LogTrace.CLogTrace.FunctionEntry(0, _HostnameOrAddress))
            {
                if (_IPing == null)
                {
                    return;
                }

                // A cancel is reported to the caller as Done(false) with null event arguments.
                _IPing.IPing_Done(false, null);

                if (_Ping != null)
                {
                    _IPing = null;
                }
            }
        }
    }
}
