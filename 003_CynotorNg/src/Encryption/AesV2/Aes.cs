using System;

namespace Cynotor.Ng.Encryption.AesV2
{
    /// <summary>
    /// AES string encryption with no password parameter.
    /// </summary>
    public interface Aes
    {
        /// <summary>
        /// Encrypts a string
        /// </summary>
        /// <param name="sClearText">String to encrypt</param>
        /// <returns>Encrypted string</returns>
        string Encrypt(string sClearText);

        /// <summary>
        /// Decrypts a string
        /// </summary>
        /// <param name="sCipherText">String to decrypt</param>
        /// <returns>Decrypted string</returns>
        string Decrypt(string sCipherText);
    }
}
