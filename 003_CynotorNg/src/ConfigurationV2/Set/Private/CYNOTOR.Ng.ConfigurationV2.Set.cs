/*
 * Sends configuration writes and deletes to a management server. SetImplementation offers one-shot
 * stores that queue a single element and commit at once. SetInstance does the work, and its steps
 * run in order. The constructor builds a configuration message, and Store and Remove append
 * elements to it. Commit looks up a DNS TXT record, and the Results handler picks the server on a
 * local adapter's network. It then opens a portal with a TCP client and signaling. When the
 * distribution comes up, it starts a session that carries the message. The session reply is
 * decoded into the same message, and the outcome reaches the client through IConfiguration_Success
 * or IConfiguration_Failed. Every final outcome except a lookup with no matching server then calls
 * Cancel to release the DNS, session, signaling and portal handles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cynotor.Ng.ConfigurationV2.Private;
using Cynotor.Ng.ConfigurationV2.Remove.Private;
using Cynotor.Ng.ConfigurationV2.Set.Private;
using Cynotor.Ng.ConfigurationV2.Set.Transaction.Private;
using Cynotor.Ng.Dns;
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.PortalV2.Signaling;
using Cynotor.Ng.PortalV2;
using Cynotor.Ng.Configuration.Private;
using Cynotor.Ng.Messaging;


namespace Cynotor.Ng.ConfigurationV2.Set.Private
{
    internal class SetImplementation : Set
    {
        public static readonly SetImplementation Instance = new SetImplementation();

        /// <summary>
        /// Exposes the multi-step API, where several stores and removes share one message before a
        /// single commit.
        /// </summary>
        public Transaction.Transaction transaction { get { return TransactionImplementation.Instance; } }

        /// <summary>
        /// When bEncrypt is true the value is flagged both for encryption and to be hidden from
        /// trace.
        /// </summary>
        public void Start(IConfiguration interfaceSet, object clientReference,
                          out object systemReferenceSet,
                          EConfigLocation location, String key, String name, String nameValue, bool bEncrypt=false)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                SetInstance setInstance = new SetInstance(interfaceSet, clientReference);
                setInstance.Store(location, key, name, nameValue, bEncrypt);
                // Commit only starts the DNS lookup; success or failure is reported later through
                // the IConfiguration callbacks on interfaceSet.
                setInstance.Commit();
                // The reference is returned so the caller can abort the pending request with
                // Cancel.
                systemReferenceSet = setInstance;

            }
        }

        public void Start(IConfiguration interfaceSet, object clientReference,
                   out object systemReferenceSet,
                   EConfigLocation location, String key, String name, int nameValue)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                SetInstance setInstance = new SetInstance(interfaceSet, clientReference);
                setInstance.Store(location, key, name, nameValue);
                setInstance.Commit();
                systemReferenceSet = setInstance;
                
            }
        }

        public void Cancel(object systemReferenceSet)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                SetInstance s = systemReferenceSet as SetInstance;
                // Also throws for a null reference, because null is not a SetInstance.
                if (systemReferenceSet is SetInstance == false)
                {
                    throw new System.Exception("Supplied systemReferenceSet is not a valid reference");
                }
                s.Cancel();
            }
        }

        /// <summary>
        /// The caller's variable is set to null only after Cancel succeeds.
        /// </summary>
        public void Cancel(ref object systemReferenceSet)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                this.Cancel(systemReferenceSet);
                systemReferenceSet = null;
            }
        }

    }

    /// <summary>
    /// One configuration request together with the network handles it opens. It is its own DNS,
    /// distribution and session callback target, so all the steps of one commit share the fields
    /// below.
    /// </summary>
    internal class SetInstance : IDns, IDistribution, ISession
    {
        /// <summary>
        /// TXT record names queried to find the management server; the test name is used when
        /// running in a test environment.
        /// </summary>
        const string ManagementServerLocation = "MasterManagementServer.management.example";
        const string TestManagementServerLocation = "TestMasterManagementServer.management.example";
        // The appSetting "ManagementServicePort" may move the service off the fixed 502, as for 004.
        static readonly int IpPortalMasterManagementPort = int.Parse(System.Configuration.ConfigurationManager.AppSettings["ManagementServicePort"] ?? "502");

        /// <summary>
        /// Client callback target; Cancel sets it to null, and every callback checks for null first
        /// so a cancelled request reports nothing.
        /// </summary>
        IConfiguration _Itf;
        Object _ClientReference;
        Object _PortalReference;
        Object _PortalSignalingReference;
        Object _PortalSessionReference;
        Object _DnsReference;
        /// <summary>
        /// Set by Cancel so that a DNS answer arriving afterwards opens no portal.
        /// </summary>
        bool _Cancelled;
        /// <summary>
        /// Holds the outgoing request while the request is built, and is later overwritten by the
        /// decoded reply in ISessionStopped.
        /// </summary>
        ManagementServiceMessage _Message;

        /// <summary>
        /// Marks the message header as a configuration message with the current version; Store and
        /// Remove only add data elements to it.
        /// </summary>
        public SetInstance(IConfiguration interfaceSet, object clientReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                _Itf = interfaceSet;
                _ClientReference = clientReference;
                _Message = new ManagementServiceMessage();
                _Message.CMessageType.Present = true;
                _Message.CMessageType.eMessageType.Value = ManagementServiceMessage.EMessageType.eMT_CONFIGURATION;
                _Message.CMessageInfo.Present = true;
                _Message.CMessageInfo.eVersion = ManagementServiceMessage.EVersion.eV_VERSION;
            }
        }

        #region Store functions
        public void Store(
            EConfigLocation location, String sKey, String name, String nameValue, bool bEncrypt=false)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                // Surrounding backslashes are stripped from the key before it is appended to the
                // location prefix; for example the key "\App\Sub\" contributes "App\Sub".
                String sPath = ConfigurationImplementation.Instance.GetLocationString(location) + sKey.Trim(new char[]{'\\'});
                ManagementServiceMessage.StringDataElement stringData = new ManagementServiceMessage.StringDataElement();
                stringData.Present = true;
                stringData.eOperation.Value = ManagementServiceMessage.EOperation.eO_INSERT;
                stringData.sKey.Value = sPath;
                // A single flag drives both hiding and encryption, and the value is sent as plain
                // text for the server to encrypt, as bIsAlreadyEncrypted is false.
                stringData.bHideFromTrace.Value = bEncrypt;
                stringData.bEncrypt.Value = bEncrypt;
                stringData.bIsAlreadyEncrypted.Value = false;
                stringData.sValueName.Value = name;
                stringData.sData.Value = nameValue;
                // String elements and integer elements go into separate arrays, so their relative
                // order across the two kinds is not recorded in the message.
                _Message.arrStringData.Add(stringData);
            }
        }

        public void Store(
            EConfigLocation location, String sKey, String name, int nameValue)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                String sPath = ConfigurationImplementation.Instance.GetLocationString(location) + sKey.Trim(new char[] { '\\' });
                ManagementServiceMessage.IntDataElement intData = new ManagementServiceMessage.IntDataElement();
                intData.Present = true;
                intData.eOperation.Value = ManagementServiceMessage.EOperation.eO_INSERT;
                intData.sKey.Value = sPath;
                intData.sValueName.Value = name;
                intData.iData.Value = nameValue;
                _Message.arrIntData.Add(intData);
            }
        }

        /// <summary>
        /// A delete is sent as an integer element with operation delete and value 0; only the
        /// location, key and name come from the caller. It shares the integer array with integer
        /// stores.
        /// </summary>
        public void Remove(
            EConfigLocation location, String sKey, String name)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                String sPath = ConfigurationImplementation.Instance.GetLocationString(location) + sKey.Trim(new char[] { '\\' });
                ManagementServiceMessage.IntDataElement intData = new ManagementServiceMessage.IntDataElement();
                intData.Present = true;
                intData.eOperation.Value = ManagementServiceMessage.EOperation.eO_DELETE;
                intData.sKey.Value = sPath;
                intData.sValueName.Value = name;
                intData.iData.Value = 0;
                _Message.arrIntData.Add(intData);
            }
        }
        #endregion Store functions

        #region Commit and Cancel
        /// <summary>
        /// Starts only the TXT lookup with this instance as the callback target; every later step
        /// runs from the callbacks.
        /// </summary>
        public void Commit()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                if (cynotor.RunningInTestEnvironment)
                {
                    cynotor.ng.dns.ResolveTxt(TestManagementServerLocation, null, this);
                }
                else
                {
                    cynotor.ng.dns.ResolveTxt(ManagementServerLocation, null, this);
                }
            }
        }

        /// <summary>
        /// Can be called more than once; each handle is released only while it is non-null and is
        /// then cleared.
        /// </summary>
        public void Cancel()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                // Dropping the interface first keeps callbacks that arrive after Cancel from
                // reaching the client, and a TXT answer that arrives later opens no portal.
                _Itf = null;
                _Cancelled = true;
                // _DnsReference is non-null here only if something assigned it; IDns.Failed clears
                // it before calling Cancel.
                if (_DnsReference != null)
                {
                    cynotor.ng.dnsV2.Cancel(ref _DnsReference);
                }
                // Tears down in reverse of set-up order: the session first, then signaling, then
                // the portal.
                if (_PortalSessionReference != null)
                {
                    cynotor.ng.portalV2.session.Cancel(_PortalSessionReference);
                    _PortalSessionReference = null;
                }
                if (_PortalSignalingReference != null)
                {
                    cynotor.ng.portalV2.signaling.Cancel(_PortalSignalingReference);
                    _PortalSignalingReference = null;
                }
                if (_PortalReference != null)
                {
                    cynotor.ng.portalV2.Cancel(_PortalReference);
                    _PortalReference = null;
                }
            }
        }
        #endregion Commit and Cancel

        #region IDns callback
        void IDns.HostResolved(List<System.Net.IPAddress> Addresses, object UserRef)
        {
            //Not used since we do server txt record resolving
        }

        /// <summary>
        /// Each TXT result is expected to hold two space-separated IP addresses. The first is
        /// compared with the local networks, and the second is the server to connect to. The first
        /// match across all adapters and results wins.
        /// </summary>
        void IDns.Results(List<string> ResultStrings, object UserRef)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                if (_Cancelled)
                {
                    return;
                }
                foreach (var adapter in cynotor.ng.dns.GetLocalAdaptersEx)
                {
                    // Masks the adapter address down to its network. For example, bytes 10,1,2,34
                    // under mask 255,255,255,0 give 10,1,2,0.
                    byte[] adapterNetwork = adapter.ipAddress.GetAddressBytes();
                    byte[] mask = adapter.subnetmask.GetAddressBytes();
                    adapterNetwork[0] = (byte)(adapterNetwork[0] & mask[0]);
                    adapterNetwork[1] = (byte)(adapterNetwork[1] & mask[1]);
                    adapterNetwork[2] = (byte)(adapterNetwork[2] & mask[2]);
                    adapterNetwork[3] = (byte)(adapterNetwork[3] & mask[3]);
                    foreach (var serverAddr in ResultStrings)
                    {
                        // Entries that do not split into exactly two tokens, or whose tokens are
                        // not both IP addresses, are skipped.
                        var vossp_server = serverAddr.Split(' ');
                        if (vossp_server != null && vossp_server.Length == 2)
                        {
                            //if first address can be resolved then we do a little more
                            System.Net.IPAddress myIP;
                            System.Net.IPAddress vosspIP;
                            if (System.Net.IPAddress.TryParse(vossp_server[0], out myIP) && System.Net.IPAddress.TryParse(vossp_server[1], out vosspIP))
                            {
                                // Masks the record's first address with the same adapter mask. A
                                // record starting with 10,1,2,7 then gives 10,1,2,0 and matches
                                // the example adapter, so its second address is used.
                                byte[] vosspNetwork = myIP.GetAddressBytes();
                                vosspNetwork[0] = (byte)(vosspNetwork[0] & mask[0]);
                                vosspNetwork[1] = (byte)(vosspNetwork[1] & mask[1]);
                                vosspNetwork[2] = (byte)(vosspNetwork[2] & mask[2]);
                                vosspNetwork[3] = (byte)(vosspNetwork[3] & mask[3]);
                                if (vosspNetwork[0] == adapterNetwork[0] && vosspNetwork[1] == adapterNetwork[1] && vosspNetwork[2] == adapterNetwork[2] && vosspNetwork[3] == adapterNetwork[3])
                                {
                                    //we have found the correct network
                                    cynotor.ng.portalV2.Start(null, null, out _PortalReference);
                                    // Connects over TCP to the record's second address on the
                                    // configured management port.
                                    cynotor.ng.portalV2.AddTcpClient(
                                        _PortalReference, vosspIP.ToString(), IpPortalMasterManagementPort, "Site_MgmtServer");

                                    // Registers this instance for distribution events, so
                                    // IDistributionUp sends the message once the link is up.
                                    cynotor.ng.portalV2.signaling.Start(
                                        _PortalReference, this, null, out _PortalSignalingReference);

                                    //Wait for DistributionUp to handle further in order to start session
                                    return;
                                }
                            }
                        }
                    }
                }
                // Reached only when no result matched any adapter network, including when the
                // result list is empty.
                if (_Itf != null)
                {
                    _Itf.IConfiguration_Failed(this, _ClientReference, "Could not find a suitable site server address");
                }
            }
        }

        void IDns.Failed(object UserRef)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                // Cleared before Cancel because the finished query has no handle left to cancel.
                _DnsReference = null;
                if (_Itf != null)
                {
                    _Itf.IConfiguration_Failed(this, _ClientReference, "Dns Txt query failed");
                }
                this.Cancel();
            }
        }
        #endregion IDns callback

        #region IDistribution callback
        void IDistribution.IDistributionUp(object SystemReference, object ClientReference, int iDistribution)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                // Sends the whole queued message as the session's opening message; the session
                // reference is stored so Cancel can stop it.
                cynotor.ng.portalV2.StartSession(_PortalReference, _Message, (ISession)this, null, out _PortalSessionReference);
            }
        }
        void IDistribution.IDistributionDown(object SystemReference, object ClientReference, int iDistribution)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                //Do nothing since we only sent data in one direction
            }
        }
        #endregion IDistribution callback

        #region ISession callback
        /// <summary>
        /// The session reference is cleared first because the session has already ended, and Cancel
        /// then releases signaling and the portal.
        /// </summary>
        void ISession.ISessionFailed(object SystemReference, object ClientReference, String sError)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                _PortalSessionReference = null;
                if (_Itf != null)
                {
                    _Itf.IConfiguration_Failed(this, _ClientReference, sError);
                }
                this.Cancel();
            }
        }
        void ISession.ISessionStopped(object SystemReference, object ClientReference, CBinaryField Message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                _PortalSessionReference = null;
                // Decoding writes the reply into _Message, replacing the request that was sent.
                if (_Message.Decode(Message) == false)
                {
                    if (_Itf != null)
                    {
                        _Itf.IConfiguration_Failed(this, _ClientReference, "Decoding response from site management failed");
                    }
                    this.Cancel();
                    return;
                }
                // A reply typed as a configuration message counts as success; any other type ends
                // the request as failed.
                if (_Message.CMessageType.Present &&
                     _Message.CMessageType.eMessageType.Value == ManagementServiceMessage.EMessageType.eMT_CONFIGURATION)
                {
                    //Got everything we need and expect. Tell Configuration Client that we are done.
                    if (_Itf != null)
                    {
                        _Itf.IConfiguration_Success(this, _ClientReference);
                    }
                    this.Cancel();
                }
                else
                {
                    cynotor.ng.logtrace.Log("We should not come here: decoding managementservice message failed or message content is not as expected");
                    if (_Itf != null)
                    {
                        _Itf.IConfiguration_Failed(this, _ClientReference, "Unexpected response from site management");
                    }
                    this.Cancel();
                }

            }
        }
        /// <summary>
        /// Messages received during the session are logged and dropped; only the message delivered
        /// when the session stops decides the outcome.
        /// </summary>
        void ISession.ISessionMessage(object SystemReference, object ClientReference, CBinaryField Message)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {
                cynotor.ng.logtrace.Log("SessionMessage:{0} ignored", Message);
                //Do nothing on Session Messages received from Site Management.
            }
        }
        #endregion ISession callback

        /// <summary>
        /// Cancels the instance passed in, which need not be this one; null or any other type
        /// throws.
        /// </summary>
        public void Cancel(object systemReference)
        {
            using (CLogTrace.FwFunctionEntry(Activity.Config))
            {

                SetInstance s = systemReference as SetInstance;
                if (systemReference is SetInstance == false)
                {
                    throw new System.Exception("Supplied systemReference is not a valid reference");
                }
                s.Cancel();
            }
        }

        /// <summary>
        /// Clears the caller's variable only after the referenced instance was cancelled.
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
