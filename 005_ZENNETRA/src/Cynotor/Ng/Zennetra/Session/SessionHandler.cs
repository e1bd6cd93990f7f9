/*
 * Provides the Session base class, a GetFileInfo session, and SessionList, which runs queued
 * sessions with a cap on how many run at once and an optional timer between rounds. SessionList
 * takes sessions from its own front, starts each with a rising id, and registers it in
 * ThreadsThatAreBusy.BusyThreads. A session calls Finished(id) on its ISession, which is the list.
 * The list counts these completions and, depending on the cap and pacing, either waits on a
 * CTimers timer or refills free slots at once. When the queue is empty and nothing is busy, it
 * reports ISessionList.Finished. Most of the callbacks serialize on cynotor.ng.synchronization.
 */
namespace Cynotor.Ng.Zennetra.Session
{
    using System;
    using System.Net.NetworkInformation;
    using Cynotor.Ng.Connections;
    using Connections = Cynotor.Ng.Connections;
    using Cynotor.Ng.Zennetra;
    using ZENNETRA.Data;
    using Cynotor.Ng.LogTrace;
    using Cynotor.Ng.TimersV2;

    /// <summary>
    /// Carries the progress text handed to client Status callbacks, such as "Pinging" or
    /// "Finished".
    /// </summary>
    internal class Status
    {
        public String status;
    }

    /// <summary>
    /// The public Start stores the ISession before calling the derived Start(id), so Finished works
    /// only after that call; before it, _iSession is null.
    /// </summary>
    public abstract class Session
    {
        /// <summary>
        /// Stamped by SessionList when the session starts; SessionList.cancel uses it to pick out
        /// this list's sessions among all busy ones.
        /// </summary>
        public int WindowID;
        /// <summary>
        /// Set by derived sessions when they reach an end state; cancel skips sessions where this
        /// is already true.
        /// </summary>
        public bool finished;
        private ISession _iSession;
        protected abstract void Start(int id);

        public abstract void Cancel();

        public void Start(ISession iSession, int id)
        {
            _iSession = iSession;
            Start(id);
        }

        protected void Finished(int id)
        {
            _iSession.Finished(id);
        }
    }

    internal class FileInfoEx : IComparable
    {
        public System.IO.FileInfo info;
        public String version;
        public string ip;
        public int id;
        /// <summary>
        /// Orders by session id, so sorting results gives start order. The argument must be a
        /// non-null FileInfoEx, or the cast or member access throws.
        /// </summary>
        public int CompareTo(Object obj)
        {
            FileInfoEx someone = (FileInfoEx)obj;
            return id.CompareTo(someone.id);
        }
    }

    /// <summary>
    /// Runs a chain of steps: ping, map the IPC$ share with the credentials, read information for
    /// file, then unmap. Each step is started from the previous step's success callback.
    /// </summary>
    internal class GetFileInfo : Session, Connections.IPing, IMapDrive, IUMapDrive, Connections.IGetFileInfo
    {
        private object _ClientReference;
        private IGetFileInfo _iGetFileInfo;
        public String NameOrIpAddress { get; set; }
        public String file { get; set; }
        public String username { get; set; }
        public String password { get; set; }

        private Connections.Ping _Ping = new Connections.Ping();
        private MapDrive _MapDrive = new MapDrive();
        private UMapDrive _UMapDrive = new UMapDrive();
        private Connections.GetFileInfo _GetFileInfo = new Connections.GetFileInfo();
        private int _sessionId;
        private bool _Canceled = false;

        public GetFileInfo(object ClientReference, IGetFileInfo iGetFileInfo)
        {
            _ClientReference = ClientReference;
            _iGetFileInfo = iGetFileInfo;
        }

        protected override void Start(int id)
        {
            start(id);
        } 

        private void start(int id)
        {
            _sessionId = id;
            // Reset here so a session reused for a new run does not look finished to cancel.
            finished = false;
            using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
            {
                Status s = new Status();
                s.status = "Pinging";
                _iGetFileInfo.Status(_ClientReference, s);
                _Ping.Start(NameOrIpAddress, 5, this);
            }
        }

        /// <summary>
        /// The "Cancelled" status is sent at once, and the step in flight sees _Canceled when its
        /// callback arrives.
        /// </summary>
        public override void Cancel()
        {
            _Canceled = true;
            Status s = new Status();
            s.status = "Cancelled";
            _iGetFileInfo.Status(_ClientReference, s);
        }

        void Connections.IPing.IPing_Done(bool Success, PingCompletedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
                {
                    if (Success)
                    {
                        if (!_Canceled)
                        {
                            Status s = new Status();
                            s.status = "Mapping drive";
                            _iGetFileInfo.Status(_ClientReference, s);
                            // IMapDrive_Done continues the chain once the share is mapped or fails
                            // to map.
                            _MapDrive.Start(NameOrIpAddress, @"IPC$", username, password, this);
                        }
                        else
                        {
                            finished = true;
                        }
                    }
                    else
                    {
                        finished = true;
                        // A cancelled session that turns out unreachable ends silently, with no
                        // error and no Finished call.
                        if (!_Canceled)
                        {
                            _iGetFileInfo.Error(_ClientReference, "Unreachable");
                            Finished(_sessionId);
                        }
                    }
                }
            }
        }

