/*
 * Integration tests drive the web API over HTTP against a site hosted locally by bash scripts.
 * WebSite is a class fixture: its constructor runs the start script with fixed ports and a run
 * directory, its HttpClient is shared by every test in the class, and Dispose closes the client
 * and then runs the stop script. Each test goes through Send, which adds the Tenant-Auth header
 * and a JSON body, then blocks for the status and body. Job builds a default job payload whose
 * acquisition or processing section a test can replace. Encrypt and Cpix build secrets and content
 * keys from the certificates in the Files folder under Root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Alsavex.Tests.Jobs;
using Calsato.Security.Containers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Alsavex.Tests.WebApi
{
    /// <summary>
    /// The site as scripts/web-start hosts it (nginx, fastcgi-mono-server4, Azurite), on its own ports.
    /// </summary>
    public sealed class WebSite : IDisposable
    {
        /// <summary>
        /// Default key Send puts in the Tenant-Auth header; the posting test expects the site to
        /// map it to the tenant "tenant1".
        /// </summary>
        public const string TenantKey = "2e545e0b-31cd-4b4c-a702-2d583f0b59f0";
        /// <summary>
        /// Found by walking up from the test binaries' directory to the first one holding
        /// Alsavex.sln; the scripts and the Files folder are resolved against it.
        /// </summary>
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        /// <summary>
        /// Port 8097 must match WEB_PORT passed to the scripts in Run, or the client talks to
        /// nothing.
        /// </summary>
        public readonly HttpClient Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8097/") };

        public WebSite()
        {
            // Blocks until web-start exits; a nonzero exit code fails the fixture, so no test in
            // the class runs against a half-started site.
            Run("scripts/web-start");
        }

        public void Dispose()
        {
            Client.Dispose();
            // The client is disposed before the stop script runs, so no request is still using the
            // site when it goes down.
            Run("scripts/web-stop");
        }

        /// <summary>
        /// Loads a file from Root/Files with an empty password; the same call serves public-only
        /// .cer files and .pfx files whose private key signs CPIX documents.
        /// </summary>
        public static X509Certificate2 FilesCertificate(string name) =>
            new X509Certificate2(Path.Combine(Root, "Files", name), string.Empty, X509KeyStorageFlags.Exportable);

        private static void Run(string script)
        {
            // The script path is relative to Root because it is the working directory;
            // UseShellExecute must be false for EnvironmentVariables to be passed.
            var startInfo = new ProcessStartInfo("bash", script) { WorkingDirectory = Root, UseShellExecute = false };
            startInfo.EnvironmentVariables["WEB_PORT"] = "8097";
            startInfo.EnvironmentVariables["WEB_FASTCGI_PORT"] = "9097";
            // A run directory of its own, so the test site's files stay apart from other runs of
            // the same scripts.
            startInfo.EnvironmentVariables["WEB_RUN_DIR"] = Path.Combine(Root, ".run", "web-tests");
            using (var process = Process.Start(startInfo))
            {
                // Waits with no timeout, so a script that hangs hangs the test run.
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, script + " failed");
            }
        }

        /// <summary>
        /// TrimEnd('/') makes "/a/b/" give "/a" rather than "/a/b", so each step really moves one
        /// level up.
        /// </summary>
        private static string FindRoot(string directory) =>
            File.Exists(Path.Combine(directory, "Alsavex.sln")) ? directory : FindRoot(Path.GetDirectoryName(directory.TrimEnd('/')));
    }

    /// <summary>
    /// xUnit creates both fixtures once for the class; only WebSite is injected, JobsRoleFixture
    /// lives alongside it for the class's lifetime.
    /// </summary>
    public class WebApiTests : IClassFixture<WebSite>, IClassFixture<JobsRoleFixture>
    {
        private readonly WebSite _site;

        public WebApiTests(WebSite site)
        {
            _site = site;
        }

        /// <summary>
        /// A null key omits the Authorization header entirely, unlike an unknown key; the raw
        /// response is returned too so tests can read headers such as Location.
        /// </summary>
        private (HttpStatusCode Status, string Body, HttpResponseMessage Response) Send(HttpMethod method, string path, JObject job = null, string key = WebSite.TenantKey)
        {
            var request = new HttpRequestMessage(method, path);
            if (key != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Tenant-Auth", key);
            if (job != null)
                request.Content = new StringContent(job.ToString(), Encoding.UTF8, "application/json");
            // Error statuses do not throw here, since nothing checks for success, so tests can
            // assert on 400 and 401 answers.
            var response = _site.Client.SendAsync(request).Result;
            return (response.StatusCode, response.Content.ReadAsStringAsync().Result, response);
        }

        /// <summary>
        /// Anonymous-object property names become the JSON property names; publishing and
        /// ExternalId are always the same unless a test edits the returned JObject.
        /// </summary>
        private static JObject Job(object processing = null, object acquisition = null) => JObject.FromObject(new
        {
            ExternalId = "movie-1",
            ContentAcquisition = acquisition ?? new { Provider = "AzureBlob", UriPath = "http://127.0.0.1:10000/devstoreaccount1/in" },
            ContentProcessing = processing ?? new { OutputFormat = "Dash", DrmProtection = "None" },
            ContentPublishing = new { Provider = "AzureBlob", UriPath = "http://127.0.0.1:10000/devstoreaccount1/out" }
        });

        /// <summary>
        /// RSA-OAEP with SHA-1 under the public key of the service certificate, base64 encoded, for
        /// the site to decrypt with its private key.
        /// </summary>
        private static string Encrypt(byte[] data)
        {
            using (var rsa = WebSite.FilesCertificate("alsavex-service.cer").GetRSAPublicKey())
                return Convert.ToBase64String(rsa.Encrypt(data, RSAEncryptionPadding.OaepSHA1));
        }

        /// <summary>
        /// Wraps one 16-byte content key under the given id in a container, converts it to CPIX
        /// with the service certificate and the given signer, and base64-encodes the UTF-8 text.
        /// </summary>
        private static string Cpix(X509Certificate2 signer, Guid keyId)
        {
            var container = new ContentKeyContainer();
            container.ContentKeys.Add(new ContentKey { Id = keyId, Data = new byte[16] });
            var cpix = container.ToCpix(WebSite.FilesCertificate("alsavex-service.cer"), signer);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(cpix));
        }

        [Fact]
        public void PostJob_ReachesTheJobsSaga_WhoseReportEveryReportingRouteAnswers()
        {
            var (status, body, response) = Send(HttpMethod.Post, "job", Job());

            Assert.Equal(HttpStatusCode.Created, status);
            var created = JObject.Parse(body);
            var jobId = (string)created["JobId"];
            Assert.Equal("tenant1", (string)created["TenantId"]);
            Assert.Equal("movie-1", (string)created["ExternalId"]);
            // The Location header must point at the created job, ending in /Job/ followed by the
            // returned id.
            Assert.EndsWith("/Job/" + jobId, response.Headers.Location.ToString());

            // The saga fails the job at pre-validation (the source names no storage account) and reports it finished.
            var report = Send(HttpMethod.Get, "reporting/" + jobId);
            // Polls up to 120 times at 500 ms, about one minute, until the saga has written a
            // report.
            for (var i = 0; i < 120 && report.Status != HttpStatusCode.OK; i++)
            {
                System.Threading.Thread.Sleep(500);
                report = Send(HttpMethod.Get, "reporting/" + jobId);
            }
            Assert.True(report.Status == HttpStatusCode.OK, "No report for job " + jobId);
            // The finish time supplies the year and month for the monthly route, for example
            // reporting/2024/3 with the month unpadded.
            var finished = (DateTimeOffset)JObject.Parse(report.Body)["JobFinishedTime"];
            Assert.Contains(JArray.Parse(Send(HttpMethod.Get, "reporting").Body), r => (string)r["JobId"] == jobId);
            Assert.Contains(JArray.Parse(Send(HttpMethod.Get, $"reporting/{finished.Year}/{finished.Month}").Body), r => (string)r["JobId"] == jobId);
            // An unknown job id and a month with no jobs both answer 404 rather than an empty
            // result.
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, "reporting/" + Guid.NewGuid()).Status);
            Assert.Equal(HttpStatusCode.NotFound, Send(HttpMethod.Get, "reporting/1999/1").Status);
        }

        [Theory]
        [InlineData("Base64Key")]
        [InlineData("CertificateEncryptedBase64Key")]
        [InlineData("Base64Cpix")]
        public void PostJob_TakesTheContentKeyOfEachDrmMode(string drmMode)
        {
            var key = new byte[16];
            // Each mode carries the same 16-byte key in its own form: plain base64, RSA-encrypted
            // for the service, or a CPIX document signed with the tenant's trusted signing
            // certificate.
            var contentKey = drmMode == "Base64Key" ? Convert.ToBase64String(key)
                : drmMode == "CertificateEncryptedBase64Key" ? Encrypt(key)
                : Cpix(WebSite.FilesCertificate("tenant-trusted-signing.pfx"), Guid.NewGuid());

            var (status, body, _) = Send(HttpMethod.Post, "job", Job(new { OutputFormat = "Dash", DrmProtection = drmMode, KeyId = Guid.NewGuid(), ContentKey = contentKey }));

            // The response body becomes the failure message, so a rejection shows the site's
            // reason.
            Assert.True(status == HttpStatusCode.Created, body);
        }

        [Fact]
        public void PostJob_DecryptsEncryptedCredentials()
        {
            // Secret encrypted with the service certificate; the site must decrypt it to accept
            // the job.
            var acquisition = new { Provider = "Ftps", UriPath = "ftps://127.0.0.1/in", CredentialsName = "user", CredentialsSecret = Encrypt(Encoding.UTF8.GetBytes("secret")), CredentialsProtection = "Encrypted" };
            Assert.Equal(HttpStatusCode.Created, Send(HttpMethod.Post, "job", Job(acquisition: acquisition)).Status);

            // 256 bytes that were never encrypted with the service key, so decryption fails and
            // the site answers 400 with "Cannot decrypt".
            var wrongCertificate = new { Provider = "Ftps", UriPath = "ftps://127.0.0.1/in", CredentialsSecret = Convert.ToBase64String(new byte[256]), CredentialsProtection = "Encrypted" };
            var (status, body, _) = Send(HttpMethod.Post, "job", Job(acquisition: wrongCertificate));
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Contains("Cannot decrypt", body);
        }

        [Fact]
        public void PostJob_RejectsContentKeysItCannotUse()
        {
            // Posts one content key, requires 400 and returns the error's Message field for the
            // caller to check.
            string Reject(string drmMode, string contentKey)
            {
                var (status, body, _) = Send(HttpMethod.Post, "job", Job(new { OutputFormat = "Dash", DrmProtection = drmMode, ContentKey = contentKey }));
                Assert.Equal(HttpStatusCode.BadRequest, status);
                return (string)JObject.Parse(body)["Message"];
            }

            // A 15-byte key fails the length check, whose message names 16 elements.
            Assert.Contains("16 elements", Reject("Base64Key", Convert.ToBase64String(new byte[15])));
            // Signed with the service's own certificate instead of the tenant's trusted one, so
            // the signer is refused.
            Assert.Contains("not in the list of trusted certificates", Reject("Base64Cpix", Cpix(WebSite.FilesCertificate("alsavex-service.pfx"), Guid.NewGuid())));
            // An undecryptable encrypted key surfaces only as the generic API error text, with no
            // detail.
            Assert.Equal("An API error has occurred.", Reject("CertificateEncryptedBase64Key", Convert.ToBase64String(new byte[256])));
        }

        [Fact]
        public void PostJob_AnswersBadRequestWithTheModelState_ForAnInvalidModel()
        {
            // Three faults at once: 11 video representations against the limit of 10 checked in
            // the swagger test, a missing ExternalId and an unknown publisher type.
            var job = Job(new { OutputFormat = "Dash", VideoRepresentations = Enumerable.Repeat(new { BitrateInKbps = 1, Width = 640, Height = 360 }, 11) });
            job.Remove("ExternalId");
            job["MessagePublishers"] = JArray.FromObject(new[] { new { Type = "Carrier-Pigeon" } });

            var (status, body, _) = Send(HttpMethod.Post, "job", job);

            Assert.Equal(HttpStatusCode.BadRequest, status);
            var modelState = (JObject)JObject.Parse(body)["ModelState"];
            Assert.Contains(modelState.Properties(), p => p.Name.EndsWith("ExternalId"));
            Assert.Contains(modelState.Properties(), p => p.Name.Contains("VideoRepresentations"));
            Assert.Contains(modelState.Properties(), p => p.Name.Contains("MessagePublishers"));
        }

        [Fact]
        public void EveryRoute_AnswersUnauthorized_WithoutAKnownTenantKey()
        {
            // A missing header, an unknown GUID and a value that is not a GUID must each be
            // refused, across three different routes.
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Post, "job", Job(), key: null).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "reporting", key: Guid.NewGuid().ToString()).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, Send(HttpMethod.Get, "certificate", key: "not-a-guid").Status);
        }

        [Fact]
        public void Certificate_AnswersTheServiceCertificate()
        {
            var (status, body, _) = Send(HttpMethod.Get, "certificate");

            Assert.Equal(HttpStatusCode.OK, status);
            // The body is the base64 encoding of the certificate; comparing thumbprints checks it
            // is the service certificate.
            Assert.Equal(WebSite.FilesCertificate("alsavex-service.cer").Thumbprint, new X509Certificate2(Convert.FromBase64String(body)).Thumbprint);
        }

        [Fact]
        public void Messaging_AnswersThatMessagesGoToAPublisher()
        {
            var (status, body, _) = Send(HttpMethod.Get, "messaging/JobSuccess");

            Assert.Equal(HttpStatusCode.BadRequest, status);
            // Messages are not readable through this route; the answer tells the caller to
            // configure a publisher.
            Assert.Contains("a message publisher must be configured", body);
        }

        [Fact]
        public void Swagger_DocumentsTheApiAsTheProjectsFiltersShapeIt()
        {
            // Requested without a key: the documentation route must stay open while the API routes
            // need a tenant key.
            var (status, body, _) = Send(HttpMethod.Get, "swagger/docs/v1", key: null);

            Assert.Equal(HttpStatusCode.OK, status);
            var doc = JObject.Parse(body);
            var post = doc["paths"]["/job"]["post"];
            // Names are sorted so the check is independent of their order in the document; only
            // 201 and 400 may be listed.
            Assert.Equal(new[] { "201", "400" }, ((JObject)post["responses"]).Properties().Select(p => p.Name).OrderBy(n => n));
            Assert.Equal("Encoding", (string)post["tags"][0]);
            var definitions = (JObject)doc["definitions"];
            Assert.Equal("JobSuccess", (string)definitions["IJobSuccess"]["x-message-type"]);
            Assert.Equal("uuid", (string)definitions["IJobSuccess"]["properties"]["JobId"]["format"]);
            // These assertions check the shape the project's filters give the document: hidden
            // properties, inheritance through allOf, item limits and no BlobStream types.
            Assert.Null(definitions["IContentPreProcessed"]["properties"]["VideoStream"]);
            Assert.Equal("#/definitions/MessagePublisherSettings", (string)definitions["FtpMessagePublisherSettings"]["allOf"][1]["$ref"]);
            Assert.Equal(10, (int)definitions["Processing"]["properties"]["VideoRepresentations"]["maxItems"]);
            Assert.DoesNotContain(definitions.Properties(), p => p.Name.StartsWith("BlobStream"));

            // The UI page must load the extension script, which builds the header value with the
            // "Tenant-Auth " scheme prefix including its trailing space.
            var ui = Send(HttpMethod.Get, "swagger/ui/index", key: null).Body;
            var script = Send(HttpMethod.Get, "swagger/ui/ext/Alsavex.WebApi.Swagger.apikey.js", key: null).Body;
            Assert.Contains("ext/Alsavex.WebApi.Swagger.apikey.js", ui);
            Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, "swagger/ui/swagger-ui-bundle.js", key: null).Status);
            Assert.Contains("\"Tenant-Auth \"", script);
        }
    }
}
