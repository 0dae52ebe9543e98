using Acr.UserDialogs;
using Evdevio.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(Evdevio.Droid.DependencyService.Loader))]
namespace Evdevio.Droid.DependencyService
{
    // The "un attimo..." wait indicator that the view models show through DependencyService.
    public class Loader : ILoaderInterface
    {
        public void Show(string title = "un attimo...")
        {
            UserDialogs.Instance.ShowLoading(title);
        }

        public void Hide()
        {
            UserDialogs.Instance.HideLoading();
        }
    }
}
