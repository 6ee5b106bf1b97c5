/*
 * Checks an optional base64 content key. Null passes and a non-string fails. A string passes only
 * if it decodes to exactly 16 bytes.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Alsavex.Messages.Validation
{
    public class ValidateContentKeyAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (value == null)
                return true;

            var base64Key = value as string;

            if (base64Key == null)
                return false;

            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String(base64Key);
            }
            catch (FormatException)
            {
                return false;
            }
            
            // 16 bytes encode as 24 base64 characters ending in two padding signs; an empty string
            // decodes to zero bytes and fails.
            if (bytes.Length != 16)
                return false;

            return true;
        }
    }
}
