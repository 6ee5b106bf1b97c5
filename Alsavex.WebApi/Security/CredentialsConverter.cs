/*
 * Turns credentials that may arrive RSA-encrypted and base64-encoded into plain UTF-8 text using
 * the injected RSA service; plain input is returned unchanged.
 */
using Alsavex.Core.Encryption;
using System;
using System.Text;

namespace Alsavex.WebApi.Security
{
  internal class CredentialsConverter
  {
    private readonly RsaCryptographicService _rsaCryptographicService;

    internal CredentialsConverter(RsaCryptographicService rsaCryptographicService)
    {
      _rsaCryptographicService = rsaCryptographicService;
    }

    /// <summary>
    /// Decrypts only when the mode is exactly Encrypted; a null mode, like Unencrypted, returns the
    /// input as is.
    /// </summary>
    internal string GetCredentials(string possiblyEncryptedBase64Credentials, CredentialsProtectionMode? protectionMode)
    {
      if (protectionMode != CredentialsProtectionMode.Encrypted)
        return possiblyEncryptedBase64Credentials;

      var encryptedBaseCredentials = Convert.FromBase64String(possiblyEncryptedBase64Credentials);
      var credentials = _rsaCryptographicService.Decrypt(encryptedBaseCredentials);
      return Encoding.UTF8.GetString(credentials);
    }

    /// <summary>
    /// Unlike GetCredentials, only null and Unencrypted count as plain text here; any other mode
    /// value is base64-decoded and decrypted.
    /// </summary>
    internal string GetCredentialsSecret(string encodedCredentials, CredentialsProtectionMode? protection)
    {
      if (protection == null || protection == CredentialsProtectionMode.Unencrypted)
        return encodedCredentials;

      var encryptedCredentials = Convert.FromBase64String(encodedCredentials);
      var credentials = _rsaCryptographicService.Decrypt(encryptedCredentials);
      return Encoding.UTF8.GetString(credentials);
    }
  }
}
