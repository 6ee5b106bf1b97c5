/*
 * Writes one Trace entry per retry of a named function to the logger it is given. Each entry is
 * tagged with the function name, whether the failure was transient, and the attempt number.
 */
using NLog;
using Alsavex.Core.Logging;
using Alsavex.Core.Text;

namespace Alsavex.Infrastructure.Logging
{
    public class NlogRetriedFunction : IRetriedFunctionLog
    {
        private readonly Logger _logger;

        public string FunctionName { get; set; }


        public NlogRetriedFunction(Logger logger)
        {
            _logger = logger;
        }

        public void Log(System.Exception exception, bool isTransient = false, int retriesSoFar = 1)
        {
            _logger.Trace(BuildLogMessage(FunctionName, isTransient, retriesSoFar, exception.ToExceptionString()));
        }

        /// <summary>
        /// For example, "[Type=Retry] [Function=A.B.Run()] [Transient=Yes] [Attempt=2] " followed
        /// by the exception text.
        /// </summary>
        private static string BuildLogMessage(string functionName, bool isTransient, int attempt, string message)
        {
            return string.Format("[Type=Retry] [Function={0}] ", functionName) +
                   string.Format("[Transient={0}] ", isTransient ? "Yes" : "No") +
                   string.Format("[Attempt={0}] {1}", attempt, message);
        }
    }
}
