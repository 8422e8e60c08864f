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
            // Segments without a known prefix are ignored; properties stay null when their key is
            // absent.
            string[] Splitterstring = connectionString.Split(';');
            for (int i = 0; i < Splitterstring.Length; i++)
            {
                if (Splitterstring[i].StartsWith("Endpoint"))
                {
                    Endpoint = "https" + Splitterstring[i].Substring(11);
                }
                if (Splitterstring[i].StartsWith("SharedAccessKeyName"))
                {
                    SasKeyName = Splitterstring[i].Substring(20);
                }
                // The '=' keeps the "SharedAccessKeyName" segment out of this one.
                if (Splitterstring[i].StartsWith("SharedAccessKey="))
                {
                    SasKeyValue = Splitterstring[i].Substring(16);
                }
            }
        }
    }
}
