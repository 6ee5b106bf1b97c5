/*
 * A job event carrying the extracted images as strings and a relative path.
 */
using System.Collections.Generic;

namespace Alsavex.Messages.Events
{
    public interface IImagesExtracted : IEvent
    {
        IEnumerable<string> Images { get; set; }
        string RelativePath { get; set; }
    }
}
