/*
 * Holds a decimal as a 64-bit integer factor and a 32-bit scale, the value being the factor
 * divided by ten to the power of the scale. Setting Value always stores scale 6, which rounds to
 * six places. Encode writes factor and scale as 12 big-endian bytes, and Decode fills both back
 * without rounding. JSON carries the decimal itself through the Value property.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Messaging
{
	public class CDecimalField : IField, IClearable
	{
		public CDecimalField()
		{
		}

		/// <summary>
		/// Name and flag describe the field only; the binary form is positional and does not carry
		/// them.
		/// </summary>
		public CDecimalField(string Name, bool Mandatory)
		{
			this.Name = Name;
			this.Mandatory = Mandatory;
		}

		public string Name { get; private set; }
		public bool Mandatory { get; private set; }

		/// <summary>
		/// Together with _uiScale this is the only stored state; Value is computed from the two on
		/// each read.
		/// </summary>
		private long _i64Factor = 0;
		private UInt32 _uiScale = 0;

		public static implicit operator CDecimalField(double value)
		{
			return new CDecimalField() { Value = System.Convert.ToDecimal(value) };
		}
		public static implicit operator CDecimalField(decimal value)
		{
			return new CDecimalField() { Value = value };
		}

		public static implicit operator decimal(CDecimalField value)
		{
			return value.Value;
		}

		public override string ToString()
		{
			return Value.ToString();
		}

		public void Clear()
		{
			Value = 0.0M;
		}

		public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
		{
			if (aBuffer.Length < iBufferPos + 12)
				return false;

			// Eight factor bytes go out most significant first, then four scale bytes, 12 bytes in
			// all.
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_i64Factor >> 56));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_i64Factor >> 48));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_i64Factor >> 40));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_i64Factor >> 32));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_i64Factor >> 24));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_i64Factor >> 16));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_i64Factor >> 8));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_i64Factor & 0xFF));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_uiScale >> 24));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_uiScale >> 16));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_uiScale >> 8));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(_uiScale & 0xFF));
			return true;
		}

		public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
		{
			// Each byte is widened to ulong and shifted into place, then the sum is cast to long,
			// so a top bit of 1 gives a negative factor.
			_i64Factor = (long)(((ulong)aBuffer[iBufferPos++] << 56) + ((ulong)aBuffer[iBufferPos++] << 48) + ((ulong)aBuffer[iBufferPos++] << 40) + ((ulong)aBuffer[iBufferPos++] << 32) + ((ulong)aBuffer[iBufferPos++] << 24) + ((ulong)aBuffer[iBufferPos++] << 16) + ((ulong)aBuffer[iBufferPos++] << 8) + aBuffer[iBufferPos++]);
			_uiScale = (UInt32)((aBuffer[iBufferPos++] << 24) + (aBuffer[iBufferPos++] << 16) + (aBuffer[iBufferPos++] << 8) + aBuffer[iBufferPos++]);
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
				Value = (jToken as JValue).ToObject<decimal>();
				return true;
			}
			else
			{
				return false;
			}
		}

		public decimal Value
		{
			get
			{
				// The loop builds ten to the power of the scale in a double; for scale 6, factor
				// 1500000 gives 1500000 / 1000000 = 1.5.
				double dFactor = 1;
				for (int i = 0; i < _uiScale; i++)
				{
					dFactor *= 10;
				}
				return System.Convert.ToDecimal(_i64Factor / dFactor);
			}
			set
			{
				double dTemp = System.Convert.ToDouble(value);
				// Half a unit is added for positive values and subtracted otherwise, and the cast
				// to long then cuts toward zero: 1.5 gives 1500000.5 and factor 1500000. Zero
				// takes the else branch, and -0.5 truncates to 0.
				_uiScale = 6;
				if (value > 0)
					_i64Factor = (long)((dTemp * 1000000) + 0.5);
				else
					_i64Factor = (long)((dTemp * 1000000) - 0.5);
			}
		}
	}
}
