using System;
using System.Linq;

namespace Alsavex.Messages.Core
{
    /// <summary>
    /// A file in blob storage: container, the folders inside it and the file name.
    /// </summary>
    public class BlobFileLocation
    {
        public BlobFileLocation()
        {
        }

        /// <summary>
        /// Reads a path "container/[folder/…/]file"; a leading separator is ignored. A path without
        /// both a container and a file name throws ArgumentException.
        /// </summary>
        public BlobFileLocation(string path)
        {
            var parts = BlobLocation.Split(path);
            if (parts.Length < 2)
                throw new ArgumentException($"The blob path '{path}' does not name a container and a file.", nameof(path));

            ContainerName = parts[0];
            FolderName = string.Join("/", parts.Skip(1).Take(parts.Length - 2));
            FileName = parts[parts.Length - 1];
        }

        public BlobFileLocation(BlobLocation folder, string fileName)
        {
            ContainerName = folder.ContainerName;
            FolderName = folder.FolderName;
            FileName = fileName;
        }

        public BlobFileLocation(string containerName, string fileName, params string[] folders)
            : this(new BlobLocation(containerName, folders), fileName)
        {
        }

        public string ContainerName { get; set; }

        /// <summary>
        /// The folders inside the container joined by '/'; empty for a file at the container's root.
        /// </summary>
        public string FolderName { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// The blob name inside the container ("folder/sub/file").
        /// </summary>
        public string RelativeFilePath()
        {
            return string.IsNullOrEmpty(FolderName) ? FileName : FolderName + "/" + FileName;
        }

        public override string ToString()
        {
            return ContainerName + "/" + RelativeFilePath();
        }
    }
}
