using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Messaging
{
	/// <summary>
	/// A list of fields of one type, used as a single member of an IE. On the wire it is a 4-byte
	/// big-endian count followed by each element's own encoding; in JSON it is an array of the
	/// elements' JSON values. Elements are encoded in list order, so index N on the sender is index
	/// N on the receiver.
	/// </summary>
	public class CFieldArray<T> : List<T>, IField, IClearable where T : IField, new()
	{
		public override string ToString()
		{
			// Elements are shown on one line, for example [1, 2, 3].
			return "[" + string.Join(", ", this) + "]";
		}

		public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
		{
			if (aBuffer.Length < iBufferPos + 4)
				return false;

			int n = Count;
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(n >> 24));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(n >> 16));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(n >> 8));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(n & 0xFF));

			foreach (T Item in this)
			{
				// A null element is written as a new (cleared) one, so the count stays true.
				IField Field = Item != null ? Item : new T();
				if (!Field.Encode(ref aBuffer, ref iBufferPos))
					return false;
			}
			return true;
		}

		/// <summary>
		/// The list is replaced by the decoded elements.
		/// </summary>
		public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
		{
			if (aBuffer.Length < iBufferPos + 4)
				return false;

			int n = (aBuffer[iBufferPos] << 24) + (aBuffer[iBufferPos + 1] << 16) + (aBuffer[iBufferPos + 2] << 8) + aBuffer[iBufferPos + 3];
			iBufferPos += 4;

			// Every element takes at least one byte, so a larger count is malformed.
			if (n < 0 || n > aBuffer.Length - iBufferPos)
				return false;

			Clear();
			for (int i = 0; i < n; i++)
			{
				T Item = new T();
				if (!Item.Decode(ref aBuffer, ref iBufferPos))
					return false;
				Add(Item);
			}
			return true;
		}

		/// <summary>
		/// The member's attributes are passed on to every element, so for example
		/// EnumValueAsString applies to each enum in the array.
		/// </summary>
		public void JsonEncode(string MemberName, IEnumerable<Attribute> attributes, ref JsonWriter writer)
		{
			if (MemberName != null)
			{
				writer.WritePropertyName(MemberName);
			}
			writer.WriteStartArray();
			foreach (T Item in this)
			{
				IField Field = Item != null ? Item : new T();
				Field.JsonEncode(null, attributes, ref writer);
			}
			writer.WriteEndArray();
		}

		public bool JsonDecode(JToken jToken)
		{
			JArray jArray = jToken as JArray;
			if (jArray == null)
				return false;

			Clear();
			foreach (JToken jItem in jArray)
			{
				T Item = new T();
				if (!Item.JsonDecode(jItem))
					return false;
				Add(Item);
			}
			return true;
		}
	}
}
