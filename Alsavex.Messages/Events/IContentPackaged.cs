/*
 * Event raised after packaging, naming the required manifest file and giving a file count.
 */
using System.ComponentModel.DataAnnotations;

namespace Alsavex.Messages.Events
{
    public interface IContentPackaged : IEvent
    {
        [Required]
        string ManifestFileName { get; set; }
        /// <summary>
        /// "Content Booking"
        /// </summary>
        int FileCount { get; set; }
    }
}
