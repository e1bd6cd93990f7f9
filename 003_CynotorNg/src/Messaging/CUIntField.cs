/*
 * Wraps an unsigned 32-bit integer as a message field, written as 4 big-endian bytes and as a JSON
 * number, with implicit casts to and from uint.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Messaging
{
	public class CUIntField : IField, IClearable
	{
		public static implicit operator CUIntField(uint value)
		{
			return new CUIntField() { Value = value };
		}

		public static implicit operator uint(CUIntField value)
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
			if (aBuffer.Length < iBufferPos + 4)
				return false;

			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> 24));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> 16));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> 8));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value & 0xFF));
			return true;
		}

		public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
		{
			// The shifts run on int, so a top byte of 0x80 or more makes the sum negative; in the
			// default unchecked context the cast to UInt32 keeps the bits, so 80 00 00 01 decodes
			// as 2147483649.
			Value = (UInt32)((aBuffer[iBufferPos++] << 24) + (aBuffer[iBufferPos++] << 16) + (aBuffer[iBufferPos++] << 8) + aBuffer[iBufferPos++]);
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
				// A token that is not a JValue returns false and leaves Value unchanged.
				Value = (jToken as JValue).ToObject<uint>();
				return true;
			}
			else
			{
				return false;
			}
		}
		public UInt32 Value { get; set; }
	}
}
