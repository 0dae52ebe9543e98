// Stand-in for Xamarin.Essentials: the device APIs the app calls, answered by the stand-in phone (StandIn.Phone).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using StandIn;

namespace Xamarin.Essentials
{
    // A key/value file in the phone's storage folder, read again when the folder changes (a new device).
    class DeviceFile
    {
        readonly string name;
        string folder;
        Dictionary<string, string> values;

        public DeviceFile(string name) => this.name = name;

        public Dictionary<string, string> Values
        {
            get
            {
                if (values == null || folder != Phone.DataFolder)
                {
                    folder = Phone.DataFolder;
                    var path = Path.Combine(folder, name);
                    values = File.Exists(path)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), JsonConvert.SerializeObject(values, Formatting.Indented));
        }
    }

    public static class Preferences
    {
        /// <summary>
        /// Kept as a JSON file in Phone.DataFolder rather than the platform's preferences store.
        /// </summary>
        static readonly DeviceFile file = new DeviceFile("preferences.json");

        public static string Get(string key, string defaultValue) => Read(key) ?? defaultValue;

        public static int Get(string key, int defaultValue) => Read(key) is string s ? int.Parse(s) : defaultValue;

        public static bool Get(string key, bool defaultValue) => Read(key) is string s ? bool.Parse(s) : defaultValue;

        public static void Set(string key, string value) => Write(key, value);

        public static void Set(string key, int value) => Write(key, value.ToString());

        public static void Set(string key, bool value) => Write(key, value.ToString());

        static string Read(string key)
        {
            lock (file)
                return file.Values.TryGetValue(key, out var value) ? value : null;
        }

        static void Write(string key, string value)
        {
            lock (file)
            {
                if (value == null)
                    file.Values.Remove(key);
                else
                    file.Values[key] = value;
                file.Save();
            }
        }
    }

    public static class SecureStorage
    {
        static readonly DeviceFile file = new DeviceFile("securestorage.json");

        public static Task<string> GetAsync(string key)
        {
            lock (file)
                return Task.FromResult(file.Values.TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            lock (file)
            {
                // A null value is stored here; Xamarin.Essentials throws ArgumentNullException for
                // it. Values are written unencrypted to the JSON file.
                file.Values[key] = value;
                file.Save();
            }
            return Task.CompletedTask;
        }

        public static void RemoveAll()
        {
            lock (file)
            {
                file.Values.Clear();
                file.Save();
            }
        }
    }

    public static class VersionTracking
    {
        /// <summary>
        /// Does nothing; no version history is kept.
        /// </summary>
        public static void Track() { }
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// Fixed sizes, not read from a screen.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 2.75);
    }

    public readonly struct DevicePlatform
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => name;
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Fixed model and platform, whatever the host.
        /// </summary>
        public static string Model => "Pixel 5";

        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>
        /// Always Internet, whatever the network.
        /// </summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public static class Vibration
    {
        /// <summary>
        /// Both overloads do nothing here.
        /// </summary>
        public static void Vibrate() { }

        public static void Vibrate(TimeSpan duration) { }
    }

    public static class Launcher
    {
        public static Task<bool> CanOpenAsync(string uri)
        {
            var scheme = new Uri(uri).Scheme;
            // Only these four schemes count as openable; Xamarin.Essentials asks the operating
            // system.
            return Task.FromResult(scheme == "http" || scheme == "https" || scheme == "mailto" || scheme == "tel");
        }

        public static Task OpenAsync(string uri)
        {
            Phone.Show("open: " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri) => OpenAsync(uri.OriginalString);
    }

    public class BrowserLaunchOptions
    {
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => Launcher.OpenAsync(uri);
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Phone.Show("email: " + string.Join(", ", message.To ?? new List<string>()) + " | " + message.Subject + " | " + message.Body);
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }

        public string Title { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Phone.Show("share: " + request.Title + " | " + request.Text);
            return Task.CompletedTask;
        }
    }

    public static class AppInfo
    {
        public static string PackageName => "com.barbershop.evdevio";

        public static string VersionString => Phone.AppVersion;

        // Android's version code, made from the version: 1.2.3 -> 10203.
        public static string BuildString
        {
            get
            {
                var parti = (Phone.AppVersion + ".0.0").Split('.');
                int.TryParse(parti[0], out var major);
                int.TryParse(parti[1], out var minor);
                int.TryParse(parti[2], out var patch);
                return (major * 10000 + minor * 100 + patch).ToString();
            }
        }

        public static void ShowSettingsUI() => Phone.Show("open: settings");
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }
}
