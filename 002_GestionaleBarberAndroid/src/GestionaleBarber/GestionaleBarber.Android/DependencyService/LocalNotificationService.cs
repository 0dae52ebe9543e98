/*
 * Schedules a local notification for a chosen moment. The title, body and an icon id are put into
 * a LocalNotification, serialized to XML and added as an intent extra aimed at
 * ScheduledAlarmHandler. That intent is wrapped in a broadcast PendingIntent, and AlarmManager
 * fires it exactly at the computed epoch time. The class is registered with the Xamarin.Forms
 * DependencyService, so shared code reaches it through ILocalNotificationService.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Android.App;
using Android.Content;
using Plugin.LocalNotifications;
using Application = Android.App.Application;
using Evdevio.DependencyService;
using AlarmType = Android.App.AlarmType;

[assembly: Xamarin.Forms.Dependency(typeof(Evdevio.Droid.DependencyService.LocalNotificationService))]
namespace Evdevio.Droid.DependencyService
{
    public class LocalNotificationService : ILocalNotificationService
    {
        /// <summary>
        /// If this is left at 0, the application's own icon is used instead.
        /// </summary>
        public static int NotificationIconId { get; set; }

        public void ShowLocalNotification(string title, string body, DateTime DataOraNotifica)
        {
            var intent = CreateIntent();
            var localNotification = new LocalNotification();
            localNotification.Title = title;
            localNotification.Body = body;
            localNotification.IconId = NotificationIconId != 0 ? NotificationIconId : Application.Context.ApplicationInfo.Icon;
            string serializedNotification = SerializeNotification(localNotification);
            intent.PutExtra("LocalNotification", serializedNotification);

            // A new random request code on each call keeps each PendingIntent distinct, so
            // UpdateCurrent does not replace an alarm scheduled earlier with the same action.
            var pendingIntent = PendingIntent.GetBroadcast(Application.Context, Guid.NewGuid().GetHashCode(), intent, PendingIntentFlags.UpdateCurrent);
            long triggerTimeInMilliseconds = NotifyTimeInMilliseconds(DataOraNotifica);
            var alarmManager = GetAlarmManager();
            // Rtc uses wall-clock UTC milliseconds and does not wake a sleeping device.
            alarmManager.SetExact(AlarmType.Rtc, triggerTimeInMilliseconds, pendingIntent);
        }

        private Intent CreateIntent()
        {
            return new Intent(Application.Context, typeof(ScheduledAlarmHandler))
                .SetAction("LocalNotifierIntent");
        }

        private string SerializeNotification(LocalNotification notification)
        {
            var xmlSerializer = new XmlSerializer(notification.GetType());
            using (var stringWriter = new StringWriter())
            {
                xmlSerializer.Serialize(stringWriter, notification);
                return stringWriter.ToString();
            }
        }

        private long NotifyTimeInMilliseconds(DateTime notifyTime)
        {
            // A DateTime whose Kind is Unspecified is treated as local time here.
            var utcTime = TimeZoneInfo.ConvertTimeToUtc(notifyTime);
            // This is the number of seconds from 0001-01-01 to 1970-01-01 (62135596800). Shifting
            // by it turns .NET ticks into Unix time, so 1970-01-01 00:00:01 UTC becomes 1000 ms.
            var epochDifference = (new DateTime(1970, 1, 1) - DateTime.MinValue).TotalSeconds;
            return utcTime.AddSeconds(-epochDifference).Ticks / TimeSpan.TicksPerMillisecond;
        }

        private AlarmManager GetAlarmManager()
        {
            return Application.Context.GetSystemService(Context.AlarmService) as AlarmManager;
        }
    }
}
