/*
 * Splits the byte stream from one proxy connection into frames and builds outgoing frames for it.
 * Byte 0 of each frame is 0 for a control message or a channel number from 1 to 255 for session
 * traffic. rxDecodeFromProxy collects incoming bytes in recvBuffer and cuts them into frames by
 * rules that depend on the channel type. It hands control messages to handleProxyMessage, TCP
 * channel messages to handleSessionMessage and RTP payloads straight to the context, then calls
 * itself again for any leftover bytes. The tx* methods take channels through getFreeChannel, fill
 * the reused txMessage and send it through sendMessage, which adds the 5-byte header. Channels go
 * from FREE to ACTIVE on a start request, to WAIT_ON_END or WAIT_ON_END_CANCELLED on a local stop,
 * and back to FREE when the proxy ends, refuses or fails the session; channelsInUse follows these
 * changes so that context.noMoreActiveSessions fires at zero.
 */
using System;
using System.Linq;

namespace Cynotor.Ng.Connections.Vtp {
    /// <summary>
    /// Holds a fixed table of channels, a receive buffer that can keep a partial frame between
    /// calls, and a send buffer that every transmit path writes into before handing it to the SSL
    /// connection.
    /// </summary>
    public class VtpClientProtocol {
        /// <summary>
        /// Header byte 0 marks a control message for the proxy itself; any other header byte is a
        /// channel number from 1 to 255.
        /// </summary>
        private const short VTP_MESSAGE = 0;
        /// <summary>
        /// Starting size of both buffers and, in sendMessage, the largest piece passed to one Send
        /// call.
        /// </summary>
        private const int MAX_LENGTH = 16384;

        /// <summary>
        /// Index i holds channel number i + 1, so the 255 slots cover every nonzero header byte.
        /// </summary>
        private Private.ChannelInfo[] channels = new Private.ChannelInfo[255];
        private Private.VtpPrivate context;
        /// <summary>
        /// Index into channels where getFreeChannel starts its search; it keeps its value between
        /// calls, so allocation goes round the table instead of always restarting at channel 1.
        /// </summary>
        private short huntId;
        /// <summary>
        /// Incremented by every session start that gets a channel and decremented in
        /// decrementAndNotifyLast; proxyConnectionLost sets it back to zero.
        /// </summary>
        private int channelsInUse;

        /// <summary>
        /// Number of valid bytes at the start of recvBuffer; bytes past this count are stale.
        /// </summary>
        private int bytesInBuffer = 0;

        /// <summary>
        /// These message objects are reused: each send calls Clear and refills the tx object, and
        /// each decode overwrites the rx object, so a reference to one is only good until the next
        /// call.
        /// </summary>
        private messages.VtpClientMessage txMessage = new messages.VtpClientMessage();
        private messages.VtpClientMessage rxMessage = new messages.VtpClientMessage();
        private messages.VtpSessionMessage txSessionMessage = new messages.VtpSessionMessage();
        private messages.VtpSessionMessage rxSessionMessage = new messages.VtpSessionMessage();

        /// <summary>
        /// Shared by sendMessage and both RTP send methods; sendMessage may replace it with a
        /// larger array, which is then kept.
        /// </summary>
        byte[] sendBuffer = new byte[MAX_LENGTH];
        /// <summary>
        /// Set to null after a control frame that exactly fills it; rxDecodeFromProxy then
        /// allocates a new array sized to the next input.
        /// </summary>
        byte[] recvBuffer = new byte[MAX_LENGTH];

