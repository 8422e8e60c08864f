/*
 * Sends text to Service Bus queues and topics over the REST interface, and pushes toasts through
 * two notification hubs and two news hubs. CreateServiceBusMSG picks a namespace and connection
 * string from the queue name and the stored DebugSwitch setting, and writes both into instance
 * fields. GetSasToken reads those fields and uses GetSignature to sign a token for the target URL.
 * The news sends borrow the same fields: they swap in their own values, take a token, and put the
 * old ones back before sending. Because the fields keep their last values, one instance carries
 * its previous choice into the next call.
 */
using AlvaVel.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using System.Threading.Tasks;

namespace AlvaVel.Services
{
    class BWSUSAzureServices
    {
        readonly string _connectionString = "Endpoint=sb://sample-debug-bus.servicebus.example/;SharedAccessKeyName=ListinerSend;SharedAccessKey=<your-shared-access-key>";
        readonly string _queueName = "geo1";

        /// <summary>
        /// Read by GetSasToken and overwritten by CreateServiceBusMSG on each call, and for a
        /// moment by the news sends. It must agree with serviceNameSpace below, because the token's
        /// signed URL is built from the namespace while the key comes from this string.
        /// </summary>
        private string connectionString = "Endpoint=sb://sample-debug-bus.servicebus.example/;SharedAccessKeyName=ListinerSend;SharedAccessKey=<your-shared-access-key>";
        private string queueName = "geo1";
        private string serviceNameSpace = "sample-debug-bus";

        private string subscriptionName = "GeoDeviceMonitor";

        /// <summary>
        /// Filled by GetSasToken from the parsed connection string each time a token is made, so
        /// they hold the key of the last token.
        /// </summary>
        public string SharedAccessKeyName {get; set;}
        public string SharedAccessKey {get; set;}

        /// <summary>
        /// Replaced by a new client on every queue send.
        /// </summary>
        HttpClient httpClient;

