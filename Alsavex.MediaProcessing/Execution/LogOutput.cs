/*
 * Holds the captured standard output and error text of one tool run and returns it either as
 * combined text or split into lines.
 */
using System;
using System.Linq;

namespace Alsavex.MediaProcessing.Execution
{
    class LogOutput
    {
        public bool IsSuccess { get; set; }
        public string StandardOutput { get; set; }
        public string StandardError { get; set; }

        public string AllOutput
        {
            // A null part is concatenated as empty, so this never returns null.
            get { return StandardOutput + Environment.NewLine + StandardError; }
        }

        public string[] GetOutputLines()
        {
            return GetLines(StandardOutput);
        }

        public string[] GetErrorLines()
        {
            return GetLines(StandardError);
        }

        public string[] GetAllLines()
        {
            return GetOutputLines().Concat(GetErrorLines()).ToArray();
        }

        private static string[] GetLines(string logText)
        {
            if (logText == null)
                return new string[0];

            // CRLF and lone CR are first turned into LF, so "a\r\nb\rc" splits into three lines;
            // text ending in a newline yields a trailing empty element.
            return logText.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        }
    }

}
