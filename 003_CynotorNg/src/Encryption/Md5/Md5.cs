/*
 * MD5 hashing of a string, a whole byte array, or a slice given by offset and length, each
 * yielding a Result.
 */
using System.Security.Cryptography;

using Cynotor.Ng.Settings;

namespace Cynotor.Ng.Encryption.Md5
{
    //=============================

    public interface Md5
    {
        Result      Get(string strToCalculateHashFrom);
        Result      Get(byte[] bufferToCalculateHashFrom);
        Result      Get(byte [] bufferToCalculateHashFrom, int Offset, int Length);
    }
}
