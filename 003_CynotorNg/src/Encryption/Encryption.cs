/*
 * Encrypts and decrypts strings with 256-bit-block Rijndael in CBC mode, emitting ciphertext as an
 * uppercase hex string, and also exposes shared MD5 and AES helper instances. The public Encrypt
 * and Decrypt overloads take a key from a SecureString, either the caller's or a built-in one that
 * createAesKey fills once. They copy it out to an unmanaged BSTR just long enough to call
 * EncryptAES or DecryptAES, then zero and free it. Those methods derive a 32-byte key, use the
 * fixed _AESbyteChain as IV, and wrap any failure in CryptoException.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Cynotor.Ng.Encryption
{
    /// <summary>
    /// Thrown by EncryptAES and DecryptAES, carrying the original failure as the inner exception.
    /// </summary>
    public class CryptoException : ApplicationException
    {
        public CryptoException(string message)
            : base(message)
        { }

        public CryptoException(string message, Exception ex)
            : base(message, ex)
        { }
    }

    public class Encryption
    {
        /// <summary>
        /// Returns the shared Instance of the Md5 implementation, so every caller gets the same
        /// object.
        /// </summary>
        public Md5.Md5 md5
        {
            get
            {
                return Cynotor.Ng.Encryption.Md5.Private.Md5Implementation.Instance;
            }
        }

        /// <summary>
        /// Returns the shared Instance of the Aes implementation.
        /// </summary>
        public Aes.Aes aes
        {
            get
            {
                return Cynotor.Ng.Encryption.Aes.Private.AesImplementation.Instance;
            }
        }

        /// <summary>
        /// Returns the shared Instance of the AesV2 implementation.
        /// </summary>
        public AesV2.Aes aesV2
        {
            get
            {
                return Cynotor.Ng.Encryption.AesV2.Private.AesImplementation.Instance;
            }
        }

        #region CryptEncryption Implementation
        [Obsolete("Use cynotor.ng.encryption.aes.xxx instead of cynotor.ng.encryption.xxx", false)]
        public string Encrypt(string sClearText)
        {
            // Fills and seals _ssAESKey on first use; later calls find it read-only and skip the
            // work.
            createAesKey();
            // The BSTR holds the key in clear unmanaged memory, so the finally block must zero and
            // free it even if encryption throws.
            IntPtr pAesKeyUnprotected = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(_ssAESKey);
            try
        	{
                // PtrToStringUni copies the key into a managed string, which lives on after the
                // BSTR is freed.
                return EncryptAES(sClearText, System.Runtime.InteropServices.Marshal.PtrToStringUni(pAesKeyUnprotected));
    		}
            finally
            {
                if (IntPtr.Zero != pAesKeyUnprotected)
                {
                    System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(pAesKeyUnprotected);
                }
            }
        }

        [Obsolete("Use cynotor.ng.encryption.aes.xxx instead of cynotor.ng.encryption.xxx", false)]
        public string Encrypt(string sClearText, System.Security.SecureString sEncryptionPassword)
        {
            // Same BSTR pattern as the parameterless overload, but the key comes from the caller's
            // SecureString.
            IntPtr aesKeyUnprotected = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(sEncryptionPassword);
            try
            {
                return EncryptAES(sClearText, System.Runtime.InteropServices.Marshal.PtrToStringUni(aesKeyUnprotected));
            }
            finally
            {
                if (IntPtr.Zero != aesKeyUnprotected)
                {
                    System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(aesKeyUnprotected);
                }
            }
        }

        [Obsolete("Use cynotor.ng.encryption.aes.xxx instead of cynotor.ng.encryption.xxx", false)]
        public string Decrypt(string sCipherText)
        {
            createAesKey();
            IntPtr aesKeyUnprotected = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(_ssAESKey);
            try
            {
                // Encryption appends a '\0' terminator before encrypting, so trailing zero
                // characters are trimmed off the decrypted text.
                return DecryptAES(sCipherText, System.Runtime.InteropServices.Marshal.PtrToStringUni(aesKeyUnprotected)).TrimEnd('\x00');
            }
            finally
            {
                if (IntPtr.Zero != aesKeyUnprotected)
                {
                    System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(aesKeyUnprotected);
                }
            }
        }

        [Obsolete("Use cynotor.ng.encryption.aes.xxx instead of cynotor.ng.encryption.xxx", false)]
        public string Decrypt(string sCipherText, System.Security.SecureString sDecryptPassword)
        {
            IntPtr aesKeyUnprotected = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(sDecryptPassword);
            try
            {
                return DecryptAES(sCipherText, System.Runtime.InteropServices.Marshal.PtrToStringUni(aesKeyUnprotected)).TrimEnd('\x00');
            }
            finally
            {
                if (IntPtr.Zero != aesKeyUnprotected)
                {
                    System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(aesKeyUnprotected);
                }
            }
        }

        [Obsolete("Use cynotor.ng.encryption.aes.xxx instead of cynotor.ng.encryption.xxx", false)]
        internal string EncryptAES(string sClearText, string sPassword)
        {
            try
            {
                // The appended '\0' gives the plaintext a terminator. With the default PKCS7
                // padding, "abc" becomes 4 bytes, padded to one 32-byte block and returned as 64
                // hex characters.
                byte[] inputBytes = Encoding.UTF8.GetBytes(sClearText + "\x00");

                // The key must be truncated
                string keyTruncated = sPassword.PadRight(32, '\x00');

                // Convert the key to a byte stream
                byte[] keyBytes = Encoding.ASCII.GetBytes(keyTruncated.ToCharArray(), 0, 32);

                // Encrypt the data
                byte[] cipheredData = aesEncrypt(inputBytes, keyBytes, _AESbyteChain);

                // Return the cypher
                return BitConverter.ToString(cipheredData).Replace("-", "");
            }
            catch (Exception ex)
            {
                throw new CryptoException("Unable to AES encrypt the given text", ex);
            }
        }

        [Obsolete("Use cynotor.ng.encryption.aes.xxx instead of cynotor.ng.encryption.xxx", false)]
        internal string DecryptAES(string sCipherText, string sPassword)
        {
            try
            {
                // An odd-length string throws ArgumentException here, and a non-hex pair throws
                // FormatException; the catch below wraps both.
                byte[] encrypted = hexStringToByteArray(sCipherText);
                // The key must be truncated
                string keyTruncated = sPassword.PadRight(32, '\x00');

                // Convert the key to a byte stream
                byte[] keyBytes = System.Text.Encoding.ASCII.GetBytes(keyTruncated);
                // Key and IV must match what EncryptAES used, or FlushFinalBlock fails on bad
                // padding.
                byte[] res = aesDecrypt(encrypted, keyBytes, _AESbyteChain);
                return System.Text.Encoding.UTF8.GetString(res);
            }
            catch (Exception ex)
            {
                throw new CryptoException("Unable to AES decrypt the given ciphertext", ex);
            }
        }

        private bool createAesKey()
        {
            // Double-checked locking: the unlocked test skips the lock once the key is sealed, and
            // the locked retest stops two threads from both appending characters.
            if (_ssAESKey.IsReadOnly() == false)
            {
                lock (_ssAESKey)
                {
                    if (_ssAESKey.IsReadOnly() == false)
                    {
                        foreach (char keyChar in "AES_KEY_PLACEHOLDER")
                        {
                            _ssAESKey.AppendChar(keyChar);
                        }
                        // Sealing the key makes both IsReadOnly tests true, so the characters are
                        // appended only once per instance.
                        _ssAESKey.MakeReadOnly();
                    }
                }
            }
            // Always returns true; callers ignore the result.
            return true;
        }

        private byte[] aesEncrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            // encrypt bytes
            Rijndael alg = Rijndael.Create();
            // A 256-bit block requires a 32-byte IV, which _AESbyteChain supplies.
            alg.BlockSize = 256;
            alg.Mode = CipherMode.CBC;
            alg.Key = Key;
            alg.IV = IV;
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms,
                   alg.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(clearData, 0, clearData.Length);
                    // FlushFinalBlock writes the padded last block before the stream is disposed,
                    // so ms holds the complete ciphertext.
                    cs.FlushFinalBlock();
                }
                return ms.ToArray();
            }
        }

        private byte[] aesDecrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            // decrypt bytes
            Rijndael alg = Rijndael.Create();
            alg.BlockSize = 256;
            alg.Mode = CipherMode.CBC;
            alg.Key = Key;
            alg.IV = IV;
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(cipherData, 0, cipherData.Length);
                    // On decryption, FlushFinalBlock checks and strips the padding and throws
                    // CryptographicException if it is malformed.
                    cs.FlushFinalBlock();
                }
                return ms.ToArray();
            }
        }

        private byte[] hexStringToByteArray(string sHexString)
        {
            if (sHexString.Length % 2 != 0)
            {
                throw new ArgumentException();
            }

            // Each byte comes from two hex digits, either case: "0AFF" becomes { 0x0A, 0xFF }.
            byte[] returnBytes = new byte[sHexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                returnBytes[i] = Convert.ToByte(sHexString.Substring(i * 2, 2), 16);
            }
            return returnBytes;
        }

        // AES Variables
        private System.Security.SecureString _ssAESKey = new System.Security.SecureString();
        /// <summary>
        /// Fixed IV shared by every encryption and decryption in this class.
        /// </summary>
        private byte[] _AESbyteChain = UTF8Encoding.UTF8.GetBytes("AbCdEfGhIjKlMnOpQrStUvWxYz123456");

        // Create a singleton instance which can be used to call this class functions
        public static Encryption Instance = new Encryption();
        #endregion
    }
}
