/*
 * Base for saga data that keeps selected values as encrypted strings. Derived classes pass a value
 * through SetSetting, which serializes it to JSON with Json.NET and encrypts that text, and read
 * it back through GetSetting, which decrypts and deserializes it. SetEncryptionService must be
 * called on each instance before either of them, or both throw InvalidOperationException.
 */
using Newtonsoft.Json;
using Alsavex.Core.Encryption;
using global::NServiceBus.Saga;
using System;

namespace Alsavex.Core.NServiceBus
{
    public abstract class EncryptedSagaData : ContainSagaData
    {
        /// <summary>
        /// Set only through SetEncryptionService and null until then.
        /// </summary>
        RijndaelStringEncryptionService _encryptionService;

        public void SetEncryptionService(RijndaelStringEncryptionService service)
        {
            _encryptionService = service;
        }

        protected T GetSetting<T>(string value)
        {
            if (_encryptionService == null)
            {
                throw new InvalidOperationException("The EncryptionService property must be initialized before reading the encrypted saga data.");
            }

            var decryptedSetting = _encryptionService.Decrypt(value);
            return JsonConvert.DeserializeObject<T>(decryptedSetting);
        }

        protected string SetSetting<T>(T value)
        {
            if (_encryptionService == null)
            {
                throw new InvalidOperationException("The EncryptionService property must be initialized before writing the encrypted saga data.");
            }

            var settingAsJson = JsonConvert.SerializeObject(value);
            return _encryptionService.Encrypt(settingAsJson);
        }
    }
}
