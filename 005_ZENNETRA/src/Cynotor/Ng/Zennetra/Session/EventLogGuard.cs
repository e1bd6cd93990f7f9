namespace Cynotor.Ng.Zennetra.Session
{
    using System;
    using Cynotor.Ng.LogTrace;

    /// <summary>
    /// Opens the EventLogGuard module (006) for one machine. The module asks for a net use to the
    /// machine, which this session makes with the machine's credentials; when the module's window
    /// is closed and it has stopped, the session reports Success and ends.
    /// </summary>
    class EventLogGuard : Session, global::EventLogGuardModule.IEventLogGuardModule, ZENNETRA.Core.INetUse
    {
        private object _ClientReference;
        private IEventLogGuard _iEventLogGuard;
        private global::EventLogGuardModule.EventLogGuardModule _Module;
        private int _sessionId;
        private bool _Canceled;

        public String NameOrIpAddress { get; set; }
        public String IpAddress { get; set; }
        public String UserName { get; set; }
        public String Password { get; set; }

        public EventLogGuard(object ClientReference, IEventLogGuard iEventLogGuard)
        {
            _ClientReference = ClientReference;
            _iEventLogGuard = iEventLogGuard;
        }

        protected override void Start(int id)
        {
            _sessionId = id;
            using (CLogTrace.FunctionEntry(0, NameOrIpAddress))
            {
                _Module = new global::EventLogGuardModule.EventLogGuardModule(this, NameOrIpAddress, IpAddress);
                _Module.Start();
            }
        }

        /// <summary>
        /// The module's window stays open; only the end of the session is no longer reported.
        /// </summary>
        public override void Cancel()
        {
            _Canceled = true;
        }

        void global::EventLogGuardModule.IEventLogGuardModule.IEventLogGuardModuleCreateNetUse(global::EventLogGuardModule.EventLogGuardModule Module, string MachineName)
        {
            using (CLogTrace.FunctionEntry(0, MachineName))
            {
                Object t;
                NetUseHub.NetUseRegistry.netuse.Start((ZENNETRA.Core.INetUse)this, Module, out t, MachineName, UserName, Password);
            }
        }

        void global::EventLogGuardModule.IEventLogGuardModule.IEventLogGuardModuleStopped(global::EventLogGuardModule.EventLogGuardModule Module)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0, NameOrIpAddress))
                {
                    finished = true;
                    if (_Canceled)
                        return;
                    _iEventLogGuard.Success(_ClientReference);
                    Finished(_sessionId);
                }
            }
        }

        void ZENNETRA.Core.INetUse.INetUseSuccess()
        {
            using (CLogTrace.FunctionEntry(0, NameOrIpAddress))
            {
                _Module.NetUseCreateSuccess();
            }
        }

        void ZENNETRA.Core.INetUse.INetUseError(string error)
        {
            using (CLogTrace.FunctionEntry(0, NameOrIpAddress))
            {
                cynotor.ng.logtrace.Log("Net use to {0} failed: {1}", NameOrIpAddress, error);
                _Module.NetUseCreateFailed();
            }
        }
    }
}
