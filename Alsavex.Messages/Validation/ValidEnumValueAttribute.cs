using System;
using System.ComponentModel.DataAnnotations;

namespace Alsavex.Messages.Validation
{
    /// <summary>
    /// A validation attribute to check if a given value is valid
    /// to a defined enum type. The current validation context must
    /// have a non-null <see cref="System.Enum"/> base type.
    /// </summary>
    public class ValidEnumValueAttribute : ValidationAttribute
    {
        /// <summary>
        /// Rejects enum values with no named member, such as a number cast to the enum type.
        /// </summary>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // A null value has no enum type to check against; whether it may be null is left to
            // Required.
            if (value == null)
            {
                return ValidationResult.Success;
            }
            // The type is taken from the value itself.
            Type enumType = value.GetType();
            bool enumIsDefined = Enum.IsDefined(enumType, value);
            if (!enumIsDefined)
            {
                return new ValidationResult(String.Format("{0} is not a valid value for type {1}", value, enumType.Name));
            }
            return ValidationResult.Success;
        }
    }
}
