/*
 * Contract for switching maintenance mode on or off, reading the current mode, parking submitted
 * jobs in a maintenance queue and later sending the waiting jobs on.
 */
using System.Threading.Tasks;
using Alsavex.Messages.Commands;

namespace Alsavex.Core.Administrative
{
    public interface IMaintenanceService
    {
        Task<string> SetMaintenanceModeAsync(MaintenanceMode mode);
        Task<MaintenanceMode> GetMaintenanceModeStatusAsync();
        Task PutJobToMaintenanceQueueAsync(SubmitJob submitJob);
        Task<string> SendAwaitingJobsAsync();
    }
}
