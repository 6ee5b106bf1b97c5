// Stand-in for the Azure fabric (role host): runs a role assembly's RoleEntryPoint with the settings of a service configuration (.cscfg) file, applies changes to that file, and stops the role on Ctrl-C or SIGTERM.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Microsoft.WindowsAzure.ServiceRuntime;

namespace RoleHost
{
    public static class Program
    {
        private const string DefaultConfiguration = "ServiceConfiguration.cscfg";

        /// <summary>
        /// RoleHost.exe path/to/Role.dll [path/to/ServiceConfiguration.cscfg]. The role's settings
        /// are those of the &lt;Role name="..."&gt; named like the role assembly; without a path the
        /// file is looked for beside the role and in the folders above it. The role runs in its own
        /// AppDomain with Role.dll.config as its configuration file.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("Usage: RoleHost.exe <Role.dll> [ServiceConfiguration.cscfg]");
                return 2;
            }

            var rolePath = Path.GetFullPath(args[0]);
            var roleDirectory = Path.GetDirectoryName(rolePath);
            var roleName = AssemblyName.GetAssemblyName(rolePath).Name;
            var configurationPath = args.Length > 1 ? Path.GetFullPath(args[1]) : FindUpwards(roleDirectory, DefaultConfiguration);
            if (configurationPath == null)
            {
                Console.Error.WriteLine($"No {DefaultConfiguration} found beside {rolePath} or above it.");
                return 2;
            }

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            WatchSignals(stop);

            while (true)
            {
                var settings = ReadSettings(configurationPath, roleName);
                var written = File.GetLastWriteTimeUtc(configurationPath);
                var domain = AppDomain.CreateDomain(roleName, null, new AppDomainSetup
                {
                    ApplicationBase = roleDirectory,
                    ConfigurationFile = rolePath + ".config"
                });
                var runner = (RoleInstanceRunner)domain.CreateInstanceFromAndUnwrap(
                    Path.Combine(roleDirectory, typeof(RoleInstanceRunner).Assembly.GetName().Name + ".dll"), typeof(RoleInstanceRunner).FullName);

                Console.WriteLine($"Starting role {roleName} with {configurationPath}");
                // The instance index passed here is the literal 0, so this host runs one instance
                // of the role, where Azure can run several instances of a role, numbered from 0.
                if (!runner.Start(rolePath, roleName, 0, settings))
                {
                    Console.Error.WriteLine($"OnStart of role {roleName} returned false.");
                    runner.Stop();
                    return Exit(1);
                }

                var recycle = false;
                while (!stop.WaitOne(1000))
                {
                    // When Run returns, this host stops the role and exits with code 1, while
                    // Azure recycles an instance whose Run returns and starts it again.
                    if (runner.WaitForRunExit(0))
                    {
                        Console.Error.WriteLine($"Run of role {roleName} returned; stopping the role.");
                        runner.Stop();
                        return Exit(1);
                    }

                    if (File.GetLastWriteTimeUtc(configurationPath) == written) continue;
                    written = File.GetLastWriteTimeUtc(configurationPath);
                    if (runner.ApplySettings(ReadSettings(configurationPath, roleName)))
                    {
                        recycle = true;
                        break;
                    }
                }

                Console.WriteLine($"Stopping role {roleName}");
                runner.Stop();
                if (!recycle) return Exit(0);
                try
                {
                    AppDomain.Unload(domain);
                }
                catch (CannotUnloadAppDomainException e)
                {
                    Console.Error.WriteLine($"The role's AppDomain did not unload: {e.Message}");
                }
            }
        }

        /// <summary>Background threads the role started are ended with the process.</summary>
        private static int Exit(int code)
        {
            Environment.Exit(code);
            return code;
        }

        private static Dictionary<string, string> ReadSettings(string configurationPath, string roleName)
        {
            var role = XDocument.Load(configurationPath).Descendants()
                .FirstOrDefault(e => e.Name.LocalName == "Role" && (string)e.Attribute("name") == roleName);
            if (role == null) throw new InvalidOperationException($"{configurationPath} has no <Role name=\"{roleName}\">.");
            return role.Descendants().Where(e => e.Name.LocalName == "Setting")
                .ToDictionary(e => (string)e.Attribute("name"), e => (string)e.Attribute("value") ?? string.Empty);
        }

        private static string FindUpwards(string directory, string fileName)
        {
            for (var current = new DirectoryInfo(directory); current != null; current = current.Parent)
            {
                var candidate = Path.Combine(current.FullName, fileName);
                if (File.Exists(candidate)) return candidate;
            }
            return null;
        }

        /// <summary>Under Mono, SIGTERM (and SIGINT) are seen through Mono.Posix's UnixSignal when it is installed.</summary>
        private static void WatchSignals(ManualResetEvent stop)
        {
            try
            {
                var posix = Assembly.Load("Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
                foreach (var name in new[] { "SIGTERM", "SIGINT" })
                {
                    var signal = (WaitHandle)Activator.CreateInstance(posix.GetType("Mono.Unix.UnixSignal", true), Enum.Parse(posix.GetType("Mono.Unix.Native.Signum", true), name));
                    new Thread(() =>
                    {
                        signal.WaitOne();
                        stop.Set();
                    }) { IsBackground = true }.Start();
                }
            }
            catch (Exception e) when (e is FileNotFoundException || e is FileLoadException || e is TypeLoadException)
            {
            }
        }
    }
}
