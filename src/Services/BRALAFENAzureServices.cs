using System;
using System.Text;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Threading;
using System.Security.Cryptography;
using System.Net;
using System.Net.Http;
using System.Linq;

namespace AlvaVel.Services
{
    class BRALAFENAzureServices
    {
        /// <summary>
        /// The string is split on ';' and then on the first '=' only, so Base64 key values that end
        /// in '=' stay whole.
        /// </summary>
        private readonly string _connectionString = "Endpoint=sb://newsportalbus.servicebus.windows.net/;SharedAccessKeyName=ListinerSend;SharedAccessKey=YOUR_SHARED_ACCESS_KEY";
        private readonly string _queueName = "geo1";

        private  string connectionString = "Endpoint=sb://newsportalbus.servicebus.windows.net/;SharedAccessKeyName=ListinerSend;SharedAccessKey=YOUR_SHARED_ACCESS_KEY";
        private string queueName = "geo1";
        private string serviceNameSpace = "newsportalbus";
        private string subscriptionName = "GeoDeviceMonitor";

        private HttpClient httpClient;

        public string SharedAccessKeyName { get; set; }
        public string SharedAccessKey { get; set; }

        /// <summary>
        /// Returns true when the message was sent or skipped by the debug switch, and false when
        /// the send failed or was rejected.
        /// </summary>
        public async Task<bool> CreateServiceBusMSG(string IncommingMSG, string QueueName)
        {
            BWWJutilitys _utils = new BWWJutilitys();
            bool SendSwitch = true;

            //get SRNummer for debug message
            string SRNummer = await _utils.Vretrieveset("SRNummer");
            // Vretrieveset returns null for a key that was never saved.
            string DebugSwitch = await _utils.Vretrieveset("DebugSwitch");

            //Debug the application
            if (QueueName.Contains("debug"))
            {
                connectionString = _connectionString;
                serviceNameSpace = "newsportalbus";
                // If either setting is missing, SendSwitch stays true and the debug message goes
                // out without the SRNummer prefix.
                if (SRNummer != null && DebugSwitch != null)
                {
                    // Any value containing "1" turns debug sending on; anything else stops the
                    // send.
                    if (DebugSwitch.Contains("1"))
                    {
                        SendSwitch = true;
                        IncommingMSG = SRNummer+": "+IncommingMSG;
                    }
                    else
                    {
                        SendSwitch = false;
                    }
                }

            }
            else
            {
                // These fields belong to the instance; a later debug call sets them back to the
                // debug namespace and key.
                connectionString = "Endpoint=sb://newsportaltopic.servicebus.windows.net/;SharedAccessKeyName=SenderListner;SharedAccessKey=YOUR_SHARED_ACCESS_KEY;EntityPath=geo1";
                serviceNameSpace = "newsportaltopic";
            }


            // This check runs after the branch above, so an emergency queue always ends up with
            // the emergency key.
            if (QueueName.Contains("emergency"))
            {
                connectionString = "Endpoint=sb://newsportaltopic.servicebus.windows.net/;SharedAccessKeyName=SendListner;SharedAccessKey=YOUR_SHARED_ACCESS_KEY;EntityPath=emergency";
                serviceNameSpace = "newsportaltopic";
            }



            if (SendSwitch)
            {

                try
                {
                    // The local time in the current culture's format is put in front of the
                    // message body.
                    string recvdMessage = $"{DateTime.Now}:" + IncommingMSG;

                    // The namespace chosen above decides the host; QueueName is the entity path
                    // and also the resource the SAS token is signed for.
                    string URI = $"https://{serviceNameSpace}.servicebus.windows.net/{QueueName}/messages?timeout=60";
                    string contentType = "application/atom+xml;type=entry;charset=utf-8";

                    //This example uses the Httpclient class to send the message. 
                    //Although this is perfectly capable of working with Windows 
                    //Service Bus requests it should be noted that in real world
                    //applications you would want an alternative client, preferably one based on AMQP 1.0. 
                    //For other options see http://msdn.microsoft.com/en-gb/library/windowsazure/hh780773.aspx

                    httpClient = new HttpClient();
                    httpClient.Timeout = TimeSpan.FromMinutes(5); 
                    // TimeToLive is in seconds, so an unread message expires after 30 seconds.
                    var brokerProperties =
                        "{ \"State\":\"Active\"," +
                        "\"TimeToLive\":30}";

                    // The token must be built after the connection string and namespace are
                    // chosen, because GetSasToken reads both fields.
                    var token = GetSasToken(QueueName);

                    //Insert authentication info to header
                    httpClient.DefaultRequestHeaders.Clear();
                    httpClient.DefaultRequestHeaders.Add("Authorization", token);
                    httpClient.DefaultRequestHeaders.Add("BrokerProperties", brokerProperties);
                    httpClient.DefaultRequestHeaders.Add("Priority", "High");

                    // Added without validation because HttpClient normally expects Content-Type on
                    // the content, not on the request headers.
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", contentType);

                    var content = new StringContent(recvdMessage, Encoding.UTF8);

                    //Let's send the message, and check the return code.
                    var response = await httpClient.PostAsync(URI, content);

                    var result = await response.Content.ReadAsStringAsync();
                    response.EnsureSuccessStatusCode();

                }
                catch (HttpRequestException e)
                {
                    return false;
                }
                catch (Exception e)
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// The resource string contains just the necessary part of the URI for which the token is being requested
        /// For queues and topics the resource string is of the form "<My ServiceBus namespace>.servicebus.windows.net/<queue name or topic name>"
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        private string GetSasToken(string resourceName)
        {



            // A duplicate key throws in ToDictionary, and a part without '=' throws an index
            // error.
            var parsedConnection = connectionString.Split(';').ToDictionary(i => i.Split(new[] { '=' }, 2)[0], i => i.Split(new[] { '=' }, 2)[1]);

            SharedAccessKeyName = parsedConnection["SharedAccessKeyName"];
            SharedAccessKey = parsedConnection["SharedAccessKey"];

            //The resource URI is the encoded namespace URI of the Azure service bus entity for which you are requesting an access token, e.g.
            //myeventhubnamespace.servicebus.windows.net/event.hub, or mynamespace.servicebus.windows.net. 
            var resourceUri = "https://" + serviceNameSpace + ".servicebus.windows.net/" + resourceName;

            // Compute expiry time as Unix epoch time
            var expireInMinutes = 20;
            // Unix seconds, e.g. 20 minutes after 1970-01-01 00:00 UTC gives 1200.
            var expiry = (Int32)(DateTime.UtcNow.AddMinutes(expireInMinutes) - new DateTime(1970, 1, 1)).TotalSeconds;

            var encodedSignature = GetSignature(resourceUri, SharedAccessKey, expiry);

            // skn is not URL-encoded, so the key name has to stay within URL-safe characters.
            return $"SharedAccessSignature sr={WebUtility.UrlEncode(resourceUri)}&sig={WebUtility.UrlEncode(encodedSignature)}&se={expiry}&skn={SharedAccessKeyName}";
        }

        /// <summary>
        /// Creates a hash based on the contents of url. You map use hashes in your application security to protect sensitive information. 
        /// </summary>
        /// <param name="url"></param>
        /// <param name="key">A SHA256 key</param>
        /// <param name="expiry">The se value of the token (20 minutes ahead), so the signature verifies</param>
        /// <returns></returns>
        private static string GetSignature(string url, string key, Int32 expiry)
        {

            // The signed text is the URL-encoded resource URI, a newline, and the expiry in Unix
            // seconds.
            var stringToSign = WebUtility.UrlEncode(url) + "\n" + expiry;

            var encoding = new UTF8Encoding();
            var keyBytes = encoding.GetBytes(key);
            var dataToSignBytes = encoding.GetBytes(stringToSign);
            using (var hmacsha256 = new HMACSHA256(keyBytes))
            {
                var hash = hmacsha256.ComputeHash(dataToSignBytes);
                return Convert.ToBase64String(hash);
            }
        }
  
    }


}
