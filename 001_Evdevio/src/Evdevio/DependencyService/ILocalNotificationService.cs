/*
 * Contract for showing a local notification at a given date and time.
 */
using System;

namespace Evdevio.DependencyService
{
    public interface ILocalNotificationService
    {
        void ShowLocalNotification(string title, string body, DateTime DataOraNotifica);
    }
}
