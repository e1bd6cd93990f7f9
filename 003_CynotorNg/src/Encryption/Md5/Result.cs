/*
 * Holds a computed hash (the class comments call it MD5) and offers it as raw bytes, as a
 * lowercase hex string, and as two signed and two unsigned 64-bit halves. Each derived view is
 * worked out on first access and cached in its own field. The 64-bit views read bytes 0–7 and 8–15
 * as big-endian values. The byte array itself is kept by reference and returned as is.
 */
using System;
using System.Text;
using System.Linq;

namespace Cynotor.Ng.Encryption.Md5
{
    public sealed class Result
    {
        /// <summary>
        /// Each nullable cache stays null until its property is first read. After that, the stored
        /// value is returned without touching the bytes again.
        /// </summary>
        System.Nullable<Int64> _sHash1      = null;
        Int64? _sHash2      = null;
        UInt64? _uHash1     = null;
        UInt64? _uHash2     = null;

        string _Hash = null;
        byte[] _ComputedHash = {};

	    /// <summary>
        /// The MD5 computed hash into 2 UInt64
        /// </summary>
		public Int64 Hash1
        {
            get
            {
                if (_sHash1.HasValue == false)
                {
                    // BitConverter reads in machine order, so on little-endian machines the eight
                    // bytes are reversed in place first. This makes the value big-endian on any
                    // machine: bytes 00 00 00 00 00 00 00 01 give Hash1 = 1.
                    if (BitConverter.IsLittleEndian) { Array.Reverse(_ComputedHash,0,8); }

                    _sHash1 = BitConverter.ToInt64(_ComputedHash, 0);

                    // Reversing again puts the shared array back, so HashBytes and Hash still see
                    // the original byte order.
                    if (BitConverter.IsLittleEndian) { Array.Reverse(_ComputedHash,0,8); }
                }

                return _sHash1.Value;
            }
        }
		public Int64 Hash2
        {
            get
            {
                if (_sHash2.HasValue == false)
                {
                    if (BitConverter.IsLittleEndian) { Array.Reverse(_ComputedHash, 8, 8); }

                    _sHash2 = BitConverter.ToInt64(_ComputedHash, 8);

                    if (BitConverter.IsLittleEndian) { Array.Reverse(_ComputedHash, 8, 8); }
               }

                return _sHash2.Value;
            }
        }
		public UInt64 UHash1
        {
            get
            {
                if (_uHash1.HasValue == false)
                {
                    if (BitConverter.IsLittleEndian) { Array.Reverse(_ComputedHash,0,8); }

                    _uHash1 = BitConverter.ToUInt64(_ComputedHash, 0);

                    if (BitConverter.IsLittleEndian) { Array.Reverse(_ComputedHash,0,8); }
                }

                return _uHash1.Value;
            }
        }
		public UInt64 UHash2
        {
            get
            {
                if (_uHash2.HasValue == false)
                {
                    if (BitConverter.IsLittleEndian) { Array.Reverse(_ComputedHash, 8, 8); }

                    _uHash2 = BitConverter.ToUInt64(_ComputedHash, 8);

                    if (BitConverter.IsLittleEndian) { Array.Reverse(_ComputedHash, 8, 8); }
               }

                return _uHash2.Value;
            }
        }

        /// <summary>
        /// Hexadecimal string of the computed hash
        /// </summary>
		public string Hash
        {
			get
			{
                // The constructor sets this to String.Empty, so an empty string means "not built
                // yet". For a zero-length hash it is rebuilt, still empty, on each read.
                if( _Hash.Length == 0  )
                {
				    StringBuilder hash = new StringBuilder();
				    for ( int i = 0; i < _ComputedHash.Length; i++ )
				    {
				      // Each byte becomes two lowercase hex digits, so 0x0A gives "0a" and 16
				      // bytes give 32 characters.
				      hash.Append(_ComputedHash[i].ToString("x2"));
				    }

                    _Hash = hash.ToString();
                }
				return _Hash;
			}
        }

	    /// <summary>
        /// The MD5 computed hash as an array of bytes
        /// </summary>
        public byte[] HashBytes
        {
            get { return _ComputedHash; }
        }
		internal Result( byte[] computedHash )
        {
            // Only the reference is stored. Later changes to the caller's array show up in every
            // view that has not been cached yet.
            _ComputedHash = computedHash;
            _Hash = String.Empty;
        }
   
   }
}
