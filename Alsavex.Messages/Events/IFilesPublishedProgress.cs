/*
 * Event contract reporting a published range of file indices for a job.
 */
using Alsavex.Messages.Core;

namespace Alsavex.Messages.Events
{
    public interface IFilesPublishedProgress : IEvent, IMessage, IHaveBasicJobProperties
    {
        int FromFileIndex { get; set; }
        int ToFileIndex { get; set; }
    }
}
