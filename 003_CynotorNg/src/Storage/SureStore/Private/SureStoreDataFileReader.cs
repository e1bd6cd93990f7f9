/*
 * Runs a background thread that drains the spool files written by SureStoreDataFile into message
 * queues. Each pass opens the oldest file and skips records whose flag is already true. It sends
 * the first unsent record to the retry queue when serialization is enforced, or else to the work
 * queue, then overwrites that record's flag with true. A file read to its end is deleted, and each
 * sent record is reported through the interface given to the constructor. Cancel signals the stop
 * event that every wait in the loop watches.
 */
using System;
using System.IO;
using System.Threading;
using System.Messaging;
using System.Linq;
using Cynotor.Ng.Configuration;
using System.Collections.Generic;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Storage.SureStore.Private
{
    class SureStoreDataFileReader
    {
        public SureStoreDataFileReader( ISureDataFileReader interfaceDataFileReader, string queueName, bool enforceSerialization )
        {
            _Itf = interfaceDataFileReader;

            _Reader = null;
            _MQSet = null;

            _QueueName = queueName;
            _EnforceSerialization = enforceSerialization;
            _StopEvent = new ManualResetEvent( false );
            // The thread starts at once, but sending only succeeds after UpdateMqSet supplies the
            // queues.
            cynotor.ng.threadpool.StartThread( string.Format( "Reader for queue {0}", _QueueName ), () => { ReadThread(); } );
        }

        public void Cancel()
        {
            // The thread itself closes and nulls the event when its loop ends, hence the null
            // check.
            if( _StopEvent != null )
                _StopEvent.Set();
        }

        public void UpdateMqSet( MQset mqSet )
        {
            _MQSet = mqSet;
        }
        public void ReadThread()
        {
            while( !_StopEvent.WaitOne( 0 ) )
            {
                // When no file can be opened or no complete unsent record is found, the loop idles
                // 5 seconds before looking again.
                if( TryOpen() )
                {
                    byte[] ReadBuffer;
                    if( DoReadAction( out ReadBuffer ) )
                    {
                        // A failed send is retried with the same bytes every 10 seconds until it
                        // succeeds or stop is signalled. A stop drops the record from this run but
                        // leaves it unmarked in the file.
                        while( !WriteBuffer( ReadBuffer ) )
                            if( _StopEvent.WaitOne( 10 * 1000 ) )
                                break;
                    }
                    else
                        _StopEvent.WaitOne( 5000 );
                }
                else
                    _StopEvent.WaitOne( 5000 );
            }
            _StopEvent.Close();
            _StopEvent = null;
        }

        #region locals
        bool TryOpen()
        {
            // The open file stays in use across passes until it is consumed or a read error closes
            // it.
            if( _Reader != null )
                return true;
            if( !SelectOpenForRead() )
                return false;
            try
            {
                // Two handles are opened on one file: the reader walks the records while the
                // writer, positioned separately, overwrites flag bytes. Both share ReadWrite, so
                // the appending SureStoreDataFile can keep its handle.
                FileStream readStream = new FileStream( _FileToUse, FileMode.Open, FileAccess.Read, FileShare.ReadWrite );
                FileStream writeStream = new FileStream( _FileToUse, FileMode.Open, FileAccess.Write, FileShare.ReadWrite );
                _Reader = new BinaryReader( readStream );
                _Writer = new BinaryWriter( writeStream );
                return _Reader != null;
            }
            catch( IOException e )
            {
                try
                {
                    if( _Reader != null ) { _Reader.Close(); _Reader = null; }
                    if( _Writer != null ) { _Writer.Close(); _Writer = null; }
                }
                catch { }
                lock( cynotor.ng.synchronization )
                    cynotor.ng.logtrace.Log( "An IO-exception occured trying to open {0} Exception:{1}", _FileToUse, e.Message );
                return false;
            }
            catch( System.Exception e )
            {
                try
                {
                    if( _Reader != null ) { _Reader.Close(); _Reader = null; }
                    if( _Writer != null ) { _Writer.Close(); _Writer = null; }
                }
                catch { }
                lock( cynotor.ng.synchronization )
                    cynotor.ng.logtrace.Log( "An exception occured trying to open {0} Exception:{1}", _FileToUse, e.Message );
                return false;
            }
        }
        bool DoReadAction( out byte[] ReadBuffer )
        {
            ReadBuffer = null;
            try
            {
                int Length = 0;
                bool bDone = true;
                while( bDone )
                {
                    long recordStart = _Reader.BaseStream.Position;
                    // The header is an int32 length followed by the sent flag; a stored 105 gives
                    // 100 payload bytes.
                    Length = _Reader.ReadInt32();
                    // Puts the writer on the flag byte of this record, so the later Write(true) in
                    // WriteBuffer marks exactly this record.
                    _Writer.BaseStream.Seek( _Reader.BaseStream.Position, SeekOrigin.Begin );
                    // bDone holds the flag: true means already sent, so the loop moves on, while
                    // false ends the loop with this record's payload.
                    bDone = _Reader.ReadBoolean();

                    Length = Length - 5;
                    ReadBuffer = _Reader.ReadBytes( Length );
                    // ReadBytes returns fewer bytes at the end of the stream without throwing.
                    if( ReadBuffer.Length < Length )
                    {
                        // The record is still being appended; read it again on a later pass.
                        _Reader.BaseStream.Seek( recordStart, SeekOrigin.Begin );
                        ReadBuffer = null;
                        return false;
                    }
                }
                return true;
            }
            catch( EndOfStreamException )
            {
                // Reaching the end means every record was sent, so both handles close and the file
                // is deleted; a failed delete is ignored.
                _Writer.Close(); _Writer = null;
                _Reader.Close(); _Reader = null;
                try
                {
                    File.Delete( _FileToUse );
                }
                catch{}
                return false;
            }
            catch
            {
                // Any other read error closes the handles without deleting. The next pass reopens
                // a file from its start and skips the marked records.
                _Writer.Close(); _Writer = null;
                _Reader.Close(); _Reader = null;
                return false;
            }
        }
        bool WriteBuffer( byte[] bufferToWrite )
        {
            // No queues yet; returning false makes ReadThread retry after 10 seconds.
            if( _MQSet == null )
                return false;
            try
            {
                Message m = new Message( bufferToWrite );
                // The message takes the formatter of the queue it goes to.
                if( _EnforceSerialization )
                    m.Formatter = _MQSet.MQ_Retry.mqueue.Formatter;
                else
                    m.Formatter = _MQSet.MQ_Work.mqueue.Formatter;
                // Recoverable has MSMQ store the message on disk, and UseDeadLetterQueue sends
                // undeliverable messages to the dead-letter queue.
                m.Recoverable = true;
                m.UseDeadLetterQueue = true;
                m.Label = DateTime.Now.ToString();
                if( _EnforceSerialization )
                    _MQSet.MQ_Retry.Send( m );
                else
                    _MQSet.MQ_Work.Send( m );

                // The order is send, report, mark. An error after Send but before the flag is
                // flushed returns false, so the same record is sent again.
                lock( cynotor.ng.synchronization )
                    _Itf.ISureDataFileReader_DataQueued();
                _Writer.Write( true );
                _Writer.Flush();
                return true;
            }
            catch( Exception )
            {
                return false;
            }
        }

        bool SelectOpenForRead()
        {
            // Only names of the form "<queue>.0…" in the top directory are considered, so other
            // queues' files are skipped.
            IEnumerable<string> FileList = Directory.EnumerateFiles( SureStoreDataFile.constFileDirectory, string.Format( "{0}.0*", _QueueName ), SearchOption.TopDirectoryOnly );
            if( FileList.Count() == 0 )
                return false;

            DateTime selectionStart = DateTime.Now;
            foreach( string fileName in FileList )
            {
                // Keeps the file with the earliest creation time, so the oldest spool file is
                // drained first.
                DateTime fileTime = File.GetCreationTime( fileName );
                if( fileTime < selectionStart )
                {
                    _FileToUse = fileName;
                    selectionStart = fileTime;
                }
            }
            return true;
        }

        string _QueueName;
        MQset _MQSet;
        bool _EnforceSerialization;
        ManualResetEvent _StopEvent;
        BinaryReader _Reader;
        BinaryWriter _Writer;
        string _FileToUse;
        ISureDataFileReader _Itf;
        #endregion locals
    }
}