        void Connections.IPing.IPing_Error()
        {
            if (!_Canceled)
                return;
            finished = true;
            _Ping.Cancel();
        }

        /// <summary>
        /// If Cancel came after a successful map, the share is still unmapped so the connection is
        /// not left behind; the file is not read.
        /// </summary>
        void IMapDrive.IMapDrive_Done(bool success)
        {
            lock (cynotor.ng.synchronization)
            {
                using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
                {
                    if (success)
                    {
                        if (!_Canceled)
                        {
                            Status s = new Status();
                            s.status = "Aquiring file information";
                            _iGetFileInfo.Status(_ClientReference, s);
                            _GetFileInfo.Start(NameOrIpAddress, file, this);
                        }
                        else
                        {
                            _UMapDrive.Start(NameOrIpAddress, @"IPC$", this);
                        }
                    }
                    else
                    {
                        finished = true;
                        // After Cancel, a failed map is only marked finished; the client and list
                        // hear nothing.
                        if (_Canceled)
                            return;
                        _iGetFileInfo.Error(_ClientReference, "Failed to map drive");
                        Finished(_sessionId);
                    }
                }
            }
        }

        /// <summary>
        /// Runs without the lock and sends the fixed text "Access denied" instead of the error
        /// argument; it does not call Finished.
        /// </summary>
        void IMapDrive.IMapDrive_Error(string error)
        {
            if (_Canceled)
                return;
            finished = true;
            _iGetFileInfo.Error(_ClientReference, "Access denied");
        }

