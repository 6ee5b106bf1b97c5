/*
 * Turns job lifecycle events into one human-readable status text per event. Format builds a list
 * of typed wrappers, each pairing an event interface with a delegate that writes its text, then
 * asks each wrapper in turn whether it accepts the event's runtime type and calls Handle on the
 * first that does. The longer texts for job creation and content mapping come from two private
 * static builders that compose multi-line summaries with a StringBuilder. The wrapper only casts
 * in Handle, so CanHandle has to be asked first, and Format keeps that order. Nothing is kept
 * between calls: the list and every builder are created fresh each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alsavex.Core.Extensions;
using Alsavex.Core.Text;
using Alsavex.Messages.Events;

namespace Alsavex.Core.MessagePublishing
{
    /// <summary>
    /// Turns a job event into one readable status text. An event type with no entry in the list
    /// gives an empty string, never null.
    /// </summary>
    public class TextMessagePublishingFormatter : IMessagePublishingFormatter
    {
        /// <summary>
        /// A null event is declined by every entry, because "null is T" is false, so FirstOrDefault
        /// yields null and the method returns an empty string rather than throwing.
        /// </summary>
        public string Format(IEvent @event)
        {
            // The list is rebuilt on every call. Order matters: the first formatter whose type the
            // event implements wins, so an event implementing several of these interfaces gets the
            // text of the earliest one listed.
            List<ITextEventFormatter> eventFormatters = new List<ITextEventFormatter>
                                                            {
                                                                new TextEventFormatter<IJobCreated>(GetJobCreated),
                                                                new TextEventFormatter<IVideoEncodingStarted>(
                                                                    message =>
                                                                    $"Encoding video for bitrate(s) {message.VideoEncodingBitrates.ToSeparatedString(bitrate => $"{bitrate}Kbps", ", ")}"),
                                                                new TextEventFormatter<IAudioEncodingStarted>(
                                                                    message =>
                                                                    $"Encoding audio(s) for language(s) {message.Languages.ToSeparatedString(lang => lang, ", ")}"),
                                                                new TextEventFormatter<ISubtitleEncodingStarted>(
                                                                    message =>
                                                                    $"Encoding subtitles(s) for language(s) {message.Languages.ToSeparatedString(lang => lang, ", ")}"),
                                                                new TextEventFormatter<IEncodingProgress>(
                                                                    message =>
                                                                    $"Current encoding state is '{message.EncodingState}' with progress of {message.Progress}%."),
                                                                new TextEventFormatter<IJobSuccess>(
                                                                    message =>
                                                                    $"SUCCESS: Finished the job {message.ToBasicString()}. The publish location is '{message.RelativePublishStoragePath}'."),
                                                                new TextEventFormatter<IFinalError>(
                                                                    message =>
                                                                    $"ERROR: the job {message.ToBasicString()} had the error '{message.ExceptionMessage}'."
                                                                    + (string.IsNullOrEmpty(message.PublicMessage)
                                                                           ? string.Empty
                                                                           : $" The reason was:{Environment.NewLine}{message.PublicMessage}")),
                                                                new TextEventFormatter<IContentAcquired>(
                                                                    message =>
                                                                    $"Finished downloading {message.FileCount} files with total of {message.TotalFilesSizeInBytes.ToBytesString()} ({message.TotalFilesSizeInBytes:n0} bytes) from the source location."),
                                                                new TextEventFormatter<IFileAquisitionProgress>(
                                                                    message =>
                                                                    $"Download progress for file '{message.FileName}' at {message.Progress}%."),
                                                                new TextEventFormatter<IContentMapped>(GetContentMapped),
                                                                new TextEventFormatter<IContentPreProcessed>(
                                                                    message =>
                                                                    $"Finished pre processing content. Stored one video stream, {message.AudioLanguages.Count} audio stream(s) with language(s) {message.AudioLanguages.ToSeparatedString(", ")} and {message.SubtitleLanguages.Count} subtitle stream(s) with language(s) {message.SubtitleLanguages.ToSeparatedString(", ")}."),
                                                                new TextEventFormatter<IVideoStreamsEncoded>(
                                                                    message =>
                                                                    $"Encoded video stream(s) {message.EncodedFiles.ToSeparatedString(blob => blob.FileName, ", ")}."),
                                                                new TextEventFormatter<IAudioStreamsEncoded>(
                                                                    message =>
                                                                    $"Encoded audio stream(s) {message.EncodedFiles.ToSeparatedString(blob => $"{blob.BlobFile.FileName} ({blob.Language})", ", ")}."),
                                                                new TextEventFormatter<ISubtitleStreamsEncoded>(
                                                                    message =>
                                                                    $"Encoded subtitle stream(s) {message.EncodedFiles.ToSeparatedString(blob => $"{blob.BlobFile.FileName} ({blob.Language})", ", ")}."),
                                                                new TextEventFormatter<IImagesExtracted>(
                                                                    message =>
                                                                    $"Extracted image(s) {message.Images.ToSeparatedString(image => image, ", ")} to the \"{message.RelativePath}\"."),
                                                                new TextEventFormatter<IImagesExtractionFailure>(
                                                                    message =>
                                                                    $"Image extraction failed with \"{message.ErrorMessage}\"."),
                                                                new TextEventFormatter<IContentProtected>(
                                                                    message =>
                                                                    $"Protected the video files with the content key associated with key id \"{message.KeyId}\"."),
                                                                new TextEventFormatter<IContentPackaged>(
                                                                    message =>
                                                                    $"Finished packaging content. The resulting video has {message.FileCount} files with manifest '{message.ManifestFileName}'."),
                                                                new TextEventFormatter<IFilesPublishedProgress>(
                                                                    message =>
                                                                    $"Published files {message.FromFileIndex} to {message.ToFileIndex}."),
                                                                new TextEventFormatter<IContentPublished>(
                                                                    message =>
                                                                    $"Finished publishing the packaged content to '{message.Provider}' into the folder '{message.RelativePublishStoragePath}'. The manifest is '{message.ManifestFileName}'. There are now {message.FileCount} files with a total size of {message.TotalSizeInBytes.ToBytesString()} ({message.TotalSizeInBytes:n0} bytes).")
                                                            };

            // CanHandle is a plain "is T" test, so a derived event interface also matches its base
            // entry unless a more specific entry comes before it.
            var formatter = eventFormatters.FirstOrDefault(eventFormatter => eventFormatter.CanHandle(@event));
            // Handle runs only on the wrapper whose CanHandle just accepted this event, so the
            // cast inside it cannot fail here; with no match the result is string.Empty.
            return formatter == null ? string.Empty : formatter.Handle(@event);
        }

        /// <summary>
        /// Builds a multi-line summary of a new job's settings. The publisher, audio, subtitle and
        /// representation lists print "none" or "default representations" when null or empty.
        /// ContentPreProcessing and ContentProcessing are read without null checks, so both must be
        /// set.
        /// </summary>
        private static string GetJobCreated(IJobCreated message)
        {
            // A new builder per call, so repeated or concurrent calls do not share text.
            var stringBuilder = new StringBuilder();

            // StringBuilder.Append adds nothing for a null string or object, so an unset ID or
            // provider shows as empty quotes, for example "external ID ''", instead of throwing.
            stringBuilder.Append("A new encoding job with job ID '")
                .Append(message.JobId)
                .Append("', external ID '")
                .Append(message.ExternalId)
                .Append("', external type '")
                .Append(message.ExternalType)
                .Append("' and external provider '")
                .Append(message.ExternalProvider)
                .AppendLine("' was started:");

            // The heading and its value share one line; each branch below ends that line itself.
            stringBuilder.Append("* Messages should be sent to the following publishers: ");
            // Null and empty are treated alike so the line never ends blank.
            if (message.MessagePublisherTypes != null && message.MessagePublisherTypes.Any())
            {
                // The parameterless AppendLine closes the heading line after the joined publisher
                // names.
                stringBuilder.Append(message.MessagePublisherTypes.ToSeparatedString(", ")).AppendLine();
            }
            else
            {
                // Written on the heading line, giving "...publishers: none".
                stringBuilder.AppendLine("none");
            }

            // The flag only picks a word, so true reads "Content is encrypted and should be
            // acquired via '...'".
            stringBuilder.Append($"* Content is {(message.ContentMarkedAsEncrypted ? "encrypted" : "unencrypted")} and should be acquired via '")
                .Append(message.ContentAcquisitionProvider)
                .Append("' from location '")
                .Append(message.ContentAcquisitionUriPath)
                .AppendLine("'");

            // The three single-expression lines below and the two lists after them all nest under
            // this heading with two-space indentation.
            stringBuilder.AppendLine("* The following rules should be used to find the video/audio/subtitle streams:");
            // AppendLine with a null string writes just the line break, so an unset expression
            // leaves the label with nothing after it.
            stringBuilder.Append("  * Video stream regular expression: ").AppendLine(message.ContentPreProcessing.VideoStreamExpression);
            stringBuilder.Append("  * Audio stream regular expression to find streams with language from file name: ").AppendLine(message.ContentPreProcessing.AudioFileLanguageExpression);
            stringBuilder.Append("  * Subtitle file regular expression to find file with language from file name: ").AppendLine(message.ContentPreProcessing.SubtitleFileLanguageExpression);

            // Like the publisher line, the heading is written first and the branch below decides
            // whether the list starts on a new line or "none" follows on the same line.
            stringBuilder.Append("  * Audio streams regular expressions to find streams with languages: ");
            // Checking null before Any() keeps Any from throwing on a missing list, and both cases
            // end in "none".
            if (message.ContentPreProcessing.AudioStreams != null && message.ContentPreProcessing.AudioStreams.Any())
            {
                // Starts the nested list on its own line after the heading; the else branch keeps
                // "none" on the heading line.
                stringBuilder.AppendLine();
                // One line per mapping, indented four spaces so it reads as a child of the heading
                // above; mappings print in collection order.
                foreach (var audioStreamMapping in message.ContentPreProcessing.AudioStreams)
                {
                    // Language and expression go through Append and AppendLine, so a null in
                    // either leaves an empty spot rather than failing.
                    stringBuilder.Append("    * Audio stream with language '")
                        .Append(audioStreamMapping.Language)
                                 .Append("' should be found via regular expression: ")
                                 .AppendLine(audioStreamMapping.FileNameExpression);
                }
            }
            else
            {
                // An empty or null audio list produces "...with languages: none" on a single line.
                stringBuilder.AppendLine("none");
            }

            // Same layout as the audio list: heading first, then either a nested list or "none".
            stringBuilder.Append("  * Subtitle files regular expressions to find files with languages: ");
            // Null and empty subtitle lists are treated alike, matching the audio case.
            if (message.ContentPreProcessing.SubtitleStreams != null && message.ContentPreProcessing.SubtitleStreams.Any())
            {
                // Ends the heading line so each subtitle mapping starts on its own line.
                stringBuilder.AppendLine();
                // Each mapping produces one indented line with its language and file-name
                // expression.
                foreach (var subtitleStreamMapping in message.ContentPreProcessing.SubtitleStreams)
                {
                    stringBuilder.Append("    * Subtitle file with language '")
                        .Append(subtitleStreamMapping.Language)
                                 .Append("' should be found via regular expression: ")
                                 .AppendLine(subtitleStreamMapping.FileNameExpression);
                }
            }
            else
            {
                // An empty or null subtitle list produces "...with languages: none" on a single
                // line.
                stringBuilder.AppendLine("none");
            }

            // ContentProcessing is read from here on; the first member access fails if it is null.
            stringBuilder.AppendLine("* The following settings should be used to process the video:");
            // ToString is called on each value directly, so the printed text is whatever that
            // value's ToString returns.
            stringBuilder.Append("  * Video format: ").AppendLine(message.ContentProcessing.VideoFormat.ToString());
            stringBuilder.Append("  * Output format: ").AppendLine(message.ContentProcessing.OutputFormat.ToString());
            stringBuilder.Append("  * Optimize for: ").AppendLine(message.ContentProcessing.OptimizeFor.ToString());
            // The boolean is printed as "yes" or "no" rather than True or False.
            stringBuilder.Append("  * Apply DRM protection: ").AppendLine(message.ContentProcessing.UseDrmProtection ? "yes" : "no");

            // For this list the fallback wording is "default representations", not "none".
            stringBuilder.Append("  * Video target representations: ");
            // A null or empty representation list means no explicit sizes were given, so the text
            // reports defaults instead.
            if (message.ContentProcessing.VideoRepresentations != null && message.ContentProcessing.VideoRepresentations.Any())
            {
                // Starts the nested representation list on the line after the heading.
                stringBuilder.AppendLine();
                // One line per representation, for example a 1280 by 720 entry at 3000 reads
                // "Bitrate 3,000Kbps and size 1280x720px" under a culture that groups with commas.
                foreach (var videoRepresentation in message.ContentProcessing.VideoRepresentations)
                {
                    // The bitrate uses the n0 format, so 5000 prints with a group separator, e.g.
                    // "5,000Kbps", and the separator follows the current culture.
                    stringBuilder.Append("    * Bitrate ").Append($"{videoRepresentation.BitrateInKbps:n0}").Append("Kbps and size ")
                        .Append(videoRepresentation.Width)
                                 .Append("x")
                                 .Append(videoRepresentation.Height)
                                 .AppendLine("px");
                }
            }
            else
            {
                // Stays on the heading line, giving "...representations: default representations".
                stringBuilder.AppendLine("default representations");
            }

            // The last line of the summary; its trailing newline is removed by the TrimEnd below.
            stringBuilder.Append("* Content should be published via '").Append(message.ContentPublishingProvider).Append("' to location '")
                .Append(message.ContentPublishingUriPath).AppendLine("'");

            // TrimEnd drops the trailing newline left by the last AppendLine.
            return stringBuilder.ToString().TrimEnd();
        }

        /// <summary>
        /// Describes the chosen stream mappings, every stream found, and per-file analysis.
        /// VideoStreamMapping and all three collections are dereferenced directly, so none may be
        /// null.
        /// </summary>
        private static string GetContentMapped(IContentMapped message)
        {
            // Held in a local so the video line below reads it once; a null mapping fails at its
            // first member access.
            var usedVideoStreamMapping = message.VideoStreamMapping;
            // A fresh builder per call; nothing is shared with GetJobCreated.
            StringBuilder stringBuilder = new StringBuilder();

            // The text has three sections in fixed order: chosen mappings, all found streams, and
            // per-file results, separated by blank lines.
            stringBuilder.AppendLine("Streams that were used are mapped:");
            // The action verb is lower-cased and given an "ed" suffix, so an Action of "Copy"
            // reads "copyed"; the text is only right for verbs that take a plain "ed".
            stringBuilder.Append("* Video stream to be ").Append(usedVideoStreamMapping.Action.ToLower()).Append("ed from file '")
                .Append(usedVideoStreamMapping.FileName)
                         .Append("' at stream index ")
                         .Append(usedVideoStreamMapping.StreamIndex).Append(". The stream was")
                         .Append(usedVideoStreamMapping.SelectedViaRegex ? " " : " not ").AppendLine("found via regular expression.");

            // Each audio line carries file name, stream index and language, and a null collection
            // here throws before any text is returned.
            foreach (var audioStreamMapping in message.AudioStreamMappings)
            {
                // The same lower-case plus "ed" verb rule as the video line applies, and
                // SelectedViaRegex picks between " " and " not ".
                stringBuilder.Append("* Audio stream to be ").Append(audioStreamMapping.Action.ToLower()).Append("ed from file '")
                    .Append(audioStreamMapping.FileName)
                             .Append("' at stream index ")
                             .Append(audioStreamMapping.StreamIndex).Append(". The language is '").Append(audioStreamMapping.Language)
                             .Append("'. The stream was")
                             .Append(audioStreamMapping.SelectedViaRegex ? " " : " not ")
                             .AppendLine("found via regular expression.");
            }

            // Subtitle lines leave out the stream index and otherwise follow the audio layout.
            foreach (var subtitleStreamMapping in message.SubtitleStreamMappings)
            {
                // The action text is lower-cased and suffixed, so it must be non-null or ToLower
                // throws.
                stringBuilder.Append("* Subtitle to be ").Append(subtitleStreamMapping.Action.ToLower()).Append("ed from file '")
                    .Append(subtitleStreamMapping.FileName).Append("'. The language is '")
                             .Append(subtitleStreamMapping.Language).Append("'. The stream was")
                             .Append(subtitleStreamMapping.SelectedViaRegex ? " " : " not ")
                             .AppendLine("found via regular expression.");
            }

            // The empty AppendLine puts a blank line between the mapping section and the next
            // heading.
            stringBuilder.AppendLine();
            // Streams that were not chosen are listed here as well, so this section can be longer
            // than the mapping section above.
            stringBuilder.AppendLine("Every stream that was found - some are used, some might not be used as better versions exist:");
            // Listed in collection order, each on one line with its media type, file and language.
            foreach (var stream in message.AllFoundStreams)
            {
                // MediaType is appended as it is, so its own string form names the stream kind at
                // the start of the line.
                stringBuilder.Append("* ").Append(stream.MediaType).Append(" stream was found in file '").Append(stream.FileName).Append("'. Language is '")
                    .Append(stream.Language)
                             .AppendLine("'.");
            }

            // Blank line before the final per-file section.
            stringBuilder.AppendLine();
            // Heading for one line per acquired file.
            stringBuilder.AppendLine("Analyzing results for the acquired files:");
            // Every acquired file gets a line, including files from which nothing was used.
            foreach (var fileMapping in message.FileMappingResults)
            {
                // The size is shown twice, once in readable form and once exact with n0, for
                // example 1048576 bytes prints "1,048,576 bytes" under a culture that groups with
                // commas.
                stringBuilder.Append("* File '").Append(fileMapping.FileName)
                             .Append($"' ({fileMapping.FileSizeInBytes.ToBytesString()} - {fileMapping.FileSizeInBytes:n0} bytes) contained ");

                // A file counts as having usable content if it has a video stream or at least one
                // audio or subtitle stream; otherwise the counts are left out entirely.
                if (fileMapping.UsedVideoStream || fileMapping.UsedAudioStreams > 0 || fileMapping.UsedSubtitleStreams > 0)
                {
                    // Only reached when something was used, for example no video, 2 audio and 0
                    // subtitles gives "no video stream. It contains 2 audio stream(s)... It
                    // contains 0 subtitle stream(s)...".
                    stringBuilder.Append(fileMapping.UsedVideoStream ? "a" : "no").Append(" video stream. It contains ")
                        .Append(fileMapping.UsedAudioStreams)
                                 .Append(" audio stream(s) that are (most likely) usable. It contains ")
                                 .Append(fileMapping.UsedSubtitleStreams)
                                 .AppendLine(" subtitle stream(s) that are (most likely) usable.");
                }
                else
                {
                    // Completes "contained " as "contained no usable streams." when the file has
                    // no video and zero audio and subtitle streams.
                    stringBuilder.AppendLine("no usable streams.");
                }
            }

            // Trims the newline from the last file line, or the blank line if there are no file
            // results.
            return stringBuilder.ToString().TrimEnd();
        }
    }

    /// <summary>
    /// Wraps a typed formatting delegate so events can be dispatched by runtime type.
    /// </summary>
    internal class TextEventFormatter<T> : ITextEventFormatter
        where T : IEvent
    {
        /// <summary>
        /// Set once in the constructor and never replaced, so each wrapper always formats with the
        /// same delegate.
        /// </summary>
        private readonly Func<T, string> _getMessage;

        /// <summary>
        /// Format passes either a lambda or a method group such as GetJobCreated; the delegate is
        /// stored as given without checks.
        /// </summary>
        internal TextEventFormatter(Func<T, string> getMessage)
        {
            // No null check here, so a null delegate would only surface when Handle invokes it.
            _getMessage = getMessage;
        }

        /// <summary>
        /// Virtual, so a subclass can narrow acceptance beyond the type test; Format relies on this
        /// answer to choose which wrapper formats the event.
        /// </summary>
        public virtual bool CanHandle(IEvent message)
        {
            // Matches any object whose runtime type implements T, including types derived from it;
            // null never matches.
            return message is T;
        }

        /// <summary>
        /// Casts to T and passes the event to the stored delegate, returning its string unchanged.
        /// </summary>
        public string Handle(IEvent message)
        {
            // Handle assumes CanHandle was checked first; an event that is not a T throws
            // InvalidCastException.
            return _getMessage((T)message);
        }
    }
}
