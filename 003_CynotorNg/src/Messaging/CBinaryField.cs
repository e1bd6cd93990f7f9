using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Messaging
{
	/// <summary>
	/// Byte block, for example an encoded message carried inside another one. On the wire it is a
	/// 4-byte big-endian length followed by that many bytes; in JSON it is a base64 string. Only
	/// the first BufferLength bytes of Value count.
	/// </summary>
	public class CBinaryField : IField, IClearable
	{
		private byte[] _Value;
		private int _BufferLength;

		public CBinaryField()
		{
		}

		/// <summary>
		/// The array is kept, not copied.
		/// </summary>
		public CBinaryField(byte[] Data)
		{
			Value = Data;
		}

		/// <summary>
		/// Copies the valid bytes of another field.
		/// </summary>
		public CBinaryField(CBinaryField Other)
		{
			if (Other != null)
				Set(Other.Value, Other.BufferLength);
		}

		public CBinaryField(string Name, bool Mandatory)
		{
			this.Name = Name;
			this.Mandatory = Mandatory;
		}

		public static implicit operator CBinaryField(byte[] value)
		{
			if (value == null)
				return null;
			return new CBinaryField(value);
		}

		/// <summary>
		/// Encodes the message and copies its bytes, so the message's own (often shared) encode
		/// buffer may be reused afterwards. No message gives no field.
		/// </summary>
		public static implicit operator CBinaryField(CMessage value)
		{
			if (value == null)
				return null;
			value.Encode();
			CBinaryField cField = new CBinaryField();
			cField.Set(value.EncodedBuffer, value.EncodedBufferSize);
			return cField;
		}

		/// <summary>
		/// Copies the first Length bytes of Data into a new array.
		/// </summary>
		public void Set(byte[] Data, int Length)
		{
			if (Data == null)
			{
				Clear();
				return;
			}
			Set(Data, 0, Length);
		}

		public override string ToString()
		{
			return string.Format("{0} bytes", BufferLength);
		}

		public void Clear()
		{
			_Value = null;
			_BufferLength = 0;
		}

		public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
		{
			int iLength = BufferLength;
			if (aBuffer.Length < iBufferPos + 4 + iLength)
				return false;

			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(iLength >> 24));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(iLength >> 16));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(iLength >> 8));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(iLength & 0xFF));
			if (iLength > 0)
				Buffer.BlockCopy(_Value, 0, aBuffer, iBufferPos, iLength);
			iBufferPos += iLength;
			return true;
		}

		public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
		{
			if (aBuffer.Length < iBufferPos + 4)
				return false;

			int iLength = (aBuffer[iBufferPos] << 24) + (aBuffer[iBufferPos + 1] << 16) + (aBuffer[iBufferPos + 2] << 8) + aBuffer[iBufferPos + 3];
			iBufferPos += 4;

			// A length with the top bit set reads as negative and is rejected, as is one running
			// past the buffer.
			if (iLength < 0 || iLength > aBuffer.Length - iBufferPos)
				return false;

			Set(aBuffer, iBufferPos, iLength);
			iBufferPos += iLength;
			return true;
		}

		private void Set(byte[] Data, int Offset, int Length)
		{
			byte[] aCopy = new byte[Length];
			Buffer.BlockCopy(Data, Offset, aCopy, 0, Length);
			_Value = aCopy;
			_BufferLength = Length;
		}

		public void JsonEncode(string MemberName, IEnumerable<Attribute> attributes, ref JsonWriter writer)
		{
			if (MemberName != null)
			{
				writer.WritePropertyName(MemberName);
			}
			writer.WriteValue(BufferLength > 0 ? Convert.ToBase64String(_Value, 0, BufferLength) : string.Empty);
		}

		public bool JsonDecode(JToken jToken)
		{
			JValue jValue = jToken as JValue;
			if (jValue == null)
				return false;

			try
			{
				Value = Convert.FromBase64String(jValue.ToObject<string>() ?? string.Empty);
			}
			catch (FormatException)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Setting Value makes the whole array valid.
		/// </summary>
		public byte[] Value
		{
			get
			{
				return _Value;
			}
			set
			{
				_Value = value;
				_BufferLength = value != null ? value.Length : 0;
			}
		}

		public int BufferLength
		{
			get
			{
				return _BufferLength;
			}
		}

		public string Name { get; private set; }
		public bool Mandatory { get; private set; }
	}
}
