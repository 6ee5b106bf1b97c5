/*
 * Each call creates a new NLog-backed lifecycle logger for the named service, tagged with the
 * deployment environment name read from configuration at that moment.
 */
namespace Alsavex.Init
{
    using Core.Configuration;
    using Core.Logging;
    using Infrastructure.Logging;

    public static class ServiceLifecycleLoggerFactory
    {
        public static IServiceLifecycleLogger GetLoggerForService(string serviceName) =>
            new NlogLifecycleLogger(serviceName, AlsavexConfigurationManager.DeploymentEnvironmentName);
    }
}
