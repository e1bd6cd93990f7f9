/*
 * Wraps one byte as a message field, written as a single raw byte in binary form and as a JSON
 * number, with implicit casts to and from byte.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Messaging
{
	public class CByteField : IField, IClearable
	{
		public static implicit operator CByteField(byte value)
		{
			return new CByteField() { Value = value };
		}

		public static implicit operator byte(CByteField value)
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
			if (aBuffer.Length < iBufferPos + 1)
				return false;

			// The position moves one past the written byte only after the room check, so a false
			// return leaves it unchanged.
			Buffer.SetByte(aBuffer, iBufferPos++, Value);
			return true;
		}

		public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
		{
			Value = aBuffer[iBufferPos++];
			return true;
		}

		public void JsonEncode(string MemberName, IEnumerable<Attribute> attributes, ref JsonWriter writer)
		{
			if (MemberName != null)
			{
				writer.WritePropertyName(MemberName);
			}
			// A null MemberName writes the bare value with no property name before it.
			writer.WriteValue(Value);
		}

		public bool JsonDecode(JToken jToken)
		{
			if (jToken as JValue != null)
			{
				Value = (jToken as JValue).ToObject<byte>();
				return true;
			}
			else
			{
				return false;
			}
		}
		public Byte Value { get; set; }
	}
}