        /// <summary>
        /// False when the send fails or is rejected; true when it is sent or skipped. Queue names
        /// containing "debug" are sent only when the DebugSwitch setting contains "1", and are then
        /// prefixed with SRNummer. Other names go to the topic namespace.
        /// </summary>
        public async Task<bool> CreateServiceBusMSG(string IncommingMSG, string QueueName)
        {
            BWSUSutilitys _utils = new BWSUSutilitys();
            string SRNummer = "UNKNOWN";
            string DebugSwitch = "0";
            bool SendSwitch = true;

            // Task.Run unwraps the Task<string> from Vretrieveset, so the result is the stored
            // string, or null when the key is missing; null keeps the "UNKNOWN" default.
            var SaveSetSRNummer = await Task.Run(() => _utils.Vretrieveset("SRNummer"));
            if (SaveSetSRNummer != null)
            {
                SRNummer = SaveSetSRNummer.ToString();
            }

            // A missing DebugSwitch keeps "0", which contains no "1", so debug queues are then
            // skipped.
            var SaveSetDebugSwitch = await Task.Run(() => _utils.Vretrieveset("DebugSwitch"));
            if (SaveSetDebugSwitch != null)
            {
                DebugSwitch = SaveSetDebugSwitch.ToString();
            }

            // Contains is case-sensitive, so "Debug" or "DEBUG" takes the topic branch below.
            if (QueueName.Contains("debug"))
            {
                if (SRNummer != null && DebugSwitch != null)
                {
                    if (DebugSwitch.ToString().Contains("1"))
                    {
                        SendSwitch = true;
                        // Example: SRNummer "A17" and text "start" become "A17: start"; the send
                        // time is put in front later, giving "<local time>:A17: start".
                        IncommingMSG = SRNummer.ToString() + ": " + IncommingMSG;
			serviceNameSpace = "sample-debug-bus";
                        connectionString = "Endpoint=sb://sample-debug-bus.servicebus.example/;SharedAccessKeyName=ListinerSend;SharedAccessKey=<your-shared-access-key>";
                    }
                    else
                    {
                        SendSwitch = false;
                    }
                }
            }
            else
            {
                connectionString = "Endpoint=sb://sample-topic-bus.servicebus.example/;SharedAccessKeyName=SenderListner;SharedAccessKey=<your-shared-access-key>;EntityPath=geo1";

                serviceNameSpace = "sample-topic-bus";
            }

            // Checked after the debug branch, so a name holding "emergency" replaces whichever
            // connection string was picked above; when debug sending is off, the send is skipped
            // anyway.
            if (QueueName.Contains("emergency")) //Queue named emergency
            {
                connectionString = "Endpoint=sb://sample-topic-bus.servicebus.example/;SharedAccessKeyName=SendListner;SharedAccessKey=<your-shared-access-key>;EntityPath=emergency";
                serviceNameSpace = "sample-topic-bus";
            }

            if (SendSwitch)
            {
                try
                {
                    // Local time, not UTC; receivers see the device's clock and zone.
                    var sendTime = System.DateTime.Now;
                    // DateTime's ToString follows the current culture, so the format of this
                    // prefix depends on the device language.
                    var outmsg = sendTime + ":" + IncommingMSG;
                    // The host comes from the namespace chosen above, and the path is the queue or
                    // topic name as given.
                    var msgUri = "https://" + serviceNameSpace + ".servicebus.windows.net/" + QueueName + "/messages?timeout=60";
                    var httpContentType = "application/atom+xml;type=entry;charset=utf-8";

                    httpClient = new HttpClient();
                    httpClient.Timeout = TimeSpan.FromMinutes(5.0);
                    // Asks Service Bus for a time-to-live of 30 seconds.
                    var brokerprop = "{ \"State\":\"Active\",\"TimeToLive\":30}";
                    var SasToken = GetSasToken(QueueName);
                    httpClient.DefaultRequestHeaders.Clear();
                    httpClient.DefaultRequestHeaders.Add("Authorization", SasToken);
                    httpClient.DefaultRequestHeaders.Add("BrokerProperties", brokerprop);
                    httpClient.DefaultRequestHeaders.Add("Priority", "High");
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", httpContentType);

                    var httpContent = new StringContent(outmsg, Encoding.UTF8);
                    var msgResponse = await httpClient.PostAsync(msgUri, httpContent);
                    // The body is read before the status check. EnsureSuccessStatusCode throws
                    // HttpRequestException on any non-success status, and the catch blocks below
                    // turn that into false.
                    var msgResponseContent = await msgResponse.Content.ReadAsStringAsync();
                    msgResponse.EnsureSuccessStatusCode();
                }
                catch (HttpRequestException e)
                {
                    return false;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        private string GetSasToken(string resourceName)
        {
            // Each ';'-separated part is split at its first '=' only, so a base64 key ending in
            // "=" keeps its padding. A part with no '=' (such as an empty one after a trailing
            // ';'), a repeated key name, or a missing SharedAccessKeyName or SharedAccessKey makes
            // this throw.
            var dict = connectionString
            .Split(';')
            .ToDictionary(i => i.Split(new Char[] { '=' }, 2)[0],
                          i => i.Split(new Char[] { '=' }, 2)[1]);
            SharedAccessKeyName = dict["SharedAccessKeyName"];
            SharedAccessKey = dict["SharedAccessKey"];


            var url = "https://" + serviceNameSpace + ".servicebus.windows.net/" + resourceName;
            // Unix seconds 20 minutes ahead. For example, at 1,000,000,000 seconds since 1970 the
            // token expires at 1,000,001,200.
            var expiry = (int)DateTime.UtcNow.AddMinutes(20).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            var mySignature = GetSignature(url, SharedAccessKey, expiry);

            // sr and sig are URL-encoded, while se and skn go in as they are; the encoded URL is
            // the same one GetSignature signed.
            return string.Format("SharedAccessSignature sr={0}&sig={1}&se={2}&skn={3}",
            WebUtility.UrlEncode(url), WebUtility.UrlEncode(mySignature), expiry, SharedAccessKeyName);
        }

        /// <summary>
        /// Signs "URL-encoded resource URI\nexpiry" with HMAC-SHA256, keyed by the UTF-8 bytes of
        /// the key, and returns the hash in base64. The expiry is the se value of the token, so the
        /// signature verifies.
        /// </summary>
        static string GetSignature(string url, string key, int expiry)
        {

            string stringToSign = WebUtility.UrlEncode(url) + "\n" + expiry;
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] keyByte = encoding.GetBytes(key);
            byte[] messageBytes = encoding.GetBytes(stringToSign);
            using (var hmacsha256 = new HMACSHA256(keyByte))
            {
                byte[] hashmessage = hmacsha256.ComputeHash(messageBytes);
                return Convert.ToBase64String(hashmessage);
            }
        }

        //SEND MSG IN BACKGROUND
        public async Task<bool> SendRawNotificationAsync(string toast)
        {
            string freeHubName = "sample-hub-free";
            string freeHubConnectionString = "Endpoint=sb://sample-hub-free.servicebus.example/;SharedAccessKeyName=ListSend2018;SharedAccessKey=<your-shared-access-key>";
            var freeHub = new Microsoft.Azure.NotificationHubs.NotificationHubClient(freeHubConnectionString, freeHubName);

            string hubName = "sample-hub";
            string hubConnectionString = "Endpoint=sb://sample-hub.servicebus.example/;SharedAccessKeyName=Listen2018;SharedAccessKey=<your-shared-access-key>";
            var hub = new Microsoft.Azure.NotificationHubs.NotificationHubClient(hubConnectionString, hubName);

            // The serializer escapes the toast text for the FCM v1 JSON body; letters such as "Ö"
            // stay as they are.
            var jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.Create(UnicodeRanges.All) };
            // For a toast "Hallo" the body is {"message":{"notification":{"body":"Hallo"}}}.
            var fcmPayload = JsonSerializer.Serialize(new { message = new { notification = new { body = toast } } }, jsonOptions);

            // A failed push send reports false, as the news sends below do.
            try
            {
                // If the first hub throws, the second hub and both news sends are skipped and
                // false is returned at once.
                await hub.SendFcmV1NativeNotificationAsync(fcmPayload);
                // Serialized again with the same options, so it equals fcmPayload.
                var notification = JsonSerializer.Serialize(new { message = new { notification = new { body = toast } } }, jsonOptions);
                await freeHub.SendFcmV1NativeNotificationAsync(notification);
            }
            catch
            {
                return false;
            }

            var connStrf = "Endpoint=sb://sample-news-free.servicebus.example/;SharedAccessKeyName=ListenundSend;SharedAccessKey=<your-shared-access-key>";
            var connectionStringUtilityf = new BWSUSConnectionStringUtility(connStrf);
            bool errFlag = false;

            var Furi = "https://sample-news-free.servicebus.example/sample-news-free/messages/?api-version=2015-04";

            //send news msg
            // A failure of the premium send is recorded, but the free send still runs.
            errFlag = !await SendRawNotificationPremiumAsync(toast);

            //send free msg
            try
            {
                using HttpClient httpClient = new HttpClient();
                // GetSasToken reads the instance fields, so they point at the news namespace only
                // long enough to sign, then are restored. This leaves the queue choice of
                // CreateServiceBusMSG as it was.
                var savedConnectionString = connectionString;
                string savedServiceNameSpace = serviceNameSpace;
                connectionString = connStrf;
                serviceNameSpace = "sample-news-free";
                var SasToken = GetSasToken("sample-news-free");
                serviceNameSpace = savedServiceNameSpace;
                connectionString = savedConnectionString;

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Furi);

                // Posted as a raw WNS notification: the toast text is the body, sent as
                // octet-stream, and the hub is told to use its Windows format.
                request.Content = new StringContent(toast);
                request.Headers.Add("Authorization", SasToken);
                request.Headers.Add("ServiceBusNotification-Format", "windows");
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                request.Headers.Add("X-WNS-Type", "wns/raw");

                HttpResponseMessage response = await httpClient.SendAsync(request);
                string msgResponseContent = await response.Content.ReadAsStringAsync();
                // Throws on a non-success status, which the catch turns into errFlag = true.
                response.EnsureSuccessStatusCode();

                if (response == null)
                {
                    errFlag = true;
                }
            }
            catch
            {
                errFlag = true;
            }

            // False if either news send threw or was rejected.
            if (errFlag)
            { return false; }
            return true;
        }

