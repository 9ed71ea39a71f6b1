/*
 * A plain data class holding an id, a type, a format, a timing choice and a path, plus the three
 * enums those properties take.
 */
namespace GartaRix.IM
{
    public class Notification
    {
        public string Id { get; set; }
        /// <summary>
        /// On a new instance, the enum properties hold their zero value, the first member: Type is
        /// None, Format is Auto and When is Always.
        /// </summary>
        public NotificationType Type { get; set; }
        public NotificationFormat Format { get; set; }
        public NotificationWhen When { get; set; }

        public string Path { get; set; }
    }

    public enum NotificationFormat
    {
        Auto,
        Xml,
        Json,
        Txt
    }

    public enum NotificationType
    {
        None,
        File,
        Email,
        Application
    }
    public enum NotificationWhen
    {
        Always,
        Error,
        Never
    }
}
