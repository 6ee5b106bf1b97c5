namespace Alsavex.Core.Configuration
{
    /// <summary>
    /// Source of all settings read by AlsavexConfigurationManager; swapping it changes where every
    /// setting comes from.
    /// </summary>
    public interface IConfigurationStrategy
    {
        string GetAzureStorageConnection();
        string GetRijndaelEncryptionKey();
        string GetOldRijndaelEncryptionKey();
        int GetRijndaelEncryptionKeyCurrentVersion();
        string GetWorkingStorage();
        string GetDeploymentEnvironmentName();
        string GetCertificateThumbprint();    
    }
}
