using System;
using System.Linq;

namespace Alsavex.Messages.Core
{
    /// <summary>
    /// A folder in blob storage: the container and the folders inside it ("container/folder/…").
    /// An empty folder name stands for the whole container.
    /// </summary>
    public class BlobLocation
    {
        internal static readonly char[] Separators = { '/', '\\' };

        public BlobLocation()
        {
        }

        /// <summary>
        /// Reads a path "container/folder/…"; a leading separator is ignored.
        /// </summary>
        public BlobLocation(string relativePath)
        {
            var parts = Split(relativePath);
            if (parts.Length == 0)
                throw new ArgumentException($"The blob path '{relativePath}' names no container.", nameof(relativePath));

            ContainerName = parts[0];
            FolderName = string.Join("/", parts.Skip(1));
        }

        public BlobLocation(string containerName, params string[] folders)
        {
            ContainerName = containerName;
            FolderName = string.Join("/", (folders ?? new string[0]).SelectMany(Split));
        }

        public string ContainerName { get; set; }

        /// <summary>
        /// The folders inside the container joined by '/'.
        /// </summary>
        public string FolderName { get; set; }

        /// <summary>
        /// The prefix of the folder's blobs inside the container ("folder/sub/"), empty for the
        /// whole container.
        /// </summary>
        public string RelativeFolderPath()
        {
            return string.IsNullOrEmpty(FolderName) ? string.Empty : FolderName + "/";
        }

        public override string ToString()
        {
            return ContainerName + "/" + RelativeFolderPath();
        }

        internal static string[] Split(string path)
        {
            return (path ?? string.Empty).Split(Separators, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
