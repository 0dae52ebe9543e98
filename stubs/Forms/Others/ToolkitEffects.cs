// Stand-in for Xamarin.Toolkit.Effects: the app imports the namespace and uses none of its effects.
namespace Xamarin.Toolkit.Effects
{
    public static class Effects { }
}
