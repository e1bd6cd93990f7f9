/*
 * Reads values one after another from a window of a byte buffer, moving a cursor forward as it
 * goes. Integers are read high byte first (big-endian). Every read first checks that enough bytes
 * remain before the window's end and throws if they do not. In that case the cursor does not move.
 * Signed reads reuse the unsigned ones and reinterpret the bits.
 */
using System;
using System.Text;

namespace Cynotor.Ng.Fcr.Private
{
    // Base class for Decoding the TCP 'StatusMessage'.
    internal class StatusMessageBaseDecoder
    {
        private byte[] buf;
        private int iPos;
        private int iBufLen;

        // constructor
        public StatusMessageBaseDecoder(byte[] buffer, int offset, int iBufLength)
        {
            this.buf    = buffer;
            this.iPos   = offset;
            // The end is stored as an absolute index, not a length. With offset 10 and length 5
            // the end is 15, and Eof becomes true once Pos reaches 15.
            this.iBufLen = iBufLength + offset;
        }

        // Public Properties
        // Returns current position
        public int Pos
        {
            get { return this.iPos; }
        }

        // Returns TRUE if the buffer has been consumed
        public bool Eof
        {
            get { return (this.iPos == this.iBufLen); }
        }

        // Methods
        // Skips a number of characters within the buffer
        public void Skip(ushort size)
        {
            // Skipping exactly to the end is allowed and leaves Eof true. Going one byte past it
            // throws.
            if (this.iPos + size <= this.iBufLen)
            {
                this.iPos += size;
            }
            else { throw new Exception("buffer exhausted during decode"); }
        }

        public bool DecodeBool()
        {
            if (iPos + 1 > iBufLen) { throw new Exception("buffer exhausted during decode"); }
            // Any nonzero byte decodes as true, not only 1.
            return (this.buf[this.iPos++]) != 0;
        }

        public char DecodeChar()
        {
            if (iPos + 1 > iBufLen) { throw new Exception("buffer exhausted during decode"); }
            // The byte is used directly as a character code, so only values 0–255 can come out.
            return (char)this.buf[this.iPos++];
        }

        public byte DecodeByte()
        {
            if (iPos + 1 > iBufLen) { throw new Exception("buffer exhausted during decode"); }
            return this.buf[this.iPos++];
        }

        public short DecodeShort()
        {
            // The 16 bits are reinterpreted under the default unchecked context, so bytes FF FF
            // give 65535 unsigned and -1 here.
            return (short)DecodeUShort();
        }

        public ushort DecodeUShort()
        {
            if (iPos + 2 > iBufLen) { throw new Exception("buffer exhausted during decode"); }
            // C# evaluates operands left to right, so the first byte read becomes the high byte:
            // bytes 01 02 give 258.
            return (ushort)((this.buf[this.iPos++] << 8) + this.buf[this.iPos++]);
        }

        public int DecodeInt()
        {
            return (int)DecodeUInt();
        }

        public uint DecodeUInt()
        {
            if (iPos + 4 > iBufLen) { throw new Exception("buffer exhausted during decode"); }
            // Shifting a byte of 0x80 or more left by 24 goes negative as an int. Casting the sum
            // to uint restores the intended bit pattern.
            return  (uint)(  (this.buf[this.iPos++] << 24) +
                            (this.buf[this.iPos++] << 16) +
                            (this.buf[this.iPos++] << 8) +
                            this.buf[this.iPos++]);
        }

        public long DecodeInt64()
        {
            return (long)DecodeUInt64();
        }

        public ulong DecodeUInt64()
        {
            if (iPos + 8 > iBufLen) { throw new Exception("buffer exhausted during decode"); }
            // Each byte is widened to ulong before shifting. An int shift uses only the low five
            // bits of the count, so shifting an int by 56 would really shift by 24.
            return  ( (((ulong)this.buf[this.iPos++]) << 56) +
                    ((ulong)(this.buf[this.iPos++]) << 48) +
                    ((ulong)(this.buf[this.iPos++]) << 40) +
                    ((ulong)(this.buf[this.iPos++]) << 32) +
                    ((ulong)(this.buf[this.iPos++]) << 24) + 
                    ((ulong)(this.buf[this.iPos++]) << 16) +
                    ((ulong)(this.buf[this.iPos++]) << 8) +
                    this.buf[this.iPos++] );
        }

        /// <summary>
        /// Reads a fixed-width field of uiLength bytes. The text stops at the first zero byte, but
        /// the cursor always moves past the whole field: "AB\0\0" with length 4 gives "AB" and
        /// moves Pos by 4.
        /// </summary>
        public string DecodeString(uint uiLength)
        {
            if (iPos + uiLength > iBufLen) { throw new Exception("buffer exhausted during decode"); }
            StringBuilder sb = new StringBuilder((int)uiLength);

            for (int i = 0; i < uiLength; ++i)
            {
                if (this.buf[iPos + i] == 0) { break; }
                sb.Append((char)this.buf[iPos + i]);
            }

            iPos += (int)uiLength;
            return sb.ToString();
        }
    }
}
