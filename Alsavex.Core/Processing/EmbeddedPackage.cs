using System.IO;
using System.Reflection;

namespace Alsavex.Core.Processing
{
    public static class EmbeddedPackage
    {
        /// <summary>
        /// Writes the resources "{resourceNamespace}.{file}" of the assembly into the target
        /// directory, unless a file of the same size is already there. Files the assembly does not hold are
        /// skipped, so tools installed on the machine are used instead.
        /// </summary>
        public static void Extract(Assembly assembly, string resourceNamespace, string targetDirectory, params string[] files)
        {
            Directory.CreateDirectory(targetDirectory);
            foreach (var file in files)
            {
                using (var resource = assembly.GetManifestResourceStream(resourceNamespace + "." + file))
                {
                    if (resource == null)
                        continue;

                    var target = new FileInfo(Path.Combine(targetDirectory, file));
                    if (target.Exists && target.Length == resource.Length)
                        continue;

                    using (var output = target.Create())
                    {
                        resource.CopyTo(output);
                    }
                }
            }
        }
    }
}
