using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Calsato.Security.Containers;
using Alsavex.Core;
using Alsavex.Core.Errors;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.Processing;
using Alsavex.Core.Validation;
using Alsavex.MediaProcessing.Encoders;
using Alsavex.MediaProcessing.Execution;
using ProtoBuf;
using Alsavex.Messages;

namespace Alsavex.MediaProcessing.Protecting
{
	public class Protector : IProtector
	{
		/// <summary>
		/// Writes crypt.xml into workingFolder, replacing any earlier one. Each call draws a new
		/// random IV, so two calls with the same key never produce identical files.
		/// </summary>
		public FileInfo CreateEncryptionFile(DirectoryInfo workingFolder, Guid keyId, byte[] contentKey, ProcessingToken token)
		{
			IoHelper.EnsureDirectoryExists(workingFolder);

			//MP4Box accepts headers in the form of XML files.
			//Protection Headers are used to declare that a file is encrypted and to describe the
			//encryption that has been applied.
			//
			//Although protection headers are optional they have been used in this implementation to
			//declare PlayReady and Widevine protection systems.
			//
			//Prior to PlayReady ver 2.0 the protection header item was specified by the CUSTOMAttributes element.
			//PlayReady ver 2.0 introduces three simplifying differences :
			//     1. The Content only contains one singular KID; the KIDs element is not used
			//     2. Custom attributes are no longer embedded within the the protection header.
			//		  Instead they is merged in a separate SMooth custom elements in separate section
			//		  of the manifest and incorporated within the Content element of the protection header.
			//		  The CustomAttributes element now only contains the LaUrl element.
			//     3. The Content element that describe the content encryption key id
			//		  (<KEY_ID>) now contains the ALGID, CHECKSUM and KEYLEN tags is wrapped in a
			//		  <PROTECTINFO> tag.This field is used to indicate the algorithm, check sum and
			//		  key length information which was previously provided from the CUSTOMATTRIBUTE
			//		  tag.

			//Widevine Protection System XML
			byte[] widevinePsshBoxContents = GenerateWidevinePsshBoxContents(keyId);

			//PlayReady Protection System XML
			byte[] playReadyPsshBoxContents = GeneratePlayReadyPsshBoxContents(keyId);

			//Generate the CryptXml containing the encryption declaration encoded for input to MP4Box
			string cryptXml = GenerateCryptXml(keyId, contentKey, playReadyPsshBoxContents, widevinePsshBoxContents);

			token.SendHeartbeat();
			var cryptXmlFile = Path.Combine(workingFolder.FullName, "crypt.xml");
			File.WriteAllText(cryptXmlFile, cryptXml, Encoding.UTF8);
			return new FileInfo(cryptXmlFile);
		}

		public ProcessingResult Encrypt(FileInfo sourceFile, FileInfo encryptionXmlFile, FileInfo targetFile, DirectoryInfo tempDirectory, ProcessingToken token)
		{
			IoHelper.EnsureDirectoryExists(tempDirectory);

			// Paths are quoted so that spaces in them survive as single arguments.
			var arguments = "-crypt \"{0}\" \"{1}\" -out \"{2}\" -tmp \"{3}\"".FormatWith(encryptionXmlFile.FullName, sourceFile.FullName,
				targetFile.FullName, tempDirectory.FullName);

			var execution = Program.Execute(EncoderLocations.Mp4BoxExePath, arguments, Constants.EncryptStreamTimeout, token);

			return new ProcessingResult
			{
				OutputFilePath = targetFile.FullName,
				Success = !execution.AllOutput.Contains("Error:"),
				LogOutput = execution.AllOutput
			};
		}

