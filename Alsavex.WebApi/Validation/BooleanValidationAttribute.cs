/*
 * Data-annotation rule that passes only when the value equals the boolean given at construction.
 */
using System.ComponentModel.DataAnnotations;

namespace Alsavex.WebApi.Validation
{
    public class BooleanValidationAttribute : ValidationAttribute
    {
        private readonly bool _validateToBe;

        public BooleanValidationAttribute(bool validateToBe)
        {
            _validateToBe = validateToBe;
        }

        public override bool IsValid(object value)
        {
            // Null counts as invalid, e.g. with validateToBe true, both null and false fail.
            return value != null && (bool)value == _validateToBe;
        }
    }
}
