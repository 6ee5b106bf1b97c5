/*
 * Supplies an IRetriedFunctionLog for recording retries.
 */
namespace Alsavex.Core.Logging
{
    public interface IRetryLogger
    {
        IRetriedFunctionLog GetLogger();
    }
}
