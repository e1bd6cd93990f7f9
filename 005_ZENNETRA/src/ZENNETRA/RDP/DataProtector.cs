using System;
using System.Security.Cryptography;

namespace ZENNETRA.RDP
{
    /// <summary>
    /// DPAPI protection of the RDP password (the "password 51:b:" blob that mstsc reads), for the
    /// current user or the machine. The description is not kept in the blob.
    /// </summary>
    public class DataProtector
    {
        public enum Store
        {
            USE_MACHINE_STORE = 1,
            USE_USER_STORE
        }

        private readonly DataProtectionScope _Scope;

        public DataProtector(Store store)
        {
            _Scope = store == Store.USE_MACHINE_STORE ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser;
        }

        public byte[] Encrypt(byte[] plainText, byte[] optionalEntropy, string dataDescription)
        {
            return ProtectedData.Protect(plainText, optionalEntropy, _Scope);
        }

        public byte[] Decrypt(byte[] cipherText, byte[] optionalEntropy, string dataDescription)
        {
            return ProtectedData.Unprotect(cipherText, optionalEntropy, _Scope);
        }
    }
}
