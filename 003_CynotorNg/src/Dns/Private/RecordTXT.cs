namespace Cynotor.Ng.Dns.Private
{
	/// <summary>
	/// Reads one character-string; a TXT record may hold several.
	/// </summary>
	class RecordTXT
	{
		// One string within the RdData of the TXT record
		public string TXT;

		public RecordTXT(RecordReader rr)
		{
			TXT = rr.ReadString();
		}
	}
}
