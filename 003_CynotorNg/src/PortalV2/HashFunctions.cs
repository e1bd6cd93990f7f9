namespace Cynotor.Ng.PortalV2
{
    /// <summary>
    /// String hashes that give the same value as the user servers, used to pick a distribution.
    /// </summary>
    internal static class HashFunctions
    {
        public enum EHashMethod
        {
            eBKDRHash,
        }

        /// <summary>
        /// eBKDRHash: hash = hash * 131 + character, over every character, in 32-bit unsigned
        /// arithmetic that wraps. For example "ab" gives 97 * 131 + 98 = 12805.
        /// </summary>
        public static uint GetHash(EHashMethod eHashMethod, string sValue)
        {
            uint uiHash = 0;
            foreach (char c in sValue)
                uiHash = unchecked(uiHash * 131 + c);
            return uiHash;
        }
    }
}
