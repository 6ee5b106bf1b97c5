using System;

namespace Alsavex.Core.IO
{
    /// <summary>
    /// A file on an external storage; size and time are null when the server does not tell them.
    /// </summary>
    public class ExternalFileInfo
    {
        public ExternalFileInfo(string fullRelativeFilePath, long? size, DateTime? modified)
        {
            FullRelativeFilePath = fullRelativeFilePath;
            Size = size;
            Modified = modified;
        }

        public string FullRelativeFilePath { get; }
        public long? Size { get; }
        public DateTime? Modified { get; }
    }
}
