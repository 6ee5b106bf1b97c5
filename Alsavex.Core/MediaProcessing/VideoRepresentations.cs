/*
 * Builds the default rendition ladder of five heights at 16:9, with bitrates picked by the video
 * format. It also fits a ladder to a source stream. Filter drops every rung taller than the
 * source, or makes one rung at the source's own height when none fits. It then recomputes each
 * width from the target aspect ratio, else from the source's display aspect. GetRepresentations
 * feeds Filter with a tenant's own list, or with the H264 ladder when none is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alsavex.Messages.Core;

namespace Alsavex.Core.MediaProcessing
{
    /// <summary>
    /// The default rendition ladder, and the renditions that fit a source: none taller than the
    /// source, each as wide as its height at the target (or source) aspect ratio.
    /// </summary>
    public class VideoRepresentations : IVideoRepresentations
    {
        /// <summary>
        /// The height and bitrate arrays are matched by index: 1080 pairs with 6000 kbps for H264
        /// and 3600 kbps for H265.
        /// </summary>
        private static readonly int[] Heights = { 1080, 720, 540, 360, 270 };
        private static readonly int[] H264Bitrates = { 6000, 3000, 1500, 800, 400 };
        private static readonly int[] H265Bitrates = { 3600, 1800, 900, 480, 240 };
        private const double DefaultAspectRatio = 16.0 / 9.0;

        public IEnumerable<VideoRepresentation> Get(VideoFormat format)
        {
            var bitrates = format == VideoFormat.H265 ? H265Bitrates : H264Bitrates;
            // As for renditions a tenant gives: the time factor is the bitrate relative to the
            // lowest one.
            decimal minBitrate = bitrates.Min();
            // Widths at 16:9 come out as 1920, 1280, 960, 640 and 480. TimeFactor for H264 runs
            // from 6000/400 = 15 down to 1.
            return Heights.Select((height, i) => new VideoRepresentation
            {
                Height = height,
                Width = EvenWidth(height, DefaultAspectRatio),
                BitrateInKbps = bitrates[i],
                TimeFactor = bitrates[i] / minBitrate
            }).ToList();
        }

        public IEnumerable<VideoRepresentation> Get(VideoFormat format, VideoStreamInfo streamInfo, double? targetAspectRatio = null)
        {
            return Filter(Get(format), streamInfo, targetAspectRatio);
        }

        public IEnumerable<VideoRepresentation> Filter(IEnumerable<VideoRepresentation> desiredRepresentations, VideoStreamInfo streamInfo, double? targetAspectRatio = null)
        {
            var desired = desiredRepresentations.ToList();
            var aspectRatio = targetAspectRatio ?? SourceAspectRatio(streamInfo);

            // A rung exactly as tall as the source is kept.
            var fitting = desired.Where(representation => representation.Height <= streamInfo.Height).ToList();
            if (fitting.Count == 0 && desired.Count > 0)
            {
                // A source smaller than every rendition gets the smallest one at its own height.
                var smallest = desired.OrderBy(representation => representation.Height).First();
                // The source height is rounded down to even, so 241 becomes 240; the width is set
                // by the Select below. For example, a 200-high source against the H264 ladder gets
                // one 200-high rung at 400 kbps.
                fitting.Add(new VideoRepresentation { Height = streamInfo.Height / 2 * 2, BitrateInKbps = smallest.BitrateInKbps, TimeFactor = smallest.TimeFactor });
            }

            return fitting.Select(representation => new VideoRepresentation
            {
                Height = representation.Height,
                Width = EvenWidth(representation.Height, aspectRatio),
                BitrateInKbps = representation.BitrateInKbps,
                TimeFactor = representation.TimeFactor
            }).ToList();
        }

        public IEnumerable<VideoRepresentation> GetRepresentations(VideoStreamInfo streamInfo, double? desiredAspectRatio, List<VideoRepresentation> desiredVideoRepresentation = null)
        {
            return Filter(desiredVideoRepresentation ?? Get(VideoFormat.H264), streamInfo, desiredAspectRatio);
        }

        private static double SourceAspectRatio(VideoStreamInfo streamInfo)
        {
            if (streamInfo.Width <= 0 || streamInfo.Height <= 0)
                return DefaultAspectRatio;
            var sampleAspectRatio = streamInfo.SampleAspectRatio > 0 ? streamInfo.SampleAspectRatio : 1;
            // Display aspect is the width times the sample aspect over the height: 1440x1080 with
            // a sample aspect of 4/3 gives 16:9. A missing or non-positive sample aspect counts as
            // square pixels.
            return streamInfo.Width * sampleAspectRatio / streamInfo.Height;
        }

        private static int EvenWidth(int height, double aspectRatio)
        {
            // Width is rounded to the nearest even number: 270 at 2.35 gives 634.5, halved to
            // 317.25, rounded to 317, doubled to 634.
            return (int) Math.Round(height * aspectRatio / 2) * 2;
        }
    }
}
