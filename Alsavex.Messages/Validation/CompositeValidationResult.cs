using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Alsavex.Messages.Validation
{
    /// <summary>
    /// A failed validation result with a summary message that also holds child results, so
    /// ValidateObjectAttribute can return all of a nested object's failures as one result.
    /// </summary>
    public class CompositeValidationResult : ValidationResult
    {
        private readonly List<ValidationResult> _results = new List<ValidationResult>();

        public CompositeValidationResult(string errorMessage) : base(errorMessage)
        {
        }

        /// <summary>
        /// Returns the live internal list typed as IEnumerable, not a copy.
        /// </summary>
        public IEnumerable<ValidationResult> Results
        {
            get { return _results; }
        }

        public void AddResult(ValidationResult validationResult)
        {
            _results.Add(validationResult);
        }
    }
}
