/*
 * Removes a network connection to a host as a queued Session, without pinging first. Start hands
 * this object as the IDeleteNetUse callback to NetUseHub.NetUseRegistry.deltenetuse. On success
 * the client gets Success and the list gets Finished; on error only Finished is called. Both are
 * skipped after Cancel.
 */
namespace Cynotor.Ng.Zennetra.Session
{
    using System;
    using Cynotor.Ng.Connections;
    using ZENNETRA.Core;
    using Cynotor.Ng.LogTrace;

    class UnmapDrive : Session, IDeleteNetUse
    {
        private String _NameOrIpAddress;
        public String NameOrIpAddress
        {
            get { return _NameOrIpAddress; }
            set { _NameOrIpAddress = value; }
        }

        private object _ClientReference;
        private IUnmapDrive _iUnmapDrive;
        private int _sessionId;
        private bool _Canceled = false;

        public UnmapDrive(object ClientReference, IUnmapDrive iUnmapDrive)
        {
            _ClientReference = ClientReference;
            _iUnmapDrive = iUnmapDrive;
        }

        protected override void Start(int id)
        {
            start(id);
        }

        private void start(int id)
        {
            _sessionId = id;
            using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1, _NameOrIpAddress))
            {
                IDeleteNetUse i = this;
                Object o;
                // The out value is not used afterwards; the result comes back only through the
                // IDeleteNetUse callbacks.
                NetUseHub.NetUseRegistry.deltenetuse.Start(i, null, out o, _NameOrIpAddress);
            }
        }

        public override void Cancel()
        {
            _Canceled = true;
        }

        void IDeleteNetUse.IDeleteNetUseSuccess()
        {
            lock (cynotor.ng.synchronization)
            {
                using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
                {
                    finished = true;
                    // A cancelled unmap is marked finished but neither reports success nor frees
                    // the slot.
                    if (_Canceled)
                        return;
                    _iUnmapDrive.Success(_ClientReference);
                    Finished(_sessionId);
                }
            }
        }

        void IDeleteNetUse.IDeleteNetUseError(String error)
        {
            lock (cynotor.ng.synchronization)
            {
                using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
                {
                    finished = true;
                    // Once the return above has handled the cancelled case, the later check always
                    // passes; the client is not told of the error.
                    if (_Canceled)
                        return;
                    if (!_Canceled)
                        Finished(_sessionId);
                }
            }
        }
    }
}
