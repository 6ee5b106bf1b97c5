// Stand-in for WebActivatorEx's ActivationManager: ASP.NET calls Run before Application_Start, and Run calls every
// method that an assembly in the site's bin folder names with WebActivatorEx.PreApplicationStartMethodAttribute.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;

[assembly: PreApplicationStartMethod(typeof(WebActivatorEx.ActivationManager), "Run")]

namespace WebActivatorEx
{
	public static class ActivationManager
	{
		private static bool _hasRun;

		public static void Run()
		{
			if (_hasRun)
				return;
			_hasRun = true;

			foreach (var file in Directory.GetFiles(HttpRuntime.BinDirectory, "*.dll"))
			{
				Assembly assembly;
				try
				{
					assembly = Assembly.Load(AssemblyName.GetAssemblyName(file));
				}
				catch (BadImageFormatException)
				{
					continue;
				}

				foreach (var attribute in assembly.GetCustomAttributes(typeof(PreApplicationStartMethodAttribute), false)
					.Cast<PreApplicationStartMethodAttribute>())
				{
					attribute.InvokeMethod();
				}
			}
		}
	}
}
