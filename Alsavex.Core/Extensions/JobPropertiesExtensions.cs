using Alsavex.Messages.Core;

namespace Alsavex.Core.Extensions
{
    public static class JobPropertiesExtensions
    {
        /// <summary>
        /// Copies the job id, tenant and external ids from the source to the target.
        /// </summary>
        public static void SetBasicJobProperties(this IHaveBasicJobProperties target, IHaveBasicJobProperties source)
        {
            target.JobId = source.JobId;
            target.TenantId = source.TenantId;
            target.ExternalId = source.ExternalId;
            target.ExternalType = source.ExternalType;
            target.ExternalProvider = source.ExternalProvider;
        }

        /// <summary>
        /// The job's ids on one line.
        /// </summary>
        public static string ToBasicString(this IHaveBasicJobProperties job)
        {
            return $"'{job.JobId}' (tenant '{job.TenantId}', external ID '{job.ExternalId}', external type '{job.ExternalType}', external provider '{job.ExternalProvider}')";
        }
    }
}
