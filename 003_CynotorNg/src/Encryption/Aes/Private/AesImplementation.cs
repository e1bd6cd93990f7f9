/*
 * Forwards every Aes call unchanged to the shared Encryption.Instance and returns its string,
 * holding no state of its own; callers reach it through the single Instance field.
 */
using System;
using System.Security;

namespace Cynotor.Ng.Encryption.Aes.Private
{
    /// <summary>
    /// The Aes interface over Encryption's Rijndael code (256-bit block, CBC, fixed IV).
    /// </summary>
    internal sealed class AesImplementation : Aes
    {
        public static readonly AesImplementation Instance = new AesImplementation();

        public string Encrypt(string sClearText)
        {
            return Encryption.Instance.Encrypt(sClearText);
        }
        /// <summary>
        /// The password forms pass the caller's SecureString straight on; the one-argument forms
        /// leave the key to Encryption.
        /// </summary>
        public string Encrypt(string sClearText, SecureString sEncryptionPassword)
        {
            return Encryption.Instance.Encrypt(sClearText, sEncryptionPassword);
        }
        public string Decrypt(string sCipherText)
        {
            return Encryption.Instance.Decrypt(sCipherText);
        }
        public string Decrypt(string sCipherText, SecureString sDecryptPassword)
        {
            return Encryption.Instance.Decrypt(sCipherText, sDecryptPassword);
        }
    }
}
