/*
 * Provides one process-wide object through which client code starts portals, adds TCP endpoints to
 * them, and starts or accepts sessions on them. Each public method takes an opaque portal handle
 * that Start returned and casts it back to a Private.Portal, so callers never see the internal
 * type. A session can start only once both the local distribution number and the distribution size
 * are known. These come either from fixed defaults in Init or from the two fetcher callbacks, and
 * each change makes every started portal resend its identifications. A session start picks a
 * distribution, then an instance in it, creates a Private.Session, starts it on that instance and
 * returns it as the session handle. The V2 wrappers turn a failed start into an asynchronous
 * ISessionFailed callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Cynotor.Ng;
using Cynotor.Ng.Fcr;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.ThreadPool;

namespace Cynotor.Ng.PortalV2
{
    /// <summary>
    /// Singleton: the constructor has no access modifier and so is private, and the only object
    /// lives in _instance, which is reached internally through Instance. The class implements both
    /// fetcher callback interfaces, so the object whose fetched flags StartSession checks is the
    /// same one the fetchers are handed in Init and the one whose callbacks update those flags.
    /// </summary>
    public class Portal : Private.IFetchDistribution, Private.IFetchDistributionSize
    {
        #region Private properties
        /// <summary>
        /// Returns the single object created when the static field _instance is initialised. C#
        /// runs that static initialiser before the first read, so this getter never returns null.
        /// </summary>
        internal static Portal Instance
        {
            get { return _instance; }
        }
        /// <summary>
        /// Holds every portal returned by Start and not yet cancelled. A portal joins only after
        /// its own Start call has returned, and it leaves in Cancel before CleanUp runs. The two
        /// fetch callbacks walk this list to resend identifications, GetIdentification searches it
        /// by configured name, and TraceAllActiveSessions walks it.
        /// </summary>
        internal List<Private.Portal> m_lstPortals { get; private set; }
        private Private.FetchDistributionSize FetchDistributionSize { get; set; }
        /// <summary>
        /// Both fetched flags must be true before any StartSession overload gets past its first
        /// check. They start false in the constructor and become true either in Init, when no
        /// management service is used, or in the matching callback.
        /// </summary>
        internal bool m_bDistributionSizeFetched { get; private set; }
        /// <summary>
        /// Starts at 1 and is overwritten by Init or NewDistributionSize. Distribution numbers in
        /// GetDistributionNumber are computed from the portal's own configured remote size, not
        /// from this value.
        /// </summary>
        internal int m_iDistributionSize { get; private set; }
        private Private.FetchDistributionNumber FetchDistributionNumber { get; set; }
        internal bool m_bDistributionNumberFetched { get; private set; }
        /// <summary>
        /// Starts at 0. NewDistribution replaces it together with m_iPriority, and a change to
        /// either one triggers a resend of identifications.
        /// </summary>
        internal int m_iDistributionNumber { get; private set; }
        /// <summary>
        /// Has no constructor assignment, so it is the int default 0 until Init or NewDistribution
        /// sets it.
        /// </summary>
        internal int m_iPriority { get; private set; }
        #endregion
        #region Public fields
        /// <summary>
        /// These three public fields are filled from other singletons' Instance values while
        /// _instance is being constructed, so they refer to whatever those singletons hold at that
        /// moment.
        /// </summary>
        public Session session = Session.Instance;
        public Cynotor.Ng.PortalV2.Signaling.Signaling signaling = Cynotor.Ng.PortalV2.Private.SignalingImplementation.Instance;
        public Cynotor.Ng.PortalV2.Stats.Stats stats = Cynotor.Ng.PortalV2.Stats.Stats.Instance;
        #endregion
        #region Constructor
        /// <summary>
        /// The defaults here (size 1, number 0) are the same values that Init writes when no
        /// management service is used. The flags stay false, so these defaults alone do not let a
        /// session start until Init or both callbacks have run.
        /// </summary>
        Portal()
        {
            m_lstPortals = new List<Private.Portal>();
            m_bDistributionSizeFetched = false;
            m_bDistributionNumberFetched = false;
            FetchDistributionNumber = new Private.FetchDistributionNumber();
            FetchDistributionSize = new Private.FetchDistributionSize();
            m_iDistributionSize = 1;
            m_iDistributionNumber = 0;
        }
        #endregion
        #region Internal methods
        /// <summary>
        /// Must run before sessions can be started, because it is the only place besides the
        /// callbacks that sets the fetched flags. It always returns true, whichever branch runs.
        /// </summary>
        internal bool Init()
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                // Without a management service there is nothing to fetch. Both flags are set at
                // once with a single distribution (size 1, number 0, priority 0), so
                // StartSession's guard passes immediately.
                if (false == cynotor.InitParameters.ConnectToManagementService)
                {
                    m_bDistributionSizeFetched = true;
                    m_bDistributionNumberFetched = true;
                    m_iDistributionSize = 1;
                    m_iDistributionNumber = 0;
                    m_iPriority = 0;
                }
                else
                {
                    // The fetchers receive this object, which implements both callback interfaces.
                    // The flags stay false here, and the interface methods further down are where
                    // fetched values get recorded.
                    FetchDistributionNumber.Init(this);
                    FetchDistributionSize.Init(this);
                }
                return true;
            }
        }
        /// <summary>
        /// Mirrors Init: the fetchers are shut down only when the same configuration switch says
        /// they were initialised. In the standalone case there is nothing to stop.
        /// </summary>
        internal void Exit()
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                // The condition reads the same parameter as Init. If that parameter changed
                // between Init and Exit, Exit would take the other branch.
                if (cynotor.InitParameters.ConnectToManagementService)
                {
                    FetchDistributionNumber.Exit();
                    FetchDistributionSize.Exit();
                }
            }
        }
        /// <summary>
        /// Lowercases the specifier and then takes the Hash1 part of its MD5 digest, so "Alpha" and
        /// "ALPHA" give the same Int64. The argument must not be null, because ToLower is called on
        /// it directly.
        /// </summary>
        internal static Int64 GetInstanceSpecifier(string sInstanceSpecifier)
        {
            return cynotor.ng.encryption.md5.Get(sInstanceSpecifier.ToLower()).Hash1;
        }
        #endregion
        #region Public methods
        #region Start
        /// <summary>
        /// Creates and starts a new internal portal for the configured connection name and hands it
        /// back through SystemReference. Every other public method takes that object as its portal
        /// handle. ClientReference is stored on the portal as given.
        /// </summary>
        public void Start(string sConfiguredConnectionName, object ClientReference, out object SystemReference)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                // A null name is traced as the text "null", so the trace call never receives a
                // null string from this overload.
                if (sConfiguredConnectionName != null)
                {
                    cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "ConfiguredConnectionName", sConfiguredConnectionName);
                }
                else
                {
                    cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "ConfiguredConnectionName", "null");
                }
                // The name and client reference are assigned before portal.Start runs, so Start
                // can already use them.
                Private.Portal portal = new Cynotor.Ng.PortalV2.Private.Portal();
                portal.m_sConfiguredConnectionName = sConfiguredConnectionName;
                portal.m_ClientReference = ClientReference;
                portal.Start();
                // The portal is added to the list only after Start returns. If Start throws, the
                // list never holds a half-started portal that the identification resends would
                // reach.
                m_lstPortals.Add(portal);
                SystemReference = portal;
                // Only the hash code of the handle is traced, which lets trace lines from later
                // calls taking this handle be matched to this Start.
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "SystemReferencePortal{{{0}}}", SystemReference.GetHashCode());
            }
        }
        /// <summary>
        /// Same sequence as the overload above, but it also stores a local instance specifier on
        /// the portal before Start runs. This overload passes the name to the trace call directly,
        /// without the null substitution.
        /// </summary>
        public void Start(string sConfiguredConnectionName, string sInstanceSpecifier, object ClientReference, out object SystemReference)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "ConfiguredConnectionName", sConfiguredConnectionName);
                Private.Portal portal = new Private.Portal();
                portal.m_sConfiguredConnectionName = sConfiguredConnectionName;
                portal.m_ClientReference = ClientReference;
                portal.m_sLocalInstanceSpecifier = sInstanceSpecifier;
                portal.Start();
                m_lstPortals.Add(portal);
                SystemReference = portal;
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "SystemReferencePortal = {0}", SystemReference.GetHashCode());
            }
        }

        #endregion
        #region Cancel
        /// <summary>
        /// Accepts any object: a null handle, or one that is not an internal portal, makes the as
        /// cast yield null and the call does nothing. A real portal is removed from the list first,
        /// so later identification resends and traces no longer reach it, and then it is cleaned
        /// up.
        /// </summary>
        public void Cancel(object SystemReferencePortal)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                Private.Portal portal = SystemReferencePortal as Private.Portal;
                if (null != portal)
                {
                    m_lstPortals.Remove(portal);
                    portal.CleanUp();
                }
            }
        }
        /// <summary>
        /// Same as the by-value Cancel, but it also clears the caller's variable afterwards. A
        /// stale handle therefore cannot be passed to this class again by mistake.
        /// </summary>
        public void Cancel(ref object SystemReferencePortal)
        {
            Cancel(SystemReferencePortal);
            SystemReferencePortal = null;
        }
        #endregion
        #region AddTcpClient / AddTcpServer
        /// <summary>
        /// Traces the endpoint and name, then forwards to the portal. The handle must be a portal
        /// returned by Start, because the result of the as cast is dereferenced without a null
        /// check. The port itself is not traced here.
        /// </summary>
        public void AddTcpClient(object SystemReferencePortal, string endpoint, int endpointPort, string connectionName = "")
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "endpoint", endpoint);
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "name    ", connectionName);
                (SystemReferencePortal as Private.Portal).AddTcpClient(endpoint, endpointPort, connectionName);
            }
        }
        public void AddTcpServer(object SystemReferencePortal, int listenPort, string listenAddress = "0.0.0.0", string connectionName = "")
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "ListenPort   ", listenPort);
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "ListenAddress", listenAddress);
                (SystemReferencePortal as Private.Portal).AddTcpServer(listenPort, listenAddress, connectionName);
            }
        }
        #endregion
        #region StartSessionV2
        /// <summary>
        /// Runs on a pool thread and reports a failed session start to the caller's ISession. It
        /// takes the shared Synchronization lock first, so the callback runs under the same lock as
        /// the rest of the library's work instead of racing it. The fixed text "Unable to start
        /// session" is the only failure reason given.
        /// </summary>
        private static void FailThread(ISession ISession, Object SystemReferenceSession, Object ClientReference)
        {
            using (Synchronization.Lock())
            {
                using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, null))
                {
                    ISession.ISessionFailed(SystemReferenceSession, ClientReference, "Unable to start session");
                }
            }
        }
        /// <summary>
        /// Wraps the matching StartSession overload and never reports failure through a return
        /// value. On success the out value is the new session. On failure the caller still gets a
        /// non-null handle, and ISessionFailed is later called with that same handle.
        /// </summary>
        public void StartSessionV2(object SystemReferencePortal, Cynotor.Ng.Messaging.CMessage Message, ISession ISession, object ClientReference, out object SystemReferenceSession)
        {
            if (false == StartSession(SystemReferencePortal,
                                     Message,
                                     ISession,
                                     ClientReference,
                                     out SystemReferenceSession))
            {
                // A fresh object stands in as the session handle, because StartSession set the out
                // value to null on failure. The caller can match it against the reference
                // ISessionFailed passes later.
                Object SystemReferenceSessionLocal = new object();
                SystemReferenceSession = SystemReferenceSessionLocal;

                // The delegate captures the local copy rather than the out parameter, because C#
                // forbids using out parameters inside anonymous methods. ISession and
                // ClientReference are captured as the caller passed them.
                ThreadPool.ThreadPool.ThreadFunction Function = delegate
                {
                    FailThread( ISession, SystemReferenceSessionLocal, ClientReference);
                };
                // Starting a separate thread means ISessionFailed arrives after StartSessionV2 has
                // returned and the caller has stored the handle, never re-entrantly during this
                // call.
                cynotor.ng.threadpool.StartThread("StartSession failed", Function);
            }
        }
        /// <summary>
        /// Same failure wrapping as above, around the overload that asks the default distribution
        /// for an instance matching instanceSpecifier that is accepting sessions.
        /// </summary>
        public void StartSessionV2(object SystemReferencePortal, 
                                   string instanceSpecifier,
                                   Cynotor.Ng.Messaging.CMessage Message,
                                   ISession ISession, 
                                   object ClientReference, 
                                   out object SystemReferenceSession)
        {
            if (false == StartSession(SystemReferencePortal,
                                      instanceSpecifier,
                                      Message,
                                      ISession,
                                      ClientReference,
                                      out SystemReferenceSession))
            {
                Object SystemReferenceSessionLocal = new object();
                SystemReferenceSession = SystemReferenceSessionLocal;
                ThreadPool.ThreadPool.ThreadFunction Function = delegate
                {
                    FailThread(ISession, SystemReferenceSessionLocal, ClientReference);
                };
                cynotor.ng.threadpool.StartThread("StartSession failed", Function);
            }
        }
        /// <summary>
        /// Same wrapping for a binary-field message. messagetype defaults to Unknown and is passed
        /// through to StartSession unchanged.
        /// </summary>
        public void StartSessionV2(object SystemReferencePortal,
                                   Cynotor.Ng.Messaging.CBinaryField Message,
                                   ISession ISession,
                                   object ClientReference,
                                   out object SystemReferenceSession,
                                   MessageTypeEnum messagetype = MessageTypeEnum.Unknown)
        {
            if (false == StartSession(SystemReferencePortal,
                                      Message,
                                      ISession,
                                      ClientReference,
                                      out SystemReferenceSession,
                                      messagetype))
            {
                Object SystemReferenceSessionLocal = new object();
                SystemReferenceSession = SystemReferenceSessionLocal;
                ThreadPool.ThreadPool.ThreadFunction Function = delegate
                {
                    FailThread(ISession, SystemReferenceSessionLocal, ClientReference);
                };
                cynotor.ng.threadpool.StartThread("StartSession failed", Function);
            }
        }
        /// <summary>
        /// Same wrapping for an explicit distribution number. iDistribution is used as given, with
        /// no hashing or modulo applied.
        /// </summary>
        public void StartSessionV2(object SystemReferencePortal,
                                   int iDistribution,
                                   Cynotor.Ng.Messaging.CBinaryField Message,
                                   ISession ISession,
                                   object ClientReference,
                                   out object SystemReferenceSession,
                                   MessageTypeEnum messagetype = MessageTypeEnum.Unknown)
        {
            if (false == StartSession(SystemReferencePortal,
                                      iDistribution,
                                      Message,
                                      ISession,
                                      ClientReference,
                                      out SystemReferenceSession,
                                      messagetype))
            {
                Object SystemReferenceSessionLocal = new object();
                SystemReferenceSession = SystemReferenceSessionLocal;
                ThreadPool.ThreadPool.ThreadFunction Function = delegate
                {
                    FailThread(ISession, SystemReferenceSessionLocal, ClientReference);
                };
                cynotor.ng.threadpool.StartThread("StartSession failed", Function);
            }

        }
        /// <summary>
        /// Same wrapping for a string specifier that GetDistributionNumber maps to a distribution
        /// with the chosen method (MD5, user server or modulo).
        /// </summary>
        public void StartSessionV2(object SystemReferencePortal,
                                   string sDistributionSpecifier,
                                   EDistributionSpecifier eDistributionSpecifier,
                                   Cynotor.Ng.Messaging.CMessage Message,
                                   ISession ISession,
                                   object ClientReference,
                                   out object SystemReferenceSession)
        {
            if (false == StartSession(SystemReferencePortal,
                                      sDistributionSpecifier,
                                      eDistributionSpecifier,
                                      Message,
                                      ISession,
                                      ClientReference,
                                      out SystemReferenceSession))
            {
                Object SystemReferenceSessionLocal = new object();
                SystemReferenceSession = SystemReferenceSessionLocal;
                ThreadPool.ThreadPool.ThreadFunction Function = delegate
                {
                    FailThread(ISession, SystemReferenceSessionLocal, ClientReference);
                };
                cynotor.ng.threadpool.StartThread("StartSession failed", Function);

            }
        }
        /// <summary>
        /// Binary-field form of the string-specifier wrapper. Failure handling is the same: a
        /// placeholder handle now and ISessionFailed later on a pool thread.
        /// </summary>
        public void StartSessionV2(object SystemReferencePortal,
                                   string sDistributionSpecifier,
                                   EDistributionSpecifier eDistributionSpecifier,
                                   Cynotor.Ng.Messaging.CBinaryField Message,
                                   ISession ISession,
                                   object ClientReference,
                                   out object SystemReferenceSession,
                                   MessageTypeEnum messagetype = MessageTypeEnum.Unknown)
        {
            if (false == StartSession(SystemReferencePortal,
                                      sDistributionSpecifier,
                                      eDistributionSpecifier,
                                      Message,
                                      ISession,
                                      ClientReference,
                                      out SystemReferenceSession,
                                      messagetype))
            {
                Object SystemReferenceSessionLocal = new object();
                SystemReferenceSession = SystemReferenceSessionLocal;
                ThreadPool.ThreadPool.ThreadFunction Function = delegate
                {
                    FailThread(ISession, SystemReferenceSessionLocal, ClientReference);
                };
                cynotor.ng.threadpool.StartThread("StartSession failed", Function);
            }
        }
        /// <summary>
        /// Wrapper for an int specifier. The int is hashed or reduced by the chosen method exactly
        /// as its decimal text would be, so 42 reaches the same distribution as "42".
        /// </summary>
        public void StartSessionV2(object SystemReferencePortal,
                                        int iDistributionSpecifier,
                                        EDistributionSpecifier eDistributionSpecifier,
                                        Cynotor.Ng.Messaging.CMessage Message,
                                        ISession ISession,
                                        object ClientReference,
                                        out object SystemReferenceSession)
        {
            if (false == StartSession(SystemReferencePortal,
                                      iDistributionSpecifier,
                                      eDistributionSpecifier,
                                      Message,
                                      ISession,
                                      ClientReference,
                                      out SystemReferenceSession))
            {
                Object SystemReferenceSessionLocal = new object();
                SystemReferenceSession = SystemReferenceSessionLocal;
                ThreadPool.ThreadPool.ThreadFunction Function = delegate
                {
                    FailThread(ISession, SystemReferenceSessionLocal, ClientReference);
                };
                cynotor.ng.threadpool.StartThread("StartSession failed", Function);
            }
        }
        /// <summary>
        /// Binary-field form of the int-specifier wrapper, with messagetype passed through to the
        /// session start.
        /// </summary>
        public void StartSessionV2(object SystemReferencePortal,
                                        int iDistributionSpecifier,
                                        EDistributionSpecifier eDistributionSpecifier,
                                        Cynotor.Ng.Messaging.CBinaryField Message,
                                        ISession ISession,
                                        object ClientReference,
                                        out object SystemReferenceSession,
                                        MessageTypeEnum messagetype = MessageTypeEnum.Unknown)
        {
            if (false == StartSession(SystemReferencePortal,
                                      iDistributionSpecifier,
                                      eDistributionSpecifier,
                                      Message,
                                      ISession,
                                      ClientReference,
                                      out SystemReferenceSession,
                                      messagetype))
            {
                Object SystemReferenceSessionLocal = new object();
                SystemReferenceSession = SystemReferenceSessionLocal;
                ThreadPool.ThreadPool.ThreadFunction Function = delegate
                {
                    FailThread(ISession, SystemReferenceSessionLocal, ClientReference);
                };
                cynotor.ng.threadpool.StartThread("StartSession failed", Function);
            }
        }
        /// <summary>
        /// Wrapper for a long specifier. Modulo works directly on the long, while the hash methods
        /// use its decimal text.
        /// </summary>
        public void StartSessionV2(object SystemReferencePortal,
                                        long lDistributionSpecifier,
                                        EDistributionSpecifier eDistributionSpecifier,
                                      Cynotor.Ng.Messaging.CMessage Message,
                                      ISession ISession,
                                      object ClientReference,
                                      out object SystemReferenceSession)
        {
            if (false == StartSession(SystemReferencePortal,
                                      lDistributionSpecifier,
                                      eDistributionSpecifier,
                                      Message,
                                      ISession,
                                      ClientReference,
                                      out SystemReferenceSession))
            {
                Object SystemReferenceSessionLocal = new object();
                SystemReferenceSession = SystemReferenceSessionLocal;
                ThreadPool.ThreadPool.ThreadFunction Function = delegate
                {
                    FailThread(ISession, SystemReferenceSessionLocal, ClientReference);
                };
                cynotor.ng.threadpool.StartThread("StartSession failed", Function);
            }
        }
        /// <summary>
        /// Binary-field form of the long-specifier wrapper. A failure again yields a fresh
        /// placeholder handle and a later ISessionFailed call.
        /// </summary>
        public void StartSessionV2(object SystemReferencePortal,
                                        long lDistributionSpecifier,
                                        EDistributionSpecifier eDistributionSpecifier,
                                      Cynotor.Ng.Messaging.CBinaryField Message,
                                      ISession ISession,
                                      object ClientReference,
                                      out object SystemReferenceSession,
                                      MessageTypeEnum messagetype = MessageTypeEnum.Unknown)
        {
            if (false == StartSession(SystemReferencePortal,
                                      lDistributionSpecifier,
                                      eDistributionSpecifier,
                                      Message,
                                      ISession,
                                      ClientReference,
                                      out SystemReferenceSession,
                                      messagetype))
            {
                Object SystemReferenceSessionLocal = new object();
                SystemReferenceSession = SystemReferenceSessionLocal;
                ThreadPool.ThreadPool.ThreadFunction Function = delegate
                {
                    FailThread(ISession, SystemReferenceSessionLocal, ClientReference);
                };
                cynotor.ng.threadpool.StartThread("StartSession failed", Function);
            }
        }
        /// <summary>
        /// Wrapper that targets one remote instance by computer, application and instance name
        /// instead of by distribution.
        /// </summary>
        public void StartSessionV2(object SystemReferencePortal,
                                     string sComputerName,
                                     string sApplication,
                                     string sInstance,
                                     Cynotor.Ng.Messaging.CBinaryField Message,
                                     ISession ISession,
                                     object ClientReference,
                                     out object SystemReferenceSession,
                                      MessageTypeEnum messagetype = MessageTypeEnum.Unknown)
        {
            if (false == StartSession(SystemReferencePortal,
                                         sComputerName,
                                         sApplication,
                                         sInstance,
                                         Message,
                                         ISession,
                                     ClientReference,
                                         out SystemReferenceSession,
                                         messagetype))
            {
                Object SystemReferenceSessionLocal = new object();
                SystemReferenceSession = SystemReferenceSessionLocal;
                ThreadPool.ThreadPool.ThreadFunction Function = delegate
                {
                    FailThread(ISession, SystemReferenceSessionLocal, ClientReference);
                };
                cynotor.ng.threadpool.StartThread("StartSession failed", Function);
            }
        }

        /// <summary>
        /// Starts a session on whatever instance the default distribution offers, chosen by
        /// GetDistribution(null) and then GetInstance(true). It returns false with a null session
        /// handle when the fetched values are missing or no distribution or instance is available.
        /// This overload does not record a distribution number on the session.
        /// </summary>
        public bool StartSession(object SystemReferencePortal, 
                                 Cynotor.Ng.Messaging.CMessage Message,
                                 ISession ISession, 
                                 object ClientReference, 
                                 out object SystemReferenceSession)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                // A null portal reference (a portal not started yet) is refused below.
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "SystemReferencePortal", SystemReferencePortal?.GetHashCode());
                // This guard comes before any portal lookup. Until Init or both callbacks have set
                // the flags, every handle is refused, even a valid portal with connected
                // instances.
                if(!m_bDistributionNumberFetched || !m_bDistributionSizeFetched)
                {
                    cynotor.ng.logtrace.Log("No distribution or distribution size received yet. Cannot start session.");
                    SystemReferenceSession = null;
                    return false;
                }
                Private.Portal portal = SystemReferencePortal as Private.Portal;
                // A portal without entries in m_dicDistributions has not yet received any
                // identification, so it is treated like an unusable handle.
                if (null != portal && portal.m_dicDistributions.Count > 0)
                {
                    // A null argument asks the portal for its default distribution. The
                    // distribution-number overloads pass an explicit number here instead.
                    Private.Distribution distribution = portal.GetDistribution(null);
                    if (null != distribution)
                    {
                        Private.Instance instance = distribution.GetInstance(true);
                        if (null != instance)
                        {
                            // When more than one distinct remote application is connected, a
                            // status message is sent on each session start while the session
                            // itself still goes ahead. With a count of 2, both the status message
                            // and the session happen.
                            if (1 < portal.m_iDistinctRemoteApplicationCount)
                            {
                                SendMultipleDistinctRemoteAppsFcr(portal.m_iDistinctRemoteApplicationCount, instance.RemoteApplicationName);
                            }
                            // The session is wired to the caller's ISession and client reference
                            // before the instance starts it, so callbacks raised during
                            // StartClientSession can already reach the caller.
                            Private.Session session = new Private.Session(instance, true);
                            session.m_pISession = ISession;
                            session.m_pClientReference = ClientReference;
                            instance.StartClientSession(session, Message);
                            // StoreMessage is called only after StartClientSession, so whatever
                            // the instance did with the message during the start has already
                            // happened when the session stores it.
                            session.StoreMessage();
                            SystemReferenceSession = session;
                            cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "SystemReferenceSession = {0}", SystemReferenceSession.GetHashCode());
                            return true;
                        }
                    }
                }
                // Every fall-through after the guard ends here with the same text, whether the
                // handle was wrong, no distribution existed, or no instance was available.
                cynotor.ng.logtrace.Log("Unable to start session, portal was not started");
                SystemReferenceSession = null;
                return(false);
            }
        }
        /// <summary>
        /// Like the default overload, but the instance is chosen by instanceSpecifier among those
        /// accepting sessions. The handle is dereferenced for tracing, so it must not be null.
        /// </summary>
        public bool StartSession(object SystemReferencePortal, 
                                    string instanceSpecifier,
                                    Cynotor.Ng.Messaging.CMessage Message, 
                                    ISession ISession, 
                                    object ClientReference, 
                                    out object SystemReferenceSession)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "instanceSpecifier    ", instanceSpecifier);

                if (!m_bDistributionNumberFetched || !m_bDistributionSizeFetched)
                {

                    cynotor.ng.logtrace.Log("No distribution or distribution size received yet. Cannot start session.");
                    SystemReferenceSession = null;
                    return false;
                }
                Private.Portal portal = SystemReferencePortal as Private.Portal;
                if (null != portal && portal.m_dicDistributions.Count > 0)
                {
                    Private.Distribution distribution = portal.GetDistribution(null);
                    if (null != distribution)
                    {
                        // If no instance matches the specifier while accepting sessions, this
                        // returns null and the call ends with the generic failure message below.
                        Private.Instance instance = distribution.GetInstanceThatIsAcceptingSessions(instanceSpecifier);
                        if (null != instance)
                        {
                            if (1 < portal.m_iDistinctRemoteApplicationCount)
                            {
                                SendMultipleDistinctRemoteAppsFcr(portal.m_iDistinctRemoteApplicationCount, instance.RemoteApplicationName);
                            }
                            Private.Session session = new Private.Session(instance, true);
                            session.m_pISession = ISession;
                            session.m_pClientReference = ClientReference;
                            instance.StartClientSession(session, Message);
                            session.StoreMessage();
                            SystemReferenceSession = session;
                            cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "SystemReferenceSession = {0}", SystemReferenceSession.GetHashCode());
                            return true;
                        }
                    }
                }
                cynotor.ng.logtrace.Log("Unable to start session, portal was not started");
                SystemReferenceSession = null;
                return false;
            }
        }
        /// <summary>
        /// Binary-field form of the default-distribution start. messagetype is passed on to
        /// StartClientSession so the instance knows how to treat the raw field.
        /// </summary>
        public bool StartSession(object SystemReferencePortal, 
                                     Cynotor.Ng.Messaging.CBinaryField Message, 
                                     ISession ISession, 
                                     object ClientReference, 
                                     out object SystemReferenceSession,
                                    MessageTypeEnum messagetype = MessageTypeEnum.Unknown)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());
                if (!m_bDistributionNumberFetched || !m_bDistributionSizeFetched)
                {
                    cynotor.ng.logtrace.Log("No distribution or distribution size received yet. Cannot start session.");
                    SystemReferenceSession = null;
                    return false;
                }
                Private.Portal portal = SystemReferencePortal as Private.Portal;
                if (null != portal && portal.m_dicDistributions.Count > 0)
                {
                    Private.Distribution distribution = portal.GetDistribution(null);
                    if (null != distribution)
                    {
                        Private.Instance instance = distribution.GetInstance(true);
                        if (null != instance)
                        {
                            if (1 < portal.m_iDistinctRemoteApplicationCount)
                            {
                                SendMultipleDistinctRemoteAppsFcr(portal.m_iDistinctRemoteApplicationCount, instance.RemoteApplicationName);
                            }
                            Private.Session session = new Private.Session(instance, true);
                            session.m_pISession = ISession;
                            session.m_pClientReference = ClientReference;
                            // This is the only difference from the message overload: the binary
                            // field and its type go to the instance instead of a CMessage.
                            instance.StartClientSession(session, Message, messagetype);
                            session.StoreMessage();
                            SystemReferenceSession = session;
                            cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "SystemReferenceSession = {0}", SystemReferenceSession.GetHashCode());
                            return true;                        
                        }
                    }
                }

                cynotor.ng.logtrace.Log("Unable to start session, portal was not started");
                SystemReferenceSession = null;
                return false;
            }
        }
        /// <summary>
        /// Starts a session in the distribution with the given number, taken as is. The number is
        /// stored on the session as m_pDistributionNumber. An unknown number makes GetDistribution
        /// return null, and the call fails.
        /// </summary>
        public bool StartSession(object SystemReferencePortal,
                                        int iDistribution,
                                        Cynotor.Ng.Messaging.CBinaryField Message, 
                                        ISession ISession, 
                                        object ClientReference, 
                                        out object SystemReferenceSession,
                                        MessageTypeEnum messagetype = MessageTypeEnum.Unknown)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());
                if (!m_bDistributionNumberFetched || !m_bDistributionSizeFetched)
                {
                    cynotor.ng.logtrace.Log("No distribution or distribution size received yet. Cannot start session.");
                    SystemReferenceSession = null;
                    return false;
                }
                Private.Portal portal = SystemReferencePortal as Private.Portal;
                if (null != portal && portal.m_dicDistributions.Count > 0)
                {
                    // GetDistribution receives the raw number here. A number outside the portal's
                    // distributions is not wrapped, and it leads to the failure path.
                    Private.Distribution distribution = portal.GetDistribution(iDistribution);
                    if (null != distribution)
                    {
                        Private.Instance instance = distribution.GetInstance(true);
                        if (null != instance)
                        {
                            if (1 < portal.m_iDistinctRemoteApplicationCount)
                            {
                                SendMultipleDistinctRemoteAppsFcr(portal.m_iDistinctRemoteApplicationCount, instance.RemoteApplicationName);
                            }
                            Private.Session session = new Private.Session(instance, true);
                            session.m_pISession = ISession;
                            session.m_pClientReference = ClientReference;
                            // Recording the distribution number lets later code see which
                            // distribution the session was started for. Overloads that use the
                            // default distribution leave this field unset.
                            session.m_pDistributionNumber = iDistribution;
                            instance.StartClientSession(session, Message, messagetype);
                            session.StoreMessage();
                            SystemReferenceSession = session;
                            cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "SystemReferenceSession = {0}", SystemReferenceSession.GetHashCode());
                            return true;
                        }
                    }
                }
                // Unlike the overloads above, this failure log distinguishes a valid portal,
                // naming the distribution and configured connection, from an unusable handle.
                if (null != portal)
                {
                    cynotor.ng.logtrace.Log("Unable to start session for distribution {0} on configured connection {1}", iDistribution, portal.m_sConfiguredConnectionName);
                }
                else
                {
                    cynotor.ng.logtrace.Log("Unable to start session, portal was not started");
                }
                SystemReferenceSession = null;
                return false;
            }
        }
        /// <summary>
        /// Maps a string specifier to a distribution number with GetDistributionNumber, then starts
        /// the session in that distribution as the numbered overload does. A mapping failure is
        /// traced inside GetDistributionNumber and logged nothing further here.
        /// </summary>
        public bool StartSession(object SystemReferencePortal,
                                  string sDistributionSpecifier,
                                  EDistributionSpecifier eDistributionSpecifier,
                                  Cynotor.Ng.Messaging.CMessage Message,
                                  ISession ISession,
                                  object ClientReference,
                                  out object SystemReferenceSession)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());
                if (!m_bDistributionNumberFetched || !m_bDistributionSizeFetched)
                {
                    cynotor.ng.logtrace.Log("No distribution or distribution size received yet. Cannot start session.");
                    SystemReferenceSession = null;
                    return false;
                }
                Private.Portal portal = SystemReferencePortal as Private.Portal;
                if (null != portal && portal.m_dicDistributions.Count > 0)
                {
                    int iDistributionNumber;
                    // GetDistributionNumber checks the portal and its distributions again. Here it
                    // mainly matters that it can still fail for an unparsable modulo string or an
                    // unknown specifier kind.
                    if (GetDistributionNumber(SystemReferencePortal, sDistributionSpecifier, eDistributionSpecifier, out iDistributionNumber))
                    {
                        Private.Distribution distribution = portal.GetDistribution(iDistributionNumber);
                        if (null != distribution)
                        {
                            Private.Instance instance = distribution.GetInstance(true);
                            if (null != instance)
                            {
                                if (1 < portal.m_iDistinctRemoteApplicationCount)
                                {
                                    SendMultipleDistinctRemoteAppsFcr(portal.m_iDistinctRemoteApplicationCount, instance.RemoteApplicationName);
                                }
                                Private.Session session = new Private.Session(instance, true);
                                session.m_pISession = ISession;
                                session.m_pClientReference = ClientReference;
                                session.m_pDistributionNumber = iDistributionNumber;
                                instance.StartClientSession(session, Message);
                                session.StoreMessage();
                                SystemReferenceSession = session;
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "SystemReferenceSession = {0}", SystemReferenceSession.GetHashCode());
                                return true;
                            }
                        }
                        // Reached when a number was computed but no distribution or no instance
                        // came back. The computed number is logged so it can be compared with the
                        // distributions the portal knows.
                        cynotor.ng.logtrace.Log("Unable to start session for distribution {0} on configured connection {1}", iDistributionNumber, portal.m_sConfiguredConnectionName);
                    }
                }
                else
                {
                    // This message is logged only when the handle is unusable or the portal has no
                    // distributions. A failed number mapping skips both messages.
                    cynotor.ng.logtrace.Log("Unable to start session, portal was not started");
                }
                SystemReferenceSession = null;
                return false;
            }
        }
        /// <summary>
        /// Binary-field form of the string-specifier start, with messagetype passed to
        /// StartClientSession. Its logging and failure paths match the CMessage form.
        /// </summary>
        public bool StartSession(object SystemReferencePortal,
                                  string sDistributionSpecifier,
                                  EDistributionSpecifier eDistributionSpecifier,
                                  Cynotor.Ng.Messaging.CBinaryField Message,
                                  ISession ISession,
                                  object ClientReference,
                                  out object SystemReferenceSession,
                                  MessageTypeEnum messagetype = MessageTypeEnum.Unknown)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());
                if (!m_bDistributionNumberFetched || !m_bDistributionSizeFetched)
                {
                    cynotor.ng.logtrace.Log("No distribution or distribution size received yet. Cannot start session.");
                    SystemReferenceSession = null;
                    return false;
                }
                Private.Portal portal = SystemReferencePortal as Private.Portal;
                if (null != portal && portal.m_dicDistributions.Count > 0)
                {
                    int iDistributionNumber;
                    if (GetDistributionNumber(SystemReferencePortal, sDistributionSpecifier, eDistributionSpecifier, out iDistributionNumber))
                    {
                        Private.Distribution distribution = portal.GetDistribution(iDistributionNumber);
                        if (null != distribution)
                        {
                            Private.Instance instance = distribution.GetInstance(true);
                            if (null != instance)
                            {
                                if (1 < portal.m_iDistinctRemoteApplicationCount)
                                {
                                    SendMultipleDistinctRemoteAppsFcr(portal.m_iDistinctRemoteApplicationCount, instance.RemoteApplicationName);
                                }
                                Private.Session session = new Private.Session(instance, true);
                                session.m_pISession = ISession;
                                session.m_pClientReference = ClientReference;
                                session.m_pDistributionNumber = iDistributionNumber;
                                instance.StartClientSession(session, Message, messagetype);
                                session.StoreMessage();
                                SystemReferenceSession = session;
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "SystemReferenceSession = {0}", SystemReferenceSession.GetHashCode());
                                return true;
                            }                        
                        }
                        cynotor.ng.logtrace.Log("Unable to start session for distribution {0} on configured connection {1}", iDistributionNumber, portal.m_sConfiguredConnectionName);
                    }
                }
                else
                {
                    cynotor.ng.logtrace.Log("Unable to start session, portal was not started");
                }
                SystemReferenceSession = null;
                return false;
            }
        }
        /// <summary>
        /// Int-specifier form. The int goes to the int overload of GetDistributionNumber, where
        /// modulo needs no parsing and so cannot fail for a valid portal with a known specifier
        /// kind.
        /// </summary>
        public bool StartSession(object SystemReferencePortal, 
                                int iDistributionSpecifier,
                                EDistributionSpecifier eDistributionSpecifier,
                                Cynotor.Ng.Messaging.CMessage Message,
                                ISession ISession,
                                object ClientReference,
                                out object SystemReferenceSession)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());
                if (!m_bDistributionNumberFetched || !m_bDistributionSizeFetched)
                {
                    cynotor.ng.logtrace.Log("No distribution or distribution size received yet. Cannot start session.");
                    SystemReferenceSession = null;
                    return false;
                }
                Private.Portal portal = SystemReferencePortal as Private.Portal;
                if (null != portal && portal.m_dicDistributions.Count > 0)
                {
                    int iDistributionNumber;
                    if (GetDistributionNumber(SystemReferencePortal, iDistributionSpecifier, eDistributionSpecifier, out iDistributionNumber))
                    {
                        Private.Distribution distribution = portal.GetDistribution(iDistributionNumber);
                        if (null != distribution)
                        {
                            Private.Instance instance = distribution.GetInstance(true);
                            if (null != instance)
                            {
                                if (1 < portal.m_iDistinctRemoteApplicationCount)
                                {
                                    SendMultipleDistinctRemoteAppsFcr(portal.m_iDistinctRemoteApplicationCount, instance.RemoteApplicationName);
                                }
                                Private.Session session = new Private.Session(instance, true);
                                session.m_pISession = ISession;
                                session.m_pClientReference = ClientReference;
                                session.m_pDistributionNumber = iDistributionNumber;
                                instance.StartClientSession(session, Message);
                                session.StoreMessage();
                                SystemReferenceSession = session;
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "SystemReferenceSession = {0}", SystemReferenceSession.GetHashCode());
                                return true;
                            }                        
                        }
                        cynotor.ng.logtrace.Log("Unable to start session for distribution {0} on configured connection {1}", iDistributionNumber, portal.m_sConfiguredConnectionName);
                    }
                }
                else
                {
                    cynotor.ng.logtrace.Log("Unable to start session, portal was not started");
                }
                SystemReferenceSession = null;
                return false;
            }
        }
        /// <summary>
        /// Binary-field form of the int-specifier start. Apart from the message type and
        /// StartClientSession overload, it is the same as the CMessage form above.
        /// </summary>
        public bool StartSession(object SystemReferencePortal, 
                                        int iDistributionSpecifier,
                                        EDistributionSpecifier eDistributionSpecifier,
                                        Cynotor.Ng.Messaging.CBinaryField Message,
                                        ISession ISession,
                                        object ClientReference,
                                        out object SystemReferenceSession,
                                        MessageTypeEnum messagetype = MessageTypeEnum.Unknown)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());
                if (!m_bDistributionNumberFetched || !m_bDistributionSizeFetched)
                {
                    cynotor.ng.logtrace.Log("No distribution or distribution size received yet. Cannot start session.");
                    SystemReferenceSession = null;
                    return false;
                }
                Private.Portal portal = SystemReferencePortal as Private.Portal;
                if (null != portal && portal.m_dicDistributions.Count > 0)
                {
                    int iDistributionNumber;
                    if (GetDistributionNumber(SystemReferencePortal, iDistributionSpecifier, eDistributionSpecifier, out iDistributionNumber))
                    {
                        Private.Distribution distribution = portal.GetDistribution(iDistributionNumber);
                        if (null != distribution)
                        {
                            Private.Instance instance = distribution.GetInstance(true);
                            if (null != instance)
                            {
                                if (1 < portal.m_iDistinctRemoteApplicationCount)
                                {
                                    SendMultipleDistinctRemoteAppsFcr(portal.m_iDistinctRemoteApplicationCount, instance.RemoteApplicationName);
                                }
                                Private.Session session = new Private.Session(instance, true);
                                session.m_pISession = ISession;
                                session.m_pClientReference = ClientReference;
                                session.m_pDistributionNumber = iDistributionNumber;
                                instance.StartClientSession(session, Message, messagetype);
                                session.StoreMessage();
                                SystemReferenceSession = session;
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "SystemReferenceSession = {0}", SystemReferenceSession.GetHashCode());
                                return true;
                            }                        
                        }
                        cynotor.ng.logtrace.Log("Unable to start session for distribution {0} on configured connection {1}", iDistributionNumber, portal.m_sConfiguredConnectionName);
                    }
                }
                else
                {
                    cynotor.ng.logtrace.Log("Unable to start session, portal was not started");
                }
                SystemReferenceSession = null;
                return false;
            }
        }
        /// <summary>
        /// Long-specifier form. Modulo works on the full 64-bit value before narrowing to int, so a
        /// specifier above Int32.MaxValue still maps into the size range.
        /// </summary>
        public bool StartSession(object SystemReferencePortal, 
                                     long lDistributionSpecifier,
                                     EDistributionSpecifier eDistributionSpecifier,
                                    Cynotor.Ng.Messaging.CMessage Message,
                                    ISession ISession,
                                    object ClientReference,
                                    out object SystemReferenceSession)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());
                if (!m_bDistributionNumberFetched || !m_bDistributionSizeFetched)
                {
                    cynotor.ng.logtrace.Log("No distribution or distribution size received yet. Cannot start session.");
                    SystemReferenceSession = null;
                    return false;
                }
                Private.Portal portal = SystemReferencePortal as Private.Portal;
                if (null != portal && portal.m_dicDistributions.Count > 0)
                {
                    int iDistributionNumber;
                    if (GetDistributionNumber(SystemReferencePortal, lDistributionSpecifier, eDistributionSpecifier, out iDistributionNumber))
                    {
                        Private.Distribution distribution = portal.GetDistribution(iDistributionNumber);
                        if (null != distribution)
                        {
                            Private.Instance instance = distribution.GetInstance(true);
                            if (null != instance)
                            {
                                if (1 < portal.m_iDistinctRemoteApplicationCount)
                                {
                                    SendMultipleDistinctRemoteAppsFcr(portal.m_iDistinctRemoteApplicationCount, instance.RemoteApplicationName);
                                }
                                Private.Session session = new Private.Session(instance, true);
                                session.m_pISession = ISession;
                                session.m_pClientReference = ClientReference;
                                session.m_pDistributionNumber = iDistributionNumber;
                                instance.StartClientSession(session, Message);
                                session.StoreMessage();
                                SystemReferenceSession = session;
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "SystemReferenceSession = {0}", SystemReferenceSession.GetHashCode());
                                return true;
                            }                        
                        }
                        cynotor.ng.logtrace.Log("Unable to start session for distribution {0} on configured connection {1}", iDistributionNumber, portal.m_sConfiguredConnectionName);
                    }
                }
                else
                {
                    cynotor.ng.logtrace.Log("Unable to start session, portal was not started");
                }
                SystemReferenceSession = null;
                return false;
            }
        }
        /// <summary>
        /// Binary-field form of the long-specifier start. The distribution number is computed,
        /// stored on the session and used for lookup, exactly as in the other specifier forms.
        /// </summary>
        public bool StartSession(object SystemReferencePortal, 
                                    long lDistributionSpecifier,
                                     EDistributionSpecifier eDistributionSpecifier,
                                     Cynotor.Ng.Messaging.CBinaryField Message,
                                     ISession ISession,
                                     object ClientReference,
                                     out object SystemReferenceSession,
                                     MessageTypeEnum messagetype = MessageTypeEnum.Unknown)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());
                if (!m_bDistributionNumberFetched || !m_bDistributionSizeFetched)
                {
                    cynotor.ng.logtrace.Log("No distribution or distribution size received yet. Cannot start session.");
                    SystemReferenceSession = null;
                    return false;
                }
                Private.Portal portal = SystemReferencePortal as Private.Portal;
                if (null != portal && portal.m_dicDistributions.Count > 0)
                {
                    int iDistributionNumber;
                    if (GetDistributionNumber(SystemReferencePortal, lDistributionSpecifier, eDistributionSpecifier, out iDistributionNumber))
                    {
                        Private.Distribution distribution = portal.GetDistribution(iDistributionNumber);
                        if (null != distribution)
                        {
                            Private.Instance instance = distribution.GetInstance(true);
                            if (null != instance)
                            {
                                if (1 < portal.m_iDistinctRemoteApplicationCount)
                                {
                                    SendMultipleDistinctRemoteAppsFcr(portal.m_iDistinctRemoteApplicationCount, instance.RemoteApplicationName);
                                }
                                Private.Session session = new Private.Session(instance, true);
                                session.m_pISession = ISession;
                                session.m_pClientReference = ClientReference;
                                session.m_pDistributionNumber = iDistributionNumber;
                                instance.StartClientSession(session, Message, messagetype);
                                session.StoreMessage();
                                SystemReferenceSession = session;
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "SystemReferenceSession = {0}", SystemReferenceSession.GetHashCode());
                                return true;
                            }                        
                        }
                        cynotor.ng.logtrace.Log("Unable to start session for distribution {0} on configured connection {1}", iDistributionNumber, portal.m_sConfiguredConnectionName);
                    }
                }
                else
                {
                    cynotor.ng.logtrace.Log("Unable to start session, portal was not started");
                }
                SystemReferenceSession = null;
                return false;
            }
        }
        /// <summary>
        /// Targets one remote instance by computer, application and instance name instead of by
        /// distribution. The distribution number recorded on the session is the one of the
        /// distribution the found instance belongs to.
        /// </summary>
        public bool StartSession(object SystemReferencePortal, 
                                    string sComputerName,
                                    string sApplication,
                                    string sInstance,
                                    Cynotor.Ng.Messaging.CBinaryField Message,
                                    ISession ISession,
                                    object ClientReference,
                                    out object SystemReferenceSession,
                                      MessageTypeEnum messagetype = MessageTypeEnum.Unknown)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "ComputerName         ", sComputerName);
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "Application          ", sApplication);
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "Instance             ", sInstance);            

                if(!m_bDistributionNumberFetched || !m_bDistributionSizeFetched)
                {
                    cynotor.ng.logtrace.Log("No distribution or distribution size received yet. Cannot start session.");
                    SystemReferenceSession = null;
                    return false;
                }
                Private.Portal portal = SystemReferencePortal as Private.Portal;
                if (null != portal && portal.m_dicDistributions.Count > 0)
                {
                    // Searches the portal's list of instances that are up, comparing all three
                    // names case-insensitively and taking the first match. For example, "HOST1",
                    // "Orders" and "A" match an instance reporting "host1", "ORDERS" and "a".
                    Private.Instance instance = portal.m_lstAllInstancesThatAreUp.Where(
                        i => String.Equals(i.RemoteComputerName, sComputerName, StringComparison.InvariantCultureIgnoreCase)
                          && String.Equals(i.RemoteApplicationName, sApplication, StringComparison.InvariantCultureIgnoreCase)
                          && String.Equals(i.RemoteInstance, sInstance, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                    if (null != instance)
                    {
                        // The found instance's state is checked again. A match whose state is not
                        // eUp only logs and falls through to the null result without starting
                        // anything.
                        if (EState.eUp == instance.RemoteState)
                        {
                            if (1 < portal.m_iDistinctRemoteApplicationCount)
                            {
                                SendMultipleDistinctRemoteAppsFcr(portal.m_iDistinctRemoteApplicationCount, instance.RemoteApplicationName);
                            }
                            Private.Session session = new Private.Session(instance, true);
                            session.m_pISession = ISession;
                            session.m_pClientReference = ClientReference;
                            // The number comes from the instance's own distribution, so the caller
                            // does not need to know or compute it.
                            session.m_pDistributionNumber = instance.m_Distribution.m_iDistributionNumber;
                            instance.StartClientSession(session, Message, messagetype);
                            session.StoreMessage();
                            SystemReferenceSession = session;
                            cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "SystemReferenceSession = {0}", SystemReferenceSession.GetHashCode());
                            return true;
                        }
                        else
                        {
                            cynotor.ng.logtrace.Log("Remote instance is not accepting sessions");
                        }
                    }
                    else
                    {
                        // Logged when no instance in the up list matches all three names. The
                        // order in the text is application, instance, then computer.
                        cynotor.ng.logtrace.Log("Failed to start session: {0}[{1}] on {2} does not seem to be connected.", sApplication, sInstance, sComputerName);
                    }
                }
                else
                {
                    cynotor.ng.logtrace.Log("Unable to start session, portal was not started or Portal Reference is invalid");
                }
                SystemReferenceSession = null;
                return false;
            }
        }
        #endregion
        #region GetDistributionNumber
        /// <summary>
        /// Maps a string specifier to a distribution number in the range of the portal's configured
        /// remote distribution size. The out value is -1 whenever false is returned. The portal
        /// must already hold distributions.
        /// </summary>
        public bool GetDistributionNumber(object SystemReferencePortal, 
                                                string sDistributionSpecifier,
                                                EDistributionSpecifier eDistributionSpecifier,
                                                out int iDistributionNumber)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                // Set first so that each return false leaves -1 in the out value, a number no
                // distribution lookup would match.
                iDistributionNumber = -1;
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "DistributionSpecifier", sDistributionSpecifier);
                Private.Portal Portal = SystemReferencePortal as Private.Portal;
                if (null != Portal)
                {
                    // Zero distributions means no connection has identified itself yet. In that
                    // case no number is computed, even though the specifier alone would allow it.
                    if (0 < Portal.m_dicDistributions.Count)
                    {
                        switch (eDistributionSpecifier)
                        {
                            case EDistributionSpecifier.eMD5:
                                // The specifier is lowercased, MD5-hashed, and the unsigned UHash1
                                // is reduced by the size. For example, a UHash1 of 29 with size 8
                                // gives 5. Lowercasing makes "User1" and "user1" land together.
                                iDistributionNumber = (int)(cynotor.ng.encryption.md5.Get(sDistributionSpecifier.ToLower()).UHash1 % (ulong)Portal.m_iActualConfiguredRemoteDistributionSize);
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "MD5 DistributionNumber: {0}", iDistributionNumber);
                                return true;
                            case EDistributionSpecifier.eUserServer:
                                // The BKDR hash is taken over the specifier exactly as given,
                                // without lowercasing, so unlike MD5 "User1" and "user1" can give
                                // different numbers. The hash is converted through ulong and long
                                // before the remainder by the size.
                                iDistributionNumber = (int)((long)(ulong)HashFunctions.GetHash(HashFunctions.EHashMethod.eBKDRHash, sDistributionSpecifier) % Portal.m_iActualConfiguredRemoteDistributionSize);
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "UserServer DistributionNumber: {0}", iDistributionNumber);
                                return true;
                            case EDistributionSpecifier.eModulo:
                                Int64 lHelp = -1;
                                // Only text that parses as an Int64 is accepted. "1234" with size
                                // 10 gives distribution 4, while "abc" fails to parse and falls to
                                // the trace below.
                                if (Int64.TryParse(sDistributionSpecifier, out lHelp))
                                {
                                    iDistributionNumber = (int)(lHelp % Portal.m_iActualConfiguredRemoteDistributionSize);
                                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Modulo DistributionNumber: {0}", iDistributionNumber);
                                    return true;
                                }
                                // After the trace, break leaves the switch with the out value
                                // still -1, so the method returns false.
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Modulo distribution can only be used with Int32 or Int64 values, value received: {0}", sDistributionSpecifier);
                                break;
                            default:
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Unknown distribution specifier: {0}", eDistributionSpecifier);
                                break;
                        }                    
                    }
                    else
                    {
                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "No connection has sent identification yet");
                    }
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "SystemReference is not valid");
                }
                // Shared exit for an unusable handle, a portal without distributions, an
                // unparsable modulo value and an unknown specifier kind. The out value is -1 in
                // each case.
                return false;
            }
        }
        /// <summary>
        /// Int form of the mapping. The hash methods use the decimal text of the number, so 42
        /// gives the same distribution here as "42" in the string overload under every method.
        /// </summary>
        public bool GetDistributionNumber(object SystemReferencePortal, 
                                                int iDistributionSpecifier,
                                                EDistributionSpecifier eDistributionSpecifier,
                                                out int iDistributionNumber)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                iDistributionNumber = -1;
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "DistributionSpecifier", iDistributionSpecifier);
                Private.Portal Portal = SystemReferencePortal as Private.Portal;
                if (null != Portal)
                {
                    if (0 < Portal.m_dicDistributions.Count)
                    {
                        switch (eDistributionSpecifier)
                        {
                            case EDistributionSpecifier.eMD5:
                                // ToLower has no effect on decimal digits or a minus sign. It is
                                // kept so the hashed text matches what the string overload would
                                // hash for the same digits.
                                iDistributionNumber = (int)(cynotor.ng.encryption.md5.Get(iDistributionSpecifier.ToString().ToLower()).UHash1 % (ulong)Portal.m_iActualConfiguredRemoteDistributionSize);
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "MD5 DistributionNumber: {0}", iDistributionNumber);
                                return true;
                            case EDistributionSpecifier.eUserServer:
                                iDistributionNumber = (int)((long)(ulong)HashFunctions.GetHash(HashFunctions.EHashMethod.eBKDRHash, iDistributionSpecifier.ToString()) % Portal.m_iActualConfiguredRemoteDistributionSize);
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "UserServer DistributionNumber: {0}", iDistributionNumber);
                                return true;
                            case EDistributionSpecifier.eModulo:
                                // No parsing step is needed, so for a portal with distributions
                                // the modulo case always succeeds here. With size 8, 42 gives 2.
                                iDistributionNumber = iDistributionSpecifier % Portal.m_iActualConfiguredRemoteDistributionSize;
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Modulo DistributionNumber: {0}", iDistributionNumber);
                                return true;
                            default:
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Unknown distribution specifier: {0}", eDistributionSpecifier);
                                break;
                        }                    
                    }
                    else
                    {
                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "No connection has sent identification yet");
                    }
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "SystemReference is not valid");
                }
                return false;
            }
        }
        /// <summary>
        /// Long form of the mapping. It follows the int form, except that modulo narrows to int
        /// only after taking the remainder.
        /// </summary>
        public bool GetDistributionNumber(object SystemReferencePortal, 
                                               long lDistributionSpecifier,
                                               EDistributionSpecifier eDistributionSpecifier,
                                               out int iDistributionNumber)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                iDistributionNumber = -1;
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "DistributionSpecifier", lDistributionSpecifier);
                Private.Portal Portal = SystemReferencePortal as Private.Portal;
                if (null != Portal)
                {
                    if (0 < Portal.m_dicDistributions.Count)
                    {
                        switch (eDistributionSpecifier)
                        {
                            case EDistributionSpecifier.eMD5:
                                iDistributionNumber = (int)(cynotor.ng.encryption.md5.Get(lDistributionSpecifier.ToString().ToLower()).UHash1 % (ulong)Portal.m_iActualConfiguredRemoteDistributionSize);
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "MD5 DistributionNumber: {0}", iDistributionNumber);
                                return true;
                            case EDistributionSpecifier.eUserServer:
                                iDistributionNumber = (int)((long)(ulong)HashFunctions.GetHash(HashFunctions.EHashMethod.eBKDRHash, lDistributionSpecifier.ToString()) % Portal.m_iActualConfiguredRemoteDistributionSize);
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "UserServer DistributionNumber: {0}", iDistributionNumber);
                                return true;
                            case EDistributionSpecifier.eModulo:
                                // Taking the remainder before the cast keeps the result below the
                                // size. 5000000003 with size 10 gives 3, whereas casting first
                                // would truncate the long.
                                iDistributionNumber = (int)(lDistributionSpecifier % Portal.m_iActualConfiguredRemoteDistributionSize);
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Modulo DistributionNumber: {0}", iDistributionNumber);
                                return true;
                            default:
                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "Unknown distribution specifier: {0}", eDistributionSpecifier);
                                break;
                        }                    
                    }
                    else
                    {
                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "No connection has sent identification yet");
                    }
                }
                else
                {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Portal, "SystemReference is not valid");
                }
                return false;
            }
        }
        #endregion
        #region StartAcceptingSessions / StopAcceptingSessions
        /// <summary>
        /// The accepter is stored on the portal before accepting starts, so it is already in place
        /// for the first incoming session. A handle that is not a portal is ignored, but it must
        /// not be null, because it is traced by hash code.
        /// </summary>
        public void StartAcceptingSessions(object SystemReferencePortal, ISessionAccepter ISessionAccepter)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());
                Private.Portal portal = SystemReferencePortal as Private.Portal;
                if (null != portal)
                {
                    portal.m_ISessionAccepter = ISessionAccepter;
                    portal.StartAcceptingSessions();
                }
            }
        }
        /// <summary>
        /// Stops accepting on the portal without clearing the stored accepter. A later
        /// StartAcceptingSessions call replaces it anyway.
        /// </summary>
        public void StopAcceptingSessions(object SystemReferencePortal)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());
                Private.Portal portal = SystemReferencePortal as Private.Portal;
                if (null != portal)
                {
                    portal.StopAcceptingSessions();
                }            
            }
        }
        #endregion
        #region IsAcceptingSessionsLocal / IsAcceptingSessionsRemote
        /// <summary>
        /// Returns false for null or foreign handles instead of throwing, and otherwise reports
        /// whether the portal's local state is eUp.
        /// </summary>
        public bool IsAcceptingSessionsLocal(object SystemReferencePortal)
        {
            Private.Portal portal = SystemReferencePortal as Private.Portal;
            return(null != portal && EState.eUp == portal.m_eLocalState);
        }
        /// <summary>
        /// Same pattern for the portal's aggregate remote state. This says nothing about any single
        /// remote instance.
        /// </summary>
        public bool IsAcceptingSessionsRemote(object SystemReferencePortal)
        {
            Private.Portal portal = SystemReferencePortal as Private.Portal;
            return(null != portal && EState.eUp == portal.m_eRemoteState);
        }
        /// <summary>
        /// Checks one remote instance by the same case-insensitive triple search that the named
        /// StartSession overload uses. It is false when the handle is unusable, the portal has no
        /// distributions, or no up instance matches.
        /// </summary>
        public bool IsAcceptingSessionsRemote(object SystemReferencePortal,
                                              string sComputerName,
                                              string sApplication,
                                              string sInstance)
        {
            Private.Portal portal = SystemReferencePortal as Private.Portal;
            if (null != portal && portal.m_dicDistributions.Count > 0)
            {
                Private.Instance instance = portal.m_lstAllInstancesThatAreUp.Where(
                    i => string.Equals(i.RemoteComputerName, sComputerName, StringComparison.InvariantCultureIgnoreCase)
                      && string.Equals(i.RemoteApplicationName, sApplication, StringComparison.InvariantCultureIgnoreCase)
                      && String.Equals(i.RemoteInstance, sInstance, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                // The search already runs over the list of instances that are up, yet the found
                // instance's state is read again and returned as the answer.
                if (instance != null)
                {
                    return instance.RemoteState == EState.eUp;
                }
            }
            return false;
        }
        #endregion
        #region GetStats / GetInstancesForDistribution
        /// <summary>
        /// Counts distributions and instances of one portal and how many of each are in state eUp.
        /// For a null or foreign handle the counters stay as the new TStatsDistributionInfo was
        /// created. No lock is taken here.
        /// </summary>
        public TStatsDistributionInfo GetStats(object SystemReferencePortal)
        {
            TStatsDistributionInfo Stats = new TStatsDistributionInfo();
            Private.Portal portal = SystemReferencePortal as Private.Portal;
            if (null != portal)
            {
                // Example: two distributions, one eUp, holding three and two instances of which
                // four are eUp, give totals of 2, 1, 5 and 4 in the order of the four counters.
                foreach (KeyValuePair<int, Private.Distribution> Distribution in portal.m_dicDistributions)
                {
                    ++Stats.uiTotalDistributions;
                    if (EState.eUp == Distribution.Value.m_eRemoteState)
                    {
                        ++Stats.uiDistributionsThatAreAcceptingSessions;
                    }
                    foreach (Cynotor.Ng.PortalV2.Private.Instance Instance in Distribution.Value.m_lstSortedInstances)
                    {
                        ++Stats.uiTotalInstances;
                        if (EState.eUp == Instance.RemoteState)
                        {
                            ++Stats.uiInstancesThatAreAcceptingSessions;
                        }
                    }
                }
            }
            return (Stats);        
        }
        /// <summary>
        /// Resolves the specifier to a distribution with GetDistributionNumber and returns that
        /// distribution's sorted instances. When the handle, the mapping or the lookup fails, the
        /// out value is null and the result is false.
        /// </summary>
        public bool GetInstancesForDistribution(object SystemReferencePortal,
                                                string sDistributionSpecifier,
                                                EDistributionSpecifier eDistributionSpecifier,
                                                out IEnumerable<Cynotor.Ng.PortalV2.Private.Instance> Instances)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "SystemReferencePortal", SystemReferencePortal.GetHashCode());
                Private.Portal portal = SystemReferencePortal as Private.Portal;
                int iDistributionNumber;
                // The distribution count is checked here before the mapping. Evaluation stops at
                // the first false term, so GetDistributionNumber is not called for an unusable
                // handle or an empty portal.
                if (null != portal && portal.m_dicDistributions.Count > 0 && GetDistributionNumber(SystemReferencePortal, sDistributionSpecifier, eDistributionSpecifier, out iDistributionNumber))
                {
                    Private.Distribution distribution = portal.GetDistribution(iDistributionNumber);
                    if (null != distribution)
                    {                                    
                        // The instances are copied into a new list. The caller can keep and
                        // enumerate the result while the distribution's own sorted list changes
                        // later.
                        Instances = new List<Cynotor.Ng.PortalV2.Private.Instance>(distribution.m_lstSortedInstances);
                        return true;
                    }
                }
                Instances = null;
                return(false);
            }
        }
        #endregion
        #region FetchDistribution interface
        /// <summary>
        /// Records a fetched distribution number and priority. Repeating values are ignored after
        /// the first call. A real change triggers an identification resend on every portal, but
        /// only once the size is also known.
        /// </summary>
        void Private.IFetchDistribution.NewDistribution(int iDistribution, int iPriority)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                // Example: the first call (3, 1) always records. A repeat of (3, 1) does nothing,
                // while (3, 2) records again because the priority changed.
                if(false == m_bDistributionNumberFetched || m_iDistributionNumber != iDistribution || m_iPriority != iPriority)
                {
                    m_bDistributionNumberFetched = true;
                    m_iDistributionNumber = iDistribution;
                    m_iPriority = iPriority;
                    // If the size has not arrived yet, no resend happens here. The later size
                    // callback sends instead, so identifications go out only after both values
                    // exist.
                    if(m_bDistributionSizeFetched)
                    {
                        foreach(Private.Portal Portal in m_lstPortals)
                        {
                            Portal.SendIdentifications();
                        }
                    }
                }
            }
        }
        #endregion
        #region FetchDistributionSize interface
        /// <summary>
        /// Counterpart of NewDistribution for the size. It records only the first value or a
        /// changed value, and whichever of the two callbacks completes the pair triggers the
        /// resend.
        /// </summary>
        void Private.IFetchDistributionSize.NewDistributionSize(int iDistributionSize)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "iDistrubutionSize         ", iDistributionSize);
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "m_bDistributionSizeFetched", m_bDistributionSizeFetched);
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Portal, "m_iDistributionSize       ", m_iDistributionSize);
                // A repeated size leaves everything untouched and sends nothing. A change from 4
                // to 8 records 8 and resends when the number is already known.
                if (!m_bDistributionSizeFetched || m_iDistributionSize != iDistributionSize)
                {
                    m_bDistributionSizeFetched = true;
                    m_iDistributionSize = iDistributionSize;
                    // Resends go to portals in list order, synchronously within this callback.
                    if (m_bDistributionNumberFetched)
                    {
                        foreach (Private.Portal Portal in m_lstPortals)
                        {
                            Portal.SendIdentifications();
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Finds the remote identity behind a connection reference within the portal whose
        /// configured name matches case-insensitively. All four out strings are null when the
        /// portal or connection is not found.
        /// </summary>
        internal bool GetIdentification(string sConfiguredConnectionName,
                                        object systemReferenceConnection,
                                        out string sComputerName,
                                        out string sApplicationName,
                                        out string sInstance,
                                        out string sVersion)
        {
            // Only the first portal with a matching name is searched, so a second portal with the
            // same name in a different case is never consulted.
            Cynotor.Ng.PortalV2.Private.Portal portal = m_lstPortals.Where(p => string.Compare(p.m_sConfiguredConnectionName, sConfiguredConnectionName, true) == 0).FirstOrDefault();
            if (portal != null)
            {
                foreach (Private.Distribution Distribution in portal.m_dicDistributions.Values)
                {
                    foreach (Cynotor.Ng.PortalV2.Private.Instance Instance in Distribution.m_lstSortedInstances)
                    {
                        // The connection reference is compared by identity, so it must be the same
                        // object that the connection holds. Instances with no connection are
                        // skipped.
                        if (Instance._Connection != null && Instance._Connection.SystemReference == systemReferenceConnection)
                        {
                            sComputerName = Instance.RemoteComputerName;
                            sApplicationName = Instance.RemoteApplicationName;
                            sInstance = Instance.RemoteInstance;
                            sVersion = Instance.RemoteVersion;
                            return true;
                        }
                    }
                }
            }
            sComputerName = null;
            sApplicationName = null;
            sInstance = null;
            sVersion = null;
            return(false);
        }
        /// <summary>
        /// Returns the configured connection name given at Start, which may itself be null, or null
        /// for a handle that is not a portal.
        /// </summary>
        public string GetPortalName(object SystemReferencePortal)
        {
            Cynotor.Ng.PortalV2.Private.Portal portal = SystemReferencePortal as Private.Portal;
            if (portal != null)
            {
                return portal.m_sConfiguredConnectionName;
            }
            return null;
        }
        /// <summary>
        /// Builds a repeating configuration-error status carrying the remote application name and a
        /// key field describing the count, and sends it through the fcr channel. Each session start
        /// that sees several distinct remote applications sends one.
        /// </summary>
        private void SendMultipleDistinctRemoteAppsFcr(int DistinctRemoteApplicationCount,
                                                     string ApplicationName)
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                StatusMessage Status = new StatusMessage(StatusInterfaceData.EErrorType.eRepeating,
                                                         StatusInterfaceData.EError.eErrorConfigurationError);

                Status.AddField(StatusInterfaceData.EField.eFieldAppName, ApplicationName);
                // The count is formatted into the key field's text, so 3 reads "Multiple (3)
                // distinct remote applications while starting a session".
                Status.AddKeyField(StatusInterfaceData.EField.eFieldMessageQueueErrorDescription, string.Format("Multiple ({0}) distinct remote applications while starting a session", DistinctRemoteApplicationCount));
                cynotor.ng.fcr.Send(Status);
            }
        }
        #endregion

        /// <summary>
        /// Writes every session known to every portal to the trace. It walks portals, then
        /// distributions, then sorted instances, and traces each instance's received sessions
        /// before its started ones.
        /// </summary>
        public void TraceAllActiveSessions()
        {
            using (Cynotor.Ng.LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.Portal, this))
            {
                foreach (Private.Portal PortalIt in this.m_lstPortals)
                {
                    foreach (Private.Distribution DistributionIt in PortalIt.m_dicDistributions.Values)
                    {
                        foreach (Private.Instance InstanceIt in DistributionIt.m_lstSortedInstances)
                        {
                            // Both session collections are enumerated through their Values, so
                            // only the session objects are traced, not their keys.
                            foreach (Private.Session SessionIt in InstanceIt.m_lstSessionsReceived.Values)
                            {
                                SessionIt.Trace();
                            }

                            foreach (Private.Session SessionIt in InstanceIt.m_lstSessionsStarted.Values)
                            {
                                SessionIt.Trace();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The static initialiser runs once before the first use of Instance and builds the only
        /// Portal object, whose field initialisers fetch the other singletons during that
        /// construction.
        /// </summary>
        private static readonly Portal _instance = new Portal();
    }
}
