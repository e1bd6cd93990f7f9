/*
 * Subscribes a binding class to configuration under a location and key, with all work passed on to
 * ConfigurationImplementation.Instance. The two Start overloads differ only in the out sequence
 * they fill. One gives the bound objects alone, and the other gives each one paired with its key
 * in Config. Cancel forwards the reference unchanged. The ref overload also sets the caller's
 * variable to null after the cancel.
 */
using System;
using System.Collections.Generic;

using Cynotor.Ng.ConfigurationV2.Private;
using Cynotor.Ng.ConfigurationV2.SubScribe.Private;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.ConfigurationV2.SubScribe
{
    /// <summary>
    /// Pairs a bound configuration object with its key; the setters are internal, so only this
    /// assembly fills them in.
    /// </summary>
    public class Config<BindingClass> where BindingClass:new()
    {
        public string key { get; internal set; }
        public BindingClass config { get; internal set; }
        
    }
}
namespace Cynotor.Ng.ConfigurationV2.SubScribe.Private
{
    internal class SubScribeImplementation : SubScribe
    {
        public static readonly SubScribeImplementation Instance = new SubScribeImplementation();
        
        /// <summary>
        /// Returns the current configuration as a sequence of bound objects through config, and
        /// returns the handle for Cancel; change notifications go to interfaceSubScribe.
        /// </summary>
        public void Start<BindingClass>(ISubScribe<BindingClass> interfaceSubScribe, 
                                        object clientReference, 
                                        out object systemReferenceSubScribe,
                                        out IEnumerable<BindingClass> config,
                                        EConfigLocation location,
                                        String key) where BindingClass:new()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                ConfigurationImplementation.Instance.Start<BindingClass>(interfaceSubScribe, 
                                                                         clientReference, 
                                                                         out systemReferenceSubScribe,
                                                                         out config, 
                                                                         location, 
                                                                         key);
            }
        }
        /// <summary>
        /// Same as the other overload, except that each bound object comes wrapped in a Config that
        /// also carries its key.
        /// </summary>
        public void Start<BindingClass>(ISubScribe<BindingClass> interfaceSubScribe,
                                        object clientReference,
                                        out object systemReferenceSubScribe,
                                        out IEnumerable<Config<BindingClass>> config,
                                        EConfigLocation location,
                                        String key) where BindingClass : new()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                ConfigurationImplementation.Instance.Start<BindingClass>(interfaceSubScribe,
                                                                         clientReference,
                                                                         out systemReferenceSubScribe,
                                                                         out config,
                                                                         location,
                                                                         key);
            }
        }

        public void Cancel(object systemReferenceSubScribe)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                ConfigurationImplementation.Instance.Cancel(systemReferenceSubScribe);
            }
        }

        /// <summary>
        /// The variable is cleared only after the forwarded cancel returns, so it is left unchanged
        /// if that call throws.
        /// </summary>
        public void Cancel(ref object systemReferenceSubScribe)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                ConfigurationImplementation.Instance.Cancel(systemReferenceSubScribe);
                systemReferenceSubScribe = null;
            }
        }
    }
}
