/*
 * Contract for tracking how long an instance has been idle, exposing whether it may continue, and
 * reporting idleness through a lifecycle logger.
 */
using Alsavex.Core.Logging;

namespace Alsavex.Core.CloudManagement
{
    public interface IIdleInstanceManager
    {           
        IServiceLifecycleLogger Logger { get; set; }

        bool CanContinue { get; }
        void ResetIdleTime(bool workPerformed = false);
        void NotifyIfIdle();
    }
}
