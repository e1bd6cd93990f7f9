/*
 * Holds an IPAddress as a message field in two binary forms. The main form writes a tag byte, 2
 * for IPv4 or 23 for IPv6, followed by the 4 or 16 address bytes, and Decode takes the length from
 * that tag. The backwards compatible form is a fixed 4 bytes that only an IPv4 address fills. A
 * null Value is replaced by IPAddress.Any before encoding, and JSON carries the address as text.
 */
using System;
using System.Net;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Messaging
{
	public class CIPv64AddressField : IField, IClearable, IBackwardsCompatibleField
	{
		public System.Net.IPAddress Value;

		public void Clear()
		{
			Value = System.Net.IPAddress.Any;
		}

		public override string ToString()
		{
			if (Value != null)
				return (Value.ToString());

			return string.Empty;
		}

		public static implicit operator CIPv64AddressField(System.Net.IPAddress value)
		{
			return new CIPv64AddressField() { Value = value };
		}

		public static implicit operator CIPv64AddressField(CIpAddressField value)
		{
			return new CIPv64AddressField() { Value = value.Value };
		}

		public static implicit operator System.Net.IPAddress(CIPv64AddressField value)
		{
			// The cast builds a new IPAddress from the address bytes rather than handing out the
			// stored instance.
			return new System.Net.IPAddress(value.Value.GetAddressBytes());
		}

		public bool Encode(ref Byte[] Buffer, ref int BufferPos)
		{
			if (Buffer.Length < BufferPos + 1)
				return false;

			if (Value == null)
				Clear();

			switch (Value.AddressFamily)
			{
				case System.Net.Sockets.AddressFamily.InterNetwork:
					Buffer[BufferPos++] = 2;
					break;

				case System.Net.Sockets.AddressFamily.InterNetworkV6:
					Buffer[BufferPos++] = 23;
					break;

				// Any other address family returns false with nothing written.
				default:
					return false;
			}

			Byte[] aBytes = Value.GetAddressBytes();
			// If the address bytes don't fit, false comes back with BufferPos already one past the
			// tag byte.
			if (Buffer.Length < BufferPos + aBytes.Length)
				return false;

			System.Buffer.BlockCopy(aBytes, 0, Buffer, BufferPos, aBytes.Length);
			BufferPos += aBytes.Length;

			return true;

		}

		public bool Decode(ref Byte[] Buffer, ref int BufferPos)
		{
			if (Buffer.Length < BufferPos + 1)
				return false;

			int iAddressByteLength = 0;
			// The tag byte sets how many bytes to read: 2 gives 4 bytes and 23 gives 16, and any
			// other tag returns false.
			switch (Buffer[BufferPos++])
			{
				case 2:
					iAddressByteLength = 4;
					break;
				case 23:
					iAddressByteLength = 16;
					break;
				default:
					return false;
			}

			if (Buffer.Length < BufferPos + iAddressByteLength)
				return false;

			if (iAddressByteLength > 0)
			{
				Byte[] aBytes = new byte[iAddressByteLength];
				System.Buffer.BlockCopy(Buffer, BufferPos, aBytes, 0, iAddressByteLength);
				this.Value = new IPAddress(aBytes);
				BufferPos += iAddressByteLength;
			}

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
				if (System.Net.IPAddress.TryParse((jToken as JValue).ToString(), out IP))
				{
					Value = IP;
					return (true);
				}
			}

			return false;
		}

		public bool EncodeBackwardsCompatible(ref Byte[] Buffer, ref int BufferPos)
		{
			if (Buffer.Length < BufferPos + 4)
				return false;

			if (Value == null)
				Clear();

			if (Value.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
			{
				System.Buffer.BlockCopy(Value.GetAddressBytes(), 0, Buffer, BufferPos, 4);
				BufferPos += 4;
			}
			else
			{
				// An IPv6 address has no 4-byte form, so four zero bytes are written in its place,
				// which decode as 0.0.0.0.
				Buffer[BufferPos++] = 0;
				Buffer[BufferPos++] = 0;
				Buffer[BufferPos++] = 0;
				Buffer[BufferPos++] = 0;
			}

			return true;
		}

		public bool DecodeBackwardsCompatible(ref Byte[] Buffer, ref int BufferPos)
		{
			// Exactly four bytes are read with no tag, so the result is always an IPv4 address.
			Byte[] aBytes = new byte[4];
			System.Buffer.BlockCopy(Buffer, BufferPos, aBytes, 0, 4);
			BufferPos += 4;

			this.Value = new IPAddress(aBytes);
			return true;
		}
	}
}
