/*
 * A BinaryWriter that writes numeric primitives in the byte order held in ByteOrder. Little-endian
 * values go straight to the base writer. Big-endian values are turned into bytes with
 * BitConverter, reversed, and written as a byte array. Types that are not overridden, such as
 * bytes, chars, strings and decimals, are always written by the base writer.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Alsavex.Core.Validation;

namespace Alsavex.MediaProcessing.Protecting
{
	// ReSharper disable UnusedMemberHierarchy.Global

	public class MultiEndianBinaryWriter : BinaryWriter
	{
		/// <summary>
		/// Read on every call, so it can change between writes to the same stream.
		/// </summary>
		public ByteOrder ByteOrder { get; set; }

		public MultiEndianBinaryWriter(Stream output, ByteOrder byteOrder)
			: base(output)
		{
			// The reversal assumes BitConverter gives little-endian bytes, which only holds on a
			// little-endian host.
			if (!BitConverter.IsLittleEndian)
				throw new InvalidOperationException("This class is only designed for little endian machines and will almost certainly not function correctly on big endian machines.");

			ByteOrder = byteOrder;
		}

		public MultiEndianBinaryWriter(Stream output, Encoding encoding, ByteOrder byteOrder)
			: base(output, encoding)
		{
			if (!BitConverter.IsLittleEndian)
				throw new InvalidOperationException("This class is only designed for little endian machines and will almost certainly not function correctly on big endian machines.");

			ByteOrder = byteOrder;
		}

		public override void Write(double value)
		{
			// Example: in big-endian order, an int 0x01020304 gives 04 03 02 01 from GetBytes,
			// which reversed is 01 02 03 04.
			if (ByteOrder == MediaProcessing.Protecting.ByteOrder.LittleEndian)
				base.Write(value);
			else
				Write(BitConverter.GetBytes(value).Reverse().ToArray());
		}

		public override void Write(short value)
		{
			if (ByteOrder == MediaProcessing.Protecting.ByteOrder.LittleEndian)
				base.Write(value);
			else
				Write(BitConverter.GetBytes(value).Reverse().ToArray());
		}

		public override void Write(ushort value)
		{
			if (ByteOrder == MediaProcessing.Protecting.ByteOrder.LittleEndian) 
				base.Write(value);
			else 
				Write(BitConverter.GetBytes(value).Reverse().ToArray());
		}

		public override void Write(int value)
		{
			if (ByteOrder == MediaProcessing.Protecting.ByteOrder.LittleEndian) 
				base.Write(value);
			else 
				Write(BitConverter.GetBytes(value).Reverse().ToArray());
		}

		public override void Write(uint value)
		{
			if (ByteOrder == MediaProcessing.Protecting.ByteOrder.LittleEndian) 
				base.Write(value);
			else 
				Write(BitConverter.GetBytes(value).Reverse().ToArray());
		}

		public override void Write(long value)
		{
			if (ByteOrder == MediaProcessing.Protecting.ByteOrder.LittleEndian) 
				base.Write(value);
			else 
				Write(BitConverter.GetBytes(value).Reverse().ToArray());
		}

		public override void Write(ulong value)
		{
			if (ByteOrder == MediaProcessing.Protecting.ByteOrder.LittleEndian) 
				base.Write(value);
			else 
				Write(BitConverter.GetBytes(value).Reverse().ToArray());
		}

		public override void Write(float value)
		{
			if (ByteOrder == MediaProcessing.Protecting.ByteOrder.LittleEndian) 
				base.Write(value);
			else 
				Write(BitConverter.GetBytes(value).Reverse().ToArray());
		}
	}
}
