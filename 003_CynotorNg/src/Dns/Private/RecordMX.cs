/*
 * Reads an MX record's preference and exchange domain name.
 */
namespace Cynotor.Ng.Dns.Private
{
	class RecordMX
	{
		public ushort Preference;
		public string Exchange;

		public RecordMX(RecordReader rr)
		{
			Preference = rr.ReadUInt16();
			Exchange = rr.ReadDomainName();
		}
	}
}
