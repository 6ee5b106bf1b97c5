/*
 * Checks how FileMapper picks streams. It first calls FindBestStreams on hand-built Mapping lists,
 * then calls Map and ContentPreProcessor.MapFiles on real files. Analyzer serves the streams each
 * file should hold, keyed by file name. Files writes those files into a new temporary folder, so
 * the mapper gets FileInfo objects that exist. Expected picks are compared by reference, so each
 * test keeps the instances it expects back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alsavex.AcquisitionWorkerRole;
using Alsavex.Core.Logging;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.Processing;
using Alsavex.Core.Validation;
using Alsavex.Messages;
using Alsavex.Messages.Core;
using Xunit;

namespace Alsavex.Tests.Acquisition
{
    /// <summary>The rules by which FileMapper chooses one video, one audio and one subtitle per language.</summary>
    public class FileMapperTests
    {
        /// <summary>
        /// All mappings share file name "f" and index 0, so only Assert.Same tells them apart. The
        /// duration goes into RawInfo and VideoStreamInfo alike, so a chosen video's
        /// VideoStreamInfo.Duration is the length set here.
        /// </summary>
        private static Mapping Stream(MediaType type, double minutes, long bitRate = 0, bool regex = false, string language = "und", string codec = null)
        {
            var info = new MediaStream {MediaType = type, Duration = TimeSpan.FromMinutes(minutes), BitRate = bitRate, CodecName = codec};
            return new Mapping("f", type, 0)
            {
                RawInfo = info, SelectedViaRegex = regex, Language = language, CodecName = codec,
                VideoStreamInfo = new VideoStreamInfo {Duration = info.Duration}
            };
        }

        [Fact]
        public void VideoIsTheOnlyRegexMatchElseTheLongestElseTheHighestBitRateWithinAMinute()
        {
            // 60 minutes at bit rate 1 beats 58.9 minutes at bit rate 9, because being 1.1 minutes
            // shorter is outside the one-minute band, so length wins.
            var longest = Stream(MediaType.Video, 60, 1);
            Assert.Same(longest, FileMapper.FindBestStreams(new List<Mapping> {Stream(MediaType.Video, 58.9, 9), longest}).VideoMapping);

            // 59.5 minutes is within a minute of 60, so bit rate 9 beats bit rate 1; the 40-minute
            // stream is too short for its bit rate of 99 to count.
            var richer = Stream(MediaType.Video, 59.5, 9);
            Assert.Same(richer, FileMapper.FindBestStreams(new List<Mapping> {longest, richer, Stream(MediaType.Video, 40, 99)}).VideoMapping);

            // A regex match wins at 10 minutes against both longer streams.
            var matched = Stream(MediaType.Video, 10, regex: true);
            Assert.Same(matched, FileMapper.FindBestStreams(new List<Mapping> {longest, richer, matched}).VideoMapping);
        }

        [Fact]
        public void AudioAndSubtitlesAreChosenPerLanguageAndUndefinedIsDroppedBesideAnother()
        {
            var video = Stream(MediaType.Video, 30);
            var english = Stream(MediaType.Audio, 30, language: "en");
            var vtt = Stream(MediaType.Subtitle, 0, language: "en", codec: "WebVTT");
            // Among the English audio streams, 30 minutes beats 20 minutes despite the bit rate of
            // 99. Undefined audio and subtitle streams are dropped beside English ones, and WebVTT
            // is taken over SubRip and TTML.
            var result = FileMapper.FindBestStreams(new List<Mapping>
            {
                video, Stream(MediaType.Audio, 20, 99, language: "en"), english, Stream(MediaType.Audio, 30, language: "und"),
                Stream(MediaType.Subtitle, 0, language: "en", codec: "subrip"), vtt, Stream(MediaType.Subtitle, 0, language: "en", codec: "ttml"),
                Stream(MediaType.Subtitle, 0, language: "und", codec: "srt")
            });

            Assert.Same(english, result.AudioMappings.Single());
            Assert.Same(vtt, result.SubtitleMappings.Single());
            // The subtitle's target is the chosen video's 30 minutes.
            Assert.Equal(video.VideoStreamInfo.Duration, vtt.SubtitleTargetDuration);

            // On its own, an undefined audio stream is kept, and without video FindBestStreams
            // returns a null VideoMapping rather than failing.
            var undefinedOnly = FileMapper.FindBestStreams(new List<Mapping> {Stream(MediaType.Audio, 5)});
            Assert.Equal("und", undefinedOnly.AudioMappings.Single().Language);
            Assert.Null(undefinedOnly.VideoMapping);
        }

        /// <summary>
        /// A file missing from Streams makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        private sealed class Analyzer : IMediaInfoAnalyzer
        {
            public List<MediaStream> Analyze(FileInfo file, ProcessingToken token) => Streams[file.Name];

            internal readonly Dictionary<string, List<MediaStream>> Streams = new Dictionary<string, List<MediaStream>>();
        }

        private static List<FileInfo> Files(Analyzer analyzer)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "map-" + Guid.NewGuid().ToString("N")));
            return analyzer.Streams.Keys.Select(name =>
            {
                var file = new FileInfo(Path.Combine(folder.FullName, name));
                File.WriteAllText(file.FullName, name);
                return file;
            }).ToList();
        }

        [Fact]
        public void FileNamesGiveLanguagesOnlyToFilesThatHoldTheMedia()
        {
            var analyzer = new Analyzer();
            // Only Movie.mp4 holds video, so SelectedViaRegex being true below shows that "^movie"
            // matched a name starting with a capital M.
            analyzer.Streams["Movie.mp4"] = new List<MediaStream>
            {
                new MediaStream {MediaType = MediaType.Video, Index = 0, Duration = TimeSpan.FromMinutes(3)},
                new MediaStream {MediaType = MediaType.Audio, Index = 1, Language = "eng"}
            };
            analyzer.Streams["movie_GER.wav"] = new List<MediaStream> {new MediaStream {MediaType = MediaType.Audio, Index = 0, Language = "en"}};
            analyzer.Streams["director.aac"] = new List<MediaStream> {new MediaStream {MediaType = MediaType.Audio, Index = 0}};
            analyzer.Streams["notes_it.wav"] = new List<MediaStream> {new MediaStream {MediaType = MediaType.Subtitle, Index = 0, CodecName = "PAC"}};
            analyzer.Streams["movie_fr.srt"] = new List<MediaStream> {new MediaStream {MediaType = MediaType.Subtitle, Index = 0, CodecName = "SubRip"}};
            var settings = new ContentPreProcessingSettings
            {
                VideoStreamExpression = "^movie", AudioFileLanguageExpression = @"_(\w+)\.wav$", SubtitleFileLanguageExpression = @"_(\w+)\.srt$",
                AudioStreams = new List<MediaMapping> {new MediaMapping("fr", "^director")}
            };

            var result = FileMapper.Map(settings, Files(analyzer), analyzer, ProcessingToken.None);

            Assert.True(result.VideoMapping.SelectedViaRegex);
            // Movie.mp4's "eng" stream gives "en", and movie_GER.wav's name gives "de" over its
            // "en" tag. Untagged director.aac gets "fr" from the AudioStreams rule. notes_it.wav
            // fits the audio name expression but holds no audio, so no "it" appears.
            Assert.Equal(new[] {"de", "en", "fr"}, result.AudioMappings.Select(m => m.Language).OrderBy(l => l));
            var subtitle = result.SubtitleMappings.Single();
            // movie_fr.srt's name gives "fr", and the subtitle takes the 3-minute video's duration
            // as its target.
            Assert.Equal(("fr", MappingAction.Transform, TimeSpan.FromMinutes(3)), (subtitle.Language, subtitle.Action, subtitle.SubtitleTargetDuration));
            // notes_it.wav appears in PreMappings, but none of its subtitle streams is used.
            Assert.Equal(0, result.PreMappings.FileMappings.Single(f => f.FileName == "notes_it.wav").UsedSubtitleStreams);
        }

        [Fact]
        public void AJobWithoutVideoIsRejectedNamingWhatEachFileHeld()
        {
            var analyzer = new Analyzer();
            analyzer.Streams["a.wav"] = new List<MediaStream> {new MediaStream {MediaType = MediaType.Audio}};
            analyzer.Streams["b.srt"] = new List<MediaStream> {new MediaStream {MediaType = MediaType.Subtitle, CodecName = "srt"}};
            var preProcessor = new ContentPreProcessor(null, null, new NoRetryLog());

            // With default settings and no video in either file, MapFiles throws a
            // ContractException whose public text lists every file with its stream counts.
            var error = Assert.Throws<ContractException>(() => preProcessor.MapFiles(new ContentPreProcessingSettings(), Files(analyzer), analyzer, ProcessingToken.None));

            Assert.Contains("'a.wav' and found no video stream, 1 audio stream(s) and 0 subtitle stream(s)", error.PublicMessage);
            Assert.Contains("'b.srt' and found no video stream, 0 audio stream(s) and 1 subtitle stream(s)", error.PublicMessage);
        }

        /// <summary>
        /// ContentPreProcessor's constructor takes an IRetryLogger; this one returns no function
        /// log.
        /// </summary>
        private sealed class NoRetryLog : IRetryLogger
        {
            public IRetriedFunctionLog GetLogger() => null;
        }
    }
}
