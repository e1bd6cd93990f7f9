/*
 * Wraps one bool as a message field: one byte in the binary form, a JSON boolean in JSON, and
 * implicit casts to and from bool. Encode and Decode take a buffer and a position by ref and move
 * the position past the byte they use.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Messaging
{
	public class CBoolField : IField, IClearable
	{
		public CBoolField()
		{
		}

		/// <summary>
		/// Name and flag describe the field only; the binary form is positional and does not carry
		/// them.
		/// </summary>
		public CBoolField(string Name, bool Mandatory)
		{
			this.Name = Name;
			this.Mandatory = Mandatory;
		}

		public string Name { get; private set; }
		public bool Mandatory { get; private set; }

		public static implicit operator CBoolField(bool value)
		{
			return new CBoolField() { Value = value };
		}

		public static implicit operator bool(CBoolField value)
		{
			return value.Value;
		}

		public override string ToString()
		{
			return Value.ToString();
		}

		public void Clear()
		{
			Value = false;
		}

		public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
		{
			if (aBuffer.Length < iBufferPos + 1)
				return false;

			// True goes out as 1 and false as 0, and the position moves only after the room check
			// has passed.
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Value == false ? 0 : 1));
			return true;
		}

		public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
		{
			// Any nonzero byte reads as true, so 1, 2 and 255 all decode as true.
			Value = aBuffer[iBufferPos++] == 0 ? false : true;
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
			// Only a JValue is taken; an object or array returns false and leaves Value as it was.
			if (jToken as JValue != null)
			{
				Value = (jToken as JValue).ToObject<bool>();
				return true;
			}
			else
			{
				return false;
			}
		}

		public bool Value { get; set; }
	}
}
