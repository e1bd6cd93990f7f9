/*
 * Holds one DNS query on behalf of DnsImplementation. Start and Cancel each open a Dns trace entry
 * scope and then throw NotSupportedException inside it.
 */
namespace Cynotor.Ng.DnsV2
{
    using System;
    using Cynotor.Ng.LogTrace;

    internal class DnsInstance
    {
        internal void Start( IDns interFace, object clientReference, QueryTypeEnum queryType, string query )
        {
            using ( CLogTrace.FwFunctionEntry( Activity.Dns ) )
            {
                throw new NotSupportedException();
            }
        }

        internal void Cancel()
        {
            using ( CLogTrace.FwFunctionEntry( Activity.Dns ) )
            {
                throw new NotSupportedException();
            }
        }

    }
}
