/*
 * Stores the string only in encrypted form: assigning Value encrypts it with aesV2.Encrypt into
 * the base field, reading Value decrypts it again, and EncryptedString exposes the stored
 * ciphertext unchanged.
 */
namespace Cynotor.Ng.Messaging
{
	public class CEncryptedStringField : CStringField
	{
		public CEncryptedStringField()
		{
		}

		public CEncryptedStringField(string Name, bool Mandatory)
			: base(Name, Mandatory)
		{
		}

		//******************************************************************* 2014-02-13 *

		public string Value
		{
			get
			{
				// An unset or empty stored value reads back as empty without calling Decrypt,
				// while assigning null or empty still stores the encryption of an empty string.
				return string.IsNullOrEmpty(base.Value) ? string.Empty : cynotor.ng.encryption.aesV2.Decrypt(base.Value);
			}

			set
			{
				base.Value = cynotor.ng.encryption.aesV2.Encrypt(value ?? string.Empty);
			}
		}

		//******************************************************************* 2014-02-12 *

		public string EncryptedString
		{
			get
			{
				return base.Value;
			}
		}

		//******************************************************************* 2014-02-12 *

		public static implicit operator CEncryptedStringField(string value)
		{
			return new CEncryptedStringField { Value = value };
		}

		//******************************************************************* 2014-02-12 *

		public static implicit operator string(CEncryptedStringField value)
		{
			return value.Value;
		}

	}
}
