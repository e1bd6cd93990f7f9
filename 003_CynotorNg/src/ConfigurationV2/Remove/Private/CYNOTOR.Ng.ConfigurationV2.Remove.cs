/*
 * Deletes one configuration value through the same SetInstance pipeline that stores values. Start
 * queues a single delete, commits it at once and hands back the instance as the reference for
 * Cancel. The result reaches the caller later through the IConfiguration success or failure
 * callbacks.
 */
using System;
using System.Collections.Generic;

using Cynotor.Ng.ConfigurationV2.Private;
using Cynotor.Ng.ConfigurationV2.Remove.Private;
using Cynotor.Ng.ConfigurationV2.Set.Private;
using Cynotor.Ng.ConfigurationV2.Set.Transaction.Private;
using Cynotor.Ng.Dns;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.PortalV2.Signaling;
using Cynotor.Ng.PortalV2;
using Cynotor.Ng.Configuration.Private;

namespace Cynotor.Ng.ConfigurationV2.Remove.Private
{
    internal class RemoveImplementation : Remove
    {
        public static readonly RemoveImplementation Instance = new RemoveImplementation();

        public void Start(IConfiguration interfaceRemove, object clientReference,
                          out object systemReferenceRemove,
                          EConfigLocation location, String key, String name)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                // The outcome is reported to interfaceRemove, and clientReference is passed back
                // with every callback.
                SetInstance removeInstance = new SetInstance(interfaceRemove, clientReference);
                removeInstance.Remove(location, key, name);
                removeInstance.Commit();
                systemReferenceRemove = removeInstance;

            }
        }

        public void Cancel(object systemReferenceRemove)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                SetInstance r = systemReferenceRemove as SetInstance;
                // Also throws for a null reference, because null is not a SetInstance.
                if (systemReferenceRemove is SetInstance == false)
                {
                    throw new System.Exception("Supplied systemReference is not a valid reference");
                }
                r.Cancel();
            }
        }

        /// <summary>
        /// The caller's variable is cleared only after Cancel returns, so it is left unchanged if
        /// the reference is rejected.
        /// </summary>
        public void Cancel(ref object systemReferenceRemove)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                this.Cancel(systemReferenceRemove);
                systemReferenceRemove = null;
            }
        }

    }
}
