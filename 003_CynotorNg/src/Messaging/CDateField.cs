using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Messaging
{
	/// <summary>
	/// Date without time. On the wire it is a 2-byte big-endian year followed by one byte each for
	/// month and day, 4 bytes in all. In JSON it is "yyyy-MM-dd". A new or cleared field holds
	/// 0001-01-01.
	/// </summary>
	public class CDateField : IField, IClearable
	{
		public CDateField()
		{
			Clear();
		}

		public CDateField(string Name, bool Mandatory)
			: this()
		{
			this.Name = Name;
			this.Mandatory = Mandatory;
		}

		public override string ToString()
		{
			return string.Format("{0:0000}-{1:00}-{2:00}", Year, Month, Day);
		}

		public void Clear()
		{
			Year = 1;
			Month = 1;
			Day = 1;
		}

		public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
		{
			if (aBuffer.Length < iBufferPos + 4)
				return false;

			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Year >> 8));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(Year & 0xFF));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)Month);
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)Day);
			return true;
		}

		public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
		{
			if (aBuffer.Length < iBufferPos + 4)
				return false;

			Year = (aBuffer[iBufferPos++] << 8) + aBuffer[iBufferPos++];
			Month = aBuffer[iBufferPos++];
			Day = aBuffer[iBufferPos++];
			return true;
		}

		public void JsonEncode(string MemberName, IEnumerable<Attribute> attributes, ref JsonWriter writer)
		{
			if (MemberName != null)
			{
				writer.WritePropertyName(MemberName);
			}
			writer.WriteValue(ToString());
		}

		public bool JsonDecode(JToken jToken)
		{
			JValue jValue = jToken as JValue;
			if (jValue == null)
				return false;

			// The JSON reader may already have turned the text into a date.
			DateTime dtValue;
			if (jValue.Type == JTokenType.Date)
				dtValue = jValue.ToObject<DateTime>();
			else if (!DateTime.TryParse(jValue.ToObject<string>(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dtValue))
				return false;

			Year = dtValue.Year;
			Month = dtValue.Month;
			Day = dtValue.Day;
			return true;
		}

		public int Year { get; set; }
		public int Month { get; set; }
		public int Day { get; set; }

		public string Name { get; private set; }
		public bool Mandatory { get; private set; }
	}
}
