// Stand-in for FFImageLoading (Forms, Svg.Forms, Config): image views that hold their source (nothing is decoded or drawn).
using Xamarin.Forms;

namespace FFImageLoading.Config
{
    public class Configuration { }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public bool DownsampleToViewSize { get; set; }
        public System.Collections.Generic.List<Work.ITransformation> Transformations { get; set; } = new System.Collections.Generic.List<Work.ITransformation>();
    }

    // A source text ("resource://Evdevio.Resources.back.svg", a URL, a file) in code.
    public class ImageSourceConverter
    {
        public object ConvertFromInvariantString(string value) => (ImageSource)value;
    }
}

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage { }
}

namespace FFImageLoading.Work
{
    // Where an image comes from (the app only names the type).
    public enum ImageSource { }

    public interface ITransformation { }
}

namespace FFImageLoading.Cache
{
    public enum CacheType { All }
}

namespace FFImageLoading
{
    // The image cache: the stand-in keeps none, so there is nothing to invalidate.
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public System.Threading.Tasks.Task InvalidateCacheAsync(Cache.CacheType cacheType) => System.Threading.Tasks.Task.CompletedTask;
    }
}

namespace FFImageLoading.Transformations
{
    // Tints the image (nothing is drawn here).
    public class TintTransformation : Work.ITransformation
    {
        public bool EnableSolidColor { get; set; }
        public string HexColor { get; set; }
    }
}
