using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Messaging
{
	/// <summary>
	/// A whole message carried as one member of an IE. On the wire it is a 4-byte big-endian
	/// length followed by the message's own encoding (its present IEs); in JSON it is the message's
	/// JSON object.
	/// </summary>
	public class CMessageField<T> : IField, IClearable, IToStringable where T : CMessage, new()
	{
		public CMessageField()
		{
			Value = new T();
		}

		/// <summary>
		/// Written in the IE's layout: a new line at the current indent, then the message as
		/// CMessage prints it. The message's own ToString is not used here, because it would reuse
		/// the shared builder that the enclosing message is being printed into.
		/// </summary>
		void IToStringable.ToString(ref StringBuilder sb)
		{
			if (Value == null)
				return;
			sb.Append("\r\n").Append(ToStringIndenter1.Indent);
			((IToStringable)Value).ToString(ref sb);
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			((IToStringable)this).ToString(ref sb);
			return sb.ToString();
		}

		public void Clear()
		{
			if (Value != null)
				Value.Clear();
		}

		public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
		{
			if (aBuffer.Length < iBufferPos + 4)
				return false;

			int iLengthPos = iBufferPos;
			iBufferPos += 4;
			// The message encoder grows the buffer itself when it runs out of room.
			if (Value != null)
				Value.Encode(ref aBuffer, ref iBufferPos);

			int iLength = iBufferPos - iLengthPos - 4;
			Buffer.SetByte(aBuffer, iLengthPos, (byte)(iLength >> 24));
			Buffer.SetByte(aBuffer, iLengthPos + 1, (byte)(iLength >> 16));
			Buffer.SetByte(aBuffer, iLengthPos + 2, (byte)(iLength >> 8));
			Buffer.SetByte(aBuffer, iLengthPos + 3, (byte)(iLength & 0xFF));
			return true;
		}

		public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
		{
			if (aBuffer.Length < iBufferPos + 4)
				return false;

			int iLength = (aBuffer[iBufferPos] << 24) + (aBuffer[iBufferPos + 1] << 16) + (aBuffer[iBufferPos + 2] << 8) + aBuffer[iBufferPos + 3];
			iBufferPos += 4;

			if (iLength < 0 || iLength > aBuffer.Length - iBufferPos)
				return false;

			if (Value == null)
				Value = new T();

			// An empty message has no IEs at all; any unread tail is skipped as CMessage does.
			if (iLength == 0)
				Value.Clear();
			else if (!Value.Decode(aBuffer, iBufferPos, iLength))
				return false;

			iBufferPos += iLength;
			return true;
		}

		public void JsonEncode(string MemberName, IEnumerable<Attribute> attributes, ref JsonWriter writer)
		{
			if (MemberName != null)
			{
				writer.WritePropertyName(MemberName);
			}
			if (Value != null)
				Value.JsonEncode(ref writer, true);
			else
				writer.WriteNull();
		}

		public bool JsonDecode(JToken jToken)
		{
			JObject jObject = jToken as JObject;
			if (jObject == null)
				return false;

			if (Value == null)
				Value = new T();
			return Value.JsonDecode(jObject);
		}

		public T Value { get; set; }
	}
}
