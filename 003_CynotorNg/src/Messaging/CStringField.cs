using System;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Messaging
{
	/// <summary>
	/// Text field. On the wire it is a 4-byte big-endian length that counts the UTF-8 bytes plus
	/// one trailing zero byte, followed by those bytes and the zero.
	/// </summary>
	public class CStringField : IField, IClearable
	{
		public CStringField()
		{
		}

		/// <summary>
		/// Name and flag describe the field only; the binary form is positional and does not carry
		/// them.
		/// </summary>
		public CStringField(string Name, bool Mandatory)
		{
			this.Name = Name;
			this.Mandatory = Mandatory;
		}

		public CStringField(string Name)
		{
			this.Name = Name;
		}

		/// <summary>
		/// MaxLength is the most characters the text is meant to have; it is not checked or cut.
		/// </summary>
		public CStringField(string Name, int MaxLength)
		{
			this.Name = Name;
			this.MaxLength = MaxLength;
		}

		/// <summary>
		/// What the third argument means is not known from the callers, so it is not kept.
		/// </summary>
		public CStringField(string Name, bool Mandatory, bool Extended)
			: this(Name, Mandatory)
		{
		}

		public int MaxLength { get; private set; }

		public string Name { get; private set; }
		public bool Mandatory { get; private set; }

		private UTF8Encoding _encoding = new UTF8Encoding();

		public static implicit operator CStringField(string value)
		{
			return new CStringField() { Value = value };
		}

		public static implicit operator string(CStringField value)
		{
			// A missing field reads as null, so "cond ? field : null" can be assigned to a string.
			return value?.Value;
		}

		public override string ToString()
		{
			return (Value != null ? Value : string.Empty);
		}

		public void Clear()
		{
			Value = string.Empty;
		}

		public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
		{
			if (Value == null)
				Value = string.Empty;

			Byte[] aBytes = _encoding.GetBytes(Value);

			// The total size is the prefix plus the text plus the terminator. For "ab" that is 4 +
			// 2 + 1 = 7 bytes.
			if (aBuffer.Length < iBufferPos + 4 + aBytes.Length + 1)
				return false;

			// The length written includes the terminator, so an empty string is sent as length 1
			// followed by a single zero byte.
			Buffer.SetByte(aBuffer, iBufferPos, (byte)((aBytes.Length + 1) >> 24));
			Buffer.SetByte(aBuffer, iBufferPos + 1, (byte)((aBytes.Length + 1) >> 16));
			Buffer.SetByte(aBuffer, iBufferPos + 2, (byte)((aBytes.Length + 1) >> 8));
			Buffer.SetByte(aBuffer, iBufferPos + 3, (byte)((aBytes.Length + 1)));
			iBufferPos += 4;
			Buffer.BlockCopy(aBytes, 0, aBuffer, iBufferPos, aBytes.Length);
			iBufferPos += aBytes.Length;
			Buffer.SetByte(aBuffer, iBufferPos, 0);
			iBufferPos += 1;

			return true;
		}

		public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
		{
			int iLength = (aBuffer[iBufferPos + 0] << 24) + (aBuffer[iBufferPos + 1] << 16) + (aBuffer[iBufferPos + 2] << 8) + aBuffer[iBufferPos + 3];
			iBufferPos += 4;

			// A length of zero cannot hold the terminator, so it is rejected as malformed.
			if (iLength == 0)
				return false;

			if (iLength > (aBuffer.Length - iBufferPos))
				return false;

			// The last counted byte must be the zero terminator. It is left out of the decoded
			// text.
			if (aBuffer[iBufferPos + iLength - 1] != 0)
				return false;

			Value = _encoding.GetString(aBuffer, iBufferPos, iLength - 1);
			iBufferPos += iLength;

			return true;
		}

		public void JsonEncode(string MemberName, IEnumerable<Attribute> attributes, ref JsonWriter writer)
		{
			if (Value == null)
				Value = string.Empty;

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
				Value = (jToken as JValue).ToObject<string>();
				return true;
			}
			else
			{
				return false;
			}
		}

		public String Value { get; set; }
	}
}
