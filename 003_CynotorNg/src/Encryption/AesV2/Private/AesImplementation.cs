using System;
using System.Configuration;

namespace Cynotor.Ng.Encryption.AesV2.Private
{
    /// <summary>
    /// AesV2 over Encryption's Rijndael code. The password is the appSetting "AesV2Key" when the
    /// application configures one, otherwise the framework's built-in key.
    /// </summary>
    internal sealed class AesImplementation : Aes
    {
        public static readonly AesImplementation Instance = new AesImplementation();

        public string Encrypt(string sClearText)
        {
            string key = ConfigurationManager.AppSettings["AesV2Key"];
            if (key == null)
                return Encryption.Instance.Encrypt(sClearText);
            return Encryption.Instance.EncryptAES(sClearText, key);
        }
        public string Decrypt(string sCipherText)
        {
            string key = ConfigurationManager.AppSettings["AesV2Key"];
            if (key == null)
                return Encryption.Instance.Decrypt(sCipherText);
            return Encryption.Instance.DecryptAES(sCipherText, key).TrimEnd('\x00');
        }
    }
}
