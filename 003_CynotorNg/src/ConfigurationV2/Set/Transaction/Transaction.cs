namespace Cynotor.Ng.ConfigurationV2.Set.Transaction
{
    public interface Transaction
    {
        /// <summary>
        /// Start yields systemReferenceTxn, and every Store, Remove, Commit and Cancel call below
        /// must be given it.
        /// </summary>
        void Start(IConfiguration interfaceSet, object clientReference, out object systemReferenceTxn);

        /// <param name="bEncrypt">If true the data is encrypted using the local machine certificate.</param>
        void Store(object systemReferenceTxn, EConfigLocation location, string sKey, string name, string nameValue, bool bEncrypt = false);

        /// <summary>
        /// As with Set, the int form has no encryption option.
        /// </summary>
        void Store(object systemReferenceTxn, EConfigLocation location, string sKey, string name, int nameValue);

        void Remove(object systemReferenceTxn, EConfigLocation location, string sKey, string name);

        void Commit(object systemReferenceTxn);

        void Cancel(object systemReferenceTxn);

        /// <summary>
        /// Cancel, if interface is not given by OS already created systemReferenceTxn.
        /// </summary>
        void Cancel(ref object systemReferenceTxn);
    }
}
