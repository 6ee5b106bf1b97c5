using Alsavex.Messages.Validation;

namespace Alsavex.Messages.Core
{
    /// <summary>
    /// Settings accepted on job submission, adding the optional legacy content key.
    /// </summary>
    public class ContentProcessingSettings : BasicContentProcessingSettings
    {
        public ContentProcessingSettings()
        { }
        public ContentProcessingSettings(BasicContentProcessingSettings settings) : base(settings)
        { }

        /// <summary>
        /// Use a "legacy" content key. In case the key Id is specified this is the optional base64 encoded content encryption key or when no key is given the
        /// encoding service will use a random content encryption key.
        /// </summary>
        [InternalMessageProperty, ValidateContentKey]
        public string Base64ContentKey { get; set; }
    }
}
