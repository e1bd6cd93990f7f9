using System;
using System.Collections.Generic;
using System.Text;

namespace Cynotor.Ng.Dns.Private
{
	/// <summary>
	/// Builds a DNS query with one question for sHost in the Internet class.
	/// </summary>
	class QueryPacket
	{
		// Query Types
		public enum EQueryType : byte
		{
			qtA = 0x01,       //Host address
			qtPtr = 0x0C,	  //Domain name pointer
			qtMx = 0x0F,      //Mail exchange
			qtTxt = 0x10,     //Text string
		}

		private List<byte> _data;
		private EQueryType _eQueryType;

		public QueryPacket(ushort id, string sHost, EQueryType eQueryType)
		{
			Encoding encoderAscii = Encoding.ASCII;

			_data = new List<byte>();
			_eQueryType = eQueryType;

			_data.AddRange(WriteShort(id));				//Transaction ID
			// 0x01 then 0x00 sets only the recursion-desired bit.
			_data.Add(1);								//Flags
			_data.Add(0);								//
			_data.AddRange(WriteShort(1));				//Questions
			_data.AddRange(WriteShort(0));				//AnswerRRs
			_data.AddRange(WriteShort(0));				//AuthorityRRs  
			_data.AddRange(WriteShort(0));				//AdditionalRRs
			_data.AddRange(WriteName(sHost));			//Name
			// Type codes fit in a byte and are written as a big-endian 16-bit value.
			_data.AddRange(WriteShort((byte)eQueryType));		//Query Type
			_data.AddRange(WriteShort(1));				//Class (Internet)
		}

		/// <summary>
		/// Returns a new copy on each call.
		/// </summary>
		public byte[] GetBuffer
		{
			get
			{
				return _data.ToArray();
			}
		}

		public int BufferSize
		{
			get
			{
				return _data.Count;
			}
		}


		public EQueryType QueryType
		{
			get
			{
				return _eQueryType;
			}
		}

		/// <summary>
		/// Puts a length byte in front of each label and ends with a zero byte. "ab.c" becomes 2
		/// 'a' 'b' 1 'c' 0. An empty name or "." gives the single root byte 0.
		/// </summary>
		private byte[] WriteName(string src)
		{
			// Convert period separated name into DNS format...
			if (!src.EndsWith("."))
				src += ".";

			if (src == ".")
				return new byte[1];

			StringBuilder strbuff = new StringBuilder();

			// Prepend every '.' with the length of the preceding section...
			int ncLen = src.Length, i, nspLen;

			strbuff.Append('\0');                                       // First Thing...

			for (i = 0, nspLen = 0; i < ncLen; i++, nspLen++)
			{
				strbuff.Append(src[i]);
				if (src[i] == '.')
				{
					// Writes the label length into the slot before the label: either the leading
					// placeholder or the previous '.'.
					strbuff[i - nspLen] = (char)((nspLen) & 0xFF);
					nspLen = -1;
				}
			}
			
			// The final '.' becomes the terminating zero.
			strbuff[strbuff.Length - 1] = '\0';

			return Encoding.ASCII.GetBytes(strbuff.ToString());
		}

		private byte[] WriteShort(ushort sValue)
		{
			// Network byte order: 1 becomes 0x00 0x01.
			return BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder((short)sValue));
		}
	}
}
