/*
 * Keeps the bookkeeping for one numbered channel: its transport type, its lifecycle state, RTP
 * counters and an untyped reference to the connection using it. A new instance starts as TCP in
 * the free state with no connection reference. State changes are traced, and setting the same
 * state again does nothing.
 */
using System;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Connections.Vtp.Private
{
    public class ChannelInfo
    {
        public enum ChannelTypeEnum
        {
            TYPE_TCP,
            TYPE_RTP,
            TYPE_RTP_VAR_PAYLOAD
        }
        public enum StateEnum
        {
            STATE_FREE,
            STATE_ACTIVE,
            STATE_WAIT_ON_END,
            STATE_WAIT_ON_END_CANCELLED
        } 

        /// <summary>
        /// Backing field for State. The constructor does not set it, so it starts at STATE_FREE,
        /// the first enum member (value 0).
        /// </summary>
        private StateEnum _state;

        public ChannelInfo(short channel)
        {
            Channel = channel;
            Type = ChannelTypeEnum.TYPE_TCP;
            ConnectionReference = null;
        }

        public ChannelTypeEnum Type { get; set; }

        public StateEnum State 
        { 
            get 
            { 
                return _state; 
            }
            set
            {
                // Only a real change is traced and stored. Assigning the current state again is a
                // no-op with no trace output.
                if (_state != value)
                {
                    using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
                    {
                        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Vtp, "channel  ", Channel);
                        // State is read here before _state is assigned below, so this traces the
                        // previous value.
                        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Vtp, "old state", State);
                        cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.Vtp, "new state", value);
                        _state = value;
                    }
                }
            } 
        }

        public short Channel { get; private set; }

        public override string ToString()
        {
            using (CLogTrace.FwFunctionEntry(Activity.Vtp, this))
            {
                // Builds three lines, each ending in Environment.NewLine, for example "channel:3",
                // "state:  STATE_ACTIVE", "type:   TYPE_TCP".
                return ""
                    + string.Format("channel:{0}{1}", Channel, Environment.NewLine)
                    + string.Format("state:  {0}{1}", State, Environment.NewLine)
                    + string.Format("type:   {0}{1}", Type, Environment.NewLine)
                    ;
            }
        }

        public class Rtp
        {
            public byte   previousSequence;
            public short  emulatedSequence;
            public int    payloadSize;
            public int    samplesPerFrame;
            public short  previousEmulatedSequence;
            public int    emulatedTimestamp;
        }

        public Rtp rtp = new Rtp();

        public object ConnectionReference { get; set; }
    }
}
