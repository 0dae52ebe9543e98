/*
 * Shows a barber's price list of services, loaded from a remote function or from a MonkeyCache
 * file cache, and lets the user filter it by service group or re-sort it. InitializeAsync reads
 * the barber, client and origin-page parameters, then awaits CreateList. CreateList gets the list
 * from LeggiPrestazioni, which uses the cache while it is fresh or the device is offline, and
 * otherwise fetches through LeggiPrestazioni2 with Polly retries. It then fills ListaOrdinamenti
 * and selects a default, which runs Filtra or Ordina to rebuild ListaDaVisualizzare. GoRefresh
 * empties the cache entries and rebuilds the list.
 */
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Navigation;
using Evdevio.Helpers;
using Evdevio.Models;
using Evdevio.Resources;
using Polly;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.PlatformConfiguration.iOSSpecific.SearchBar;

using Prism.Mvvm;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using MonkeyCache.FileStore;
using Prism.Services;
using Newtonsoft.Json.Converters;

namespace Evdevio.ViewModels
{
    public class ListinoPrestazioniViewModel : ChildBaseViewModel, IInitializeAsync, ILoaderInterface
    {
        INavigationService _navigationService;

        #region PROPERTIES Commands

        /// <summary>
        /// Choices shown in the selector: either one entry per service group plus a leading "TUTTO"
        /// entry, or three sort modes, depending on what CreateList finds.
        /// </summary>
        private ObservableCollection<Ordinamento> _listaOrdinamenti = new ObservableCollection<Ordinamento>();
        /// <summary>
        /// Full list as returned by LeggiPrestazioni; Filtra always starts from it, so changing
        /// group never loses items that an earlier filter dropped.
        /// </summary>
        private ObservableCollection<Prestazione> _listadavisualizzareCompleta = new ObservableCollection<Prestazione>();
        /// <summary>
        /// Null or empty means the list has no usable groups, and a selector choice then re-sorts
        /// instead of filtering.
        /// </summary>
        private ObservableCollection<GruppoPrestazione> _listaGruppi = new ObservableCollection<GruppoPrestazione>();
        private DelegateCommand<Ordinamento> _selOrdinamentoCommand;
        /// <summary>
        /// Built once on first access and reused, unlike the back, refresh and segment commands,
        /// which create a new DelegateCommand on every get.
        /// </summary>
        public DelegateCommand<Ordinamento> SelectOrdinamentoCommand => _selOrdinamentoCommand ?? (_selOrdinamentoCommand = new DelegateCommand<Ordinamento>(SceltaOrdinamentoEffettuata));
        private Ordinamento _OrdinamentoSelezionato;
        private string _ordinamentoSelected;
        private string _nomebarbiere;
        /// <summary>
        /// Set only from navigation parameters; together with the next field it decides what GoBack
        /// does.
        /// </summary>
        private bool _sonoInFirstPage;
        private bool _sonoInMainPage;
        private bool _iswaiting;
        private bool _isVisibleOrdinamento;
        bool OnNavigatedToActive = false;
        private bool _isRefreshing;
        /// <summary>
        /// Zero means no barber id was passed; it then stays out of the cache key.
        /// </summary>
        private int _id_barbiere;
        private int _id_cliente;
        private ObservableCollection<Prestazione> _listadavisualizzare;
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand RefreshCommand => new DelegateCommand(GoRefresh);
        public DelegateCommand SegmentChangedCommand => new DelegateCommand(SegmentChanged);

        private DelegateCommand<Prestazione> _selItemCommand;
        public DelegateCommand<Prestazione> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<Prestazione>(SceltaEffettuata));

        #endregion

