/*
 * Runs the Cynotor.Ng.Connections.GSI helper as a session: Start hands it the address set through
 * NameOrIpAddress, with this object as callback target, and the IGSI callbacks mark the session
 * finished. IGSI_Done calls Finished only when not canceled, while IGSI_Error calls it in every
 * case. Cancel only sets a flag; it neither stops the helper nor takes the lock.
 */
using System.Linq;
using ZENNETRA.Data;
using System.Security;
using Cynotor.Ng.LogTrace;
using Microsoft.Win32.SafeHandles;
using Cynotor.Ng.Connections;


namespace Cynotor.Ng.Zennetra.Session
{
    class GSI : Session, IGSI
    {
        private Cynotor.Ng.Connections.GSI _GSI = new Cynotor.Ng.Connections.GSI();

        private string _NameOrIpAddress;        // The remote address
        private int _sessionId = 0;
        private bool _Canceled;

        #region Constructor
        public GSI()
        {
        }
        #endregion
                
        #region Session override logic
        protected override void Start(int id)
        {
            start(id);
        }

        private void start(int id)
        {
            _sessionId = id;
            using (CLogTrace.FunctionEntry(0))
            {
                // NameOrIpAddress must be set before Start; otherwise the helper receives null.
                _GSI.Start(_NameOrIpAddress, this);
            }
        }

        // Session must call this to notify that the Session is cancelled
        public override void Cancel()
        {
            _Canceled = true;
        }
        #endregion

        
        // CallBacks from helper classes
        #region CallBacks from helper classes
        void IGSI.IGSI_Done()
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    finished = true;

                    if (!_Canceled)
                    {
                        Finished(_sessionId);
                    }
                }
            }
        }
        void IGSI.IGSI_Error()
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    finished = true;
                    // Finished is called here even after a cancel, unlike IGSI_Done.
                    Finished(_sessionId);
                }
            }
        }

        /// <summary>
        /// Write-only; the stored value is read only by start.
        /// </summary>
        public string NameOrIpAddress { 
            set 
            { 
                _NameOrIpAddress = value; 
            } 
        }
        #endregion
    }
}
