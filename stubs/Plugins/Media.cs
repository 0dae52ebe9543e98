// Stand-in for Plugin.Media (Xam.Plugin.Media): the photo picker of the stand-in phone. It shows "pick:" and the user
// answers with the path of a file on this machine (nothing: no photo picked).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile
    {
        readonly Func<Stream> streamGetter;

        public MediaFile(string path, Func<Stream> streamGetter)
        {
            Path = path;
            this.streamGetter = streamGetter;
        }

        public string Path { get; }

        public Stream GetStream() => streamGetter();
    }

    public interface IMedia
    {
        bool IsPickPhotoSupported { get; }

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Gallery();

        class Gallery : IMedia
        {
            public bool IsPickPhotoSupported => true;

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
            {
                var path = StandIn.Phone.Ask("pick:")?.Trim();
                return Task.FromResult(string.IsNullOrEmpty(path) ? null : new MediaFile(path, () => File.OpenRead(path)));
            }
        }
    }
}
