/*
 * Turns the wrapping 32-bit Environment.TickCount into a 64-bit millisecond count that never
 * decreases; each TickCount read adds the unsigned gap since the previous read, under the
 * framework lock.
 */
using System;
using Cynotor.Ng.Synchronization1;

namespace Cynotor.Ng.Safetickcount
{
    public class SafeTickCount
    {
        private static readonly SafeTickCount instance = new SafeTickCount();
        public static SafeTickCount Instance { get { return instance; } }
        public SafeTickCount() {}

        private ulong _ui64LastRelativeTime = 0;
        private uint _uiLastTickCount = (uint)Environment.TickCount;

        public ulong TickCount
        {
            get
            {
                lock (cynotor.ng.synchronization)
                {
                    uint _uiCurrentTick = (uint)Environment.TickCount;
                    // Unsigned subtraction absorbs the wrap: last 4294967290 and current 5 give
                    // 11. A gap of 2^31 or more, as when the counter steps back, adds nothing.
                    if (_uiCurrentTick - _uiLastTickCount < (uint.MaxValue / 2 + 1))
                    {
                        _ui64LastRelativeTime += System.Convert.ToUInt64(_uiCurrentTick - _uiLastTickCount);
                    }
                    _uiLastTickCount = _uiCurrentTick;
                    return _ui64LastRelativeTime;
                }
            }

        }



    }
}
