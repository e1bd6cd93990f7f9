/*
 * Holds the UInt32 that a dword binding writes its received or default value into.
 */
using System;

namespace Cynotor.Ng.Configuration
{
    public class DwordBind
    {
        private UInt32 _dwValue;

        public UInt32 Value
        {
            get { return _dwValue; }
            set { _dwValue = value; }
        }
    }
}
