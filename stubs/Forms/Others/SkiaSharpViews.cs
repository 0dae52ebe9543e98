// Stand-in for SkiaSharp.Views.Forms (not served here): the app imports the namespace and uses none of its views.
namespace SkiaSharp.Views.Forms
{
    public static class Views { }
}
