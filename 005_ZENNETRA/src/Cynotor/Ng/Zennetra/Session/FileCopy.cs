/*
 * Runs a copy session towards one remote host: the host is taken from the first entry's
 * Destination, pinged, its IPC$ share mapped with Username and Password, each entry copied or, if
 * IsDirectory, created as a directory, and the share unmapped. Each helper starts with this object
 * as callback target, and each callback picks the next step. FilesToCopy is a queue whose head is
 * the entry in flight; each Done or Error of a copy or directory creation removes the head and
 * calls CopyNextFileIfAvailable. Step states and Progress go to the IFileCopy client with the
 * stored client reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZENNETRA.Data;
using System.Security;
using Cynotor.Ng.LogTrace;
using Microsoft.Win32.SafeHandles;
using Cynotor.Ng.Connections;

namespace Cynotor.Ng.Zennetra.Session
{
    /// <summary>
    /// Implements the callback interfaces of the five helpers it drives; the finished flag and
    /// Finished(id) come from the Session base.
    /// </summary>
    class FileCopy : Session, Connections.IPing, IMapDrive, IUMapDrive, IFileCopyEx, ICreateDirectory
    {
        private object _ClientReference;        // The client reference
        private IFileCopy _iFileCopy;           // The client interface

        private Connections.Ping _Ping = new Connections.Ping();
        private MapDrive _MapDrive = new MapDrive();
        private UMapDrive _UMapDrive = new UMapDrive();
        private FileCopyEx _FileCopyEx = new FileCopyEx();
        private CreateDirectory _CreateDirectory = new CreateDirectory();

        /// <summary>
        /// Host segment of the first entry's Destination, set in start; used for the ping, map,
        /// unmap and trace context.
        /// </summary>
        private string _RemoteAddress;              // The remote address
        private int _sessionId = 0;
        private bool _Canceled;
        public bool OverwriteFiles { get; set; }

        /// <summary>
        /// Filled by the caller before Start and must hold at least one entry, because start reads
        /// index 0.
        /// </summary>
        public List<FileToCopy> FilesToCopy { get; set; }

        private int Id { get; set; }
        /// <summary>
        /// Percent of the current entry: 0 before each entry, the copy helper's percent during a
        /// copy, 100 when a file or directory completes.
        /// </summary>
        public double Progress { get; private set; }

        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// A non-empty password is passed through CSBase.Crypto.QDecryptAES before it is stored;
        /// null or empty is stored as given. Setting Password directly skips that step, and
        /// MapDrive receives whatever Password holds.
        /// </summary>
        public void SetCredentials(string username, string password)
        {
            Username = username;
            if (!string.IsNullOrEmpty(password))
                Password = CSBase.Crypto.QDecryptAES(password);
            else
                Password = password;
        }
        
        #region Constructor
        /// <summary>
        /// Only prepares an empty queue and stores the client; nothing runs until Start.
        /// </summary>
        public FileCopy(IFileCopy iFileCopy, object ClientReference)
        {
            FilesToCopy = new List<FileToCopy>();
            Progress = 0;
            Id = 0;
            _ClientReference = ClientReference;
            _iFileCopy = iFileCopy;
        }
        #endregion

        #region Session override logic
        protected override void Start(int id)
        {
            start(id);
        }
        
        public override void Cancel()
        {
            using (CLogTrace.FunctionEntry(0, _RemoteAddress))
            {
                lock (cynotor.ng.synchronization)
                {
                    _Canceled = true;
                }
                _FileCopyEx.Cancel();
            }
        }
        #endregion

        private void start(int id)
        {
            _sessionId = id;
            // Destination must be a UNC path: splitting \\srv\share\dir\f.txt on backslashes gives
            // "", "", srv, share, dir, f.txt, so s[2] is srv. Fewer than three segments makes s[2]
            // throw IndexOutOfRangeException, and an empty queue throws at FilesToCopy[0]. Only
            // the first entry's host is mapped; later entries are copied under that one mapping.
            string[] s = FilesToCopy[0].Destination.Split(new char[] { '\\' });
            _RemoteAddress = s[2];
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0, _RemoteAddress))
                {
                    // BUSY is reported before the ping starts; its result comes from IPing_Done.
                    _iFileCopy.Status(this, _ClientReference, "Pinging", FileSessionStatus.BUSY);
                    _Ping.Start(_RemoteAddress, 4, this);
                }
            }
        }

        // Ping callback
        void Connections.IPing.IPing_Done(bool Success, System.Net.NetworkInformation.PingCompletedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {                
                using (CLogTrace.FunctionEntry(0))
                {
                    // Success maps the share; failure ends the session with nothing to undo. After
                    // a cancel only finished is set.
                    if (Success)
                    {
                        if(!_Canceled)
                        {
                            _iFileCopy.Status(this, _ClientReference, "Pinging", FileSessionStatus.SUCCESS);
                            _iFileCopy.Status(this, _ClientReference, "Mapping drive", FileSessionStatus.BUSY);                            
                            _MapDrive.Start(_RemoteAddress, "IPC$", Username, Password, this);
                        }
                        else
                        {
                            finished = true;
                        }
                    }
                    else
                    {
                        finished = true;
                        if(!_Canceled)
                        {
                            _iFileCopy.Status(this, _ClientReference, "Pinging", FileSessionStatus.FAILED);
                            _iFileCopy.Status(this, _ClientReference, "Finished", FileSessionStatus.FINISHED_FAILED);
                            _iFileCopy.Error(this, _ClientReference, "Unreachable");
                            Finished(_sessionId);
                        }
                    }
                }
            }
        }

        void Connections.IPing.IPing_Error()
        {
            // Takes no lock. When not canceled only the error text is reported; finished stays
            // unset and Finished is not called.
            if (!_Canceled)
            {
                _iFileCopy.Error(this, _ClientReference, "Pinging failed");                
            }
            else
            {
                // After a cancel the session is marked finished and the ping helper is stopped.
                finished = true;
                _Ping.Cancel();
            }
        }

        void IMapDrive.IMapDrive_Done(bool success)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    if (success)
                    {
                        if (!_Canceled)
                        {
                            // A queue that is empty once the share is mapped is unmapped straight
                            // away, with no copy.
                            if (FilesToCopy.Count == 0)
                            {
                                _iFileCopy.Status(this, _ClientReference, "Mapping drive", FileSessionStatus.SUCCESS);
                                _UMapDrive.Start(_RemoteAddress, "IPC$", this);
                                _iFileCopy.Status(this, _ClientReference, "Unmapping drive", FileSessionStatus.BUSY);
                            }
                            else
                            {
                                // A directory head goes to CreateDirectory, whose callbacks
                                // advance the queue like the copy callbacks; a file head starts a
                                // copy with OverwriteFiles.
                                if (FilesToCopy[0].IsDirectory)
                                {
                                    _CreateDirectory.Start(FilesToCopy[0].Destination, this, OverwriteFiles);
                                    _iFileCopy.Status(this, _ClientReference, "Mapping drive", FileSessionStatus.SUCCESS);
                                    _iFileCopy.Status(this, _ClientReference, "Creating directory: " + FilesToCopy[0].GetRelativeFileName(), FileSessionStatus.BUSY);
                                }
                                else
                                {
                                    _iFileCopy.Progress(this, _ClientReference);
                                    _iFileCopy.Status(this, _ClientReference, "Mapping drive", FileSessionStatus.SUCCESS);
                                    _iFileCopy.Status(this, _ClientReference, "Copying file: " + FilesToCopy[0].GetRelativeFileName(), FileSessionStatus.BUSY);
                                    _FileCopyEx.EventCopyHandler += new FileCopyEx.CopyEventHandler(cfewEngine_EventCopyHandler);

                                    _FileCopyEx.Start(FilesToCopy[0].Source, FilesToCopy[0].Destination, this, OverwriteFiles);
                                }
                            }
                        }
                        else
                        {
                            // Canceled while mapping: the share that was just mapped is unmapped,
                            // and IUMapDrive_Done ends the session.
                            _UMapDrive.Start(_RemoteAddress, "IPC$", this);
                        }                        
                    }
                    else
                    {
                        // Mapping failed: only the FAILED step is reported, with no final status
                        // or error text, and the session ends without an unmap.
                        finished = true;
                        if (!_Canceled)
                        {
                            _iFileCopy.Status(this, _ClientReference, "Mapping drive", FileSessionStatus.FAILED);
                            Finished(_sessionId);
                        }
                    }
                }
            }
        }

        void IMapDrive.IMapDrive_Error(string error)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    // Marks the session finished and reports the error text, but does not call
                    // Finished.
                    finished = true;
                    if (!_Canceled)
                    {
                        _iFileCopy.Error(this, _ClientReference, error);                        
                    }
                }
            }
        }

        void IFileCopyEx.IFileCopyEx_Done()
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    if (!_Canceled)
                    {
                        // Progress is set to 100 and pushed before the head is removed, so the
                        // client sees the finished entry at full progress.
                        Progress = 100;
                        _iFileCopy.Progress(this, _ClientReference);
                        _iFileCopy.Status(this, _ClientReference, "Copying file: " + FilesToCopy[0].GetRelativeFileName(), FileSessionStatus.SUCCESS);

                        // Dropping the head makes the next entry index 0 for
                        // CopyNextFileIfAvailable.
                        FilesToCopy.RemoveAt(0);

                        CopyNextFileIfAvailable();
                    }
                    else
                    {
                        // Canceled during a copy: the remaining entries are left and the share is
                        // unmapped.
                        _UMapDrive.Start(_RemoteAddress, "IPC$", this);
                    }

                }


            }
        }
        void IFileCopyEx.IFileCopyEx_Error(string error)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    // A failed copy is reported and skipped; the following entries are still
                    // processed.
                    if (!_Canceled)
                    {
                        _iFileCopy.Status(this, _ClientReference, "Copying file: " + FilesToCopy[0].GetRelativeFileName(), FileSessionStatus.FAILED);
                        _iFileCopy.Error(this, _ClientReference, error);

                        FilesToCopy.RemoveAt(0);

                        CopyNextFileIfAvailable();
                    }
                    else
                    {
                        _UMapDrive.Start(_RemoteAddress, "IPC$", this);
                    }
                }


            }
        }

        /// <summary>
        /// Dispatches on the new head: directory, file, or unmap when the queue is empty. Example
        /// with queue [dir A, file A\x.txt]: A is created, ICreateDirectory_Done removes it and
        /// calls here, x.txt is copied, IFileCopyEx_Done removes it, and the next call unmaps.
        /// </summary>
        private void CopyNextFileIfAvailable()
        {
            if (FilesToCopy.Count > 0)
            {
                // Progress is reset for both kinds, but only the file branch pushes it to the
                // client.
                Progress = 0;
                if (FilesToCopy[0].IsDirectory)
                {
                    _iFileCopy.Status(this, _ClientReference, "Creating directory: " + FilesToCopy[0].GetRelativeFileName(), FileSessionStatus.BUSY);
                    _CreateDirectory.Start(FilesToCopy[0].Destination, this, OverwriteFiles);
                }
                else
                {
                    _iFileCopy.Progress(this, _ClientReference);
                    _iFileCopy.Status(this, _ClientReference, "Mapping drive", FileSessionStatus.SUCCESS);
                    _iFileCopy.Status(this, _ClientReference, "Copying file: " + FilesToCopy[0].GetRelativeFileName(), FileSessionStatus.BUSY);
                    _FileCopyEx.EventCopyHandler += new FileCopyEx.CopyEventHandler(cfewEngine_EventCopyHandler);

                    _FileCopyEx.Start(FilesToCopy[0].Source, FilesToCopy[0].Destination, this, OverwriteFiles);
                }
            }
            else
            {
                // The unmap is started first and its BUSY status sent afterwards.
                _UMapDrive.Start(_RemoteAddress, "IPC$", this);

                _iFileCopy.Status(this, _ClientReference, "Unmapping drive", FileSessionStatus.BUSY);
            }           
        }


        void IUMapDrive.IUMapDrive_Done(bool Success)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    // Unmapping is the only normal end of the session; Finished is always called
                    // here. After a cancel nothing more is reported: the client has already marked
                    // the run cancelled.
                    finished = true;

                    if (Success && !_Canceled)
                    {
                        _iFileCopy.Status(this, _ClientReference, "Unmapping drive", FileSessionStatus.SUCCESS);
                        _iFileCopy.Status(this, _ClientReference, "Finished", FileSessionStatus.FINISHED_SUCCESS);
                    }
                    else if (!_Canceled)
                    {
                        _iFileCopy.Status(this, _ClientReference, "Unmapping drive", FileSessionStatus.FAILED);
                        _iFileCopy.Status(this, _ClientReference, "Finished", FileSessionStatus.FINISHED_FAILED);
                    }                    
                    Finished(_sessionId);
                }
            }
        }

        /// <summary>
        /// Copy progress event. Events after a cancel or with an empty queue are dropped; otherwise
        /// the percent becomes Progress and the client is notified.
        /// </summary>
        void cfewEngine_EventCopyHandler(FileCopyEx sender, CopyEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    if (_Canceled || FilesToCopy.Count <= 0)
                    {
                        return;
                    }

                    Progress = e.Percent;
                    _iFileCopy.Progress(this, _ClientReference);
                }
            }
        }

        /// <summary>
        /// Per-reply ping status is ignored; only the lock and the trace entry run.
        /// </summary>
        void Connections.IPing.IPing_Status(System.Net.NetworkInformation.PingCompletedEventArgs e)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0))
                {

                }
            }
        }

        /// <summary>
        /// One queued entry. IsDirectory picks CreateDirectory instead of a copy, and the directory
        /// path uses only Destination, so Source is not read for directories.
        /// </summary>
        public class FileToCopy
        {
            public string Source;
            public string Destination;
            public string RelativePath;
            public bool IsDirectory;
            public string GetRelativeFileName()
            {
                return RelativePath;
            }
        }

        /// <summary>
        /// Same steps as IFileCopyEx_Done: Progress 100, SUCCESS for the head, remove it, advance.
        /// </summary>
        void ICreateDirectory.ICreateDirectory_Done()
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    if (!_Canceled)
                    {
                        Progress = 100;
                        _iFileCopy.Progress(this, _ClientReference);
                        _iFileCopy.Status(this, _ClientReference, "Creating directory: " + FilesToCopy[0].GetRelativeFileName(), FileSessionStatus.SUCCESS);

                        FilesToCopy.RemoveAt(0);

                        CopyNextFileIfAvailable();
                    }
                    else
                    {
                        // Canceled while creating a directory: the share is unmapped.
                        _UMapDrive.Start(_RemoteAddress, "IPC$", this);
                    }
                }
            }
        }

        void ICreateDirectory.ICreateDirectory_Error(string error)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    if (!_Canceled)
                    {
                        // A failed directory is reported and dropped; entries meant to go inside
                        // it are still attempted.
                        _iFileCopy.Status(this, _ClientReference, "Creating directory: " + FilesToCopy[0].GetRelativeFileName(), FileSessionStatus.FAILED);
                        _iFileCopy.Error(this, _ClientReference, error);
                        
                        FilesToCopy.RemoveAt(0);

                        CopyNextFileIfAvailable();
                    }
                    else
                    {
                        _UMapDrive.Start(_RemoteAddress, "IPC$", this);
                    }
                }
            }
        }
    }
}
