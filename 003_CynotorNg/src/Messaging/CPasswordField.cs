/*
 * Acts as a string field just like CStringField, except that ToString always returns five
 * asterisks instead of the text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cynotor.Ng.Messaging
{
	public class CPasswordField : CStringField
	{
		public static implicit operator CPasswordField(string value)
		{
			return new CPasswordField() { Value = value };
		}

		public static implicit operator string(CPasswordField value)
		{
			return value.Value;
		}

		public override string ToString()
		{
			return "*****";
		}
	}
}