        // The premium news send alone; false when it throws or is rejected.
        public async Task<bool> SendRawNotificationPremiumAsync(string toast)
        {
            var connStr = "Endpoint=sb://sample-news-premium.servicebus.example/;SharedAccessKeyName=ListUndSend2018;SharedAccessKey=<your-shared-access-key>";
            var connectionStringUtility = new BWSUSConnectionStringUtility(connStr);
            var newsuri = "https://sample-news-premium.servicebus.example/sample-news-premium/messages/?api-version=2015-04";
            try
            {
                using HttpClient httpClient = new HttpClient();
                // Same swap-and-restore as in the free send, here for the premium namespace.
                var savedConnectionString = connectionString;
                string savedServiceNameSpace = serviceNameSpace;
                connectionString = connStr;
                serviceNameSpace = "sample-news-premium";
                var SasToken = GetSasToken("sample-news-premium");
                serviceNameSpace = savedServiceNameSpace;
                connectionString = savedConnectionString;

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, newsuri);
                
                request.Content = new StringContent(toast);

                request.Headers.Add("Authorization", SasToken);
                request.Headers.Add("ServiceBusNotification-Format", "windows");
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                request.Headers.Add("X-WNS-Type", "wns/raw");

                HttpResponseMessage response = await httpClient.SendAsync(request);
                string msgResponseContent = await response.Content.ReadAsStringAsync();
                // A non-success status throws here and ends in the catch, which returns false.
                response.EnsureSuccessStatusCode();

                if (response == null)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
