/*
 * One output rendition, given by its bitrate in kbps and its frame size; TimeFactor is marked
 * internal.
 */
namespace Alsavex.Messages.Core
{
    public sealed class VideoRepresentation
    {
        public int BitrateInKbps { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }

        [InternalMessageProperty]
        public decimal TimeFactor { get; set; }
    }
}
