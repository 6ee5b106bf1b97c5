/*
 * File-system helpers used before running external tools. They make sure a folder exists, replace
 * a folder with an empty one, delete a stale target file, or choose a file name that does not
 * exist yet.
 */
using System.IO;
using Alsavex.Core.Validation;

namespace Alsavex.MediaProcessing
{
	class IoHelper
	{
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
		/// Deletes the whole tree recursively, so every existing file in the folder is lost before
		/// it is recreated empty.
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
		/// Used before the tools run so a stale output cannot be mistaken for a new one.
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

		public static string MakeUniqueFileName(string path)
		{
			Validator.Argument.ValidateIsNotNullOrEmpty(path, "path");

			// Only files are checked. A folder with the same path does not trigger renaming.
			if (!File.Exists(path))
				return path;

			// Example: if "out/a.mp4" exists this returns "out/a-<new guid>.mp4", with the
			// extension kept.
			string uniqueFileName = Path.GetFileNameWithoutExtension(path) + "-" + System.Guid.NewGuid() + Path.GetExtension(path);
			return Path.Combine(Path.GetDirectoryName(path), uniqueFileName);
		}
	}
}
