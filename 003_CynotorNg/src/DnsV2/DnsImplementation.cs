/*
 * Implements the Dns interface explicitly as a singleton. Start creates one DnsInstance per query,
 * starts it, and hands it back as an opaque systemReference. Cancel casts that reference back,
 * cancels it and clears the caller's variable.
 */
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.DnsV2
{
    public class DnsImplementation : Dns
    {

        /// <summary>
        /// Private, so the static Instance is the only object of this class.
        /// </summary>
        private DnsImplementation()
        {

        }

        void Dns.Start( IDns interFace, object clientReference, out object systemReference, QueryTypeEnum queryType, string query )
        {
            using ( CLogTrace.FwFunctionEntry( Activity.Dns ) )
            {
                DnsInstance dnsInstance = new DnsInstance();

                dnsInstance.Start( interFace, clientReference, queryType, query );

                // systemReference is assigned only after dnsInstance.Start returns.
                systemReference = dnsInstance;
            }
        }

        void Dns.Cancel( ref object systemReference )
        {
            using ( CLogTrace.FwFunctionEntry( Activity.Dns ) )
            {
                ( systemReference as DnsInstance ).Cancel();
                // Clearing the caller's ref variable stops the same reference from being cancelled
                // again through it.
                systemReference = null;
            }
        }

        public static readonly DnsImplementation Instance = new DnsImplementation();

    }
}
