// Part of the stand-in for Lidgren.Network.
using System;
using System.Buffers.Binary;
using System.Text;

namespace Lidgren.Network
{
	/// <summary>
	/// Message body with the Write*/Read* pairs both ends share: bools and bytes as one byte, ints, floats
	/// and doubles as little-endian 4 or 8 bytes, variable-length integers in 7-bit groups (low group first,
	/// high bit = more follows; signed ones zigzag-coded first), strings as a variable-length UTF-8 byte
	/// count then the bytes. Every value takes whole bytes; Position and LengthBits count bits.
	/// </summary>
	public class NetBuffer
	{
		internal byte[] m_data;
		internal int m_lengthBytes;
		int m_readPosition;

		internal NetBuffer(byte[] data, int lengthBytes)
		{
			m_data = data;
			m_lengthBytes = lengthBytes;
		}

		public int LengthBytes
		{
			get { return m_lengthBytes; }
		}

		public int LengthBits
		{
			get { return m_lengthBytes * 8; }
		}

		/// <summary>Read position in bits.</summary>
		public long Position
		{
			get { return m_readPosition * 8L; }
			set
			{
				// Only whole-byte positions inside the message are accepted, and any other value
				// throws; Lidgren's Position takes any bit offset without a check, because Lidgren
				// packs its values by bits.
				if (value < 0 || value > LengthBits || value % 8 != 0)
					throw new ArgumentOutOfRangeException("value", "Position must be a whole byte inside the message");
				m_readPosition = (int)(value / 8);
			}
		}

		void EnsureSpace(int count)
		{
			int needed = m_lengthBytes + count;
			if (needed > m_data.Length)
				Array.Resize(ref m_data, Math.Max(needed, m_data.Length * 2));
		}

		Span<byte> Reserve(int count)
		{
			EnsureSpace(count);
			Span<byte> span = m_data.AsSpan(m_lengthBytes, count);
			m_lengthBytes += count;
			return span;
		}

		void WriteBytes(ReadOnlySpan<byte> bytes)
		{
			bytes.CopyTo(Reserve(bytes.Length));
		}

		/// <summary>
		/// A bool takes a whole byte here, while Lidgren packs it into a single bit, so the bytes
		/// written differ from Lidgren's.
		/// </summary>
		public void Write(bool value)
		{
			Write(value ? (byte)1 : (byte)0);
		}

		public void Write(byte value)
		{
			EnsureSpace(1);
			m_data[m_lengthBytes++] = value;
		}

		public void Write(int value)
		{
			BinaryPrimitives.WriteInt32LittleEndian(Reserve(4), value);
		}

		public void Write(uint value)
		{
			BinaryPrimitives.WriteUInt32LittleEndian(Reserve(4), value);
		}

		public void Write(float value)
		{
			BinaryPrimitives.WriteSingleLittleEndian(Reserve(4), value);
		}

		public void Write(double value)
		{
			BinaryPrimitives.WriteDoubleLittleEndian(Reserve(8), value);
		}

		/// <summary>A null string is written as an empty one.</summary>
		public void Write(string value)
		{
			byte[] bytes = string.IsNullOrEmpty(value) ? Array.Empty<byte>() : Encoding.UTF8.GetBytes(value);
			WriteVariableUInt32((uint)bytes.Length);
			WriteBytes(bytes);
		}

		public void WriteVariableUInt32(uint value)
		{
			while (value >= 0x80)
			{
				Write((byte)(value | 0x80));
				value >>= 7;
			}
			Write((byte)value);
		}

		public void WriteVariableInt32(int value)
		{
			WriteVariableUInt32((uint)((value << 1) ^ (value >> 31)));
		}

		void Need(int count)
		{
			if (count > m_lengthBytes - m_readPosition)
				throw new InvalidOperationException("Trying to read past the end of the message (" + count + " bytes at byte " + m_readPosition + " of " + m_lengthBytes + ")");
		}

		public bool ReadBoolean()
		{
			return ReadByte() != 0;
		}

		public byte ReadByte()
		{
			Need(1);
			return m_data[m_readPosition++];
		}

		public int PeekInt32()
		{
			Need(4);
			return BinaryPrimitives.ReadInt32LittleEndian(m_data.AsSpan(m_readPosition, 4));
		}

		public int ReadInt32()
		{
			int value = PeekInt32();
			m_readPosition += 4;
			return value;
		}

		public uint ReadUInt32()
		{
			Need(4);
			uint value = BinaryPrimitives.ReadUInt32LittleEndian(m_data.AsSpan(m_readPosition, 4));
			m_readPosition += 4;
			return value;
		}

		public float ReadFloat()
		{
			Need(4);
			float value = BinaryPrimitives.ReadSingleLittleEndian(m_data.AsSpan(m_readPosition, 4));
			m_readPosition += 4;
			return value;
		}

		public double ReadDouble()
		{
			Need(8);
			double value = BinaryPrimitives.ReadDoubleLittleEndian(m_data.AsSpan(m_readPosition, 8));
			m_readPosition += 8;
			return value;
		}

		public string ReadString()
		{
			int count = (int)ReadVariableUInt32();
			if (count == 0)
				return string.Empty;
			Need(count);
			string value = Encoding.UTF8.GetString(m_data, m_readPosition, count);
			m_readPosition += count;
			return value;
		}

		public uint ReadVariableUInt32()
		{
			uint value = 0;
			for (int shift = 0; shift < 35; shift += 7)
			{
				byte b = ReadByte();
				value |= (uint)(b & 0x7f) << shift;
				if ((b & 0x80) == 0)
					return value;
			}
			throw new InvalidOperationException("Variable-length integer longer than 5 bytes");
		}

		public int ReadVariableInt32()
		{
			uint n = ReadVariableUInt32();
			return (int)(n >> 1) ^ -(int)(n & 1);
		}
	}
}
