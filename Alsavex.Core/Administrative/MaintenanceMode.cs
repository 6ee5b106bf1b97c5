/*
 * Two-state maintenance flag. Enabled comes first, so it has the value 0 and is the enum's
 * default.
 */
namespace Alsavex.Core.Administrative
{
    public enum MaintenanceMode
    {
        Enabled,
        Disabled
    }
}
