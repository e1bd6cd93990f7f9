using System;
using System.Text;

namespace Cynotor.Ng.Encryption.Md5.Private
{
    /// <summary>
    /// Plain MD5 over the given bytes; a string is hashed as its UTF-8 bytes, as it is (callers
    /// lower-case it themselves where needed).
    /// </summary>
    internal sealed class Md5Implementation : Md5
    {
        public static readonly Md5Implementation Instance = new Md5Implementation();

        public Result Get(string strToCalculateHashFrom)
        {
            return Get(Encoding.UTF8.GetBytes(strToCalculateHashFrom));
        }
        public Result Get(byte[] bufferToCalculateHashFrom)
        {
            return Get(bufferToCalculateHashFrom, 0, bufferToCalculateHashFrom.Length);
        }
        public Result Get(byte[] bufferToCalculateHashFrom, int Offset, int Length)
        {
            // A new hasher per call, since one MD5 object must not be shared between threads.
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return new Result(md5.ComputeHash(bufferToCalculateHashFrom, Offset, Length));
            }
        }
    }
}
