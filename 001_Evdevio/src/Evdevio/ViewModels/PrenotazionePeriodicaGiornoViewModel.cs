/*
 * Drives the weekday step of a recurring booking wizard, where the user picks how many days apart
 * the bookings repeat (7, 14, 21 or 28) and then a weekday on which the shop is open. On arrival
 * OnNavigatedTo copies the wizard state handed over by the previous page and highlights the
 * current entry of the shared step list. It then loads the weekly opening hours, from the
 * MonkeyCache barrel or from an HTTP call retried with Polly, and after that the slot length. Each
 * day whose morning or afternoon start hour is nonzero becomes a Giorno entry, and tapping one
 * stores its hours and moves on to "PrenotazionePeriodicaOra". App.NStepPrenotazione is shared
 * wizard state: GoNext increments it and GoBack decrements it, so each page indexes the same step
 * list at its own position.
 */
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

using Microsoft.AppCenter.Analytics;
using Evdevio.Helpers;
using Evdevio.Models;
using Evdevio.Views;

namespace Evdevio.ViewModels
{
    public class PrenotazionePeriodicaGiornoViewModel : BindableBase, INavigatedAware
    {
        /// <summary>
        /// Prism navigation service received in the constructor; used for forward and back moves
        /// and for the early exits in OnNavigatedTo.
        /// </summary>
        INavigationService _navigationService;

        /// <summary>
        /// Created on first read and then reused, so the binding keeps one command instance;
        /// executing it runs DoFrequenza with the tapped Frequenza.
        /// </summary>
        DelegateCommand<Frequenza> _selFrequenza;
        public DelegateCommand<Frequenza> FrequenzaCommand => _selFrequenza ?? (_selFrequenza = new DelegateCommand<Frequenza>(DoFrequenza));

        #region ---  Eventi Pulsanti ---

        /// <summary>
        /// Builds a new command on every read; it simply calls GoBack.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        DelegateCommand<Giorno> _selItemCommand;
        /// <summary>
        /// Same lazy pattern; a tap on a weekday in ListaGiorniDaVisualizzare runs
        /// SceltaEffettuata, which goes straight on to the next page.
        /// </summary>
        public DelegateCommand<Giorno> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<Giorno>(SceltaEffettuata));
        #endregion

        /// <summary>
        /// Backing field of IsWaiting, set while the opening-hours request is in flight.
        /// </summary>
        bool _iswaiting;

        /// <summary>
        /// Per-day flags recomputed from scratch in LeggiOrari on each load; they only decide
        /// whether that day's Giorno is added to the list.
        /// </summary>
        bool _isVisibleLunedi;
        bool _isVisibleMartedi;
        bool _isVisibleMercoledi;
        bool _isVisibleGiovedi;
        bool _isVisibleVenerdi;
        bool _isVisibleSabato;
        bool _isVisibleDomenica;

        bool isWorkingSegmentChanged;

        /// <summary>
        /// Client id received from the previous page and forwarded in both directions; if the
        /// parameter is missing OnNavigatedTo navigates back.
        /// </summary>
        int _ID_ClienteCheStaPrenotando;
        /// <summary>
        /// Slot length read from Settings by LeggiNMinutiFasciaOraria after the opening hours are
        /// loaded, then passed to the time page as NMinutiFasciaOraria.
        /// </summary>
        int _nMinutiFasciaOraria;
        /// <summary>
        /// Days between repetitions; stays 0 until a frequency is tapped or a "Frequenza" parameter
        /// arrives, and GoNext labels 0 the same as 7.
        /// </summary>
        int frequenza;

        string _Nome_ClienteCheStaPrenotando;
        /// <summary>
        /// Three-letter upper-case day code built in SceltaEffettuata, e.g. "Lunedi" gives "LUN";
        /// it is forwarded and written into the step description.
        /// </summary>
        string _Giorno;
        string _selectedSegment;

