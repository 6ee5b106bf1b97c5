/*
 * Turns a CPIX document into key id and content key pairs. The certificate from the locator, with
 * its private key, goes to ContentKeyContainer.FromCpix. Any parsing failure is rethrown as a
 * ContractException, and so is a parse that yields no keys.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Calsato.Security.Containers;
using Alsavex.Core.Encryption;
using Alsavex.Core.Errors;
using Alsavex.Core.Validation;

#endregion

namespace Alsavex.MediaProcessing.Protecting
{
    public class CpixService : ICpixService
    {
        /// <summary>
        /// Checked for null on every extraction rather than in the constructor, so a service built
        /// with null only fails when it is used.
        /// </summary>
        private readonly IX509CertificateLocator _certificateLocator;

        public CpixService(IX509CertificateLocator certificateLocator)
        {
            _certificateLocator = certificateLocator;
        }

        public List<CpixElement> ExtractCpixElements(string cpixAsString)
        {
            Validator.Argument.ValidateIsNotNullOrEmpty(cpixAsString, "cpixAsString", "The CPIX document is missing.");
            Validator.Contract.ValidateIsNotNull(_certificateLocator, "_certificateLocator",
                errorCode: ErrorCodes.ContractOperationFailed);
            ContentKeyContainer container;
            try
            {
                // The certificate is loaded inside the try, so a failure to load it is reported as
                // a parsing error too.
                container = ContentKeyContainer.FromCpix(cpixAsString,
                    _certificateLocator.LoadCertificateWithPrivateKey());
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception; only the message is
                // replaced.
                throw new ContractException(ex, "The CPIX document could not be parsed. {0}".FormatWith(
                    "This can happen if the CPIX document was not well formed, the CPIX signature was not valid or the content key encryption was not done with the correct ALSAVEX certificate."));
            }

            // A parse can succeed and still return zero keys, and callers never get an empty list.
            Validator.Contract.ValidateLength(container.ContentKeys, "ContentKeys", min: 1,
                message: "No content keys could be extracted from the CPIX document. {0}".FormatWith(
                    "This can happen if the CPIX document was not well formed, the CPIX signature was not valid or the content key encryption was not done with the correct ALSAVEX certificate."));
            // One CpixElement for each key, in container order.
            return container.ContentKeys.Select(key => new CpixElement
            {
                KeyId = key.Id,
                ContentKey = key.Data
            }).ToList();
        }
    }
}
