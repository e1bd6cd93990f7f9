/*
 * Appends records for one queue to numbered spool files in a shared directory, and starts a
 * SureStoreDataFileReader that sends them on. Each Write stores a record with an unsent flag and
 * restarts a 5-second idle timer whose expiry closes the file. Once the file passes 110 MB,
 * writing rolls to the next sequence number. An in-progress counter rises with each write and
 * falls when the reader reports a record queued, so IsActive shows whether stored records still
 * await sending. The cynotor.ng.synchronization lock guards the timer and log calls.
 */
using System.IO;
using Cynotor.Ng.Configuration;
using Cynotor.Ng.TimersV2;
using Cynotor.Ng.ThreadPool;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Storage.SureStore.Private
{
    class SureStoreDataFile : ITimers, ISureDataFileReader
    {
        /// <summary>
        /// Taken from the SureStoreDataDirectory app setting when present; otherwise a temp
        /// subfolder on Unix and a fixed Windows folder elsewhere. The reader enumerates this same
        /// directory.
        /// </summary>
        public static readonly string constFileDirectory = System.Configuration.ConfigurationManager.AppSettings["SureStoreDataDirectory"] ?? (System.Environment.OSVersion.Platform == System.PlatformID.Unix ? Path.Combine(Path.GetTempPath(), "SureStoreData") : @"D:\SureStoreData");
        const long constMaxFileSize = 110 * 1024 * 1024;  // 110MB

        public SureStoreDataFile( ISureDataFileReader interfaceDataReader, string queueName, bool enforceSerialization )
        {
            _Itf = interfaceDataReader;

            _ProgressLock = new object();
            _QueueName = queueName;
            _FileSeqNr = 0;
            CreateDirectory();
            // Must run before the reader starts and before any Write, since it picks the file
            // sequence number that Write appends to.
            SelectOpenForWrite();
            _FileReader = new SureStoreDataFileReader( this, queueName, enforceSerialization );
        }
        public bool Write( byte[] bufferToStore, out string Error )
        {
            lock( cynotor.ng.synchronization )
            {
                // The first write starts the idle timer and later writes push its expiry back, so
                // the file closes 5 seconds after the last write.
                if( _TimerRef == null )
                    cynotor.ng.timersv2.Start( 5000, this, null, out _TimerRef );
                else
                    cynotor.ng.timersv2.Restart( _TimerRef );
            }

            Error = string.Empty;
            // The writer is null at first, after the idle timer closed it, or after a size
            // rollover; reopening appends to the current file.
            if( _Writer == null )
                TryOpen();
            if( _Writer == null )
            {
                Error = string.Format( "SERIOUS PROBLEM could not open surestore datafile:{0} for writing", FileName );
                lock( cynotor.ng.synchronization )
                    cynotor.ng.logtrace.Log( Error );
                return false;
            }
            try
            {
                // Record layout: an int32 length counting the payload plus 5 header bytes (4 for
                // the length, 1 for the flag), then a false flag the reader later overwrites with
                // true, then the payload. A 100-byte payload stores length 105.
                _Writer.Write( bufferToStore.Length + 5 );
                _Writer.Write( false );
                _Writer.Write( bufferToStore );
                _Writer.Flush();
                // The check follows the write, so a file can grow past 110 MB by one record; the
                // next Write opens the next number.
                if( _Writer.BaseStream.Position > constMaxFileSize )
                {
                    _Writer.Close();
                    _Writer = null;
                    SelectNextForWrite();
                }
                lock( _ProgressLock )
                {
                    // Counted only after the record is flushed; the reader's DataQueued callback
                    // takes it back.
                    _InProgressCount += 1;
                }
                return true;
            }
            catch( IOException e )
            {
                Error = string.Format( "SERIOUS PROBLEM could not write to surestore datafile:{0} Reason:{1}", FileName, e.Message );
                lock( cynotor.ng.synchronization )
                    cynotor.ng.logtrace.Log( Error );
                return false;
            }
        }

        public void Cancel()
        {
            if( _TimerRef != null )
            {
                cynotor.ng.timersv2.Cancel( _TimerRef );
                _TimerRef = null;
            }

            _FileReader.Cancel();
            if( _Writer != null )
                _Writer.Close();
        }

        #region  locals
        void CreateDirectory()
        {
            try
            {
                // Errors are ignored here; a missing directory shows up later when TryOpen fails.
                if( !Directory.Exists( constFileDirectory ) )
                    Directory.CreateDirectory( constFileDirectory );
            }
            catch{}
        }
        bool TryOpen()
        {
            string fileName = FileName;
            try
            {
                FileStream stream;
                // Existing files are appended to, and FileShare.ReadWrite lets the reader open the
                // same file for reading and for writing flags.
                if( File.Exists( FileName ) )
                    stream = new FileStream( fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite );
                else
                    stream = new FileStream( fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite );
                lock( cynotor.ng.synchronization )
                    _Writer = new BinaryWriter( stream );
                return _Writer != null;
            }
            catch( IOException e )
            {
                lock( cynotor.ng.synchronization )
                    cynotor.ng.logtrace.Log( "An IO-exception occured trying to create/open {0} Exception:{1}", FileName, e.Message );
                return false;
            }
            catch( System.Exception e )
            {
                lock( cynotor.ng.synchronization )
                    cynotor.ng.logtrace.Log( "An exception occured trying to create/open {0} Exception:{1}", FileName, e.Message );
                return false;
            }
        }

        void SelectNextForWrite()
        {
            _FileSeqNr += 1;
        }
        /// <summary>
        /// Steps to the first missing number and then back one, so the newest existing file is
        /// reused. With .00000000 and .00000001 present, writing continues in .00000001; with none,
        /// it starts at .00000000.
        /// </summary>
        void SelectOpenForWrite()
        {
            while( File.Exists( FileName ) )
                _FileSeqNr += 1;

            if( _FileSeqNr > 0 )
                _FileSeqNr -= 1;
        }
        string FileName
        {
            get
            {
                // D8 pads the number to eight digits, e.g. sequence 12 gives "Orders.00000012",
                // which matches the reader's "<queue>.0*" pattern.
                return string.Format( @"{0}\{1}.{2}", constFileDirectory, _QueueName, _FileSeqNr.ToString( "D8" ) );
            }
        }
        /// <summary>
        /// Fires 5 seconds after the last write and releases the file handle; the next Write
        /// reopens it.
        /// </summary>
        void ITimers.Expired( object SystemReference, object ClientReference )
        {
            _TimerRef = null;
            if( _Writer != null )
            {
                _Writer.Close();
                _Writer = null;
            }
        }

        string _QueueName;
        int _FileSeqNr;
        BinaryWriter _Writer;
        SureStoreDataFileReader _FileReader;
        object _TimerRef;
        int _InProgressCount;
        object _ProgressLock;

        public bool IsActive
        {
            get
            {
                lock( _ProgressLock )
                {
                    return _InProgressCount != 0;
                }
            }
        }

        /// <summary>
        /// Called by the reader after each record is sent; the count is lowered before the
        /// callback, so the owner sees the updated IsActive.
        /// </summary>
        void ISureDataFileReader.ISureDataFileReader_DataQueued()
        {
            lock( _ProgressLock )
            {
                _InProgressCount -= 1;
            }
            _Itf.ISureDataFileReader_DataQueued();
        }
        ISureDataFileReader _Itf;

        #endregion locals

        /// <summary>
        /// Passes on the queues the reader sends to; until this is called the reader cannot send
        /// and keeps retrying.
        /// </summary>
        public void UpdateMqSet( MQset mqSet )
        {
            _FileReader.UpdateMqSet( mqSet );
        }
    }
}
