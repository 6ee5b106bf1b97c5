/*
 * Extends validation into a nested object. Null passes, which leaves presence to Required.
 * Otherwise each property of the object is validated, and any failures are wrapped in one
 * CompositeValidationResult that is named after the owning property's display name.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Alsavex.Messages.Validation
{
    public class ValidateObjectAttribute : ValidationAttribute
    {
        protected override ValidationResult IsValid(
            object value,
            ValidationContext validationContext)
        {
            if (value == null)
            {
                return ValidationResult.Success;
            }

            var validationResults = new List<ValidationResult>();
            // The fresh context targets the nested object itself; the outer context supplies only
            // the DisplayName for the message.
            var ctx = new ValidationContext(value, null, null);
            // validateAllProperties true runs every property attribute, not just Required, so
            // nested ValidateObject attributes recurse further; the list count, not the return
            // value, decides the outcome.
            Validator.TryValidateObject(
                value,
                ctx,
                validationResults,
                validateAllProperties: true);

            if (validationResults.Count != 0)
            {
                var compositeResults = new CompositeValidationResult(
                    string.Format(
                        "Validation for '{0}' failed",
                        validationContext.DisplayName));

                validationResults.ForEach(compositeResults.AddResult);
                return compositeResults;
            }

            return ValidationResult.Success;
        }
    }
}
