/*
 * Splits a received byte stream into framed messages and hands each payload to an IDataProcessor.
 * It alternates between reading a header of the protocol's size and reading a payload of the
 * length that header announces, using DataProtocolHeader for sizes and fields. When a chunk ends
 * inside a header or payload, the bytes are copied to a stored buffer and completed by later
 * Decode calls, so a frame may be split across any number of calls. An out-of-range length puts
 * the decoder into a protocol error state.
 */
using System;

namespace Cynotor.Ng.Connections
{
    internal class StreamDecoder
    {
        /// <summary>
        /// Upper bound on a decoded payload length: 100 MiB, which is 104857600 bytes.
        /// </summary>
        private const int MaxMessageSize = 1048576 * 100;
        private DataProtocol _Protocol;
        private IDataProcessor _IProcessor;
        private int _HeaderSize;
        private DataProtocolHeader.EMessageType _CurrentMessageType = DataProtocolHeader.EMessageType.Data;
        private int _CurrentMessageSize;
        /// <summary>
        /// Bytes the current step needs: the header size while reading a header, and the announced
        /// payload length while reading a payload.
        /// </summary>
        private int _CountRequiredToProcess;
        /// <summary>
        /// _StreamData is a cursor over the caller's current chunk. _StoredData holds a partial
        /// header or payload carried between calls, and it sits at offset 0 whenever it has bytes.
        /// </summary>
        private Data _StreamData;
        private Data _StoredData;

        private EStatus _Status;

