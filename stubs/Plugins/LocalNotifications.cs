// Stand-in for Plugin.LocalNotifications (Xam.Plugins.Notifier): scheduled notifications stay in a list of the stand-in phone,
// which prints one line each time one is scheduled or cancelled; nothing is shown.
using System;
using System.Collections.Generic;
using Plugin.LocalNotifications.Abstractions;
using StandIn;

namespace Plugin.LocalNotifications.Abstractions
{
    public interface ILocalNotifications
    {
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

        public int Id { get; set; }

        public int IconId { get; set; }

        public DateTime NotifyTime { get; set; }
    }

    // On Android the receiver that shows a scheduled notification; here only the type the app names.
    public class ScheduledAlarmHandler
    {
    }

    public static class CrossLocalNotifications
    {
        // The notifications scheduled and not cancelled, one for each id.
        public static readonly List<LocalNotification> Scheduled = new List<LocalNotification>();

        public static ILocalNotifications Current { get; } = new PhoneNotifications();

        class PhoneNotifications : ILocalNotifications
        {
            public void Show(string title, string body, int id, DateTime notifyTime)
            {
                lock (Scheduled)
                {
                    Scheduled.RemoveAll(n => n.Id == id);
                    Scheduled.Add(new LocalNotification { Title = title, Body = body, Id = id, NotifyTime = notifyTime });
                }
                Phone.Show($"notification: {id} {notifyTime:yyyy-MM-dd HH:mm} {title} | {body}");
            }

            public void Cancel(int id)
            {
                lock (Scheduled)
                    Scheduled.RemoveAll(n => n.Id == id);
                Phone.Show($"notification cancelled: {id}");
            }
        }
    }
}
