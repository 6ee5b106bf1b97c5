/*
 * Media protection steps: create an encryption description file from a key ID and content key,
 * encrypt a source file using that file, and update a manifest's DRM metadata for the key ID.
 */
using System;
using System.IO;
using Alsavex.Core.Processing;

namespace Alsavex.Core.MediaProcessing
{
    public interface IProtector
    {
        FileInfo CreateEncryptionFile(DirectoryInfo workingFolder, Guid keyId, byte[] contentKey, ProcessingToken token);
        ProcessingResult Encrypt(FileInfo sourceFile, FileInfo encryptionXmlFile, FileInfo targetFile, DirectoryInfo tempDirectory, ProcessingToken token);
        ProcessingResult UpdateDrmMetadata(FileInfo manifestFile, Guid keyId, ProcessingToken token);
        void HackEncryptedSegmentsForWidevineIos(string encryptedFilePath);
    }
}
