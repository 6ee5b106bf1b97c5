/*
 * Success event for a job, requiring the relative publish storage path and the manifest file name.
 */
using System.ComponentModel.DataAnnotations;
using Alsavex.Messages.Core;

namespace Alsavex.Messages.Events
{
    public interface IJobSuccess : IEvent, IMessage, IHaveBasicJobProperties
    {
        [Required]
        string RelativePublishStoragePath { get; set; }
        [Required]
        string ManifestFileName { get; set; }
    }
}
