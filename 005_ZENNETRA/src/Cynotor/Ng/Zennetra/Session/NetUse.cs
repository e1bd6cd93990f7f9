/*
 * Opens a network connection to a host as a session: ping NameOrIpAddress, then ask
 * NetUseHub.NetUseRegistry.netuse to connect with username and password, and on success open the
 * drive for sharename and path, report success and record the host in
 * ThreadsThatAreBusy.OpenendNetuseList. This object is the callback target of the ping, the netuse
 * call and the drive opener. None of its methods take the shared lock, and Cancel only sets
 * _Canceled, which the later callbacks check.
 */
using System;
using ZENNETRA.Data;
using System.Security;
using Cynotor.Ng.LogTrace;
using ZENNETRA.Core;
using System.Windows.Forms;
using Cynotor.Ng.Connections;


namespace Cynotor.Ng.Zennetra.Session
{
    class NetUse : Session, Connections.IPing, ZENNETRA.Core.INetUse, IOpenDrive
    {
        private object _ClientReference;        // The client reference
        private INetUse _iNetUse;               // The client interface

        private Connections.Ping _Ping = new Connections.Ping();
        private OpenDrive _OpenDrive = new OpenDrive();

        private int _sessionId = 0;
        private bool _Canceled;
        
        #region Constructor
        public NetUse(object ClientReference, INetUse iNetUse)
        {
            _ClientReference = ClientReference;
            _iNetUse = iNetUse;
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
	            // NameOrIpAddress must be set before Start; it is also the host connected to and
	            // recorded later.
	            _Ping.Start(NameOrIpAddress, 5, this);
            }
        }
        
        public override void Cancel()
        {
            _Canceled = true;
        }
        #endregion

        // Ping callback
        void Connections.IPing.IPing_Done(bool Success, System.Net.NetworkInformation.PingCompletedEventArgs e)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                if (Success)
                {
                    if (!_Canceled)
                    {   
                        Object t;
                        // The out value t is discarded; the outcome comes back through
                        // INetUseSuccess or INetUseError.
                        NetUseHub.NetUseRegistry.netuse.Start((ZENNETRA.Core.INetUse)this, null, out t, NameOrIpAddress, username, password);

                    }
                    else
                    {
                        finished = true;
                    }
                }
                else
                {
                    // Ping failure reports Unreachable and ends the session without checking
                    // _Canceled, so it runs after a cancel too.
                    finished = true;
                    _iNetUse.Error(_ClientReference, "Unreachable");
                    Finished(_sessionId);
                }
            }
        }

        void Connections.IPing.IPing_Error()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                if (!_Canceled)
                {
                    // When not canceled the ping error is ignored: nothing is reported and the
                    // session is not marked finished.
                    return;
                }
                else
                {
                    finished = true;
                    _Ping.Cancel();
                }
            }
        }


        void ZENNETRA.Core.INetUse.INetUseSuccess()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                if (!_Canceled)
                {
                    // Finished is called right after OpenDrive.Start returns, while the finished
                    // flag is set later by IOpenDrive_Done.
                    _OpenDrive.Start(NameOrIpAddress, sharename, path, this);
                    _iNetUse.Success(_ClientReference);

                    // The host is added to the shared list only after a successful connection.
                    ThreadsThatAreBusy.OpenendNetuseList.Add(NameOrIpAddress);

                    Finished(_sessionId);
                }
                else
                {
                    finished = true;
                }
            }
        }
        void ZENNETRA.Core.INetUse.INetUseError(string error)
        {
            using (CLogTrace.FunctionEntry(0))
            {
                // Marks the session finished; only when not canceled is the error reported and
                // Finished called.
                finished = true;

                if (!_Canceled)
                {
                    _iNetUse.Error(_ClientReference, error);
                    Finished(_sessionId);
                }
            }
        }

        void IOpenDrive.IOpenDrive_Done()
        {
            using (CLogTrace.FunctionEntry(0))
            {
                finished = true;
            }
        }

        void Connections.IPing.IPing_Status(System.Net.NetworkInformation.PingCompletedEventArgs e)
        {
            using (CLogTrace.FunctionEntry(0))
            {

            }
        }

        /// <summary>
        /// Set before Start; read by start, the ping callback and INetUseSuccess.
        /// </summary>
        public string NameOrIpAddress { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        /// <summary>
        /// sharename and path are passed to OpenDrive after the connection succeeds.
        /// </summary>
        public string sharename { get; set; }
        public string path { get; set; }        
        public Screen screen { get; set; }
    }
}