        /// <summary>
        /// Both branches start the unmap first, so the IPC$ mapping is released whatever the
        /// result. Only the branch that was not cancelled reports and frees the slot.
        /// </summary>
        void Connections.IGetFileInfo.IGetFileInfo_Done(FileInfoEx result)
        {
            lock (cynotor.ng.synchronization)
            {
                using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
                {
                    if (!_Canceled)
                    {
                        _UMapDrive.Start(NameOrIpAddress, @"IPC$", this);

                        if (result != null)
                        {
                            Status s = new Status();
                            s.status = "Finished";
                            _iGetFileInfo.Status(_ClientReference, s);
                            // Stamping host and session id lets the client match results to
                            // targets and sort them with CompareTo. For example, the third started
                            // session yields id 3.
                            result.ip = NameOrIpAddress;
                            result.id = _sessionId;
                            _iGetFileInfo.Success(_ClientReference, result);
                        }
                        else
                        {
                            _iGetFileInfo.Error(_ClientReference, NameOrIpAddress + "|Unable to fetch file information|" + _sessionId);
                        }
                        Finished(_sessionId);
                    }
                    else
                    {
                        _UMapDrive.Start(NameOrIpAddress, @"IPC$", this);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the connection layer's own error text, unlike IMapDrive_Error, and frees the
        /// slot unless cancelled.
        /// </summary>
        void Connections.IGetFileInfo.IGetFileInfo_Error(string error)
        {
            finished = true;
            if (_Canceled)
                return;
            _iGetFileInfo.Error(_ClientReference, error);
            Finished(_sessionId);
        }

        /// <summary>
        /// Runs without the lock and never calls Finished, because the reporting path has already
        /// freed the slot; a failed unmap only shows a status.
        /// </summary>
        void IUMapDrive.IUMapDrive_Done(bool Success)
        {
            using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
            {
                finished = true;

                if (Success)
                    return;

                if (!_Canceled)
                {
                    Status s = new Status();
                    s.status = "Drive not unmapped";
                    _iGetFileInfo.Status(_ClientReference, s);
                }
            }
        }

        void Connections.IPing.IPing_Status(PingCompletedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
                {
                }
            }
        }
    }

    /// <summary>
    /// The list itself is the queue of sessions not yet started; running ones move to BusyThreads.
    /// </summary>
    internal class SessionList : System.Collections.Generic.List<Session>, ISession, ITimers
    {
        private ISessionList _iSessionList;
        /// <summary>
        /// Slots currently held by started sessions; StartNextSessionIfAvailable gives back one
        /// slot per pending completion.
        /// </summary>
        private int _numberOfSessionThatAreBusy;
        private int _maximumNumberOfSessionsThatMayBeBusy;
        private int _windowID;
        private Object _clientReference;
        private int _id;
        private Object _timerReference;
        /// <summary>
        /// Completions received by Finished but not yet processed; they are handled in a batch and
        /// reset to 0 afterwards.
        /// </summary>
        private int _nrPendingSessions;
        private bool _canceled = false;
        /// <summary>
        /// Holds the timeout plus one, so a value above 1 means pacing was asked for. For example,
        /// timeout 0 gives 1 and timeout 500 gives 501, which becomes the timer length.
        /// </summary>
        private uint _timeout;

        /// <summary>
        /// Window 0 and no pacing.
        /// </summary>
        public void start(Object ClientReference, int maxSessions, ISessionList iSessionList)
        {
            start(ClientReference, maxSessions, iSessionList, 0, 0);
        }

        /// <summary>
        /// Fills up to maxSessions slots at once, with ids counting up from 1. For example, with 5
        /// queued and maxSessions 2, ids 1 and 2 start and 3 wait; with maxSessions 0 nothing
        /// starts.
        /// </summary>
        public void start(Object ClientReference, int maxSessions, ISessionList iSessionList, int WindowID, int timeout)
        {
            _iSessionList = iSessionList;
            _numberOfSessionThatAreBusy = 0;
            _maximumNumberOfSessionsThatMayBeBusy = maxSessions;
            _clientReference = ClientReference;
            _windowID = WindowID;
            _timeout = (uint)(timeout + 1);
            _canceled = false;
            _id = 1;
            using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
            {
                while (_numberOfSessionThatAreBusy < maxSessions && this.Count > 0)
                {
                    Session session;
                    session = this[0];
                    session.WindowID = _windowID;
                    this.RemoveAt(0);
                    session.Start(this, _id++);
                    // Registering globally lets cancel reach running sessions; entries are not
                    // removed here.
                    ThreadsThatAreBusy.BusyThreads.Add(session);
                    _numberOfSessionThatAreBusy++;
                }
            }
        }

        /// <summary>
        /// Stopping the pacing timer first keeps Expired from refilling slots, and _canceled then
        /// blocks StartNextSessionIfAvailable as well.
        /// </summary>
        public void cancel()
        {
            _canceled = true;
            if (_timerReference != null)
            {
                cynotor.ng.timersv2.Cancel(_timerReference);
                _timerReference = null;
            }
            lock (cynotor.ng.synchronization)
            {
                using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
                {
                    foreach (Session session in ThreadsThatAreBusy.BusyThreads)
                        if (session.WindowID == _windowID)
                            if (!session.finished)
                                session.Cancel();
                }
            }
        }
        /// <summary>
        /// With several slots and pacing, completions are held until every busy session has
        /// reported (busy equals pending); then one timer covers the batch, or, if the queue is
        /// empty, they are processed at once. Without pacing, each completion is processed at once.
        /// With a single slot, a timer runs between sessions whenever more are queued. For example,
        /// with max 3 and timeout 10, the third completion finds pending 3 equal to busy 3 and
        /// starts an 11-unit timer.
        /// </summary>
        void ISession.Finished(int id)
        {
            _nrPendingSessions++;
            if (_maximumNumberOfSessionsThatMayBeBusy > 1)
            {
                if (_timeout > 1)
                {
                    if (_numberOfSessionThatAreBusy == _nrPendingSessions)
                    {
                        if (this.Count > 0)
                        {
                            // The reference is kept so cancel can stop the timer; the session id
                            // travels as its client reference.
                            CTimers.Instance.Start(_timeout, this, id, out _timerReference);
                            return;
                        }
                        else
                            StartNextSessionIfAvailable();
                    }
                }
                else
                {
                    StartNextSessionIfAvailable();
                }
            }
            else
            {
                if (this.Count > 0)
                {
                    CTimers.Instance.Start(_timeout, this, id, out _timerReference);
                    return;
                }
                else
                    StartNextSessionIfAvailable();
            }
        }

        /// <summary>
        /// Clearing the reference first means a later cancel does not try to cancel a timer that
        /// has already fired.
        /// </summary>
        void ITimers.Expired(Object SystemReference, Object ClientReference)
        {
            _timerReference = null;
            StartNextSessionIfAvailable();
        }

        /// <summary>
        /// For each pending completion, frees a slot, then either reports the whole list finished
        /// or starts the next queued session. For example, with busy 2, pending 2 and 1 queued: i=0
        /// gives busy 1, starts one, busy 2; i=1 gives busy 1, queue empty, nothing more. When that
        /// last session ends: busy 0, so Finished is reported.
        /// </summary>
        private void StartNextSessionIfAvailable()
        {
            lock (cynotor.ng.synchronization)
            {
                using (var t = CLogTrace.FunctionEntry(E_TF.E_TF1))
                {
                    // After cancel, pending completions are left counted and nothing new starts.
                    if (_canceled == false)
                    {
                        for (int i = 0; i < _nrPendingSessions; i++)
                        {
                            _numberOfSessionThatAreBusy--;

                            if (this.Count == 0 && _numberOfSessionThatAreBusy == 0)
                            {
                                _iSessionList.Finished(_clientReference);
                                // continue skips the start check, which could not apply anyway
                                // with an empty queue.
                                continue;
                            }
                            if (this.Count > 0 && _numberOfSessionThatAreBusy < _maximumNumberOfSessionsThatMayBeBusy)
                            {
                                Session session;
                                session = this[0];
                                session.WindowID = _windowID;
                                this.RemoveAt(0);
                                session.Start(this, _id++);
                                ThreadsThatAreBusy.BusyThreads.Add(session);
                                _numberOfSessionThatAreBusy++;
                            }
                        }
                        _nrPendingSessions = 0;
                    }
                }
            }
        }
    }

}
