// Stand-in for Mono.Android and AndroidX.Core: the few platform classes that the Android head calls, on the stand-in phone.
using System;
using StandIn;

namespace Java.Lang
{
    public class Object { }
}

namespace Android.OS
{
    public class Bundle { }

    public enum BuildVersionCodes { Q = 29 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at Q here, whatever the caller runs on; on a device this is that device's own
            /// API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Graphics
{
    [Flags]
    public enum PaintFlags { UnderlineText = 8 }

    public struct Color
    {
        readonly int argb;

        public Color(int argb) => this.argb = argb;

        public static Color Transparent => new Color(0);
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public static Color ParseColor(string colorString)
        {
            var hex = colorString.TrimStart('#');
            return new Color(unchecked((int)Convert.ToUInt32(hex.Length == 6 ? "FF" + hex : hex, 16)));
        }

        public override string ToString() => (argb >> 24 & 0xFF) == 0xFF ? "#" + (argb & 0xFFFFFF).ToString("X6") : "#" + argb.ToString("X8");
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";

        /// <summary>
        /// Only the alarm service exists here, and any other name gives null, where Android returns
        /// that service.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == AlarmService ? new Android.App.AlarmManager() : null;

        // The stand-in app has no icon.
        public Android.Content.PM.ApplicationInfo ApplicationInfo { get; } = new Android.Content.PM.ApplicationInfo();
    }

    public class Intent
    {
        public Intent(Context context, Type type) { }
        public Intent SetAction(string action) => this;
        public Intent PutExtra(string name, string value) => this;
    }
}

namespace Android.Content.PM
{
    public class ApplicationInfo
    {
        public int Icon { get; }
    }
}

namespace Android.Content.Res
{
    // The ids of the platform's own views, given on the first request.
    public class Resources
    {
        static readonly System.Collections.Generic.Dictionary<string, int> ids = new System.Collections.Generic.Dictionary<string, int>();

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // Every new name gets the next free id and never 0; Android returns 0 for a name it
            // does not know.
            lock (ids)
                return ids.TryGetValue(name, out var id) ? id : ids[name] = 0x01020100 + ids.Count;
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum StatusBarVisibility { Visible = 0 }

    [Flags]
    public enum WindowManagerFlags { TranslucentStatus = 0x4000000, DrawsSystemBarBackgrounds = unchecked((int)0x80000000) }

    public class View : Java.Lang.Object
    {
        protected readonly System.Collections.Generic.List<View> Children = new System.Collections.Generic.List<View>();
        public int Id { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public Android.Graphics.Color? BackgroundColor { get; private set; }
        public void SetBackgroundColor(Android.Graphics.Color color) => BackgroundColor = color;

        public View FindViewById(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in Children)
                if (child.FindViewById(id) is View view)
                    return view;
            return null;
        }
    }

    // The activity's window: it keeps the status bar's colour.
    public class Window
    {
        public View DecorView { get; } = new View();
        public Android.Graphics.Color StatusBarColor { get; private set; }
        public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;
        /// <summary>
        /// Both do nothing here, unlike Android, which changes the window's flags.
        /// </summary>
        public void ClearFlags(WindowManagerFlags flags) { }
        public void AddFlags(WindowManagerFlags flags) { }
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public Android.Graphics.PaintFlags PaintFlags { get; set; }
    }

    public class ImageView : Android.Views.View
    {
        public int ImageResource { get; private set; }
        public void SetImageResource(int resId) => ImageResource = resId;
    }

    // The platform's search box: its plate and its magnifier icon, found by their ids.
    public class SearchView : Android.Views.View
    {
        public SearchView()
        {
            var resources = new Android.Content.Res.Resources();
            Children.Add(new Android.Views.View { Id = resources.GetIdentifier("android:id/search_plate", null, null) });
            Children.Add(new ImageView { Id = resources.GetIdentifier("android:id/search_mag_icon", null, null) });
        }

        public bool Iconified { get; set; }
        public bool IconifiedByDefault { get; private set; } = true;
        public void SetIconifiedByDefault(bool iconified) => IconifiedByDefault = iconified;
    }
}

namespace Android.App
{
    public class Application : Android.Content.Context
    {
        public static Android.Content.Context Context { get; } = new Application();
    }

    public class Activity : Android.Content.Context
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();
        public bool IsFinishing { get; private set; }
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        public virtual void OnBackPressed() => Finish();
        public void Finish() => IsFinishing = true;

        // What the OS does to start the activity.
        public void Create(Android.OS.Bundle savedInstanceState = null) => OnCreate(savedInstanceState);
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 134217728 }

    public enum AlarmType { Rtc = 1 }

    public class PendingIntent
    {
        public static PendingIntent GetBroadcast(Android.Content.Context context, int requestCode, Android.Content.Intent intent, PendingIntentFlags flags) => new PendingIntent();
    }

    // No alarm rings on the stand-in phone.
    public class AlarmManager : Java.Lang.Object
    {
        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation) { }
    }
}

namespace AndroidX.Core.App
{
    public class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Android.Content.Context context) => new NotificationManagerCompat();

        public bool AreNotificationsEnabled() => Phone.NotificationsEnabled;
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Android.App.Activity Activity { get; }
        void Init(Android.App.Activity activity, Android.OS.Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivity();

        sealed class CurrentActivity : ICurrentActivity
        {
            public Android.App.Activity Activity { get; private set; }
            public void Init(Android.App.Activity activity, Android.OS.Bundle bundle) => Activity = activity;
        }
    }
}
