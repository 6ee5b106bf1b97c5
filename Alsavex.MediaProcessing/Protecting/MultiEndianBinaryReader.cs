/*
 * Reads numbers in either byte order from a stream. In little-endian mode each read goes straight
 * to BinaryReader; otherwise the value's bytes are read, reversed and converted with BitConverter.
 * ByteOrder can be switched between reads.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Alsavex.MediaProcessing.Protecting
{
	/// <summary>
	/// Mirror of MultiEndianBinaryWriter. Reads only the bytes asked for, so the base stream can be
	/// positioned directly between reads, and leaves the stream open.
	/// </summary>
	public class MultiEndianBinaryReader : BinaryReader
	{
		public ByteOrder ByteOrder { get; set; }

		public MultiEndianBinaryReader(Stream input, ByteOrder byteOrder)
			: base(input, Encoding.UTF8, true)
		{
			// Reversing the bytes yields big-endian values only because BitConverter decodes in
			// the machine's own order, which is checked here to be little-endian.
			if (!BitConverter.IsLittleEndian)
				throw new InvalidOperationException("This class is only designed for little endian machines and will almost certainly not function correctly on big endian machines.");

			ByteOrder = byteOrder;
		}

		/// <summary>
		/// For example, the big-endian bytes 01 02 are reversed to 02 01, which BitConverter reads
		/// as 0x0102, that is 258.
		/// </summary>
		public override short ReadInt16() => ByteOrder == ByteOrder.LittleEndian ? base.ReadInt16() : BitConverter.ToInt16(ReadReversed(2), 0);

		public override ushort ReadUInt16() => ByteOrder == ByteOrder.LittleEndian ? base.ReadUInt16() : BitConverter.ToUInt16(ReadReversed(2), 0);

		public override int ReadInt32() => ByteOrder == ByteOrder.LittleEndian ? base.ReadInt32() : BitConverter.ToInt32(ReadReversed(4), 0);

		public override uint ReadUInt32() => ByteOrder == ByteOrder.LittleEndian ? base.ReadUInt32() : BitConverter.ToUInt32(ReadReversed(4), 0);

		public override long ReadInt64() => ByteOrder == ByteOrder.LittleEndian ? base.ReadInt64() : BitConverter.ToInt64(ReadReversed(8), 0);

		public override ulong ReadUInt64() => ByteOrder == ByteOrder.LittleEndian ? base.ReadUInt64() : BitConverter.ToUInt64(ReadReversed(8), 0);

		public override float ReadSingle() => ByteOrder == ByteOrder.LittleEndian ? base.ReadSingle() : BitConverter.ToSingle(ReadReversed(4), 0);

		public override double ReadDouble() => ByteOrder == ByteOrder.LittleEndian ? base.ReadDouble() : BitConverter.ToDouble(ReadReversed(8), 0);

		private byte[] ReadReversed(int count)
		{
			var bytes = ReadBytes(count);
			// ReadBytes returns fewer bytes at the end of the stream instead of throwing, so a
			// short read is turned into an EndOfStreamException here.
			if (bytes.Length != count)
				throw new EndOfStreamException();
			return bytes.Reverse().ToArray();
		}
	}
}
