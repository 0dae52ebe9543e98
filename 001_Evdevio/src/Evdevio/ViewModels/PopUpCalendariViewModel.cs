/*
 * Lets the user pick one calendar from a popup list and then passes the booking data onward.
 * Initialize copies the booking values it receives as navigation parameters into fields. Both
 * commands later read those fields back into a new parameter set and navigate to the route stored
 * in VaiA. Selecting a calendar (SelectItemCommand, which runs SceltaEffettuata) sends that
 * calendar's name, while the back command sends an empty name instead. Initialize therefore has to
 * run before either command, because the destination route and every forwarded value come only
 * from it.
 */
using Evdevio.Models;
using Evdevio.Views;
using Microsoft.AppCenter.Analytics;
using Plugin.Calendars.Abstractions;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evdevio.ViewModels
{
    public class PopUpCalendariViewModel : BindableBase, IInitialize
    {
        private List<Plugin.Calendars.Abstractions.Calendar> _listadavisualizzare;
        /// <summary>
        /// Bound list of calendars shown in the popup; it is filled only when Initialize receives
        /// an "elenco" parameter, and SetProperty raises the change notification so the bound view
        /// refreshes.
        /// </summary>
        public List<Plugin.Calendars.Abstractions.Calendar> ListaDaVisualizzare
        {
            get
            {
                return _listadavisualizzare;
            }
            set
            {
                SetProperty(ref _listadavisualizzare, value);
            }
        }
        /// <summary>
        /// Destination route used by both the selection and the back command; it stays null if
        /// Initialize got no "VaiA" key.
        /// </summary>
        private string VaiA;
        private string _Nome_ClienteCheStaPrenotando;
        private string Giorno;
        ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        private DelegateCommand<Plugin.Calendars.Abstractions.Calendar> _selItemCommand;
        INavigationService _navigationService { get; }
        private Prestazione _prestazioneDaPrenotazione;
        ObservableCollection<Postazione> elencoPP = new ObservableCollection<Postazione>();
        private int _ID_ClienteCheStaPrenotando;
        private int frequenza;
        /// <summary>
        /// _UltimaDataDisponibilita travels under the key "MaxData", both when it is read in
        /// Initialize and when it is sent on.
        /// </summary>
        private DateTime _data, _inizio, _fine, _UltimaDataDisponibilita;
        private FasciaConNPostazioni _fascia;
        private Postazione postazioneScelta;
        public DelegateCommand NavigateBackCommand { get; }
        /// <summary>
        /// The command is created on first access and the same instance is returned afterwards.
        /// </summary>
        public DelegateCommand<Plugin.Calendars.Abstractions.Calendar> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<Plugin.Calendars.Abstractions.Calendar>(SceltaEffettuata));
        ObservableCollection<Step> _listaStepsDaVisualizzare;
        public PopUpCalendariViewModel(INavigationService navigationService)
        {

            _navigationService = navigationService;
            NavigateBackCommand = new DelegateCommand(OnNavigateBackCommandExecuted);
        }


        /// <summary>
        /// paramData must not be null, since its Name is read directly; only the name, not the
        /// calendar object, goes to the next page.
        /// </summary>
        public void SceltaEffettuata(Plugin.Calendars.Abstractions.Calendar paramData)
        {
            Analytics.TrackEvent("PopUpCalendari | Chips");
            NavigationParameters n = new NavigationParameters();
            n.Add("Calendario", paramData.Name);
            n.Add("Prestazioni", ElencoPrestazioni);
            n.Add("Data", _data);
            n.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            n.Add("Fascia", _fascia);
            n.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            n.Add("step", _listaStepsDaVisualizzare);
            n.Add("elencoPP", elencoPP);
            n.Add("Giorno", Giorno);
            n.Add("inizio", _inizio);
            n.Add("fine", _fine);
            n.Add("MaxData", _UltimaDataDisponibilita);
            n.Add("Frequenza", frequenza);
            // The "Postazione" key is added only when a station was received, so the target page
            // can tell whether one was chosen by checking ContainsKey.
            if (postazioneScelta != null)
            {
                n.Add("Postazione", postazioneScelta);
            }
            // The returned task is not awaited, so this method returns before the navigation has
            // finished.
            _navigationService.NavigateAsync(VaiA, n);
        }



        public void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Every key is optional; a missing key leaves its field unchanged, for example an empty
        /// collection, 0, DateTime.MinValue or null. The casts are direct, so a value stored under
        /// a key with a different type throws InvalidCastException.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("elenco"))
            {
                ListaDaVisualizzare = (List<Plugin.Calendars.Abstractions.Calendar>)parameters["elenco"];
            }
            if (parameters.ContainsKey("VaiA"))
            {
                // ToString is called on the stored value, so a key present with a null value
                // throws here.
                VaiA = parameters["VaiA"].ToString();
            }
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
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }
            if (parameters.ContainsKey("Data"))
            {
                _data = (DateTime)parameters["Data"];
            }
            if (parameters.ContainsKey("Fascia"))
            {
                _fascia = (FasciaConNPostazioni)parameters["Fascia"];
            }
            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            }
            if (parameters.ContainsKey("Postazione"))
            {
                postazioneScelta = (Postazione)parameters["Postazione"];
            }
            if (parameters.ContainsKey("Giorno"))
            {
                Giorno = parameters["Giorno"].ToString();
            }
            if (parameters.ContainsKey("inizio"))
            {
                _inizio = (DateTime)parameters["inizio"];
            }
            if (parameters.ContainsKey("fine"))
            {
                _fine = (DateTime)parameters["fine"];
            }
            if (parameters.ContainsKey("MaxData"))
            {
                _UltimaDataDisponibilita = (DateTime)parameters["MaxData"];
            }
            if (parameters.ContainsKey("Frequenza"))
            {
                frequenza = (int)parameters["Frequenza"];
            }
        }
        /// <summary>
        /// Cancels the choice but still returns every stored value to the VaiA route, so the
        /// previous step can rebuild its state. "Calendario" is sent as an empty string rather than
        /// left out, so the key is present on both paths.
        /// </summary>
        private void OnNavigateBackCommandExecuted()
        {
            Analytics.TrackEvent("PopUpCalendari | Annullata");
            NavigationParameters n = new NavigationParameters();
            n.Add("Calendario", "");
            n.Add("Data", _data);
            n.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            n.Add("Fascia", _fascia);
            n.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            n.Add("step", _listaStepsDaVisualizzare);
            n.Add("elencoPP", elencoPP);
            n.Add("Prestazioni", ElencoPrestazioni);
            n.Add("Giorno", Giorno);
            n.Add("inizio", _inizio);
            n.Add("fine", _fine);
            n.Add("MaxData", _UltimaDataDisponibilita);
            n.Add("Frequenza", frequenza);
            if (postazioneScelta != null)
            {
                n.Add("Postazione", postazioneScelta);
            }
            _navigationService.NavigateAsync(VaiA, n);
        }
    }
}
