/*
 * Forwards every argument of a subscriber's own Start call unchanged to
 * cynotor.ng.configurationV2.subscribe, so both out values are exactly what that call produces.
 */
using System.Collections.Generic;

namespace Cynotor.Ng.ConfigurationV2
{
    /// <summary>
    /// Lets a subscriber start its own subscription: this.Start(...) is
    /// cynotor.ng.configurationV2.subscribe.Start(this, ...).
    /// </summary>
    public static class ISubScribeExtension
    {
        /// <summary>
        /// The BindingClass constraint matches the target's, which makes the forwarded generic call
        /// compile.
        /// </summary>
        public static void Start<BindingClass>(this ISubScribe<BindingClass> interfaceSubScribe, object clientReference, out object systemReferenceSubScribe, out IEnumerable<BindingClass> config, EConfigLocation location, string key) where BindingClass : new()
        {
            cynotor.ng.configurationV2.subscribe.Start<BindingClass>(interfaceSubScribe, clientReference, out systemReferenceSubScribe, out config, location, key);
        }
    }
}
