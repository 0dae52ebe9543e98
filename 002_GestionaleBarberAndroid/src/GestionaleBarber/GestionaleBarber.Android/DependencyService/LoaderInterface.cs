using Evdevio.Helpers;

// The loader ("un attimo...") that the view models show while they work: the stand-in phone draws nothing.
[assembly: Xamarin.Forms.Dependency(typeof(Evdevio.Droid.DependencyService.LoaderInterface))]
namespace Evdevio.Droid.DependencyService
{
    public class LoaderInterface : ILoaderInterface
    {
        public void Show(string title = "un attimo...")
        {
        }

        public void Hide()
        {
        }
    }
}
