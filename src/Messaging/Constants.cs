/*
 * Declares the same two constants in AlvaVel.Messaging, so code in that namespace resolves
 * Constants to this class.
 */
namespace AlvaVel.Messaging
{
    public static class Constants
    {
        public const string ListenConnectionString = "Endpoint=sb://YOUR_NAMESPACE.servicebus.windows.net/;SharedAccessKeyName=YOUR_KEY_NAME;SharedAccessKey=YOUR_ACCESS_KEY";
        public const string NotificationHubName = "YOUR_NOTIFICATION_HUB_NAME";
    }
}
