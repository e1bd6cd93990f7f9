using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Messaging
{
	/// <summary>
	/// Enum field. On the wire it is the enum's number as 4 bytes big-endian, the same as
	/// CIntField. In JSON it is the number, or the member name when the member carries
	/// EnumValueAsStringAttribute; JsonDecode accepts both.
	/// </summary>
	public class CEnumField<T> : IField, IClearable where T : struct
	{
		// The value Clear goes back to: the default given to the named constructors, else default(T).
		private T _Default;

		public CEnumField()
		{
		}

		/// <summary>
		/// Name and flag describe the field only; the binary form is positional and does not carry
		/// them.
		/// </summary>
		public CEnumField(string Name, bool Mandatory)
		{
			this.Name = Name;
			this.Mandatory = Mandatory;
		}

		public CEnumField(string Name, T DefaultValue)
			: this(Name, DefaultValue, false)
		{
		}

		public CEnumField(string Name, T DefaultValue, bool Mandatory)
			: this(Name, Mandatory)
		{
			_Default = DefaultValue;
			Value = DefaultValue;
		}

		public CEnumField(string Name, string AlternativeName, T DefaultValue)
			: this(Name, DefaultValue, false)
		{
			this.AlternativeName = AlternativeName;
		}

		public static implicit operator CEnumField<T>(T value)
		{
			return new CEnumField<T>() { Value = value };
		}

		public static implicit operator T(CEnumField<T> value)
		{
			return value.Value;
		}

		public override string ToString()
		{
			return Value.ToString();
		}

		public void Clear()
		{
			Value = _Default;
		}

		public bool Encode(ref byte[] aBuffer, ref int iBufferPos)
		{
			if (aBuffer.Length < iBufferPos + 4)
				return false;

			// Through Int64, so enums based on uint keep their bit pattern.
			int iValue = (int)Convert.ToInt64(Value);
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(iValue >> 24));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(iValue >> 16));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(iValue >> 8));
			Buffer.SetByte(aBuffer, iBufferPos++, (byte)(iValue & 0xFF));
			return true;
		}

		public bool Decode(ref byte[] aBuffer, ref int iBufferPos)
		{
			if (aBuffer.Length < iBufferPos + 4)
				return false;

			// A number with no member name is kept as it is, as C# enums allow.
			int iValue = (aBuffer[iBufferPos++] << 24) + (aBuffer[iBufferPos++] << 16) + (aBuffer[iBufferPos++] << 8) + aBuffer[iBufferPos++];
			Value = (T)Enum.ToObject(typeof(T), iValue);
			return true;
		}

		public void JsonEncode(string MemberName, IEnumerable<Attribute> attributes, ref JsonWriter writer)
		{
			if (MemberName != null)
			{
				writer.WritePropertyName(MemberName);
			}
			if (attributes != null && attributes.OfType<EnumValueAsStringAttribute>().Any())
			{
				writer.WriteValue(Value.ToString());
			}
			else
			{
				writer.WriteValue(Convert.ToInt64(Value));
			}
		}

		public bool JsonDecode(JToken jToken)
		{
			JValue jValue = jToken as JValue;
			if (jValue == null)
				return false;

			if (jValue.Type == JTokenType.String)
			{
				T eValue;
				if (!Enum.TryParse<T>(jValue.ToObject<string>(), true, out eValue))
					return false;
				Value = eValue;
			}
			else
			{
				Value = (T)Enum.ToObject(typeof(T), jValue.ToObject<long>());
			}
			return true;
		}

		public T Value { get; set; }

		public string Name { get; private set; }
		public string AlternativeName { get; private set; }
		public bool Mandatory { get; private set; }
	}
}
