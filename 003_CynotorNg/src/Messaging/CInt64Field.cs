/*
 * Wraps a signed 64-bit integer as a message field, written as 8 big-endian bytes in binary form
 * and as a JSON number. Name and Mandatory are set only through the second constructor; the
 * implicit cast from long leaves Name null and Mandatory false.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Messaging
{
	public class CInt64Field : IField, IClearable
	{
		public CInt64Field()
		{
		}

		/// <summary>
		/// Name and flag describe the field only; the binary form is positional and does not carry
		/// them.
		/// </summary>
		public CInt64Field(string Name, bool Mandatory)
		{
			this.Name = Name;
			this.Mandatory = Mandatory;
		}

		public string Name { get; private set; }
		public bool Mandatory { get; private set; }

		public static implicit operator CInt64Field(long value)
		{
			return new CInt64Field() { Value = value };
		}

		public static implicit operator long(CInt64Field value)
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

			// Arithmetic shifts keep the sign, and each byte cast keeps the low 8 bits, so -2 goes
			// out as FF FF FF FF FF FF FF FE.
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
			// The bytes are summed as ulong and cast to long in the default unchecked context, so
			// a top byte of 0x80 or more gives a negative value again; 00 00 00 00 00 00 01 00
			// decodes as 256.
			Value = (long)(((ulong)aBuffer[iBufferPos++] << 56) + ((ulong)aBuffer[iBufferPos++] << 48) + ((ulong)aBuffer[iBufferPos++] << 40) + ((ulong)aBuffer[iBufferPos++] << 32) + ((ulong)aBuffer[iBufferPos++] << 24) + ((ulong)aBuffer[iBufferPos++] << 16) + ((ulong)aBuffer[iBufferPos++] << 8) + aBuffer[iBufferPos++]);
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
				// Only a JValue is taken; any other token returns false and leaves Value
				// unchanged.
				Value = (jToken as JValue).ToObject<Int64>();
				return true;
			}
			else
			{
				return false;
			}
		}

		public Int64 Value { get; set; }
	}
}
