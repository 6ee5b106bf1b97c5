using System;
using System.Linq;
using Alsavex.Core.Errors;
using Alsavex.Core.Validation;

namespace Alsavex.MediaProcessing.Protecting
{
	public static class CalsatoToolkit
	{
		/// <summary>
		/// C# GUID's are serialized using a mixed endian format x.ToByteArray() which means Azure 
		/// Media Services translate this GUID to a string (String GUIDs are highly endian dependent) 
		/// in Big-endian format.  This extension method serializes guid into 
		/// Big-endian byte array.
		/// </summary>
		/// <param name="guid">A GUID to translate</param>
		/// <returns>A big-endian byte array</returns>
		public static byte[] ToBigEndianByteArray(this Guid guid)
		{
			Validator.Argument.ValidateIsNotNull(guid, "guid", errorCode: ErrorCodes.ContractOperationFailed);
			if (!BitConverter.IsLittleEndian)
				throw new InvalidOperationException("This method has not been tested on big endian machines and likely would not operate correctly.");

			var guidBytes = guid.ToByteArray();
			FlipSerializedGuidEndianness(guidBytes);
			return guidBytes;
		}

		/// <summary>
		/// Flips the first three GUID fields in place, so applying it twice restores the input.
		/// Needs at least 8 bytes.
		/// </summary>
		public static void FlipSerializedGuidEndianness(byte[] bytes)
		{
			Array.Reverse(bytes, 0, 4);
			Array.Reverse(bytes, 4, 2);
			Array.Reverse(bytes, 6, 2);
		}

		public static string ByteArrayToHexString(byte[] bytes)
		{
			Validator.Argument.ValidateIsNotNull(bytes, "bytes", errorCode: ErrorCodes.ContractOperationFailed);
			// Uppercase pairs without separators. Example: {0x0A, 0xFF} gives "0AFF".
			return BitConverter.ToString(bytes).Replace("-", "");
		}
	}
}
