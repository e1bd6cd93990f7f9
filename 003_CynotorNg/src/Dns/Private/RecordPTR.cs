/*
 * Reads a PTR record's single domain name into PTRDNAME.
 */
namespace Cynotor.Ng.Dns.Private
{
	class RecordPTR
	{
		public string PTRDNAME;

		public RecordPTR(RecordReader rr)
		{
			PTRDNAME = rr.ReadDomainName();
		}
	}
}
