using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Alsavex.Core;
using Alsavex.Core.Logging;
using Alsavex.Core.Validation;

namespace Alsavex.MediaProcessing.Execution
{
    /// <summary>
    /// Represents an ordered list of interconnected tools, where the first in the pipeline is the provider of input data, and the last provides an output data stream.
    /// </summary>
    class ExternalToolChain
    {
        public static IList<ExternalTool.Instance> StartExternalToolChain(IList<ExternalTool> tools)
        {
            Validator.Argument.ValidateIsNotNull(tools, "tools");

            var instancesList = new List<ExternalTool.Instance>();
            System.IO.Stream lastInputStream = null;

            // Tools start from last to first, so each consumer's input stream exists before the
            // tool feeding it is started.
            foreach (var tool in tools.Reverse())
            {
                // A per-iteration copy, so this lambda keeps its own stream after lastInputStream
                // is replaced.
                var streamCopy = lastInputStream;
                if (streamCopy != null)
                {
                    // Disposing the consumer's input after the copy is how the consumer sees end
                    // of input.
                    tool.StandardOutputConsumer = (s) =>
                    {
                        s.CopyTo(streamCopy);
                        streamCopy.Flush();
                        streamCopy.Dispose();
                    };
                }

                // No more things to do, start and we're done.
                if (tool == tools[0])
                {
                    instancesList.Add(tool.Start());
                    continue;
                }

                // For all other programs beside the first one, we need to ensure that we correctly inject the input stream provider.
                using (var inputStreamAcquired = new SemaphoreSlim(0, 1))
                {
                    tool.StandardInputProvider = (s) =>
                    {
                        // Read by the next iteration, which wires the preceding tool's output into
                        // this stream.
                        lastInputStream = s;
                        inputStreamAcquired.Release();
                    };

                    instancesList.Add(tool.Start());

                    // This thread blocks until the previous/left-hand tool did accept our instructions to attach to its output stream.
                    inputStreamAcquired.Wait();
                }
            }

            instancesList.Reverse(); // We created them backwards.
            return instancesList;
        }
    }
}
