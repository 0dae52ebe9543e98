/*
 * Backs the page of a multi-step periodic booking flow where the user picks a start time.
 * OnNavigatedTo reads the steps, services, client, morning and afternoon windows, slot length and
 * frequency from the navigation parameters, highlights the current step and builds the slot list
 * with CreaFasceGiorno. Choosing a slot through Chips writes it onto the current step, advances
 * the shared App.NStepPrenotazione index and navigates to "DateRange". GoBack undoes the step
 * highlight, moves the index back and returns the carried state to the previous page.
 */
using System;

namespace Evdevio.ViewModels
{
    public class PrenotazionePeriodicaOraViewModel : Prism.Mvvm.BindableBase, Prism.Navigation.INavigatedAware
    {
        private readonly Prism.Navigation.INavigationService _navigationService;

        bool _iswaiting = false;
        int _ID_ClienteCheStaPrenotando = 0;

        /// <summary>
        /// Slot length in minutes, used as the gap between consecutive slot start times.
        /// </summary>
        int _nMinutiFasciaOraria = 0;


        /// <summary>
        /// Only received in OnNavigatedTo and forwarded unchanged, both forward and back.
        /// </summary>
        int frequenza = 0;

        int _nStep = 0;
        string _prestazioneScelta = null;

        string _dataVisualizzata;

        string _Nome_ClienteCheStaPrenotando = null;
        string _giorno = null;

        System.Collections.ObjectModel.ObservableCollection<Models.FasciaConNPostazioni> _listadavisualizzare;

        /// <summary>
        /// Morning and afternoon windows stay at TimeSpan.Zero unless their parameters arrive,
        /// which makes CreaFasceGiorno skip that window.
        /// </summary>
        System.TimeSpan _MattinaInizio;
        System.TimeSpan _MattinaFine;

        System.TimeSpan _PomeriggioInizio;
        System.TimeSpan _PomeriggioFine;

        private Prism.Commands.DelegateCommand<Models.FasciaConNPostazioni> _selItemCommand;
        Evdevio.Models.Postazione _postazione;


        System.Collections.ObjectModel.ObservableCollection<Models.Prestazione> ElencoPrestazioni = new System.Collections.ObjectModel.ObservableCollection<Models.Prestazione>();
        private System.Collections.ObjectModel.ObservableCollection<Models.Postazione> elencoPP = new System.Collections.ObjectModel.ObservableCollection<Models.Postazione>();


        /// <summary>
        /// A new command is built on every read, while ChipsCommand below is created once and
        /// cached.
        /// </summary>
        public Prism.Commands.DelegateCommand BackCommand => new Prism.Commands.DelegateCommand(GoBack);
        public Prism.Commands.DelegateCommand<Models.FasciaConNPostazioni> ChipsCommand => _selItemCommand ?? (_selItemCommand = new Prism.Commands.DelegateCommand<Models.FasciaConNPostazioni>(Chips));
        System.Collections.ObjectModel.ObservableCollection<Models.Step> _listaStepsDaVisualizzare;

        public System.Collections.ObjectModel.ObservableCollection<Models.Step> ListaStepsDaVisualizzare
        {
            get { return _listaStepsDaVisualizzare; }
            set { SetProperty(ref _listaStepsDaVisualizzare, value); }
        }
        public int NStep
        {
            get { return _nStep; }
            set { SetProperty(ref _nStep, value); }
        }

        public string Giorno
        {
            get { return _giorno; }
            set { SetProperty(ref _giorno, value); }
        }
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }
        public string DataVisualizzata
        {
            get { return _dataVisualizzata; }
            set { SetProperty(ref _dataVisualizzata, value); }
        }

        public string PrestazioneScelta
        {
            get { return _prestazioneScelta; }
            set { SetProperty(ref _prestazioneScelta, value); }
        }

        public System.Collections.ObjectModel.ObservableCollection<Models.FasciaConNPostazioni> ListaDaVisualizzare
        {
            get { return _listadavisualizzare; }
            set { SetProperty(ref _listadavisualizzare, value); }
        }

