/*
 * Drives the booking step where the user picks a time slot for the chosen services on a chosen
 * day, then goes on to confirmation or back to date selection. InitializeAsync reads the
 * navigation parameters, an optional countdown and the step bar. It then fills the slots in one of
 * two ways: one request covering all services, or, when the first service has a positive
 * ID_PostazionePerRiga, one cached request per service with the slots chained end to start.
 * Results go into ListaDaVisualizzareCompleta, and ListaDisponibili shows either all of them or
 * those in a time-of-day band. On the plain path a second request lists occupied slots for the "if
 * it frees up" popup. The shared counter App.NStepPrenotazione is moved up by Chips and down by
 * GoBack.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;
using Prism.Navigation;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Evdevio.Helpers;
using Evdevio.Models;
using System.Text;
using Xamarin.Essentials;
using Prism.Commands;
using System.Diagnostics;
using Evdevio.Resources;
using Polly;
using Microsoft.AppCenter.Analytics;

namespace Evdevio.ViewModels
{
    /// <summary>
    /// View model for the slot-choice step; the commands read state set by InitializeAsync, so they
    /// rely on ElencoPrestazioni, Data and ListaStepsDaVisualizzare having been filled first.
    /// </summary>
    public class PrenotaOraViewModel: ChildBaseViewModel , IInitializeAsync,ILoaderInterface
    {
        #region Commands
        /// <summary>
        /// Retry entry point for the reload button; a new command object is built on each read of
        /// the property.
        /// </summary>
        public DelegateCommand RileggiCommand => new DelegateCommand(DoRileggi);
        /// <summary>
        /// Takes the same branch as InitializeAsync: the chained lookup when the first service has
        /// a positive ID_PostazionePerRiga, otherwise the plain lookup plus occupied slots.
        /// </summary>
        async void DoRileggi()
        {
            if (ElencoPrestazioni[0].ID_PostazionePerRiga > 0)
            {
                await ChiediFasceDisponibiliPacchetto();
            }
            else
            {
                await ChiediFasceDisponibili();
                // Here the occupied-slot request is started without awaiting, unlike in
                // InitializeAsync, so the reload finishes once available slots are set and the
                // popup button may appear later.
                _ = ChiediFasceOccupate();
            }
        }

        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        DelegateCommand<FasciaGiorno> _selFasciaGiorno;
        public DelegateCommand<FasciaGiorno> FasciaGiornoCommand => _selFasciaGiorno ?? (_selFasciaGiorno = new DelegateCommand<FasciaGiorno>(DoFasciaGiorno));
        /// <summary>
        /// Passes the tapped band to Filtra, which recolors the chips and narrows ListaDisponibili.
        /// </summary>
        async void DoFasciaGiorno(FasciaGiorno paramData)
        {
            await Filtra(paramData);
        }

        public DelegateCommand SeSiLiberaCommand => new DelegateCommand(GoSeSiLibera);
        /// <summary>
        /// Opens the popup with the occupied slots built by ChiediFasceOccupate; _listaOccupate
        /// stays null until that method has run once.
        /// </summary>
        public void GoSeSiLibera()
        {
            _navigationService.NavigateAsync("PopUpSeSiLibera", new NavigationParameters { { "elenco", _listaOccupate }, { "Prestazione", ElencoPrestazioni[0] }, { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando } });
        }

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        /// <summary>
        /// Returns to the date page; the countdown also calls this when it reaches zero.
        /// </summary>
        public void GoBack()
        {
            // Stopping the stopwatch makes the running Device timer callback return false on its
            // next tick, which ends it.
            if (TimerIsActive) Stopwatch.Stop();
            // Resets the current step's text, color and opacity before the counter moves back.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Xamarin.Forms.Color.White;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = Convert.ToSingle(0.5);
            // App.NStepPrenotazione is shared with other booking pages and indexes
            // ListaStepsDaVisualizzare; each back move decrements it once.
            App.NStepPrenotazione--;
            // Hands back what the date page needs to rebuild itself, including the station list
            // and photo-choice flag received on arrival.
            NavigationParameters np = new NavigationParameters
            {
                { "Prestazioni", ElencoPrestazioni },
                { "Data", Data },
                { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                { "step", ListaStepsDaVisualizzare },
                { "elencoPP", elencoPP },
                { "SceltaPostazioneConFoto", SceltaPostazioneConFoto }
            };
            // The station is added only when one was chosen earlier, so the key is missing rather
            // than null otherwise.
            if (postazioneScelta != null) np.Add("Postazione",postazioneScelta);
            // Shows the loader overlay before the asynchronous navigation starts.
            Show("un attimo...");
            _navigationService.NavigateAsync("PrenotaData",np);
        }

        DelegateCommand<FasciaConNPostazioni> _selItemCommand;
        public DelegateCommand<FasciaConNPostazioni> ChipsCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<FasciaConNPostazioni>(Chips));
        /// <summary>
        /// Runs when the user taps a slot chip and moves on to the confirmation page with that
        /// slot.
        /// </summary>
        public void Chips(FasciaConNPostazioni paramData)
        {
            Analytics.TrackEvent("PrenotaOra | Chips");
            if (TimerIsActive) Stopwatch.Stop();
            // Empties every packaged slot list cached by this page, so later lookups for those
            // keys go to the server instead of the five-minute cache.
            foreach(var Key in _elencoKeyPacchettoDaCancellare)
            {
                MonkeyCache.FileStore.Barrel.Current.Empty(key: Key);
            }
            
            // Writes the chosen slot's text into the current step before advancing, so the step
            // bar shows the choice.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = paramData.Descrizione;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = Convert.ToSingle(0.5);
            App.NStepPrenotazione++;

            // Unlike GoBack, this does not forward the station list or the photo flag; the chosen
            // slot goes as "Fascia".
            NavigationParameters np = new NavigationParameters
            {
                { "Prestazioni", ElencoPrestazioni },
                { "Data", Data },
                { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                { "Fascia", paramData },
                { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                { "step", ListaStepsDaVisualizzare }
            };
            if (postazioneScelta != null) np.Add("Postazione", postazioneScelta);
            Show("un attimo...");
            _navigationService.NavigateAsync("PrenotaConferma",np);
        }
        #endregion
        #region Properties
        private bool _sceltaPostazioneConFoto;
        public bool SceltaPostazioneConFoto
        {
            get { return _sceltaPostazioneConFoto; }
            set
            {
                SetProperty(ref _sceltaPostazioneConFoto, value);
            }
        }

        /// <summary>
        /// True when InitializeAsync read a non-zero countdown value; it guards the stopwatch calls
        /// because Stopwatch is created only in that case.
        /// </summary>
        private bool _timerIsActive;
        public bool TimerIsActive
        {
            get { return _timerIsActive; }
            set
            {
                SetProperty(ref _timerIsActive, value);
            }
        }

        /// <summary>
        /// Measures elapsed time for the countdown; created in InitializeAsync only when the timer
        /// is active.
        /// </summary>
        private Stopwatch _stopwatch;
        public Stopwatch Stopwatch
        {
            get { return _stopwatch; }
            set
            {
                SetProperty(ref _stopwatch, value);
            }
        }

        /// <summary>
        /// Transparent until the countdown starts, white while it runs and red in the last seconds.
        /// </summary>
        private Color _timerTextColor;
        public Color TimerTextColor
        {
            get { return _timerTextColor; }
            set
            {
                SetProperty(ref _timerTextColor, value);
            }
        }

        /// <summary>
        /// Black at first, switched to white together with the red phase of the countdown.
        /// </summary>
        private Color _coloreTestoTimer;
        public Color ColoreTestoTimer
        {
            get { return _coloreTestoTimer; }
            set
            {
                SetProperty(ref _coloreTestoTimer, value);
            }
        }

        /// <summary>
        /// Seconds left, recomputed on every tick as _nSeconds minus whole elapsed seconds.
        /// </summary>
        private int _time;
        public int Time
        {
            get
            {
                return _time;
            }
            set
            {
                SetProperty(ref _time, value);
            }
        }

        /// <summary>
        /// True while the countdown is in its normal phase; set false once it turns red.
        /// </summary>
        private bool _isVisibleClockBlack;
        public bool IsVisibleClockBlack
        {
            get
            {
                return _isVisibleClockBlack;
            }
            set
            {
                SetProperty(ref _isVisibleClockBlack, value);
            }
        }

        /// <summary>
        /// Full result of the last availability lookup; ListaDisponibili is built from it, and
        /// Filtra reads it again to compute each band's subset.
        /// </summary>
        ObservableCollection<FasciaConNPostazioni> ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>();
        /// <summary>
        /// Services being booked, in order; index 0 picks the lookup path, and the order drives the
        /// chaining in the packaged path.
        /// </summary>
        ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();

        /// <summary>
        /// Step bar shared across booking pages, received through the "step" parameter and indexed
        /// by App.NStepPrenotazione.
        /// </summary>
        ObservableCollection<Step> _listaStepsDaVisualizzare;
        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get { return _listaStepsDaVisualizzare; }
            set
            {
                SetProperty(ref _listaStepsDaVisualizzare, value);
            }
        }

        /// <summary>
        /// Set true only in the branch that has real slots to show.
        /// </summary>
        private bool _isVisibleList;
        public bool IsVisibleList
        {
            get
            {
                return _isVisibleList;
            }
            set
            {
                SetProperty(ref _isVisibleList, value);
            }
        }

        /// <summary>
        /// Set true after a lookup fails, returns the server's error text, or yields an empty list,
        /// so the user can retry through RileggiCommand.
        /// </summary>
        private bool _isVisibleRileggi;
        public bool IsVisibleRileggi
        {
            get
            {
                return _isVisibleRileggi;
            }
            set
            {
                SetProperty(ref _isVisibleRileggi, value);
            }
        }

        /// <summary>
        /// Copied once from App.MicroFontSize in the constructor.
        /// </summary>
        private int _microFontSize;
        public int MicroFontSize
        {
            get
            {
                return _microFontSize;
            }
            set
            {
                SetProperty(ref _microFontSize, value);
            }
        }

        /// <summary>
        /// The band filter row is shown only when more than 15 slots were found.
        /// </summary>
        private bool _isVisibleFasceGiorno;
        public bool IsVisibleFasceGiorno
        {
            get
            {
                return _isVisibleFasceGiorno;
            }
            set
            {
                SetProperty(ref _isVisibleFasceGiorno, value);
            }
        }

        /// <summary>
        /// Band chips; when bands are shown, index 0 is the chip covering every hour.
        /// </summary>
        private ObservableCollection<FasciaGiorno> _listaFasceGiorno;
        public ObservableCollection<FasciaGiorno> ListaFasceGiorno
        {
            get { return _listaFasceGiorno; }
            set
            {
                SetProperty(ref _listaFasceGiorno, value);
            }
        }

        /// <summary>
        /// The highlighted chip; set only on the path with more than 15 slots, which is also the
        /// only path that makes the chips visible for Filtra.
        /// </summary>
        private FasciaGiorno FasciaSelezionata;

        private bool _isVisibleSeSiLibera;
        public bool IsVisibleSeSiLibera
        {
            get
            {
                return _isVisibleSeSiLibera;
            }
            set
            {
                SetProperty(ref _isVisibleSeSiLibera, value);
            }
        }

        /// <summary>
        /// True only when the server answered with the single "NESSUN ORARIO DISPONIBILE" entry.
        /// </summary>
        private bool _isEmptyList;
        public bool IsEmptyList
        {
            get
            {
                return _isEmptyList;
            }
            set
            {
                SetProperty(ref _isEmptyList, value);
            }
        }

        /// <summary>
        /// Set true at the start of each attempt of the plain and occupied-slot requests, and false
        /// after each attempt and after the retries end.
        /// </summary>
        private bool _iswaiting;
        public bool IsWaiting
        {
            get
            {
                return _iswaiting;
            }
            set
            {
                SetProperty(ref _iswaiting, value);
            }
        }

        /// <summary>
        /// Slots on screen: the full list, or the subset for the selected band.
        /// </summary>
        private ObservableCollection<FasciaConNPostazioni> _listaDisponibili;
        public ObservableCollection<FasciaConNPostazioni> ListaDisponibili
        {
            get { return _listaDisponibili; }
            set
            {
                SetProperty(ref _listaDisponibili, value);
            }
        }

        /// <summary>
        /// Occupied slots that are not also among the available ones; passed to the popup.
        /// </summary>
        ObservableCollection<FasciaConNPostazioni> _listaOccupate;
        private Models.Postazione postazioneScelta;
        /// <summary>
        /// Cache keys written by LeggiFasceDisponibiliPacchetto1; each key is stored once and
        /// emptied in Chips.
        /// </summary>
        private List<string> _elencoKeyPacchettoDaCancellare = new List<string>();
        private ObservableCollection<Models.Postazione> elencoPP=new ObservableCollection<Models.Postazione>();

        /// <summary>
        /// Countdown length in seconds as read in InitializeAsync; zero turns the timer off.
        /// </summary>
        int _timerValue;
        int _nSeconds;

        /// <summary>
        /// Day being booked; its day, month and year go into every request, and its yyyyMMdd form
        /// into the cache keys.
        /// </summary>
        DateTime Data;
        int _ID_ClienteCheStaPrenotando;
        string _Nome_ClienteCheStaPrenotando;
        private INavigationService _navigationService;
        #endregion
        /// <summary>
        /// Puts the timer colors in their idle state and creates the band list so later Add calls
        /// have a list to fill.
        /// </summary>
        public PrenotaOraViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            TimerTextColor = Color.Transparent;
            ColoreTestoTimer = Color.Black;
            IsVisibleFasceGiorno = false;
            ListaFasceGiorno = new ObservableCollection<FasciaGiorno>();
            MicroFontSize = App.MicroFontSize;
        }

        /// <summary>
        /// Loads slots for all services in one request and sets the visibility flags for four
        /// outcomes: null (failure), an empty list, the single no-slot entry, or real slots.
        /// </summary>
        public async Task ChiediFasceDisponibili()
        {
            Analytics.TrackEvent("PrenotaOra | ChiediFasceDisponibili");
            ListaDaVisualizzareCompleta =await LeggiFasceDisponibili();
            if (ListaDaVisualizzareCompleta != null)
            {
                if (ListaDaVisualizzareCompleta.Count > 0 )
                {
                    // One entry with the sentinel text means the server found no free time; the
                    // empty message is shown instead of the retry button.
                    if ((ListaDaVisualizzareCompleta.Count == 1) && (ListaDaVisualizzareCompleta[0].Descrizione == "NESSUN ORARIO DISPONIBILE"))
                    {
                        IsEmptyList = true;
                        IsVisibleList = false;
                        IsVisibleFasceGiorno = false;
                        ListaDisponibili = null;
                    }
                    else
                    {
                        IsEmptyList = false;
                        IsVisibleList = true;
                        // With more than 15 slots the band chips are offered. Example: 20 slots
                        // starting between 9 and 14 give the "all" chip plus the up-to-12 and
                        // 13-16 chips, but no evening chip.
                        if (ListaDaVisualizzareCompleta.Count > 15)
                        {
                            IsVisibleFasceGiorno = true;
                            // The "all" chip covers hours 0 to 24 and is preselected by painting
                            // it with the ColoreVM resource color.
                            ListaFasceGiorno.Add(new FasciaGiorno { descrizione = AppResources.Tutte, inizio = 0, fine = 24,ColoreSfera=Color.Transparent,ColorePeriodo=Color.White,IsActive=false,Opacity = Convert.ToSingle(0.5) });
                            FasciaSelezionata = ListaFasceGiorno[0];
                            FasciaSelezionata.ColoreSfera = (Color)Application.Current.Resources["ColoreVM"];
                            FasciaSelezionata.ColorePeriodo = (Color)Application.Current.Resources["ColoreVM"];
                            FasciaSelezionata.IsActive = true;
                            this.ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta);
                            ObservableCollection<FasciaGiorno> ListaFasceGiornoTmp = new ObservableCollection<FasciaGiorno>();
                            ListaFasceGiornoTmp.Add(new FasciaGiorno { descrizione = AppResources.FinoAlle12, inizio = 0, fine = 12 });
                            ListaFasceGiornoTmp.Add(new FasciaGiorno { descrizione = "13-16", inizio = 13, fine = 16 });
                            ListaFasceGiornoTmp.Add(new FasciaGiorno { descrizione = AppResources.Dalle17InPoi, inizio = 17, fine = 23 });
                            foreach (var item in ListaFasceGiornoTmp)
                            {
                                // Bands test only the start hour, inclusive at both ends: a slot
                                // at 12:45 has Hours 12 and falls in 0-12, and one at 16:30 falls
                                // in 13-16. A band with no matching slot gets no chip.
                                if (ListaDaVisualizzareCompleta.Count(p => (p.Inizio.Hours >= item.inizio) && (p.Inizio.Hours <= item.fine)) > 0)
                                {
                                    ListaFasceGiorno.Add(new FasciaGiorno { descrizione = item.descrizione, inizio = item.inizio, fine = item.fine, ColoreSfera = Color.Transparent, ColorePeriodo = Color.White, IsActive = false, Opacity = Convert.ToSingle(0.5) });
                                }
                            }
                        }
                        else
                        {
                            IsVisibleFasceGiorno = false;
                            this.ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta);
                        }
                    }
                }
                else
                {
                    // An empty list is handled like a failure: no empty message, but the retry
                    // button.
                    IsEmptyList = false;
                    IsVisibleList = false;
                    IsVisibleRileggi = true;
                    IsVisibleFasceGiorno = false;
                }
            }
            else
            {
                IsVisibleList = false;
                IsEmptyList = false;
                IsVisibleFasceGiorno = false;
                IsVisibleRileggi = true;
            }
        }

        /// <summary>
        /// Wraps LeggiFasceDisponibili2 in a Polly retry: on WebException, HttpRequestException or
        /// TimeoutException it waits 2, 4, 8, 16 and 32 seconds (2 to the attempt number) before
        /// each of up to five more tries, about a minute of waiting in all.
        /// </summary>
        async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibili()
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceDisponibili");
            ObservableCollection<FasciaConNPostazioni> lista = new ObservableCollection<FasciaConNPostazioni>();
            var policyResult = await Policy
                         .Handle<System.Net.WebException>()
                         .Or<System.Net.Http.HttpRequestException>()
                         .Or<System.TimeoutException>()
                         .WaitAndRetryAsync(5, retryAttempt =>
                              TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                          )
                       .ExecuteAndCaptureAsync(async () =>
                         await LeggiFasceDisponibili2());
            // ExecuteAndCaptureAsync does not rethrow; after the last failed try Outcome is
            // Failure and Result is null, so the caller gets null and the device vibrates.
            IsWaiting = false;
            if (policyResult.Outcome == OutcomeType.Failure) Vibration.Vibrate();
            return policyResult.Result;
        }
        /// <summary>
        /// Posts the booking context as a JSON object of string fields and returns the parsed
        /// slots, or null on a non-network error or when the body holds the server's error text.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibili2()
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceDisponibili2");
            IsWaiting = true;
            string risultato = "";
            Exception error = null;
            try
            {
                    using (HttpClient client = new HttpClient())
                    {
                        var url = "https://booking-functions.example/api/ChiediFascieDisponibili";
                        client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTIONS_KEY>");
                        Dictionary<string, string> myVariables = new Dictionary<string, string>();
                        myVariables.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                        StringBuilder sb = new StringBuilder();
                        // Joins service IDs with '|': IDs 4 and 7 give "4|7|", and the next line
                        // trims the trailing separator to "4|7".
                        ElencoPrestazioni.Select(s => new { id = s.ID }).ToList().ForEach(s => { sb.Append(s.id.ToString() + "|"); });
                        sb.Remove(sb.Length - 1, 1);
                        myVariables.Add("prestazioni", sb.ToString());
                        myVariables.Add("giornoscelto", Data.Day.ToString());
                        myVariables.Add("mesescelto", Data.Month.ToString());
                        myVariables.Add("annoscelto", Data.Year.ToString());
                        // The device's current date and time are sent alongside the chosen day,
                        // each split into parts.
                        myVariables.Add("giornoattuale", DateTime.Now.Day.ToString());
                        myVariables.Add("meseattuale", DateTime.Now.Month.ToString());
                        myVariables.Add("annoattuale", DateTime.Now.Year.ToString());
                        myVariables.Add("oreattuale", DateTime.Now.Hour.ToString());
                        myVariables.Add("minutiattuale", DateTime.Now.Minute.ToString());
                        // The station filter is sent only when a station was chosen on an earlier
                        // page.
                        if (postazioneScelta != null)
                            myVariables.Add("id_postazione", postazioneScelta.ID.ToString());
                        var request = new StringContent(JsonConvert.SerializeObject(myVariables), Encoding.UTF8, "application/json");
                        var response = await client.PostAsync(Settings.Indirizzo(string.Format(url)), request);
                        risultato = await response.Content.ReadAsStringAsync();
                    }
            }
            catch (Exception exc) when (!(exc is System.Net.WebException || exc is HttpRequestException || exc is TimeoutException))
            {
                error = exc;
            }
            IsWaiting = false;
            if (error != null)
            {
                Analytics.TrackEvent("PrenotaOra | ChiediFasceDisponibili | KO");
                Vibration.Vibrate();
                IsVisibleRileggi = true;
                return null;
            }
            else
            {
                // The server reports errors as text in the body; if that phrase appears anywhere,
                // the body is not parsed and the retry button is shown.
                if (risultato.Contains("Ci sono stati dei problemi"))
                {
                    IsVisibleRileggi = true;
                    return null;
                }
                else
                {
                    IsVisibleRileggi = false;
                    return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
                }
            }
        }
        /// <summary>
        /// Packaged path: fetches the first service's slots, then for each slot checks that every
        /// later service has a slot starting exactly when the previous one ends, and keeps only
        /// slots whose whole chain is found.
        /// </summary>
        public async Task ChiediFasceDisponibiliPacchetto()
        {
            Analytics.TrackEvent("PrenotaOra | ChiediFasceDisponibiliPacchetto");
            // A null lookup is replaced by an empty list, so the loops run zero times and the
            // screen takes the empty-list branch.
            ListaDaVisualizzareCompleta = await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[0].ID, ElencoPrestazioni[0].ID_PostazionePerRiga) ?? new ObservableCollection<FasciaConNPostazioni>();
            foreach (var item in  ListaDaVisualizzareCompleta)
            {
                // Each slot starts as kept, with new lists that will hold the availability IDs and
                // one half-slot flag per service, in service order.
                item.Attiva = true;
                item.ID_DisponibilitaPacchetto = new List<int>();
                item.InizioMezzaFasciaPacchetto = new List<bool>();
            }
            var fineFasciaPrecedente = new TimeSpan();
            foreach (var itemF in ListaDaVisualizzareCompleta)
            {
                // The first link ends after the first service's NMinuti, not at the slot's Fine.
                // Example: a 9:00 start with 30 minutes gives 9:30.
                fineFasciaPrecedente = itemF.Inizio.Add(new TimeSpan(0, 0, ElencoPrestazioni[0].NMinuti, 0));

                itemF.ID_DisponibilitaPacchetto.AddRange(itemF.ID_Disponibilita);
                itemF.InizioMezzaFasciaPacchetto.Add(itemF.InizioMezzaFascia);
                for (int iPrestazione = 1; iPrestazione < ElencoPrestazioni.Count; iPrestazione++)
                {
                    if (ElencoPrestazioni[iPrestazione].ID > 0) //se è negativo vuol dire che è di rottura tra due appuntamenti
                    {
                        ObservableCollection<FasciaConNPostazioni> lista = new ObservableCollection<FasciaConNPostazioni>();
                        // This runs once per slot and service, but once a non-null result is
                        // cached, LeggiFasceDisponibiliPacchetto1 serves repeats for the same day,
                        // service and station from the five-minute cache.
                        lista = await LeggiFasceDisponibiliPacchetto1(ElencoPrestazioni[iPrestazione].ID, ElencoPrestazioni[iPrestazione].ID_PostazionePerRiga);
                        // The next service must start exactly at the previous end; a slot starting
                        // later does not count.
                        FasciaConNPostazioni FasciaPostazioneSiLega = lista?.FirstOrDefault(s => s.Inizio == fineFasciaPrecedente);
                        if (FasciaPostazioneSiLega == null)
                        {
                            // One missing link drops the whole starting slot; break skips the
                            // remaining services for it.
                            itemF.Attiva = false;
                            break;

                        }
                        else
                        {
                            // The chain continues from this slot's Fine, so the next service must
                            // start exactly there.
                            fineFasciaPrecedente = FasciaPostazioneSiLega.Fine;
                            itemF.ID_DisponibilitaPacchetto.AddRange(FasciaPostazioneSiLega.ID_Disponibilita);
                            itemF.InizioMezzaFasciaPacchetto.Add(FasciaPostazioneSiLega.InizioMezzaFascia);

                        }
                    }else
                    {
                        // A negative ID marks a gap of that many minutes between two appointments:
                        // ID -15 moves the end from 9:30 to 9:45. The 0 ID and the false flag keep
                        // both lists aligned with the service order.
                        fineFasciaPrecedente = fineFasciaPrecedente.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].ID * -1, 0));
                        List<int> lista = new List<int>();
                        lista.Add(0);
                        itemF.ID_DisponibilitaPacchetto.AddRange(lista);
                        itemF.InizioMezzaFasciaPacchetto.Add(false);
                    }
                }
            }
            // Keeps only the slots whose whole chain was found.
            ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta.Where(p => p.Attiva));
            if (ListaDaVisualizzareCompleta != null)
            {
                if (ListaDaVisualizzareCompleta.Count > 0)
                {
                    if ((ListaDaVisualizzareCompleta.Count == 1) && (ListaDaVisualizzareCompleta[0].Descrizione == "NESSUN ORARIO DISPONIBILE"))
                    {
                        IsEmptyList = true;
                        IsVisibleList = false;
                        IsVisibleFasceGiorno = false;
                        ListaDisponibili = null;
                    }
                    else
                    {
                        IsEmptyList = false;
                        IsVisibleList = true;
                        if (ListaDaVisualizzareCompleta.Count > 15)
                        {
                            IsVisibleFasceGiorno = true;
                            // Same band logic as in ChiediFasceDisponibili, but the chip labels
                            // here are fixed strings rather than AppResources.
                            ListaFasceGiorno.Add(new FasciaGiorno { descrizione = "TUTTE", inizio = 0, fine = 24, ColoreSfera = Color.Transparent, ColorePeriodo = Color.White, IsActive = false, Opacity = Convert.ToSingle(0.5) });
                            FasciaSelezionata = ListaFasceGiorno[0];
                            FasciaSelezionata.ColoreSfera = (Color)Application.Current.Resources["ColoreVM"];
                            FasciaSelezionata.ColorePeriodo = (Color)Application.Current.Resources["ColoreVM"];
                            FasciaSelezionata.IsActive = true;
                            this.ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta);
                            ObservableCollection<FasciaGiorno> ListaFasceGiornoTmp = new ObservableCollection<FasciaGiorno>();
                            ListaFasceGiornoTmp.Add(new FasciaGiorno { descrizione = "fino alle 12", inizio = 0, fine = 12 });
                            ListaFasceGiornoTmp.Add(new FasciaGiorno { descrizione = "13-16", inizio = 13, fine = 16 });
                            ListaFasceGiornoTmp.Add(new FasciaGiorno { descrizione = "dalle 17 in poi", inizio = 17, fine = 23 });
                            foreach (var item in ListaFasceGiornoTmp)
                            {
                                if (ListaDaVisualizzareCompleta.Count(p => (p.Inizio.Hours >= item.inizio) && (p.Inizio.Hours <= item.fine)) > 0)
                                {
                                    ListaFasceGiorno.Add(new FasciaGiorno { descrizione = item.descrizione, inizio = item.inizio, fine = item.fine, ColoreSfera = Color.Transparent, ColorePeriodo = Color.White, IsActive = false, Opacity = Convert.ToSingle(0.5) });
                                }
                            }
                        }
                        else
                        {
                            IsVisibleFasceGiorno = false;
                            this.ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta);
                        }
                    }
                }
                else
                {
                    IsEmptyList = false;
                    IsVisibleList = false;
                    IsVisibleRileggi = true;
                    IsVisibleFasceGiorno = false;
                }
            }
            else
            {
                IsEmptyList = false;
                IsVisibleList = false;
                IsVisibleRileggi = true;
                IsVisibleFasceGiorno = false;
            }
        }

        /// <summary>
        /// Returns one service's slots for the day and station, reading from the on-device Barrel
        /// cache when it can.
        /// </summary>
        async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibiliPacchetto1(int id_prestazione,int id_postazione)
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceDisponibiliPacchetto1");
            // The key joins day, service ID and station ID, e.g.
            // "LeggiFasceDisponibiliPacchetto|<yyyyMMdd>|12|3", so each combination is cached on
            // its own.
            string key = "LeggiFasceDisponibiliPacchetto|" + Data.ToString("yyyyMMdd")+"|"+ id_prestazione.ToString() + "|"+id_postazione.ToString();
            ObservableCollection < FasciaConNPostazioni > lista = new ObservableCollection<FasciaConNPostazioni>();
            // Offline, a cached copy is returned whatever its age; with no cached copy the code
            // goes on to the network request.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                if (MonkeyCache.FileStore.Barrel.Current.Exists(key: key))
                {
                    //se la connessione non c è e esiste la chiave estraggo quanto c è in cache senza aver controllo sull'usura e skippo il db
                    return MonkeyCache.FileStore.Barrel.Current.Get<ObservableCollection<FasciaConNPostazioni>>(key: key);
                }
            }
            else
            {
                // Online, a cached copy is returned without a request while it is within its
                // five-minute expiry.
                if ((!MonkeyCache.FileStore.Barrel.Current.IsExpired(key: key)) && (MonkeyCache.FileStore.Barrel.Current.Exists(key: key)))
                {
                    //se la connessione c è ma non sono passati i 5 minuti restituisco l elemento in cache senza passare per il db
                    return MonkeyCache.FileStore.Barrel.Current.Get<ObservableCollection<FasciaConNPostazioni>>(key: key);
                }
            }
            // Same Polly retry as LeggiFasceDisponibili: up to five retries after 2, 4, 8, 16 and
            // 32 seconds on network-type exceptions, and a null result if all of them fail.
            var policyResult = await Policy
                         .Handle<System.Net.WebException>()
                         .Or<System.Net.Http.HttpRequestException>()
                         .Or<System.TimeoutException>()
                         .WaitAndRetryAsync(5, retryAttempt =>
                              TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                          )
                       .ExecuteAndCaptureAsync(async () =>
                         await LeggiFasceDisponibiliPacchetto2(id_prestazione, id_postazione));
            if (policyResult.Outcome == OutcomeType.Failure) { Vibration.Vibrate(); IsVisibleRileggi = true; }
            lista = policyResult.Result;
            // Only non-null results are cached, each for five minutes.
            if (lista != null) MonkeyCache.FileStore.Barrel.Current.Add(key: key, data: lista, expireIn: TimeSpan.FromMinutes(5));
            // The key is recorded even when nothing was cached, so Chips may empty keys that hold
            // no entry.
            if (!_elencoKeyPacchettoDaCancellare.Contains(key))
            {
                _elencoKeyPacchettoDaCancellare.Add(key);
            }
            return lista;
        }
        /// <summary>
        /// Same request as LeggiFasceDisponibili2, but for a single service with the station always
        /// sent; it leaves IsWaiting unchanged.
        /// </summary>
        async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibiliPacchetto2(int id_prestazione,int id_postazione)
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceDisponibiliPacchetto2");
            string risultato = "";
            Exception error = null;
            try
            {
            using (HttpClient client = new HttpClient())
            {
                var url = "https://booking-functions.example/api/ChiediFascieDisponibili";
                client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTIONS_KEY>");
                Dictionary<string, string> myVariables = new Dictionary<string, string>();
                myVariables.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                myVariables.Add("id_prestazione", id_prestazione.ToString());
                myVariables.Add("giornoscelto", Data.Day.ToString());
                myVariables.Add("mesescelto", Data.Month.ToString());
                myVariables.Add("annoscelto", Data.Year.ToString());
                myVariables.Add("giornoattuale", DateTime.Now.Day.ToString());
                myVariables.Add("meseattuale", DateTime.Now.Month.ToString());
                myVariables.Add("annoattuale", DateTime.Now.Year.ToString());
                myVariables.Add("oreattuale", DateTime.Now.Hour.ToString());
                myVariables.Add("minutiattuale", DateTime.Now.Minute.ToString());
                myVariables.Add("id_postazione", id_postazione.ToString());
                var request = new StringContent(JsonConvert.SerializeObject(myVariables), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(Settings.Indirizzo(string.Format(url)), request);
                risultato = await response.Content.ReadAsStringAsync();
             }
            }
            catch (Exception exc) when (!(exc is System.Net.WebException || exc is HttpRequestException || exc is TimeoutException))
            {
                error = exc;
            }
            if (error != null)
            {
                Analytics.TrackEvent("PrenotaOra | ChiediFasceDisponibili | KO");
                Vibration.Vibrate();
                IsVisibleRileggi = true;
                return null;
            }
            else
            {
                if (risultato.Contains("Ci sono stati dei problemi"))
                {
                    IsVisibleRileggi = true;
                    return null;
                }
                else
                {
                    IsVisibleRileggi = false;
                    return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
                }
            }
        }

        /// <summary>
        /// Fetches occupied slots and keeps those not already available, showing the popup button
        /// when any remain; a null response leaves IsVisibleSeSiLibera as it was.
        /// </summary>
        async Task ChiediFasceOccupate()
        {
            Analytics.TrackEvent("PrenotaOra | ChiediFasceOccupate");
            ObservableCollection<FasciaConNPostazioni> tmplistaOccupate = await LeggiFasceOccupate();
            _listaOccupate = new ObservableCollection<FasciaConNPostazioni>();

            if (tmplistaOccupate != null)
            {
                if (this.ListaDisponibili != null)
                {
                    foreach (FasciaConNPostazioni item in tmplistaOccupate)
                    {
                        // Matching uses only the Descrizione text; an occupied slot whose
                        // description equals an available one is left out.
                        if (!ListaDisponibili.Any(cus => cus.Descrizione == item.Descrizione))
                        {
                            _listaOccupate.Add(item);
                        }
                    }
                }
                else
                {
                    // With no available list, every occupied slot is kept.
                    foreach (FasciaConNPostazioni item in tmplistaOccupate)
                    {
                        _listaOccupate.Add(item);
                    }
                }
                if (_listaOccupate.Count > 0)
                {
                    IsVisibleSeSiLibera = true;
                }
                else
                {
                    IsVisibleSeSiLibera = false;
                }
            }
        }
        /// <summary>
        /// Same retry wrapper as LeggiFasceDisponibili, around the occupied-slot request.
        /// </summary>
        async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceOccupate()
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceOccupate");
            ObservableCollection<FasciaConNPostazioni> lista = new ObservableCollection<FasciaConNPostazioni>();
            var policyResult = await Policy
                         .Handle<System.Net.WebException>()
                         .Or<System.Net.Http.HttpRequestException>()
                         .Or<System.TimeoutException>()
                         .WaitAndRetryAsync(5, retryAttempt =>
                              TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                          )
                       .ExecuteAndCaptureAsync(async () =>
                         await LeggiFasceOccupate2());
            IsWaiting = false;
            if (policyResult.Outcome == OutcomeType.Failure) Vibration.Vibrate();
            return policyResult.Result;
        }
        /// <summary>
        /// Same body as LeggiFasceDisponibili2, plus "occupate" set to "X" and no station field;
        /// failures return null without showing the retry button.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceOccupate2()
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceOccupate2");
            IsWaiting = true;
            string risultato = "";
            Exception error = null;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var url = "https://booking-functions.example/api/ChiediFascieDisponibili";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTIONS_KEY>");
                    Dictionary<string, string> myVariables = new Dictionary<string, string>();
                    myVariables.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                    StringBuilder sb = new StringBuilder();
                    ElencoPrestazioni.Select(s => new { id = s.ID }).ToList().ForEach(s => { sb.Append(s.id.ToString() + "|"); });
                    sb.Remove(sb.Length - 1, 1);
                    myVariables.Add("prestazioni", sb.ToString());
                    myVariables.Add("giornoscelto", Data.Day.ToString());
                    myVariables.Add("mesescelto", Data.Month.ToString());
                    myVariables.Add("annoscelto", Data.Year.ToString());
                    myVariables.Add("giornoattuale", DateTime.Now.Day.ToString());
                    myVariables.Add("meseattuale", DateTime.Now.Month.ToString());
                    myVariables.Add("annoattuale", DateTime.Now.Year.ToString());
                    myVariables.Add("oreattuale", DateTime.Now.Hour.ToString());
                    myVariables.Add("minutiattuale", DateTime.Now.Minute.ToString());
                    myVariables.Add("occupate", "X");
                    var request = new StringContent(JsonConvert.SerializeObject(myVariables), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(url)), request);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception exc) when (!(exc is System.Net.WebException || exc is HttpRequestException || exc is TimeoutException))
            {
                error = exc;
            }
            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaOra | LeggiFasceOccupate2 | KO");
                Vibration.Vibrate();
                return null;
            }
            else
            {
                // The error phrase in the body gives null, which ChiediFasceOccupate treats as
                // nothing to change.
                if (risultato.Contains("Ci sono stati dei problemi")) return null;
                return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
            }
        }

        /// <summary>
        /// Needs FasciaSelezionata to be set, which happens only when the band chips were built.
        /// </summary>
        async Task Filtra(FasciaGiorno paramData)
        {
            //colora le sfere e colora il periodo
            FasciaSelezionata.ColorePeriodo = Color.White;
            // The previous chip goes back to idle colors before the tapped one is painted, so only
            // one chip shows as active.
            FasciaSelezionata.ColoreSfera = Color.Transparent;

            FasciaSelezionata.IsActive = false;

            FasciaSelezionata = paramData;
            paramData.ColoreSfera = (Color)Application.Current.Resources["ColoreVM"];
            paramData.ColorePeriodo = (Color)Application.Current.Resources["ColoreVM"];
            paramData.IsActive = true;

            // Rebuilds the visible list from the full list, using the same inclusive start-hour
            // test that created the chips; the "all" chip's 0-24 range keeps every slot.
            this.ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta.Where(p => (p.Inizio.Hours >= paramData.inizio) && (p.Inizio.Hours <= paramData.fine)));
        }
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }
        /// <summary>
        /// Reads the countdown, then the parameters, then highlights the current step and loads
        /// slots; the parameters come first because every request uses the services, client ID, day
        /// and station.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            _timerValue = await LeggiInformazioniMancanti.LeggiBarbiereTimerPrenotazione();
            // A zero from LeggiBarbiereTimerPrenotazione turns the countdown off; any other value
            // is the number of seconds allowed on this page.
            if (_timerValue != 0)
            {
                TimerIsActive = true;
                Stopwatch = new Stopwatch();
                _nSeconds = _timerValue;
                Time = _nSeconds;
                TimerTextColor = Xamarin.Forms.Color.Transparent;
                ColoreTestoTimer = Xamarin.Forms.Color.Black;
                IsVisibleClockBlack = true;
            }
            else
            {
                TimerIsActive = false;
            }
            if (parameters.ContainsKey("SceltaPostazioneConFoto"))
            {
                SceltaPostazioneConFoto = (bool)parameters["SceltaPostazioneConFoto"];
            }
            if (parameters.ContainsKey("elencoPP")) { elencoPP = (ObservableCollection<Models.Postazione>)parameters["elencoPP"]; }
            if (parameters.ContainsKey("step"))
            {
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            }
            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
                // With no services there is nothing to look up, so the page navigates back.
                if (ElencoPrestazioni.Count == 0)
                {
                    await _navigationService.GoBackAsync();
                }
            }
            else
            {
                await _navigationService.GoBackAsync();
            }
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }
            else
            {
                await _navigationService.GoBackAsync();
            }
            if (parameters.ContainsKey("Data"))
            {
                Data = (DateTime)parameters["Data"];
            }
            else
            {
                await _navigationService.GoBackAsync();
            }
            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            }
            if (parameters.ContainsKey("Postazione"))
            {
                postazioneScelta = (Models.Postazione)parameters["Postazione"];
            }
            // Paints the current step with PrimaryColor at full opacity; this needs the "step"
            // parameter and a valid App.NStepPrenotazione index.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = Convert.ToSingle(1);

            // Same branch as DoRileggi, but here the occupied-slot request is awaited before the
            // loader is hidden.
            if (ElencoPrestazioni[0].ID_PostazionePerRiga>0)
            {
                await ChiediFasceDisponibiliPacchetto();
            }
            else
            {
                await ChiediFasceDisponibili();
                await ChiediFasceOccupate();
            }
            // Hides the loader overlay once loading is done.
            Hide();
            // The countdown starts only after the slots have loaded, so loading time does not use
            // up the allowed seconds.
            if (TimerIsActive)
            {
                StartTimer();
            }
        }

        /// <summary>
        /// Shows the loader through the platform ILoaderInterface implementation from
        /// DependencyService.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Show("un attimo...");
        }
        public void Hide()
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Hide();
        }
        /// <summary>
        /// Starts the countdown once; the guard stops a second call from starting another Device
        /// timer while the stopwatch runs.
        /// </summary>
        private void StartTimer()
        {
            if (!Stopwatch.IsRunning)
            {
                Stopwatch.Start();
                TimerTextColor = Xamarin.Forms.Color.FromHex("#FFFFFF");
                // Ticks every 100 ms (1000 / 10); returning true keeps the Device timer going, and
                // false ends it.
                Device.StartTimer(TimeSpan.FromMilliseconds(1000 / 10), () =>
                {
                    // Elapsed time is truncated to whole seconds: with 120 seconds allowed and
                    // 115.7 elapsed, Time is 120 - 115 = 5.
                    Time = _nSeconds - (int)Stopwatch.Elapsed.TotalSeconds;
                    // Below 6 seconds the display turns red with white text, and
                    // IsVisibleClockBlack is cleared.
                    if (Time < 6)
                    {
                        TimerTextColor = Xamarin.Forms.Color.Red;
                        ColoreTestoTimer = Xamarin.Forms.Color.White;
                        IsVisibleClockBlack = false;
                    }
                    // At zero the page leaves through GoBack, which resets the step and returns to
                    // the date page.
                    if (Time <= 0)
                    {
                        Stopwatch.Stop();
                        GoBack();
                        return false;
                    }
                    // Ends the timer once something else has stopped the stopwatch, such as Chips
                    // or GoBack.
                    if (!Stopwatch.IsRunning)
                    {
                        return false;
                    }
                    return true;
                });
            }
        }
    }
}
