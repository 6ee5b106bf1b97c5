using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alsavex.Core.FileStorage;

namespace Alsavex.Infrastructure.LocalStorage
{
    /// <summary>
    /// File operations rooted in one working folder laid out as root/tenant/job/subfolders.
    /// </summary>
    public class LocalStorageClient : ILocalStorageClient
    {
        private readonly string _workingFolder;

        public LocalStorageClient(string workingRootFolder)
        {
            _workingFolder = workingRootFolder;
        }


        #region Files Operations

        public virtual IEnumerable<FileInfo> GetFiles(DirectoryInfo directory)
        {
            return directory.GetFiles();
        }

        public virtual void Copy(FileInfo sourceFile, FileInfo targetFile)
        {
            IoHelper.EnsureDirectoryExists(targetFile.Directory);
            // The last argument overwrites an existing target file.
            sourceFile.CopyTo(targetFile.ToString(), true);
        }

        public virtual void Move(FileInfo sourceFile, FileInfo targetFile)
        {
            IoHelper.EnsureDirectoryExists(targetFile.Directory);
            // MoveTo fails if the target exists, so the target is deleted first.
            IoHelper.EnsureTargetFileDoesNotExist(targetFile);

            sourceFile.MoveTo(targetFile.ToString());
        }

        public virtual Stream GetReadStream(FileInfo file)
        {            
            return file.OpenRead();
        }

        public virtual void CreateDirectory(DirectoryInfo directory)
        {
            if (!directory.Exists)
            {
                directory.Create();
            }
        }

        public virtual void Delete(FileInfo file)
        {
            if (file.Exists)
            {
                file.Delete();
            }
        }

        public virtual void Delete(DirectoryInfo directory)
        {
            if (directory.Exists)
            {
                directory.Delete(recursive: true);
            }
        }

        /// <summary>
        /// An empty sequence gives 0.
        /// </summary>
        public long CalculateTotalFilesSize(IEnumerable<FileInfo> files) => files.Sum(finfo => finfo.Length);

        #endregion


        public DirectoryInfo GetDirectoryInfo(string tenantId, Guid jobId, params string[] subFolders)
        {
            // Example: root "C:\work", tenant "t1", job id g and subfolder "in" give
            // "C:\work\t1\g\in".
            var sub = new List<string> { _workingFolder, tenantId, jobId.ToString() };
            sub.AddRange(subFolders);
            return new DirectoryInfo(Path.Combine(sub.ToArray()));
        }

        public DirectoryInfo GetDirectoryInfo(params string[] paths)
        {
            return new DirectoryInfo(Path.Combine(paths));
        }

        public FileInfo GetFileInfo(string fullFilePath)
        {
            return new FileInfo(fullFilePath);
        }

        public FileInfo GetNewFileInfo(DirectoryInfo directory, string desiredFileName)
        {
            // The trailing backslash is trimmed so the length arithmetic below counts the
            // directory without it.
            string sanitizedDirectory = directory.FullName.TrimEnd('\\');
            string targetFilePath = Path.Combine(sanitizedDirectory, desiredFileName);

            // If there's no such file, just return the FileInfo
            if (!File.Exists(targetFilePath) && targetFilePath.Length <= 258) return new FileInfo(targetFilePath);

            // Otherwise, add "_x" to the end of the filename where x is the next available
            // number starting from 0.  Also, if the new filePath length is longer than 258 
            // characters, we'll just have to truncate the filename.
            string fileName = Path.GetFileNameWithoutExtension(targetFilePath);
            string extension = Path.GetExtension(targetFilePath);
            // Suffixes start at _0 and rise until a free name is found. Example: a 200-character
            // directory, ".txt" and i = 3 keep 257 - 200 - 4 - 1 = 52 characters of the name,
            // giving a 259-character path.
            int i = 0;

            do
            {
                // Get the new filename
                targetFilePath = Path.Combine(sanitizedDirectory, $"{fileName}_{i}{extension}");

                // check the length and truncate if necessary
                if (targetFilePath.Length >= 260)
                {
                    // Get the number of characters left for the filename and keep
                    // only that many of the original filename.
                    int charactersLeft = 257 - sanitizedDirectory.Length - extension.Length - i.ToString().Length;
                    // Thrown when the directory, extension and counter leave no room for even one
                    // character of the name.
                    if (charactersLeft < 1) throw new IOException("The directory structure is too deep - not possible to create a valid file name.");
                    targetFilePath = Path.Combine(sanitizedDirectory, $"{fileName.Substring(0, charactersLeft)}_{i}{extension}");
                }

                // Advance the counter so we don't get an infinite loop if there's
                // already the max number of files in the directory
                i++;

                // Check if this file exists.  If so, start over; otherwise return the FileInfo
            } while (File.Exists(targetFilePath));

            // The returned path did not exist when it was checked; nothing is created here.
            return new FileInfo(targetFilePath);
        }
    }
}
