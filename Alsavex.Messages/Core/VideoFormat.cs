/*
 * Lists the video codecs; H264 is the zero value, so an unset property reads as H264.
 */
namespace Alsavex.Messages.Core
{
    public enum VideoFormat
    {
        H264,
        H265
    }
}