        internal StreamDecoder(DataProtocol Protocol, IDataProcessor IProcessor)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.StreamDecoder, null))
            {
                _StreamData = new Data();
                _StoredData = new Data();

                _Protocol = Protocol;
                _IProcessor = IProcessor;
                _HeaderSize = DataProtocolHeader.Size(_Protocol);

                // processing coding this way, to get start to processing
                _Status = EStatus.ProcessingHeader;
                _CountRequiredToProcess = _HeaderSize;
            }
        }

        /// <summary>
        /// Example with Cynotor (header of 5 bytes) and a 10-byte payload sent as chunks of 3 and
        /// 12. The first call stores 3 bytes. The second call appends 2 bytes to complete the
        /// stored header, which announces 10 and empties storage. It then delivers the remaining 10
        /// bytes straight from the caller's array and waits for the next header.
        /// </summary>
        internal void Decode(byte[] Data, int Offset, int Count)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.StreamDecoder, null))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Cynotor.Ng.LogTrace.Activity.StreamDecoder, "Offset", Offset);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Cynotor.Ng.LogTrace.Activity.StreamDecoder, "Count ", Count);
                _StreamData.data = Data;
                _StreamData.offset = Offset;
                _StreamData.count = Count;
                while (true)
                {
                    // Nothing sets the status back, so once a bad length is seen, every later call
                    // returns without reading.
                    if (_Status == EStatus.ProtocolError)
                    { return; }

                    // Stored bytes come first, so the partial frame is finished before anything
                    // else in the new chunk. The append takes only what is missing. If the chunk
                    // is too short, all of it goes to storage and the loop below finds nothing
                    // left.
                    if (_StoredData.count > 0)
                    {
                        AppendStreamDataToStoredStreamData(_StreamData);
                        if (_StoredData.count == _CountRequiredToProcess)
                        {
                            ProcessStoredStreamData();
                            if (_Status == EStatus.ProtocolError)
                            { return; }
                        }
                    }

                    // Processes whole headers and payloads straight from the caller's array, and
                    // each step moves the cursor forward. A payload length of zero makes this
                    // condition true with no bytes left, so an empty message is still delivered.
                    while (_StreamData.count >= _CountRequiredToProcess)
                    {
                        ProcessStream(_StreamData);
                        if (_Status == EStatus.ProtocolError)
                        { return; }
                    }

                    // A leftover shorter than the current step is copied out so that the next call
                    // can complete it from storage.
                    if (_StreamData.count > 0)
                    {
                        StoreRemainingStreamData(_StreamData); 
                    }

                    break;
                }
            }
        }

        private void ProcessStream(Data data)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.StreamDecoder, null))
            {
                switch (_Status)
                {
                    case EStatus.ProcessingHeader:
                        ProcessHeader(data);
                        break;

                    case EStatus.ProcessingData:
                        ProcessData(data);
                        break;

                    default:
                        throw new Exception("Invalid status");
                }
            }
        }

        private void ProcessHeader(Data data)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.StreamDecoder, null))
            {
                // MessageSize may reverse the length bytes in this buffer, but not the type byte
                // that follows them.
                _CurrentMessageType = DataProtocolHeader.MessageType(_Protocol, data.data, data.offset);
                _CurrentMessageSize = DataProtocolHeader.MessageSize(_Protocol, data.data, data.offset);

                // A negative length or one above 100 MiB ends decoding for good and reports the
                // reason to the processor.
                if (_CurrentMessageSize < 0 || _CurrentMessageSize > MaxMessageSize)
                {
                    _Status = EStatus.ProtocolError;
                    _IProcessor.Error(string.Format("Rx'd MessageSize:{0} is not within limit [0..{1}] bytes", _CurrentMessageSize, MaxMessageSize));
                    return;
                }

                _CountRequiredToProcess = _CurrentMessageSize;
                _Status = EStatus.ProcessingData;
                data.ProcessedCount = _HeaderSize;
            }
        }

        private void ProcessData(Data data)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.StreamDecoder, null))
            {
                // The processor gets the payload in place, either in the caller's array or in the
                // stored buffer that later fragments overwrite, so any bytes it keeps must be
                // copied during this call.
                _IProcessor.Data(_CurrentMessageType, data.data, data.offset, _CountRequiredToProcess);

                _CountRequiredToProcess = _HeaderSize;
                _Status = EStatus.ProcessingHeader;
                data.ProcessedCount = _CurrentMessageSize;
            }
        }

        /// <summary>
        /// Called only when fewer bytes remain than the current step needs. The stored buffer is
        /// grown to at least that step size or otherwise reused, so it has room for the rest of the
        /// step.
        /// </summary>
        private void StoreRemainingStreamData(Data data)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.StreamDecoder, null))
            {
                _StoredData.count = 0;
                _StoredData.offset = 0;

                if ((_StoredData.data == null) || (_StoredData.data.Length < _CountRequiredToProcess))
                {
                    _StoredData.data = new byte[_CountRequiredToProcess];
                }

                Buffer.BlockCopy(data.data, data.offset, _StoredData.data, 0, data.count);
                _StoredData.count += data.count;
                data.ProcessedCount = data.count;
            }
        }

        // in:   _StreamData   ~   received data buffer
        // in:   _StoredData
        //
        // out:  _StreamData   ->  remainder data of   received data buffer
        // out:  _StoredData
        private void AppendStreamDataToStoredStreamData(Data data)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.StreamDecoder, null))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Cynotor.Ng.LogTrace.Activity.StreamDecoder, "_StoredData.Count      ", _StoredData.count);
                cynotor.ng.logtrace.FwTraceFunctionParameter(Cynotor.Ng.LogTrace.Activity.StreamDecoder, "_CountRequiredToProcess", _CountRequiredToProcess);
                // Example: 3 bytes stored, 5 required and 12 arriving. 12 + 3 is not below 5, so 2
                // bytes are appended, the chunk cursor moves 2 bytes ahead and the stored count
                // becomes 5.
                if (data.count + _StoredData.count < _CountRequiredToProcess)
                {
                    // if the Data available is not sufficient, append everything - and wait for more data to arrive
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.StreamDecoder, "Data not sufficient, append it all to storage", new object[0]);
                    Buffer.BlockCopy(data.data, data.offset, _StoredData.data, _StoredData.count, data.count);
                    _StoredData.count += data.count;
                    data.ProcessedCount = data.count;
                }
                else
                {
                    // if the data available will complete what is needed, append the required to never have to have data > required
                    cynotor.ng.logtrace.FwTrace(Cynotor.Ng.LogTrace.Activity.StreamDecoder, "Sufficient data, append the required data to storage", new object[0]);
                    Buffer.BlockCopy(data.data, data.offset, _StoredData.data, _StoredData.count, _CountRequiredToProcess - _StoredData.count);
                    data.ProcessedCount = _CountRequiredToProcess - _StoredData.count;
                    _StoredData.count = _CountRequiredToProcess;
                }
            }
        }

        // in: _StoredData
        private void ProcessStoredStreamData()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(Cynotor.Ng.LogTrace.Activity.StreamDecoder, null))
            {
                cynotor.ng.logtrace.FwTraceFunctionParameter(Cynotor.Ng.LogTrace.Activity.StreamDecoder, "_StoredData.Count", _StoredData.count);
                ProcessStream(_StoredData);
            }
        }

        /// <summary>
        /// A byte range over an array. Setting ProcessedCount consumes that many bytes from the
        /// front by moving offset forward and shrinking count.
        /// </summary>
        private class Data
        {
            public byte[] data { get; set; }
            public int offset { get; set; }
            public int count { get; set; }
            public int ProcessedCount { set { this.offset += value;  this.count -= value; } }
        }

        private enum EStatus
        {
            ProcessingHeader = 1,
            ProcessingData = 2,
            ProtocolError = 3
        }
    }
}
