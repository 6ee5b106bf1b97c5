/*
 * Base for every publisher target. JSON reading is routed through
 * MessagePublisherSettingsConverter, each subclass builds its core settings in
 * GetCoreMessagePublisherSettings, and MapToCoreMessagePublisherSettings wraps that by copying
 * Format onto the result.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Alsavex.Core.Extensions;
using Alsavex.Messages.Core;
using Alsavex.WebApi.Converter;
using Alsavex.WebApi.Security;

namespace Alsavex.WebApi.Models
{
    [JsonConverter(typeof(MessagePublisherSettingsConverter))]
    public abstract class MessagePublisherSettings : ICanHaveProtectedCredentials
    {
        private readonly CredentialsConverter _decryptor;

        [Required]
        public MessagePublisherType Type { get; set; }
        public MessagePublishingFormat Format { get; set; }
        public CredentialsProtectionMode? CredentialsProtection { get; set; }

        protected MessagePublisherSettings()
        {
            // Each instance builds its converter from the global RSA service at construction, so
            // that service must be set before any settings object is created.
            _decryptor = new CredentialsConverter(Global.RsaCryptographicService);
        }

        internal Messages.Core.IMessagePublisherSettings MapToCoreMessagePublisherSettings()
        {
            var core = GetCoreMessagePublisherSettings();
            // The Web API enum is converted to the core enum through its name from ToString, so
            // matching member names are what links the two.
            core.Format = EnumConverter.ConvertToEnum(Format.ToString(), default(Messages.Core.MessagePublishingFormat));
            return core;
        }
        protected internal abstract Messages.Core.IMessagePublisherSettings GetCoreMessagePublisherSettings();

        internal string GetCredentials(string encryptedBase64Credentials)
        {
            // This object's CredentialsProtection, which may be null, is passed along with the
            // Base64 text and decides how it is converted.
            return _decryptor.GetCredentials(encryptedBase64Credentials, CredentialsProtection);
        }
    }
}
