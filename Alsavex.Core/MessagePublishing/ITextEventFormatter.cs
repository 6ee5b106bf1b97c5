using Alsavex.Messages.Events;

namespace Alsavex.Core.MessagePublishing
{
    /// <summary>
    /// A formatter is used only for events where CanHandle returns true.
    /// </summary>
    interface ITextEventFormatter
    {
        bool CanHandle(IEvent message);
        string Handle(IEvent message);
    }
}
