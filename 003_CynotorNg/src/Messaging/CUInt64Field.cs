/*
 * Wraps an unsigned 64-bit integer as a message field, written as 8 big-endian bytes in binary
 * form and as a JSON number, with implicit casts to and from UInt64.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Messaging
{
	public class CUInt64Field : IField, IClearable
	{
		public CUInt64Field()
		{
		}

		/// <summary>
		/// Name and flag describe the field only; the binary form is positional and does not carry
		/// them.
		/// </summary>
		public CUInt64Field(string Name, bool Mandatory)
		{
			this.Name = Name;
			this.Mandatory = Mandatory;
		}

		public string Name { get; private set; }
		public bool Mandatory { get; private set; }

		public static implicit operator CUInt64Field(UInt64 value)
		{
			return new CUInt64Field() { Value = value };
		}

		public static implicit operator UInt64(CUInt64Field value)
		{
			return value.Value;
		}

		public override string ToString()
		{
			return Value.ToString();
		}

		public void Clear()
		{
			Value = 0;
		}

		public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
		{
			if (aBuffer.Length < iBufferPos + 8)
				return false;

			// Each shift moves the wanted byte to the bottom, and the byte cast keeps only those 8
			// bits, so 258 goes out as 00 00 00 00 00 00 01 02.
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> 56));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> 48));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> 40));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> 32));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> 24));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> 16));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> 8));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value & 0xFF));
			return true;
		}

		public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
		{
			// Every byte is widened to ulong before its shift because C# masks an int shift count
			// to its low five bits, so a byte shifted by 56 as an int would act as a shift by 24.
			Value = ((ulong)aBuffer[iBufferPos++] << 56) + ((ulong)aBuffer[iBufferPos++] << 48) + ((ulong)aBuffer[iBufferPos++] << 40) + ((ulong)aBuffer[iBufferPos++] << 32) + ((ulong)aBuffer[iBufferPos++] << 24) + ((ulong)aBuffer[iBufferPos++] << 16) + ((ulong)aBuffer[iBufferPos++] << 8) + aBuffer[iBufferPos++];
			return true;
		}

		public void JsonEncode(string MemberName, IEnumerable<Attribute> attributes, ref JsonWriter writer)
		{
			if (MemberName != null)
			{
				writer.WritePropertyName(MemberName);
			}
			writer.WriteValue(Value);
		}

		public bool JsonDecode(JToken jToken)
		{
			if (jToken as JValue != null)
			{
				// Newtonsoft.Json's explicit JValue-to-ulong conversion reads the number; a token
				// that is not a JValue returns false with Value unchanged.
				Value = (ulong)(jToken as JValue);
				return true;
			}
			else
			{
				return false;
			}
		}

		public UInt64 Value { get; set; }
	}
}