		/// <summary>
		/// Adds Widevine and PlayReady ContentProtection elements to every adaptation set that
		/// already has one. Sets without one stay clear. Running it twice on the same manifest adds
		/// the elements twice.
		/// </summary>
		public ProcessingResult UpdateDrmMetadata(FileInfo manifestFile, Guid keyId, ProcessingToken token)
		{
			
			var result = new ProcessingResult {OutputFilePath = manifestFile.FullName, LogOutput = string.Empty, Success = true};
			var dashDocument = XDocument.Load(manifestFile.FullName);

			// Only AdaptationSets directly under a root-level Period are visited.
			var adaptationSets = dashDocument.Root.Elements(DashConstants.PeriodName).Elements(DashConstants.AdaptationSetName).ToArray();
			result.LogOutput += "Found {0} adaptation sets.".FormatWith(adaptationSets.Length);

			foreach (var adaptationSet in adaptationSets)
			{
				var existingContentProtection = adaptationSet.Elements(DashConstants.ContentProtectionName).ToArray();

				result.LogOutput += "Found {0} ContentProtection elements in adaptation set.".FormatWith(existingContentProtection.Length);

				//clear adaptation set - do nothing
				if (existingContentProtection.Length == 0)
				{
					result.LogOutput += "Skipping clear adaptation set.";
					continue;
				}

				//Widevine Protection System XML
				byte[] widevinePsshBoxContents = GenerateWidevinePsshBoxContents(keyId);

				//PlayReady Protection System XML
				byte[] playReadyPsshBoxContents = GeneratePlayReadyPsshBoxContents(keyId);

				var firstContentProtection = existingContentProtection.First();

				var widevineSignaling = CreateWidevineSignaling(widevinePsshBoxContents);
				result.LogOutput += "Adding Widevine signaling: {0}".FormatWith(widevineSignaling);
				firstContentProtection.AddAfterSelf(widevineSignaling);

				var playReadySignaling = CreatePlayReadySignaling(playReadyPsshBoxContents);
				result.LogOutput += "Adding PlayReady signaling: {0}".FormatWith(playReadySignaling);
				// Both are inserted directly after the first existing element, so the final order
				// is existing, PlayReady, Widevine.
				firstContentProtection.AddAfterSelf(playReadySignaling);
			}

			result.LogOutput += "Saving output.";

			token.SendHeartbeat();
			// The whole document is already in memory, so truncating the file it came from is
			// possible here.
			using (var fileStream = File.Create(manifestFile.FullName))
			using (var xmlWriter = System.Xml.XmlWriter.Create(fileStream, new System.Xml.XmlWriterSettings {
				Encoding = Encoding.UTF8, Indent = true, IndentChars = "\t" }))
				dashDocument.Save(xmlWriter);

			return result;
		}

		/// <summary>
		/// Key id is stored in big-endian GUID order. protobuf-net leaves out fields that hold
		/// their DefaultValue, so only algorithm and key_id reach the output.
		/// </summary>
		private byte[] GenerateWidevinePsshBoxContents(Guid keyId)
		{
			//Widevine Protection System XML
			using (var psshBoxContentsStream = new MemoryStream())
			{
				var cencHeader = new WidevineCencHeader()
				{
					algorithm = WidevineCencHeader.Algorithm.AESCTR,
					key_id = {keyId.ToBigEndianByteArray()}
				};

				//Serialize to bytes
				Serializer.Serialize(psshBoxContentsStream, cencHeader);

				return psshBoxContentsStream.ToArray();
			}
		}

		/// <summary>
		/// The KID here keeps .NET's native GUID byte order, unlike the big-endian order used for
		/// Widevine and the pssh boxes. The XML is UTF-16LE.
		/// </summary>
		private byte[] GeneratePlayReadyPsshBoxContents(Guid keyId)
		{
			var base64Kid = Convert.ToBase64String(keyId.ToByteArray());
			var playReadyXml = $"<WRMHEADER xmlns=\"http://schemas.microsoft.com/DRM/2007/03/PlayReadyHeader\" version=\"4.0.0.0\"><DATA><PROTECTINFO><KEYLEN>16</KEYLEN><ALGID>AESCTR</ALGID></PROTECTINFO><KID>{base64Kid}</KID></DATA></WRMHEADER>";
			var playReadyXmlBytes = Encoding.Unicode.GetBytes(playReadyXml);

			//PlayReady Protection System XML
			using (var psshBoxContentsStream = new MemoryStream())
			using (var psshWriter = new BinaryWriter(psshBoxContentsStream))
			{
				// Total length counts this 4-byte size field, the count, type and length fields (2
				// bytes each) and the XML. Example: 500 XML bytes give 510. BinaryWriter writes it
				// little-endian.
				psshWriter.Write((playReadyXmlBytes.Length + 4) + 2 + 2 + 2); //size

				psshWriter.Write((UInt16)1); //PlayReadyRecordCount

				psshWriter.Write((UInt16)1); //PlayReadyRecordType

				// Cast to UInt16, so XML longer than 65535 bytes would have its length truncated.
				psshWriter.Write((UInt16)playReadyXmlBytes.Length); //PlayReadyRecordLength
				psshWriter.Write(playReadyXmlBytes);

				return psshBoxContentsStream.ToArray();
			}
		}

