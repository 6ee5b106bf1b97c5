/*
 * Runs the media tools end to end against the clips in the shared MediaClips fixture: stream
 * analysis, extraction, video, audio and text encoding, DASH packaging, encryption with DRM
 * manifest updates, CPIX key extraction, process timeouts and ffmpeg output parsing. Each test
 * writes outputs under its own names into the one shared folder, so tests can run in any order.
 * Results are checked either through MediaInfoAnalyzer or by calling ffprobe and ffmpeg through
 * MediaClips.Ffmpeg.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Alsavex.Core.Encryption;
using Alsavex.Core.MediaProcessing;
using Alsavex.Core.Processing;
using Alsavex.Core.Validation;
using Alsavex.MediaProcessing.AudioEncoding;
using Alsavex.MediaProcessing.CommandlineParser;
using Alsavex.MediaProcessing.Execution;
using Alsavex.MediaProcessing.Metadata;
using Alsavex.MediaProcessing.Muxing;
using Alsavex.MediaProcessing.Packaging;
using Alsavex.MediaProcessing.Protecting;
using Alsavex.MediaProcessing.TextEncoding;
using Alsavex.MediaProcessing.VideoEncoding;
using Alsavex.Messages;
using Alsavex.Messages.Core;
using Alsavex.Tests.Containers;
using Calsato.Security.Containers;
using Xunit;

namespace Alsavex.Tests.MediaProcessing
{
    public class MediaProcessingTests : IClassFixture<MediaClips>
    {
        private static readonly XNamespace Mpd = "urn:mpeg:dash:schema:mpd:2011";
        private readonly MediaClips _clips;

        public MediaProcessingTests(MediaClips clips)
        {
            _clips = clips;
        }

        private static ProcessingToken Token => ProcessingToken.None;

        private List<MediaStream> Analyze(string name) => new MediaInfoAnalyzer().Analyze(_clips.File(name), Token);

        [Fact]
        public void AnalyzerListsStreamsWithTheirIndexesAndLanguages()
        {
            var streams = Analyze("clip.mkv");

            Assert.Equal("Video Audio Audio Subtitle", string.Join(" ", streams.Select(s => s.MediaType)));
            Assert.Equal(new[] { 0, 1, 2, 3 }, streams.Select(s => s.Index));
            // The clip was tagged eng and deu, yet the analyzer is expected to report the
            // two-letter codes en and de.
            Assert.Equal(new[] { "en", "de", "en" }, streams.Skip(1).Select(s => s.Language));
            Assert.Equal(320, streams[0].Width);
            Assert.Equal(25, streams[0].FrameRate);
            // The range allows for the few milliseconds by which the AAC stream length differs
            // from 6 s.
            Assert.InRange(streams[1].Duration.TotalSeconds, 5.9, 6.1);
            // The sine sources are mono, so one channel is expected.
            Assert.Equal(1, streams[1].AudioChannelCount);

            // A DASH manifest gives no stream order, so its audio streams are matched to ffprobe's by position.
            MediaClips.Ffmpeg($"-i \"{_clips.Path("clip.mkv")}\" -map 0:0 -map 0:1 -map 0:2 -c copy -f dash \"{_clips.Path("clip.mpd")}\"");
            // The manifest holds only the video and the two audio streams, and its audio streams
            // must come back with the indexes 1 and 2 that ffprobe gives them in the source clip.
            Assert.Equal(new[] { 1, 2 }, Analyze("clip.mpd").Where(s => s.MediaType == MediaType.Audio).Select(s => s.Index));
        }

        [Fact]
        public void ExtractorWritesAudioAsWavAndSubtitlesAsTtmlMp4()
        {
            var extractor = new StreamExtractor();

            // Stream 2 is the German audio; for these numeric arguments the assertion below
            // expects 16-bit PCM at 48000 Hz with two channels.
            var audio = extractor.ExtractAudioStream(_clips.File("clip.mkv"), _clips.File("extracted.wav"), 2, 6, 96000, Token);
            var subtitle = extractor.ExtractSubtitleStream(_clips.File("clip.mkv"), _clips.File("extracted.mp4"), 3, Token);
            var broken = extractor.ExtractAudioStream(_clips.File("broken.mp4"), _clips.File("broken.wav"), 0, 2, 48000, Token);

            Assert.True(audio.Success, audio.LogOutput);
            // The CSV fields come out in ffprobe's field order: codec, sample rate, channels.
            Assert.Contains("pcm_s16le,48000,2", MediaClips.Ffmpeg($"-show_entries stream=codec_name,channels,sample_rate -of csv=p=0 \"{audio.OutputFilePath}\"", "ffprobe"));
            Assert.True(subtitle.Success, subtitle.LogOutput);
            // stpp is the MP4 sample entry for TTML subtitles.
            Assert.Contains("stpp", MediaClips.Ffmpeg($"-show_entries stream=codec_tag_string -of csv=p=0 \"{subtitle.OutputFilePath}\"", "ffprobe"));
            // A file that is not media has to be reported through Success = false; an exception
            // would fail the test.
            Assert.False(broken.Success);
        }

        [Fact]
        public void VideoEncoderMakesARenditionOfTheAskedSizeAndBitrate()
        {
            var source = new VideoStreamInfo { StreamIndex = 0, Width = 320, Height = 240, Framerate = 25 };
            var representation = new VideoRepresentation { Width = 160, Height = 90, BitrateInKbps = 150 };
            var encoder = new VideoEncoder();

            var result = encoder.EncodeVideo(_clips.File("clip.mkv"), _clips.File("rendition.mp4"), source, representation, VideoFormat.H264, OptimizeFor.Speed, Token);
            var broken = encoder.EncodeVideo(_clips.File("broken.mp4"), _clips.File("broken-rendition.mp4"), source, representation, VideoFormat.H264, OptimizeFor.Speed, Token);

            Assert.True(result.Success, result.LogOutput);
            // The range allows for the encoded length falling a little short of the 6 s source.
            Assert.InRange(result.Duration.TotalSeconds, 5.5, 6.1);
            var video = Analyze("rendition.mp4").Single();
            Assert.Equal(new[] { 160, 90 }, new[] { video.Width, video.Height });
            // A loose band around the 150 asked for, since a 6 s ultrafast encode does not hit its
            // target bitrate exactly.
            Assert.InRange(video.BitRate, 50, 250);
            Assert.False(broken.Success);
        }

        [Fact]
        public void AacEncoderPadsToTheReferenceLengthAndSetsTheLanguage()
        {
            // The extracted WAV lasts as long as the 6 s clip, so the 8 s reference passed next
            // makes the encoder add about 2 s.
            var wav = new StreamExtractor().ExtractAudioStream(_clips.File("clip.mkv"), _clips.File("padded.wav"), 2, 1, 44100, Token);

            // The TimeSpan is the reference length and "de" the language tag; the result must last
            // 8 s instead of the 6 s source.
            var result = new AacEncoder().EncodeAudio(new FileInfo(wav.OutputFilePath), _clips.File("Audio-padded.mp4"), TimeSpan.FromSeconds(8), 1, "de", Token);

            Assert.True(result.Success, result.LogOutput);
            var audio = Analyze("Audio-padded.mp4").Single();
            Assert.Equal("AAC", audio.CodecName);
            Assert.Equal("de", audio.Language);
            Assert.InRange(audio.Duration.TotalSeconds, 7.9, 8.1);
        }

        [Fact]
        public void TextEncoderTurnsSrtAndTtmlIntoTtmlMp4WithTheLanguage()
        {
            var encoder = new TextStreamEncoder();
            // The <br/> inside the paragraph checks that line breaks within a cue do not lose the
            // text around them.
            System.IO.File.WriteAllText(_clips.Path("subtitles.ttml"), "<tt xmlns=\"http://www.w3.org/ns/ttml\"><body><div><p begin=\"00:00:00.500\" end=\"2s\">Hallo<br/>Welt</p></div></body></tt>");

            var srt = encoder.Encode(_clips.File("subtitles.srt"), _clips.File("Text-srt.mp4"), _clips.Folder, "en", "SubRip", TimeSpan.FromSeconds(6), Token);
            var ttml = encoder.Encode(_clips.File("subtitles.ttml"), _clips.File("Text-ttml.mp4"), _clips.Folder, "de", "TTML", TimeSpan.FromSeconds(6), Token);

            Assert.True(srt.Success, srt.LogOutput);
            Assert.True(ttml.Success, ttml.LogOutput);
            // Each language is passed as a two-letter code and must come out as the three-letter
            // MP4 language tag, next to the stpp sample entry.
            Assert.Equal("stpp,eng", MediaClips.Ffmpeg($"-show_entries stream=codec_tag_string:stream_tags=language -of csv=p=0 \"{srt.OutputFilePath}\"", "ffprobe").Trim());
            Assert.Equal("stpp,deu", MediaClips.Ffmpeg($"-show_entries stream=codec_tag_string:stream_tags=language -of csv=p=0 \"{ttml.OutputFilePath}\"", "ffprobe").Trim());
            // Copying the raw text samples to stdout (the trailing "-") shows the German cue text
            // survived the conversion.
            Assert.Contains("Welt", MediaClips.Ffmpeg($"-i \"{ttml.OutputFilePath}\" -map 0:0 -c copy -f data -"));
        }

        /// <summary>
        /// Every package gets the same two audio files and one text file, with only the video list
        /// varying; temporary files go to a sibling folder named output plus "-temp".
        /// </summary>
        private ProcessingResult Package(string output, params string[] video)
        {
            return new Packager().PackageDashVideo(video.Select(_clips.File).ToList(), new[] { _clips.File("Audio-en.mp4"), _clips.File("Audio-de.mp4") },
                new[] { _clips.File("Text-en.mp4") }, new DirectoryInfo(_clips.Path(output)), new DirectoryInfo(_clips.Path(output + "-temp")), Token);
        }

        [Fact]
        public void PackagerMakesAnMpdWithOneAdaptationSetPerStream()
        {
            var result = Package("dash", "video.mp4");

            Assert.True(result.Success, result.LogOutput);
            var manifest = XDocument.Load(result.OutputFilePath);
            var sets = manifest.Root.Element(Mpd + "Period").Elements(Mpd + "AdaptationSet").ToList();
            // Adaptation sets must appear in input order: the video first, then the two audio
            // files, then the text.
            Assert.Equal(new[] { "video", "audio", "audio", "text" }, sets.Select(s => (string)s.Attribute("contentType")));
            Assert.Equal(new[] { "eng", "deu", "eng" }, sets.Skip(1).Select(s => (string)s.Attribute("lang")));
            Assert.Null(manifest.Root.Element(Mpd + "ProgramInformation"));
            // The manifest must start with an XML comment naming the tool, placed just before the
            // root element.
            Assert.StartsWith("Examplesoft ALSAVEX - Alsavex.MediaProcessing", ((XComment)manifest.Root.PreviousNode).Value);
            Assert.NotEmpty(Directory.GetFiles(_clips.Path("dash"), "*.m4s"));
        }

        [Fact]
        public void ProtectorEncryptsAndPutsThePlayReadyAndWidevineHeadersIntoTheMpd()
        {
            var keyId = Guid.NewGuid();
            var protector = new Protector();
            var protectedFolder = Directory.CreateDirectory(_clips.Path("protected"));

            // The order matters: the key file feeds Encrypt, the encrypted video feeds the
            // packager, and the DRM metadata and segment rewrite work on the packager's output.
            var cryptXml = protector.CreateEncryptionFile(protectedFolder, keyId, new byte[16], Token);
            var encrypted = protector.Encrypt(_clips.File("video.mp4"), cryptXml, _clips.File("protected/video.mp4"), protectedFolder, Token);
            var packaged = Package("dash-protected", "protected/video.mp4");
            var manifest = new FileInfo(packaged.OutputFilePath);
            var updated = protector.UpdateDrmMetadata(manifest, keyId, Token);
            foreach (var segment in Directory.GetFiles(_clips.Path("dash-protected"), "*.m4s"))
                protector.HackEncryptedSegmentsForWidevineIos(segment);

            Assert.Equal("CENC AES-CTR", (string)XDocument.Load(cryptXml.FullName).Root.Attribute("type"));
            Assert.True(encrypted.Success, encrypted.LogOutput);
            // A tenc box, which carries the track's default key ID, shows the file was actually
            // encrypted.
            Assert.True(IndexOf(File.ReadAllBytes(_clips.Path("protected/video.mp4")), "tenc") > 0);
            Assert.True(packaged.Success, packaged.LogOutput);
            Assert.True(updated.Success);
            var sets = XDocument.Load(manifest.FullName).Root.Element(Mpd + "Period").Elements(Mpd + "AdaptationSet").ToList();
            var protection = sets[0].Elements(Mpd + "ContentProtection").ToList();
            // Only the encrypted video set carries protection: the generic cenc entry first, then
            // PlayReady and Widevine.
            Assert.Equal(new[] { "cenc", "MSPR 2.0", "Widevine" }, protection.Select(p => (string)p.Attribute("value")));
            // default_KID must equal the key ID in Guid's default lowercase, hyphenated form.
            Assert.Equal(keyId.ToString(), (string)protection[0].Attribute(XName.Get("default_KID", "urn:mpeg:cenc:2013")));
            // The audio and text were packaged unencrypted, so their sets must carry no
            // ContentProtection.
            Assert.All(sets.Skip(1), clear => Assert.Empty(clear.Elements(Mpd + "ContentProtection")));
        }

        [Fact]
        public void WidevineIosFixRewritesTheSaioOffsetOnlyWhereASencBoxIsPresent()
        {
            var withSenc = Segment(true);
            var withoutSenc = Segment(false);
            var untouched = File.ReadAllBytes(withoutSenc);

            new Protector().HackEncryptedSegmentsForWidevineIos(withSenc);
            new Protector().HackEncryptedSegmentsForWidevineIos(withoutSenc);

            var bytes = File.ReadAllBytes(withSenc);
            // The box size sits in the 4 bytes before the type, so subtracting 4 gives the start
            // of the saio box.
            var saio = IndexOf(bytes, "saio") - 4;
            // The test expects saio to shrink from 32 to 20 bytes.
            Assert.Equal(new byte[] { 0, 0, 0, 20 }, bytes.Skip(saio).Take(4));
            // The expected bytes are version 0 with flags 0, an entry count of 1, and the offset
            // 0x1234 written as 32 bits instead of 64.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 1, 0, 0, 0x12, 0x34 }, bytes.Skip(saio + 8).Take(12));
            // The 12 bytes freed by the shorter saio must become a free box: its size at saio + 20
            // and its type at saio + 24, so later offsets in the file keep their values.
            Assert.Equal("free", System.Text.Encoding.ASCII.GetString(bytes, saio + 24, 4));
            // Without a senc box the file must stay byte for byte unchanged.
            Assert.Equal(untouched, File.ReadAllBytes(withoutSenc));
        }

        private string Segment(bool withSenc)
        {
            var path = _clips.Path($"segment-{withSenc}.m4s");
            using (var writer = new MultiEndianBinaryWriter(File.Create(path), ByteOrder.BigEndian))
            {
                void Box(string type, int size) { writer.Write(size); writer.Write(type.ToCharArray()); }
                // traf is its 8-byte header plus tfhd (16), the optional senc (16) and saio (32):
                // 72 bytes with senc and 56 without.
                var trafSize = 8 + 16 + (withSenc ? 16 : 0) + 32;
                Box("styp", 8);
                Box("moof", 8 + 16 + trafSize);
                Box("mfhd", 16); writer.Write(0); writer.Write(1);
                Box("traf", trafSize);
                Box("tfhd", 16); writer.Write(0); writer.Write(1);
                if (withSenc) { Box("senc", 16); writer.Write(0); writer.Write(0); }
                // saio is version 1 with flags 1 (0x01000001), aux info type cenc with parameter
                // 0, one entry and a 64-bit offset of 0x1234, 32 bytes in all.
                Box("saio", 32); writer.Write(0x01000001); writer.Write("cenc".ToCharArray()); writer.Write(0); writer.Write(1); writer.Write(0x1234L);
                Box("mdat", 8);
            }
            return path;
        }

        private static int IndexOf(byte[] bytes, string type) =>
            System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(bytes).IndexOf(type, StringComparison.Ordinal);

        [Fact]
        public void CpixServiceExtractsTheContentKeysAndRefusesOtherCertificates()
        {
            var keyId = Guid.NewGuid();
            var container = new ContentKeyContainer();
            // The key bytes run from 1 to 16, so the last byte checked below shows the full key
            // came back intact.
            container.ContentKeys.Add(new ContentKey { Id = keyId, Data = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray() });
            var cpix = container.ToCpix(TestCertificates.Recipient, TestCertificates.Signer);

            var element = new CpixService(new Locator(TestCertificates.Recipient)).ExtractCpixElements(cpix).Single();

            Assert.Equal(keyId, element.KeyId);
            Assert.Equal(16, element.ContentKey[15]);
            // A service holding another certificate cannot read the keys encrypted for the
            // recipient and must throw ContractException.
            Assert.Throws<ContractException>(() => new CpixService(new Locator(TestCertificates.Other)).ExtractCpixElements(cpix));
        }

        private class Locator : IX509CertificateLocator
        {
            private readonly X509Certificate2 _certificate;
            public Locator(X509Certificate2 certificate) { _certificate = certificate; }
            /// <summary>
            /// Both methods return the same certificate, which the test helpers are expected to
            /// supply with its private key.
            /// </summary>
            public X509Certificate2 LoadCertificateWithoutPrivateKey() => _certificate;
            public X509Certificate2 LoadCertificateWithPrivateKey() => _certificate;
        }

        [Fact]
        public void ToolsAreKilledOnTimeoutAndCancellation()
        {
            // The CancellationToken is created already cancelled, so cancellation is seen as soon
            // as the tool starts.
            var cancelled = new ProcessingToken(_ => System.Threading.Tasks.Task.FromResult(0), new System.Threading.CancellationToken(true));
            var watch = System.Diagnostics.Stopwatch.StartNew();

            // These tests rely on the Unix tools sleep and ls being on the path.
            Assert.Throws<TimeoutException>(() => Program.Execute("sleep", "30", TimeSpan.FromSeconds(1), Token));
            Assert.Throws<OperationCanceledException>(() => Program.Execute("sleep", "30", TimeSpan.FromMinutes(1), cancelled));
            // Both 30 s sleeps must end early: at least the 1 s timeout, far less than 60 s in
            // total.
            Assert.InRange(watch.Elapsed.TotalSeconds, 1, 10);
            // ls exits with a nonzero code for a missing path, and that must give IsSuccess =
            // false, not an exception.
            Assert.False(Program.Execute("ls", "/nonexistent", TimeSpan.FromMinutes(1), Token).IsSuccess);
        }

        [Fact]
        public void ParsersJudgeFfmpegsSummaryAndFollowItsProgress()
        {
            var encoding = new MpegEncodingCommandLineParser();
            MpegEncodingProgress progress = null;
            encoding.FoundErrorMatchEvent = match => progress = match;
            encoding.StandardErrorReceived("  Duration: 00:02:00.00, start: 0.000000, bitrate: 1000 kb/s");
            encoding.StandardErrorReceived("frame=  750 fps=100 q=28.0 size=    1024kB time=00:00:30.00 bitrate= 279.6kbits/s speed=4x");
            // A duration of 120 s and a time of 30 s give 30 / 120 = 25 percent.
            Assert.Equal((ushort)25, progress.Progress);
            // Progress lines alone do not count as success; only the final per-stream summary
            // does.
            Assert.False(encoding.IsSuccess());
            encoding.StandardErrorReceived("  Output stream #0:0 (video): 150 frames encoded; 150 packets muxed (123456 bytes); ");
            Assert.True(encoding.IsSuccess());

            // The pattern matches only subtitle output summaries, which is what success means for
            // a subtitle extraction.
            var extraction = new SuccessCommandLineParser(@"Output stream .+ \(subtitle\): [0-9]+ frames encoded; [0-9]+ packets muxed \([0-9]+ bytes\)");
            extraction.StandardErrorReceived("  Output stream #0:0 (subtitle): 2 frames encoded; 2 packets muxed (70 bytes); ");
            Assert.True(extraction.IsSuccess());
        }
    }
}
