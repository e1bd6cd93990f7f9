/*
 * Splits a TCP byte stream into framed messages and raises Completed once per whole message,
 * keeping partial headers and payloads across Parse calls. In CynotorProtocol each frame starts
 * with a five-byte header: a big-endian Int32 payload length, then one message-type byte. Only
 * Data frames carry a payload; other types are reported at once with no buffer. OldCynotorProtocol
 * reads the same stream with a four-byte, length-only header and treats every frame as Data. Both
 * reuse one CynotorParseResultArgs and, for payloads up to 8192 bytes, one receive buffer, so a
 * Completed handler must copy any bytes it keeps before returning.
 */
using System;
using System.Net;

namespace Cynotor.Sockets.Parsers
{
    /// <summary>
    /// Result given to CYNOTOR.Async's client after protocol parses a request
    /// </summary>
    internal class CynotorParseResultArgs : EventArgs
    {
        /// <summary>
        /// Holds a reference to the parser's own array, not a copy, and is null for frames without
        /// a payload.
        /// </summary>
        private Byte[] buffer;

        public Byte[] Buffer
        {
            get { return buffer; }
        }

        /// <summary>
        /// Number of valid bytes in Buffer; the array can be longer, since the 8192-byte default
        /// buffer is passed with the payload length here.
        /// </summary>
        private Int32 size;

        public Int32 Size
        {
            get { return size; }
        }


        private EMessageType eMesType;

        public EMessageType MessageType
        {
            get { return eMesType; }
            set { eMesType = value; }
        }

        /// <summary>
        /// Stores the array reference and length as given; the parser calls it before each
        /// Completed raise, replacing the previous frame's values.
        /// </summary>
        public void SetBuffer(Byte[] buffer, Int32 size)
        {
            #region contract

            #endregion

            this.buffer = buffer;
            this.size = size;
        }
    }

    /// <summary>
    /// State kept between Parse calls: headerCursor counts header bytes gathered (0 to 5, where 5
    /// means the header is complete and payload is being read), dataCursor counts payload bytes
    /// gathered, and wantedDataSize is the payload length taken from the header.
    /// </summary>
    internal sealed class CynotorProtocol
    {
        // default buffer size to use for non-special data requests
        private const Int32 defaultBufferSize = 8192;

        // header size and the max data size limit (1GB)
        private const Int32 headerSize = 5;
        /// <summary>
        /// 1073741824 is 2^30; a Data header declaring more than this makes Parse return false.
        /// </summary>
        private const Int32 maxDataLimit = 1073741824;


        private Byte[] headerBuffer = new Byte[headerSize];
        // incoming data buffer, larger buffers may need to be created on demand 
        // (for infrequent larger transfers)
        private Byte[] defaultBuffer = new Byte[defaultBufferSize];
        /// <summary>
        /// Allocated per frame only when the declared length exceeds 8192, sized exactly to it;
        /// Reset drops the reference, so a later large frame gets a new array and the one handed to
        /// a handler is not overwritten.
        /// </summary>
        private Byte[] longBuffer;

        // data cursors, to track what's been received
        private Int32 headerCursor;
        private Int32 dataCursor;

        private Int32 wantedDataSize;

        /// <summary>
        /// A single instance is reused for every raise, so its fields change on the next frame.
        /// </summary>
        private CynotorParseResultArgs result = new CynotorParseResultArgs();

        public event EventHandler<CynotorParseResultArgs> Completed;

        public CynotorProtocol()
        {
            Reset();
        }

        /// <summary>
        /// Prepares for the next frame header and is called after each delivered Data payload;
        /// control frames only zero headerCursor, since they never touch the payload state.
        /// </summary>
        private void Reset()
        {
            #region contract

            #endregion

            headerCursor = 0;
            dataCursor = 0;
            wantedDataSize = 0;
            longBuffer = null;
        }

