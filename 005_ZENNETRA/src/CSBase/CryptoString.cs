/*
 * Keeps a string only in the form returned by Crypto.QEncryptAES, and yields plain text through
 * Crypto.QDecryptAES whenever it is converted back to string.
 */
namespace CSBase
{
    public class CryptoString
    {
        private string _sCipherText;

        public CryptoString(string s)
        {
            _sCipherText = Crypto.QEncryptAES(s);
        }

        public static implicit operator CryptoString(string s)
        {
            return new CryptoString(s);
        }

        public static implicit operator string(CryptoString s)
        {
            return Crypto.QDecryptAES(s._sCipherText);
        }
    }
}
