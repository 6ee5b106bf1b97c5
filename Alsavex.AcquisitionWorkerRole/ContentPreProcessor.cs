/*
 * Turns a set of downloaded media files into local streams: one video file plus one audio and one
 * subtitle file per language. MapFiles runs FileMapper under retry to pick the streams, then
 * checks the choice and throws a ContractException carrying a per-file stream summary when the
 * check fails. ProcessFiles takes that checked result and extracts or converts each chosen audio
 * and subtitle stream into the working directory through PrepareFile. It moves the video source
 * file there unchanged. MapFiles must run first, since ProcessFiles relies on the result having a
 * video mapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Alsavex.Core.FileStorage;
using Alsavex.Core.Logging;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.Processing;
using Alsavex.Core.Validation;
using Alsavex.Messages;
using Alsavex.Messages.Core;

namespace Alsavex.AcquisitionWorkerRole
{
    internal class ContentPreProcessor
    {
        private readonly IStreamExtractor _streamExtractor;
        private readonly IRetryLogger _retryLogger;
        private readonly ILocalStorageClient _localStorageClient;

        internal ContentPreProcessor(ILocalStorageClient localStorageClient, IStreamExtractor streamExtractor, IRetryLogger retryLogger)
        {
            _localStorageClient = localStorageClient;
            _streamExtractor = streamExtractor;
            _retryLogger = retryLogger;
        }

        internal MappingResult MapFiles(ContentPreProcessingSettings settings, List<FileInfo> downloadedFiles, IMediaInfoAnalyzer mediaInfoAnalyzer, ProcessingToken token)
        {
            // Mapping runs through Retry with maxRetries 3 and a 250 ms delay, so failures inside
            // analysis can be retried, while the validation failures below happen outside that
            // call and are not.
            MappingResult mappings = Retry.Execute(() => FileMapper.Map(settings, downloadedFiles, mediaInfoAnalyzer, token), maxRetries: 3, delayInMilliseconds: 250, logger: _retryLogger.GetLogger());

            try
            {
                // Rejects a result with no video or with no audio at all; ProcessFiles
                // dereferences VideoMapping, so a null here must not get through.
                Validator.Contract.ValidateIsNotNull(mappings.VideoMapping, "VideoMapping", "No video mapping found");
                Validator.Contract.ValidateIsTrue(mappings.AudioMappings.Count > 0, "AudioMappings", "No audio mapping found");

                IEnumerable<string> usedAudioLanguages = mappings.AudioMappings.Select(mapping => mapping.Language).Distinct();
                // A distinct count equal to the total count means no language repeats; languages
                // en, en, fr give 3 against 2 and fail. Unique languages also keep the names from
                // GetGenericFileName apart, because those names depend only on media type and
                // language.
                Validator.Contract.ValidateIsTrue(mappings.AudioMappings.Count == usedAudioLanguages.Count(), "AudioMappings", "Audio languages must be unique");

                IEnumerable<string> usedSubtitleLanguages = mappings.SubtitleMappings.Select(mapping => mapping.Language).Distinct();
                Validator.Contract.ValidateIsTrue(mappings.SubtitleMappings.Count == usedSubtitleLanguages.Count(), "SubtitleMappings", "Subtitle languages must be unique");
            }
            catch (Exception e)
            {
                // Any exception from the checks above is wrapped with one line per analyzed file
                // giving its video flag, audio count and accepted subtitle count, so the failure
                // shows what each file held.
                var builder = new StringBuilder("File mapping results:").AppendLine();
                foreach (FileMapping fileMapping in mappings.PreMappings.FileMappings)
                {
                    builder.Append("Analyzed file '").Append(fileMapping.FileName).Append("' and found ").Append(fileMapping.UsedVideoStream ? "a" : "no").Append(" video stream, ")
                        .Append(fileMapping.UsedAudioStreams).Append(" audio stream(s) and ").Append(fileMapping.UsedSubtitleStreams).AppendLine(" subtitle stream(s).");
                }
                string results = builder.ToString();
                var exception = new ContractException(e, results);
                // The same summary also goes into the exception's Data under "MappingResults", so
                // a handler can read it without parsing the message.
                exception.Data.Add("MappingResults", results);
                throw exception;
            }

            return mappings;
        }

        /// <summary>
        /// Expects a MappingResult that passed MapFiles; audio and subtitles are prepared first,
        /// then the video file is moved, and the collected local streams are returned.
        /// </summary>
        internal ProcessedContent ProcessFiles(DirectoryInfo workingDirectory, MappingResult mappings, ITextStreamEncoder textStreamEncoder, ProcessingToken token)
        {
            var processedContent = new ProcessedContent();

            foreach (Mapping mapping in mappings.AudioMappings)
            {
                // Each audio stream is prepared under retry; a null result means preparation
                // reported failure, and that language is then left out of the output instead of
                // stopping the run.
                FileInfo preparedFile = Retry.Execute(() => PrepareFile(mapping, workingDirectory, textStreamEncoder, token), maxRetries: 3, delayInMilliseconds: 250, logger: _retryLogger.GetLogger());
                if (preparedFile != null)
                {
                    processedContent.AudioStreams.Add(new LocalStream<AudioStreamInfo> { File = preparedFile, StreamInfo = mapping.AudioStreamInfo });
                }

                // Cancellation is checked between streams, so a cancel takes effect after the
                // current stream's file is finished.
                token.ThrowIfCancellationRequested();
            }

            foreach (Mapping mapping in mappings.SubtitleMappings)
            {
                FileInfo preparedFile = Retry.Execute(() => PrepareFile(mapping, workingDirectory, textStreamEncoder, token), maxRetries: 3, delayInMilliseconds: 250, logger: _retryLogger.GetLogger());
                if (preparedFile != null)
                {
                    // The subtitle stream info is built here and carries only the language.
                    processedContent.SubtitleStreams.Add(new LocalStream<SubtitleStreamInfo> { File = preparedFile, StreamInfo = new SubtitleStreamInfo{ Language = mapping.Language } });
                }

                token.ThrowIfCancellationRequested();
            }

            // The video is not extracted: its whole source file is moved into the working
            // directory, keeping the source's file name.
            FileInfo source = _localStorageClient.GetFileInfo(mappings.VideoMapping.FilePath);

            FileInfo target = _localStorageClient.GetNewFileInfo(workingDirectory, source.Name);

            // The move only happens when the source exists, but the video stream always points at
            // the target, which covers a call made after the file was already moved.
            if (source.Exists)
            {
                _localStorageClient.Move(source, target);
            }

            processedContent.VideoStream = new LocalStream<VideoStreamInfo>
            {
                File = target,
                StreamInfo = mappings.VideoMapping.VideoStreamInfo
            };

            return processedContent;
        }

        /// <summary>
        /// Writes one audio or subtitle stream to a fixed-name file in the working directory and
        /// returns that file, or null when the processing result reports failure; exceptions from
        /// the extractor or encoder propagate to the caller's retry.
        /// </summary>
        private FileInfo PrepareFile(Mapping mapping, DirectoryInfo workingDirectory, ITextStreamEncoder textStreamEncoder, ProcessingToken token)
        {
            System.Diagnostics.Trace.TraceInformation($"Handle(PrepareFileRequest message) mapping file path: '{mapping.FilePath}' media type: '{mapping.MediaType}' action: '{mapping.Action}'");

            FileInfo target = _localStorageClient.GetNewFileInfo(workingDirectory, GetGenericFileName(mapping));

            FileInfo source = _localStorageClient.GetFileInfo(mapping.FilePath);

            // The "temp" directory under the working directory is used only by the subtitle
            // encoder.
            DirectoryInfo tempDirectory = _localStorageClient.GetDirectoryInfo(workingDirectory.FullName, "temp");

            ProcessingResult result;

            switch (mapping.Action)
            {
                case MappingAction.Extract:
                    switch (mapping.MediaType)
                    {
                        case MediaType.Video:
                            // Video mappings never reach this method, because ProcessFiles moves
                            // the video file instead of preparing it.
                            throw new UnreachableCodeException();
                        case MediaType.Audio:
                            // Audio extraction gets the channel count and sampling rate measured
                            // during analysis, and its target always has a .wav name.
                            result = _streamExtractor.ExtractAudioStream(source, target, mapping.StreamIndex, mapping.AudioStreamInfo.ChannelCount, mapping.AudioStreamInfo.SamplingRate, token);
                            break;
                        case MediaType.Subtitle:
                            result = _streamExtractor.ExtractSubtitleStream(source, target, mapping.StreamIndex, token);
                            break;
                        default:
                            throw new ArgumentException("Message must contain a valid mapping media type enumeration.", nameof(mapping));
                    }
                    break;
                case MappingAction.Transform:
                    // FileMapper picks Transform for a subtitle that is the only stream in its
                    // file; it is re-encoded with the chosen video's duration passed as
                    // SubtitleTargetDuration.
                    if (mapping.MediaType == MediaType.Subtitle)
                        result = textStreamEncoder.Encode(source, target, tempDirectory, mapping.Language, mapping.CodecName, mapping.SubtitleTargetDuration, token);
                    else
                    {
                        // Any other transformed media is copied unchanged and reported as a
                        // success.
                        _localStorageClient.Copy(source, target);
                        result = new ProcessingResult { OutputFilePath = target.FullName, Success = true };
                    }
                    break;
                default:
                    // FileMapper only assigns Extract or Transform, so any other action means the
                    // mapping is broken.
                    throw new UnreachableCodeException();
            }

            System.Diagnostics.Trace.TraceInformation($"Demultiplex Output for file path: '{mapping.FilePath}' media type: '{mapping.MediaType}' action: '{mapping.Action}'{Environment.NewLine}{result.LogOutput}");
            if (!result.Success)
            {
                System.Diagnostics.Trace.TraceWarning($"Could not demultiplex '{mapping.Action}' for file '{mapping.FilePath}'. Log output was:{Environment.NewLine}{result.LogOutput}");
            }

            // Returning null instead of throwing makes ProcessFiles skip this stream.
            return result.Success ? target : null;
        }

        /// <summary>
        /// Builds a name such as "Audio-en.wav" or "Subtitle-fr.mp4"; audio alone gets .wav.
        /// </summary>
        private static string GetGenericFileName(Mapping mapping)
        {
            var name = new StringBuilder();

            name.Append(mapping.MediaType);

            // Without a language the name is just the media type, for example "Subtitle.mp4".
            if (mapping.Language != null)
            {
                name.Append("-").Append(mapping.Language);
            }

            // Every non-audio type, subtitles included, gets .mp4.
            string ext = ".mp4";
            if (mapping.MediaType == MediaType.Audio)
            {
                ext = ".wav";
            }

            name.Append(ext);

            return name.ToString();
        }
    }
}