        /// <summary>
        /// Returns true when every byte of buffer[0..size) was consumed, with complete frames
        /// raised and any remainder stored; returns false when size is not positive, nobody
        /// subscribes to Completed, or a Data header declares more than maxDataLimit bytes.
        /// </summary>
        public Boolean Parse(Byte[] buffer, Int32 size)
        {
            #region contract

            #endregion

            Int32 readCursor = 0;

            if (size <= 0)
                return false;


            // Without a subscriber nothing is parsed, so the bytes of this call are not kept for
            // later calls either.
            if (Completed == null)
                return false;

            // step through all bytes in buffer, assuming there may be 1 to many
            // complete packages in the current buffer (TCP stream)
            while (true)
            {
                #region Look For Headers
                // Header still incomplete, so fill it first. Example: a 3-byte buffer leaves
                // headerCursor at 3 and returns; the next call copies the 2 missing bytes before
                // it looks at any payload.
                if (headerCursor < headerSize)
                {
                    if ((size - readCursor) < headerSize - headerCursor)
                    {
                        Buffer.BlockCopy(buffer, readCursor, headerBuffer, headerCursor, size - readCursor);
                        headerCursor += size - readCursor;
                        return true;
                    }

                    Int32 headerDelta = headerSize - headerCursor;
                    Buffer.BlockCopy(buffer, readCursor, headerBuffer, headerCursor, headerDelta);
                    readCursor += headerDelta;
                    headerCursor += headerDelta;

                    // The fifth header byte selects the frame kind; the cast accepts any byte, and
                    // values matching no case reach the default branch.
                    result.MessageType = (EMessageType)headerBuffer[4];

                    switch (result.MessageType)
                    {
                        // Watchdog and disable frames carry no payload: the handler gets
                        // MessageType with a null buffer and size 0, and headerCursor goes back to
                        // 0 so the next byte starts a new header.
                        case EMessageType.WatchdogRequest:
                            #region Alert Data
                            result.SetBuffer(null, 0);

                            if (Completed != null)
                            {
                                Completed(this, result);
                            }

                            headerCursor = 0;
                            #endregion
                            break;

                        case EMessageType.WatchdogResponse:
                            #region Alert Data
                            result.SetBuffer(null, 0);

                            if (Completed != null)
                            {
                                Completed(this, result);
                            }

                            headerCursor = 0;
                            #endregion
                            break;
                        case EMessageType.DisableWatchdog:
                            #region Alert Data
                            result.SetBuffer(null, 0);

                            if (Completed != null)
                            {
                                Completed(this, result);
                            }

                            headerCursor = 0;
                            #endregion
                            break;

                        case EMessageType.Data:
                            #region Start Data
                            // Bytes 0-3 hold the length in network (big-endian) order; for example
                            // 00 00 00 0A gives 10 on either host byte order.
                            wantedDataSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(headerBuffer, 0));

                            if (wantedDataSize > maxDataLimit)
                            {
                                return false;
                            }

                            // Lengths up to 8192 go into defaultBuffer and larger ones get their
                            // own array; the same comparison at the copy steps below picks the
                            // same buffer.
                            if (wantedDataSize > defaultBufferSize)
                            {
                                longBuffer = new Byte[wantedDataSize];
                            }
                            #endregion
                            break;

                        // An unrecognised type byte is still reported, with the cast value in
                        // MessageType and no buffer, and header reading restarts at the next byte.
                        default:
                            #region Error - No valid header byte found - start looking for new header
                            result.SetBuffer(null, 0);

                            if (Completed != null)
                            {
                                Completed(this, result);
                            }

                            headerCursor = 0;
                            #endregion
                            break;
                    }

                    // Re-enters the loop: control frames lead straight to the next header, while
                    // Data moves on to the payload branch because headerCursor is now 5.
                    continue;
                }
                #endregion

                #region Look for data
                //end of buffer, no data read
                if (size == readCursor)
                {
                    // Header complete but no payload bytes left in this buffer; the state is kept
                    // and the next call resumes at the payload.
                    return true;
                }

                //not a complete data packet, alert no
                if ((size - readCursor) < (wantedDataSize - dataCursor))
                {
                    // Payload still short, so the loop ends and the tail copy after it stores what
                    // is there.
                    break; //exit while loop, caller expects no new packets immediately - wait for the next buffer.
                } 

                // Bytes still missing for this payload; dataCursor is non-zero when earlier calls
                // stored part of it. Example: wantedDataSize 10 and dataCursor 4 take 6 bytes
                // here.
                Int32 bufferDelta = wantedDataSize - dataCursor;
                if (wantedDataSize > defaultBufferSize)
                {
                    Buffer.BlockCopy(buffer, readCursor, longBuffer, dataCursor, bufferDelta);
                    // The handler receives the array allocated for this frame, with its exact
                    // length as size.
                    result.SetBuffer(longBuffer, wantedDataSize);

                    if (Completed != null)
                    {
                        Completed(this, result);
                    }

                    // Moves past the payload and clears the state, so the loop reads the next
                    // frame's header from the same buffer.
                    readCursor += bufferDelta;

                    Reset();
                }
                else
                {
                    Buffer.BlockCopy(buffer, readCursor, defaultBuffer, dataCursor, bufferDelta);
                    // defaultBuffer is overwritten by the next small frame, even one later in this
                    // same buffer, so handlers must copy from it during the call.
                    result.SetBuffer(defaultBuffer, wantedDataSize);

                    if (Completed != null)
                    {
                        Completed(this, result);
                    }

                    readCursor += bufferDelta;
                    
                    Reset();
                }
                #endregion
            }

