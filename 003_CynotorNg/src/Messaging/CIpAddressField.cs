/*
 * Holds an IPAddress as a message field with a fixed 4-byte binary form, and as address text in
 * JSON. Conversions to and from CIPv64AddressField pass the same IPAddress instance through Value.
 */
using System;
using System.Net;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Messaging
{
	public class CIpAddressField : IField, IClearable
	{
		public static implicit operator CIpAddressField(System.Net.IPAddress value)
		{
			return new CIpAddressField() { Value = value };
		}

		public static implicit operator System.Net.IPAddress(CIpAddressField value)
		{
			// The cast returns a new IPAddress built from the address bytes, not the stored
			// instance.
			return new System.Net.IPAddress(value.Value.GetAddressBytes());
		}

		public static implicit operator CIpAddressField(CIPv64AddressField value)
		{
			return new CIpAddressField() { Value = value.Value };
		}

		public override string ToString()
		{
			if (Value != null)
				return (Value.ToString());

			return string.Empty;
		}

		public void Clear()
		{
			Value = System.Net.IPAddress.Parse("0.0.0.0");
		}

		public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
		{
			if (aBuffer.Length < iBufferPos + 4)
				return false;

			if (Value == null)
				Clear();

			// Only an IPv4 address fits in the 4 bytes. Any other address goes out as 0.0.0.0, as in
			// the backwards compatible form of CIPv64AddressField; a false return would only mean a
			// buffer too small to the caller.
			byte[] aAddress = Value.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ? Value.GetAddressBytes() : new byte[4];
			Buffer.BlockCopy(aAddress, 0, aBuffer, iBufferPos, 4);
			iBufferPos += 4;

			return true;

		}

		public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
		{
			// Four bytes are read with no length or family tag, so the decoded address is always
			// IPv4.
			Byte[] aBytes = new byte[4];
			Buffer.BlockCopy(aBuffer, iBufferPos, aBytes, 0, 4);
			iBufferPos += 4;

			this.Value = new IPAddress(aBytes);
			return true;
		}

		public void JsonEncode(string MemberName, IEnumerable<Attribute> attributes, ref JsonWriter writer)
		{
			if (Value == null)
				Clear();

			if (MemberName != null)
			{
				writer.WritePropertyName(MemberName);
			}
			writer.WriteValue(Value.ToString());
		}

		public bool JsonDecode(JToken jToken)
		{
			if (jToken as JValue != null)
			{
				System.Net.IPAddress IP;
				// TryParse accepts IPv4 or IPv6 text; text that does not parse returns false and
				// leaves Value as it was.
				if (System.Net.IPAddress.TryParse((jToken as JValue).ToString(), out IP))
				{
					Value = IP;
					return (true);
				}
			}

			return false;
		}

		public System.Net.IPAddress Value { get; set; }
	}
}
