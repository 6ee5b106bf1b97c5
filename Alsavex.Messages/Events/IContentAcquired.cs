/*
 * Event reporting how many files were acquired and their combined size in bytes.
 */
namespace Alsavex.Messages.Events
{
    public interface IContentAcquired : IEvent
    {
        int FileCount { get; set; }
        long TotalFilesSizeInBytes { get; set; }
    }
}