		private string GenerateCryptXml(Guid keyId, byte[] key, byte[] playReadyPsshBoxContents, byte[] widevinePsshBoxContents)
		{
			//This code is adapted from MP4Box/gpac documentation.
			//There's no XML schema for it but it is documentated at
			//http://gpac.wp.institut-telecom.fr/mp4box/encryption/#common-encryption

			//random 64 bit initialization vector (IV)
			byte[] randomIv = new byte[8];
			// 8 random bytes, matching IV_size below.
			using (var generator = RandomNumberGenerator.Create()) {
				generator.GetBytes(randomIv);
			}

			//The key element of the CrypTrack indicates the encryptionKey Id and the encryptionKey
			//KID = GUID feild used to specify a content encryptionKey id
			var keyElement = new XElement("key");
			// KID and key are written as uppercase hex prefixed with 0x. The KID is in big-endian
			// GUID order.
			keyElement.SetAttributeValue("KID", ("0x" + CalsatoToolkit.ByteArrayToHexString(keyId.ToBigEndianByteArray())));
			keyElement.SetAttributeValue("value", ("0x" + CalsatoToolkit.ByteArrayToHexString(key)));

			//CrypTrack - used to specifiy track encryption details
			var cryptTrackElement = new XElement("CrypTrack", keyElement);
			// Only track 1 is declared, so only that track of the source is encrypted.
			cryptTrackElement.SetAttributeValue("trackID", "1");
			cryptTrackElement.SetAttributeValue("IsEncrypted", "1");
			cryptTrackElement.SetAttributeValue("IV_size", "8");
			cryptTrackElement.SetAttributeValue("first_IV", ("0x" + CalsatoToolkit.ByteArrayToHexString(randomIv)));
			cryptTrackElement.SetAttributeValue("saiSavedBox", "senc");

			//Widevine protection system identifier
			var widevineSystemId = new XElement("BS");
			widevineSystemId.SetAttributeValue("ID128", CalsatoToolkit.ByteArrayToHexString(Constants.WidevineCencProtectionSystemId.ToBigEndianByteArray()));

			//Widevine Pssh box
			var widevinePssh = new XElement("BS");
			widevinePssh.SetAttributeValue("data64", Convert.ToBase64String(widevinePsshBoxContents));

			//PSSH box
			var widevinePsshDataBlock = new XElement("DRMInfo", widevineSystemId, widevinePssh);
			widevinePsshDataBlock.SetAttributeValue("type", "pssh");
			widevinePsshDataBlock.SetAttributeValue("version", "0");

			//PlayReady 
			var playReadySystemId = new XElement("BS");
			playReadySystemId.SetAttributeValue("ID128", CalsatoToolkit.ByteArrayToHexString(Constants.PlayReadyCencProtectionSystemId.ToBigEndianByteArray()));
			var playReadyPssh = new XElement("BS");
			playReadyPssh.SetAttributeValue("data64", Convert.ToBase64String(playReadyPsshBoxContents));
			var playReadyPsshDataBlock = new XElement("DRMInfo", playReadySystemId, playReadyPssh);
			playReadyPsshDataBlock.SetAttributeValue("type", "pssh");
			playReadyPsshDataBlock.SetAttributeValue("version", "0");

			//<GPACDRM> root element, combining the protection systems and the cryptTrack element

			var gpacDrmXml = new XElement("GPACDRM", widevinePsshDataBlock, playReadyPsshDataBlock, cryptTrackElement);
			gpacDrmXml.SetAttributeValue("type", "CENC AES-CTR");

			return gpacDrmXml.ToString();
		}

