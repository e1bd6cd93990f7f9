/*
 * Repeats a DNS TXT query for a host until one TXT entry shares its first three address bytes with
 * a local adapter, then reports that entry's second address to the callback once. Start creates
 * one request object that holds the hostname, the callback and the current DNS or timer reference.
 * While a callback is set, every other outcome starts a 10000 timer whose expiry reissues the
 * query: a plain host-address answer, a failed lookup, or no matching entry. The loop therefore
 * ends only on a match.
 */
using System.Collections.Generic;
using System.Net;
using Cynotor.Ng.Dns;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.TimersV2;

namespace Cynotor.Config.ManagementService
{
    internal class GetManagementServiceIpAddress : IDns, ITimers
    {
        private string _hostname;
        private IGetManagementServiceIpAddress _Itf;
        private DnsRequest _SystemReferenceDns;
        private object _SystemReferenceTimer;

        internal static void Start(string hostname, IGetManagementServiceIpAddress itf)
        {
            using (CLogTrace.FunctionEntry(1000))
            {
                var request = new GetManagementServiceIpAddress { _hostname = hostname, _Itf = itf };
                cynotor.ng.dns.ResolveTxt(hostname, null, request, out request._SystemReferenceDns);
            }
        }

        void IDns.HostResolved(List<IPAddress> Addresses, object UserRef)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                if (_Itf != null)
                {
                    // A host-address answer carries no TXT entries, so it is handled like a miss
                    // and retried after the timer.
                    cynotor.ng.timersv2.Start(10000, this, null, out _SystemReferenceTimer);
                }
            }
        }

        void IDns.Results(List<string> ResultStrings, object UserRef)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                // Cleared on entry because this lookup has finished.
                _SystemReferenceDns = null;
                foreach (var localAdapter in cynotor.ng.dns.GetLocalAdapters)
                {
                    var l = localAdapter.GetAddressBytes();
                    foreach (var entry in ResultStrings)
                    {
                        var txtResults = entry.Split(new[] { ' ' });
                        if ((txtResults != null) &&
                            (txtResults.Length == 2))
                        {
                            IPAddress txtIpAddress, txtNetmask;
                            if (IPAddress.TryParse(txtResults[0], out txtIpAddress) &&
                                IPAddress.TryParse(txtResults[1], out txtNetmask))
                            {
                                var r = txtIpAddress.GetAddressBytes();
                                if (r[0] == l[0] && r[1] == l[1] && r[2] == l[2])
                                {
                                    _Itf.Result(txtNetmask);
                                    return;
                                }
                            }
                        }
                    }
                }
                cynotor.ng.timersv2.Start(10000, this, null, out _SystemReferenceTimer);
            }
        }

        void IDns.Failed(object UserRef)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                if (_Itf != null)
                {
                    cynotor.ng.timersv2.Start(10000, this, null, out _SystemReferenceTimer);
                }
            }
        }

        void ITimers.Expired(object SystemReference, object ClientReference)
        {
            using (CLogTrace.FunctionEntry(1000, "{0}", GetHashCode()))
            {
                _SystemReferenceTimer = null;
                // Reissues the same TXT query on this object, so the next DNS callbacks come back
                // here.
                cynotor.ng.dns.ResolveTxt(_hostname, null, this, out _SystemReferenceDns);
            }
        }
    }
}
