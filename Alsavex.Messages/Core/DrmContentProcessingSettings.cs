namespace Alsavex.Messages.Core
{
    /// <summary>
    /// Settings variant that replaces the raw key with a DRM flag.
    /// </summary>
    public class DrmContentProcessingSettings : BasicContentProcessingSettings
    {
        public DrmContentProcessingSettings()
        { }

        public DrmContentProcessingSettings(BasicContentProcessingSettings settings) : base(settings)
        {
            // Only the legacy type carries a key; from any other source UseDrmProtection stays
            // false.
            var settingsWithLegacyBase64Key = settings as ContentProcessingSettings;
            if (settingsWithLegacyBase64Key != null)
            {
                // Any non-null key, even an empty one, turns DRM protection on.
                UseDrmProtection = settingsWithLegacyBase64Key.Base64ContentKey != null;
            }
        }

        /// <summary>
        /// Let the publisher know if he should prepare the content with DRM protection.
        /// </summary>
        public bool UseDrmProtection { get; set; }
    }
}
