/*
 * Wraps a 32-bit int as a message field, written as 4 big-endian bytes and as a JSON number, with
 * implicit casts from int and short and to int.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Messaging
{
	public class CIntField : IField, IClearable
	{
		public CIntField()
		{
		}

		/// <summary>
		/// Name and flag describe the field only; the binary form is positional and does not carry
		/// them.
		/// </summary>
		public CIntField(string Name, bool Mandatory)
		{
			this.Name = Name;
			this.Mandatory = Mandatory;
		}

		/// <summary>
		/// MaxLength is the most digits the value is meant to have; it is not checked.
		/// </summary>
		public CIntField(string Name, int MaxLength)
		{
			this.Name = Name;
			// Mandatory is not set here and stays false.
			this.MaxLength = MaxLength;
		}

		public int MaxLength { get; private set; }

		public string Name { get; private set; }
		public bool Mandatory { get; private set; }

		public static implicit operator CIntField(int value)
		{
			return new CIntField() { Value = value };
		}

		public static implicit operator CIntField(short value)
		{
			return new CIntField() { Value = value };
		}

		public static implicit operator int(CIntField value)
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

		/// <summary>
		/// Encode and Decode are implemented explicitly for IField, so they can be called only
		/// through an IField reference, not on a CIntField variable.
		/// </summary>
		bool IField.Encode(ref byte[] aBuffer, ref int iBufferPos)
		{
			if (aBuffer.Length < iBufferPos + 4)
				return false;

			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> 24));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> 16));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value >> 8));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value & 0xFF));
			return true;
		}

		bool IField.Decode(ref byte[] aBuffer, ref int iBufferPos)
		{
			// Each byte is shifted as an int, so a top byte of 0x80 or more lands in the sign bit:
			// FF FF FF FE decodes as -2 and 00 00 01 00 as 256.
			Value = (aBuffer[iBufferPos++] << 24) + (aBuffer[iBufferPos++] << 16) + (aBuffer[iBufferPos++] << 8) + aBuffer[iBufferPos++];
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
				// ToObject<int> converts the JSON value; a token that is not a JValue returns
				// false with Value unchanged.
				Value = (jToken as JValue).ToObject<int>();
				return true;
			}
			else
			{
				return false;
			}
		}

		public int Value { get; set; }
	}
}
