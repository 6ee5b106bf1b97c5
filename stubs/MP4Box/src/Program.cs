// Stand-in for GPAC's MP4Box command (not served by Debian): the -lang, -crypt and -dash command lines Alsavex builds, handed on to Debian's ffmpeg.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace MP4Box
{
    static class Program
    {
        static readonly string[] OptionsWithValue = { "-lang", "-crypt", "-out", "-tmp", "-dash", "-dash-strict", "-profile", "-bs-switching", "-logs" };
        static readonly XNamespace Mpd = "urn:mpeg:dash:schema:mpd:2011";
        static readonly XNamespace Cenc = "urn:mpeg:cenc:2013";

        static int Main(string[] args)
        {
            try
            {
                var inputs = Inputs(args);
                if (inputs.Count == 0)
                    throw new ArgumentException("no input file");
                if (Value(args, "-crypt") != null)
                    return Encrypt(Value(args, "-crypt"), inputs[0], Value(args, "-out") ?? inputs[0]);
                if (Value(args, "-lang") != null)
                    return SetLanguage(Value(args, "-lang"), inputs[0]);
                if (Value(args, "-dash-strict") != null || Value(args, "-dash") != null)
                    return Dash(inputs, Value(args, "-out"), int.Parse(Value(args, "-dash-strict") ?? Value(args, "-dash"), CultureInfo.InvariantCulture));
                throw new ArgumentException("unsupported command line: " + string.Join(" ", args));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error: " + ex.Message);
                return 1;
            }
        }

        static string Value(string[] args, string option)
        {
            var i = Array.IndexOf(args, option);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }

        static List<string> Inputs(string[] args)
        {
            var inputs = new List<string>();
            for (var i = 0; i < args.Length; i++)
            {
                if (OptionsWithValue.Contains(args[i]))
                    i++;
                else if (!args[i].StartsWith("-"))
                    inputs.Add(args[i]);
            }
            return inputs;
        }

        /// <summary>CENC AES-CTR with the key and KID of the GPACDRM file's CrypTrack.</summary>
        static int Encrypt(string cryptXml, string input, string output)
        {
            var key = XDocument.Load(cryptXml).Descendants("CrypTrack").Elements("key").First();
            var kid = Hex(key.Attribute("KID").Value);
            var value = Hex(key.Attribute("value").Value);
            return FfmpegInPlace(input, output, $"-map 0 -c copy -encryption_scheme cenc-aes-ctr -encryption_key {value} -encryption_kid {kid}");
        }

        /// <summary>
        /// Sets the language of every track in its media header (mdhd), in place; two-letter codes become the
        /// three-letter codes MP4 stores.
        /// </summary>
        static int SetLanguage(string language, string file)
        {
            language = language.Substring(language.IndexOf('=') + 1);
            if (language.Length == 2)
            {
                try { language = new CultureInfo(language).ThreeLetterISOLanguageName; }
                catch (CultureNotFoundException) { }
            }
            if (language.Length != 3)
                throw new ArgumentException("unknown language " + language);
            var packed = (language[0] - 0x60) << 10 | (language[1] - 0x60) << 5 | (language[2] - 0x60);
            using (var stream = File.Open(file, FileMode.Open, FileAccess.ReadWrite))
            {
                var moov = ReadMoov(stream, out var moovOffset);
                foreach (var i in FindBoxes(moov, "mdhd"))
                {
                    // After version and flags come the creation and modification times, timescale and duration:
                    // 4 bytes each in version 0, times and duration 8 bytes in version 1.
                    stream.Position = moovOffset + i + 12 + (moov[i + 8] == 1 ? 28 : 16);
                    stream.Write(new[] { (byte)(packed >> 8), (byte)packed }, 0, 2);
                }
            }
            return 0;
        }

        static int FfmpegInPlace(string input, string output, string arguments)
        {
            var temp = output + ".tmp" + Path.GetExtension(output);
            // ffmpeg draws a new IV on every run. An AAC track whose first encrypted sample happens to start like an
            // ADTS header (one run in 4096) is taken for ADTS by ffmpeg in the DASH step, which then refuses it or cuts
            // the supposed header off the sample, so it is encrypted anew.
            int exitCode;
            do
                exitCode = Run("ffmpeg", $"-v error -y -i \"{input}\" {arguments} -f mp4 \"{temp}\"", null);
            while (exitCode == 0 && StartsLikeAdts(temp));
            if (exitCode != 0)
            {
                File.Delete(temp);
                Console.Error.WriteLine($"Error: ffmpeg failed with exit code {exitCode}");
                return exitCode;
            }
            File.Delete(output);
            File.Move(temp, output);
            return 0;
        }

        /// <summary>Whether the first audio sample starts with the ADTS syncword (12 set bits).</summary>
        static bool StartsLikeAdts(string file)
        {
            var output = new StringBuilder();
            Run("ffprobe", $"-v fatal -select_streams a:0 -read_intervals %+#1 -show_entries packet=pos -of default=nw=1:nk=1 \"{file}\"", output);
            if (!long.TryParse(output.ToString().Trim(), out var position))
                return false;
            using (var stream = File.OpenRead(file))
            {
                stream.Position = position;
                return stream.ReadByte() == 0xFF && (stream.ReadByte() & 0xF0) == 0xF0;
            }
        }

        /// <summary>
        /// DASH live profile: video files in one AdaptationSet, each audio file in its own, TTML subtitle files as
        /// sidecar documents. Encrypted input keeps its samples as they are and is signalled by a ContentProtection
        /// element carrying its default KID.
        /// </summary>
        static int Dash(List<string> inputs, string manifest, int segmentMilliseconds)
        {
            if (manifest == null)
                throw new ArgumentException("-out is required");
            var outputDirectory = Path.GetDirectoryName(Path.GetFullPath(manifest));
            Directory.CreateDirectory(outputDirectory);

            var media = new List<Track>();
            var texts = new List<Track>();
            foreach (var input in inputs)
            {
                var track = Probe(input);
                (track.Type == "text" ? texts : media).Add(track);
            }
            if (media.Count == 0)
                throw new ArgumentException("no audio or video input");

            var sets = new List<List<int>>();
            var videos = Enumerable.Range(0, media.Count).Where(i => media[i].Type == "video").ToList();
            if (videos.Count > 0)
                sets.Add(videos);
            sets.AddRange(Enumerable.Range(0, media.Count).Where(i => media[i].Type == "audio").Select(i => new List<int> { i }));

            var arguments = new StringBuilder("-v error -y");
            foreach (var track in media)
                arguments.Append($" -i \"{track.File}\"");
            for (var i = 0; i < media.Count; i++)
                arguments.Append($" -map {i}:0");
            arguments.Append($" -c copy -f dash -seg_duration {segmentMilliseconds / 1000.0:0.###} -use_template 1 -use_timeline 0");
            arguments.Append(" -init_seg_name \"stream$RepresentationID$_dashinit.mp4\" -media_seg_name \"stream$RepresentationID$_dash$Number$.m4s\"");
            arguments.Append(" -adaptation_sets \"" + string.Join(" ", sets.Select((s, i) => $"id={i},streams={string.Join(",", s)}")) + "\"");
            arguments.Append($" \"{manifest}\"");
            // ffmpeg reports every encrypted sample it cannot parse, so for encrypted input only the last lines of its
            // error output, where its refusal stands, are passed on, and only when it fails.
            var exitCode = Run("ffmpeg", arguments.ToString(), null, media.Any(t => t.DefaultKid != null) ? 10 : 0);
            if (exitCode != 0)
            {
                Console.Error.WriteLine($"Error: ffmpeg failed with exit code {exitCode}");
                return exitCode;
            }

            var document = XDocument.Load(manifest);
            var period = document.Root.Element(Mpd + "Period");
            foreach (var adaptationSet in period.Elements(Mpd + "AdaptationSet").ToList())
            {
                var kid = adaptationSet.Elements(Mpd + "Representation")
                    .Select(r => media[int.Parse(r.Attribute("id").Value)].DefaultKid).FirstOrDefault(k => k != null);
                if (kid != null)
                    adaptationSet.AddFirst(new XElement(Mpd + "ContentProtection",
                        new XAttribute("schemeIdUri", "urn:mpeg:dash:mp4protection:2011"), new XAttribute("value", "cenc"),
                        new XAttribute(XNamespace.Xmlns + "cenc", Cenc), new XAttribute(Cenc + "default_KID", kid)));
            }

            var id = media.Count;
            foreach (var text in texts)
            {
                var documentName = Path.GetFileNameWithoutExtension(text.File) + ".ttml";
                exitCode = Run("ffmpeg", $"-v error -y -i \"{text.File}\" -map 0:0 -c copy -f data \"{Path.Combine(outputDirectory, documentName)}\"", null);
                if (exitCode != 0)
                {
                    Console.Error.WriteLine($"Error: cannot read the subtitles of {text.File}");
                    return exitCode;
                }
                period.Add(new XElement(Mpd + "AdaptationSet",
                    new XAttribute("id", id), new XAttribute("contentType", "text"), new XAttribute("mimeType", "application/ttml+xml"), new XAttribute("lang", text.Language),
                    new XElement(Mpd + "Role", new XAttribute("schemeIdUri", "urn:mpeg:dash:role:2011"), new XAttribute("value", "subtitle")),
                    new XElement(Mpd + "Representation", new XAttribute("id", id), new XAttribute("bandwidth", 0),
                        new XElement(Mpd + "BaseURL", documentName))));
                id++;
            }

            if (document.Root.Element(Mpd + "ProgramInformation") == null)
                document.Root.AddFirst(new XElement(Mpd + "ProgramInformation"));
            var now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            document.Root.AddBeforeSelf(new XComment($" MPD file generated by the MP4Box stand-in at {now} "));
            Console.WriteLine($"[DASH] Generating MPD at time {now}");
            // Unindented, so the comment stands right before the MPD element.
            document.Save(manifest, SaveOptions.DisableFormatting);
            return 0;
        }

        class Track
        {
            public string File;
            public string Type;
            public string Language = "und";
            public string DefaultKid;
        }

        static Track Probe(string file)
        {
            var output = new StringBuilder();
            if (Run("ffprobe", $"-v fatal -select_streams 0 -show_entries stream=codec_type,codec_tag_string:stream_tags=language -of default=nw=1 \"{file}\"", output) != 0)
                throw new InvalidDataException("cannot read " + file);
            var values = output.ToString().Split('\n').Select(l => l.Trim().Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.First()[1]);
            var track = new Track { File = file, DefaultKid = ReadDefaultKid(file) };
            values.TryGetValue("codec_type", out track.Type);
            if (values.TryGetValue("codec_tag_string", out var tag) && tag == "stpp")
                track.Type = "text";
            if (values.TryGetValue("TAG:language", out var language))
                track.Language = language;
            if (track.Type != "video" && track.Type != "audio" && track.Type != "text")
                throw new InvalidDataException($"unsupported track type '{track.Type}' in {file}");
            return track;
        }

        /// <summary>The default KID of the track encryption box (moov/.../tenc), null for clear files.</summary>
        static string ReadDefaultKid(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                var moov = ReadMoov(stream, out _);
                foreach (var i in FindBoxes(moov, "tenc"))
                {
                    var kid = new byte[16];
                    Array.Copy(moov, i + 16, kid, 0, 16);
                    return new Guid(BitConverter.ToString(kid).Replace("-", "")).ToString();
                }
                return null;
            }
        }

        /// <summary>The moov box and its offset in the file; its children are searched by type.</summary>
        static byte[] ReadMoov(Stream stream, out long offset)
        {
            var header = new byte[16];
            while (stream.Read(header, 0, 8) == 8)
            {
                long size = (uint)(header[0] << 24 | header[1] << 16 | header[2] << 8 | header[3]);
                var headerSize = 8;
                if (size == 1)
                {
                    stream.Read(header, 8, 8);
                    size = 0;
                    for (var i = 8; i < 16; i++)
                        size = size << 8 | header[i];
                    headerSize = 16;
                }
                else if (size == 0)
                    size = stream.Length - stream.Position + 8;
                if (Encoding.ASCII.GetString(header, 4, 4) == "moov")
                {
                    offset = stream.Position - headerSize;
                    var moov = new byte[size];
                    stream.Position = offset;
                    stream.Read(moov, 0, moov.Length);
                    return moov;
                }
                stream.Position += size - headerSize;
            }
            throw new InvalidDataException("no moov box");
        }

        /// <summary>Start offsets (at the size field) of the boxes of a type.</summary>
        static IEnumerable<int> FindBoxes(byte[] data, string type)
        {
            for (var i = 4; i + 4 <= data.Length; i++)
                if (data[i] == type[0] && data[i + 1] == type[1] && data[i + 2] == type[2] && data[i + 3] == type[3])
                    yield return i - 4;
        }

        static string Hex(string value)
        {
            return value.StartsWith("0x") ? value.Substring(2) : value;
        }

        /// <summary>
        /// Runs a tool, passing its error output on, or with errorLines only its last that many lines and only when it
        /// fails; standard output is captured when asked, else passed on.
        /// </summary>
        static int Run(string tool, string arguments, StringBuilder output, int errorLines = 0)
        {
            var startInfo = new ProcessStartInfo(tool, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = output != null,
                RedirectStandardError = errorLines > 0
            };
            var lastErrors = new Queue<string>();
            using (var process = Process.Start(startInfo))
            {
                process.ErrorDataReceived += (sender, e) =>
                {
                    if (e.Data == null)
                        return;
                    lastErrors.Enqueue(e.Data);
                    if (lastErrors.Count > errorLines)
                        lastErrors.Dequeue();
                };
                if (errorLines > 0)
                    process.BeginErrorReadLine();
                if (output != null)
                    output.Append(process.StandardOutput.ReadToEnd());
                process.WaitForExit();
                if (process.ExitCode != 0)
                    foreach (var line in lastErrors)
                        Console.Error.WriteLine(line);
                return process.ExitCode;
            }
        }
    }
}
