/*
 * Holds the relative ascp path. On first use of the class, it extracts ascp and its companion
 * files from this assembly's embedded resources into an Aspera folder under the application base
 * directory.
 */
using System;
using System.IO;
using System.Reflection;
using Alsavex.Core.Processing;

namespace Alsavex.Infrastructure.Aspera
{
	internal class AsperaToolsLocations
	{
		internal static string AscpPath = @"Aspera\ascp.exe";

		static AsperaToolsLocations()
		{
			EmbeddedPackage.Extract(typeof (AsperaToolsLocations).Assembly, typeof (AsperaToolsLocations).Namespace,
				Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Aspera"),
				new[]
				{
					"ascp.exe", "libeay32.dll", "msvcr100.dll", "ssleay32.dll", "aspera-license"
				});
		}
	}
}
