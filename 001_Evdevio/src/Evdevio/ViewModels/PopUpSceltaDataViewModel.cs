/*
 * Lets the user pick a booking date in a popup and moves the booking flow on once the date is
 * accepted. OnNavigatedTo hides any loading overlay and copies the incoming booking data into
 * fields. When the calendar's value changes, ValueChanged checks that SelectedDate is later than
 * now and stores it as BookingDate. It may also mark the current step and advance
 * App.NStepPrenotazione, then shows the loader and navigates to "/" + _vaiA. The back command
 * sends the same data to "/" + _tornaA. SceltaEffettuata lets only one accepted date be handled
 * per instance.
 */
using Evdevio.Helpers;
using Evdevio.Models;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Syncfusion.SfCalendar.XForms;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using Xamarin.Forms;

namespace Evdevio.ViewModels
{
    public class PopUpSceltaDataViewModel : BindableBase, INavigationAware, ILoaderInterface
    {
        INavigationService _navigationService;
        private DelegateCommand<SfCalendar> _selItemCommand;
        private int _ID_ClienteCheStaPrenotando;
        private string _Nome_ClienteCheStaPrenotando, _tornaA, _vaiA;
        /// <summary>
        /// SelectedDate starts at the current moment (set in the constructor). BookingDate keeps
        /// its default value until a date is accepted or rejected.
        /// </summary>
        private DateTime _selectedDate, _bookingDate, _minDate, _maxDate;
        private Prestazione _prestazioneDaPrenotazione;
        ObservableCollection<Step> _listaStepsDaVisualizzare;
        ObservableCollection<Postazione> elencoPP = new ObservableCollection<Postazione>();
        ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        private Postazione postazioneScelta;
        /// <summary>
        /// Becomes true on the first value change and goes back to false only when the date is
        /// rejected, so later changes after an accepted date are ignored.
        /// </summary>
        bool SceltaEffettuata;
        public DelegateCommand NavigateBackCommand { get; }
        /// <summary>
        /// A new DelegateCommand is created on every read of this property.
        /// </summary>
        public DelegateCommand ValueChangedCommand => new DelegateCommand(ValueChanged);

        public DateTime SelectedDate
        {
            get => _selectedDate;
            set => SetProperty(ref _selectedDate, value);
        }
        public DateTime BookingDate
        {
            get => _bookingDate;
            set => SetProperty(ref _bookingDate, value);
        }
        public DateTime MinDate
        {
            get => _minDate;
            set => SetProperty(ref _minDate, value);
        }
        public DateTime MaxDate
        {
            get => _maxDate;
            set => SetProperty(ref _maxDate, value);
        }
        public PopUpSceltaDataViewModel(INavigationService navigationService)
        {
            SelectedDate = DateTime.Now;
            _navigationService = navigationService;
            NavigateBackCommand = new DelegateCommand(OnNavigateBackCommandExecuted);
        }
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // Closes a loader that may still be showing from a Show call made before navigating
            // here.
            Hide();
            _prestazioneDaPrenotazione = parameters.GetValue<Prestazione>("Prestazione");
            if (parameters.ContainsKey("Postazione"))
            {
                postazioneScelta = (Postazione)parameters["Postazione"];
            }
            _ID_ClienteCheStaPrenotando = parameters.GetValue<int>("ID_ClienteCheStaPrenotando");
            _Nome_ClienteCheStaPrenotando = parameters.GetValue<string>("Nome_ClienteCheStaPrenotando");
            if (parameters.ContainsKey("elencoPP"))
            {
                elencoPP = (ObservableCollection<Postazione>)parameters["elencoPP"];
            }
            if (parameters.ContainsKey("step"))
            {
                _listaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            }
            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
            }
            if (parameters.ContainsKey("Postazione"))
            {
                postazioneScelta = (Postazione)parameters["Postazione"];
            }
            if (parameters.ContainsKey("TornaA"))
            {
                _tornaA = parameters["TornaA"].ToString();
            }
            if (parameters.ContainsKey("VaiA"))
            {
                _vaiA = parameters["VaiA"].ToString();
            }
        }
        private void ValueChanged()
        {
            // The flag is set before validation so that re-entrant value changes during handling
            // are skipped.
            if (!SceltaEffettuata)
            {
                SceltaEffettuata = !SceltaEffettuata;
                BookingDate = SelectedDate;
                // The comparison includes the time of day. If the calendar yields today at 00:00,
                // that is earlier than the current moment and is rejected, while tomorrow at 00:00
                // is accepted.
                if (SelectedDate <= DateTime.Now)
                {
                    BookingDate = DateTime.Now;
                    // Resetting the flag lets the user pick another date after the alert.
                    SceltaEffettuata = false;
                    // The alert is not awaited, so the method returns while the dialog is still
                    // open.
                    Application.Current.MainPage.DisplayAlert("Attenzione", "Devi selezionare un giorno successivo al giorno corrente!", "OK");
                    return;
                }
                // When the order code is "COQU" the step list is left untouched. Otherwise
                // _listaStepsDaVisualizzare must be non-null and App.NStepPrenotazione must be a
                // valid index. For example, with index 1 and 5 March, step 1 gets "05/03" and
                // opacity 0.5, and the index becomes 2.
                if (App.OrdinePrenotazione != "COQU")
                {
                    _listaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = BookingDate.ToString("dd/MM");
                    _listaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
                    App.NStepPrenotazione++;
                }

                NavigationParameters popUpparameters = new NavigationParameters();
                popUpparameters.Add("Prestazione", _prestazioneDaPrenotazione);
                popUpparameters.Add("Data", BookingDate);
                popUpparameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                popUpparameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                popUpparameters.Add("step", _listaStepsDaVisualizzare);
                popUpparameters.Add("Prestazioni", ElencoPrestazioni);
                if (postazioneScelta != null)
                {
                    popUpparameters.Add("Postazione", postazioneScelta);
                }
                // elencoPP starts as an empty collection and changes only through the "elencoPP"
                // parameter, so "Periodica" = false is added unless that parameter held null.
                if (elencoPP != null)
                {
                    popUpparameters.Add("Periodica", false);
                }

                Show("un attimo...");
                // The leading "/" makes Prism navigate absolutely, replacing the navigation stack
                // instead of pushing onto it.
                _navigationService.NavigateAsync("/" + _vaiA, popUpparameters);
            }
        }
        /// <summary>
        /// Sends the same data back without validation and without touching SceltaEffettuata. If no
        /// date was picked, BookingDate is still DateTime's default value.
        /// </summary>
        private void OnNavigateBackCommandExecuted()
        {
            NavigationParameters popUpparameters = new NavigationParameters();
            popUpparameters.Add("Prestazione", _prestazioneDaPrenotazione);
            popUpparameters.Add("Data", BookingDate);
            popUpparameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            popUpparameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            popUpparameters.Add("step", _listaStepsDaVisualizzare);
            popUpparameters.Add("Prestazioni", ElencoPrestazioni);
            if (postazioneScelta != null)
            {
                popUpparameters.Add("Postazione", postazioneScelta);
            }
            if (elencoPP != null)
            {
                popUpparameters.Add("Periodica", false);
            }
            Show("un attimo...");
            _navigationService.NavigateAsync("/" + _tornaA, popUpparameters);
        }
        public void Show(string title = "un attimo...")
        {
            // Forwards to the platform loader registered with DependencyService, which throws if
            // no implementation is registered.
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Show("un attimo...");

        }

        public void Hide()
        {
            // Hides the overlay through the same registered platform loader that Show uses.
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Hide();

        }
    }
}
