/*
 * Splits a Service Bus style connection string at its semicolons and keeps the endpoint, key name
 * and key value; any part not present stays null.
 */
using System;

namespace AlvaVel.Services
{
    public class BRALAFENConnectionStringUtility
    {
		public string Endpoint { get; private set; }
		public string SasKeyName { get; private set; }
		public string SasKeyValue { get; private set; }

		public BRALAFENConnectionStringUtility(string connectionString)
        {
			var values = connectionString.Split(';');
			for(int i = 0; i < values.Length; i++)
			{
				if (values[i].StartsWith("Endpoint"))
					Endpoint = "https" + (values[i].Substring(11));
				if (values[i].StartsWith("SharedAccessKeyName"))
					SasKeyName = values[i].Substring(20);
				// The '=' keeps a SharedAccessKeyName entry out of this one.
				if (values[i].StartsWith("SharedAccessKey="))
					SasKeyValue = values[i].Substring(16);
			}
		}

    }
}
