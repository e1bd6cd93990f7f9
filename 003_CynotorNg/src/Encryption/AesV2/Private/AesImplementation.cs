using System;

namespace Cynotor.Ng.Encryption.AesV2.Private
{
    /// <summary>
    /// AesV2 over Encryption's Rijndael code, with the framework's built-in key.
    /// </summary>
    internal sealed class AesImplementation : Aes
    {
        public static readonly AesImplementation Instance = new AesImplementation();

        public string Encrypt(string sClearText)
        {
            return Encryption.Instance.Encrypt(sClearText);
        }
        public string Decrypt(string sCipherText)
        {
            return Encryption.Instance.Decrypt(sCipherText);
        }
    }
}
