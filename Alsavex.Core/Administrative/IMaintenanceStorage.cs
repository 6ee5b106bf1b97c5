/*
 * Persists the current maintenance mode: GetAsync reads it and UpdateAsync replaces it.
 */
using System.Threading.Tasks;

namespace Alsavex.Core.Administrative
{
    public interface IMaintenanceStorage
    {
        Task<MaintenanceMode> GetAsync();
        Task UpdateAsync(MaintenanceMode mode);
    }
}
