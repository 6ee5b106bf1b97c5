/*
 * Logs service-level messages at info, error and fatal level, plus unhandled exceptions. The
 * exception argument is optional for error and fatal.
 */
using System;

namespace Alsavex.Core.Logging
{
    public interface IServiceLifecycleLogger
    {
        void Info(string message);
        void Error(string message, Exception exception = null);
        void Fatal(string message, Exception exception = null);
        void Unhandled(Exception exception);     
    }
}
