/*
 * Starts and cancels configuration subscriptions for a location and key. Start returns a handle
 * for Cancel and the current entries through out parameters. Later new, changed and deleted
 * entries arrive through the given ISubScribe callbacks.
 */
using System.Collections.Generic;

namespace Cynotor.Ng.ConfigurationV2.SubScribe
{
    public interface SubScribe
    {
        void Start<BindingClass>(ISubScribe<BindingClass> interfaceSubScribe, object clientReference, out object systemReferenceSubScribe, out IEnumerable<BindingClass> config, EConfigLocation location, string key) where BindingClass : new();
        /// <summary>
        /// Same as above, but each entry comes wrapped in Config&lt;BindingClass&gt;.
        /// </summary>
        void Start<BindingClass>(ISubScribe<BindingClass> interfaceSubScribe, object clientReference, out object systemReferenceSubScribe, out IEnumerable<Config<BindingClass>> config, EConfigLocation location, string key) where BindingClass : new();

        void Cancel(object systemReferenceSubScribe);

        void Cancel(ref object systemReferenceSubScribe);
    }
}
