/*
 * Static helpers for local file-system setup: they find the application's base directory, make
 * sure a directory exists or is freshly emptied, and free a target file path before something is
 * written there. The DirectoryInfo and FileInfo overloads only pass their FullName to the string
 * versions.
 */
using System.IO;

namespace Alsavex.Infrastructure.LocalStorage
{
    public static class IoHelper
    {
        /// <summary>
        /// A configuration file named web.config (compared case-insensitively) is taken to mean the
        /// code runs as a website. In that case Directory.GetParent of the base directory is
        /// returned instead of the base directory itself.
        /// </summary>
        public static DirectoryInfo GetApplicationDirectory()
        {
            //When application runs as a website.
            if (string.Compare(Path.GetFileName(System.AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), "web.config", System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                return Directory.GetParent(System.AppDomain.CurrentDomain.BaseDirectory);
            }

            return new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders, so a deep path needs
        /// only this one call.
        /// </summary>
        public static void EnsureDirectoryExists(string folder)
        {
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }

        public static void EnsureDirectoryExists(DirectoryInfo directory)
        {
            EnsureDirectoryExists(directory.FullName);
        }

        /// <summary>
        /// Anything already in the folder, subfolders included, is deleted before the folder is
        /// recreated, so the caller gets an empty directory. Do not point this at a folder whose
        /// contents must survive.
        /// </summary>
        public static void EnsureNewDirectory(string directory)
        {            
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }          

            Directory.CreateDirectory(directory);
        }

        public static void EnsureNewDirectory(DirectoryInfo directory)
        {
            EnsureNewDirectory(directory.FullName);
        }

        /// <summary>
        /// LocalStorageClient.Move calls this before moving, because FileInfo.MoveTo throws when
        /// the target file already exists.
        /// </summary>
        public static void EnsureTargetFileDoesNotExist(string file)
        {
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }

        public static void EnsureTargetFileDoesNotExist(FileInfo target)
        {
            EnsureTargetFileDoesNotExist(target.FullName);
        }
    }
}
