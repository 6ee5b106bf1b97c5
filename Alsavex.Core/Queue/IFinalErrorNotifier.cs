/*
 * Handles the final error of a job, together with its exception, for the error type given as T.
 */
using System;
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;

namespace Alsavex.Core.Queue
{
    public interface IFinalErrorNotifier<T> where T : IFinalError
    {
        void Handle(IHaveBasicJobProperties item, Exception exception);
    }
}
