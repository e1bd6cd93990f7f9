/*
 * Turns a password into uppercase hex text of its protected bytes, and back again. Encrypt takes
 * the UTF-16 bytes, protects them through the shared user-store DataProtector with the fixed "psw"
 * value and hex-encodes the result. Decrypt reverses each step, so both must pass the same null
 * and "psw" arguments.
 */
using System;
using System.Text;

namespace ZENNETRA.RDP
{
    public class DataProtection
    {
        private static DataProtector dp = new DataProtector(DataProtector.Store.USE_USER_STORE);

        public static String Encrypt(String text_password)
        {
            byte[] protectedBytes = dp.Encrypt(GetBytes(text_password), null, "psw");
            return GetHex(protectedBytes);
        }

        public static String Decrypt(String enc_password)
        {
            byte[] protectedBytes = ToByteArray(enc_password);
            byte[] plainBytes = dp.Decrypt(protectedBytes, null, "psw");
            return GetString(plainBytes);
        }

        private static byte[] GetBytes(String text)
        {
            return Encoding.Unicode.GetBytes(text);
        }

        private static String GetString(byte[] byt)
        {
            return Encoding.Unicode.GetString(byt);
        }

        private static String GetHex(byte[] byt_text)
        {
            StringBuilder hex = new StringBuilder(byt_text.Length * 2);
            foreach (byte value in byt_text)
            {
                hex.Append(value.ToString("X2"));
            }
            return hex.ToString();
        }

        /// <summary>
        /// Reads two hex digits per byte. An odd length such as "ABC" makes the last Substring
        /// throw, and a non-hex digit or null input fails too; each is rethrown as "Problem
        /// converting Hex to Bytes" with the cause inside.
        /// </summary>
        private static byte[] ToByteArray(String HexString)
        {
            try
            {
                int length = HexString.Length;
                byte[] result = new byte[length / 2];
                for (int index = 0; index < length; index += 2)
                {
                    result[index / 2] = Convert.ToByte(HexString.Substring(index, 2), 16);
                }
                return result;
            }
            catch (Exception ex)
            {
                throw new Exception("Problem converting Hex to Bytes", ex);
            }
        }
    }
}
