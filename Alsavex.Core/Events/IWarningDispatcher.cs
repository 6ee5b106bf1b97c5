/*
 * Lets code send a warning message with its sender, and lets subscribers receive it through the
 * OnWarningMessage event.
 */
using System;

namespace Alsavex.Core.Events
{
    public interface IWarningDispatcher
    {
        void Send(object sender, String message);
        event EventHandler<IWarningMessageEventArgs> OnWarningMessage;
    }
}
