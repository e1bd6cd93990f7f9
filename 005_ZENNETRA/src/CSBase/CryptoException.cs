/*
 * The exception type Crypto raises for most conversion, hashing, signing and AES failures, with
 * the underlying error as inner exception.
 */
using System;

namespace CSBase
{
    public class CryptoException : ApplicationException
    {
        public CryptoException(string message)
            : base(message)
        {
        }

        public CryptoException(string message, Exception ex)
            : base(message, ex)
        {
        }
    }
}
