/*
 * Splits a connection string at ';' and takes the endpoint, key name and key value by fixed prefix
 * lengths. Parts that match no prefix are ignored, and a missing part leaves its property null.
 */
using System;

namespace AlvaVel.Services
{
    public class BWSUSConnectionStringUtility
    {
        public string Endpoint
        {
            get;
            private set;
        }
        public string SasKeyName
        {
            get;
            private set;
        }
        public string SasKeyValue
        {
            get;
            private set;
        }

        public BWSUSConnectionStringUtility(string connectionString)
        {
            var parts = connectionString.Split(';');
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].StartsWith("Endpoint"))
                {
                    this.Endpoint = "https" + parts[i].Substring(11);
                }
                if (parts[i].StartsWith("SharedAccessKeyName"))
                {
                    // 20 is the length of "SharedAccessKeyName=", so only the value remains.
                    this.SasKeyName = parts[i].Substring(20);
                }
                // The '=' keeps the key-name part out of this one, whatever their order.
                if (parts[i].StartsWith("SharedAccessKey="))
                {
                    this.SasKeyValue = parts[i].Substring(16);
                }
            }
        }
    }
}
