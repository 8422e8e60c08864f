/*
 * Splits a semicolon-separated connection string and picks out an endpoint and a shared access key
 * name and value by segment prefix; unmatched segments are ignored, a repeated key keeps its last
 * value, and a missing one stays null.
 */
using System;

namespace AlvaVel
{
    public class BW0ConnectionStringUtility
    {
        public string Endpoint { get; private set; }
        public string SasKeyName { get; private set; }
        public string SasKeyValue { get; private set; }
        public BW0ConnectionStringUtility(string connectionString)
        {
            string[] segments = connectionString.Split(';');
            for (int i = 0; i < segments.Length; i++)
            {
                if (segments[i].StartsWith("Endpoint"))
                {
                    Endpoint = "https" + segments[i].Substring(11);
                }
                if (segments[i].StartsWith("SharedAccessKeyName"))
                {
                    SasKeyName = segments[i].Substring(20);
                }
                // The '=' keeps the "SharedAccessKeyName" segment out of this one.
                if (segments[i].StartsWith("SharedAccessKey="))
                {
                    SasKeyValue = segments[i].Substring(16);
                }
            }
        }
    }
}
