namespace Cynotor.Ng.ConfigurationV2.Set
{
    public interface Set
    {
        /// <summary>
        /// For several Store and Remove steps handled together, use transaction instead of separate
        /// Start calls.
        /// </summary>
        Cynotor.Ng.ConfigurationV2.Set.Transaction.Transaction transaction { get; }
        /// <param name="bEncrypt">If true the data is encrypted using the local machine certificate.</param>
        void Start(IConfiguration interfaceSet, object clientReference, out object systemReferenceSet, EConfigLocation location, string key, string name, string nameValue, bool bEncrypt = false);

        /// <summary>
        /// This int overload has no bEncrypt parameter, so only string values can be stored
        /// encrypted.
        /// </summary>
        void Start(IConfiguration interfaceSet, object clientReference, out object systemReferenceSet, EConfigLocation location, string key, string name, int nameValue);

        /// <summary>
        /// Cancel, if interface is not given by OS already created systemReferenceSet.
        /// </summary>
        void Cancel(object systemReferenceSet);

        /// <summary>
        /// Cancel, if interface is not given by OS already created systemReferenceSet. The systemReferenceSet 'll get a zero.
        /// </summary>
        void Cancel(ref object systemReferenceSet);
    }
}
