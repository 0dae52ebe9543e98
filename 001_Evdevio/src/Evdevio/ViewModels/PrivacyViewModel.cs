/*
 * Backs a privacy view: initializing it logs a "Privacy" analytics event, and its back command
 * asks the injected navigation service to return to the previous page.
 */
using Evdevio.Resources;
using Microsoft.AppCenter.Analytics;
using Plugin.FirebasePushNotification;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Evdevio.ViewModels
{
    public class PrivacyViewModel : BindableBase, IInitialize
    {
        private INavigationService _navigationService;

        /// <summary>
        /// The expression body builds a new command on each read, so every binding gets its own
        /// instance.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        private bool _iswaiting;

        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }

        public PrivacyViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public async void GoBack()
        {
            await _navigationService.GoBackAsync();
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void Initialize(INavigationParameters parameters)
        {
            Analytics.TrackEvent("Privacy");
        }
    }
}
