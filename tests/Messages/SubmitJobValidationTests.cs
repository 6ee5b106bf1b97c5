/*
 * Checks the data-annotation rules on SubmitJob. Job builds a request that passes every rule and
 * lets a test change one part of it. Validate runs every attribute on the object, and the tests
 * look at what comes back: an empty list for a valid job, and composite results that keep the
 * inner failures of nested settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Alsavex.Messages;
using Alsavex.Messages.Commands;
using Alsavex.Messages.Core;
using Alsavex.Messages.Validation;
using Xunit;

namespace Alsavex.Tests.Messages
{
    public class SubmitJobValidationTests
    {
        /// <summary>
        /// Each call builds a new job with a new Guid, so a change made by one test cannot leak
        /// into another.
        /// </summary>
        private static SubmitJob Job(Action<SubmitJob> change = null)
        {
            var job = new SubmitJob
            {
                JobId = Guid.NewGuid(),
                TenantId = "tenant",
                ContentAcquisition = new ContentLocationSettings { Provider = StorageProvider.Ftps, UriPath = "ftps://127.0.0.1/in" },
                ContentProcessing = new ContentProcessingSettings { OutputFormat = OutputFormat.Dash },
                ContentPublishing = new ContentLocationSettings { Provider = StorageProvider.AzureBlob, UriPath = "out" }
            };
            change?.Invoke(job);
            return job;
        }

        private static List<ValidationResult> Validate(object value)
        {
            var results = new List<ValidationResult>();
            // Passing true runs every validation attribute, not only Required, which the enum, key
            // and count rules below depend on.
            Validator.TryValidateObject(value, new ValidationContext(value), results, true);
            return results;
        }

        [Fact]
        public void ACompleteJobIsValid()
        {
            Assert.Empty(Validate(Job()));
            Assert.Empty(Validate(Job(j => j.ContentProcessing.Base64ContentKey = Convert.ToBase64String(new byte[16]))));
        }

        [Fact]
        public void NestedSettingsAreValidatedAndTheirFailuresKept()
        {
            // A failure inside nested settings appears as one composite result for the parent,
            // named by its display name, with the inner failure kept in Results.
            var result = Assert.IsType<CompositeValidationResult>(Validate(Job(j => j.ContentAcquisition.UriPath = null)).Single());

            Assert.Equal("Validation for 'Acquisition Settings' failed", result.ErrorMessage);
            Assert.Equal("UriPath", result.Results.Single().MemberNames.Single());
            // A null nested object fails directly on its own property, not as a composite result.
            Assert.Equal("ContentPublishing", Validate(Job(j => j.ContentPublishing = null)).Single().MemberNames.Single());
        }

        [Fact]
        public void AnUndefinedEnumValueIsRejected()
        {
            // The cast puts a value into the property that StorageProvider does not define.
            var result = Assert.IsType<CompositeValidationResult>(Validate(Job(j => j.ContentPublishing.Provider = (StorageProvider)7)).Single());

            Assert.Contains("7 is not a valid value for type StorageProvider", result.Results.Single().ErrorMessage);
        }

        [Theory]
        [InlineData("AAAAAAAAAAAAAAAAAAAAAA==", true)]
        [InlineData("AAAAAAAAAAAAAAAAAAAA", false)]
        [InlineData("not base64!", false)]
        public void AContentKeyMustBeSixteenBytesOfBase64(string key, bool valid)
        {
            // A key counts as valid when validation returns no results: the padded 24-character
            // string passes, while the 20-character string and the text that is not base64 fail.
            Assert.Equal(valid, !Validate(Job(j => j.ContentProcessing.Base64ContentKey = key)).Any());
        }

        [Fact]
        public void ListItemCountBoundsAreInclusive()
        {
            var attribute = new ListItemCount(1, 2, "1 or 2 items");

            // A null list fails, so the attribute also acts as a required check.
            Assert.False(attribute.IsValid(null));
            Assert.True(attribute.IsValid(new List<int> { 1 }));
            Assert.True(attribute.IsValid(new List<int> { 1, 2 }));
            // Both bounds are inclusive: counts of 1 and 2 pass, and 3 fails.
            Assert.False(attribute.IsValid(new List<int> { 1, 2, 3 }));
        }
    }
}
