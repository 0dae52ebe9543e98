/*
 * Shows stored HTML text in a web view. The constructor starts with an empty HtmlWebViewSource,
 * and every navigation to the page fills it again from local storage through
 * ScriviLeggiDatiLocali.LeggiBacheca. BackCommand returns through the Prism navigation service and
 * then clears IsWaiting.
 */
using System;
using Evdevio.Helpers;
using Evdevio.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Evdevio.ViewModels
{
    public class BachecaViewModel : BindableBase, INavigatedAware
    {
        private INavigationService _navigationService;

        private bool _iswaiting;
        private HtmlWebViewSource _testoHtmlWebViewSource;

        #region Prism commands --------------------------------
        public DelegateCommand BackCommand =>
          new DelegateCommand(GoBack);
        #endregion

        #region BindableBase ----------------------------------
        public HtmlWebViewSource TestoHtmlWebViewSource
        {
            get => _testoHtmlWebViewSource;
            set => SetProperty(ref _testoHtmlWebViewSource, value);
        }

        public bool IsWaiting
        {
            get => _iswaiting;
            set => SetProperty(ref _iswaiting, value);
        }
        #endregion

        #region Constructor -----------------------------------
        public BachecaViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            // Creates the source once with empty HTML, so the view binds to a non-null object
            // before OnNavigatedTo loads the text.
            TestoHtmlWebViewSource = new HtmlWebViewSource();
            TestoHtmlWebViewSource.Html = String.Empty;
            IsWaiting = false;
        }
        #endregion

        #region Metodi -------------------------------------
        /// <summary>
        /// Torna alla pagina precedente
        /// </summary>
        public async void GoBack()
        {
            // IsWaiting is cleared only after the awaited back navigation has completed.
            await _navigationService.GoBackAsync();
            IsWaiting = false;
        }
        #endregion

        #region INavigation -----------------------------------
        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Reloads the text on every visit instead of caching it. It sets Html on the existing
        /// source object rather than assigning a new TestoHtmlWebViewSource, so this view model
        /// raises no PropertyChanged for that property.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Prendiamo dati locali della bacheca
            TestoHtmlWebViewSource.Html = await ScriviLeggiDatiLocali.LeggiBacheca();
            IsWaiting = false;
        }
        #endregion
    }
}
