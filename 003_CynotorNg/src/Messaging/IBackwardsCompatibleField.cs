/*
 * Backward-compatible field coding; buffer and position pass by ref, success returns as bool.
 */
using System;

namespace Cynotor.Ng.Messaging
{
    public interface IBackwardsCompatibleField
    {
        bool EncodeBackwardsCompatible(ref byte[] Buffer, ref int BufferPos);
        bool DecodeBackwardsCompatible(ref byte[] Buffer, ref int BufferPos);
    }
}