        /// <summary>
        /// Hours of the chosen day, copied from the tapped Giorno and forwarded to the time page.
        /// </summary>
        TimeSpan _MattinaInizio;
        TimeSpan _MattinaFine;
        TimeSpan _PomeriggioInizio;
        TimeSpan _PomeriggioFine;

        /// <summary>
        /// Optional Postazione from the incoming parameters; forwarded in either direction only
        /// when one was received.
        /// </summary>
        Postazione _postazione;

        /// <summary>
        /// Wizard step list shared between pages through the "step" parameter; this page writes
        /// only the entry at App.NStepPrenotazione, which must be a valid index into it.
        /// </summary>
        ObservableCollection<Step> _listaStepsDaVisualizzare;
        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get => _listaStepsDaVisualizzare;
            set { SetProperty(ref _listaStepsDaVisualizzare, value); }
        }

        /// <summary>
        /// Weekdays offered for selection, rebuilt by LeggiOrari on each arrival after
        /// OnNavigatedTo clears it.
        /// </summary>
        ObservableCollection<Giorno> _listaGiorniDaVisualizzare;
        public ObservableCollection<Giorno> ListaGiorniDaVisualizzare
        {
            get => _listaGiorniDaVisualizzare;
            set { SetProperty(ref _listaGiorniDaVisualizzare, value); }
        }

        /// <summary>
        /// Currently highlighted frequency, kept so DoFrequenza can reset its colours before
        /// highlighting the new one.
        /// </summary>
        Frequenza FrequenzaSelezionata;

        ObservableCollection<Frequenza> _listaFrequenze;
        public ObservableCollection<Frequenza> ListaFrequenze
        {
            get => _listaFrequenze;
            set { SetProperty(ref _listaFrequenze, value); }
        }

        /// <summary>
        /// Segment index "0" to "3" set from the incoming frequency in OnNavigatedTo: 7 maps to
        /// "0", 14 to "1", 21 to "2", 28 to "3".
        /// </summary>
        public string SelectedSegment { get => _selectedSegment; set => SetProperty(ref _selectedSegment, value); }

        /// <summary>
        /// Set to true by each HTTP attempt in ChiediOrari2 and back to false after each attempt
        /// and again after the retry loop ends.
        /// </summary>
        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }

        /// <summary>
        /// Replaced by the result of ChiediOrari in LeggiOrari; null there means the hours could
        /// not be obtained.
        /// </summary>
        BarbiereOrari Impostazioni = new BarbiereOrari();
        /// <summary>
        /// Services chosen earlier in the wizard; replaced by the "Prestazioni" parameter and
        /// forwarded unchanged.
        /// </summary>
        ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        ObservableCollection<Postazione> elencoPP = new ObservableCollection<Postazione>();

        /// <summary>
        /// Builds the four frequency entries and highlights the first, so one frequency is shown as
        /// selected before any tap; the day list is filled later, on navigation.
        /// </summary>
        public PrenotazionePeriodicaGiornoViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            isWorkingSegmentChanged = false;

            ListaGiorniDaVisualizzare = new ObservableCollection<Giorno>();

            ListaFrequenze = new ObservableCollection<Frequenza>();

            // c takes 7, 14, 21 and 28 (35 is excluded), so descrizione holds the day count that
            // DoFrequenza later parses back into frequenza.
            for (int c = 7; c < 35; c += 7)
            {
                ListaFrequenze.Add(new Frequenza()
                {
                    descrizione = c.ToString(),
                    ColoreSfera = Color.Transparent,
                    ColorePeriodo = Color.White,
                    IsActive = false,
                    Opacity = 0.5f
                });
            }
            // The 7-day entry starts highlighted with the accent colour and the active flag,
            // consistent with GoNext labelling an unset frequenza of 0 as 7 days.
            FrequenzaSelezionata = ListaFrequenze[0];
            FrequenzaSelezionata.ColoreSfera = Color.FromHex("C19556");
            FrequenzaSelezionata.ColorePeriodo = Color.FromHex("C19556");
            FrequenzaSelezionata.IsActive = true;

        }

        /// <summary>
        /// Moves the highlight: the previous selection goes back to white text, a transparent dot
        /// and inactive, the tapped one takes the accent colour, and its text becomes the new
        /// frequenza.
        /// </summary>
        private async void DoFrequenza(Frequenza paramData)
        {
            Analytics.TrackEvent("Statistiche | SegmentTopChanged");

            FrequenzaSelezionata.ColorePeriodo = Color.White;
            FrequenzaSelezionata.ColoreSfera = Color.Transparent;
            FrequenzaSelezionata.IsActive = false;

            FrequenzaSelezionata = paramData;
            paramData.ColoreSfera = Color.FromHex("C19556");
            paramData.ColorePeriodo = Color.FromHex("C19556");
            paramData.IsActive = true;

            // For "14" this sets frequenza to 14; if descrizione did not parse, TryParse would set
            // frequenza to 0, which GoNext labels as 7 days.
            int.TryParse(paramData.descrizione, out frequenza);

        }

        /// <summary>
        /// Leaves the page backwards: the current step entry is dimmed and emptied, the shared step
        /// counter is decremented, and the wizard state is handed back so the previous page can
        /// rebuild itself.
        /// </summary>
        public void GoBack()
        {
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.White;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";

            // Must stay paired with the increment in GoNext, since the previous page indexes
            // ListaStepsDaVisualizzare with this counter.
            App.NStepPrenotazione--;

            NavigationParameters p = new NavigationParameters
            {
                { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                { "Prestazioni", ElencoPrestazioni },
                { "Periodica", true },
                { "step", ListaStepsDaVisualizzare }
            };
            // Postazione and elencoPP are passed only when present, so the receiving page can test
            // for their keys.
            if (_postazione != null)
            {
                p.Add("Postazione", _postazione);
            }
            if(elencoPP != null)
            {
                p.Add("Periodica", true);
                p.Add("elencoPP", elencoPP);
            }
            _navigationService.GoBackAsync(p);
        }

        /// <summary>
        /// Writes the summary of this step into the current step entry, e.g. the 14-day label
        /// followed by "MER", advances the step counter and opens the time page with what it needs
        /// to list slots.
        /// </summary>
        public void GoNext()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaGiorno | GoNext");

            string _freq = "";
            // Maps the day count to its localised label; any value other than 0, 7, 14, 21 or 28
            // leaves the label empty.
            switch (frequenza)
            {
                case 0:
                case 7:
                    _freq = Resources.AppResources.Settegg;
                    break;
                case 14:
                    _freq = Resources.AppResources.Quattordicigg;
                    break;
                case 21:
                    _freq = Resources.AppResources.Ventunogg;
                    break;
                case 28:
                    _freq = Resources.AppResources.Ventottogg;
                    break;
            }

            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = _freq + " " + _Giorno;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;

            // Incremented after the current entry is written, so the next page works on the
            // following index.
            App.NStepPrenotazione++;

            // Carries the chosen day's morning and afternoon bounds and the slot length, which is
            // only meaningful once LeggiNMinutiFasciaOraria has completed.
            NavigationParameters p = new NavigationParameters
            {
                { "Prestazioni", ElencoPrestazioni },
                { "Giorno", _Giorno },
                { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                { "MattinaInizio", _MattinaInizio },
                { "MattinaFine", _MattinaFine },
                { "PomeriggioInizio", _PomeriggioInizio },
                { "PomeriggioFine", _PomeriggioFine },
                { "NMinutiFasciaOraria", _nMinutiFasciaOraria },
                { "Frequenza", frequenza },
                { "step", ListaStepsDaVisualizzare }
            };
            if (_postazione != null)
            {
                p.Add("Postazione", _postazione);
            }
            if(elencoPP != null)
            {
                p.Add("elencoPP", elencoPP);
            }
            _navigationService.NavigateAsync("PrenotazionePeriodicaOra",p);
        }

        /// <summary>
        /// Handles a tap on a day: copies the day's hours into the fields GoNext reads, then
        /// navigates at once, so there is no separate confirm step.
        /// </summary>
        public void SceltaEffettuata(Giorno paramData)
        {
            Analytics.TrackEvent("PrenotazionePeriodicaGiorno | Lunedi");

            // Substring(0, 3) needs a description of at least three characters; "Venerdi" becomes
            // "VEN".
            _Giorno = paramData.Descrizione.ToUpper().Substring(0, 3);
            _MattinaInizio = paramData.MattinaInizio;
            _MattinaFine = paramData.MattinaFine;
            _PomeriggioInizio = paramData.PomeriggioInizio;
            _PomeriggioFine = paramData.PomeriggioFine;

            GoNext();
        }

        /// <summary>
        /// Calls the shared helper that loads the slot length, then reads the result back from
        /// Settings, so the helper must finish first.
        /// </summary>
        private async Task LeggiNMinutiFasciaOraria()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaGiorno | LeggiNMinutiFasciaOraria");

            await LeggiInformazioniMancanti.LeggiNMinutiFasciaOraria();
            _nMinutiFasciaOraria = Settings.NMinutiFasciaOraria;
        }

        /// <summary>
        /// Turns the opening hours into the list of selectable days, in order Monday to Sunday;
        /// when no hours could be obtained it leaves the page through GoBack.
        /// </summary>
        private async Task LeggiOrari()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaGiorno | LeggiOrari");

            Impostazioni = await ChiediOrari();

            if (Impostazioni != null)
            {
                _isVisibleLunedi = true;

                // A day counts as open when the hour part of its morning start is nonzero, or
                // failing that of its afternoon start; an unparsable string yields TimeSpan.Zero
                // and counts as closed. Morning "00:00" with afternoon "15:00" is open through the
                // afternoon, while "00:30" has hour 0 and counts as closed.
                TimeSpan.TryParse(Impostazioni.LunMattinaInizio, out TimeSpan MattinaInizio);
                _isVisibleLunedi &= (MattinaInizio.Hours != 0);

                if (!_isVisibleLunedi)
                {
                    TimeSpan.TryParse(Impostazioni.LunPomeriggioInizio, out TimeSpan PomeriggioInizio);
                    _isVisibleLunedi |= (PomeriggioInizio.Hours != 0);
                }

                // Once a day is open all four of its strings go through TimeSpan.Parse, which
                // throws on text it cannot read, so every field of an open day must hold a valid
                // time.
                if (_isVisibleLunedi)
                {
                    ListaGiorniDaVisualizzare.Add(new Giorno
                    {
                        Descrizione = Resources.AppResources.Lunedi,
                        MattinaInizio = TimeSpan.Parse(Impostazioni.LunMattinaInizio),
                        MattinaFine = TimeSpan.Parse(Impostazioni.LunMattinaFine),
                        PomeriggioInizio = TimeSpan.Parse(Impostazioni.LunPomeriggioInizio),
                        PomeriggioFine = TimeSpan.Parse(Impostazioni.LunPomeriggioFine),
                    });
                }

                // Tuesday to Sunday repeat the same test with their own fields and local
                // variables.
                _isVisibleMartedi = true;

                TimeSpan.TryParse(Impostazioni.MarMattinaInizio, out TimeSpan MattinaInizio2);
                _isVisibleMartedi &= (MattinaInizio2.Hours != 0);

                if (!_isVisibleMartedi)
                {
                    TimeSpan.TryParse(Impostazioni.MarPomeriggioInizio, out TimeSpan PomeriggioInizio2);
                    _isVisibleMartedi |= (PomeriggioInizio2.Hours != 0);
                }

                if (_isVisibleMartedi)
                {
                    ListaGiorniDaVisualizzare.Add(new Giorno
                    {
                        Descrizione = Resources.AppResources.Martedi,
                        MattinaInizio = TimeSpan.Parse(Impostazioni.MarMattinaInizio),
                        MattinaFine = TimeSpan.Parse(Impostazioni.MarMattinaFine),
                        PomeriggioInizio = TimeSpan.Parse(Impostazioni.MarPomeriggioInizio),
                        PomeriggioFine = TimeSpan.Parse(Impostazioni.MarPomeriggioFine),
                    });
                }

                _isVisibleMercoledi = true;

                TimeSpan.TryParse(Impostazioni.MerMattinaInizio, out TimeSpan MattinaInizio3);
                _isVisibleMercoledi &= (MattinaInizio3.Hours != 0);

                if (!_isVisibleMercoledi)
                {
                    TimeSpan.TryParse(Impostazioni.MerPomeriggioInizio, out TimeSpan PomeriggioInizio3);
                    _isVisibleMercoledi |= (PomeriggioInizio3.Hours != 0);
                }

                if (_isVisibleMercoledi)
                {
                    ListaGiorniDaVisualizzare.Add(new Giorno
                    {
                        Descrizione = Resources.AppResources.Mercoledi,
                        MattinaInizio = TimeSpan.Parse(Impostazioni.MerMattinaInizio),
                        MattinaFine = TimeSpan.Parse(Impostazioni.MerMattinaFine),
                        PomeriggioInizio = TimeSpan.Parse(Impostazioni.MerPomeriggioInizio),
                        PomeriggioFine = TimeSpan.Parse(Impostazioni.MerPomeriggioFine),
                    });
                }

                _isVisibleGiovedi = true;

                TimeSpan.TryParse(Impostazioni.GioMattinaInizio, out TimeSpan MattinaInizio4);
                _isVisibleGiovedi &= (MattinaInizio4.Hours != 0);

                if (!_isVisibleGiovedi)
                {
                    TimeSpan.TryParse(Impostazioni.GioPomeriggioInizio, out TimeSpan PomeriggioInizio4);
                    _isVisibleGiovedi |= (PomeriggioInizio4.Hours != 0);
                }

                if (_isVisibleGiovedi)
                {

                    ListaGiorniDaVisualizzare.Add(new Giorno
                    {
                        Descrizione = Resources.AppResources.Giovedi,
                        MattinaInizio = TimeSpan.Parse(Impostazioni.GioMattinaInizio),
                        MattinaFine = TimeSpan.Parse(Impostazioni.GioMattinaFine),
                        PomeriggioInizio = TimeSpan.Parse(Impostazioni.GioPomeriggioInizio),
                        PomeriggioFine = TimeSpan.Parse(Impostazioni.GioPomeriggioFine),
                    });
                }

                _isVisibleVenerdi = true;

                TimeSpan.TryParse(Impostazioni.VenMattinaInizio, out TimeSpan MattinaInizio5);
                _isVisibleVenerdi &= (MattinaInizio5.Hours != 0);

                if (!_isVisibleVenerdi)
                {
                    TimeSpan.TryParse(Impostazioni.VenPomeriggioInizio, out TimeSpan PomeriggioInizio5);
                    _isVisibleVenerdi |= (PomeriggioInizio5.Hours != 0);
                }

                if (_isVisibleVenerdi)
                {
                    ListaGiorniDaVisualizzare.Add(new Giorno
                    {
                        Descrizione = Resources.AppResources.Venerdi,
                        MattinaInizio = TimeSpan.Parse(Impostazioni.VenMattinaInizio),
                        MattinaFine = TimeSpan.Parse(Impostazioni.VenMattinaFine),
                        PomeriggioInizio = TimeSpan.Parse(Impostazioni.VenPomeriggioInizio),
                        PomeriggioFine = TimeSpan.Parse(Impostazioni.VenPomeriggioFine),
                    });
                }

                _isVisibleSabato = true;

                TimeSpan.TryParse(Impostazioni.SabMattinaInizio, out TimeSpan MattinaInizio6);
                _isVisibleSabato &= (MattinaInizio6.Hours != 0);

                if (!_isVisibleSabato)
                {
                    TimeSpan.TryParse(Impostazioni.SabPomeriggioInizio, out TimeSpan PomeriggioInizio6);
                    _isVisibleSabato |= (PomeriggioInizio6.Hours != 0);
                }

                if (_isVisibleSabato)
                {
                    ListaGiorniDaVisualizzare.Add(new Giorno
                    {
                        Descrizione = Resources.AppResources.Sabato,
                        MattinaInizio = TimeSpan.Parse(Impostazioni.SabMattinaInizio),
                        MattinaFine = TimeSpan.Parse(Impostazioni.SabMattinaFine),
                        PomeriggioInizio = TimeSpan.Parse(Impostazioni.SabPomeriggioInizio),
                        PomeriggioFine = TimeSpan.Parse(Impostazioni.SabPomeriggioFine),
                    });
                }

                _isVisibleDomenica = true;

                TimeSpan.TryParse(Impostazioni.DomMattinaInizio, out TimeSpan MattinaInizio7);
                _isVisibleDomenica &= (MattinaInizio7.Hours != 0);

                if (!_isVisibleDomenica)
                {
                    TimeSpan.TryParse(Impostazioni.DomPomeriggioInizio, out TimeSpan PomeriggioInizio7);
                    _isVisibleDomenica |= (PomeriggioInizio7.Hours != 0);
                }

                if (_isVisibleDomenica)
                {
                    ListaGiorniDaVisualizzare.Add(new Giorno
                    {
                        Descrizione = Resources.AppResources.Domenica,
                        MattinaInizio = TimeSpan.Parse(Impostazioni.DomMattinaInizio),
                        MattinaFine = TimeSpan.Parse(Impostazioni.DomMattinaFine),
                        PomeriggioInizio = TimeSpan.Parse(Impostazioni.DomPomeriggioInizio),
                        PomeriggioFine = TimeSpan.Parse(Impostazioni.DomPomeriggioFine),
                    });
                }

            }
            else
            {
                // No hours available, so the page is left instead of showing an empty list.
                GoBack();
            }
        }

        /// <summary>
        /// Returns the opening hours for App.ID_Barbiere, cached under "BarbiereOrari|" plus the
        /// id. Offline it serves any cached copy even if expired; online it uses the cache while
        /// fresh, otherwise fetches through ChiediOrari2 with retries and caches a non-null result
        /// for 7 days. It returns null when nothing could be read.
        /// </summary>
        public async Task<BarbiereOrari> ChiediOrari()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaGiorno | ChiediOrari");

            string key = "BarbiereOrari|" + App.ID_Barbiere.ToString();
            BarbiereOrari _impostazioni = new BarbiereOrari();

            #region se non c'e' la connessione ad internet provo a vedere nella cache

            // Offline with no cached copy falls through to the network path, where the retry
            // policy decides the outcome.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<BarbiereOrari>(key);
            }
            #endregion

            #region se la cache e' ancora valida

            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<BarbiereOrari>(key);
            }
            #endregion

            // Only WebException, HttpRequestException and TimeoutException trigger retries: up to
            // 5 after the first try, waiting 2^n seconds (2, 4, 8, 16, 32, so 62 seconds in all).
            // ExecuteAndCaptureAsync reports the outcome instead of throwing.
            var policyResult = await
            Polly.Policy.Handle<WebException>()
            .Or<HttpRequestException>()
            .Or<TimeoutException>()
            .WaitAndRetryAsync(retryCount: 5, sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
            .ExecuteAndCaptureAsync(async () => await ChiediOrari2());
            IsWaiting = false;
            // When every attempt fails the user sees an alert and Result holds the default value,
            // null.
            if (policyResult.Outcome == OutcomeType.Failure) await App.Current.MainPage.DisplayAlert(Resources.AppResources.LetturaImpostazioni, Resources.AppResources.AssociaClienteMsg, Resources.AppResources.AlertOK);
            _impostazioni = policyResult.Result;

            // A null result is not cached, so the next visit goes to the network again.
            if (_impostazioni != null)
            {
                Barrel.Current.Add(key, _impostazioni, TimeSpan.FromDays(7));
            }

            return _impostazioni;
        }

        /// <summary>
        /// Performs one POST of {"id": barber id} as JSON and deserialises the reply into
        /// BarbiereOrari. The three retryable exception types are not caught here, so they reach
        /// the Polly policy in ChiediOrari; any other exception is caught, reported with an alert
        /// and gives null without a retry.
        /// </summary>
        private async Task<BarbiereOrari> ChiediOrari2()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaGiorno | ChiediOrari2");

            IsWaiting = true;

            string risultato = "";
            Exception error = null;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string LeggiBarbiereOrari = "https://functions.example/api/LeggiBarbiereOrari";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTIONS_KEY>");

                    Dictionary<String, String> par = new Dictionary<string, string>();
                    par.Add("id", App.ID_Barbiere.ToString());

                    System.Net.Http.StringContent content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(par), System.Text.Encoding.UTF8, "application/json");
                    var res = await client.PostAsync(Settings.Indirizzo(string.Format(LeggiBarbiereOrari)), content);
                    // A non-success status throws HttpRequestException, which counts as retryable.
                    res.EnsureSuccessStatusCode();

                    risultato = await res.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e) when (!(e is WebException || e is HttpRequestException || e is TimeoutException))
            {
                // Only stored here; the check below runs after IsWaiting is cleared, so the wait
                // indicator is hidden before the alert appears.
                error = e;
            }
            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotazionePeriodicaGiorno | ChiediOrari2 | KO");
                await App.Current.MainPage.DisplayAlert(Resources.AppResources.LetturaImpostazioni, Resources.AppResources.AssociaClienteMsg, Resources.AppResources.AlertOK);
                return null;
            }

            BarbiereOrari _impostazioni;
            // The response body must be JSON shaped like BarbiereOrari.
            _impostazioni = JsonConvert.DeserializeObject<BarbiereOrari>(risultato);

            return _impostazioni;
        }

        /// <summary>
        /// Nothing is saved when leaving; state travels only through the parameters built in GoNext
        /// and GoBack.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Restores wizard state from the parameters, sends the user back when the services or the
        /// client id are missing, highlights the current step, then loads the hours followed by the
        /// slot length. The step list must arrive under "step", since the highlight below indexes
        /// it.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Cleared so that a repeated visit rebuilds the day list rather than appending to it.
            ListaGiorniDaVisualizzare.Clear();

            if (parameters.ContainsKey("elencoPP"))
            {
                elencoPP = (ObservableCollection<Postazione>)parameters["elencoPP"];
            }

            if(parameters.ContainsKey("step"))
            {
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            }

            if (parameters.ContainsKey("Postazione"))
            {
                _postazione = (Postazione)parameters["Postazione"];
            }

            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];

                // An empty services list also sends the user back.
                if (ElencoPrestazioni.Count == 0)
                {
                    _navigationService.GoBackAsync().Await();
                }
            }
            else
            {
                _navigationService.GoBackAsync().Await();
            }

            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }
            else
            {
                await _navigationService.GoBackAsync();
            }

            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            }

            // A "Frequenza" parameter selects the matching segment; without it the first segment,
            // 7 days, is shown, and a value outside 7, 14, 21 and 28 leaves the segment as it was.
            if (parameters.ContainsKey("Frequenza"))
            {
                frequenza = (int)parameters["Frequenza"];

                switch (frequenza)
                {
                    case 7:
                        SelectedSegment = "0";
                        break;
                    case 14:
                        SelectedSegment = "1";
                        break;
                    case 21:
                        SelectedSegment = "2";
                        break;
                    case 28:
                        SelectedSegment = "3";
                        break;
                }
            }
            else
            {
                SelectedSegment = "0";
            }

            // Marks the current step as active with the app's PrimaryColor resource and full
            // opacity, clearing any description written by an earlier GoNext.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;

            // Awaited in sequence: the day list is filled before the slot length is read.
            await LeggiOrari();

            await LeggiNMinutiFasciaOraria();
        }
    }
}
