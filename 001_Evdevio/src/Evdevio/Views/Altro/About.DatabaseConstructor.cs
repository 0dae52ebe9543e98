/*
 * Builds the About page: it labels the user's credits record with the About object in the user's
 * language, saves it, then binds a new AboutVM.
 */
using Evdevio.Models;
using Evdevio.Services;
using Evdevio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views\\Altro\\About.xaml")]
    public partial class About : ContentPage
    {
        public About()
        {
            InitializeComponent();

            // The assignment only persists because SaveCredits runs after it on the same record.
            Credits c = App.Database.GetUserCredits();
            c.Object = EvdevioObject.About.GetValue(Di.OperationManager.MyUser.Language);
            App.Database.SaveCredits(c);

            BindingContext = new AboutVM();
        }

        private sealed class CreditsHelper
        {
            private static void SetObject(Credits credits, string value)
            {
                Credits target = credits;
                // With a null record nothing is written.
                if (credits != null)
                {
                    target.Object = value;
                    return;
                }
            }

            private static object AsObject(Credits credits)
            {
                return credits;
            }
        }
    }
}