        public PrenotazionePeriodicaOraViewModel(Prism.Navigation.INavigationService navigationService)
        {
            this._navigationService = navigationService;

        }
        public void GoBack()
        {
            // Resets the current step to its not-yet-reached look before the index is moved back.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (System.Drawing.Color)Xamarin.Forms.Color.White;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5F;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            // App.NStepPrenotazione is shared across pages, so the previous page indexes the step
            // list with the decremented value.
            App.NStepPrenotazione--;
            Prism.Navigation.NavigationParameters parametri = new Prism.Navigation.NavigationParameters();
            parametri.Add("Prestazioni", ElencoPrestazioni);
            parametri.Add("Giorno", Giorno);
            parametri.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parametri.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            parametri.Add("Frequenza", frequenza);
            parametri.Add("step", ListaStepsDaVisualizzare);
            // Postazione and elencoPP are forwarded only when non-null; elencoPP starts as an
            // empty collection, so it is sent unless a null came in through the parameters.
            if (_postazione != null) { parametri.Add("Postazione", _postazione); }
            if (elencoPP != null) { parametri.Add("elencoPP", elencoPP); }
            _navigationService.GoBackAsync(parametri);
        }
        public async void Chips(Models.FasciaConNPostazioni paramData)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotazionePeriodicaOra | Chips", null);
            // The chosen slot's label is stored on the current step and dimmed before the index
            // advances, so the next page highlights the following step.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = paramData.Descrizione;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5F;
            App.NStepPrenotazione++;
            // The same returned date is sent as both "fine" and "MaxData".
            var dataFine = await Helpers.LeggiInformazioniMancanti.LeggiDataUltimaDisponibilita("");

