/*
 * Event payload carrying the text of a warning raised through IWarningDispatcher.
 */
namespace Alsavex.Core.Events
{
    public interface IWarningMessageEventArgs
    {
        string Message { get; set; }
    }
}
