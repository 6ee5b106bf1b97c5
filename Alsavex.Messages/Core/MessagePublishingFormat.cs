namespace Alsavex.Messages.Core
{
    /// <summary>
    /// The message formats which are available for publishing outside
    /// the internal usage.
    /// </summary>
    public enum MessagePublishingFormat
    {
        /// <summary>
        /// Json is zero, so it is the default.
        /// </summary>
        Json,
        Text
    }
}
