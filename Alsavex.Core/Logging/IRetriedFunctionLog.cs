/*
 * Logs a failed attempt of a named retried function, with its exception, whether it was transient
 * and the retry count.
 */
using System;

namespace Alsavex.Core.Logging
{
    public interface IRetriedFunctionLog
    {        
        string FunctionName { get; set; }
        void Log(Exception exception, bool isTransient = false, int retriesSoFar = 1);
    }
}
