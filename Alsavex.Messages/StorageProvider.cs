namespace Alsavex.Messages
{
    public enum StorageProvider
    {
        /// <summary>
        /// 0x0000
        /// </summary>
        Ftps,
        /// <summary>
        /// 0x0001
        /// </summary>
        Fasp,
        /// <summary>
        /// 0x0002
        /// </summary>
        AzureBlob
    }
}
