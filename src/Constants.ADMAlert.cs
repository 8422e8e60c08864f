/*
 * Holds the Service Bus connection string and the notification hub name as constants in the
 * AlvaVel namespace.
 */
namespace AlvaVel
{
    public static class Constants
    {
        public const string ListenConnectionString = "Endpoint=sb://YOUR_NAMESPACE.servicebus.windows.net/;SharedAccessKeyName=YOUR_KEY_NAME;SharedAccessKey=YOUR_ACCESS_KEY";
        public const string NotificationHubName = "YOUR_NOTIFICATION_HUB_NAME";
    }
}
