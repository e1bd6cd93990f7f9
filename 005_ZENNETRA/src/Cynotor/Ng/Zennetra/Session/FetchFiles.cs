/*
 * Runs a fetch session as a chain of steps: ping RemoteAddress, map its IPC$ share with Username
 * and Password, list files for Path, StartDate, EndDate and Filter, copy each listed file into
 * Destination, then unmap. Each of the five helpers is started with this object as its callback
 * target, and each callback picks the next step, so control runs ping, map, list, copy loop,
 * unmap. FilesToCopy is a queue whose head is the file being copied; each copy Done or Error drops
 * the head and starts the next. Step states and Progress go to the IFetchFiles client together
 * with the stored client reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZENNETRA.Data;
using System.Security;
using System.IO;
using Cynotor.Ng.LogTrace;
using Microsoft.Win32.SafeHandles;
using Cynotor.Ng.Connections;


namespace Cynotor.Ng.Zennetra.Session
{
    /// <summary>
    /// Implements the callback interfaces of the helpers it drives, so each helper reports back
    /// into this object; the finished flag and Finished(id) come from the Session base.
    /// </summary>
    class FetchFiles : Session, Connections.IPing, IMapDrive, IUMapDrive, IFileCopyEx, IGetFileList
    {
        /// <summary>
        /// Passed back unchanged as the second argument of every client call; it is only assigned
        /// in the constructor.
        /// </summary>
        private object _ClientReference;        // The client reference
        private readonly IFetchFiles _iFetchFiles;               // The client interface

        /// <summary>
        /// One helper instance per step, kept for the whole session; the copy helper is started
        /// again for each queued file.
        /// </summary>
        private Connections.Ping _Ping = new Connections.Ping();
        private MapDrive _MapDrive = new MapDrive();
        private UMapDrive _UMapDrive = new UMapDrive();
        private FileCopyEx _FileCopyEx = new FileCopyEx();
        private GetFileList _GetFileList = new GetFileList();

        public bool OverwriteFiles { get; set; }
        /// <summary>
        /// Filled by IGetFileList_Done. Index 0 is the file currently being copied, and it is
        /// removed only when that copy reports Done or Error.
        /// </summary>
        public List<FileToCopy> FilesToCopy { get; private set; }

        /// <summary>
        /// Id received by Start, handed back to Finished on each path that ends the session.
        /// </summary>
        private int _sessionId = 0;
        /// <summary>
        /// Set by Cancel; every callback checks it and, instead of starting the next step, marks
        /// the session finished, or once the share is mapped unmaps it to end the session.
        /// </summary>
        private bool _Canceled;
        private int Id { get; set; }
        /// <summary>
        /// Percent of the current file, taken from the copy helper's events; reset to 0 in
        /// CopyNextFileIfAvailable before each following file.
        /// </summary>
        public double Progress { get; set; }

        /// <summary>
        /// Passed as given to MapDrive; no decryption is applied in this class.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Filter, Path, StartDate and EndDate are passed unchanged to GetFileList once the share
        /// is mapped.
        /// </summary>
        public string Filter { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// Folder that each listed file's name is appended to; must be non-empty, since
        /// IGetFileList_Done reads its last character.
        /// </summary>
        public string Destination { get; set; }
        /// <summary>
        /// Target of the ping, the map and the unmap, and the trace context of start and Cancel.
        /// </summary>
        public string RemoteAddress { get; set; }

        
        #region Constructor
        /// <summary>
        /// Only prepares an empty queue and stores the client; nothing is contacted until Start
        /// runs.
        /// </summary>
        public FetchFiles(IFetchFiles iFetchFiles, object ClientReference)
        {
            FilesToCopy = new List<FileToCopy>();
            Progress = 0;
            Id = 0;
            _ClientReference = ClientReference;
            _iFetchFiles = iFetchFiles;
        }
        #endregion                

        #region Session override logic
        protected override void Start(int id)
        {
            start(id);
        }

        public override void Cancel()
        {
            using (CLogTrace.FunctionEntry(0, RemoteAddress))
            {
                // The flag is set before the running copy is stopped, so the pending copy callback
                // sees the cancel and unmaps the share instead of copying the next file.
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
            // Stored before the ping starts, so every later callback can end the session with the
            // right id.
            _sessionId = id;
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0, RemoteAddress))
                {
                    // BUSY for a step is reported before its helper starts; the matching SUCCESS
                    // or FAILED comes from that helper's callback.
                    _iFetchFiles.Status(this, _ClientReference , "Pinging", FileSessionStatus.BUSY);
                    _Ping.Start(RemoteAddress, 4, this);
                }
            }
        }

        // Ping callback
        void Connections.IPing.IPing_Done(bool Success, System.Net.NetworkInformation.PingCompletedEventArgs e)
        {
            // A successful ping leads to mapping; a failed one ends the session here, as nothing
            // has been mapped and there is nothing to undo.
            lock (cynotor.ng.synchronization)
            {                
                using (CLogTrace.FunctionEntry(0))
                {
                    if (Success)
                    {
                        if(!_Canceled)
                        {
                            _iFetchFiles.Status(this, _ClientReference, "Pinging", FileSessionStatus.SUCCESS);
                            _iFetchFiles.Status(this, _ClientReference, "Mapping drive", FileSessionStatus.BUSY);                            
                            _MapDrive.Start(RemoteAddress, "IPC$", Username, Password, this);
                        }
                        else
                        {
                            // Nothing is mapped yet, so only finished is set; no Finished call.
                            finished = true;
                        }
                    }
                    else
                    {
                        finished = true;
                        if(!_Canceled)
                        {
                            _iFetchFiles.Status(this, _ClientReference, "Pinging", FileSessionStatus.FAILED);
                            _iFetchFiles.Status(this, _ClientReference, "Finished", FileSessionStatus.FINISHED_FAILED);
                            // The step result, the final state and an error text are reported in
                            // that order before Finished.
                            _iFetchFiles.Error(this, _ClientReference, "Unreachable");
                            Finished(_sessionId);
                        }
                    }
                }
            }
        }

        void Connections.IPing.IPing_Error()
        {
            // Takes no lock. When not canceled only the error text is reported: finished stays
            // unset and Finished is not called, unlike a failed IPing_Done.
            if (!_Canceled)
            {
                _iFetchFiles.Error(this, _ClientReference, "Pinging failed");                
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
                    // If the map succeeded but Cancel was called meanwhile, the share is unmapped,
                    // and IUMapDrive_Done then ends the session.
                    if (success)
                    {
                        if (!_Canceled)
                        {
                            _iFetchFiles.Status(this, _ClientReference, "Mapping drive", FileSessionStatus.SUCCESS);
                            _iFetchFiles.Status(this, _ClientReference, "Retrieving", FileSessionStatus.BUSY);
                            // The listing result arrives in IGetFileList_Done, where the copy
                            // queue is built.
                            _GetFileList.Start(Path, StartDate, EndDate, Filter, this);                            
                        }
                        else
                        {
                            _UMapDrive.Start(RemoteAddress, "IPC$", this);
                        }
                    }
                    else
                    {
                        // Mapping failed: FAILED and FINISHED_FAILED are reported without an error
                        // text, and the session ends without an unmap.
                        finished = true;
                        if (!_Canceled)
                        {
                            _iFetchFiles.Status(this, _ClientReference, "Mapping drive", FileSessionStatus.FAILED);
                            _iFetchFiles.Status(this, _ClientReference, "Finished", FileSessionStatus.FINISHED_FAILED);                            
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
                    // Marks the session finished and reports the error text, but sends no final
                    // status and does not call Finished.
                    finished = true;
                    if (!_Canceled)
                    {
                        _iFetchFiles.Error(this, _ClientReference, error);                        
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
                        // The head of the queue is the file just copied, so its name is read
                        // before RemoveAt(0) drops it and makes the next file index 0.
                        _iFetchFiles.Status(this, _ClientReference, "Copying file: " + FilesToCopy[0].GetRelativeFileName(), FileSessionStatus.SUCCESS);

                        FilesToCopy.RemoveAt(0);

                        CopyNextFileIfAvailable();
                    }
                    else
                    {
                        // Canceled during a copy: the rest of the queue is left as it is and the
                        // share is unmapped.
                        _UMapDrive.Start(RemoteAddress, "IPC$", this);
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
                    // A failed file is reported and skipped; the loop goes on with the next file,
                    // so one failed copy does not stop the rest.
                    if (!_Canceled)
                    {
                        _iFetchFiles.Status(this, _ClientReference, "Copying file: " + FilesToCopy[0].GetRelativeFileName(), FileSessionStatus.FAILED);
                        _iFetchFiles.Error(this, _ClientReference, error);

                        FilesToCopy.RemoveAt(0);

                        CopyNextFileIfAvailable();
                    }
                    else
                    {
                        _UMapDrive.Start(RemoteAddress, "IPC$", this);
                    }
                }


            }
        }

        /// <summary>
        /// Starts the new head of the queue or, when the queue is empty, unmaps. Example with three
        /// listed files: IGetFileList_Done starts file 1; its Done removes it and calls here to
        /// start file 2, the next call starts file 3, and the third call finds the queue empty and
        /// unmaps.
        /// </summary>
        private void CopyNextFileIfAvailable()
        {
            if (FilesToCopy.Count > 0)
            {
                // Progress is reset and pushed so the client sees 0 before events for the next
                // file arrive.
                Progress = 0;
                _iFetchFiles.Progress(this, _ClientReference);
                _iFetchFiles.Status(this, _ClientReference, "Mapping drive", FileSessionStatus.SUCCESS);
                _iFetchFiles.Status(this, _ClientReference, "Copying file: " + FilesToCopy[0].GetRelativeFileName(), FileSessionStatus.BUSY);
                _FileCopyEx.EventCopyHandler += new FileCopyEx.CopyEventHandler(cfewEngine_EventCopyHandler);

                _FileCopyEx.Start(FilesToCopy[0].Source, FilesToCopy[0].Destination, this, OverwriteFiles);

            }
            else
            {
                // The unmap is started first and its BUSY status sent afterwards.
                _UMapDrive.Start(RemoteAddress,"IPC$" ,this);

                _iFetchFiles.Status(this, _ClientReference, "Unmapping drive", FileSessionStatus.BUSY);
            }           
        }


        void IUMapDrive.IUMapDrive_Done(bool Success)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    // Unmapping ends the session whatever the result, so finished is set and
                    // Finished is called on every path through this method. After a cancel nothing
                    // more is reported: the client has already marked the run cancelled.
                    finished = true;

                    // Success and failure differ only in the two statuses reported; both end in
                    // Finished.
                    if (Success && !_Canceled)
                    {
                        _iFetchFiles.Status(this, _ClientReference, "Unmapping drive", FileSessionStatus.SUCCESS);
                        _iFetchFiles.Status(this, _ClientReference, "Finished", FileSessionStatus.FINISHED_SUCCESS);
                    }
                    else if (!_Canceled)
                    {
                        _iFetchFiles.Status(this, _ClientReference, "Unmapping drive", FileSessionStatus.FAILED);
                        _iFetchFiles.Status(this, _ClientReference, "Finished", FileSessionStatus.FINISHED_FAILED);
                    }                    
                    Finished(_sessionId);
                }
            }
        }

        /// <summary>
        /// Copy progress event. Events after a cancel or with an empty queue are dropped; otherwise
        /// the helper's percent becomes Progress and the client is notified.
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
                    _iFetchFiles.Progress(this, _ClientReference);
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
        /// One queued copy: Source is the listed path, Destination the target file path,
        /// RelativePath the text shown in status messages.
        /// </summary>
        public class FileToCopy
        {
            public string Source;
            public string Destination;
            public string RelativePath;
            public string GetRelativeFileName()
            {
                return RelativePath;
            }
        }

        void IGetFileList.IGetFileList_Done(List<string> Files)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    if (!_Canceled)
                    {
                        foreach (string file in Files)
                        {
                            FileToCopy ftc = new FileToCopy();

                            ftc.Source = file; // source of the file


                            ftc.Destination = Destination; // the destination path
                            // Example: Destination D:\Out and listed file \\srv\logs\a.txt give
                            // D:\Out\a.txt; with D:\Out\ no second separator is added. Only the
                            // last backslash-separated segment of the listed path is kept, so
                            // subfolders are flattened and two listed files with the same name get
                            // the same destination. An empty Destination makes Last() throw
                            // InvalidOperationException.
                            if (Destination.Last() == '\\') // if the path ends with a \ it is assumed that it is a directory
                            {
                                ftc.Destination = Destination + file.Split(new char[] { '\\' })[file.Split(new char[] { '\\' }).Length - 1]; // just add the filename
                            }
                            else
                            {
                                ftc.Destination = Destination + "\\" + file.Split(new char[] { '\\' })[file.Split(new char[] { '\\' }).Length - 1]; // add a directory seperator, and then add the filename
                            }

                            // RelativePath holds the full listed path, which GetRelativeFileName
                            // returns for status text.
                            ftc.RelativePath = file;

                            FilesToCopy.Add(ftc);
                        }                        

                        // The client receives the whole queue before any copy starts.
                        _iFetchFiles.GetFileListStatus(this, _ClientReference, FilesToCopy);
                        _iFetchFiles.Status(this, _ClientReference, "Retrieving", FileSessionStatus.SUCCESS);

                        // An empty listing skips copying and goes straight to the unmap.
                        if (FilesToCopy.Count == 0)
                        {
                            _UMapDrive.Start(RemoteAddress,"IPC$", this);

                            _iFetchFiles.Status(this, _ClientReference, "Unmapping drive", FileSessionStatus.BUSY);
                        }
                        else
                        {
                            // Only the first file is started here; later files are started by
                            // CopyNextFileIfAvailable from the copy callbacks.
                            _iFetchFiles.Status(this, _ClientReference, "Copying file: " + FilesToCopy[0].GetRelativeFileName(), FileSessionStatus.BUSY);
                            _FileCopyEx.EventCopyHandler += new FileCopyEx.CopyEventHandler(cfewEngine_EventCopyHandler);

                            _FileCopyEx.Start(FilesToCopy[0].Source, FilesToCopy[0].Destination, this, OverwriteFiles);

                        }
                    }
                    else
                    {
                        // Canceled while listing: the queue is not built and the mapped share is
                        // unmapped.
                        _UMapDrive.Start(RemoteAddress, "IPC$", this);
                    }
                }
            }
        }

        void IGetFileList.IGetFileList_Error(string error)
        {
            lock (cynotor.ng.synchronization)
            {
                using (CLogTrace.FunctionEntry(0))
                {
                    // A failed listing is reported with its error text and the mapped share is
                    // still unmapped; IUMapDrive_Done ends the session.
                    if (!_Canceled)
                    {
                        _iFetchFiles.Status(this, _ClientReference, "Retrieving", FileSessionStatus.FAILED);

                        _iFetchFiles.Error(this, _ClientReference, error);

                        _UMapDrive.Start(RemoteAddress,"IPC$" ,this);

                        _iFetchFiles.Status(this, _ClientReference, "Unmapping drive", FileSessionStatus.BUSY);
                    }
                    else
                    {
                        _UMapDrive.Start(RemoteAddress, "IPC$", this);
                    }
                }
            }
        }
    }
}
