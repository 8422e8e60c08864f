// Stands in for the Azure Notification Hubs SDK (Microsoft.Azure.NotificationHubs, not served); not part of the app.
// Registrations as the hub's REST API writes them: an Atom entry whose content is the description.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Azure.NotificationHubs
{
    public abstract class RegistrationDescription
    {
        static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        static readonly XNamespace Connect = "http://schemas.microsoft.com/netservices/2010/10/servicebus/connect";

        public string RegistrationId { get; set; }
        public abstract string PnsHandle { get; set; }
        internal abstract string ElementName { get; }
        internal abstract string HandleName { get; }

        internal XElement ToEntry()
        {
            var description = new XElement(Connect + ElementName);
            if (!string.IsNullOrEmpty(RegistrationId)) description.Add(new XElement(Connect + "RegistrationId", RegistrationId));
            description.Add(new XElement(Connect + HandleName, PnsHandle));
            return new XElement(Atom + "entry", new XElement(Atom + "content", new XAttribute("type", "application/xml"), description));
        }

        internal static RegistrationDescription FromEntry(XElement entry)
        {
            var description = entry.Elements(Atom + "content").Elements().FirstOrDefault();
            if (description == null) return null;
            string Value(string name) => description.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
            // Descriptions of other platforms come back as null here and are dropped by the
            // caller, whereas the SDK returns every registration kind.
            RegistrationDescription result = description.Name.LocalName switch
            {
                "GcmRegistrationDescription" => new FcmRegistrationDescription(Value("GcmRegistrationId")),
                "FcmV1RegistrationDescription" => new FcmV1RegistrationDescription(Value("FcmV1RegistrationId")),
                _ => null,
            };
            if (result != null) result.RegistrationId = Value("RegistrationId");
            return result;
        }
    }

    /// <summary>A legacy FCM registration; the REST API names it GcmRegistrationDescription.</summary>
    public class FcmRegistrationDescription : RegistrationDescription
    {
        public FcmRegistrationDescription(string fcmRegistrationId) { FcmRegistrationId = fcmRegistrationId; }
        public string FcmRegistrationId { get; set; }
        public override string PnsHandle { get => FcmRegistrationId; set => FcmRegistrationId = value; }
        internal override string ElementName => "GcmRegistrationDescription";
        internal override string HandleName => "GcmRegistrationId";
    }

    public class FcmV1RegistrationDescription : RegistrationDescription
    {
        public FcmV1RegistrationDescription(string fcmV1RegistrationId) { FcmV1RegistrationId = fcmV1RegistrationId; }
        public string FcmV1RegistrationId { get; set; }
        public override string PnsHandle { get => FcmV1RegistrationId; set => FcmV1RegistrationId = value; }
        internal override string ElementName => "FcmV1RegistrationDescription";
        internal override string HandleName => "FcmV1RegistrationId";
    }

    public interface ICollectionQueryResult<out T> : IEnumerable<T>
    {
        string ContinuationToken { get; }
    }

    public sealed class CollectionQueryResult<T> : ICollectionQueryResult<T>
    {
        readonly List<T> items;
        internal CollectionQueryResult(List<T> items) { this.items = items; }
        /// <summary>
        /// Always null in this stub, so a query never continues past its first page.
        /// </summary>
        public string ContinuationToken => null;
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
