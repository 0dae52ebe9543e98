// Stand-in for Plugin.Badge: the app only imports the namespace, so one placeholder type.
namespace Plugin.Badge.Abstractions
{
    /// <summary>
    /// Empty, unlike Plugin.Badge's TabBadge, which holds the badge's attached properties.
    /// </summary>
    public static class TabBadge
    {
    }
}
