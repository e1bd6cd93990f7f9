using System;
using System.Security;

namespace Cynotor.Ng.Encryption.Aes
{
    /// <summary>
    /// AES string encryption, with a configured password or a given one. The same password has to
    /// be used on both sides.
    /// </summary>
    public interface Aes
    {
        /// <summary>
        /// Encrypts a string using a password stored in appsettings.config
        /// </summary>
        /// <param name="sClearText">String to encrypt</param>
        /// <returns>Encrypted string</returns>
        string Encrypt(string sClearText);

        /// <summary>
        /// Encrypts a string using a given password
        /// </summary>
        /// <param name="sClearText">String to encrypt</param>
        /// <param name="sEncryptionPassword">Password to encrypt with, this *has* to match the DLL calling this function</param>
        /// <returns>Encrypted string</returns>
        string Encrypt(string sClearText, System.Security.SecureString sEncryptionPassword);

        /// <summary>
        /// Decrypts a string using a password stored in appsettings.config
        /// </summary>
        /// <param name="sCipherText">String to decrypt</param>
        /// <returns>Decrypted string</returns>
        string Decrypt(string sCipherText);

        /// <summary>
        /// Decrypts a string using a given password
        /// </summary>
        /// <param name="sCipherText">String to decrypt</param>
        /// <param name="sDecryptPassword">Password to encrypt with, this *has* to match the DLL calling this function</param>
        /// <returns>Decrypted string</returns>
        string Decrypt(string sCipherText, System.Security.SecureString sDecryptPassword);
    }
}
