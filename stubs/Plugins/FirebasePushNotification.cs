// Stand-in for Plugin.FirebasePushNotification: the OS side (the example, the tests) refreshes the token and opens notifications.
using System;
using System.Collections.Generic;
using StandIn;

namespace Plugin.FirebasePushNotification
{
    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);

    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);

    public delegate void FirebasePushNotificationResponseEventHandler(object source, FirebasePushNotificationResponseEventArgs e);

    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token) => Token = token;

        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) => Data = data;

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data) => Data = data;

        public IDictionary<string, object> Data { get; }
    }

    /// <summary>
    /// Only three events here. The plugin's interface also has the token, topic subscriptions and
    /// more.
    /// </summary>
    public interface IFirebasePushNotification
    {
        event FirebasePushNotificationTokenEventHandler OnTokenRefresh;

        event FirebasePushNotificationDataEventHandler OnNotificationReceived;

        event FirebasePushNotificationResponseEventHandler OnNotificationOpened;
    }

    public static class CrossFirebasePushNotification
    {
        static PhonePushNotification current = new PhonePushNotification();

        // The app's process starts anew with the phone: no handler of an earlier run is left.
        static CrossFirebasePushNotification() => Phone.Starting += () => current = new PhonePushNotification();

        public static IFirebasePushNotification Current => current;

        // The OS gives the app a new token.
        public static void RefreshToken(string token) => current.RefreshToken(token);

        // The OS delivers a notification with these data, and the user opens it.
        public static void OpenNotification(IDictionary<string, object> data) => current.OpenNotification(data);

        class PhonePushNotification : IFirebasePushNotification
        {
            public event FirebasePushNotificationTokenEventHandler OnTokenRefresh;

            public event FirebasePushNotificationDataEventHandler OnNotificationReceived;

            public event FirebasePushNotificationResponseEventHandler OnNotificationOpened;

            public void RefreshToken(string token) =>
                Phone.Post(() => OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(token)));

            public void OpenNotification(IDictionary<string, object> data) =>
                Phone.Post(() =>
                {
                    OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));
                    OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data));
                });
        }
    }
}
