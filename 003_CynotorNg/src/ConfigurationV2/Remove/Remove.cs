using System.Linq;

namespace Cynotor.Ng.ConfigurationV2.Remove
{
    /// <summary>
    /// Start returns systemReferenceRemove through an out parameter, and that value is what Cancel
    /// takes. The ref overload of Cancel also resets the caller's variable.
    /// </summary>
    public interface Remove
    {
        /// <summary>
        /// Remove a configuration set from an location.
        /// </summary>
        void Start(IConfiguration interfaceRemove, object clientReference, out object systemReferenceRemove, EConfigLocation location, string key, string name);

        /// <summary>
        /// Cancel, if interface is not given by OS already created systemReferenceRemove.
        /// </summary>
        void Cancel(object systemReferenceRemove);

        /// <summary>
        /// Cancel, if interface is not given by OS already created systemReferenceRemove. The systemReferenceRemove 'll get a zero.
        /// </summary>
        void Cancel(ref object systemReferenceRemove);
    }
}
