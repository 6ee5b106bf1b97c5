/*
 * Holds a switch for judging tool results; Default leaves StandardErrorIsNotError set to false.
 */
using System;

namespace Alsavex.MediaProcessing.Execution
{
    public sealed class ExternalToolResultHeuristics
    {
        public static readonly ExternalToolResultHeuristics Default = new ExternalToolResultHeuristics { StandardErrorIsNotError = false };

        public Boolean StandardErrorIsNotError { get; set; }
    }
}
