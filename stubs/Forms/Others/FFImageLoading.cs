// Stand-in for FFImageLoading (Forms, Svg.Forms, Config): image views that hold their source (nothing is decoded or drawn).
using Xamarin.Forms;

namespace FFImageLoading.Config
{
    public class Configuration { }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image { }
}

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage { }
}
