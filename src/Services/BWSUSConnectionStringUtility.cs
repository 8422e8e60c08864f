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
                    // Dropping 11 characters removes "Endpoint=sb", so "https" is joined to
                    // "://host/".
                    this.Endpoint = "https" + parts[i].Substring(11);
                }
                if (parts[i].StartsWith("SharedAccessKeyName"))
                {
                    this.SasKeyName = parts[i].Substring(20);
                }
                // The key-name part also starts with this prefix, so it first sets SasKeyValue to
                // "Name=..."; the real key part must come later in the string to overwrite it.
                if (parts[i].StartsWith("SharedAccessKey"))
                {
                    this.SasKeyValue = parts[i].Substring(16);
                }
            }
        }
    }
}
