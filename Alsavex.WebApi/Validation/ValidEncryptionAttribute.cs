/*
 * Checks a credential string on a Storage model by trying to decrypt it with the model's
 * CredentialsProtection mode. A CryptographicException during that attempt becomes a validation
 * error. Blank values, an unset mode and Unencrypted mode pass without any decryption attempt.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;

using Alsavex.WebApi.Models;
using Alsavex.WebApi.Security;

namespace Alsavex.WebApi.Validation
{
    public class ValidEncryptionAttribute : ValidationAttribute
    {
        /// <summary>
        /// Created when the attribute is instantiated, so it reads Global.RsaCryptographicService
        /// at that moment; the value is null if the resolver isn't built yet.
        /// </summary>
        private readonly CredentialsConverter _credsConverter = new CredentialsConverter(Global.RsaCryptographicService);

        /// <summary>
        /// The base gets an empty message because each failure below returns its own text.
        /// </summary>
        public ValidEncryptionAttribute()
            : base(string.Empty)
        {
        }

        protected ValidEncryptionAttribute(string errorMessage)
            : base(errorMessage ?? "Cannot decrypt data, invalid certificate was used for encryption!")
        {
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // The cast requires a string property; null or whitespace means there is nothing to
            // check.
            if (string.IsNullOrWhiteSpace((string)value))
                return ValidationResult.Success;

            // Only Storage models are supported; any other model type yields a validation error.
            var storage = validationContext.ObjectInstance as Storage;
            if (storage == null)
                return new ValidationResult(
                    $"Cannot apply validation for \"{validationContext.DisplayName}\" " +
                    $"since model {validationContext.ObjectType.Name} is null!");

            if (!storage.CredentialsProtection.HasValue)
                return ValidationResult.Success;

            if (storage.CredentialsProtection.Value == CredentialsProtectionMode.Unencrypted)
                return ValidationResult.Success;

            try
            {
                // The decrypted secret is thrown away; only whether decryption succeeds matters.
                _credsConverter.GetCredentialsSecret((string)value, storage.CredentialsProtection.Value);
            }
            catch (CryptographicException)
            {
                // Only CryptographicException is turned into this result; other exceptions
                // propagate to the caller.
                return new ValidationResult(
                    $"Cannot decrypt \"{validationContext.MemberName}\", " +
                    $"invalid certificate was used for encryption!");
            }

            return ValidationResult.Success;
        }
    }
}
