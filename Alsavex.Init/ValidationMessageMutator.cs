namespace Alsavex.Init
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using Core.Validation;
    using Messages.Validation;
    using global::NServiceBus.MessageMutator;

    /// <summary>
    /// Checks the data annotations of every outgoing message, nested objects included, and refuses
    /// to send an invalid one with a ContractException that lists each failure.
    /// </summary>
    public class ValidationMessageMutator : IMessageMutator
    {
        public object MutateOutgoing(object message)
        {
            var results = new List<ValidationResult>();
            if (!System.ComponentModel.DataAnnotations.Validator.TryValidateObject(message, new ValidationContext(message), results, true))
            {
                var errors = string.Join(" ", Flatten(results).Select(result => result.ErrorMessage));
                throw new ContractException($"The message {message.GetType().Name} is not valid: {errors}", errors);
            }

            return message;
        }

        public object MutateIncoming(object message)
        {
            return message;
        }

        private static IEnumerable<ValidationResult> Flatten(IEnumerable<ValidationResult> results) =>
            results.SelectMany(result => result is CompositeValidationResult composite ? Flatten(composite.Results) : new[] { result });
    }
}
