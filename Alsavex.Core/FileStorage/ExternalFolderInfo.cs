namespace Alsavex.Core.FileStorage
{
    /// <summary>
    /// A folder (or container) on an external storage with the size of its files in bytes.
    /// </summary>
    public class ExternalFolderInfo
    {
        public ExternalFolderInfo(string name, long size)
        {
            Name = name;
            Size = size;
        }

        public string Name { get; }
        public long Size { get; }
    }
}
