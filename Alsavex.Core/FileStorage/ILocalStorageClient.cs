/*
 * Contract wrapping local file-system work: listing, copying, moving, reading and deleting files
 * and directories, creating directories, summing file sizes and building directory and file info
 * objects.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Alsavex.Core.FileStorage
{
    public interface ILocalStorageClient
    {
        IEnumerable<FileInfo> GetFiles(DirectoryInfo directory);        
        void Copy(FileInfo sourceFile, FileInfo targetFile);
        void Move(FileInfo sourceFile, FileInfo targetFile);

        Stream GetReadStream(FileInfo file);

        void CreateDirectory(DirectoryInfo directory);

        void Delete(FileInfo file);
        void Delete(DirectoryInfo directory);

        long CalculateTotalFilesSize(IEnumerable<FileInfo> files);

        /// <summary>
        /// Builds a directory from a tenant ID, a job ID and optional subfolders; the overload
        /// below takes plain path segments.
        /// </summary>
        DirectoryInfo GetDirectoryInfo(string tenantId, System.Guid jobId, params string[] subFolders);
        DirectoryInfo GetDirectoryInfo(params string[] paths);

        FileInfo GetFileInfo(string fullFilePath);

        /// <summary>
        /// Returns a FileInfo inside the given directory for the file name the caller asks for.
        /// </summary>
        FileInfo GetNewFileInfo(DirectoryInfo directory, string desiredFileName);
    }
}
