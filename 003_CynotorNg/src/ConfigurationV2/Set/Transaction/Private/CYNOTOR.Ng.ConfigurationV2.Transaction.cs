/*
 * Offers a multi-step configuration write over the same SetInstance pipeline. Start creates an
 * instance and sends nothing. Any number of Store and Remove calls then add elements to its one
 * message, and Commit begins the send. The IConfiguration callbacks report success or failure for
 * the whole message. Cancel can be called at any point to abort. Every method that takes the
 * reference checks it first and throws System.Exception when it is null or not a SetInstance.
 * Because string values go into one array and integer values and deletes into another, the order
 * of calls is not kept across those two groups.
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

namespace Cynotor.Ng.ConfigurationV2.Set.Transaction.Private
{
    internal class TransactionImplementation : Transaction
    {
        public static readonly TransactionImplementation Instance = new TransactionImplementation();

        public void Start(IConfiguration interfaceSet,
                           object clientReference,
                           out object systemReferenceTxn)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                // Unlike the one-shot Start in SetImplementation, this does not call Commit, so
                // the caller decides when to send.
                SetInstance txn = new SetInstance(interfaceSet, clientReference);
                systemReferenceTxn = txn;
            }
        }
        public void Store(object systemReferenceTxn,
                        EConfigLocation location, String sKey, String name, string nameValue, bool bEncrypt = false)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                SetInstance txn = systemReferenceTxn as SetInstance;
                if (systemReferenceTxn is SetInstance == false)
                {
                    throw new System.Exception("Supplied systemReferenceSet is not a valid reference");
                }
                // bEncrypt applies only to this value and marks it both for encryption and to be
                // hidden from trace.
                txn.Store(location, sKey, name, nameValue, bEncrypt);
            }
        }

        public void Store(object systemReferenceTxn,
                        EConfigLocation location, String sKey, String name, int nameValue)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                SetInstance txn = systemReferenceTxn as SetInstance;
                if (systemReferenceTxn is SetInstance == false)
                {
                    throw new System.Exception("Supplied systemReferenceSet is not a valid reference");
                }
                txn.Store(location, sKey, name, nameValue);
            }
        }

        public void Remove(object systemReferenceTxn,
                         EConfigLocation location, String sKey, String name)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                SetInstance txn = systemReferenceTxn as SetInstance;
                if (systemReferenceTxn is SetInstance == false)
                {
                    throw new System.Exception("Supplied systemReferenceSet is not a valid reference");
                }
                txn.Remove(location, sKey, name);
            }
        }

        /// <summary>
        /// Only begins the DNS lookup; the result arrives later through the callbacks given to
        /// Start.
        /// </summary>
        public void Commit(object systemReferenceTxn)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                SetInstance txn = systemReferenceTxn as SetInstance;
                if (systemReferenceTxn is SetInstance == false)
                {
                    throw new System.Exception("Supplied systemReferenceSet is not a valid reference");
                }
                txn.Commit();
            }
        }
        public void Cancel(object systemReferenceTxn)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                SetInstance txn = systemReferenceTxn as SetInstance;
                if (systemReferenceTxn is SetInstance == false)
                {
                    throw new System.Exception("Supplied systemReferenceSet is not a valid reference");
                }
                txn.Cancel();
            }
        }

        /// <summary>
        /// The caller's variable is cleared only after Cancel succeeds, so a rejected reference
        /// leaves it as it was.
        /// </summary>
        public void Cancel(ref object systemReferenceTxn)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                this.Cancel(systemReferenceTxn);
                systemReferenceTxn = null;
            }
        }

    }
}
