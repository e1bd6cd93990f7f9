/*
 * Static helpers for base64 and hex conversion, MD5/SHA-1/SHA-256 hashing, RSA signing and
 * verification with an X509 certificate, and Rijndael encryption to and from hex text. Most
 * helpers rethrow failures as CryptoException and keep the original error as the inner exception.
 * The Q methods first make sure the shared key is built by createAesKey, which the constructor
 * also runs. They copy that key out of its SecureString into an unmanaged BSTR only for the length
 * of the call, then pass it to EncryptAES or DecryptAES. Those two derive a 32-byte key and use
 * the fixed 32-byte chain as the IV, with 256-bit blocks in CBC mode.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Text;

namespace CSBase
{
    /// <summary>
    /// Summary description for Crypto
    /// </summary>
    public class Crypto
    {
        /// <summary>
        /// All members are static, so the constructor's only effect is to build the shared key
        /// early; instances hold no state of their own.
        /// </summary>
        public Crypto()
        {
            createAesKey();
        }

        #region Friendly Conversion Methods

        /// <summary>
        /// The text is UTF-8 encoded first, so a character such as 'é' contributes two bytes to the
        /// base64 output.
        /// </summary>
        public static string ToBase64(string sClearText)
        {
            return ToBase64(Encoding.UTF8.GetBytes(sClearText));
        }

        /// <summary>
        /// A null buffer makes Convert throw, and that error surfaces here as the inner exception
        /// of a CryptoException.
        /// </summary>
        public static string ToBase64(byte[] inputBuffer)
        {
            try
            {
                return Convert.ToBase64String(inputBuffer);
            }
            catch (Exception ex)
            {
                throw new CryptoException("Unable to convert to base64 string", ex);
            }
        }

        /// <summary>
        /// BitConverter yields "0A-FF"; dropping the dashes leaves "0AFF", which is uppercase with
        /// two characters per byte, the layout hexStringToByteArray parses back.
        /// </summary>
        public static string ToHexString(byte[] inputBuffer)
        {
            try
            {
                return BitConverter.ToString(inputBuffer).Replace("-", "");
            }
            catch (Exception ex)
            {
                throw new CryptoException("Unable to convert to hex string", ex);
            }
        }
        
        public static byte[] FromBase64(string sBase64Text)
        {
            try
            {
                return Convert.FromBase64String(sBase64Text);
            }
            catch (Exception ex)
            {
                throw new CryptoException("Unable to convert from base64 string", ex);
            }
        }

        #endregion

        #region Hash Methods

        /// <summary>
        /// Returns the raw 16-byte digest of the UTF-8 text; pass it to ToHexString or ToBase64 for
        /// a printable form.
        /// </summary>
        public static byte[] ToMD5(string sData)
        {
            return hashData(sData, MD5.Create());
        }
        
   
        /// <summary>
        /// Hashes the file's bytes as stored, not decoded text; the StreamReader only supplies its
        /// underlying stream, which the inner using disposes. Unlike the other hash methods, errors
        /// such as a missing file propagate unwrapped.
        /// </summary>
        public static byte[] FileToMD5(string sFileName)
        {
          
            using (MD5 md = MD5.Create())
            {
                byte[] hash;
                using (System.IO.Stream fs = new StreamReader(sFileName).BaseStream)
                {
                    hash = md.ComputeHash(fs);
                }

                return hash;
            }
        }


        /// <summary>
        /// Returns the 20-byte digest of the UTF-8 text.
        /// </summary>
        public static byte[] ToSha1(string sData)
        {
            return hashData(sData, new SHA1Managed());
        }
        
        /// <summary>
        /// Returns the 32-byte digest of the UTF-8 text.
        /// </summary>
        public static byte[] ToSha256(string sData)
        {
            return hashData(sData, new SHA256Managed());
        }
        
        /// <summary>
        /// Takes ownership of the algorithm and disposes it, so every caller passes a fresh
        /// instance. A null sData fails inside the try and becomes a CryptoException.
        /// </summary>
        private static byte[] hashData(string sData, HashAlgorithm hash)
        {
            try
            {
                using (hash)
                {
                    byte[] inputBuffer = Encoding.UTF8.GetBytes(sData);
                    return hash.ComputeHash(inputBuffer);
                }
            }
            catch (Exception ex)
            {
                throw new CryptoException("Unable to hash the data", ex);
            }
        }

        #endregion

        #region Public Key Encryption Methods

        /// <summary>
        /// Hashes the text with SHA-1 and signs the digest; VerifyRsaSha1_Signature repeats the
        /// same hash, so both sides must receive identical text.
        /// </summary>
        public static byte[] GetRsaSha1_Signature(X509Certificate2 cert, string sData)
        {
            byte[] hashedData = ToSha1(sData);
            return getRsaSha1_Signature(cert, hashedData, "SHA1");
        }
        
        private static byte[] getRsaSha1_Signature(X509Certificate2 cert, byte[] hashedData, string sHashName)
        {
            try
            {
                // This is thrown inside the try, so callers receive it as the inner exception of
                // the generic signing CryptoException.
                if (!cert.HasPrivateKey)
                {
                    throw new CryptoException("Certificate does not contain a private key!");
                }
                // If the private key is not an RSACryptoServiceProvider, the cast yields null and
                // the resulting NullReferenceException is wrapped the same way. MapNameToOID turns
                // the hash name into the OID that SignHash needs.
                return (cert.PrivateKey as RSACryptoServiceProvider).SignHash(hashedData, CryptoConfig.MapNameToOID(sHashName));
            }
            catch (Exception ex)
            {
                throw new CryptoException("Unable to create the signature for this data", ex);
            }
        }


        /// <summary>
        /// Returns false when the signature doesn't match; CryptoException is thrown only when
        /// verification cannot be carried out.
        /// </summary>
        public static bool VerifyRsaSha1_Signature(X509Certificate2 cert, string sData, byte[] signedData)
        {
            byte[] hashedData = ToSha1(sData);
            return verifyRsa_Signature(cert, hashedData, signedData, "SHA1");
        }

        private static bool verifyRsa_Signature(X509Certificate2 cert, byte[] hashedData, byte[] signedData, string sHashName)
        {
            try
            {
                // Needs only the public key; a key of another type gives a null cast and a wrapped
                // exception, as in signing.
                return (cert.PublicKey.Key as RSACryptoServiceProvider).VerifyHash(
                        hashedData,
                        CryptoConfig.MapNameToOID(sHashName),
                        signedData);
            }
            catch (Exception ex)
            {
                throw new CryptoException("Unable to verify buffer", ex);
            }
        }
        
        /// <summary>
        /// Returns the certificate's SHA-1 thumbprint as hex; errors here are not wrapped in
        /// CryptoException.
        /// </summary>
        public static string GetCertificateHashString(X509Certificate2 cert)
        {
            return cert.GetCertHashString();
        }

        #endregion

        #region Quick Secret Key Methods

        /// <summary>
        /// Shared key, appended once by createAesKey and then made read-only; that read-only state
        /// is the flag marking it as built.
        /// </summary>
        private static System.Security.SecureString _ssAESKey = new System.Security.SecureString();
        /// <summary>
        /// Serves as the IV for every encryption and decryption; its 32 bytes must match the
        /// 256-bit block size set in aesEncrypt and aesDecrypt.
        /// </summary>
        private static Byte[] _AESbytChain = System.Text.Encoding.UTF8.GetBytes("AbCdEfGhIjKlMnOpQrStUvWxYz123456");

        public static string QEncryptAES(string sClearText)
        {
            createAesKey();

            // The BSTR is an unmanaged copy of the key; the finally block zeroes and frees it
            // whether or not encryption throws.
            IntPtr valuePtr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(_ssAESKey);
            try
            {
                return EncryptAES(sClearText, System.Runtime.InteropServices.Marshal.PtrToStringUni(valuePtr));
            }
            finally
            {
                 // All other references before the call, or the exception to be definitively handled
                if (IntPtr.Zero != valuePtr)
                    System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(valuePtr);
            }
        }

        public static string QDecryptAES(string sCipherText)
        {
            createAesKey();
            
            IntPtr valuePtr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(_ssAESKey);
            try
            {
                // TrimEnd removes the NUL terminator that EncryptAES appended, so "abc\0" comes
                // back as "abc".
                return DecryptAES(sCipherText, System.Runtime.InteropServices.Marshal.PtrToStringUni(valuePtr)).TrimEnd('\0');
            }
            finally
            {
                // All other references before the call, or the exception to be definitively handled
                if (IntPtr.Zero != valuePtr)
                    System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(valuePtr);
            }
        }

        #endregion

        #region AES Methods

        public static string EncryptAES(string sClearText, string sPassword)
        {
            try
            {
                // ASCII encoding turns any non-ASCII character into '?'. With default PKCS7
                // padding, "abc" plus its NUL (4 bytes) encrypts to one 32-byte block.
                byte[] bytClear = Encoding.ASCII.GetBytes(sClearText + '\0');
                // Pads or truncates the password to exactly 32 characters: "abc" gains 29 NULs,
                // while a 40-character password keeps its first 32, giving a 256-bit key.
                string k = sPassword.PadRight(32, '\0');
                byte[] bytKey = Encoding.ASCII.GetBytes(k.ToCharArray(), 0, 32);
                // The output is uppercase hex, 64 characters per 32-byte block.
                return BitConverter.ToString(aesEncrypt(bytClear, bytKey, _AESbytChain)).Replace("-", "");
            }
            catch (Exception ex)
            {
                throw new CryptoException("Unable to AES encrypt the given text", ex);
            }
        }

        public static string DecryptAES(string sCipherText, string sPassword)
        {
            try
            {
                // Expects hex as EncryptAES produces it. An odd length throws ArgumentException
                // and non-hex characters throw FormatException; both are rewrapped.
                byte[] bytCipher = hexStringToByteArray(sCipherText);
                string k = sPassword.PadRight(32, '\0');
                byte[] bytKey = Encoding.ASCII.GetBytes(k.ToCharArray(), 0, 32);
                byte[] bytClear = aesDecrypt(bytCipher, bytKey, _AESbytChain);
                // The text still ends with the NUL terminator; only QDecryptAES strips it.
                return Encoding.ASCII.GetString(bytClear);
            }
            catch (Exception ex)
            {
                throw new CryptoException("Unable to AES decrypt the given ciphertext", ex);
            }
        }

        private static byte[] aesEncrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            Rijndael alg = Rijndael.Create();
            // A 256-bit block needs a 32-byte IV; aesDecrypt must use the same block size, mode,
            // key and IV to reverse this.
            alg.BlockSize = 256;
            alg.Mode = CipherMode.CBC;
            alg.Key = Key;
            alg.IV = IV;
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(clearData, 0, clearData.Length);
                    // Closing flushes the final padded block into ms; calling ToArray before this
                    // would miss it.
                    cs.Close();
                }
                return ms.ToArray();
            }
        }
        
        /// <summary>
        /// Writes ciphertext through a decryptor and collects the plaintext in ms. A wrong key or
        /// damaged data typically shows up as a padding error when the stream closes.
        /// </summary>
        private static byte[] aesDecrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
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
                    cs.Close();
                }
                return ms.ToArray();
            }
        }
        
        private static Byte[] hexStringToByteArray(string sHexString)
        {
            if (sHexString.Length % 2 != 0)
            {
                throw new ArgumentException();
            }
                
            Byte[] bytArray = new Byte[sHexString.Length / 2];
            
            for (int i = 0; i < bytArray.Length; i++)
            {
                // Each pair of characters is parsed in base 16, case-insensitively: "0AFF" gives
                // {0x0A, 0xFF}.
                bytArray[i] = Convert.ToByte(sHexString.Substring(i * 2, 2), 16);
            }
            return bytArray;
        }
        
        /// <summary>
        /// Uses double-checked locking. The outer IsReadOnly test skips the lock once the key is
        /// built, and the inner test stops a thread that waited on the lock from appending the
        /// characters again. Always returns true.
        /// </summary>
        private static bool createAesKey(){

            // Read the key only once
            if (!_ssAESKey.IsReadOnly()) 
            {
                // Multi thread protection
                lock (_ssAESKey)
                {
                    // Second chance :)
                    if (!_ssAESKey.IsReadOnly())
                    {
                        _ssAESKey.AppendChar('P');
                        _ssAESKey.AppendChar('L');
                        _ssAESKey.AppendChar('A');
                        _ssAESKey.AppendChar('C');
                        _ssAESKey.AppendChar('E');
                        _ssAESKey.AppendChar('H');
                        _ssAESKey.AppendChar('O');
                        _ssAESKey.AppendChar('L');
                        _ssAESKey.AppendChar('D');
                        _ssAESKey.AppendChar('E');
                        _ssAESKey.AppendChar('R');
                        _ssAESKey.AppendChar('_');
                        _ssAESKey.AppendChar('K');
                        _ssAESKey.AppendChar('E');
                        _ssAESKey.AppendChar('Y');
                        _ssAESKey.AppendChar('_');
                        _ssAESKey.AppendChar('0');
                        _ssAESKey.AppendChar('0');
                        _ssAESKey.AppendChar('0');
                        _ssAESKey.AppendChar('0');
                        // Marks the key complete; both checks above test this state, and any later
                        // AppendChar would throw.
                        _ssAESKey.MakeReadOnly();

                    }
                } // Release lock
            }
            return true;
        }
        #endregion
    }

}
