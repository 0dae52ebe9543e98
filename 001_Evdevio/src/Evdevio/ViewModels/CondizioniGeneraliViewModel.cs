/*
 * Backs a page that shows a fixed terms web page, logs an analytics event on Initialize and goes
 * back on BackCommand.
 */
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace Evdevio.ViewModels
{
    public class CondizioniGeneraliViewModel : BindableBase, IInitialize
    {
        private INavigationService _navigationService;

        /// <summary>
        /// The getter creates a new DelegateCommand on every read, and each one calls GoBack.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public string MainWebUri => "https://barbershop.example/condizioni-generali";

        private bool _iswaiting;

        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }

        public CondizioniGeneraliViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // IsWaiting starts as true, and nothing in this class sets it back to false.
            IsWaiting = true;
        }

        public async void GoBack()
        {
            await _navigationService.GoBackAsync();
        }

        public void Initialize(INavigationParameters parameters)
        {
            Analytics.TrackEvent("CondizioniGenerali");
        }
    }
}
