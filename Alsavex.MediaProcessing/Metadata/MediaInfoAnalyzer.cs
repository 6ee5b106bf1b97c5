/*
 * Builds a list of MediaStream descriptions for a media file by reading its stream metadata
 * through MediaInfo and matching each stream to an ffprobe stream index. Analyze opens the file
 * once and takes the general duration as the fallback for streams that have no duration of their
 * own. It runs ffprobe once, then adds video, audio, an optional .pac subtitle and text streams in
 * that order, checking for cancellation and sending a heartbeat after the video group and after
 * the audio group. Each index comes from GetStreamIndex, which weighs MediaInfo's StreamOrder
 * against the ffprobe streams of the same codec_type. _Analyze follows the same flow over
 * MediaInfo XML track elements, which it wraps in TrackItems and reads with the
 * MediaInfoExtensionMethods helpers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using MediaInfoDotNet.Models;
using Alsavex.Core.Events;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.Validation;
using Alsavex.Core.Processing;
using Alsavex.Messages;

namespace Alsavex.MediaProcessing.Metadata
{
    public class MediaInfoAnalyzer : IMediaInfoAnalyzer
    {
        /// <summary>
        /// May be null; every use goes through ?., so index warnings are then dropped.
        /// </summary>
        private readonly IWarningDispatcher _warningsDispatcher;

        public MediaInfoAnalyzer(IWarningDispatcher warningsDispatcher = null)
        {
            _warningsDispatcher = warningsDispatcher;
        }

        /// <summary>
        /// Requires an existing file; otherwise the validator fails before anything is opened. The
        /// result order is fixed as video, audio, the .pac subtitle, then MediaInfo text streams,
        /// so positions in the list depend on this order.
        /// </summary>
        public List<MediaStream> Analyze(FileInfo file, ProcessingToken token)
        {
            Validator.Argument.ValidateIsTrue(file.Exists, "File not found: " + file);
            // The MediaInfo handle is disposed when the using block ends, both on return and when
            // a cancellation exception is thrown.
            using (var mediaInfo = new SimpleMediaFile(file.FullName))
            {
                var generalInfoDuration = mediaInfo.General.Duration;

                // ffprobe runs once per call, and its stream list is filtered by codec_type for
                // each MediaInfo stream. If ffprobe fails, the list is empty and GetStreamIndex
                // falls back to MediaInfo's own order data.
                var ffprobeResult = FfprobeAnalyzer.Parse(file, token);
                List<MediaStream> result = new List<MediaStream>();
                foreach (VideoStream stream in mediaInfo.Video)
                {
                    var displayAspectRatio = stream.DisplayAspectRatio;
                    // Sampled_Width and Sampled_Height take precedence. A missing, unparseable or
                    // non-positive value (GetInt yields -1) falls back to the plain Width and
                    // Height.
                    var width = GetInt(stream.miGetString("Sampled_Width"), -1);
                    if (width <= 0)
                        width = stream.Width;
                    var height = GetInt(stream.miGetString("Sampled_Height"), -1);
                    if (height <= 0)
                        height = stream.Height;
                    // The sample aspect ratio is the display ratio divided by the storage ratio.
                    // Example: 720x576 with a display ratio of 16/9 gives a storage ratio of 1.25
                    // and a sample ratio of 1.778 / 1.25 ≈ 1.422.
                    var storageAspectRatio = (((double) width) / height);
                    var sampleAspectRatio = displayAspectRatio / storageAspectRatio;
                    // When blank, the language becomes "und" and the codec becomes "unknown". The
                    // duration goes through GetValue with the general duration as its default. Any
                    // ScanType other than exactly "Progressive", including a missing one, counts
                    // as interlaced.
                    result.Add(new MediaStream
                    {
                        Index = GetStreamIndex(stream, ffprobeResult.streams.Where(ffprobeStream => ffprobeStream.codec_type == "video").ToList()),
                        MediaType = MediaType.Video,
                        Language = GetValue(stream.Language, "und"),
                        Duration = TimeSpan.FromMilliseconds(GetValue(stream.Duration, generalInfoDuration)),
                        BitRate = GetBitRateInKbytes(stream),
                        CodecName = GetValue(stream.Format, "unknown"),
                        DisplayAspectRatio = displayAspectRatio,
                        SampleAspectRatio = sampleAspectRatio,
                        FrameRate = stream.FrameRate,
                        IsVideoInterlaced = GetValue(stream.miGetString("ScanType"), "unknown") != "Progressive",
                        Width = width,
                        Height = height
                    });
                }

                // Between stream groups the token throws if cancellation was requested; otherwise
                // a heartbeat is sent before the next group is read.
                token.ThrowIfCancellationRequested();
                token.SendHeartbeat();

                foreach (AudioStream stream in mediaInfo.Audio)
                {
                    // Audio streams get a frame rate of 0. Channel text that does not parse as an
                    // integer becomes 0 through GetInt.
                    result.Add(new MediaStream
                    {
                        Index = GetStreamIndex(stream, ffprobeResult.streams.Where(ffprobeStream => ffprobeStream.codec_type == "audio").ToList()),
                        MediaType = MediaType.Audio,
                        Language = GetValue(stream.Language, "und"),
                        Duration = TimeSpan.FromMilliseconds(GetValue(stream.Duration, generalInfoDuration)),
                        BitRate = GetBitRateInKbytes(stream),
                        CodecName = GetValue(stream.Format, "unknown"),
                        FrameRate = 0,
                        AudioChannelCount = GetInt(stream.Channels),
                        AudioSamplingRateHz = stream.SampleRate
                    });
                }

                token.ThrowIfCancellationRequested();
                token.SendHeartbeat();
                
                // The extension comparison is ordinal and case-sensitive. A .pac file gets one
                // added subtitle stream at index 0, placed before any MediaInfo text streams.
                if (file.Extension == ".pac")
                {
                    string language = "";
                    // Only the first match is used. Its groups are the whole match, the dash and
                    // the word, and the loop keeps the last group that contains neither '-' nor
                    // '.', which is the word. Example: "movie-eng.pac" matches "-eng.", so the
                    // language is "eng". With no match the language stays empty and GetValue turns
                    // it into "und".
                    var pattern = @"(-{1})(\w+)\.";
                    Regex regex = new Regex(pattern);
                    var matches = regex.Matches(file.Name);
                    if (matches.Count > 0)
                    {
                        foreach (var val in matches[0].Groups)
                            if (!val.ToString().Contains('-') && !val.ToString().Contains('.'))
                                language = val.ToString();
                    }                    
                    result.Add(new MediaStream
                    {
                        Index = 0,
                        MediaType = MediaType.Subtitle,
                        Language = GetValue(language, "und"),
                        CodecName = "Pac",
                        Duration = TimeSpan.FromMilliseconds(generalInfoDuration)
                    });
                }

                // Text streams are matched against ffprobe streams whose codec_type is "subtitle".
                // A null format becomes an empty codec name rather than "unknown".
                foreach (TextStream stream in mediaInfo.Text)
                {
                    result.Add(new MediaStream()
                    {
                        Index = GetStreamIndex(stream, ffprobeResult.streams.Where(ffprobeStream => ffprobeStream.codec_type == "subtitle").ToList()),
                        MediaType = MediaType.Subtitle,
                        Language = GetValue(stream.Language, "und"),
                        CodecName = stream.Format ?? string.Empty,
                        Duration = TimeSpan.FromMilliseconds(GetValue(stream.Duration, generalInfoDuration))
                    });
                }


                return result;
            }
        }


        /// <summary>
        /// Returns defaultValue for a null or whitespace string, or for an int that is zero or
        /// negative; otherwise it returns value. For any other T the result is default(T), not
        /// value; for a double, for example, that is 0.
        /// </summary>
        private static T GetValue<T>(T value, T defaultValue)
        {
            if (typeof (T) == typeof (string))
            {
                var v = value as string;
                return string.IsNullOrWhiteSpace(v) ? defaultValue : value;
            }
            if (typeof (T) == typeof (int))
            {
                var v = value as int?;
                return (v == null) || (v <= 0)
                           ? defaultValue
                           : value;
            }
            return default(T);
        }

        /// <summary>
        /// Null or non-integer text gives defaultValue; parsing uses the current culture.
        /// </summary>
        private static int GetInt(string value, int defaultValue = 0)
        {
            int result;
            if (!int.TryParse(value, out result))
                result = defaultValue;

            return result;
        }

        /// <summary>
        /// Produces the same result shape as Analyze, but reads tracks from MediaInfo XML elements
        /// and passes each track's position to the index fallback.
        /// </summary>
        public List<MediaStream> _Analyze(FileInfo file, ProcessingToken token)
        {
            Validator.Argument.ValidateIsTrue(file.Exists, "File not found: " + file);

            var parameters = string.Format("--Output=XML --Language=raw --Full \"{0}\"", file.FullName);

            var mediaInfo = XDocument.Parse("");

            // The general track supplies the fallback duration; without it the fallback is 0.
            var generalInfo = mediaInfo.XPathSelectElement("//track[@type=\"General\"]");
            var generalInfoDuration = generalInfo != null ? generalInfo.GetSubelementValue("Duration", 0) : 0;

            var allTracks = mediaInfo.XPathSelectElements("//track[@type!=\"General\"]").ToArray();

            var ffprobeResult = FfprobeAnalyzer.Parse(file, token);

            List<TrackItem> videoTracks = new List<TrackItem>();
            List<TrackItem> audioTracks = new List<TrackItem>();
            List<TrackItem> textTracks = new List<TrackItem>();

            // xmlIndex counts every non-General track, including types not collected here, so it
            // is a position across all kinds, not within one kind.
            int xmlIndex = 0;
            foreach (XElement track in allTracks)
            {
                switch (track.Attribute("type")?.Value)
                {
                    case "Video":
                        videoTracks.Add(new TrackItem(track, xmlIndex));
                        break;
                    case "Audio":
                        audioTracks.Add(new TrackItem(track, xmlIndex));
                        break;
                    case "Text":
                        textTracks.Add(new TrackItem(track, xmlIndex));
                        break;
                }
                xmlIndex++;
            }

            List<MediaStream> result = new List<MediaStream>();

            foreach (var t in videoTracks)
            {
                // A "W:H" string gives W/H (e.g. "16:9" → 1.778), parsed with
                // Constants.DefaultCulture; a part that is not a number makes double.Parse throw.
                // Any other shape falls back to the numeric DisplayAspectRatio element, or to 0.
                string displayAspectRatioString = t.Element.GetSubelementValue("DisplayAspectRatio_String", string.Empty);
                string[] words = displayAspectRatioString.Split(':');
                double displayAspectRatio;
                if (words.Length == 2)
                {
                   double ratioWidth = double.Parse(words[0], Constants.DefaultCulture);
                   double ratioHeight = double.Parse(words[1], Constants.DefaultCulture);
                   displayAspectRatio = ratioWidth / ratioHeight;
                }
                else
                {
                   displayAspectRatio = t.Element.GetSubelementValue("DisplayAspectRatio", 0d);
                }

                // Uses the same width and height preference as Analyze; missing plain values
                // become 0.
                var width = t.Element.GetSubelementValue("Sampled_Width", -1);
                if (width <= 0)
                    width = t.Element.GetSubelementValue("Width", 0);
                var height = t.Element.GetSubelementValue("Sampled_Height", -1);
                if (height <= 0)
                    height = t.Element.GetSubelementValue("Height", 0);
                var storageAspectRatio = (((double) width) / height);
                
                var sampleAspectRatio = displayAspectRatio / storageAspectRatio;
                result.Add(new MediaStream
                               {
                                   Index = GetStreamIndex(t.Element, t.XmlIndex, ffprobeResult.streams.Where(stream => stream.codec_type == "video").ToList()),
                                   MediaType = MediaType.Video,
                                   Language = t.Element.GetSubelementValue("Language", "und"),
                                   Duration = TimeSpan.FromMilliseconds(t.Element.GetSubelementValue("Duration", generalInfoDuration)),
                                   BitRate = GetBitRateInKbytes(t.Element),
                                   CodecName = t.Element.GetSubelementValue("Codec", "unknown"),
                                   DisplayAspectRatio = displayAspectRatio,
                                   SampleAspectRatio = sampleAspectRatio,
                                   FrameRate = t.Element.GetSubelementValue("FrameRate", 0d),
                                   IsVideoInterlaced = t.Element.GetSubelementValue("ScanType", "unknown") != "Progressive",
                                   Width = width,
                                   Height = height
                               });
            }
            
            token.ThrowIfCancellationRequested();
            token.SendHeartbeat();

            foreach (var t in audioTracks)
            {
                result.Add(new MediaStream
                               {
                                   Index = GetStreamIndex(t.Element, t.XmlIndex, ffprobeResult.streams.Where(stream => stream.codec_type == "audio").ToList()),
                                   MediaType = MediaType.Audio,
                                   Language = t.Element.GetSubelementValue("Language", "und"),
                                   Duration = TimeSpan.FromMilliseconds(t.Element.GetSubelementValue("Duration", generalInfoDuration)),
                                   BitRate = GetBitRateInKbytes(t.Element),
                                   CodecName = t.Element.GetSubelementValue("Codec", "unknown"),
                                   FrameRate = t.Element.GetSubelementValue("FrameRate", 0d),
                                   AudioChannelCount = t.Element.GetSubelementValue("Channel_s_", 0),
                                   AudioSamplingRateHz = t.Element.GetSubelementValue("SamplingRate", 0)
                               });
            }
            
            token.ThrowIfCancellationRequested();
            token.SendHeartbeat();

            // Unlike in Analyze, XML text tracks all get index 0 rather than a GetStreamIndex
            // lookup.
            foreach (var t in textTracks)
            {
                result.Add(new MediaStream()
                               {
                                   Index = 0,
                                   MediaType = MediaType.Subtitle,
                                   Language = t.Element.GetSubelementValue("Language", "und"),
                                   CodecName = t.Element.GetSubelementValue("Format", string.Empty),
                                   Duration = TimeSpan.FromMilliseconds(t.Element.GetSubelementValue("Duration", generalInfoDuration))
                               });
            }

            return result;
        }

        /// <summary>
        /// Reads BitRate, or BitRate_Nominal when BitRate is blank. Text that is not a plain
        /// integer leaves TryParse's output at 0. Integer division truncates, so 128000 gives 128
        /// and 999 gives 0.
        /// </summary>
        private static int GetBitRateInKbytes(Media track)
        {
            var bitrate = track.miGetString("BitRate");
            if (string.IsNullOrWhiteSpace(bitrate))
                bitrate = track.miGetString("BitRate_Nominal");

            int.TryParse(bitrate, out var value);
            return value/1000;
        }

        /// <summary>
        /// An absent or unparseable BitRate reads as 0, which triggers the BitRate_Nominal
        /// fallback; the result is truncated to thousands in the same way.
        /// </summary>
        private static int GetBitRateInKbytes(XElement track)
        {
            var bitrate = track.GetSubelementValue("BitRate", 0);
            if (bitrate == 0)
                bitrate = track.GetSubelementValue("BitRate_Nominal", 0);
            return bitrate/1000;
        }

        /// <summary>
        /// Chooses the index in this order: the only ffprobe stream of this type when there is
        /// exactly one; the ffprobe stream at the clamped position when StreamOrder is unknown;
        /// otherwise StreamOrder itself. When both are unknown it uses the XML position, which also
        /// covers an empty ffprobe list.
        /// </summary>
        private int GetStreamIndex(XElement track, int xmlIndex, IReadOnlyList<Stream> streamsOfSameType)
        {
            var mostLikelyIndex = -1;
            var mostLikelyIndexElement = track.Element("StreamOrder");
            if (mostLikelyIndexElement != null)
            {
                // track[@type!="General"]/StreamOrder contains multiplexing info
                // valid values are e.g. 0 or 0-1 (where the string after the "-" represents a unique ID of that stream - all runtime dependant)
                var streamOrder = track.GetSubelementValue("StreamOrder", "");
                // Takes the part after the last dash, or the whole text: "0-1" gives 1 and "3"
                // gives 3. int.Parse throws on text that is not an integer, such as an empty
                // element.
                var streamOrderArray = streamOrder.Split('-');
                var mostLikelyIndexString = streamOrderArray.Length > 1 ? streamOrderArray.Last() : streamOrderArray.First();
                mostLikelyIndex = int.Parse(mostLikelyIndexString, NumberStyles.Integer);
            }

            if (streamsOfSameType.Count == 1)
            {
                // if we just have one stream in our original input, we use that one (assuming correctness), because the most likely index might be wrong, unfortunately
                var streamIndex = streamsOfSameType.First().index;
                // The warning only reports the disagreement; the ffprobe index is still returned,
                // including when StreamOrder is missing and the value is -1.
                if (mostLikelyIndex != streamIndex)
                    _warningsDispatcher?.Send(nameof(GetStreamIndex), $"The \"Most likely index\" ({mostLikelyIndex}) differs from actual " +
                                             $"index found in streams of same type ({streamIndex}) first index!");

                return streamIndex;
            }

            // Clamping keeps the lookup in range: an xmlIndex of 4 with 2 streams selects
            // streamsOfSameType[1].
            if (mostLikelyIndex < 0 && streamsOfSameType.Count > 0)
            {
                // if we can not determine the index (unknown), we use the one from the query result (based on the 'type') and hope for the best
                var index = Math.Min(xmlIndex, (streamsOfSameType.Count - 1));

                // if more than stream of the type is present, we use the "empirical" index (based on order of appearance)
                return streamsOfSameType[index].index;
            }

            // if we just know the most likely index and can not really back it up, we will use that one
            return mostLikelyIndex >= 0 ? mostLikelyIndex : xmlIndex;
        }

        /// <summary>
        /// Same order of preference as the XML overload. StreamOrder text that is missing or cannot
        /// be parsed becomes -1, so the clamped-position branch picks the stream by its position.
        /// </summary>
        private int GetStreamIndex(Media track, IReadOnlyList<Stream> streamsOfSameType)
        {
            // The position among the streams of the same type; missing or unparseable becomes 0.
            var xmlIndex = GetInt(track.miGetString("StreamKindID"));
            // Example: a StreamOrder of "0-2" gives "2", which gives 2.
            var streamOrder = track.miGetString("StreamOrder");
            var streamOrderArray = streamOrder.Split('-');
            var mostLikelyIndexString = streamOrderArray.Length > 1 ? streamOrderArray.Last() : streamOrderArray.First();
            var mostLikelyIndex = GetInt(mostLikelyIndexString, -1);

            if (streamsOfSameType.Count == 1)
            {
                // if we just have one stream in our original input, we use that one (assuming correctness), because the most likely index might be wrong, unfortunately
                var streamIndex = streamsOfSameType.First().index;
                // As in the XML overload, the single ffprobe stream of this type is returned even
                // when StreamOrder disagrees with it.
                if (mostLikelyIndex != streamIndex)
                    _warningsDispatcher?.Send(nameof(GetStreamIndex), $"The \"Most likely index\" ({mostLikelyIndex}) differs from actual " +
                                             $"index found in streams of same type ({streamIndex}) first index!");

                return streamIndex;
            }

            // With no ffprobe streams of this type, control falls through to the final return,
            // which yields StreamOrder if known and otherwise the StreamKindID position.
            if (mostLikelyIndex < 0 && streamsOfSameType.Count > 0)
            {
                // if we can not determine the index (unknown), we use the one from the query result (based on the 'type') and hope for the best
                var index = Math.Min(xmlIndex, (streamsOfSameType.Count - 1));

                // if more than stream of the type is present, we use the "empirical" index (based on order of appearance)
                return streamsOfSameType[index].index;
            }

            // if we just know the most likely index and can not really back it up, we will use that one
            return mostLikelyIndex >= 0 ? mostLikelyIndex : xmlIndex;
        }
    }

    /// <summary>
    /// Pairs a MediaInfo XML track with its position among all non-General tracks, as collected by
    /// _Analyze.
    /// </summary>
    class TrackItem
    {
        internal TrackItem(XElement element, int xmlIndex)
        {
            Element = element;
            XmlIndex = xmlIndex;
        }

        internal XElement Element { get; }

        internal int XmlIndex { get; }
    }
}
