/*
 * Broadcasts non-blank warning messages to OnWarningMessage subscribers through one lazily created
 * shared dispatcher.
 */
using System;
using Alsavex.Core.Events;

namespace Alsavex.Infrastructure.Events
{
    public class WarningsDispatcher : IWarningDispatcher
    {

        public static WarningsDispatcher Instance
        {
            // Built on first access and reused after; the private constructor makes this the only
            // way to get one.
            get { return _instance ?? (_instance = new WarningsDispatcher()); }
        }

        public void Send(object sender, string message)
        {
           // Whitespace-only text is rejected too, with the same exception type as null.
           if (string.IsNullOrWhiteSpace(message)) throw new ArgumentNullException("message");

            // With no subscribers the message is dropped.
            OnWarningMessage?.Invoke(sender, new WarningMessageEventArgs(message));
        }

        public event EventHandler<IWarningMessageEventArgs> OnWarningMessage;

        private static WarningsDispatcher _instance;

        private WarningsDispatcher()
        {
        }

    }
}