        public VtpClientProtocol(Private.VtpPrivate context) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                this.context = context;
                // Creates each channel with its number, for example slot 0 gets channel 1 and slot
                // 254 gets channel 255.
                for (short i = 0; i < channels.Count(); i++) {
                    channels[i] = new Private.ChannelInfo((short) (i + 1));
                }
            }
        }

        /// <summary>
        /// Frees every channel and zeroes the counter without calling any context callback, so no
        /// per-session end notice and no noMoreActiveSessions is raised here.
        /// </summary>
        public void proxyConnectionLost() {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Setting state of {0} channels", channels.Count());
                for (int i = 0; i < channels.Count(); i++) {
                    channels[i].State = Private.ChannelInfo.StateEnum.STATE_FREE;
                }

                channelsInUse = 0;
            }
        }

        /// <summary>
        /// Only resets the count; recvBuffer keeps its array, so the caller can copy leftover bytes
        /// into it afterwards.
        /// </summary>
        private void clearByteByffer() {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                bytesInBuffer = 0;
            }
        }

        /// <summary>
        /// Maps a wire channel number to its slot; 0, negatives and numbers above 255 give null,
        /// and the proxy message handlers check for that.
        /// </summary>
        private Private.ChannelInfo getChannel(int channel) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                if (channel < 1 || channel > channels.Length) {
                    return null;
                }
                return channels[channel - 1];
            }
        }

        /// <summary>
        /// True while at least one started session has not yet been released by the proxy.
        /// </summary>
        public bool sessionsActive() {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                return channelsInUse > 0;
            }
        }

        /// <summary>
        /// Tells the proxy how many bytes of one TCP channel frame were consumed; it uses
        /// txSessionMessage and goes out with the channel number as header on that channel's stored
        /// connection.
        /// </summary>
        private void sendEndPointDataAck(Private.ChannelInfo channel, int size) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                txSessionMessage.Clear();
                txSessionMessage.ieMessageType.Present = true;
                txSessionMessage.ieMessageType.m_eMessageType = messages.VtpSessionMessage.MessageType.EMessageType.EndPointDataAck;

                txSessionMessage.ieEndPointAckSize.Present = true;
                txSessionMessage.ieEndPointAckSize.size = size;

                sendMessage(txSessionMessage, channel.Channel, channel.ConnectionReference);
            }
        }

        /// <summary>
        /// Appends length bytes from buffer to recvBuffer and handles at most one complete frame at
        /// the front. If bytes remain after that frame, they are moved to the front and the method
        /// calls itself with length 0 to handle the next one. An incomplete frame stays in
        /// recvBuffer until more bytes arrive. Recursion depth grows with the number of frames in
        /// one call.
        /// </summary>
        public void rxDecodeFromProxy(object connectionReference, byte[] buffer, int length) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Vtp, "length       ", length);
                if (length > 0) {
                    // Grows to exactly the size needed and keeps the buffered bytes; for example,
                    // 16000 buffered plus 1000 new gives a 17000-byte array. A null recvBuffer
                    // just gets a new array of the input length.
                    if (recvBuffer == null || recvBuffer.Length < bytesInBuffer + length) {
                        byte[] grownBuffer = new byte[bytesInBuffer + length];
                        if (recvBuffer != null) {
                            Buffer.BlockCopy(recvBuffer, 0, grownBuffer, 0, bytesInBuffer);
                        }
                        recvBuffer = grownBuffer;
                    }
                    Buffer.BlockCopy(buffer, 0, recvBuffer, bytesInBuffer, length);
                    bytesInBuffer += length;
                }

                // The recursive calls arrive here with length 0, so they only work on what is
                // already buffered.
                if (bytesInBuffer > 0) {
                    cynotor.ng.logtrace.FwTraceFunctionParameter(LogTrace.Activity.Vtp, "recvBuffer[0]", recvBuffer[0]);
                    // Control frame: header 0, four size bytes, then an encoded VtpClientMessage
                    // of that size.
                    if (recvBuffer[0] == VTP_MESSAGE) {
                        using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                            // Fewer than five bytes means the size field itself is incomplete, so
                            // nothing is consumed.
                            if (bytesInBuffer >= 5) {
                                // The machine-order read from BitConverter is passed through
                                // Private.IpAddress.ReverseEndiannessIfNeccessary before use;
                                // sendMessage writes this same field most significant byte first.
                                uint size = Private.IpAddress.ReverseEndiannessIfNeccessary(BitConverter.ToUInt32(recvBuffer, 1));
                                // Computed as long so that a size near uint's maximum cannot wrap
                                // round when the 5 header bytes are added; for example, size 10
                                // gives a 15-byte frame.
                                long frameLength = (long) size + 5;
                                if (bytesInBuffer >= frameLength) {
                                    // The frame is consumed even if Decode returns false; only the
                                    // dispatch is skipped.
                                    if (rxMessage.Decode(recvBuffer, 5, (int)size)) {
                                        cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Received VTP Message:\n{0}", rxMessage.ToString());
                                        handleProxyMessage(connectionReference, rxMessage);
                                    }
                                    // Example: with 20 bytes buffered and a 15-byte frame, 5 bytes
                                    // are left; they are copied out, placed at offset 0 and
                                    // handled by the recursive call.
                                    if (bytesInBuffer > frameLength) {
                                        byte[] tempBuffer = new byte[bytesInBuffer - frameLength];
                                        Buffer.BlockCopy(recvBuffer, (int)size + 5, tempBuffer, 0, tempBuffer.Count());
                                        clearByteByffer();
                                        Buffer.BlockCopy(tempBuffer, 0, recvBuffer, 0, tempBuffer.Count());
                                        bytesInBuffer = tempBuffer.Count();
                                        rxDecodeFromProxy(connectionReference, null, 0);
                                    } else {
                                        // The whole buffer was exactly one frame, so the array is
                                        // dropped and the next append reallocates it.
                                        recvBuffer = null;
                                        bytesInBuffer = 0;
                                    }
                                }
                            }
                        }
                    } else {
                        // A nonzero header byte is always 1–255, which getChannel always maps, so
                        // channel is not null here.
                        var channel = getChannel(recvBuffer[0]);
                        cynotor.ng.logtrace.FwTraceMultiLineFunctionParameter(LogTrace.Activity.Vtp, "channel      ", channel);

                        // Data for a channel that is not in use cannot be framed, because the
                        // framing rule depends on the channel's type.
                        if (channel.State == Private.ChannelInfo.StateEnum.STATE_FREE) {
                            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                                cynotor.ng.logtrace.Log("Received message on free channel. Weird.");
                                // Everything buffered is dropped, including any later frames
                                // behind this one.
                                clearByteByffer();
                            }
                        } else {
                            switch (channel.Type) {
                            case Private.ChannelInfo.ChannelTypeEnum.TYPE_TCP:
                                using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                                    // TCP channel frames use the same 5-byte header as control
                                    // frames, with the channel number in place of 0, and carry an
                                    // encoded VtpSessionMessage.
                                    if (bytesInBuffer >= 5) {
                                        uint size = Private.IpAddress.ReverseEndiannessIfNeccessary(BitConverter.ToUInt32(recvBuffer, 1));
                                        long frameLength = (long) size + 5;
                                        if (bytesInBuffer >= frameLength) {
                                            // The ack counts the whole frame including its header,
                                            // for example 15 for a 10-byte payload. It is sent
                                            // before decoding, so it goes out even when Decode
                                            // fails.
                                            sendEndPointDataAck(channel, (int)size + 5);
                                            if (rxSessionMessage.Decode(recvBuffer, 5, (int)size)) {
                                                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Received VTP Session Message:\n{0}", rxSessionMessage.ToString());
                                                handleSessionMessage(channel, rxSessionMessage);
                                            }
                                        }
                                        // When bytesInBuffer is below frameLength, neither branch
                                        // runs and the partial frame waits; unlike the control
                                        // path, an exact fit only resets the count and keeps the
                                        // array.
                                        if (bytesInBuffer > frameLength) {
                                            byte[] tempBuffer = new byte[bytesInBuffer - frameLength];
                                            Buffer.BlockCopy(recvBuffer, (int)size + 5, tempBuffer, 0, tempBuffer.Count());
                                            clearByteByffer();
                                            Buffer.BlockCopy(tempBuffer, 0, recvBuffer, 0, tempBuffer.Count());
                                            bytesInBuffer = tempBuffer.Count();
                                            rxDecodeFromProxy(connectionReference, null, 0);
                                        } else if (bytesInBuffer == frameLength) {
                                            clearByteByffer();
                                        }
                                    }
                                }
                                break;
                            case Private.ChannelInfo.ChannelTypeEnum.TYPE_RTP:
                                // Fixed-payload RTP frame: header, one sequence byte, then exactly
                                // payloadSize bytes as stored by txSessionStartRtpRequest. There
                                // is no length field, so framing depends on that stored size.
                                if (bytesInBuffer >= 2 + channel.rtp.payloadSize) {
                                    byte rxSequence = recvBuffer[1];
                                    // Step of the sequence byte from the previous frame. A
                                    // difference of zero or less is read again as a signed 8-bit
                                    // value, so wrap-round counts forward: previous 250 and
                                    // received 3 give -247, which as sbyte is 9.
                                    short deltaSequence = (short) (rxSequence - channel.rtp.previousSequence);
                                    if (deltaSequence <= 0) {
                                        deltaSequence = (sbyte) (rxSequence - channel.rtp.previousSequence);
                                    }
                                    if (deltaSequence < 0) {
                                        // A step that is still negative, meaning an earlier frame,
                                        // is made positive: previous 10 and received 8 give -2 and
                                        // then 2, so emulatedSequence keeps increasing.
                                        deltaSequence = (short) -deltaSequence;
                                    }
                                    // emulatedSequence extends the 8-bit wire sequence into a
                                    // running count, kept per channel in channel.rtp.
                                    channel.rtp.emulatedSequence += deltaSequence;
                                    channel.rtp.previousSequence = rxSequence;

                                    int deltaEmulatedSeq = channel.rtp.emulatedSequence - channel.rtp.previousEmulatedSequence;
                                    // The timestamp advances by samplesPerFrame for each sequence
                                    // step; for example, a step of 9 with 160 samples per frame
                                    // adds 1440.
                                    channel.rtp.emulatedTimestamp += channel.rtp.samplesPerFrame*deltaEmulatedSeq;
                                    channel.rtp.previousEmulatedSequence = channel.rtp.emulatedSequence;
                                    // The payload starts after the two-byte header and is passed
                                    // to the context in place inside recvBuffer, before the
                                    // leftover bytes are moved.
                                    context.vtpSessionRtpData(channel, recvBuffer, 2, channel.rtp.payloadSize, channel.rtp.emulatedSequence, channel.rtp.emulatedTimestamp);

                                    // Leftover bytes after the payload are shifted to the front
                                    // and handled recursively, as in the control path.
                                    if (bytesInBuffer > 2 + channel.rtp.payloadSize) {
                                        byte[] tempBuffer = new byte[bytesInBuffer - (channel.rtp.payloadSize + 2)];
                                        Buffer.BlockCopy(recvBuffer, (channel.rtp.payloadSize + 2), tempBuffer, 0, tempBuffer.Count());
                                        clearByteByffer();
                                        Buffer.BlockCopy(tempBuffer, 0, recvBuffer, 0, tempBuffer.Count());
                                        bytesInBuffer = tempBuffer.Count();
                                        rxDecodeFromProxy(connectionReference, null, 0);
                                    } else {
                                        clearByteByffer();
                                    }
                                }
                                break;
                            case Private.ChannelInfo.ChannelTypeEnum.TYPE_RTP_VAR_PAYLOAD:
                                // Variable-payload RTP frame: header, sequence byte, two-byte
                                // payload length, then the payload.
                                if (bytesInBuffer >= 4) {
                                    // The length is read most significant byte first; bytes 0x01
                                    // and 0x40 give 320, so the full frame needs 324 bytes.
                                    int recvBufferPayload = (((recvBuffer[2] & 0xff) << 8) + (recvBuffer[3] & 0xff));
                                    // Until the full payload is buffered, nothing is consumed and
                                    // the sequence state stays unchanged.
                                    if (bytesInBuffer >= recvBufferPayload + 4) {
                                        byte rxSequence = recvBuffer[1];
                                        // Same sequence and timestamp tracking as in the
                                        // fixed-payload case.
                                        short deltaSequence = (short) (rxSequence - channel.rtp.previousSequence);
                                        if (deltaSequence <= 0) {
                                            deltaSequence = (sbyte) (rxSequence - channel.rtp.previousSequence);
                                        }
                                        if (deltaSequence < 0) {
                                            deltaSequence = (short) -deltaSequence;
                                        }
                                        channel.rtp.emulatedSequence += deltaSequence;
                                        channel.rtp.previousSequence = rxSequence;

                                        int deltaEmulatedSeq = channel.rtp.emulatedSequence - channel.rtp.previousEmulatedSequence;
                                        channel.rtp.emulatedTimestamp += channel.rtp.samplesPerFrame*deltaEmulatedSeq;
                                        channel.rtp.previousEmulatedSequence = channel.rtp.emulatedSequence;
                                        // The payload begins after the four-byte header and has
                                        // the length read from the frame, not a stored size.
                                        context.vtpSessionRtpData(channel, recvBuffer, 4, recvBufferPayload, channel.rtp.emulatedSequence, channel.rtp.emulatedTimestamp);
                                        if (bytesInBuffer > recvBufferPayload + 4) {
                                            byte[] tempBuffer = new byte[bytesInBuffer - (recvBufferPayload + 4)];
                                            Buffer.BlockCopy(recvBuffer, recvBufferPayload + 4, tempBuffer, 0, tempBuffer.Count());
                                            clearByteByffer();
                                            Buffer.BlockCopy(tempBuffer, 0, recvBuffer, 0, tempBuffer.Count());
                                            bytesInBuffer = tempBuffer.Count();
                                            rxDecodeFromProxy(connectionReference, null, 0);
                                        } else {
                                            clearByteByffer();
                                        }
                                    }
                                }
                                break;
                            }

                        }
                    }
                } else {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "No bytes in buffer");
                }
            }
        }

        /// <summary>
        /// Called once for each session the proxy releases; the last one triggers
        /// context.noMoreActiveSessions, and otherwise only a trace is written.
        /// </summary>
        private void decrementAndNotifyLast() {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                channelsInUse--;
                if (channelsInUse == 0) {
                    context.noMoreActiveSessions();
                } else {
                    cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "{0} active channels remaining", channelsInUse);
                }
            }
        }

        /// <summary>
        /// Dispatches a decoded control message by its type. Session-related types look up the
        /// channel from the SessionNumber field and act according to the channel's state. Messages
        /// with no type, no session number or a number outside 1–255 are logged and ignored.
        /// </summary>
        private void handleProxyMessage(object connectionReference, messages.VtpClientMessage message) {

            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                if (message.ieMessageType.Present) {
                    switch (message.ieMessageType.m_eMessageType.Value) {
                    case messages.VtpClientMessage.MessageType.EMessageType.EndSession:
                        if (message.ieSessionNumber.Present) {
                            var channel = getChannel(message.ieSessionNumber.sessionNumber.Value);
                            if (channel == null) {
                                cynotor.ng.logtrace.Log("Invalid IE: SessionNumber {0}", message.ieSessionNumber.sessionNumber.Value);
                                break;
                            }
                            // ACTIVE and WAIT_ON_END report to the context, WAIT_ON_END_CANCELLED
                            // only releases the counter, and a FREE channel matches no case.
                            switch (channel.State) {
                            case Private.ChannelInfo.StateEnum.STATE_ACTIVE:
                            case Private.ChannelInfo.StateEnum.STATE_WAIT_ON_END:
                                // These defaults apply when the proxy sent no EndSessionReason.
                                int reason = 0;
                                string description = "Proxy issued or forwarded end session";
                                if (message.ieEndSessionReason.Present) {
                                    reason = message.ieEndSessionReason.reasonCode.Value;
                                    description = message.ieEndSessionReason.reason.Value;
                                }

                                context.vtpSessionEndedFromProxy(channel, reason, description);
                                decrementAndNotifyLast();
                                // The state still has its earlier value here, because FREE is set
                                // only after this switch. ACTIVE means the proxy started the end,
                                // so it gets an EndSession back with the same reason. In
                                // WAIT_ON_END this message is already the answer to our own
                                // EndSession, so nothing is sent.
                                if (channel.State == Private.ChannelInfo.StateEnum.STATE_ACTIVE) {
                                    // EndSession received and no pending end request from us.
                                    // Reply with end session response
                                    txMessage.Clear();
                                    txMessage.ieMessageType.Present = true;
                                    txMessage.ieMessageType.m_eMessageType = messages.VtpClientMessage.MessageType.EMessageType.EndSession;

                                    txMessage.ieSessionNumber.Present = true;
                                    txMessage.ieSessionNumber.sessionNumber = channel.Channel;

                                    txMessage.ieEndSessionReason.Present = true;
                                    txMessage.ieEndSessionReason.reasonCode = reason;
                                    txMessage.ieEndSessionReason.reason = description;

                                    // Goes out with header 0 on the connection the message arrived
                                    // on.
                                    sendMessage(txMessage, VTP_MESSAGE, connectionReference);
                                }


                                break;
                            case Private.ChannelInfo.StateEnum.STATE_WAIT_ON_END_CANCELLED:
                                decrementAndNotifyLast();
                                break;
                            }

                            // Runs for every state, including a channel that was already FREE, so
                            // vtpSessionEnded is called for every EndSession with a valid channel
                            // number.
                            channel.State = Private.ChannelInfo.StateEnum.STATE_FREE;
                            context.vtpSessionEnded(channel, "");
                        } else {
                            cynotor.ng.logtrace.Log("Missing IE: SessionNumber");
                        }
                        break;
                    case messages.VtpClientMessage.MessageType.EMessageType.SessionRefused:
                        if (message.ieSessionNumber.Present) {
                            var channel = getChannel(message.ieSessionNumber.sessionNumber.Value);
                            if (channel == null) {
                                cynotor.ng.logtrace.Log("Invalid IE: SessionNumber {0}", message.ieSessionNumber.sessionNumber.Value);
                                break;
                            }
                            switch (channel.State) {
                            case Private.ChannelInfo.StateEnum.STATE_ACTIVE:
                            case Private.ChannelInfo.StateEnum.STATE_WAIT_ON_END:
                                // A refused session is reported only through vtpSessionRefused;
                                // unlike EndSession, vtpSessionEnded is not called.
                                context.vtpSessionRefused(channel);
                                decrementAndNotifyLast();
                                break;
                            case Private.ChannelInfo.StateEnum.STATE_WAIT_ON_END_CANCELLED:
                                decrementAndNotifyLast();
                                break;
                            }
                            // The channel becomes available to getFreeChannel again.
                            channel.State = Private.ChannelInfo.StateEnum.STATE_FREE;
                        } else {
                            cynotor.ng.logtrace.Log("Missing IE: SessionNumber");
                        }
                        break;
                    // A connection failure is reported with the proxy's reason if one is present,
                    // otherwise with code -1 and a fixed text, and then the channel is freed.
                    case messages.VtpClientMessage.MessageType.EMessageType.VtpTcpConnectionFailed:
                        if (message.ieSessionNumber.Present) {
                            var channel = getChannel(message.ieSessionNumber.sessionNumber.Value);
                            if (channel == null) {
                                cynotor.ng.logtrace.Log("Invalid IE: SessionNumber {0}", message.ieSessionNumber.sessionNumber.Value);
                                break;
                            }
                            switch (channel.State) {
                            case Private.ChannelInfo.StateEnum.STATE_ACTIVE:
                            case Private.ChannelInfo.StateEnum.STATE_WAIT_ON_END:
                                if (message.ieEndSessionReason.Present) {
                                    context.vtpSessionConnectFailed(channel, message.ieEndSessionReason.reasonCode.Value, message.ieEndSessionReason.reason.Value);
                                } else {
                                    context.vtpSessionConnectFailed(channel, -1, "A connection could not be established");
                                }

                                decrementAndNotifyLast();
                                break;
                            case Private.ChannelInfo.StateEnum.STATE_WAIT_ON_END_CANCELLED:
                                decrementAndNotifyLast();
                                break;
                            }
                            channel.State = Private.ChannelInfo.StateEnum.STATE_FREE;
                        } else {
                            cynotor.ng.logtrace.Log("Missing IE: SessionNumber");
                        }
                        break;
                    // Success notice: the channel keeps its current state and only the context is
                    // told; a cancelled session is left to the proxy's later messages.
                    case messages.VtpClientMessage.MessageType.EMessageType.VtpTcpConnectionEstablished:
                        if (message.ieSessionNumber.Present) {
                            var channel = getChannel(message.ieSessionNumber.sessionNumber.Value);
                            if (channel == null) {
                                cynotor.ng.logtrace.Log("Invalid IE: SessionNumber {0}", message.ieSessionNumber.sessionNumber.Value);
                                break;
                            }

                            switch (channel.State) {
                            case Private.ChannelInfo.StateEnum.STATE_ACTIVE:
                            case Private.ChannelInfo.StateEnum.STATE_WAIT_ON_END:
                                context.vtpSessionConnected(channel);
                                break;
                            case Private.ChannelInfo.StateEnum.STATE_WAIT_ON_END_CANCELLED:
                                // Dont do anything, just wait for the Proxy to reply
                                break;
                            }
                        } else {
                            cynotor.ng.logtrace.Log("Missing IE: SessionNumber");
                        }
                        break;
                    // The proxy asks for the session to stop; the channel state is not changed
                    // here.
                    case messages.VtpClientMessage.MessageType.EMessageType.StopRequest:
                        if (message.ieSessionNumber.Present) {
                            var channel = getChannel(message.ieSessionNumber.sessionNumber.Value);
                            if (channel == null) {
                                cynotor.ng.logtrace.Log("Invalid IE: SessionNumber {0}", message.ieSessionNumber.sessionNumber.Value);
                                break;
                            }
                            switch (channel.State) {
                            case Private.ChannelInfo.StateEnum.STATE_ACTIVE:
                            case Private.ChannelInfo.StateEnum.STATE_WAIT_ON_END:
                                context.vtpSessionStopRequest(channel);
                                break;
                            case Private.ChannelInfo.StateEnum.STATE_WAIT_ON_END_CANCELLED:
                                // Dont do anything, just wait for the Proxy to reply
                                break;
                            }
                        } else {
                            cynotor.ng.logtrace.Log("Missing IE: SessionNumber");
                        }

                        break;

                    // Reply to txEchoRequest; the payload and its length are handed to the
                    // context.
                    case messages.VtpClientMessage.MessageType.EMessageType.EchoDataResponse:
                        if (message.ieEchoData.Present) {
                            context.echoDataResponse(message.ieEchoData.payload.Value, message.ieEchoData.payload.BufferLength);
                        } else {
                            cynotor.ng.logtrace.Log("Missing IE: EchoData");
                        }
                        break;

                    case messages.VtpClientMessage.MessageType.EMessageType.PreferredWanUpdate:
                        if (message.iePreferredWan.Present) {
                            context.reportPreferredWanUpdate(message.iePreferredWan.preferredWan.Value);
                        } else {
                            cynotor.ng.logtrace.Log("Missing IE: PreeferredWan");
                        }
                        break;

                    // No fields are read; only the context is told.
                    case messages.VtpClientMessage.MessageType.EMessageType.ShutdownRequest:
                        context.reportShutdownRequested();
                        break;
                    default:
                        // No default action
                        break;
                    }
                } else {
                    cynotor.ng.logtrace.Log("Missing IE: MessageType");
                }
            }
        }

        /// <summary>
        /// Handles a decoded TCP channel message. Only EndPointData is forwarded, as raw bytes with
        /// their length; other types and a missing type are silently ignored.
        /// </summary>
        private void handleSessionMessage(Private.ChannelInfo channel, messages.VtpSessionMessage message) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                if (message.ieMessageType.Present) {
                    switch (message.ieMessageType.m_eMessageType.Value) {
                    case messages.VtpSessionMessage.MessageType.EMessageType.EndPointData:
                        if (message.ieEndPointData.Present) {
                            context.sessionData(channel, message.ieEndPointData.binData.Value, message.ieEndPointData.binData.BufferLength);
                        } else {
                            cynotor.ng.logtrace.Log("Missing IE: EndPointData");
                        }
                        break;
                    default:
                        // no default action
                        break;
                    }
                }


            }
        }

        /// <summary>
        /// Frames an encoded message as header byte, four-byte length and body, and sends it on
        /// connectionReference. vtpHeader is 0 for control messages or a channel number for session
        /// messages.
        /// </summary>
        private void sendMessage(Messaging.CMessage message, short vtpHeader, object connectionReference) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                // Encode message
                message.Encode();

                int size = 5 + message.EncodedBufferSize;
                // Doubles from the current length until the frame fits: a 20000-byte body gives
                // size 20005, so 16384 becomes 32768. The larger array is kept for later sends.
                if (size > sendBuffer.Count()) {
                    int count = sendBuffer.Count();
                    while (count < size) {
                        count *= 2;
                    }

                    sendBuffer = new byte[count];
                }

                // Insert Header and size into buffer
                int length = message.EncodedBufferSize;
                // The header is cut to one byte, so channel numbers must stay within 0–255.
                sendBuffer[0] = (byte) vtpHeader;
                // This is the length of the body only, without the 5 header bytes, written most
                // significant byte first; a 10-byte body gives 00 00 00 0A.
                sendBuffer[1] = (byte) (length >> 24);
                sendBuffer[2] = (byte) (length >> 16);
                sendBuffer[3] = (byte) (length >> 8);
                sendBuffer[4] = (byte) length;

                // Insert message into buffer
                Array.Copy(message.EncodedBuffer, 0, sendBuffer, 5, length);

                // logging
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "VTP Header {0}", vtpHeader);
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Message ({0} bytes)\n{1}", length, message.ToString());

                // Frames larger than MAX_LENGTH are passed to Send in MAX_LENGTH pieces, in order;
                // for example, 20005 bytes go as 16384 and then 3621.
                if (size > MAX_LENGTH) {
                    int progress = 0;
                    while (progress < size) {
                        if (progress + MAX_LENGTH < size) {
                            cynotor.ng.connections.ssl.connection.Send(connectionReference, sendBuffer, progress, MAX_LENGTH);
                            progress += MAX_LENGTH;
                        } else {
                            cynotor.ng.connections.ssl.connection.Send(connectionReference, sendBuffer, progress, (size - progress));
                            progress = size;
                        }
                    }
                } else {
                    // Send message
                    cynotor.ng.connections.ssl.connection.Send(connectionReference, sendBuffer, 0, size);
                }
            }
        }

        /// <summary>
        /// Encodes message and passes its bytes to sendSessionData, which wraps them as data inside
        /// txSessionMessage, so the result is encoded a second time.
        /// </summary>
        public void sendSessionMessage(object channelReference, Messaging.CMessage message, bool encryptionRequred) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Send SessionMessage on Channel: {0}\n{1}", ((Private.ChannelInfo) channelReference).Channel, message.ToString());

                message.Encode();
                sendSessionData(channelReference, message.EncodedBuffer, message.EncodedBufferSize, encryptionRequred);
            }
        }

        /// <summary>
        /// channelReference must be a Private.ChannelInfo, such as the session start methods
        /// return; the cast fails for anything else.
        /// </summary>
        public void sendSessionData(object channelReference, byte[] buffer, int length, bool encryptionRequred) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                Private.ChannelInfo channel = (Private.ChannelInfo) channelReference;
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Channel    = {0}", channel.Channel);
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Encryption = {0}", encryptionRequred);
                cynotor.ng.logtrace.FwTrace(LogTrace.Activity.Vtp, "Length     = {0}", length);
                // Data is sent only on ACTIVE TCP channels; for any other channel it is logged and
                // dropped, including channels that are waiting on an end.
                if (channel.State != Private.ChannelInfo.StateEnum.STATE_ACTIVE) {
                    cynotor.ng.logtrace.Log("Trying to send message on a channel that is not active");
                } else if (channel.Type != Private.ChannelInfo.ChannelTypeEnum.TYPE_TCP) {
                    cynotor.ng.logtrace.Log("Trying to send message on a channel that isnt meant for signaling");
                } else {
                    txSessionMessage.Clear();
                    txSessionMessage.ieMessageType.Present = true;
                    // The message type is one of two numeric values, chosen by encryptionRequred.
                    txSessionMessage.ieMessageType.m_eMessageType = (messages.VtpSessionMessage.MessageType.EMessageType) (encryptionRequred ? 4 : 1);

                    txSessionMessage.ieEndPointData.Present = true;
                    txSessionMessage.ieEndPointData.binData.Set(buffer, length);

                    // Sent with the channel number as header, on the connection stored when the
                    // channel was started.
                    sendMessage(txSessionMessage, channel.Channel, channel.ConnectionReference);
                }
            }
        }

        /// <summary>
        /// Returns the first FREE channel at or after huntId, wrapping round, or null when all 255
        /// are in use. It does not mark the channel; the callers set it ACTIVE, so the next search
        /// begins on that now-busy slot and steps past it.
        /// </summary>
        private Private.ChannelInfo getFreeChannel() {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                // Up to 255 advances after checking the start slot, enough to come back round to
                // it.
                short tries = 255;
                while (channels[huntId].State != Private.ChannelInfo.StateEnum.STATE_FREE && tries > 0) {
                    tries--;
                    huntId++;
                    if (huntId == channels.Count()) {
                        huntId = 0;
                    }
                }

                // Checked again because the loop can also end by running out of tries.
                if (channels[huntId].State != Private.ChannelInfo.StateEnum.STATE_FREE) {
                    cynotor.ng.logtrace.Log("All channels in use");
                    return null;
                }

                cynotor.ng.logtrace.FwTraceMultiLineFunctionParameter(LogTrace.Activity.Vtp, "channel", channels[huntId]);
                return channels[huntId];
            }
        }

        /// <summary>
        /// Sends ClientIdentification with the given version fields and description as a control
        /// message, with header 0.
        /// </summary>
        public void txIdentify(object connectionReference, int majorVersion, int minorVersion, int build, string description) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                txMessage.Clear();
                txMessage.ieMessageType.Present = true;
                txMessage.ieMessageType.m_eMessageType = messages.VtpClientMessage.MessageType.EMessageType.ClientIdentification;

                txMessage.ieClientIdentification.Present = true;
                txMessage.ieClientIdentification.majorVersion = majorVersion;
                txMessage.ieClientIdentification.minorVersion = minorVersion;
                txMessage.ieClientIdentification.build = build;
                txMessage.ieClientIdentification.description = description;

                sendMessage(txMessage, VTP_MESSAGE, connectionReference);
            }
        }

        /// <summary>
        /// Starts a TCP-type session whose request names only the channel number. It returns the
        /// channel as a handle for the send and stop methods, or null when no channel is free.
        /// </summary>
        public Private.ChannelInfo txPasServerSessionStart(object connectionReference) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                Private.ChannelInfo channel = getFreeChannel();
                if (channel != null) {
                    // Counted before the request is sent; it is released only when the proxy ends,
                    // refuses or fails this session, or by proxyConnectionLost.
                    channelsInUse++;

                    // Request pas server session
                    txMessage.Clear();
                    txMessage.ieMessageType.Present = true;
                    txMessage.ieMessageType.m_eMessageType = messages.VtpClientMessage.MessageType.EMessageType.PasServerSessionRequest;

                    txMessage.ieSessionNumber.Present = true;
                    txMessage.ieSessionNumber.sessionNumber = channel.Channel;

                    sendMessage(txMessage, VTP_MESSAGE, connectionReference);

                    // State, type and connection are recorded after sending; the receive path uses
                    // Type to frame this channel's data, and the send paths use
                    // ConnectionReference.
                    channel.State = Private.ChannelInfo.StateEnum.STATE_ACTIVE;
                    channel.Type = Private.ChannelInfo.ChannelTypeEnum.TYPE_TCP;
                    channel.ConnectionReference = connectionReference;

                    return channel;
                }

                // No channel, return null;
                return null;
            }
        }

        /// <summary>
        /// Ends the session like txStopSession but marks it WAIT_ON_END_CANCELLED, so the proxy's
        /// later replies for it reach the context only through vtpSessionEnded.
        /// </summary>
        public void txCancelSession(object channelReference) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                txStopSession(channelReference, true);
            }
        }

        /// <summary>
        /// Ends the session and waits in WAIT_ON_END; the proxy's EndSession reply then reaches
        /// vtpSessionEndedFromProxy and vtpSessionEnded, and no answer is sent back.
        /// </summary>
        public void txStopSession(object channelReference) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                txStopSession(channelReference, false);
            }
        }

        private void txStopSession(object channelReference, bool cancelled) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                Private.ChannelInfo channel = (Private.ChannelInfo) channelReference;
                // Only ACTIVE channels can be stopped; a second stop while waiting is logged and
                // ignored.
                if (channel.State != Private.ChannelInfo.StateEnum.STATE_ACTIVE) {
                    cynotor.ng.logtrace.Log("Channel {0} is not active", channel.Channel);
                    return;
                }

                // The channel is not freed here; it stays counted in channelsInUse until the proxy
                // replies.
                channel.State = cancelled ? Private.ChannelInfo.StateEnum.STATE_WAIT_ON_END_CANCELLED : Private.ChannelInfo.StateEnum.STATE_WAIT_ON_END;

                txMessage.Clear();
                txMessage.ieMessageType.Present = true;
                txMessage.ieMessageType.m_eMessageType = messages.VtpClientMessage.MessageType.EMessageType.EndSession;

                txMessage.ieSessionNumber.Present = true;
                txMessage.ieSessionNumber.sessionNumber = channel.Channel;

                // Sent as a control message on the connection the channel was started on.
                sendMessage(txMessage, VTP_MESSAGE, channel.ConnectionReference);
            }
        }

        /// <summary>
        /// The proxy's EchoDataResponse is later handed to context.echoDataResponse.
        /// </summary>
        public void txEchoRequest(object connectionReference, byte[] data, int length) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                txMessage.Clear();
                txMessage.ieMessageType.Present = true;
                txMessage.ieMessageType.m_eMessageType = messages.VtpClientMessage.MessageType.EMessageType.EchoDataRequest;

                txMessage.ieEchoData.Present = true;
                txMessage.ieEchoData.payload.Set(data, length);

                sendMessage(txMessage, VTP_MESSAGE, connectionReference);
            }
        }

        /// <summary>
        /// Starts a session of the given type with a fresh Rtp state object. For
        /// TYPE_RTP_VAR_PAYLOAD it also sends fixed session info and records 160 samples per frame.
        /// </summary>
        public Private.ChannelInfo txSessionStart(object connectionReference, string address, uint port, Private.ChannelInfo.ChannelTypeEnum type) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                Private.ChannelInfo channel = getFreeChannel();
                if (channel != null) {
                    channelsInUse++;
                    // A new Rtp object, so sequence and timestamp tracking for this session start
                    // from that object's initial values.
                    channel.rtp = new Private.ChannelInfo.Rtp();
                    txMessage.Clear();
                    txMessage.ieMessageType.Present = true;
                    switch (type) {
                    case Private.ChannelInfo.ChannelTypeEnum.TYPE_TCP:
                        txMessage.ieMessageType.m_eMessageType = messages.VtpClientMessage.MessageType.EMessageType.VtpTcpSessionRequest;
                        break;
                    case Private.ChannelInfo.ChannelTypeEnum.TYPE_RTP:
                        txMessage.ieMessageType.m_eMessageType = messages.VtpClientMessage.MessageType.EMessageType.UdpRtpSessionRequest;
                        break;
                    case Private.ChannelInfo.ChannelTypeEnum.TYPE_RTP_VAR_PAYLOAD:
                        txMessage.ieMessageType.m_eMessageType = messages.VtpClientMessage.MessageType.EMessageType.UdpRtpVarPayloadSessionRequest;
                        break;
                    }

                    txMessage.ieSessionNumber.Present = true;
                    txMessage.ieSessionNumber.sessionNumber = channel.Channel;

                    txMessage.ieDestinationAddress.Present = true;
                    txMessage.ieDestinationAddress.address = address;
                    txMessage.ieDestinationAddress.port = (int) port;

                    if (type == Private.ChannelInfo.ChannelTypeEnum.TYPE_RTP_VAR_PAYLOAD) {
                        txMessage.ieRtpVarPayloadSessionInfo.Present = true;
                        // Fixed payload type and frame size are sent; only samplesPerFrame is kept
                        // locally, for timestamp tracking on receive.
                        txMessage.ieRtpVarPayloadSessionInfo.payloadType = 0x72;
                        txMessage.ieRtpVarPayloadSessionInfo.samplesPerFrame = 160;
                        channel.rtp.samplesPerFrame = 160;
                    }

                    sendMessage(txMessage, VTP_MESSAGE, connectionReference);

                    channel.State = Private.ChannelInfo.StateEnum.STATE_ACTIVE;
                    channel.Type = type;
                    channel.ConnectionReference = connectionReference;
                    return channel;
                }

                // No channel, return null;
                return null;
            }
        }

        /// <summary>
        /// Starts a fixed-payload RTP session. payloadSize is both sent to the proxy and stored,
        /// because frames received on this channel are cut at that size and txRtpSendData accepts
        /// only that length.
        /// </summary>
        public Private.ChannelInfo txSessionStartRtpRequest(object connectionReference, string address, int port, byte payloadType, int samplesPerFrame, int payloadSize) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                Private.ChannelInfo channel = getFreeChannel();
                if (channel != null) {
                    channelsInUse++;
                    txMessage.Clear();
                    txMessage.ieMessageType.Present = true;
                    txMessage.ieMessageType.m_eMessageType = messages.VtpClientMessage.MessageType.EMessageType.UdpRtpSessionRequest;

                    txMessage.ieSessionNumber.Present = true;
                    txMessage.ieSessionNumber.sessionNumber = channel.Channel;

                    txMessage.ieDestinationAddress.Present = true;
                    txMessage.ieDestinationAddress.address = address;
                    txMessage.ieDestinationAddress.port = port;

                    txMessage.ieRtpSessionInfo.Present = true;
                    txMessage.ieRtpSessionInfo.payloadType = payloadType;
                    txMessage.ieRtpSessionInfo.frameSize = samplesPerFrame;
                    txMessage.ieRtpSessionInfo.payloadSize = payloadSize;

                    sendMessage(txMessage, VTP_MESSAGE, connectionReference);

                    channel.State = Private.ChannelInfo.StateEnum.STATE_ACTIVE;
                    channel.Type = Private.ChannelInfo.ChannelTypeEnum.TYPE_RTP;
                    channel.ConnectionReference = connectionReference;
                    // Tracking state is reset so that the first received sequence byte counts from
                    // 0; for example, a first byte of 5 gives emulatedSequence 5 and a timestamp
                    // of 5 × samplesPerFrame.
                    channel.rtp.previousSequence = 0;
                    channel.rtp.emulatedSequence = 0;
                    channel.rtp.payloadSize = payloadSize;
                    channel.rtp.samplesPerFrame = samplesPerFrame;
                    channel.rtp.previousEmulatedSequence = 0;
                    channel.rtp.emulatedTimestamp = 0;
                    return channel;
                }

                // No channel, return null;
                return null;
            }
        }

        /// <summary>
        /// Starts a variable-payload RTP session; only samplesPerFrame is stored, since the length
        /// of each received frame comes from the frame itself.
        /// </summary>
        public Private.ChannelInfo txSessionStartRtpVarPayloadSessionRequest(object connectionReference, string address, int port, byte payloadType, int samplesPerFrame) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                Private.ChannelInfo channel = getFreeChannel();
                if (channel != null) {
                    channelsInUse++;
                    txMessage.Clear();
                    txMessage.ieMessageType.Present = true;
                    txMessage.ieMessageType.m_eMessageType = messages.VtpClientMessage.MessageType.EMessageType.UdpRtpVarPayloadSessionRequest;

                    txMessage.ieSessionNumber.Present = true;
                    txMessage.ieSessionNumber.sessionNumber = channel.Channel;

                    txMessage.ieDestinationAddress.Present = true;
                    txMessage.ieDestinationAddress.address = address;
                    txMessage.ieDestinationAddress.port = port;

                    txMessage.ieRtpVarPayloadSessionInfo.Present = true;
                    txMessage.ieRtpVarPayloadSessionInfo.payloadType = payloadType;
                    txMessage.ieRtpVarPayloadSessionInfo.samplesPerFrame = samplesPerFrame;

                    sendMessage(txMessage, VTP_MESSAGE, connectionReference);

                    channel.State = Private.ChannelInfo.StateEnum.STATE_ACTIVE;
                    channel.Type = Private.ChannelInfo.ChannelTypeEnum.TYPE_RTP_VAR_PAYLOAD;
                    channel.ConnectionReference = connectionReference;
                    channel.rtp.previousSequence = 0;
                    channel.rtp.emulatedSequence = 0;
                    channel.rtp.samplesPerFrame = samplesPerFrame;
                    channel.rtp.previousEmulatedSequence = 0;
                    channel.rtp.emulatedTimestamp = 0;
                    return channel;
                }

                // No channel, return null;
                return null;
            }
        }

        /// <summary>
        /// Sends one fixed-payload RTP frame as channel byte plus payload, with no sequence or
        /// length bytes, straight through the SSL connection rather than sendMessage. length must
        /// equal the stored payloadSize, and length + 1 must fit in sendBuffer.
        /// </summary>
        public void txRtpSendData(Private.ChannelInfo channel, byte[] buffer, int offset, int length) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                if (channel.State != Private.ChannelInfo.StateEnum.STATE_ACTIVE) {
                    cynotor.ng.logtrace.Log("Trying to send Rtp data on inactive channel: {0}", channel.Channel);
                } else if (channel.Type != Private.ChannelInfo.ChannelTypeEnum.TYPE_RTP) {
                    cynotor.ng.logtrace.Log("Trying to send Rtp data on non Rtp channel: {0} (is {1})", channel.Channel, channel.Type);
                } else if (channel.rtp.payloadSize != length) {
                    cynotor.ng.logtrace.Log("Trying to send {0} bytes over Rtp channel with fixed length ({1} bytes)", length, channel.rtp.payloadSize);
                } else {
                    sendBuffer[0] = (byte) channel.Channel;
                    Array.Copy(buffer, offset, sendBuffer, 1, length);

                    cynotor.ng.connections.ssl.connection.Send(channel.ConnectionReference, sendBuffer, 0, length + 1);
                }
            }
        }

        /// <summary>
        /// Sends one variable-payload frame: channel byte, then the length in two bytes with the
        /// low byte first, then the payload. length + 3 must fit in sendBuffer.
        /// </summary>
        public void txRtpVarPayloadSendData(Private.ChannelInfo channel, byte[] buffer, int offset, int length) {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Vtp, this)) {
                if (channel.State != Private.ChannelInfo.StateEnum.STATE_ACTIVE) {
                    cynotor.ng.logtrace.Log("Trying to send RtpVarPayload on inactive channel: {0}", channel.Channel);
                } else if (channel.Type != Private.ChannelInfo.ChannelTypeEnum.TYPE_RTP_VAR_PAYLOAD) {
                    cynotor.ng.logtrace.Log("Trying to send RtpVarPayload on non RtpVarPayload channel: {0} (is {1})", channel.Channel, channel.Type);
                } else {
                    sendBuffer[0] = (byte) channel.Channel;
                    // Only the low 16 bits of length are written; for example, 320 gives byte 0x40
                    // and then 0x01.
                    sendBuffer[1] = (byte) length;
                    sendBuffer[2] = (byte) (length >> 8);
                    Array.Copy(buffer, offset, sendBuffer, 3, length);

                    cynotor.ng.connections.ssl.connection.Send(channel.ConnectionReference, sendBuffer, 0, length + 3);
                }
            }
        }
    }
}
