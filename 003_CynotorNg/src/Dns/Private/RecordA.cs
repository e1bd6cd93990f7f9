/*
 * Decodes an A record's four bytes into an IPv4 address.
 */
using System.Net;

namespace Cynotor.Ng.Dns.Private
{
	class RecordA
	{
		public IPAddress Address;

		public RecordA(RecordReader rr)
		{
			IPAddress.TryParse(string.Format("{0}.{1}.{2}.{3}", rr.ReadByte(), rr.ReadByte(), rr.ReadByte(), rr.ReadByte()), out Address);
		}
	}
}
