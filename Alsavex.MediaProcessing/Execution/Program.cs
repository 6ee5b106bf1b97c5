/*
 * Runs an external executable with a timeout and a processing token and waits for it to finish.
 * Both output streams are read line by line into a LogOutput, and each line is also passed to an
 * optional parser. The run counts as successful only if the tool's own result succeeded and any
 * parser reports success. On any exception, the text captured so far is attached to the exception
 * before it is rethrown.
 */
using System;
using System.IO;
using System.Threading;
using Alsavex.MediaProcessing.CommandlineParser;
using Alsavex.Core;
using Alsavex.Core.Processing;

namespace Alsavex.MediaProcessing.Execution
{
    static class Program
    {
        public static LogOutput Execute(string exePath, string parameters, TimeSpan timeout, ProcessingToken token)
        {
            // Passes no parser; ParsingMatch only satisfies the generic constraint.
            return Execute<ParsingMatch>(exePath, parameters, null, timeout, token);
        }

        /// <summary>
        /// Executes the given program and waits for it to finish;
        /// Returns the program output
        /// </summary>
        public static LogOutput Execute<T>(string exePath, string parameters, CommandLineParser<T> parser, TimeSpan timeout, ProcessingToken token)
            where T : ParsingMatch, new()
        {
            var output = new LogOutput();
            var tool = new ExternalTool
            {
                ExecutablePath = exePath,
                Arguments = parameters,
                ResultHeuristics = Constants.LinuxToolResultHeuristics,
                StandardErrorConsumer = stream =>
                {
                    // Each error line is decoded as UTF-8 and appended with Environment.NewLine,
                    // so StandardError ends with a newline whenever any line was read.
                    using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                    {
                        String line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            output.StandardError += line + Environment.NewLine;
                            parser?.StandardErrorReceived(line);
                        }
                    }
                },
                StandardOutputConsumer = stream =>
                {
                    using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                    {
                        String text;
                        while ((text = reader.ReadLine()) != null)
                        {
                            output.StandardOutput += text + Environment.NewLine;
                            parser?.StandardOutputReceived(text);
                        }
                    }
                }
            };

            try
            {
                ExternalToolResult result = tool.Execute(timeout, token);
                token.SendHeartbeat(TimeSpan.FromMinutes(3));
                Thread.Sleep(500);
                // With a null parser, only the tool's result decides success.
                output.IsSuccess = result.Succeeded
                                   && (parser == null || parser.IsSuccess());

                return output;
            }
            catch (Exception ex)
            {
                Thread.Sleep(500);
                // The partial console output is stored under the "consolelog" key, and the bare
                // throw keeps the original stack trace.
                ex.Data.Add("consolelog", output.AllOutput);
                throw;
            }
        }

    }
}
