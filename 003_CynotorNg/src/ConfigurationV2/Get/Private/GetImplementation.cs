using System;
using Cynotor.Ng.ConfigurationV2.Private;

namespace Cynotor.Ng.ConfigurationV2.Get.Private
{
    ///<summary>
    ///This Get library shall be used when you want to get configuration information 
    ///directly.
    ///</summary>
    internal class GetImplementation : Get
    {
        /// <summary>
        /// A single shared instance. All lookups forward to ConfigurationImplementation.Instance.
        /// </summary>
        public readonly static GetImplementation Instance = new GetImplementation();

        ///<summary>Get configurated integer value from IEconfigLocation by key and name/// </summary>
        ///<param name="location">Configuration location, Global, Device, NetworkInterface or Process</param>
        ///<param name="key">Configuration key, for example k1\\k4</param>
        ///<param name="name">Configuration entry name, for example MyConfigVal</param>
        ///<param name="defaultValueWhenNotFound">If entry is not found in configuration database, this is the returnvalue this method shall return</param>
        ///<returns>
        ///If configuration is not found, variable defaultValueWhenNotFound is returned.
        ///</returns>
        public int Integer(EConfigLocation location, string key, string name, int defaultValueWhenNotFound = -1)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Config, null))
                return Cynotor.Ng.ConfigurationV2.Private.ConfigurationImplementation.Instance.GetInteger(location, key, name, defaultValueWhenNotFound);
        }

        ///<summary>Get configurated string value from IEconfigLocation by key and name/// </summary>
        ///<param name="location">Configuration location, Global, Device, NetworkInterface or Process</param>
        ///<param name="key">Configuration key, for example k1\\k4</param>
        ///<param name="name">Configuration entry name, for example MyConfigVal</param>
        ///<param name="defaultValueWhenNotFound">If entry is not found in configuration database, this is the returnvalue this method shall return</param>
        ///<returns>
        ///If configuration is not found, variable defaultValueWhenNotFound is returned.
        ///</returns>
        public string String(EConfigLocation location, string key, string name, string defaultValueWhenNotFound = "")
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Config, null))
                return Cynotor.Ng.ConfigurationV2.Private.ConfigurationImplementation.Instance.GetString(location, key, name, defaultValueWhenNotFound);
        }
    }
}