            Prism.Navigation.NavigationParameters NP = new Prism.Navigation.NavigationParameters();
            NP.Add("Azione", "PrenotazionePeriodica");
            NP.Add("Prestazioni", ElencoPrestazioni);
            NP.Add("Giorno", Giorno);
            NP.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            NP.Add("Fascia", paramData);
            NP.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            // The range offered on the next page starts from tomorrow's date.
            NP.Add("inizio", DateTime.Now.Date.AddDays(1));
            NP.Add("fine", dataFine);
            NP.Add("MaxData", dataFine);
            NP.Add("Frequenza", frequenza);
            NP.Add("step", ListaStepsDaVisualizzare);
            if (_postazione != null) { NP.Add("Postazione", _postazione); }
            if (elencoPP != null) { NP.Add("elencoPP", elencoPP); }
            await _navigationService.NavigateAsync("DateRange", NP);


        }

        private void CreaFasceGiorno()
        {
            // Replaces the slot list with a fresh collection, then appends each window's slots in
            // order, morning first.
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotazionePeriodicaGiorno | CreaFasceGiorno", null);
            IsWaiting = true;
            ListaDaVisualizzare = new System.Collections.ObjectModel.ObservableCollection<Models.FasciaConNPostazioni>();


            TimeSpan data;

            // The window is used only when its start is strictly before its end.
            if (_MattinaInizio != _MattinaFine && _MattinaInizio < _MattinaFine)
            {
                data = _MattinaInizio;
                // A slot is added before the end test, so the first start is always listed;
                // afterwards a start is kept only if it plus one slot length does not pass the
                // end. With 09:00–10:00 and 30 minutes: 09:00 is added, 09:30 is kept because
                // 10:00 is not past 10:00, then 10:00 stops because 10:30 is.
                do
                {
                    Models.FasciaConNPostazioni fascia = new Models.FasciaConNPostazioni();
                    // Builds a DateTime from the TimeSpan ticks so it can be formatted as a
                    // 24-hour time, for example 09:00 for nine hours.
                    fascia.Descrizione = new DateTime(data.Ticks).ToString("HH:mm");
                    fascia.Inizio = data;
                    ListaDaVisualizzare.Add(fascia);
                    data = data.Add(new TimeSpan(0, _nMinutiFasciaOraria, 0));
                }
                while (!(data.Add(new TimeSpan(0, _nMinutiFasciaOraria, 0)) > _MattinaFine));
            }

            if (_PomeriggioInizio != _PomeriggioFine && _PomeriggioInizio < _PomeriggioFine)
            {
                data = _PomeriggioInizio;
                do
                {
                    Models.FasciaConNPostazioni fascia = new Models.FasciaConNPostazioni();
                    fascia.Descrizione = new DateTime(data.Ticks).ToString("HH:mm");
                    fascia.Inizio = data;
                    ListaDaVisualizzare.Add(fascia);
                    data = data.Add(new TimeSpan(0, _nMinutiFasciaOraria, 0));
                }
                while (!(data.Add(new TimeSpan(0, _nMinutiFasciaOraria, 0)) > _PomeriggioFine));
            }
            IsWaiting = false;
        }
        public void OnNavigatedFrom(Prism.Navigation.INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Must run before any command: it fills every field that GoBack, Chips and CreaFasceGiorno
        /// read.
        /// </summary>
        public void OnNavigatedTo(Prism.Navigation.INavigationParameters parameters)
        {
            IsWaiting = false;
            if (parameters.ContainsKey("step"))
            {
                ListaStepsDaVisualizzare = (System.Collections.ObjectModel.ObservableCollection<Evdevio.Models.Step>)parameters["step"];
                // NStep holds the total number of steps, not the current position.
                NStep = ListaStepsDaVisualizzare.Count;
            }
            if (parameters.ContainsKey("Postazione"))
            {
                _postazione = (Evdevio.Models.Postazione)parameters["Postazione"];
            }
            // The resource is a Xamarin.Forms color converted to System.Drawing.Color, the type
            // the Step model stores, and marks the current step as active.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (System.Drawing.Color)(Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1F;
            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (System.Collections.ObjectModel.ObservableCollection<Evdevio.Models.Prestazione>)parameters["Prestazioni"];
                // No services sends the user back; one shows its own description; several show
                // "Varie".
                if (ElencoPrestazioni.Count == 0)
                {
                    // GoBackAsync is not awaited, so the rest of this method still runs and the
                    // slots are still built.
                    _navigationService.GoBackAsync();
                }
                else if (ElencoPrestazioni.Count == 1)
                {
                    PrestazioneScelta = ElencoPrestazioni[0].Descrizione;
                }
                else
                {
                    PrestazioneScelta = "Varie";
                }
            }
            else
            {
                // Without a service list the page also goes back, again without stopping the code
                // that follows.
                _navigationService.GoBackAsync();
            }

            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }

            if (parameters.ContainsKey("Giorno"))
            {
                Giorno = (parameters["Giorno"]).ToString();
            }

            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = (parameters["Nome_ClienteCheStaPrenotando"]).ToString();
            }

            if (parameters.ContainsKey("elencoPP"))
            {
                elencoPP = (System.Collections.ObjectModel.ObservableCollection<Evdevio.Models.Postazione>)parameters["elencoPP"];
            }

            // All four window bounds must be read before CreaFasceGiorno runs, since a missing
            // bound keeps its previous or zero value.
            if (parameters.ContainsKey("MattinaInizio"))
            {
                _MattinaInizio = (TimeSpan)parameters["MattinaInizio"];
            }

            if (parameters.ContainsKey("MattinaFine"))
            {
                _MattinaFine = (TimeSpan)parameters["MattinaFine"];
            }

            if (parameters.ContainsKey("PomeriggioInizio"))
            {
                _PomeriggioInizio = (TimeSpan)parameters["PomeriggioInizio"];
            }

            if (parameters.ContainsKey("PomeriggioFine"))
            {
                _PomeriggioFine = (TimeSpan)parameters["PomeriggioFine"];
            }

            if (parameters.ContainsKey("NMinutiFasciaOraria"))
            {
                _nMinutiFasciaOraria = (int)parameters["NMinutiFasciaOraria"];
            }

            if (parameters.ContainsKey("Frequenza"))
            {
                frequenza = (int)parameters["Frequenza"];
            }

            // Runs last, so the slots use the window and slot length read above.
            CreaFasceGiorno();
        }
    }
}
