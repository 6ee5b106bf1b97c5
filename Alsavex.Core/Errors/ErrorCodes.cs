/*
 * Numeric error codes grouped by thousands: 1000s for acquisition and prevalidation, 2000s for
 * encoding and screenshots, 3000s for packaging and publishing, and 5000s for internal and
 * contract failures. Every member has an explicit value, so reordering members changes no code.
 */
namespace Alsavex.Core.Errors
{
    public enum ErrorCodes
    {
        AcquisitionError = 1000,
        NoVideoMappingFoundError = 1001,
        NoAudioMappingFoundError = 1002,
        PrevalidationError = 1003,
        NotUniqueAudioLanguagesError = 1004,
        NotUniqueSubtitleLanguagesError = 1005,
        EncodingError = 2000,
        NoAudioStreamAfterEncoding = 2001,
        NoVideoStreamAfterEncoding = 2002,
        ScreenshotsExtractionError = 2003,
        ScreenshotsPublishingError = 2004,
        UnableToProduceVideoRepresentationError = 2005,
        NoSubtitleStreamAfterEncoding = 2006,
        PackkagingAndPublishingError = 3000,
        NoVideoStreamInManifest = 3001,
        NotMatchingAudioStreams = 3002,
        NotMatchingVideoFiles = 3003,
        InternalError = 5000,
        ContractOperationFailed = 5001
    }
}