		/// <summary>
		/// Carries the PlayReady data twice: once wrapped in a full pssh box, and once as the bare
		/// object in the pro element.
		/// </summary>
		private XElement CreatePlayReadySignaling(byte[] psshData)
		{
			var cp = new XElement(DashConstants.ContentProtectionName);
			cp.SetAttributeValue("value", "MSPR 2.0");
			cp.SetAttributeValue("schemeIdUri", DashConstants.GetProtectionSystemSchemeIdUri(Constants.PlayReadyCencProtectionSystemId));
			var boxContents = CreatePsshBox(Constants.PlayReadyCencProtectionSystemId, psshData);
			var pssh = new XElement(DashConstants.PsshName, Convert.ToBase64String(boxContents));
			cp.Add(pssh);
			var pro = new XElement(DashConstants.ProName, Convert.ToBase64String(psshData));
			cp.Add(pro);
			return cp;			
		}

		private XElement CreateWidevineSignaling(byte[] psshData)
		{
			var cp = new XElement(DashConstants.ContentProtectionName);
			cp.SetAttributeValue("value", "Widevine");
			cp.SetAttributeValue("schemeIdUri", DashConstants.GetProtectionSystemSchemeIdUri(Constants.WidevineCencProtectionSystemId));
			var boxContents = CreatePsshBox(Constants.WidevineCencProtectionSystemId, psshData);
			var pssh = new XElement(DashConstants.PsshName, Convert.ToBase64String(boxContents));
			cp.Add(pssh);
			return cp;
		}		

