/*
 * Publishes a final-error event of type T for a failed job, copying the job's basic properties and
 * filling in the exception's public message and a numeric error code parsed from that message.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Alsavex.Core.Extensions;
using Alsavex.Core.Queue;
using Alsavex.Core.Validation;
using Alsavex.Messages.Core;
using Alsavex.Messages.Events;

namespace Alsavex.Core.NServiceBus
{
    public class FinalErrorNotifier<T> : IFinalErrorNotifier<T> where T : IFinalError
    {
        private readonly IPublishOnlyServiceBus _publishOnlyServiceBus;

        public FinalErrorNotifier(IPublishOnlyServiceBus publishOnlyServiceBus)
        {
            _publishOnlyServiceBus = publishOnlyServiceBus;
        }

        public void Handle(IHaveBasicJobProperties item, Exception exception)
        {
            _publishOnlyServiceBus.Publish<T>(finalError =>
            {
                finalError.SetBasicJobProperties(item);
                finalError.ErrorCode = GetErrorCode(exception.GetPublicMessage());
                finalError.PublicMessage = exception.GetPublicMessage();
            });
        }

        private static int GetErrorCode(string publicMessage)
        {
            // Matches text such as "ERROR CODE - 1234", the suffix Validator appends to its
            // messages; the last space-separated token of the first match is parsed, so that
            // example yields 1234.
            var regex = new Regex(@"(ERROR)\s(CODE)\s\-\s[0-9]{4}");
            var errorCode = regex.Matches(publicMessage)
                .Cast<Match>().Select(m => m.Value)
                .ToList().FirstOrDefault()?.Split(' ').Last();
            // A message without a match gives 0, and so does a code with fewer than four digits.
            return errorCode == null ? 0 : int.Parse(errorCode);
        }
    }
}
