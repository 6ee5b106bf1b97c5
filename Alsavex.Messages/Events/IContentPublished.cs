/*
 * Event raised after publishing: the provider and relative path the content went to, the required
 * manifest name, a file count and the total bytes. Provider must be a defined StorageProvider
 * value.
 */
using System.ComponentModel.DataAnnotations;
using Alsavex.Messages.Validation;

namespace Alsavex.Messages.Events
{
    public interface IContentPublished : IEvent
    {
        [ValidEnumValue]
        StorageProvider Provider { get; set; }
        [Required]
        string RelativePublishStoragePath { get; set; }
        [Required]
        string ManifestFileName { get; set; }
        /// <summary>
        /// "Content Booking"
        /// </summary>
        int FileCount { get; set; }
        long TotalSizeInBytes { get; set; }
    }
}
