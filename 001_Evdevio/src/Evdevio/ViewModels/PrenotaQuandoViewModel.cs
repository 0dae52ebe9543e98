/*
 * View model for the booking step that picks a day, a station and then a time slot. On
 * initialization it asks the server, one day at a time, whether each day has availability. It
 * keeps up to seven available days, with one entry per station for each day, and adds a final
 * "other date" entry. Selecting an entry either opens a date popup or fetches available and busy
 * slots through retried HTTP calls. Choosing a slot advances the shared step indicator in
 * App.NStepPrenotazione and moves on to confirmation. InitializeAsync must run first, because the
 * fetches read ElencoPrestazioni, the client ID and PostazioneSelezionata.
 */
using Evdevio.Models;
using Evdevio.Resources;
using Evdevio.Views;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polly;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Evdevio.ViewModels
{
    public class PrenotaQuandoViewModel : ChildBaseViewModel, IInitializeAsync, Helpers.ILoaderInterface
    {
        /// <summary>
        /// Injected by the container; every page change in this class, forward or back, goes
        /// through it.
        /// </summary>
        private INavigationService _navigationService;
        private bool _sceltaPostazioneConFoto;
        private bool _iswaiting;
        private bool _isEmptyList;
        private bool _isVisibleSeSiLibera = false;
        private bool _isVisibleList;
        private int _ID_ClienteCheStaPrenotando;
        private int _microFontSize;
        private string _Nome_ClienteCheStaPrenotando;
        /// <summary>
        /// Backing field of the list bound to the slot chips. It stays null when the server answers
        /// with the "no slots" placeholder.
        /// </summary>
        private ObservableCollection<FasciaConNPostazioni> _listaDisponibili;
        /// <summary>
        /// Raw result of the last availability request. It is replaced on each fetch and copied
        /// into ListaDisponibili only when it holds real slots.
        /// </summary>
        private ObservableCollection<FasciaConNPostazioni> ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>();
        /// <summary>
        /// Busy slots whose description is not among the available ones. It is rebuilt on each
        /// fetch and handed to the PopUpSeSiLibera page.
        /// </summary>
        private ObservableCollection<FasciaConNPostazioni> _listaOccupate;
        /// <summary>
        /// Services being booked, received through navigation. Their IDs are joined into the
        /// request bodies, and GoSeSiLibera reads only the first one.
        /// </summary>
        private ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        /// <summary>
        /// Received from the previous page and only forwarded back to it by GoBack, so that page
        /// can rebuild its state.
        /// </summary>
        private ObservableCollection<Postazione> elencoPP = new ObservableCollection<Postazione>();
        private DelegateCommand<FasciaConNPostazioni> _selItemCommand;
        private ObservableCollection<Step> _listaStepsDaVisualizzare;
        /// <summary>
        /// Each read of this property builds a new command. ChipsCommand and
        /// SelectPostazioneCommand, by contrast, are created once and cached.
        /// </summary>
        public DelegateCommand SeSiLiberaCommand
        {
            get { return new DelegateCommand(GoSeSiLibera); }
        }
        public DelegateCommand BackCommand
        {
            get { return new DelegateCommand(GoBack); }
        }
        public DelegateCommand<FasciaConNPostazioni> ChipsCommand
        {
            get { return _selItemCommand ?? (_selItemCommand = new DelegateCommand<FasciaConNPostazioni>(Chips)); }
        }
        private ObservableCollection<Postazione> _postazioniDaVisualizzare;
        /// <summary>
        /// Public field rather than a property, so assigning it raises no change notification. It
        /// holds the highlighted day/station entry, whose Giorno and ID feed the slot requests and
        /// the confirmation parameters.
        /// </summary>
        public Postazione PostazioneSelezionata;
        private DelegateCommand<Postazione> _selPostazioneCommand;
        public DelegateCommand<Postazione> SelectPostazioneCommand
        {
            get { return _selPostazioneCommand ?? (_selPostazioneCommand = new DelegateCommand<Postazione>(SceltaPostazioneEffettuata)); }
        }
        public bool SceltaPostazioneConFoto
        {
            get { return _sceltaPostazioneConFoto; }
            set { SetProperty(ref _sceltaPostazioneConFoto, value); }
        }
        private Postazione _postazioneDaRendereVisibile;
        public Postazione PostazioneDaRendereVisibile
        {
            get { return _postazioneDaRendereVisibile; }
            set { SetProperty(ref _postazioneDaRendereVisibile, value); }
        }
        public ObservableCollection<Postazione> PostazioniDaVisualizzare
        {
            get { return _postazioniDaVisualizzare; }
            set { SetProperty(ref _postazioniDaVisualizzare, value); }
        }
        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get { return _listaStepsDaVisualizzare; }
            set { SetProperty(ref _listaStepsDaVisualizzare, value); }
        }
        public bool IsVisibleList
        {
            get { return _isVisibleList; }
            set { SetProperty(ref _isVisibleList, value); }
        }
        public int MicroFontSize
        {
            get { return _microFontSize; }
            set { SetProperty(ref _microFontSize, value); }
        }
        public bool IsVisibleSeSiLibera
        {
            get { return _isVisibleSeSiLibera; }
            set { SetProperty(ref _isVisibleSeSiLibera, value); }
        }
        public bool IsEmptyList
        {
            get { return _isEmptyList; }
            set { SetProperty(ref _isEmptyList, value); }
        }
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }
        public ObservableCollection<FasciaConNPostazioni> ListaDisponibili
        {
            get { return _listaDisponibili; }
            set { SetProperty(ref _listaDisponibili, value); }
        }
        public PrenotaQuandoViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            PostazioniDaVisualizzare = new ObservableCollection<Postazione>();
            MicroFontSize = App.MicroFontSize;
        }
        /// <summary>
        /// Moves the highlight to paramData. It first dims the previous selection if there is one,
        /// then gives the new entry the primary colour and full opacity. The highlight branch is
        /// entered every time, because IsActive is set true just before the check.
        /// </summary>
        private void SceltaPostazioneEffettuata(Postazione paramData)
        {
            if (PostazioneSelezionata != null)
            {
                PostazioneSelezionata.IsActive = false;
                PostazioneSelezionata.ColoreSfera = Color.Transparent;
                PostazioneSelezionata.ColoreDescrizione = Color.White;
                PostazioneSelezionata.Opacity = 0.5f;
                paramData.IsActive = true;
                if (paramData.IsActive)
                {
                    paramData.ColoreDescrizione = (Color)App.Current.Resources["PrimaryColor"];
                    paramData.ColoreSfera = (Color)App.Current.Resources["PrimaryColor"];
                    paramData.Opacity = 1;
                }
                PostazioneSelezionata = paramData;
            }
            else
            { 
                paramData.IsActive = true;
                if (paramData.IsActive)
                {
                    paramData.ColoreDescrizione = (Color)App.Current.Resources["PrimaryColor"];
                    paramData.ColoreSfera = (Color)App.Current.Resources["PrimaryColor"];
                    paramData.Opacity = 1;
                }
                PostazioneSelezionata = paramData;
            }

            // The "other date" sentinel appended by InitializeAsync carries AltraData. Picking it
            // opens the date popup instead of fetching slots. Both TornaA and VaiA name this page,
            // so the popup comes back here with a new "Data" parameter.
            if (PostazioneSelezionata.DescrizioneGiorno == AppResources.AltraData)
            {
                NavigationParameters temp = new NavigationParameters();
                temp.Add("Prestazioni", ElencoPrestazioni);
                temp.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                temp.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                temp.Add("step", ListaStepsDaVisualizzare);
                temp.Add("TornaA", "PrenotaQuando");
                temp.Add("VaiA", "PrenotaQuando");
                // Opens the loader before leaving. It is dismissed by Hide at the end of
                // InitializeAsync once the page is re-entered.
                Show();
                _navigationService.NavigateAsync("PopUpSceltaData", temp);
            }
            else
            {
                // Not awaited. The slot lists fill in asynchronously, and IsWaiting drives the
                // busy state meanwhile.
                ChiediFasceDisponibili();
            }
        }
        /// <summary>
        /// Opens the "notify if it frees up" popup with the busy slots. ElencoPrestazioni must be
        /// non-empty, because only its first element is passed.
        /// </summary>
        public void GoSeSiLibera()
        {
            NavigationParameters temp = new NavigationParameters();
            temp.Add("elenco", _listaOccupate);
            temp.Add("Prestazione", ElencoPrestazioni[0]);
            temp.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            _navigationService.NavigateAsync("PopUpSeSiLibera", temp);
        }
        /// <summary>
        /// Undoes the current step before returning to the Prenota page. The step at the current
        /// index is cleared and dimmed, then the index is decremented. For example, with
        /// App.NStepPrenotazione at 2, step 2 is reset and the previous page sees index 1.
        /// </summary>
        public void GoBack()
        {
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (System.Drawing.Color)Color.White;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
            App.NStepPrenotazione--;
            Show();
            NavigationParameters temp = new NavigationParameters();
            temp.Add("Prestazioni", ElencoPrestazioni);
            temp.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            temp.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            temp.Add("step", ListaStepsDaVisualizzare);
            temp.Add("elencoPP", elencoPP);
            temp.Add("SceltaPostazioneConFoto", SceltaPostazioneConFoto);
            _navigationService.NavigateAsync("Prenota", temp);
            
        }
        /// <summary>
        /// Fills two steps and advances the shared index twice. Step n gets the chosen day
        /// formatted "dd/MM" (5 March becomes "05/03"), step n+1 gets the slot description in the
        /// primary colour, and the index ends at n+2. PostazioneSelezionata must be set, and the
        /// step list must have at least n+2 entries.
        /// </summary>
        public void Chips(FasciaConNPostazioni paramData)
        {
            Analytics.TrackEvent("PrenotaQuando | Chips");
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = PostazioneSelezionata.Giorno.ToString("dd/MM");
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
            App.NStepPrenotazione++;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = paramData.Descrizione;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (System.Drawing.Color)(Color)App.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
            App.NStepPrenotazione++;
            Show();
            NavigationParameters temp = new NavigationParameters();
            temp.Add("Prestazioni", ElencoPrestazioni);
            temp.Add("Data", PostazioneSelezionata.Giorno);
            temp.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            temp.Add("Fascia", paramData);
            temp.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            temp.Add("step", ListaStepsDaVisualizzare);
            _navigationService.NavigateAsync("PrenotaConferma", temp);
        }

        /// <summary>
        /// Maps the availability result to the two visibility flags. A null result or an empty list
        /// hides both the list and the "empty" message. A single "NESSUN ORARIO DISPONIBILE"
        /// placeholder shows only the message. Anything else is copied into ListaDisponibili. In
        /// the null and empty cases ListaDisponibili keeps its previous value.
        /// </summary>
        public async Task ChiediFasceDisponibili()
        {
            Analytics.TrackEvent("PrenotaQuando | ChiediFasceDisponibili");
            ListaDaVisualizzareCompleta = await LeggiFasceDisponibili();
            if (ListaDaVisualizzareCompleta != null)
            { 
                if (ListaDaVisualizzareCompleta.Count > 0)
                {
                    if (ListaDaVisualizzareCompleta.Count == 1 && ListaDaVisualizzareCompleta[0].Descrizione == "NESSUN ORARIO DISPONIBILE")
                    {
                        IsEmptyList = true;
                        IsVisibleList = false;
                        ListaDisponibili = null;
                    }
                    else
                    {
                        IsEmptyList = false;
                        IsVisibleList = true;
                        ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta);
                    }
                }
                else
                {
                    IsEmptyList = false;
                    IsVisibleList = false;
                }
            }
            else
            {
                IsVisibleList = false;
                IsEmptyList = false;
            }
            // Runs after the available list is set, because ChiediFasceOccupate filters busy slots
            // against ListaDisponibili.
            await ChiediFasceOccupate();
        }
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibili()
        {
            Analytics.TrackEvent("PrenotaQuando | LeggiFasceDisponibili");
            ObservableCollection<FasciaConNPostazioni> risultato = new ObservableCollection<FasciaConNPostazioni>();
            // WebException, HttpRequestException and TimeoutException are retried up to five times
            // after the first try. The waits are 2^attempt seconds, that is 2, 4, 8, 16 and 32
            // seconds, up to 62 seconds in all. ExecuteAndCaptureAsync returns the outcome instead
            // of throwing, and on failure its Result is null.
            var policyResult = await Policy
              .Handle<WebException>() // exceptions handled by this policy
              .Or<HttpRequestException>()
              .Or<TimeoutException>()
              .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
              .ExecuteAndCaptureAsync(async () => await LeggiFasceDisponibili2());
            // Resets the busy flag here as well, because a retried exception leaves
            // LeggiFasceDisponibili2 before it reaches its own reset.
            IsWaiting = false;
            if (policyResult.Outcome == OutcomeType.Failure) Vibration.Vibrate();
            return policyResult.Result;
        }

        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibili2()
        {
            Analytics.TrackEvent("PrenotaQuando | LeggiFasceDisponibili2");
            // Set on every attempt, so the indicator stays on across retries.
            IsWaiting = true;

            string risultato = "";
            Exception error = null;
            try
            {
                // A new client is created for each attempt and disposed when the request ends.
                using (var client = new HttpClient())
                {
                    var baseURI = "https://booking-functions.example/api/ChiediFascieDisponibili";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTIONS_KEY_FASCE>");
                    var createLogBody = new Dictionary<string, string>();
                    createLogBody.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                    //Prestazioni
                    StringBuilder prestazioni = new StringBuilder();
                    // Joins the service IDs with pipes and then drops the trailing separator. IDs
                    // 3, 7 and 12 give "3|7|12". On an empty list, Remove gets index -1 and throws
                    // ArgumentOutOfRangeException, which the catch below turns into a null result.
                    ElencoPrestazioni.Select(s => new { s.ID }).ToList().ForEach(s => { prestazioni.Append(s.ID.ToString() + "|"); });
                    prestazioni.Remove(prestazioni.Length - 1, 1);
                    createLogBody.Add("prestazioni", prestazioni.ToString());
                    //Giorno scelto
                    createLogBody.Add("giornoscelto", PostazioneSelezionata.Giorno.Day.ToString());
                    createLogBody.Add("mesescelto", PostazioneSelezionata.Giorno.Month.ToString());
                    createLogBody.Add("annoscelto", PostazioneSelezionata.Giorno.Year.ToString());
                    //Giomo ed ora attuale
                    createLogBody.Add("giornoattuale", DateTime.Now.Day.ToString());
                    createLogBody.Add("meseattuale", DateTime.Now.Month.ToString());
                    createLogBody.Add("annoattuale", DateTime.Now.Year.ToString());
                    createLogBody.Add("oreattuale", DateTime.Now.Hour.ToString());
                    createLogBody.Add("minutiattuale", DateTime.Now.Minute.ToString());
                    //Postazione
                    createLogBody.Add("id_postazione", PostazioneSelezionata.ID.ToString());
                    StringContent content = new StringContent(JsonConvert.SerializeObject(createLogBody), Encoding.UTF8, "application/json");
                    // The body is read whatever the status code is. The text checks after the try
                    // block decide what is returned.
                    HttpResponseMessage response = await client.PostAsync(Helpers.Settings.Indirizzo(string.Format(baseURI)), content);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }
            IsWaiting = false;
            if (error!=null)
            {
                Analytics.TrackEvent("PrenotaQuando | ChiediFasceDisponibili | KO");
                Vibration.Vibrate();
                return null;   
            }
            else
            {
                // A body containing this server error phrase yields null, which
                // ChiediFasceDisponibili treats like a failed call. Deserialization happens
                // outside the try, so malformed JSON throws to ExecuteAndCaptureAsync and ends as
                // a non-retried failure with a null result.
                if (risultato.Contains("Ci sono stati dei problemi"))
                {
                    return null;
                }
                else
                {
                    return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
                }
            }
        }

        /// <summary>
        /// Keeps only busy slots that are not also available. If the available list is null, every
        /// busy slot is kept. For example, available {"09:00","10:00"} and busy {"09:00","11:00"}
        /// leave {"11:00"} and show the button. When the request fails, the list stays empty and
        /// IsVisibleSeSiLibera keeps its previous value.
        /// </summary>
        private async Task ChiediFasceOccupate()
        {
            Analytics.TrackEvent("PrenotaQuando | ChiediFasceOccupate");
            ObservableCollection<FasciaConNPostazioni> temp = await LeggiFasceOccupate();
            _listaOccupate = new ObservableCollection<FasciaConNPostazioni>();
            if (temp != null)
            {
                if (ListaDisponibili != null)
                {
                    foreach (var item in temp)
                    {
                        if (!ListaDisponibili.Any(cus => cus.Descrizione == item.Descrizione))
                        {
                            _listaOccupate.Add(item);
                        }
                    }
                }
                else
                {
                    foreach (var item in temp)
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

        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceOccupate()
        {
            Analytics.TrackEvent("PrenotaQuando | LeggiFasceOccupate");
            ObservableCollection<FasciaConNPostazioni> risultato = new ObservableCollection<FasciaConNPostazioni>();
            // Same retry schedule and failure handling as LeggiFasceDisponibili.
            var policyResult = await Policy
              .Handle<WebException>() // exceptions handled by this policy
              .Or<HttpRequestException>()
              .Or<TimeoutException>()
              .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
              .ExecuteAndCaptureAsync(async () => await LeggiFasceOccupate2());
            IsWaiting = false;
            if (policyResult.Outcome == OutcomeType.Failure) Vibration.Vibrate();
            return policyResult.Result;
        }

        /// <summary>
        /// Sends the same body as the availability request to the same endpoint, except that there
        /// is no station ID and the "occupate" field is added. This body carries no server error
        /// phrase check, so the response text is deserialized as is.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceOccupate2()
        {
            Analytics.TrackEvent("PrenotaQuando | LeggiFasceOccupate2");
            IsWaiting = true;

            string risultato = "";
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    var baseURI = "https://booking-functions.example/api/ChiediFascieDisponibili";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTIONS_KEY_FASCE>");
                    var createLogBody = new Dictionary<string, string>();
                    createLogBody.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                    //Prestazioni
                    StringBuilder prestazioni = new StringBuilder();
                    ElencoPrestazioni.Select(s => new { s.ID }).ToList().ForEach(s => { prestazioni.Append(s.ID.ToString() + "|"); });
                    prestazioni.Remove(prestazioni.Length - 1, 1);
                    createLogBody.Add("prestazioni", prestazioni.ToString());
                    //Giorno scelto
                    createLogBody.Add("giornoscelto", PostazioneSelezionata.Giorno.Day.ToString());
                    createLogBody.Add("mesescelto", PostazioneSelezionata.Giorno.Month.ToString());
                    createLogBody.Add("annoscelto", PostazioneSelezionata.Giorno.Year.ToString());
                    //Giomo ed ora attuale
                    createLogBody.Add("giornoattuale", DateTime.Now.Day.ToString());
                    createLogBody.Add("meseattuale", DateTime.Now.Month.ToString());
                    createLogBody.Add("annoattuale", DateTime.Now.Year.ToString());
                    createLogBody.Add("oreattuale", DateTime.Now.Hour.ToString());
                    createLogBody.Add("minutiattuale", DateTime.Now.Minute.ToString());
                    createLogBody.Add("occupate", "X");
                    StringContent content = new StringContent(JsonConvert.SerializeObject(createLogBody), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(Helpers.Settings.Indirizzo(string.Format(baseURI)), content);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }
            IsWaiting = false;
            if (error != null)
            {
                Analytics.TrackEvent("PrenotaQuando | LeggiFasceOccupate2 | KO");
                Vibration.Vibrate();
                return null;
            }
            else
            {
                return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
            }
        }

        /// <summary>
        /// Returns true when the server reports a count above zero for the given day. A non-numeric
        /// body leaves TryParse at 0, which counts as no availability. There are no retries: any
        /// exception gives false with a vibration.
        /// </summary>
        private async Task<bool> ContaDisponibilita(DateTime giorno)
        {
            Analytics.TrackEvent("PrenotaData | ContaDisponibilita");
            // When offline, the alert is awaited and false is returned. Inside the day loops of
            // InitializeAsync, each offline day therefore counts as empty, so the alert appears
            // once per day until seven empty days stop the loop.
            if (Helpers.NetworkCheck.IsInternet())
            {
                int nPrenotazioni = 0;
                Exception error = null;
                try
                {
                    using (var client = new HttpClient())
                    {
                        var baseURI = "https://booking-functions.example/api/ContaDisponibilita";
                        client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTIONS_KEY_DISPONIBILITA>");
                        var createLogBody = new Dictionary<string, string>();
                        // This request is keyed by App.ID_Barbiere rather than by the client or
                        // the station.
                        createLogBody.Add("id", App.ID_Barbiere.ToString());
                        createLogBody.Add("iniziogiorno", giorno.Day.ToString());
                        createLogBody.Add("iniziomese", giorno.Month.ToString());
                        createLogBody.Add("inizioanno", giorno.Year.ToString());
                        StringContent content = new StringContent(JsonConvert.SerializeObject(createLogBody), Encoding.UTF8, "application/json");
                        HttpResponseMessage response = await client.PostAsync(Helpers.Settings.Indirizzo(string.Format(baseURI)), content);
                        int.TryParse(await response.Content.ReadAsStringAsync(), out nPrenotazioni);
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                if (error != null)
                {
                    Analytics.TrackEvent("PrenotaData | ContaDisponibilita | KO");
                    Vibration.Vibrate();
                    return false;
                }
                else
                {
                    return nPrenotazioni > 0;
                }
            }
            else
            {
                await App.Current.MainPage.DisplayAlert("Internet", "Occorre essere connessi ad internet per poter ricevere le informazioni, abilita i dati o la WiFi per favore", "OK");
                return false;
            }
        }

        /// <summary>
        /// Copies the navigation parameters into fields, then builds the day/station list. A
        /// missing or empty Prestazioni or a missing client ID triggers GoBackAsync. That call does
        /// not end this method, so the code below still runs.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("SceltaPostazioneConFoto"))
            {
                SceltaPostazioneConFoto = (bool)parameters["SceltaPostazioneConFoto"];
            }
            if (parameters.ContainsKey("elencoPP"))
            {
                elencoPP = (ObservableCollection<Postazione>)parameters["elencoPP"];
            }
            if (parameters.ContainsKey("step"))
            {
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            }
            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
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
            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            }
            // With "Data", the scan starts from that day. It keeps going until seven available
            // days are collected or seven consecutive days come back empty. Each available day
            // adds one entry per station in App.ElencoPostazioni. With two stations and seven
            // available days, that gives 14 entries plus the sentinel.
            if (parameters.ContainsKey("Data"))
            {
                PostazioniDaVisualizzare.Clear();
                var giornoRiferimento = (DateTime)parameters["Data"];
                int nGiorniInseriti = 0;
                int nGiorniVuoti = 0;
                do
                {
                    // This counter is reset on every available day, so only an unbroken run of
                    // seven empty days ends the loop early.
                    nGiorniVuoti++;
                    if (await ContaDisponibilita(giornoRiferimento))
                    {
                        nGiorniVuoti = 0;
                        nGiorniInseriti++;
                        foreach (var item in App.ElencoPostazioni)
                        {
                            Postazione temp = new Postazione()
                            {
                                Descrizione = item.Descrizione,
                                ColoreDescrizione = Color.White,
                                ColoreSfera = Color.Transparent,
                                Opacity = 0.5f,
                                IsActive = false,
                                ID = item.ID,
                                Giorno = giornoRiferimento,
                                IsVisibleGiorno = true
                            };
                            PostazioniDaVisualizzare.Add(temp);
                        }
                    }
                    giornoRiferimento = giornoRiferimento.AddDays(1);
                } while (nGiorniInseriti < 7 && nGiorniVuoti < 7);
                // The "other date" sentinel always comes last. If no day had availability, it is
                // also first, so the selection below opens the date popup instead of fetching
                // slots.
                PostazioniDaVisualizzare.Add(new Postazione()
                {
                    Descrizione = "",
                    ColoreDescrizione = Color.White,
                    ColoreSfera = Color.Transparent,
                    Opacity = 0.5f,
                    IsActive = false,
                    ID = 0,
                    DescrizioneGiorno = AppResources.AltraData,
                    IsVisibleGiorno = false
                });
                // Selecting the first entry immediately triggers the slot fetch (or the date
                // popup) without waiting for the user.
                SceltaPostazioneEffettuata(PostazioniDaVisualizzare[0]);
            }
            else
            {
                // Without "Data", the scan starts today. Here nGiorniInseriti begins at -1 and is
                // incremented on every pass, so it is the day offset from today (0, 1, 2 and so
                // on), while i counts the available days.
                DateTime giornoRiferimento = DateTime.Today;
                List<string> _temp = new List<string>() { "Oggi", "Domani", "DopoDomani" };
                int i = 0;
                int nGiorniInseriti = -1;
                int nGiorniVuoti = 0;
                do
                {
                    nGiorniInseriti++;
                    nGiorniVuoti++;
                    if (await ContaDisponibilita(giornoRiferimento))
                    {
                        nGiorniVuoti = 0;
                        i++;
                        foreach (var item in App.ElencoPostazioni)
                        {
                            Postazione temp = new Postazione()
                            {
                                Descrizione = item.Descrizione,
                                ColoreDescrizione = Color.White,
                                ColoreSfera = Color.Transparent,
                                Opacity = 0.5f,
                                IsActive = false,
                                ID = item.ID,
                                Giorno = giornoRiferimento,
                                IsVisibleGiorno = true
                            };
                            // Only offsets 0 to 2 get a label, and only if that day is available.
                            // For example, if today is full and tomorrow is open, tomorrow's
                            // entries are labelled "Domani" and "Oggi" is never used.
                            if (nGiorniInseriti < 3)
                            {
                                temp.DescrizioneGiorno = _temp[nGiorniInseriti];
                            }
                            PostazioniDaVisualizzare.Add(temp);
                        }
                    }
                    giornoRiferimento = giornoRiferimento.AddDays(1);
                } while (i < 7 && nGiorniVuoti < 7);
                PostazioniDaVisualizzare.Add(new Postazione()
                {
                    Descrizione = "",
                    ColoreDescrizione = Color.White,
                    ColoreSfera = Color.Transparent,
                    Opacity = 0.5f,
                    IsActive = false,
                    ID = 0,
                    DescrizioneGiorno = AppResources.AltraData,
                    IsVisibleGiorno = false
                });
                
                SceltaPostazioneEffettuata(PostazioniDaVisualizzare[0]);
            }
            // Marks the current step as active, with the primary colour, empty text and full
            // opacity. This needs the "step" parameter to have been provided.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (System.Drawing.Color)(Xamarin.Forms.Color)Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;
            // Dismisses the loader only after all the per-day availability checks above have
            // finished.
            Hide();
              
        }

        /// <summary>
        /// Forwards to the platform ILoaderInterface registered with DependencyService. The text
        /// passed on is always "un attimo...", whatever title is given.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            Xamarin.Forms.DependencyService.Get<Helpers.ILoaderInterface>().Show("un attimo...");
        }
        /// <summary>
        /// Closes the platform loader opened by Show.
        /// </summary>
        public void Hide()
        {
            Xamarin.Forms.DependencyService.Get<Helpers.ILoaderInterface>().Hide();
        }
    }
}
