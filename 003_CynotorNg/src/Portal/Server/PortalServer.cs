/*
 * Keeps one shared portal server that stores the registrations made through Register and the
 * running server instances built from them, both keyed by portal name. Init passes this object to
 * the two fetchers, which report the distribution and distribution size back through
 * NewDistribution and NewDistributionSize. An instance is only created once both values are known.
 * A change to either value after that stops every instance and rebuilds each one from its stored
 * registration. Exit stops all instances and empties both stores. The public calls serialize on
 * the cynotor.ng.synchronization lock.
 */
using Cynotor.Ng.LogTrace;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Portal.Private;
using Cynotor.Ng.Portal.Server.Private;

namespace Cynotor.Ng.Portal.Server
{
    public class PortalServer : IFetchDistributionSize, IFetchDistribution
    {
        #region internals

        /// <summary>
        /// Running instances keyed by portal name; entries exist only for names that also have a
        /// registration, because instances are saved only right after a registration insert or from
        /// the registration keys.
        /// </summary>
        private dbsServerInstances _dbsServerInstances;
        /// <summary>
        /// Registrations are kept apart from instances so that StopAndStart can rebuild every
        /// instance when the distribution data changes.
        /// </summary>
        private dbsServerRegistrations _dbsServerRegistrations;
        private bool _Inited;
        private FetchDistributionSize _FetchDistributionSize;
        private FetchDistribution _FetchDistribution;
        /// <summary>
        /// Each flag says whether its value has been reported at least once; until then the value
        /// beside it does not count, even when it is zero.
        /// </summary>
        private bool _bDistributionSizeFetched;
        private int _iDistributionSize;
        private bool _bDistributionFetched;
        private int _iDistribution;

        /// <summary>
        /// Created when the type is initialized, so Instance is never null, but it is not usable
        /// until Init has run.
        /// </summary>
        private static PortalServer _instance = new PortalServer();

        internal static PortalServer Instance { get { return _instance; } }

        internal PortalServer()
        {
            //init internal values
            _dbsServerInstances = new dbsServerInstances();
            _dbsServerRegistrations = new dbsServerRegistrations();
            _FetchDistributionSize = new FetchDistributionSize();
            _FetchDistribution = new FetchDistribution();
            _Inited = false;
            _bDistributionSizeFetched = false;
            _iDistributionSize = 0;
            _bDistributionFetched = false;
        }

