/*
 * DNS lookup contract: Start takes a callback interface, a client reference and a query of one of
 * four record types (A, MX, PTR, TXT as 0 to 3) and hands back a system reference; results arrive
 * as strings through Success, or a description through Failed. Cancel takes the reference by ref,
 * so it may change the caller's variable.
 */
using System.Collections.Generic;
using System.Net;

namespace Cynotor.Ng.DnsV2
{
    //=====================================================================================
    public interface Dns
    {
        void Start(IDns interFace, object clientReference, out object systemReference, QueryTypeEnum queryType,  string query);
        void Cancel(ref object systemReference);
    }
    public interface IDns
    {
        void Success(object systemReference, object clientReference, IEnumerable<string> result);
        void Failed(object systemReference, object clientReference, string description);
    }
    //=====================================================================================
    //=====================================================================================
    public enum QueryTypeEnum
    {
        eDnsType_A                      = 0,
        eDnsType_MX                     = 1,
        eDnsType_PTR                    = 2,
        eDnsType_TXT                    = 3
    };
}
