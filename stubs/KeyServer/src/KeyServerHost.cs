// Stand-in for the DRM key server: answers POST {url}cpix with a CPIX document
// that holds a content key derived from the requested key seed, encrypted to the posted certificate.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Alsavex.Core.Encryption;
using Calsato.Security.Containers;
using Newtonsoft.Json.Linq;

namespace KeyServer
{
    public class KeyServerHost : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _keySeedsFile;
        private readonly X509Certificate2 _signingCertificate;

        public KeyServerHost(string url, string keySeedsFile, string signingCertificateFile)
        {
            _listener.Prefixes.Add(url);
            _keySeedsFile = keySeedsFile;
            _signingCertificate = new X509Certificate2(signingCertificateFile, string.Empty, X509KeyStorageFlags.Exportable);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    Answer(context);
                }
            });
        }

        private void Answer(HttpListenerContext context)
        {
            HttpStatusCode status;
            string body;
            try
            {
                status = Handle(context.Request, out body);
            }
            catch (Exception ex)
            {
                status = HttpStatusCode.BadRequest;
                body = ex.Message;
            }

            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = status == HttpStatusCode.OK ? "application/xml; charset=utf-8" : "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private HttpStatusCode Handle(HttpListenerRequest request, out string body)
        {
            if (request.HttpMethod != "POST" || !request.Url.AbsolutePath.EndsWith("/cpix", StringComparison.OrdinalIgnoreCase))
            {
                body = "Only POST cpix is served.";
                return HttpStatusCode.NotFound;
            }

            JObject content;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                content = JObject.Parse(reader.ReadToEnd());
            var keySeedId = (string)content["KeySeedId"];

            // Each line: key seed ID, tenant ID, management key, Base64 key seed.
            var keySeed = File.ReadAllLines(_keySeedsFile)
                .Where(line => !line.StartsWith("#"))
                .Select(line => line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .FirstOrDefault(fields => fields.Length == 4 && string.Equals(fields[0], keySeedId, StringComparison.OrdinalIgnoreCase));
            if (keySeed == null)
            {
                body = "Unknown key seed " + keySeedId + ".";
                return HttpStatusCode.NotFound;
            }

            var authorization = request.Headers["Authorization"];
            var credentials = authorization != null && authorization.StartsWith("Basic ")
                ? Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6)))
                : null;
            if (!string.Equals(credentials, keySeed[1] + ":" + keySeed[2], StringComparison.OrdinalIgnoreCase))
            {
                body = "The tenant ID and management key do not match the key seed.";
                return HttpStatusCode.Unauthorized;
            }

            var keyId = Guid.NewGuid();
            var container = new ContentKeyContainer();
            container.ContentKeys.Add(new ContentKey
            {
                Id = keyId,
                Data = AesContentKey.Generate(keyId, Convert.FromBase64String(keySeed[3])).Key
            });

            var encryptionCertificate = new X509Certificate2(Convert.FromBase64String((string)content["Certificate"]));
            body = container.ToCpix(encryptionCertificate, _signingCertificate);
            return HttpStatusCode.OK;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
