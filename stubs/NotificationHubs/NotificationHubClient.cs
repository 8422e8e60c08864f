// Stands in for the Azure Notification Hubs SDK (Microsoft.Azure.NotificationHubs, not served); not part of the app.
// A small client of the hub's REST endpoint named by the connection string.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Microsoft.Azure.NotificationHubs
{
    public class NotificationHubClient
    {
        const string ApiVersion = "api-version=2017-04";
        static readonly HttpClient http = new HttpClient();
        readonly Uri hubUri;
        readonly string keyName, key;

        public NotificationHubClient(string connectionString, string notificationHubPath)
        {
            if (string.IsNullOrWhiteSpace(connectionString)) throw new ArgumentNullException(nameof(connectionString));
            if (string.IsNullOrWhiteSpace(notificationHubPath)) throw new ArgumentNullException(nameof(notificationHubPath));
            var parts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var part in connectionString.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = part.Split('=', 2);
                if (kv.Length != 2 || kv[0].Trim().Length == 0)
                    throw new ArgumentException("The connection string is not valid: '" + part + "' is no key=value pair.", nameof(connectionString));
                parts[kv[0].Trim()] = kv[1].Trim();
            }
            if (!parts.TryGetValue("Endpoint", out var endpoint) || !Uri.TryCreate(endpoint, UriKind.Absolute, out var endpointUri))
                throw new ArgumentException("The connection string has no valid Endpoint.", nameof(connectionString));
            if (!parts.TryGetValue("SharedAccessKeyName", out keyName) || !parts.TryGetValue("SharedAccessKey", out key))
                throw new ArgumentException("The connection string needs SharedAccessKeyName and SharedAccessKey.", nameof(connectionString));
            hubUri = new Uri($"https://{endpointUri.Host}/{notificationHubPath.Trim('/')}");
        }

        public static NotificationHubClient CreateClientFromConnectionString(string connectionString, string notificationHubPath) =>
            new NotificationHubClient(connectionString, notificationHubPath);

        /// <summary>
        /// This stub posts the payload as given and checks only the HTTP status of the reply.
        /// </summary>
        public async Task<NotificationOutcome> SendFcmV1NativeNotificationAsync(string jsonPayload)
        {
            var request = Request(HttpMethod.Post, "/messages/");
            request.Headers.Add("ServiceBusNotification-Format", "fcmv1");
            request.Content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
            var response = await SendAsync(request);
            return new NotificationOutcome
            {
                TrackingId = response.Headers.TryGetValues("TrackingId", out var t) ? t.First() : null,
                NotificationId = response.Headers.Location?.AbsolutePath.Split('/').Last(),
            };
        }

        public async Task<FcmV1RegistrationDescription> CreateFcmV1NativeRegistrationAsync(string fcmV1DeviceToken) =>
            (FcmV1RegistrationDescription)await WriteAsync(HttpMethod.Post, "/registrations/", new FcmV1RegistrationDescription(fcmV1DeviceToken));

        public async Task<T> CreateOrUpdateRegistrationAsync<T>(T registration) where T : RegistrationDescription
        {
            if (string.IsNullOrEmpty(registration.RegistrationId)) throw new ArgumentException("RegistrationId is not set.", nameof(registration));
            return (T)await WriteAsync(HttpMethod.Put, "/registrations/" + Uri.EscapeDataString(registration.RegistrationId), registration);
        }

        public async Task<CollectionQueryResult<RegistrationDescription>> GetRegistrationsByChannelAsync(string pnsHandle, int top)
        {
            var filter = Uri.EscapeDataString("ChannelUri eq '" + pnsHandle + "'");
            var response = await SendAsync(Request(HttpMethod.Get, "/registrations/", "$filter=" + filter + "&$top=" + top));
            var feed = XElement.Parse(await response.Content.ReadAsStringAsync());
            return new CollectionQueryResult<RegistrationDescription>(
                feed.Elements().Where(e => e.Name.LocalName == "entry").Select(RegistrationDescription.FromEntry).Where(d => d != null).ToList());
        }

        public async Task<bool> RegistrationExistsAsync(string registrationId)
        {
            var response = await http.SendAsync(Request(HttpMethod.Get, "/registrations/" + Uri.EscapeDataString(registrationId)));
            if (response.StatusCode == HttpStatusCode.NotFound) return false;
            await Check(response);
            return true;
        }

        public async Task DeleteRegistrationAsync(string registrationId)
        {
            var request = Request(HttpMethod.Delete, "/registrations/" + Uri.EscapeDataString(registrationId));
            request.Headers.TryAddWithoutValidation("If-Match", "*");
            await SendAsync(request);
        }

        public async Task DeleteRegistrationsByChannelAsync(string pnsHandle)
        {
            foreach (var registration in await GetRegistrationsByChannelAsync(pnsHandle, 100))
                await DeleteRegistrationAsync(registration.RegistrationId);
        }

        async Task<RegistrationDescription> WriteAsync(HttpMethod method, string path, RegistrationDescription registration)
        {
            var request = Request(method, path);
            request.Content = new StringContent(registration.ToEntry().ToString(SaveOptions.DisableFormatting), Encoding.UTF8);
            request.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/atom+xml;type=entry;charset=utf-8");
            var response = await SendAsync(request);
            return RegistrationDescription.FromEntry(XElement.Parse(await response.Content.ReadAsStringAsync()));
        }

        HttpRequestMessage Request(HttpMethod method, string path, string query = null)
        {
            var request = new HttpRequestMessage(method, hubUri + path + "?" + (query != null ? query + "&" : "") + ApiVersion);
            request.Headers.TryAddWithoutValidation("Authorization", SasToken());
            return request;
        }

        async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            var response = await http.SendAsync(request);
            await Check(response);
            return response;
        }

        static async Task Check(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode) return;
            string detail = await response.Content.ReadAsStringAsync();
            if (response.StatusCode == HttpStatusCode.Unauthorized) throw new UnauthorizedAccessException(detail);
            throw new HttpRequestException($"The hub answered {(int)response.StatusCode} {response.ReasonPhrase}: {detail}", null, response.StatusCode);
        }

        /// <summary>SharedAccessSignature for the hub: HMAC-SHA256 of the url-encoded resource, "\n" and the expiry.</summary>
        string SasToken()
        {
            string sr = WebUtility.UrlEncode(hubUri.ToString().ToLowerInvariant());
            long se = DateTimeOffset.UtcNow.AddMinutes(20).ToUnixTimeSeconds();
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key));
            string sig = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(sr + "\n" + se)));
            return $"SharedAccessSignature sr={sr}&sig={WebUtility.UrlEncode(sig)}&se={se}&skn={keyName}";
        }
    }

    /// <summary>
    /// This stub's outcome carries only the two ids; the SDK's NotificationOutcome also reports
    /// state and success and failure counts.
    /// </summary>
    public class NotificationOutcome
    {
        public string TrackingId { get; set; }
        public string NotificationId { get; set; }
    }
}
