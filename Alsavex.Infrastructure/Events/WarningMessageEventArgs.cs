/*
 * Carries the text of one warning to event handlers; the message can also be changed after
 * construction.
 */
using System;
using Alsavex.Core.Events;

namespace Alsavex.Infrastructure.Events
{
    public class WarningMessageEventArgs : EventArgs, IWarningMessageEventArgs
    {
        public WarningMessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }
}
