// Stand-in for Plugin.LocalNotifications (Xam.Plugins.Notifier): the stand-in phone prints one line each time a notification
// is scheduled or cancelled; nothing is shown.
using System;
using Plugin.LocalNotifications.Abstractions;
using StandIn;

namespace Plugin.LocalNotifications.Abstractions
{
    public interface ILocalNotifications
    {
        /// <summary>
        /// Only the timed overload here. The plugin also has a Show without a time.
        /// </summary>
        void Show(string title, string body, int id, DateTime notifyTime);

        void Cancel(int id);
    }
}

namespace Plugin.LocalNotifications
{
    public class LocalNotification
    {
        public string Title { get; set; }

        public string Body { get; set; }

        public int IconId { get; set; }
    }

    // On Android the receiver that shows a scheduled notification; here only the type the app names.
    public class ScheduledAlarmHandler
    {
    }

    public static class CrossLocalNotifications
    {
        public static ILocalNotifications Current { get; } = new PhoneNotifications();

        class PhoneNotifications : ILocalNotifications
        {
            public void Show(string title, string body, int id, DateTime notifyTime)
            {
                Phone.Show($"notification: {id} {notifyTime:yyyy-MM-dd HH:mm} {title} | {body}");
            }

            public void Cancel(int id)
            {
                Phone.Show($"notification cancelled: {id}");
            }
        }
    }
}
