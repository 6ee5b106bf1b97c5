/*
 * Accepts an authorized POST of an encoding job, maps the request model into a SubmitJob command,
 * sends it on Global.Bus and answers 201 Created with a URI built from the job id. Helpers fill in
 * the pieces that need work: storage credentials and the optional AES key and IV go through
 * CredentialsConverter, aspect ratio and per-representation time factors are computed, and the DRM
 * key id and content key come from ContentKeyConverter or fresh random bytes. Video
 * representations and keys are set on the command after it is built, because they read its
 * converted settings. The enums below serialize by name through StringEnumConverter.
 */
using System.Linq;

namespace Alsavex.WebApi.Controllers
{
    [System.Web.Http.RoutePrefix("job")]
    [System.Web.Http.Authorize]
    public class JobController : System.Web.Http.ApiController
    {
        [System.Web.Http.Route("")]
        [System.Web.Http.HttpPost]
        [Alsavex.WebApi.Filters.ValidateModelState]
        [Swashbuckle.Swagger.Annotations.SwaggerResponse(System.Net.HttpStatusCode.Created, "Encoding job created", typeof(Alsavex.WebApi.Models.JobCreatedResponse))]
        [Swashbuckle.Swagger.Annotations.SwaggerResponse(System.Net.HttpStatusCode.BadRequest, "Not all job parameters are valid.", typeof(Alsavex.WebApi.Models.ErrorModel))]
        public System.Web.Http.IHttpActionResult Post([System.Web.Http.FromBody] Alsavex.WebApi.Models.JobModel job)
        {
            // Any exception during mapping, key handling or sending becomes a 400 in the catch
            // below. A null ContentProcessing or storage object, for instance, throws on
            // dereference and yields the generic message.
            try
            {
                // A client-supplied JobId is kept, otherwise a new Guid is made. The same value
                // goes into the command, the Location URI and the response body.
                System.Guid jobId = job.JobId ?? System.Guid.NewGuid();
                // The tenant id comes from the authenticated principal's name, never from the
                // request body.
                string tenantId = base.RequestContext.Principal.Identity.Name;
                Alsavex.WebApi.Models.MediaMappings mediaMappings = job.MediaMappings;
                Alsavex.WebApi.Models.Processing processing = job.ContentProcessing;
                // A missing MessagePublishers list becomes an empty list, while missing audio or
                // subtitle mappings stay null. Each enum is converted by its name, with the second
                // ConvertToEnum argument as the fallback, so a null VideoFormat asks for H264 and
                // a null OptimizeFor asks for Balance.
                Alsavex.Messages.Commands.SubmitJob submitJob = new Alsavex.Messages.Commands.SubmitJob
                {
                    TenantId = tenantId,
                    ExternalId = job.ExternalId,
                    ExternalType = job.ExternalType,
                    ExternalProvider = job.ExternalProvider,
                    MessagePublishers = job.MessagePublishers?.Select((settings, i) => settings.MapToCoreMessagePublisherSettings()).ToList() ?? new System.Collections.Generic.List<Alsavex.Messages.Core.IMessagePublisherSettings>(),
                    JobId = jobId,
                    ContentAcquisition = GetContentLocationSettings(job.ContentAcquisition),
                    ContentPreProcessing = new Alsavex.Messages.Core.ContentPreProcessingSettings
                    {
                        VideoStreamExpression = mediaMappings?.VideoStreamExpression,
                        AudioFileLanguageExpression = mediaMappings?.AudioFileLanguageExpression,
                        SubtitleFileLanguageExpression = mediaMappings?.SubtitleFileLanguageExpression,
                        AudioStreams = mediaMappings?.AudioStreams?.Select((m, i) => new Alsavex.Messages.Core.MediaMapping
                        {
                            Language = m.Language,
                            FileNameExpression = m.FileNameExpression
                        }).ToList(),
                        SubtitleStreams = mediaMappings?.SubtitleStreams?.Select((m, i) => new Alsavex.Messages.Core.MediaMapping
                        {
                            Language = m.Language,
                            FileNameExpression = m.FileNameExpression
                        }).ToList()
                    },
                    ContentProcessing = new Alsavex.Messages.Core.ContentProcessingSettings
                    {
                        OutputFormat = Alsavex.Core.Extensions.EnumConverter.ConvertToEnum<Alsavex.Messages.OutputFormat>(processing.OutputFormat.ToString(), Alsavex.Messages.OutputFormat.Dash),
                        VideoFormat = Alsavex.Core.Extensions.EnumConverter.ConvertToEnum<Alsavex.Messages.Core.VideoFormat>(processing.VideoFormat?.ToString(), Alsavex.Messages.Core.VideoFormat.H264),
                        OptimizeFor = Alsavex.Core.Extensions.EnumConverter.ConvertToEnum<Alsavex.Messages.Core.OptimizeFor>(processing.OptimizeFor?.ToString(), Alsavex.Messages.Core.OptimizeFor.Balance),
                        VideoAspectRatio = GetCalculatedVideoAspectRatio(processing.VideoAspectRatioWidth, processing.VideoAspectRatioHeight),
                        DeleteFilesFromSourceWhenDone = processing.DeleteFilesFromSourceWhenDone
                    },
                    ContentPublishing = GetContentLocationSettings(job.ContentPublishing)
                };
                // This runs after construction because it needs the VideoFormat already converted
                // from the request.
                submitJob.ContentProcessing.VideoRepresentations = GetVideoRepresentations(processing, submitJob.ContentProcessing.VideoFormat);
                // Thumbprints are looked up only when the user's identity implements ITenant;
                // otherwise null is passed on to key conversion.
                System.Collections.Generic.IEnumerable<string> trustedCertificateThumbprints = (base.User?.Identity as Alsavex.Core.Tenant.ITenant)?.GetTrustedCertificateThumbprints();
                SetKeyIdAndContentKey(submitJob.ContentProcessing, processing, trustedCertificateThumbprints);
                // The command is sent before the response is built, so if Send throws the client
                // gets a 400 and no Created result.
                Global.Bus.Send(submitJob);
                // Url.Content resolves the relative "Job/{id}" path against the application root
                // to form the Location header.
                System.Uri uri = new System.Uri(base.Url.Content(string.Format("Job/{0}", submitJob.JobId)));
                return base.Created(uri, new Alsavex.WebApi.Models.JobCreatedResponse
                {
                    JobId = jobId,
                    TenantId = tenantId,
                    ExternalId = job.ExternalId,
                    ExternalType = job.ExternalType,
                    ExternalProvider = job.ExternalProvider
                });
            }
            catch (System.Exception exception)
            {
                // Only exceptions that implement IPublicMessageException expose their text to the
                // caller; every other failure gets the fixed generic message.
                Alsavex.Core.Validation.IPublicMessageException publicMessageException = exception as Alsavex.Core.Validation.IPublicMessageException;
                return base.BadRequest((publicMessageException != null) ? publicMessageException.PublicMessage : "An API error has occurred.");
            }
        }
        /// <summary>
        /// Key material from ContentKeyConverter, derived from DrmProtection, KeyId, ContentKey and
        /// the tenant's thumbprints, takes precedence. If it returns null and UseDrmProtection is
        /// set, a random key is generated instead. If neither applies, KeyId and Base64ContentKey
        /// are left unset.
        /// </summary>
        private void SetKeyIdAndContentKey(Alsavex.Messages.Core.ContentProcessingSettings contentProcessing, Alsavex.WebApi.Models.Processing processing, System.Collections.Generic.IEnumerable<string> trustedThumbprints)
        {
            Alsavex.WebApi.Security.ContentKeyConverter contentKeyConverter = new Alsavex.WebApi.Security.ContentKeyConverter(Global.RsaCryptographicService, Global.CpixService);
            Alsavex.WebApi.Security.KeyMaterial keyMaterial = contentKeyConverter.GetKeyMaterial(processing.DrmProtection, processing.KeyId, processing.ContentKey, trustedThumbprints);
            if (keyMaterial != null)
            {
                // The converter's key is checked against a length of 16 before use, matching the
                // size of the generated key below.
                Alsavex.Core.Validation.Validator.Contract.ValidateLength(keyMaterial.ContentKey, "ContentKey", 16, null, null, null);
                contentProcessing.KeyId = keyMaterial.KeyId;
                contentProcessing.Base64ContentKey = System.Convert.ToBase64String(keyMaterial.ContentKey);
                return;
            }
            if (processing.UseDrmProtection)
            {
                System.Guid? keyId = processing.KeyId;
                // A caller-supplied KeyId is reused with the generated key; without one, a new
                // Guid identifies it.
                contentProcessing.KeyId = (keyId == null) ? System.Guid.NewGuid() : keyId.GetValueOrDefault();
                // The 16 bytes come from a cryptographic random generator, and their base64 form
                // is 24 characters.
                byte[] key = new byte[16];
                using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                {
                    rng.GetBytes(key);
                }
                contentProcessing.Base64ContentKey = System.Convert.ToBase64String(key);
                return;
            }
        }
        /// <summary>
        /// Both dimensions are required; width 16 and height 9 give about 1.778, and either one
        /// null gives null. A zero height does not throw, because double division yields Infinity,
        /// or NaN for 0/0.
        /// </summary>
        private static double? GetCalculatedVideoAspectRatio(double? width, double? height)
        {
            return width.HasValue && height.HasValue ? width.GetValueOrDefault() / height.GetValueOrDefault() : default(double?);
        }
        /// <summary>
        /// Used for both acquisition and publishing storage. The secret is passed through
        /// CredentialsConverter together with the storage's CredentialsProtection, and the provider
        /// name falls back to Ftps.
        /// </summary>
        private static Alsavex.Messages.Core.ContentLocationSettings GetContentLocationSettings(Alsavex.WebApi.Models.Storage storage)
        {
            Alsavex.WebApi.Security.CredentialsConverter credentialsConverter = new Alsavex.WebApi.Security.CredentialsConverter(Global.RsaCryptographicService);
            string credentialsSecret = credentialsConverter.GetCredentialsSecret(storage.CredentialsSecret, storage.CredentialsProtection);
            Alsavex.Messages.Core.ContentLocationSettings contentLocationSettings = new Alsavex.Messages.Core.ContentLocationSettings
            {
                Provider = Alsavex.Core.Extensions.EnumConverter.ConvertToEnum<Alsavex.Messages.StorageProvider>(storage.Provider.ToString(), Alsavex.Messages.StorageProvider.Ftps),
                UriPath = storage.UriPath,
                CredentialsName = storage.CredentialsName,
                CredentialsSecret = credentialsSecret
            };
            // AES settings exist only on AcquisitionStorage. The key and IV are copied only when
            // both are non-empty; if either is missing, neither is set.
            Alsavex.WebApi.Models.AcquisitionStorage acquisitionStorage = storage as Alsavex.WebApi.Models.AcquisitionStorage;
            if (!(string.IsNullOrEmpty(acquisitionStorage?.Base64AesKey) || string.IsNullOrEmpty(acquisitionStorage.Base64AesIv)))
            {
                contentLocationSettings.Base64AesKey = credentialsConverter.GetCredentialsSecret(acquisitionStorage.Base64AesKey, storage.CredentialsProtection);
                // If converting the IV throws CryptographicException, the raw request value is
                // used instead. The key has no such fallback, so a failure there reaches Post's
                // catch and becomes a 400.
                try
                {
                    contentLocationSettings.Base64AesIv = credentialsConverter.GetCredentialsSecret(acquisitionStorage.Base64AesIv, storage.CredentialsProtection);
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    contentLocationSettings.Base64AesIv = acquisitionStorage.Base64AesIv;
                }
            }
            return contentLocationSettings;
        }
        private static System.Collections.Generic.List<Alsavex.Messages.Core.VideoRepresentation> GetVideoRepresentations(Alsavex.WebApi.Models.Processing processing, Alsavex.Messages.Core.VideoFormat videoFormat)
        {
            // With no representations requested, the defaults for the chosen video format are
            // used.
            if (processing.VideoRepresentations == null || processing.VideoRepresentations.Count == 0)
            {
                return new Alsavex.Core.MediaProcessing.VideoRepresentations().Get(videoFormat).ToList();
            }
            // Each TimeFactor is its bitrate divided by the lowest requested bitrate. For example,
            // 800, 1600 and 3200 kbps give factors of 1, 2 and 4. A minimum of 0 makes the decimal
            // division throw DivideByZeroException, which Post turns into a 400.
            decimal minBitrate = processing.VideoRepresentations.Min(rep => rep.BitrateInKbps);
            return processing.VideoRepresentations.Select(delegate (Alsavex.WebApi.Models.TargetVideoRepresentation representation)
            {
                return new Alsavex.Messages.Core.VideoRepresentation
                {
                    BitrateInKbps = representation.BitrateInKbps,
                    Width = representation.Width,
                    Height = representation.Height,
                    TimeFactor = representation.BitrateInKbps / minBitrate
                };
            }).ToList();
        }
    }
}
namespace Alsavex.WebApi.Models
{
    /// <summary>
    /// Serialized by name rather than by number, as are the other enums in this namespace.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum DrmMode
    {
        None,
        Base64Key,
        CertificateEncryptedBase64Key,
        Base64Cpix
    }
    public interface ICanHaveProtectedCredentials
    {
        /// <summary>
        /// Nullable. GetContentLocationSettings passes this value to CredentialsConverter with each
        /// secret, including the AES key and IV.
        /// </summary>
        Alsavex.WebApi.Security.CredentialsProtectionMode? CredentialsProtection { get; set; }
    }
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum MessagePublisherType
    {
        AzureServiceBusQueue,
        AzureServiceBusTopics,
        AzureStorageQueue,
        Ftps
    }
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum MessagePublishingFormat
    {
        Json,
        Text
    }
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum OptimizeFor
    {
        Speed,
        Balance,
        Quality
    }
    /// <summary>
    /// Dash is the only member, and it is also the fallback Post passes when converting
    /// OutputFormat.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum OutputFormat
    {
        Dash
    }
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum StorageType
    {
        Ftps,
        Fasp,
        AzureBlob
    }
    /// <summary>
    /// Post converts this by its name into the message-side VideoFormat, with H264 as the fallback.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum VideoFormat
    {
        H264,
        H265
    }
}
namespace Alsavex.WebApi.Security
{
    /// <summary>
    /// GetContentLocationSettings hands this to CredentialsConverter along with the credentials
    /// secret and the AES values.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum CredentialsProtectionMode
    {
        Unencrypted,
        Encrypted
    }
}
namespace Alsavex.WebApi.Swagger
{
    /// <summary>
    /// IsOfType tests whether an implementation applies to a given type, and GetExample returns the
    /// sample object for that type.
    /// </summary>
    public interface IApiExample
    {
        bool IsOfType(System.Type testType);
        object GetExample();
    }
}
