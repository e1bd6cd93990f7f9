/*
 * Builds and parses the fixed-size framing headers that come before each message on a stream
 * connection, for several framing protocols. Size gives the header length for each protocol.
 * Message and Identification fill in a header for an outgoing payload of a given length.
 * MessageType and MessageSize read an incoming header at an offset, which is how StreamDecoder
 * reads each frame. Lengths are written most significant byte first into static arrays that all
 * callers share, so each call overwrites and returns the same array, and its bytes must be used
 * before the next call.
 */
using System;

namespace Cynotor.Ng.Connections
{
    internal static class DataProtocolHeader
    {
        /// <summary>
        /// Ready-made Cynotor control frames: a payload length of zero in the first four bytes,
        /// then the message type byte, whose values match EMessageType below.
        /// </summary>
        public static byte[] WatchdogRequest = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x01 };
        public static byte[] WatchdogResponse = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x02 };
        public static byte[] WatchdogDisable = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x04 };
        public static byte[] IdentificationTest = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x05 };
        public static byte[] IdentificationTestResponse = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x06 };
        /// <summary>
        /// Values of the fifth Cynotor header byte. The other protocols carry no type, so their
        /// frames are reported as Data.
        /// </summary>
        public enum EMessageType
        { 
            WatchdogRequest = 1,
            WatchdogResponse = 2,
            Data = 3,
            WatchdogDisable = 4,
            IdentificationTest = 5,
            IdentificationTestResponse = 6,
            Identification = 7
        };

        /// <summary>
        /// Cynotor header: 4-byte big-endian length followed by a 1-byte message type.
        /// </summary>
        private static byte[] _CynotorMessageHeader = new byte[] { 0, 0, 0, 0, 0 };
        /// <summary>
        /// Output buffers, one per header length. Message and Identification return these arrays
        /// themselves, not copies.
        /// </summary>
        private static byte[] _TpktMessageHeader = new byte[] { 0, 0, 0, 0 };
        private static byte[] _TwoByteMessageHeader = new byte[] { 0, 0 };
        private static byte[] _ThreeByteMessageHeader = new byte[] { 0, 0, 0 };

        // size of message without payload (header size)
        public static int Size(DataProtocol type)
        {
            // Counts header bytes only, which are not part of the length MessageSize reads. Raw
            // has no header, and an unlisted protocol throws.
            switch (type)
            {
                case DataProtocol.Tpkt:
                    return 4;

                case DataProtocol.Cynotor:
                    return 5;

                case DataProtocol.Raw:
                    return 0;

                case DataProtocol.TwoByteLength:
                    return 2;

                case DataProtocol.ThreeByteLength:
                    return 3;

                default:
                    throw new Exception("Unknown header type");
            }
        }

        // used at connection setup
        public static byte[] Identification(DataProtocol type, int MessageSize)
        {
            // Only Cynotor can frame an identification message, and every other protocol throws.
            // Example: MessageSize 300 gives 00 00 01 2C 07.
            switch (type)
            {
                case DataProtocol.Cynotor:
                    _CynotorMessageHeader[0] = (byte)(MessageSize >> 24);
                    _CynotorMessageHeader[1] = (byte)(MessageSize >> 16);
                    _CynotorMessageHeader[2] = (byte)(MessageSize >> 8);
                    _CynotorMessageHeader[3] = (byte)((MessageSize & 0xFF));
                    _CynotorMessageHeader[4] = 7;  // indentification is 7
                    return _CynotorMessageHeader;

                case DataProtocol.Tpkt:
                case DataProtocol.Raw:
                case DataProtocol.TwoByteLength:
                case DataProtocol.ThreeByteLength:
                default:
                    throw new Exception(string.Format("Sending identification is not supported on protocol {0}", type));
            }
        }

        // used for normal messages
        public static byte[] Message(DataProtocol type, int MessageSize)
        {
            // Example for MessageSize 300 (0x12C): Tpkt gives 03 00 01 2C, Cynotor gives 00 00 01
            // 2C 03, TwoByteLength gives 01 2C and ThreeByteLength gives 00 01 2C. The byte casts
            // drop bits above each field's width, so a size over 65535 does not fit TwoByteLength,
            // and one over 16777215 does not fit Tpkt or ThreeByteLength.
            switch (type)
            {
                case DataProtocol.Tpkt:
                    _TpktMessageHeader[0] = 3;  // version
                    _TpktMessageHeader[1] = (byte)(MessageSize >> 16);
                    _TpktMessageHeader[2] = (byte)(MessageSize >> 8);
                    _TpktMessageHeader[3] = (byte)((MessageSize & 0xFF));
                    return _TpktMessageHeader;

                case DataProtocol.Cynotor:
                    _CynotorMessageHeader[0] = (byte)(MessageSize >> 24);
                    _CynotorMessageHeader[1] = (byte)(MessageSize >> 16);
                    _CynotorMessageHeader[2] = (byte)(MessageSize >> 8);
                    _CynotorMessageHeader[3] = (byte)((MessageSize & 0xFF));
                    _CynotorMessageHeader[4] = 3;  // user data is 3
                    return _CynotorMessageHeader;

                case DataProtocol.TwoByteLength:
                    _TwoByteMessageHeader[0] = (byte)(MessageSize >> 8);
                    _TwoByteMessageHeader[1] = (byte)((MessageSize & 0xFF));
                    return _TwoByteMessageHeader;

                case DataProtocol.ThreeByteLength:
                    _ThreeByteMessageHeader[0] = (byte)(MessageSize >> 16);
                    _ThreeByteMessageHeader[1] = (byte)(MessageSize >> 8);
                    _ThreeByteMessageHeader[2] = (byte)((MessageSize & 0xFF));
                    return _ThreeByteMessageHeader;

                default:
                    throw new Exception("Unknown header type");
            }
        }

        public static EMessageType MessageType(DataProtocol type, byte[] data, int Offset)
        {
            // Reads a byte only for Cynotor, where the type is the fifth header byte. Any byte
            // value is cast, including values EMessageType does not name.
            switch (type)
            {
                case DataProtocol.Tpkt:
                    return EMessageType.Data;

                case DataProtocol.Cynotor:
                    return (EMessageType)data[Offset + 4];

                case DataProtocol.TwoByteLength:
                    return EMessageType.Data;

                case DataProtocol.ThreeByteLength:
                    return EMessageType.Data;

                default:
                    throw new Exception("Unknown header type");
            }
        }

        /// <summary>
        /// For TwoByteLength, and on a little-endian machine for Cynotor and any other protocol not
        /// listed, the length bytes are reversed in place inside data before conversion, so the
        /// header in that buffer is left altered. Tpkt and ThreeByteLength are built by shifts and
        /// leave data unchanged; Tpkt skips its leading version byte.
        /// </summary>
        public static int MessageSize(DataProtocol type, byte[] data, int offset)
        {
            if (type == DataProtocol.TwoByteLength)
            {
                // Example: bytes 01 2C become 2C 01, which ToUInt16 reads on little-endian as 300,
                // so results range from 0 to 65535.
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(data, offset, 2);

                // Word 
                return Convert.ToInt32(BitConverter.ToUInt16(data, offset));
            }
            else if (type == DataProtocol.ThreeByteLength)
            {
                // 24 bit length, most significant byte first
                return (data[offset] << 16) | (data[offset + 1] << 8) | data[offset + 2];
            }
            else if (type == DataProtocol.Tpkt)
            {
                // version, then 24 bit length, most significant byte first
                return (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
            }
            else
            {
                // Covers Cynotor: the first 4 bytes are a big-endian Int32, reversed in
                // place on little-endian machines. A high bit produces a negative size, which the
                // decoder rejects.
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(data, offset, 4);

                // Int32 for Cynotor
                return BitConverter.ToInt32(data, offset);
            }
        }
    }
}
