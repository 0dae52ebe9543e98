using AndroidX.Core.App;
using Android.App;
using Evdevio.Helpers;
using AndroidApp = Android.App.Application;

namespace Evdevio.Droid.DependencyService
{
    public class NotificationsInterface : INotificationsInterface
    {
        public bool registeredForNotifications()
        {
            var notificationManager = NotificationManagerCompat.From(AndroidApp.Context);
            return notificationManager.AreNotificationsEnabled();
        }
    }
}
