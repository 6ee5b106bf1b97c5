/*
 * A job event reporting a failed image extraction through a settable error message.
 */
namespace Alsavex.Messages.Events
{
    public interface IImagesExtractionFailure : IEvent
    {
        string ErrorMessage { get; set; }
    }
}