        internal bool Init()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Portal))
            {
                // Passing this as the receiver makes the fetchers call back into
                // NewDistributionSize and NewDistribution.
                _FetchDistributionSize.Init(this);
                _FetchDistribution.Init(this);
                _Inited = true;
                return true;
            }
        }

        internal void Exit()
        {
            // Exit does nothing before Init. _Inited is cleared first, so a Register that runs
            // afterwards returns false.
            if (_Inited)
            {
                _Inited = false;
                // The fetchers are exited before the instances are stopped, so no further
                // distribution update can trigger a rebuild during the teardown.
                _FetchDistribution.Exit();
                _FetchDistributionSize.Exit();
                // FetchAll returns null instead of an empty array when no instance exists, so the
                // null check is needed.
                ServerInstance[] arrInstance = _dbsServerInstances.FetchAll();
                if (arrInstance != null)
                {
                    foreach (ServerInstance currentinstance in arrInstance)
                    {
                        currentinstance.Stop();
                    }
                }
                _dbsServerInstances.Clear();
                _dbsServerRegistrations.Clear();
            }
        }

        #endregion

        #region Externals

        [System.Obsolete("Please use PortalV2")]
        public bool Register<TMessage>(string sPortalName, IPortalServerStatus ItfStatus,
                                    IPortalServerMessages ItfMessages) where TMessage: CMessage, new()
        {
            // The _Inited check sits inside the lock, so it cannot interleave with other locked
            // portal operations.
            lock (cynotor.ng.synchronization)
            {
                //not inited, then false
                if (!_Inited)
                {
                    return false;
                }
                using (CLogTrace.FwFunctionEntry(Activity.Portal))
                {
                    // Only running instances are checked. A name whose registration was stored
                    // while distribution data was missing passes this check again, and Insert then
                    // replaces the earlier registration.
                    if (_dbsServerInstances.Exists(sPortalName))
                    {
                        throw new System.Exception(string.Format("{0} Attemp to register twice for portal {1}", cynotor.ng.logtrace.ClassDotFunction, sPortalName));
                    }
                    //Create decodeclass
                    TMessage msgForDecoding = new TMessage();

                    dataServerRegistration dataReg = new dataServerRegistration(ItfStatus, ItfMessages, msgForDecoding);

                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Save new server registration {1}", this, dataReg);
                    //Save the dataset
                    _dbsServerRegistrations.Insert(sPortalName, dataReg);
                    //When all data not available at this moment, then return and wait this data to be available
                    if (!_bDistributionFetched || !_bDistributionSizeFetched)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Not all distributiondata is available for {1}", this, sPortalName);
                        return false;
                    }
                    //create serverinstance and save it
                    ServerInstance newInstance = new ServerInstance(sPortalName, _iDistribution, _iDistributionSize, dataReg);
                    _dbsServerInstances.SaveInstance(sPortalName, newInstance);
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Created new server instance {1} and saved it", this, newInstance);
                    return true;
                }
            }
        }

        [System.Obsolete("Please use PortalV2")]
        public void Enable(string sPortalName)
        {
            // An unknown portal name is only traced; the caller gets no result.
            if (!_Inited)
            {
                return;
            }
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Portal))
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Lookup server instance for {1}", this, sPortalName);
                    ServerInstance portalInstance = _dbsServerInstances.Fetch(sPortalName);
                    if (portalInstance != null)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Found, enable server instance", this);
                        portalInstance.Enable();
                    }
                    else
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Portalname:{1} is not registered", this, sPortalName);
                    }
                }
            }
        }

        [System.Obsolete("Please use PortalV2")]
        public bool Disable(string sPortalName, bool bEmergency)
        {
            // Returns false before Init, true for a name that is not registered, and otherwise
            // whatever the instance's Disable reports.
            if (!_Inited)
            {
                return false;
            }
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Portal))
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Lookup server instance for {1}", this, sPortalName);
                    ServerInstance portalInstance = _dbsServerInstances.Fetch(sPortalName);
                    if (portalInstance != null)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Found, disable server instance, emergency is {1}", this, bEmergency);
                        return portalInstance.Disable(bEmergency);
                    }
                    else
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Portalname {1} is not registered", this, sPortalName);
                        return true;
                    }
                }
            }
        }

        [System.Obsolete("Please use PortalV2")]
        public bool SendClientNotification(string sPortalName, string sClientName, CMessage message)
        {
            // Unlike Enable and Disable, neither overload checks _Inited. An unknown portal simply
            // gives false.
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Portal))
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Lookup server instance for {1}", this, sPortalName);
                    ServerInstance portalInstance = _dbsServerInstances.Fetch(sPortalName);
                    if (portalInstance != null)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Found, send client notification", this);
                        return portalInstance.SendClientNotification(sClientName, message);
                    }
                    else
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Portalname {1} is not registered", this, sPortalName);
                        return false;
                    }
                }
            }
        }

        [System.Obsolete("Please use PortalV2")]
        public bool SendClientNotification(string sPortalName, string sClientName, CMessage message, long iHashValue)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FwFunctionEntry(Activity.Portal))
                {
                    cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Lookup server instance for {1}", this, sPortalName);
                    ServerInstance portalInstance = _dbsServerInstances.Fetch(sPortalName);
                    if (portalInstance != null)
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Found, send client notification", this);
                        return portalInstance.SendClientNotification(sClientName, message, iHashValue);
                    }
                    else
                    {
                        cynotor.ng.logtrace.FwTrace(Activity.Portal, "{0} Portalname {1} is not registered", this, sPortalName);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Has no lock of its own; it runs inside whichever distribution callback calls it. Every
        /// old instance is stopped first. Then each registration key gets a fresh instance that
        /// overwrites the old entry under the same key, so no stopped instance stays in the store.
        /// </summary>
        private void StopAndStart()
        {
            //Stop all existing connections
            ServerInstance[] arrInstance = _dbsServerInstances.FetchAll();
            if (arrInstance != null)
            {
                foreach (ServerInstance currentinstance in arrInstance)
                {
                    currentinstance.Stop();
                }
            }
            string[] arrKeys = _dbsServerRegistrations.FetchAllKeys();
            if (arrKeys != null)
            {
                dataServerRegistration serverServerRegistration;
                //Start all registration again with new settings
                foreach (string currentKey in arrKeys)
                {
                    serverServerRegistration = _dbsServerRegistrations.Fetch(currentKey);
                    _dbsServerInstances.SaveInstance(currentKey,
                                new ServerInstance(currentKey, _iDistribution, _iDistributionSize,
                                    serverServerRegistration));
                    // Notifies each registrant after its new instance has been saved, including
                    // those whose Register call returned false.
                    serverServerRegistration.ItfStatus.PortalCreated();
                }
            }
        }

        void IFetchDistributionSize.NewDistributionSize(int iDistributionSize)
        {
            // Repeated reports of the same value are ignored once a value is known. For example, a
            // size of 4 arriving before any distribution is only stored. When distribution 2 then
            // arrives, all instances are built with 2 and 4. Another report of 4 after that
            // changes nothing.
            if (!_bDistributionSizeFetched || _iDistributionSize != iDistributionSize)
            {
                _bDistributionSizeFetched = true;
                _iDistributionSize = iDistributionSize;
                if (_bDistributionFetched)
                {
                    StopAndStart();
                }
            }
        }

        /// <summary>
        /// NewDistribution is public and serves the interface implicitly, while NewDistributionSize
        /// is implemented explicitly.
        /// </summary>
        [System.Obsolete("Please use PortalV2")]
        public void NewDistribution(int iDistribution)
        {
            if (!_bDistributionFetched || _iDistribution != iDistribution)
            {
                _bDistributionFetched = true;
                _iDistribution = iDistribution;
                if (_bDistributionSizeFetched)
                {
                    StopAndStart();
                }
            }
        }
        #endregion
    }
}
