/*
 * Backs a popup that asks the user to enable notifications. One command sets an app-wide flag and
 * opens the operating system's settings page for the app. The other records that the user goes on
 * without notifications and resets navigation to MainPage. Show and Hide are empty, so no loader
 * is ever displayed.
 */
using Evdevio.Helpers;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Essentials;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Microsoft.AppCenter.Analytics;

namespace Evdevio.ViewModels
{
    public class PopUpAttivaNotificheViewModel : BindableBase, INavigationAware, ILoaderInterface
    {
        INavigationService _navigationService;

        public PopUpAttivaNotificheViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

        }

        #region Commands


        public DelegateCommand VaiAImpostazioniCommand
        {
            get
            {
                return new DelegateCommand(VaiAImpostazioni);
            }
        }

        public DelegateCommand UsaSenzaNotificheCommand
        {
            get
            {
                return new DelegateCommand(UsaSenzaNotifiche);
            }
        }


        #endregion

        #region METHODS

        #region ILoaderInterface

        public void Show(string title = "un attimo...")
        {
        }

        public void Hide()
        {
        }

        #endregion

        #region INavigation

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        #endregion


        #endregion

        #region NAVIGATION


        /// <summary>
        /// The flag is set before leaving the app for the settings screen.
        /// </summary>
        void VaiAImpostazioni()
        {
            App.SonoUscitoPerAndareInSettings = true;
            AppInfo.ShowSettingsUI();
        }

        /// <summary>
        /// The absolute "/MainPage" path replaces the navigation stack, so the popup cannot be
        /// returned to with back.
        /// </summary>
        void UsaSenzaNotifiche()
        {
            App.ContinueWithoutNotification = true;
            _navigationService.NavigateAsync("/MainPage");
        }


        #endregion
    }
}
