using System.Text;

namespace Cynotor.Ng.Dns.Private
{
	/// <summary>
	/// Reads big-endian values, domain names and character-strings from a DNS message, starting at
	/// Position. Reads past the end give zero bytes, so a short message cannot throw.
	/// </summary>
	class RecordReader
	{
		private byte[] _data;

		public RecordReader(byte[] data, int pos)
		{
			_data = data;
			Position = pos;
		}

		public int Position { get; set; }

		public byte ReadByte()
		{
			if (Position < 0 || Position >= _data.Length)
			{
				Position++;
				return 0;
			}
			return _data[Position++];
		}

		public ushort ReadUInt16()
		{
			return (ushort)(ReadByte() << 8 | ReadByte());
		}

		public uint ReadUInt32()
		{
			return (uint)ReadUInt16() << 16 | ReadUInt16();
		}

		/// <summary>
		/// Labels joined with '.', without the trailing dot. A compression pointer (two top bits
		/// set) continues at the offset it names; reading then goes on after the pointer.
		/// </summary>
		public string ReadDomainName()
		{
			StringBuilder name = new StringBuilder();
			int resume = -1;
			int jumps = 0;

			while (Position < _data.Length)
			{
				byte length = ReadByte();
				if (length == 0)
					break;
				if ((length & 0xC0) == 0xC0)
				{
					int offset = (length & 0x3F) << 8 | ReadByte();
					if (resume < 0)
						resume = Position;
					// A pointer loop in a bad message ends the name.
					if (++jumps > 64)
						break;
					Position = offset;
					continue;
				}
				if (name.Length > 0)
					name.Append('.');
				for (int i = 0; i < length; i++)
					name.Append((char)ReadByte());
			}
			if (resume >= 0)
				Position = resume;
			return name.ToString();
		}

		/// <summary>
		/// A character-string: one length byte, then that many bytes.
		/// </summary>
		public string ReadString()
		{
			int length = ReadByte();
			StringBuilder text = new StringBuilder(length);
			for (int i = 0; i < length; i++)
				text.Append((char)ReadByte());
			return text.ToString();
		}
	}
}
