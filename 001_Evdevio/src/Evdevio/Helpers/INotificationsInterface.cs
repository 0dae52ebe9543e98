/*
 * Contract that reports whether the device is registered for notifications.
 */
namespace Evdevio.Helpers
{
    public interface INotificationsInterface
    {
        bool registeredForNotifications();
    }
}
