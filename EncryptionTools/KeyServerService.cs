using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace EncryptionTools
{
    /// <summary>
    /// Asks the DRM key server for a CPIX document that holds a content key derived from one of
    /// the tenant's key seeds, encrypted to the given certificate.
    /// </summary>
    public class KeyServerService
    {
        /// <summary>
        /// POSTs the key seed ID and the Base64 DER recipient certificate as JSON to
        /// "{baseApiUrl}/cpix", authenticated with Basic tenantId:managementKey, and returns the
        /// CPIX XML text. A non-success answer throws with its status.
        /// </summary>
        public async Task<string> GetCpixDocument(string baseApiUrl, string tenantId, string managementKey,
            string keySeedId, X509Certificate2 encryptionCertificate)
        {
            // The trailing slash keeps the last segment of the base URL when "cpix" is resolved.
            using (var client = new HttpClient { BaseAddress = new Uri(baseApiUrl.TrimEnd('/') + "/") })
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(tenantId + ":" + managementKey)));
                var request = JsonConvert.SerializeObject(new
                {
                    KeySeedId = keySeedId,
                    Certificate = Convert.ToBase64String(encryptionCertificate.RawData)
                });

                using (var response = await client.PostAsync("cpix", new StringContent(request, Encoding.UTF8, "application/json")).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                        throw new HttpRequestException($"The key server answered {(int)response.StatusCode} {response.ReasonPhrase}.");

                    return Encoding.UTF8.GetString(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
                }
            }
        }
    }
}