            // make sure data cursor is the last read in buffer
            // handle data less than the wanted - just make sure
            if (wantedDataSize > defaultBufferSize)
            {
                // Appends the rest of the input to the partial payload and advances dataCursor, so
                // the next call resumes the copy at the right offset. Example: with 10 wanted and
                // 4 arrived, dataCursor becomes 4.
                Buffer.BlockCopy(buffer, readCursor, longBuffer, dataCursor, size - readCursor);
                dataCursor += (size - readCursor);
                return true;
            }
            else
            {
                Buffer.BlockCopy(buffer, readCursor, defaultBuffer, dataCursor, size - readCursor);
                dataCursor += (size - readCursor);
                return true;
            }
        }
    }



    /// <summary>
    /// Same stream handling with a four-byte header that holds only the big-endian length; with no
    /// type byte there are no control frames.
    /// </summary>
    internal sealed class OldCynotorProtocol
    {
        // default buffer size to use for non-special data requests
        private const Int32 defaultBufferSize = 8192;

        // header size and the max data size limit (1GB)
        private const Int32 headerSize = 4;
        private const Int32 maxDataLimit = 1073741824;


        private Byte[] headerBuffer = new Byte[headerSize];
        // incoming data buffer, larger buffers may need to be created on demand 
        // (for infrequent larger transfers)
        private Byte[] defaultBuffer = new Byte[defaultBufferSize];
        private Byte[] longBuffer;

        // data cursors, to track what's been received
        private Int32 headerCursor;
        private Int32 dataCursor;

        private Int32 wantedDataSize;

        private CynotorParseResultArgs result = new CynotorParseResultArgs();

        public event EventHandler<CynotorParseResultArgs> Completed;

        public OldCynotorProtocol()
        {
            Reset();
        }

        private void Reset()
        {
            #region contract

            #endregion

            headerCursor = 0;
            dataCursor = 0;
            wantedDataSize = 0;
            longBuffer = null;
        }

        public Boolean Parse(Byte[] buffer, Int32 size)
        {
            #region contract

            #endregion

            Int32 readCursor = 0;

            if (size <= 0)
                return false;


            if (Completed == null)
                return false;

            // step through all bytes in buffer, assuming there may be 1 to many
            // complete packages in the current buffer (TCP stream)
            while (true)
            {
                if (headerCursor < headerSize)
                {
                    if ((size - readCursor) < headerSize - headerCursor)
                    {
                        Buffer.BlockCopy(buffer, readCursor, headerBuffer, headerCursor, size - readCursor);
                        headerCursor += size - readCursor;
                        return true;
                    }

                    Int32 headerDelta = headerSize - headerCursor;
                    Buffer.BlockCopy(buffer, readCursor, headerBuffer, headerCursor, headerDelta);
                    readCursor += headerDelta;
                    headerCursor += headerDelta;

                    // There is no type byte in this header, so MessageType is fixed to Data for
                    // every frame.
                    result.MessageType = EMessageType.Data;

                    #region Data
                    wantedDataSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(headerBuffer, 0));

                    // Same 2^30 limit as above; returning false leaves the header marked complete.
                    if (wantedDataSize > maxDataLimit)
                    {
                        return false;
                    }

                    if (wantedDataSize > defaultBufferSize)
                    {
                        longBuffer = new Byte[wantedDataSize];
                    }
                    #endregion

                    continue;
                }

                //end of buffer, no data read
                if (size == readCursor)
                {
                    return true;
                }

                //not a complete data packet, alert no
                if ((size - readCursor) < (wantedDataSize - dataCursor))
                {
                    break; //exit while loop, caller expects no new packets immediately - wait for the next buffer.
                }

                Int32 bufferDelta = wantedDataSize - dataCursor;
                // Payloads over 8192 bytes were gathered in their own array; smaller ones share
                // defaultBuffer, which later frames overwrite.
                if (wantedDataSize > defaultBufferSize)
                {
                    Buffer.BlockCopy(buffer, readCursor, longBuffer, dataCursor, bufferDelta);
                    result.SetBuffer(longBuffer, wantedDataSize);

                    if (Completed != null)
                    {
                        Completed(this, result);
                    }

                    readCursor += bufferDelta;
                    Reset();
                }
                else
                {
                    Buffer.BlockCopy(buffer, readCursor, defaultBuffer, dataCursor, bufferDelta);
                    result.SetBuffer(defaultBuffer, wantedDataSize);

                    if (Completed != null)
                    {
                        Completed(this, result);
                    }

                    readCursor += bufferDelta;
                    Reset();
                }
            }

            // make sure data cursor is the last read in buffer
            // handle data less than the wanted - just make sure
            if (wantedDataSize > defaultBufferSize)
            {
                // Stores the partial payload and advances dataCursor for the next call, as in the
                // five-byte parser.
                Buffer.BlockCopy(buffer, readCursor, longBuffer, dataCursor, size - readCursor);
                dataCursor += (size - readCursor);
                return true;
            }
            else
            {
                Buffer.BlockCopy(buffer, readCursor, defaultBuffer, dataCursor, size - readCursor);
                dataCursor += (size - readCursor);
                return true;
            }
        }
    }
}
