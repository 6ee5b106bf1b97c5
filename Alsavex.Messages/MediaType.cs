/*
 * Kind of media a mapped stream holds; Video is the zero default.
 */
namespace Alsavex.Messages
{
    public enum MediaType
    {
        Video,
        Audio,
        Subtitle
    }
}
