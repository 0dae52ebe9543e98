/*
 * Contract for a loading indicator with a title, shown and then hidden.
 */
namespace Evdevio.Helpers
{
    public interface ILoaderInterface
    {
        void Show(string title = "un attimo...");
        void Hide();
    }
}
