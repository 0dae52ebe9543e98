// Stand-in for MonkeyCache and MonkeyCache.FileStore: a file store with expiry under the phone's storage folder.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using StandIn;

namespace MonkeyCache
{
    /// <summary>
    /// Fewer members than MonkeyCache's IBarrel: no ETags, no reading of expirations and no key
    /// listing.
    /// </summary>
    public interface IBarrel
    {
        void Add<T>(string key, T data, TimeSpan expireIn);

        T Get<T>(string key);

        bool Exists(string key);

        bool IsExpired(string key);

        void Empty(params string[] key);

        void EmptyAll();

        void EmptyExpired();
    }
}

namespace MonkeyCache.FileStore
{
    public class Barrel : IBarrel
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static string ApplicationId { get; set; }

        public static IBarrel Current { get; } = new Barrel();

        // One file per key: the key, when it expires (UTC) and the data (a string as it is, anything else as JSON).
        class Entry
        {
            public string Key { get; set; }

            public DateTime ExpiresUtc { get; set; }

            public string Data { get; set; }
        }

        static string Folder
        {
            get
            {
                if (string.IsNullOrEmpty(ApplicationId))
                    throw new InvalidOperationException("Barrel.ApplicationId must be set before the barrel is used");
                var folder = Path.Combine(Phone.DataFolder, ApplicationId);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        static string PathOf(string key)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                return Path.Combine(Folder, BitConverter.ToString(hash).Replace("-", ""));
            }
        }

        static Entry Read(string path) => File.Exists(path) ? JsonConvert.DeserializeObject<Entry>(File.ReadAllText(path)) : null;

        public void Add<T>(string key, T data, TimeSpan expireIn)
        {
            var entry = new Entry
            {
                Key = key,
                ExpiresUtc = DateTime.UtcNow.Add(expireIn),
                Data = data is string text ? text : JsonConvert.SerializeObject(data, settings)
            };
            lock (settings)
                File.WriteAllText(PathOf(key), JsonConvert.SerializeObject(entry));
        }

        public T Get<T>(string key)
        {
            Entry entry;
            lock (settings)
                entry = Read(PathOf(key));
            if (entry == null)
                return default;
            if (typeof(T) == typeof(string))
                return (T)(object)entry.Data;
            return JsonConvert.DeserializeObject<T>(entry.Data, settings);
        }

        public bool Exists(string key)
        {
            lock (settings)
                return File.Exists(PathOf(key));
        }

        public bool IsExpired(string key)
        {
            lock (settings)
            {
                var entry = Read(PathOf(key));
                return entry == null || entry.ExpiresUtc < DateTime.UtcNow;
            }
        }

        public void Empty(params string[] key)
        {
            lock (settings)
                foreach (var k in key)
                    File.Delete(PathOf(k));
        }

        public void EmptyAll()
        {
            lock (settings)
                foreach (var file in Directory.GetFiles(Folder))
                    File.Delete(file);
        }

        public void EmptyExpired()
        {
            lock (settings)
                foreach (var file in Directory.GetFiles(Folder))
                    if (Read(file).ExpiresUtc < DateTime.UtcNow)
                        File.Delete(file);
        }
    }
}
