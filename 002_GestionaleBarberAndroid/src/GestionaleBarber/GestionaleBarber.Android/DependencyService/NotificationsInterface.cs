/*
 * Tells shared code, through DependencyService and INotificationsInterface, whether this app is
 * currently allowed to show notifications, using the AndroidX NotificationManagerCompat check.
 */
using AndroidX.Core.App;
using Android.App;
using Evdevio.Helpers;
using AndroidApp = Android.App.Application;

[assembly: Xamarin.Forms.Dependency(typeof(Evdevio.Droid.DependencyService.NotificationsInterface))]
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
