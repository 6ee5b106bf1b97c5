/*
 * Chooses which streams of a set of media files become the video, audio and subtitle outputs. Map
 * first asks the analyzer for the streams of every file. It turns each video, audio and accepted
 * subtitle stream into a candidate Mapping and keeps a per-file count for diagnostics. Languages
 * come from stream metadata unless the file name matches a configured expression, in which case
 * the file-name language wins. FindBestStreams then picks one video overall and one audio and one
 * subtitle per language, preferring regex-selected candidates, then duration and bit rate, or
 * codec rank for subtitles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Alsavex.Core.Extensions;
using Alsavex.Core.Culture;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.Processing;
using Alsavex.Messages;
using Alsavex.Messages.Core;

namespace Alsavex.AcquisitionWorkerRole
{
    internal static class FileMapper
    {
        public static MappingResult Map(ContentPreProcessingSettings contentPreProcessing, List<FileInfo> sourceFiles, IMediaInfoAnalyzer mediaInfoAnalyzer, ProcessingToken token)
        {
            var preMapping = GetAllStreams(contentPreProcessing, sourceFiles, mediaInfoAnalyzer, token);

            var mappings = FindBestStreams(preMapping.StreamMappings);

            // The PreMapping is attached so MapFiles can report per-file findings when validation
            // fails.
            mappings.PreMappings = preMapping;

            return mappings;
        }

        private static PreMapping GetAllStreams(ContentPreProcessingSettings settings, IEnumerable<FileInfo> sourceFiles, IMediaInfoAnalyzer mediaInfoAnalyzer, ProcessingToken token)
        {
            var preMapping = new PreMapping();

            foreach (FileInfo file in sourceFiles)
            {
                var fileMapping = new FileMapping(file.Name)
                {
                    FileSizeInBytes = file.Length
                };
                preMapping.FileMappings.Add(fileMapping);

                // Each file is analyzed once; its stream list feeds both the file-level regex
                // checks and the per-stream loop.
                List<MediaStream> mpegStreamInfos = mediaInfoAnalyzer.Analyze(file, token);

                System.Diagnostics.Trace.TraceInformation($"Get mapping for file {file} - found {mpegStreamInfos.Count} streams.");
                System.Diagnostics.Trace.TraceInformation($"Media info parsing result: {mpegStreamInfos.ToFullString()}");

                // File-name matches are computed once per file and applied to all of its streams,
                // so every audio stream of a matching file gets the same language.
                MatchingResult videoFileMatch = MatchVideoFileWithRegex(settings.VideoStreamExpression, file, mpegStreamInfos);
                MatchingResult audioFileMatch = MatchAudioFileWithRegex(settings.AudioStreams, settings.AudioFileLanguageExpression, file, mpegStreamInfos);
                MatchingResult subtitleFileMatch = MatchSubtitleFileWithRegex(settings.SubtitleStreams, settings.SubtitleFileLanguageExpression, file);

                foreach (MediaStream info in mpegStreamInfos)
                {
                    // The stream's metadata language is normalized; an unknown or missing one
                    // becomes the undefined language.
                    string language = IetfLanguageMapper.MapLanguage(info.Language) ?? IetfLanguageMapper.UndefinedLanguage;

                    // Streams of any other media type are skipped and counted nowhere.
                    switch (info.MediaType)
                    {
                        case MediaType.Video:
                            HandleVideoMapping(info, videoFileMatch, preMapping.StreamMappings, file);
                            fileMapping.UsedVideoStream = true;
                            break;
                        case MediaType.Audio:
                            HandleAudioMapping(info, audioFileMatch, language, preMapping.StreamMappings, file);
                            // Every audio stream is counted, while subtitles count only when their
                            // codec is accepted.
                            fileMapping.UsedAudioStreams += 1;
                            break;
                        case MediaType.Subtitle:
                            bool added = HandleSubtitleMapping(info, subtitleFileMatch, language, preMapping.StreamMappings, file, mpegStreamInfos);
                            if (added)
                                fileMapping.UsedSubtitleStreams += 1;
                            break;
                    }
                }
            }

            return preMapping;
        }

        /// <summary>
        /// Video candidates always get the undefined language and carry the measured duration,
        /// which FindBestSubtitleMappingPerLanguage later copies onto the chosen subtitles.
        /// </summary>
        private static void HandleVideoMapping(MediaStream info, MatchingResult videoFileMatch, List<Mapping> mappings, FileInfo file)
        {
            mappings.Add(new Mapping(file.FullName, MediaType.Video, info.Index)
            {
                SelectedViaRegex = videoFileMatch.IsMatch,
                Action = MappingAction.Extract,
                CodecName = info.CodecName,
                Language = IetfLanguageMapper.UndefinedLanguage,
                RawInfo = info,
                VideoStreamInfo = new VideoStreamInfo
                {
                    StreamIndex = info.Index,
                    Framerate = info.FrameRate,
                    Width = info.Width,
                    Height = info.Height,
                    SampleAspectRatio = info.SampleAspectRatio,
                    IsInterlaced = info.IsVideoInterlaced,
                    Duration = info.Duration
                }
            });
        }

        private static void HandleAudioMapping(MediaStream info, MatchingResult audioFileMatch, string language, List<Mapping> mappings, FileInfo file)
        {
            string handledLanguage = audioFileMatch.IsMatch ? audioFileMatch.Language : language;

            mappings.Add(new Mapping(file.FullName, MediaType.Audio, info.Index)
            {
                SelectedViaRegex = audioFileMatch.IsMatch,
                Action = MappingAction.Extract,
                CodecName = info.CodecName,
                Language = handledLanguage,
                RawInfo = info,
                AudioStreamInfo = new AudioStreamInfo
                {
                    ChannelCount = info.AudioChannelCount,
                    SamplingRate = info.AudioSamplingRateHz,
                    Language = handledLanguage,
                    Duration = info.Duration
                }
            });
        }

        private static bool HandleSubtitleMapping(MediaStream info, MatchingResult subtitleFileMatch, string language, List<Mapping> mappings, FileInfo file, List<MediaStream> streams)
        {
            // Subtitles whose codec scores 0 are dropped before becoming candidates, and false
            // tells the caller not to count them.
            if (GetSubtitleScore(info.CodecName) == 0) return false;
            
            string handledLanguage = subtitleFileMatch.IsMatch ? subtitleFileMatch.Language : language;

            mappings.Add(new Mapping(file.FullName, MediaType.Subtitle, info.Index)
            {
                SelectedViaRegex = subtitleFileMatch.IsMatch,
                Action = streams.Count > 1 ? MappingAction.Extract : MappingAction.Transform,
                Language = handledLanguage,
                CodecName = info.CodecName,
                RawInfo = info
            });

            return true;
        }

        /// <summary>
        /// Each media type is filtered from the flat candidate list and chosen separately; the
        /// chosen video is passed along so the subtitles can take its duration.
        /// </summary>
        internal static MappingResult FindBestStreams(List<Mapping> mappings)
        {
            Mapping bestVideoMapping = FindBestVideoOrAudioMapping(mappings.Where(mapping => mapping.MediaType == MediaType.Video).ToList());

            List<Mapping> bestAudioMappings = FindBestAudioMappingPerLanguage(mappings.Where(mapping => mapping.MediaType == MediaType.Audio).ToList());

            List<Mapping> bestSubtitleMappings = FindBestSubtitleMappingPerLanguage(mappings.Where(mapping => mapping.MediaType == MediaType.Subtitle).ToList(), bestVideoMapping);

            return new MappingResult
            {
                VideoMapping = bestVideoMapping,
                AudioMappings = bestAudioMappings,
                SubtitleMappings = bestSubtitleMappings
            };
        }

        /// <summary>
        /// Selection order: an empty list gives null, a single candidate wins outright, and a
        /// single regex-selected candidate wins over all others.
        /// </summary>
        private static Mapping FindBestVideoOrAudioMapping(List<Mapping> mappings)
        {
            if (mappings.Count == 0)
            {
                return null;
            }

            if (mappings.Count == 1)
            {
                return mappings.First();
            }

            var selectedItems = mappings.Where(mapping => mapping.SelectedViaRegex).ToList();
            if (selectedItems.Count == 1)
            {
                return selectedItems.First();
            }

            // At least two candidates remain here, so ElementAt(1) below always exists: either two
            // or more regex-selected ones or, with none selected, the full list of two or more.
            List<Mapping> itemsToCheck = selectedItems.Count > 0 ? selectedItems : mappings;
            var orderedMappingsByDurationDescending = itemsToCheck.OrderByDescending(mapping => mapping.RawInfo.Duration);
            Mapping longestItem = orderedMappingsByDurationDescending.First();
            // If the runner-up is more than a minute shorter, the longest wins; otherwise every
            // candidate within a minute of it competes on bit rate. Durations of 90, 89.5 and 60
            // minutes with bit rates 2000, 3000 and 5000 keep the first two and pick the
            // 89.5-minute one at 3000.
            if (!HasSimilarDuration(longestItem, orderedMappingsByDurationDescending.ElementAt(1)))
            {
                return orderedMappingsByDurationDescending.First();
            }

            IEnumerable<Mapping> remainingMappingsWithSameDuration = orderedMappingsByDurationDescending.Where(mapping => HasSimilarDuration(longestItem, mapping));
            return remainingMappingsWithSameDuration.OrderByDescending(mapping => mapping.RawInfo.BitRate).First();
        }

        private static List<Mapping> FindBestAudioMappingPerLanguage(List<Mapping> audioMappings)
        {
            // Grouping by language and running the same choice inside each group yields one audio
            // candidate per language.
            var bestMappingsForEveryLanguage = audioMappings.GroupBy(mapping => mapping.Language)
                .Select(languageGroup => FindBestVideoOrAudioMapping(languageGroup.ToList())).ToList();

            RemoveUndefinedLanguageIfAnotherExists(bestMappingsForEveryLanguage);

            return bestMappingsForEveryLanguage;
        }

        private static List<Mapping> FindBestSubtitleMappingPerLanguage(List<Mapping> subtitleMappings, Mapping bestVideoMapping)
        {
            var bestMappingsForEveryLanguage = subtitleMappings.GroupBy(mapping => mapping.Language)
                .Select(languageGroup => FindBestSubtitleMapping(languageGroup.ToList())).ToList();

            // An undefined-language subtitle survives only when it is the sole language.
            RemoveUndefinedLanguageIfAnotherExists(bestMappingsForEveryLanguage);

            if (bestVideoMapping != null)
            {
                foreach (Mapping mapping in bestMappingsForEveryLanguage)
                {
                    // The chosen video's duration is copied onto each chosen subtitle for encoding
                    // in PrepareFile; without a video it stays at zero.
                    mapping.SubtitleTargetDuration = bestVideoMapping.VideoStreamInfo.Duration;
                }
            }

            return bestMappingsForEveryLanguage;
        }

        private static bool HasSimilarDuration(Mapping longestMapping, Mapping otherMapping)
        {
            // The difference is one-sided and assumes the first argument is the longer one; 90
            // against 89.5 minutes gives 0.5 and counts as similar, while 90 against 60 does not.
            return (longestMapping.RawInfo.Duration - otherMapping.RawInfo.Duration) <= TimeSpan.FromMinutes(1);
        }

        private static Mapping FindBestSubtitleMapping(List<Mapping> languageMappings)
        {
            if (languageMappings.Count == 0)
            {
                return null;
            }

            if (languageMappings.Count == 1)
            {
                return languageMappings.First();
            }

            var selectedItems = languageMappings.Where(mapping => mapping.SelectedViaRegex).ToList();
            if (selectedItems.Count == 1)
            {
                return selectedItems.First();
            }

            List<Mapping> itemsToCheck = selectedItems.Count > 0 ? selectedItems : languageMappings;
            // The highest codec score wins; OrderByDescending is stable, so on equal scores the
            // earliest candidate is kept.
            return itemsToCheck.OrderByDescending(mapping => GetSubtitleScore(mapping.CodecName)).First();
        }

        private static MatchingResult MatchVideoFileWithRegex(string videoStreamExpression, FileInfo file, List<MediaStream> mpegMediaInfo)
        {
            // A file is flagged only if its name matches and it actually has a video stream.
            if (IsMatch(videoStreamExpression, file))
            {
                MediaStream stream = mpegMediaInfo.FirstOrDefault(info => info.MediaType == MediaType.Video);
                if (stream != null)
                {
                    return new MatchingResult(true);
                }
            }

            return new MatchingResult(false);
        }

        private static MatchingResult MatchAudioFileWithRegex(IEnumerable<MediaMapping> mappings, string audioFileLanguageExpression, FileInfo file, List<MediaStream> mpegMediaInfo)
        {
            // Explicit file-name-to-language entries are tried first; only when none matches is
            // the language taken from a capture group of the general expression.
            string language = IsMatch(mappings, file) ?? LanguageGroupMatch(audioFileLanguageExpression, file);

            if (language != null)
            {
                // A name match counts only for files that contain audio.
                bool containsAudio = mpegMediaInfo.Any(info => info.MediaType == MediaType.Audio);
                if (containsAudio)
                {
                    return new MatchingResult(true)
                    {
                        Language = IetfLanguageMapper.MapLanguage(language) ?? IetfLanguageMapper.UndefinedLanguage
                    };
                }
            }

            return new MatchingResult(false);
        }

        private static MatchingResult MatchSubtitleFileWithRegex(IEnumerable<MediaMapping> mappings, string subtitleFileLanguageExpression, FileInfo file)
        {
            // Unlike the audio check, this one does not look at the file's streams.
            string language = IsMatch(mappings, file) ?? LanguageGroupMatch(subtitleFileLanguageExpression, file);

            if (language != null)
            {
                return new MatchingResult(true)
                {
                    Language = IetfLanguageMapper.MapLanguage(language) ?? IetfLanguageMapper.UndefinedLanguage
                };
            }

            return new MatchingResult(false);
        }

        /// <summary>
        /// Returns the language of the first entry whose expression matches; a null list or no
        /// match gives null.
        /// </summary>
        private static string IsMatch(IEnumerable<MediaMapping> mappings, FileInfo file)
        {
            if (mappings == null) return null;
            
            foreach (MediaMapping mapping in mappings)
            {
                if (IsMatch(mapping.FileNameExpression, file))
                {
                    return mapping.Language;
                }
            }

            return null;
        }

        private static bool IsMatch(string pattern, FileInfo file)
        {
            // A null or empty pattern never matches. Matching is case-insensitive and checks only
            // the file name, not its directory.
            if (string.IsNullOrEmpty(pattern)) return false;
            
            return Regex.IsMatch(file.Name, pattern, RegexOptions.IgnoreCase);
        }

        private static string LanguageGroupMatch(string pattern, FileInfo file)
        {
            if (string.IsNullOrEmpty(pattern)) return null;

            Match match = Regex.Match(file.Name, pattern, RegexOptions.IgnoreCase);
            // Group 0 is the whole match, so the first successful capture group from index 1
            // supplies the language. The pattern _(\w{2})\. on movie_en.wav yields en; a pattern
            // without groups yields null even when it matches.
            if (match.Success && match.Groups.Count > 1)
            {
                for (int i = 1; i < match.Groups.Count; i++)
                {
                    if (match.Groups[i].Success)
                    {
                        return match.Groups[i].Value;
                    }
                }
            }

            return null;
        }

        private static void RemoveUndefinedLanguageIfAnotherExists(List<Mapping> mappings)
        {
            // Grouping leaves at most one entry per language, so with two or more entries at least
            // one has a language other than "und" and the "und" entry can go; a lone entry is
            // kept.
            if (mappings.Count <= 1) return;
            
            var undefinedLanguageMappings = mappings.Where(mapping => mapping.Language == "und").ToList();
            foreach (Mapping mapping in undefinedLanguageMappings)
            {
                mappings.Remove(mapping);
            }
        }

        private static uint GetSubtitleScore(string codecName)
        {
            // Comparison is case-insensitive; the score both filters subtitles in
            // HandleSubtitleMapping and ranks them in FindBestSubtitleMapping.
            switch (codecName.ToLowerInvariant())
            {
                case "srt":
                case "subrip":
                    return 1; // least ranked
                case "ttml":
                    return 2; // second least ranked
                case "webvtt":
                case "vtt":
                    return 3; // best ranked
                default:
                    return 0; // not accepted
            }
        }

        /// <summary>
        /// Holds the outcome of a file-name check: whether the file matched and, for audio and
        /// subtitles, the normalized language from the match.
        /// </summary>
        private struct MatchingResult
        {
            internal MatchingResult(bool isMatch)
            {
                // Assigning default first sets every field, which the struct constructor must do
                // before it can call the property setters.
                this = default(MatchingResult);
                IsMatch = isMatch;
            }

            internal bool IsMatch { get; set; }
            internal string Language { get; set; }
        }
    }
}
