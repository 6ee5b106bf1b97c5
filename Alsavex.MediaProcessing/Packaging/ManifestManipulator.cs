/*
 * Rewrites a generated DASH manifest in place. It loads the XML with DTD processing and external
 * resolution turned off, then removes the MPD's ProgramInformation element. It also replaces the
 * text of the comment that directly precedes the root with a version line built from the assembly.
 * The result is written back to the same path as tab-indented UTF-8. The manifest must contain
 * that element and that comment.
 */
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Alsavex.MediaProcessing.Packaging
{
    class ManifestManipulator
    {
        internal void CorrectManifest(string manifestFilePath)
        {
            // Load
            XDocument document;
            var readerSettings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null
            };
            using (XmlReader reader = XmlReader.Create(manifestFilePath, readerSettings))
            {
                document = XDocument.Load(reader);
            }

            // Configure namespace manager
            var namespaceManager = new XmlNamespaceManager(new NameTable());
            // The prefix lets XPath address elements in the manifest's default namespace.
            namespaceManager.AddNamespace("mpd", "urn:mpeg:dash:schema:mpd:2011");

            // Remove ProgramInformation element
            XElement programInformation = document.XPathSelectElement("/mpd:MPD/mpd:ProgramInformation", namespaceManager);
            programInformation.Remove();

            // Insert version information comment
            XComment comment = (XComment)document.Root.PreviousNode;
            comment.Value = GetVersionString();

            // Save manipulated document
            using (FileStream stream = File.Create(manifestFilePath))
            {
                var settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                settings.Indent = true;
                settings.IndentChars = "\t";

                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    document.Save(writer);
                }
            }
        }

        /// <summary>
        /// Builds the comment text from the assembly name and its three-part version, such as
        /// 1.2.3. It also includes Constants.GeneralPurposeMediaFormatsVersion, which is 6 at
        /// startup.
        /// </summary>
        private static string GetVersionString()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            return $"Examplesoft ALSAVEX - {assembly.GetName().Name} v{assembly.GetName().Version.ToString(3)} targeting General Purpose Media Formats specification v{Constants.GeneralPurposeMediaFormatsVersion}";
        }


	}
}
