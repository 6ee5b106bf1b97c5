/*
 * Computes a centered crop rectangle for a video stream. Each dimension shrinks to the desired
 * representation's size when that size is smaller. The leftover pixels are split evenly to place
 * the crop window.
 */
using Alsavex.Core.Validation;

namespace Alsavex.Core.MediaProcessing
{
    using Messages.Core;

    public static class Cropper
    {
        public static CropResult CalculateCropping(VideoStreamInfo streamInfo, double? targetAspectRatio = null,
                                                   VideoRepresentation desiredVideoRepresentation = null)
        {
            // Both dimensions must be at least 1 before any crop is derived.
            Validator.Argument.ValidateRange(streamInfo.Width, "Width", min: 1);
            Validator.Argument.ValidateRange(streamInfo.Height, "Height", min: 1);

            var width = streamInfo.Width;
            var height = streamInfo.Height;

            // https://community.bitmovin.com/t/how-to-correctly-crop-a-video/421
            var cropWidth = streamInfo.Width >= desiredVideoRepresentation?.Width
                                ? desiredVideoRepresentation.Width
                                : streamInfo.Width;
            // When no representation is given, the lifted comparison with null is false, so the
            // stream's own size is kept. The same happens when the desired size is larger.
            var cropHeight = streamInfo.Height >= desiredVideoRepresentation?.Height
                                 ? desiredVideoRepresentation.Height
                                 : streamInfo.Height;

            // Integer division centers the window: cropping 1920x1080 to 1280x720 gives offsets
            // 320 and 180, and an odd leftover rounds down.
            return new CropResult
                       {
                           Width = cropWidth,
                           Height = cropHeight,

                           // store the x and y offset
                           XOffset = (width - cropWidth) / 2,
                           YOffset = (height - cropHeight) / 2
                       };
        }
    }
}