        #region GETTERS AND SETTERS

        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }

            set
            {
                SetProperty(ref _isRefreshing, value);
            }
        }

        public Ordinamento OrdinamentoSelezionato
        {
            get
            {
                return _OrdinamentoSelezionato;
            }

            set
            {
                SetProperty(ref _OrdinamentoSelezionato, value);
            }
        }

        public ObservableCollection<Ordinamento> ListaOrdinamenti
        {
            get
            {
                return _listaOrdinamenti;
            }

            set
            {
                SetProperty(ref _listaOrdinamenti, value);
            }
        }

        public bool IsVisibleOrdinamento
        {
            get
            {
                return _isVisibleOrdinamento;
            }

            set
            {
                SetProperty(ref _isVisibleOrdinamento, value);
            }
        }

        public string OrdinamentoSelected
        {
            get
            {
                return _ordinamentoSelected;
            }

            set
            {
                SetProperty(ref _ordinamentoSelected, value);
            }
        }

        public string NomeBarbiere
        {
            get
            {
                return _nomebarbiere;
            }

            set
            {
                SetProperty(ref _nomebarbiere, value);
            }
        }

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


        public ObservableCollection<Prestazione> ListaDaVisualizzare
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

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// The loader shown here stays up until InitializeAsync has awaited CreateList and calls
        /// Hide.
        /// </summary>
        public ListinoPrestazioniViewModel(INavigationService navigationService)
        {
            Show("un attimo...");

            _navigationService = navigationService;

            if (App.ID_BarbiereAppPersonalizzata == 0)
            {
                NomeBarbiere = _nomebarbiere;
            }
            ListaOrdinamenti = new ObservableCollection<Ordinamento>();
            // Subscribed here and removed in Destroy, so the handler does not outlive the page.
            this.IsActiveChanged += HandleIsActiveTrue;

        }

        /// <summary>
        /// Requires OrdinamentoSelezionato to be non-null, because the previous choice is reset
        /// before the new one is marked. When CreateList passes the current selection itself, old
        /// and new are the same object: it is first reset and then highlighted again.
        /// </summary>
        private void SceltaOrdinamentoEffettuata(Ordinamento paramData)
        {
            //AppCenter
            Analytics.TrackEvent("ListinoPrestazioni | SceltaOrdinamentoEffettuata");

            //Vecchio
            OrdinamentoSelezionato.ColorePeriodo = Xamarin.Forms.Color.White;
            OrdinamentoSelezionato.ColoreSfera = Xamarin.Forms.Color.Transparent;
            OrdinamentoSelezionato.IsActive = false;

            //Nuovo
            OrdinamentoSelezionato = paramData;
            // Both colours come from the app resource "ColoreVM", which must hold a Color or the
            // cast throws.
            paramData.ColoreSfera = (Color)Application.Current.Resources["ColoreVM"];
            paramData.ColorePeriodo = (Color)Application.Current.Resources["ColoreVM"];
            paramData.IsActive = true;

            //Filtro o ordino?
            if (_listaGruppi == null)
            {
                Ordina();
            }
            else if (_listaGruppi.Count == 0)
            {
                Ordina();
            }
            else
            {
                Filtra();
            }
        }

        private void HandleIsActiveTrue(object sender, EventArgs e)
        {
            if (!IsActive)
                return;
        }

        public override void Destroy()
        {
            IsActiveChanged -= HandleIsActiveTrue;
        }
        #endregion

        #region CUSTOM METHODS

        /// <summary>
        /// Rebuilds the visible list from the full list, sorted by NProg. An ID above zero keeps
        /// only services of that group; ID 0, the "TUTTO" entry, keeps all of them.
        /// </summary>
        private void Filtra()
        {
            //AppCenter
            Analytics.TrackEvent("ListinoPrestazioni | Ordina ");

            if (_listadavisualizzareCompleta != null)
            {
                if (OrdinamentoSelezionato.ID > 0)
                {
                    ListaDaVisualizzare = new ObservableCollection<Prestazione>(_listadavisualizzareCompleta.OrderBy(item => item.NProg).Where(item => item.ID_GruppoPrestazione == OrdinamentoSelezionato.ID));
                }
                else
                {
                    ListaDaVisualizzare = new ObservableCollection<Prestazione>(_listadavisualizzareCompleta.OrderBy(item => item.NProg));
                }
            }
        }


        /// <summary>
        /// Empties the two cache entries before rebuilding, so the next read goes to the network
        /// unless the device is offline.
        /// </summary>
        public void GoRefresh()
        {
            //AppCenter
            Analytics.TrackEvent("ListinoPrestazioni | Refresh");

            IsRefreshing = true;

            //Distrugge la cache
            string key = "ListaPrestazioni";
            // Must build the same key as LeggiPrestazioni, or the stale entry would survive:
            // barber 5 and client 12 give "ListaPrestazioni|5|12", and with no client id it is
            // just "ListaPrestazioni|5".
            if (_id_barbiere > 0)
            {
                key = key + "|" + _id_barbiere;
            }
            if (_id_cliente > 0)
            {
                key = key + "|" + _id_cliente;
            }
            MonkeyCache.FileStore.Barrel.Current.Empty(key);

            key = "ListaGruppiPrestazioni|" + _id_barbiere;
            MonkeyCache.FileStore.Barrel.Current.Empty(key);

            // Not awaited, so IsRefreshing goes back to false as soon as CreateList reaches its
            // first await, not when the new list is in place.
            CreateList();

            IsRefreshing = false;

        }

        /// <summary>
        /// If neither flag was set by InitializeAsync, the command does nothing.
        /// </summary>
        void GoBack()
        {

            if (_sonoInFirstPage)
            {
                _navigationService.GoBackAsync();
            }
            else if (_sonoInMainPage)
            {
                // The absolute path starts a new navigation stack rooted at MainPage instead of
                // popping this page.
                _navigationService.NavigateAsync("/MainPage");
            }

        }

        void SegmentChanged()
        {
            //AppCenter
            Analytics.TrackEvent("ListinoPrestazioni | SegmentChanged");

            Ordina();

        }

        /// <summary>
        /// Passes the tapped service to the detail page under the parameter key "Scheda".
        /// </summary>
        private void SceltaEffettuata(Prestazione paramData)
        {
            //AppCenter
            Analytics.TrackEvent("ListinoPrestazioni | SceltaEffettuata");

            NavigationParameters data = new NavigationParameters
            {
                {"Scheda",paramData }
            };
            _navigationService.NavigateAsync("DettaglioPrestazione", data);
        }

        /// <summary>
        /// Empty and null results both end with a vibration and an alert, and the selector is
        /// hidden.
        /// </summary>
        public async Task CreateList()
        {
            //AppCenter
            Analytics.TrackEvent("ListinoPrestazioni | CreateList");

            IsWaiting = true;
            _listadavisualizzareCompleta = await LeggiPrestazioni();
            IsWaiting = false;

            if (_listadavisualizzareCompleta != null)
            {
                if (_listadavisualizzareCompleta.Count > 0)
                {
                    ListaOrdinamenti.Clear();
                    // Takes the group path as soon as any item's Gruppo differs from the empty
                    // string, even if the other items have none.
                    if (_listadavisualizzareCompleta.FirstOrDefault(s => s.Gruppo != "") != null)
                    {
                        _listaGruppi = new ObservableCollection<GruppoPrestazione>();

                        //Se non seleziono il barbiere non visualizzo gruppi
                        IsWaiting = true;
                        _listaGruppi = await LeggiInformazioniMancanti.LeggiGruppiPrestazioni(_id_barbiere);
                        IsWaiting = false;


                        // The whole list is shown by NProg, then description, before any group is
                        // chosen.
                        ListaDaVisualizzare = new ObservableCollection<Prestazione>(_listadavisualizzareCompleta.OrderBy(item => item.NProg).ThenBy(item => item.Descrizione));
                        if (_listaGruppi != null)
                        {
                            if (_listaGruppi.Count > 0)
                            {
                                ListaOrdinamenti = new ObservableCollection<Ordinamento>();
                                foreach (GruppoPrestazione item in _listaGruppi)
                                {
                                    ListaOrdinamenti.Add(new Ordinamento()
                                    {
                                        Descrizione = item.Descrizione,
                                        ID = item.ID,
                                        NProg = item.NProg,
                                        ColoreSfera = Color.Transparent,
                                        ColorePeriodo = Color.White,
                                        IsActive = false,
                                        Opacity = 0.5f
                                    });
                                }

                                //Aggiungo opzione TUTTE
                                ListaOrdinamenti.Insert(0, new Ordinamento { ID = 0, Descrizione = "TUTTO", NProg = -1, ColoreSfera = Color.Transparent, ColorePeriodo = Color.White, IsActive = false, Opacity = 0.5f });

                                IsVisibleOrdinamento = true;
                                // Selecting "TUTTO" by default leaves the whole list visible.
                                OrdinamentoSelezionato = ListaOrdinamenti[0];
                                SceltaOrdinamentoEffettuata(OrdinamentoSelezionato);
                            }
                            else
                            {
                                IsVisibleOrdinamento = false;
                            }
                        }
                        else
                        {
                            IsVisibleOrdinamento = false;
                        }

                    }
                    else
                    {
                        //Non ha riferimenti ai GRUPPI | TUTTO NORMALE
                        ListaDaVisualizzare = new ObservableCollection<Prestazione>(_listadavisualizzareCompleta.OrderBy(item => item.NProg).ThenBy(item => item.Descrizione));

                        // Sort options appear only when some service has Numero above 1. With
                        // counts 0, 1 and 3 the maximum is 3, so the options are shown and the
                        // "most used" default orders them 3, 1, 0.
                        if (ListaDaVisualizzare.Max(s => s.Numero) > 1)
                        {
                            ListaOrdinamenti.Add(new Ordinamento() { descrizione = AppResources.Normale, ColoreSfera = Color.Transparent, ColorePeriodo = Color.White, IsActive = false, Opacity = 0.5f });
                            ListaOrdinamenti.Add(new Ordinamento() { descrizione = AppResources.PiuRecente, ColoreSfera = Color.Transparent, ColorePeriodo = Color.White, IsActive = false, Opacity = 0.5f });
                            ListaOrdinamenti.Add(new Ordinamento() { descrizione = AppResources.PiuUsato, ColoreSfera = Color.Transparent, ColorePeriodo = Color.White, IsActive = false, Opacity = 0.5f });

                            IsVisibleOrdinamento = true;
                            // Index 2 is the PiuUsato entry, so the list starts sorted by usage.
                            OrdinamentoSelezionato = ListaOrdinamenti[2];
                            SceltaOrdinamentoEffettuata(OrdinamentoSelezionato);

                        }
                        else
                        {
                            IsVisibleOrdinamento = false;
                        }
                    }
                }
                else
                {
                    IsVisibleOrdinamento = false;
                    Vibration.Vibrate();
                    await App.Current.MainPage.DisplayAlert(AppResources.Listino, AppResources.NessunaVoceListino, AppResources.AlertOK);
                }

            }
            else
            {
                IsVisibleOrdinamento = false;
                Vibration.Vibrate();
                await App.Current.MainPage.DisplayAlert(AppResources.Listino, AppResources.NessunaVoceListino, AppResources.AlertOK);
            }
        }

        /// <summary>
        /// Cache key example: barber 5 with no client id gives "ListaPrestazioni|5".
        /// </summary>
        public async Task<ObservableCollection<Prestazione>> LeggiPrestazioni()
        {
            //AppCenter
            Analytics.TrackEvent("ListinoPrestazioni | LeggiPrestazioni");

            string key = "ListaPrestazioni";
            if (_id_barbiere > 0)
            {
                key = key + "|" + _id_barbiere;
            }
            if (_id_cliente > 0)
            {
                key = key + "|" + _id_cliente;
            }

            ObservableCollection<Prestazione> listVisualizzate = new ObservableCollection<Prestazione>();

            // When offline, any cached entry is returned even if expired. With no entry the code
            // falls through to the network call.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                //Se non connesso a internet, leggo dalla cache
                if (Barrel.Current.Exists(key))
                {
                    return Barrel.Current.Get<ObservableCollection<Prestazione>>(key);
                }
            }
            //Se la chiave esiste e non è SCADUTA, leggo dalla cache
            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<ObservableCollection<Prestazione>>(key);
            }

            //Se la chiave non esiste o è scaduta, chiamo il servizio
            //leggo dal DB
            listVisualizzate = (await Policy.Handle<WebException>()
            .Or<HttpRequestException>()
            .Or<TimeoutException>()
            .WaitAndRetryAsync(5, retryAttempt =>
             //Dopo 5 tentativi rilascia errore
             TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))).//penso di attendere 2^retrytimes secondi
             ExecuteAndCaptureAsync<ObservableCollection<Prestazione>>(async () => await LeggiPrestazioni2())).Result;

            //SCRIVO NELLA CACHE
            if (listVisualizzate != null)
            {
                Barrel.Current.Add(key, listVisualizzate, TimeSpan.FromMinutes(10));
            }

            return listVisualizzate;
        }

        /// <summary>
        /// Posts the barber id and App.ID_Cliente as a JSON object and deserializes the reply into
        /// the list. A non-success status raises HttpRequestException through
        /// EnsureSuccessStatusCode, which the retry policy in LeggiPrestazioni handles.
        /// </summary>
        private async Task<ObservableCollection<Prestazione>> LeggiPrestazioni2()
        {
            Exception error = null;

            string risultato = "";
            try
            {
                using (var client = new HttpClient())
                {
                    string url = "https://functions.example/api/ListaPrestazioni";
                    client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTION_KEY");
                    var Data = new Dictionary<string, string>();
                    Data.Add("id_barbiere", _id_barbiere.ToString());
                    Data.Add("id_cliente", App.ID_Cliente.ToString());

                    var content = new StringContent(JsonConvert.SerializeObject(Data), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(Settings.Indirizzo(String.Format(url)), content);
                    response.EnsureSuccessStatusCode();
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            // Each failed attempt vibrates and logs before the exception is rethrown to the retry
            // policy, so one load can vibrate several times.
            if (error != null)
            {
                //AppCenter
                Analytics.TrackEvent("ListinoPrestazioni | CreateList | KO");

                Vibration.Vibrate();
                throw error;
            }

            return JsonConvert.DeserializeObject<ObservableCollection<Prestazione>>(risultato);
        }

        /// <summary>
        /// Re-sorts the list currently shown, keeping its items, by the selected option's
        /// descrizione. Each mode matches both its Italian and its English label, and any other
        /// label falls back to the normal NProg order.
        /// </summary>
        private void Ordina()
        {
            //AppCenter
            Analytics.TrackEvent("ListinoPrestazioni | Ordina ");

            if (ListaDaVisualizzare != null)
            {
                switch (OrdinamentoSelezionato.descrizione)
                {
                    case "Normale":
                    case "Regular":
                        ListaDaVisualizzare = new ObservableCollection<Prestazione>(ListaDaVisualizzare.OrderBy(item => item.NProg).ThenBy(item => item.Descrizione));
                        break;

                    case "Più recente":
                    case "Most recent":
                        // Most recent booking first, ties broken by description.
                        ListaDaVisualizzare = new ObservableCollection<Prestazione>(ListaDaVisualizzare.OrderByDescending(item => item.DataUltimaPrenotazione).ThenBy(item => item.Descrizione));
                        break;

                    case "Più usato":
                    case "Most used":
                        ListaDaVisualizzare = new ObservableCollection<Prestazione>(ListaDaVisualizzare.OrderByDescending(item => item.Numero).ThenBy(item => item.Descrizione));
                        break;

                    default:
                        ListaDaVisualizzare = new ObservableCollection<Prestazione>(ListaDaVisualizzare.OrderBy(item => item.NProg).ThenBy(item => item.Descrizione));
                        break;
                }
            }
        }

        #endregion

        #region INavigationAware

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// A missing "_sonoInFirstPage" key marks the page as opened from the main page. Ids must
        /// be boxed ints or the casts throw.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("id_barbiere"))
            {
                _id_barbiere = (int)parameters["id_barbiere"];
            }
            if (parameters.ContainsKey("id_cliente"))
            {
                _id_cliente = (int)parameters["id_cliente"];
            }
            if (parameters.ContainsKey("nomebarbiere"))
            {
                NomeBarbiere = parameters["nomebarbiere"].ToString();
            }
            if (parameters.ContainsKey("_sonoInFirstPage"))
            {
                _sonoInFirstPage = parameters.GetValue<bool>("_sonoInFirstPage");
            }
            else
            {
                _sonoInMainPage = true;
            }

            await CreateList();
            Hide();
        }

        #endregion

        #region ILoaderInterface

        /// <summary>
        /// The title argument is ignored and the fixed text is always shown; the actual overlay
        /// comes from the platform ILoaderInterface registered with DependencyService.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Show("un attimo...");
        }

        public void Hide()
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Hide();
        }

        #endregion

    }
}