		/// <summary>
		/// Builds a version 0 pssh box in big-endian order. The header is size (4), type (4),
		/// version and flags (4), system id (16) and data size (4), which is 32 bytes. Example: 20
		/// data bytes give a 52-byte box.
		/// </summary>
		private byte[] CreatePsshBox(Guid systemId, byte[] data)
		{
			using (var ms = new MemoryStream())
			{
				using (var writer = new MultiEndianBinaryWriter(ms, ByteOrder.BigEndian))
				{
					writer.Write((32 + data.Length));
					// The writer's default UTF-8 encoding turns these ASCII chars into one byte
					// each.
					writer.Write(new []{'p', 's', 's', 'h'});
					writer.Write(0);
					writer.Write(systemId.ToBigEndianByteArray());
					writer.Write(data.Length);
					writer.Write(data);
				}
				// Disposing the writer also closes ms, but ToArray still works on a closed
				// MemoryStream.
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Only looks at the first traf of the first moof. The file is rewritten in place without
		/// changing its length.
		/// </summary>
		public void HackEncryptedSegmentsForWidevineIos(string encryptedFilePath)
		{
			//Only perform this when applicable.
			if(Path.GetExtension(encryptedFilePath) != ".m4s")
				return;

			//The current behavior of MP4Box produces videos that are not playable on iOS and tvOS with Widevine.
			//The AES IV are stored in moof/traf/senc boxes, while the sample auxiliary information sizes (saiz boxes) and offsets
			//(saio boxes) are stored in moof/traf/saiz and moof/traf/saio respectively.
			//
			//MP4Box oddly sets the offset of the saio string to be the base file offset, instead of subtracting the base file offset
			//prior to writing the moof box.
			//
			//Additionally bug that would break video, Widevine CDM prior to November 2016 required that all traf boxes include a
			//senc box, but MP4Box will preserve the saio/saiz boxes even if no senc box is required (and that is the case).
			//The only information that we can determine are the the default samples starting initialization vector which should
			//be incremented for each sucesive sample.
			//
			//Hack workaround
			//	1. If there is no senc box, then we'll leave the file as it is.
			//	2. If there is a senc box, then we'll rewrite the saio box with a 32-bit offset, dropping the high 32 bits,
			//	   and fill the remaining space with a free box.
			//
			//As of 28th November, 2016: 
			//	The CDM team believes they have resolved this issue with a latest Widevine CDM release. Widevine CDM will be updated in the coming
			//	weeks and available to ExoPlayer Dev master branch. We hearby close the issue.

			using (var stream = File.Open(encryptedFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
			using (var reader = new MultiEndianBinaryReader(stream, ByteOrder.BigEndian))
			using (var writer = new MultiEndianBinaryWriter(stream, ByteOrder.BigEndian))
			{
				//Find the traf box and see if there is a senc box.
				SeekToNextBox(reader, "moof");
				// Skips the size and type fields so the search starts at moof's first child.
				stream.Position += 8;
				SeekToNextBox(reader, "traf");
				var trafPos = stream.Position;
				stream.Position += 8;
				//Seek to the senc box
				if (!TrySeekToNextBox(reader, "senc"))
				{
					return;
				}
				//If we get here, we know the senc box exists.
				//Find the saio box and drop the high 32 bits of the saio offset, since those should always be zero.
				stream.Position = trafPos + 8;
				SeekToNextBox(reader, "saio");
				var saioPos = stream.Position;
				var size = reader.ReadUInt32();
				// 32 bytes means size, type, version and flags, entry count (4 each) plus one
				// 64-bit offset. That is version 1 with exactly one entry.
				if(size != 4*8) throw new InvalidDataException("Unexpected saio box size. Cannot hack this file.");
				stream.Position = saioPos + 4*8 - 8; //Position at the high 32 bits of the 64bit saio offset value
				// Reads all 8 offset bytes. The cast below keeps only the low 32 bits.
				var low32Bits = reader.ReadUInt64();
				//Go back to the start of the saio box and rewrite it, followed by a free box spanning the rest of the original saio box
				stream.Position = saioPos;
				// The new saio (20 bytes) plus the free box (12 bytes) fill exactly the original
				// 32 bytes, so the offsets of all later boxes stay valid.
				writer.Write(4*5); //saio box size
				writer.Write(BoxTypeToTypeCode("saio"));
				writer.Write(0); //Version 0, no flags
				writer.Write(1); //Entry count
				writer.Write((uint)low32Bits);
				writer.Write(4*3); //free box size
				writer.Write(BoxTypeToTypeCode("free"));
				writer.Write(BoxTypeToTypeCode("hack"));
			}
		}

		private static void SeekToNextBox(MultiEndianBinaryReader reader, string type)
		{
			if(!TrySeekToNextBox(reader, type))
				throw new InvalidDataException("Unable to find box: " + type);
		}

		/// <summary>
		/// First skips the box at the current position, so that box can never match itself. The
		/// scan is not bounded by the parent box and may run on to the end of the file. On success
		/// the position is left at the found box's size field.
		/// </summary>
		private static bool TrySeekToNextBox(MultiEndianBinaryReader reader, string type)
		{
			Validator.Argument.ValidateIsNotNull(reader, "reader", errorCode: ErrorCodes.ContractOperationFailed);
			var cc = BoxTypeToTypeCode(type);
			//Skip this box to find the next one.
			var size = reader.ReadUInt32();
			ValidateBoxSize(size, reader.BaseStream);
			// The size field has already been read, so only size - 4 remains.
			reader.BaseStream.Position += (size - 4);
			while (reader.BaseStream.Position != reader.BaseStream.Length)
			{
				size = reader.ReadUInt32();
				ValidateBoxSize(size, reader.BaseStream);
				var typecode = reader.ReadUInt32();
				if (typecode == cc)
				{
					reader.BaseStream.Position -= 8;
					return true;
				}
				// Size and type have been read, so size - 8 remains.
				reader.BaseStream.Position += (size - 8);
			}
			return false;
		}

		private static void ValidateBoxSize(uint size, Stream dataStream)
		{
			// In ISO BMFF, size 0 means the box runs to the end of the file and size 1 means a
			// 64-bit size follows. Neither can be skipped with a 32-bit step.
			if (size == 0) throw new NotSupportedException("Infinite box size is not supported.");
			if (size == 1) throw new NotSupportedException("64-bit box size is not supported.");
			// The position is just past the size field, so 4 is added back to measure from the box
			// start.
			var remainingSize = dataStream.Length - dataStream.Position + 4; //Include the size length
			if(size > remainingSize) throw new InvalidDataException("Box extends past the end of the file.");
		}

		/// <summary>
		/// Packs four chars big-endian, for example "moof" becomes 0x6D6F6F66. Each char is cut to
		/// its low byte.
		/// </summary>
		private static UInt32 BoxTypeToTypeCode(string type)
		{
			Validator.Argument.ValidateIsNotNullOrWhitespace(type, "type");
			Validator.Argument.ValidateRange(type.Length, "type", min: 4, max: 4);

			var cc = (int)(byte)type[3];
			cc |= ((byte)type[2] << 8);
			cc |= ((byte)type[1] << 16);
			cc |= ((byte)type[0] << 24);
			return (UInt32)cc;
		}
	}
}
