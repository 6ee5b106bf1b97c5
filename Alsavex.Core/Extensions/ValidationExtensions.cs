using Alsavex.Core.Validation;

namespace Alsavex.Core.Extensions
{
    public static class ValidationExtensions
    {
        /// <summary>
        /// Throws the argument null error of <see cref="Validator.Argument"/> when the value is null.
        /// </summary>
        public static void ValidateIsNotNull<T>(this T value, string name)
        {
            Validator.Argument.ValidateIsNotNull(value, name);
        }
    }
}
