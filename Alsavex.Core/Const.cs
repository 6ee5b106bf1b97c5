namespace Alsavex
{
    /// <summary>
    /// Names of the folders that a job's intermediate files take in blob storage, under
    /// "tenant/jobId/".
    /// </summary>
    public static class Const
    {
        public const string BlobPreparedFolder = "prepared";
        public const string BlobEncodedVideoFolder = "encoded-video";
        public const string BlobEncodedAudioFolder = "encoded-audio";
    }
}
