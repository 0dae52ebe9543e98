// Stand-in for Plugin.Media (Xam.Plugin.Media): the stand-in phone has no photo gallery.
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
        public static IMedia Current { get; } = new NoGallery();

        class NoGallery : IMedia
        {
            public bool IsPickPhotoSupported => false;

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult<MediaFile>(null);
        }
    }
}
