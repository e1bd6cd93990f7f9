/*
 * Holds four unsigned 32-bit fields A, B, C and D as one value type.
 */
using System;

namespace Cynotor
{

    internal struct ABCDStruct
    {
        public UInt32 A;
        public UInt32 B;
        public UInt32 C;
        public UInt32 D;
    }
}
