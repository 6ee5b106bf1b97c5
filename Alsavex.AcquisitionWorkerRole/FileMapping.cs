/*
 * Holds a per-file summary of analysis: name, size and how many streams of each kind became
 * candidates, used in MapFiles' failure message.
 */
namespace Alsavex.AcquisitionWorkerRole
{
    internal class FileMapping
    {
        public long FileSizeInBytes { get; set; }
        public string FileName { get; }
        public bool UsedVideoStream { get; set; }
        public int UsedAudioStreams { get; set; }
        public int UsedSubtitleStreams { get; set; }

        internal FileMapping(string fileName)
        {
            FileName = fileName;
        }
    }
}
