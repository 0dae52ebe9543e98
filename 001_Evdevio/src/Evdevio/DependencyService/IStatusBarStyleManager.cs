/*
 * Contract for switching the status bar between a coloured style and a white one.
 */
namespace Evdevio.DependencyService
{
    public interface IStatusBarStyleManager
    {
        void SetColoredStatusBar(string hexColor);
        void SetWhiteStatusBar();
    }
}
