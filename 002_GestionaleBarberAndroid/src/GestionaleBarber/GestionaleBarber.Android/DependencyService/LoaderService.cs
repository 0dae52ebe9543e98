using Acr.UserDialogs;
using Evdevio.Helpers;

// The platform loader the view models reach through DependencyService (ILoaderInterface): the "un attimo..." wait dialog.
[assembly: Xamarin.Forms.Dependency(typeof(Evdevio.Droid.DependencyService.LoaderService))]
namespace Evdevio.Droid.DependencyService
{
    public class LoaderService : ILoaderInterface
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
