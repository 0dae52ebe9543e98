/*
 * Drives the first page of the booking flow, where a client picks one or more services from the
 * barber's price list and the code then sends them on to workstation, date or time selection.
 * InitializeAsync reads the navigation parameters, resets the step bar and calls CreateList.
 * CreateList loads the services and builds either group filters or sort options, and both end in
 * SceltaOrdinamentoEffettuata. A tap goes to SceltaEffettuata: a multi-selection tap toggles the
 * item, and a single tap or a package is resolved right away. GoAvanti confirms a multi-selection
 * and calls VaiAlProssimoStep, which picks the next page from App.OrdinePrenotazione and the
 * barber's workstation setting. Remote reads go through Polly retries, and some are cached in
 * MonkeyCache's Barrel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Evdevio.Helpers;
using Evdevio.Resources;
using Evdevio.Models;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evdevio.ViewModels
{
    /// <summary>
    /// Prism calls InitializeAsync when the page is navigated to. The ILoaderInterface members only
    /// pass through to the platform loader found through DependencyService. ElencoPrestazioniScelte
    /// is the state that all the selection and navigation methods share.
    /// </summary>
    public class PrenotaViewModel : BindableBase, IInitializeAsync, ILoaderInterface
    {
        /// <summary>
        /// Holds the chips shown above the list: one per service group, or the three sort orders.
        /// CreateList clears or replaces it on every load.
        /// </summary>
        private ObservableCollection<Ordinamento> _listaOrdinamenti = new ObservableCollection<Ordinamento>();
        INavigationService _navigationService;
        /// <summary>
        /// Bound to the confirm button, which is shown only after a multi-selection has at least
        /// one item.
        /// </summary>
        public DelegateCommand AvantiCommand => new DelegateCommand(GoAvanti);
        private DelegateCommand<Ordinamento> _selOrdinamento;
        /// <summary>
        /// Created on first access and then reused, so every read of the property returns the same
        /// command instance.
        /// </summary>
        public DelegateCommand<Ordinamento> OrdinamentoCommand =>
            _selOrdinamento ?? (_selOrdinamento = new DelegateCommand<Ordinamento>(SceltaOrdinamentoEffettuata));

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand RefreshCommand => new DelegateCommand(GoRefresh);
        private string _testoAvantiDettaglio;

        /// <summary>
        /// Not used here except to be passed on to the next page, together with the client ID.
        /// </summary>
        private string _Nome_ClienteCheStaPrenotando;

        private string _ordinamentoSelected;
        /// <summary>
        /// Fiscal code of the client. It is loaded, and prompted for if invalid, only when
        /// LeggiFEBarbiere reports that the barber needs it.
        /// </summary>
        private string CodiceFiscale;

        /// <summary>
        /// The services chosen so far, in the order they were added. The same collection instance
        /// is passed as the "Prestazioni" parameter to whichever page comes next, and LeggiPrePos
        /// builds its request and cache key from it.
        /// </summary>
        private ObservableCollection<Prestazione> ElencoPrestazioniScelte = new ObservableCollection<Prestazione>();

        private Prestazione prestazioneScelta;

        private string _testoAvanti;

        private bool _sceltaPostazioneConFoto;

        private bool _iswaiting;

        /// <summary>
        /// True when booking a recurring appointment. It hides package services, turns
        /// multi-selection off, and sends the flow to PrenotazionePeriodicaGiorno instead of
        /// PrenotaData.
        /// </summary>
        private bool _periodica;

        /// <summary>
        /// _multiSelezione comes from LeggiMultiSelezione at the start of CreateList, and decides
        /// whether a tap toggles an item or books it at once.
        /// </summary>
        private bool _isVisibleOrdinamento, _multiSelezione, _isVisibleAvanti, _isRefreshing;

        /// <summary>
        /// Set only from the "ID_ClienteCheStaPrenotando" navigation parameter. LeggiPrestazioni2
        /// sends it to fetch the list for this client.
        /// </summary>
        private int _ID_ClienteCheStaPrenotando;

        /// <summary>
        /// Filled only in recurring mode, by copying Settings.NMinutiFasciaOraria after it has been
        /// refreshed.
        /// </summary>
        private int _nMinutiFasciaOraria;

        /// <summary>
        /// The filtered and sorted view the page binds to. It is always replaced by a new
        /// collection, never changed in place, so the binding sees a single property change.
        /// </summary>
        private ObservableCollection<Prestazione> _listadavisualizzare;

        /// <summary>
        /// The unfiltered result of the last LeggiPrestazioni(0) call. Filtra always starts again
        /// from this list, so switching group never loses items.
        /// </summary>
        private ObservableCollection<Prestazione> _listadavisualizzareCompleta = new ObservableCollection<Prestazione>();

        /// <summary>
        /// Groups for the current barber. When it is null or empty, a chip tap goes to Ordina,
        /// which sorts. Otherwise it goes to Filtra, which filters by group ID.
        /// </summary>
        private ObservableCollection<GruppoPrestazione> _listaGruppi = new ObservableCollection<GruppoPrestazione>();


        private DelegateCommand<Prestazione> _selItemCommand;
        /// <summary>
        /// Lazily created once. Every tap on a service row goes to SceltaEffettuata.
        /// </summary>
        public DelegateCommand<Prestazione> SelectItemCommand =>
            _selItemCommand ?? (_selItemCommand = new DelegateCommand<Prestazione>(SceltaEffettuata));

        /// <summary>
        /// The progress bar shared with the later booking pages. It starts with four steps, and
        /// VaiAlProssimoStep adds or removes a fifth one for workstation choice.
        /// </summary>
        private ObservableCollection<Step> _listaStepsDaVisualizzare;

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set => SetProperty(ref _isRefreshing, value);
        }

        public bool SceltaPostazioneConFoto
        {
            get { return _sceltaPostazioneConFoto; }
            set => SetProperty(ref _sceltaPostazioneConFoto, value);
        }

        public string TestoAvantiDettaglio
        {
            get { return _testoAvantiDettaglio; }
            set => SetProperty(ref _testoAvantiDettaglio, value);
        }

        public string TestoAvanti
        {
            get { return _testoAvanti; }
            set => SetProperty(ref _testoAvanti, value);
        }

        public bool IsVisibleAvanti
        {
            get { return _isVisibleAvanti; }
            set => SetProperty(ref _isVisibleAvanti, value);
        }

        public ObservableCollection<Ordinamento> ListaOrdinamenti
        {
            get => _listaOrdinamenti;
            set
            {
                SetProperty(ref _listaOrdinamenti, value);
            }
        }

        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get
            {
                return _listaStepsDaVisualizzare;
            }
            set
            {
                SetProperty(ref _listaStepsDaVisualizzare, value);
            }
        }


        public bool IsVisibleOrdinamento
        {
            get { return _isVisibleOrdinamento; }
            set => SetProperty(ref _isVisibleOrdinamento, value);
        }
        public string OrdinamentoSelected { get => _ordinamentoSelected; set => SetProperty(ref _ordinamentoSelected, value); }

        /// <summary>
        /// Bound to the page's busy indicator. Each remote call sets it to true before it starts
        /// and back to false once the call has finished.
        /// </summary>
        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }

        public ObservableCollection<Prestazione> ListaDaVisualizzare
        {
            get { return _listadavisualizzare; }
            set => SetProperty(ref _listadavisualizzare, value);
        }

        /// <summary>
        /// The chip that is highlighted right now. It must be set before
        /// SceltaOrdinamentoEffettuata runs, because that method first resets this chip's colours.
        /// CreateList assigns it just before the first call.
        /// </summary>
        private Ordinamento OrdinamentoSelezionato;

        /// <summary>
        /// Starts in non-recurring mode and builds the four-step bar. Only the first step is
        /// coloured with the PrimaryColor resource at full opacity. The other three are white at
        /// half opacity until the later pages fill them in.
        /// </summary>
        public PrenotaViewModel(INavigationService navigationService)
        {
            _periodica = false;
            OrdinamentoSelected = "0";
            _navigationService = navigationService;
            _listaStepsDaVisualizzare = new ObservableCollection<Step>
            {
                new Step
                {
                    Descrizione = "",
                    IsActive = true,
                    Colore = (System.Drawing.Color)(Color)Application.Current.Resources["PrimaryColor"],
                    Opacity = 1
                },

                new Step
                {
                    Descrizione = "",
                    IsActive = false,
                    Colore = System.Drawing.Color.White,
                    Opacity = 0.5f
                },
                new Step
                {
                    Descrizione = "",
                    IsActive = false,
                    Colore = System.Drawing.Color.White,
                    Opacity = 0.5f
                },
                new Step
                {
                    Descrizione = "",
                    IsActive = false,
                    Colore = System.Drawing.Color.White,
                    Opacity = 0.5f
                },
            };
            this.ListaStepsDaVisualizzare = _listaStepsDaVisualizzare;
            ListaOrdinamenti = new ObservableCollection<Ordinamento>();
        }

        /// <summary>
        /// The leading slash makes Prism navigate absolutely, so the navigation stack is replaced
        /// by MainPage instead of being popped.
        /// </summary>
        private void GoBack()
        {
            _navigationService.NavigateAsync("/MainPage");
        }

        /// <summary>
        /// Returns the workstations that can perform the currently selected services. With no
        /// connection, any cached copy is returned even if it has expired. With a connection, only
        /// an unexpired copy is used. Otherwise the list is fetched with retries and cached for 10
        /// minutes.
        /// </summary>
        private async Task<ObservableCollection<PostazionePrestazione>> LeggiPrePos()
        {
            Analytics.TrackEvent("Prenota | LeggiPrePos", null);

            StringBuilder stringBuilder = new StringBuilder();
            // Builds the cache key from the selected IDs joined by '|'. Example: IDs 3 and 7 give
            // "3|7|", the trailing bar is removed, and the key becomes "LeggiPrePos|3|7". The key
            // therefore depends on selection order.
            var tempElencoPrestazioniScelte = ElencoPrestazioniScelte.Select(s => new
            {
                s.ID
            }).ToList();

            tempElencoPrestazioniScelte.ForEach(s =>

            {
                stringBuilder.Append(s.ID.ToString() + "|");
            }
            );
            if (stringBuilder.Length > 1)
            {
                stringBuilder.Remove(stringBuilder.Length - 1, 1);
            }

            var key = "LeggiPrePos|" + stringBuilder;
            ObservableCollection<PostazionePrestazione> listaPrestazioniPostazioniDaVisualizzare = new ObservableCollection<PostazionePrestazione>();
            // Offline check comes first so a stale entry still serves the page when the network is
            // down.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet && MonkeyCache.FileStore.Barrel.Current.Exists(key))
                return MonkeyCache.FileStore.Barrel.Current.Get<ObservableCollection<PostazionePrestazione>>(key);
            if (!MonkeyCache.FileStore.Barrel.Current.IsExpired(key) && MonkeyCache.FileStore.Barrel.Current.Exists(key))
                return MonkeyCache.FileStore.Barrel.Current.Get<ObservableCollection<PostazionePrestazione>>(key);

            // Retries only on network-type exceptions, which LeggiPrePos2 rethrows. The waits are
            // 2^attempt seconds (2, 4, 8, 16, 32), up to six attempts in all.
            // ExecuteAndCaptureAsync does not throw: after the last failure its Result is null,
            // and so this method returns null.
            listaPrestazioniPostazioniDaVisualizzare = (await Policy
            .Handle<System.Net.WebException>()
            .Or<System.Net.Http.HttpRequestException>()
            .Or<TimeoutException>()
            .WaitAndRetryAsync(retryCount: 5, sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
            .ExecuteAndCaptureAsync(async () =>
            {
                return await LeggiPrePos2();
            })).Result;
            var listaDaAggiungere = listaPrestazioniPostazioniDaVisualizzare;

            // A null result is not cached, so the next call tries the network again.
            if (listaDaAggiungere != null)
                MonkeyCache.FileStore.Barrel.Current.Add(key, listaDaAggiungere, TimeSpan.FromMinutes(10));
            return listaDaAggiungere;

        }
        /// <summary>
        /// Posts the selected IDs to the workstation-per-service function and deserializes the JSON
        /// body. Network exceptions are rethrown so the Polly policy in LeggiPrePos can retry them.
        /// Any other exception gives null.
        /// </summary>
        private async Task<ObservableCollection<PostazionePrestazione>> LeggiPrePos2()
        {
            Analytics.TrackEvent("Prenota | LeggiPrePos2", null);

            IsWaiting = true;
            Exception error = null;
            string risultato = "";
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    var url = "https://functions.example/api/ListaPostazioniPerPrestazione";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTION_KEY_LISTA_POSTAZIONI>");
                    Dictionary<string, string> values = new Dictionary<string, string>();
                    
                    StringBuilder stringBuilder = new StringBuilder();
                    var tempElencoPrestazioniScelte = ElencoPrestazioniScelte.Select(s => new { s.ID}).ToList();

                    tempElencoPrestazioniScelte.ForEach(s => { stringBuilder.Append(s.ID.ToString() + "|"); });
                    if (stringBuilder.Length > 1) stringBuilder.Remove(stringBuilder.Length - 1, 1);
                    // The parameter name depends on how many selected items have Attivo set. With
                    // two or more it sends "prestazioni". Otherwise it sends "id_prestazione", and
                    // the value is still the same '|'-joined string.
                    if (ElencoPrestazioniScelte.Count(p => p.Attivo) > 1) values.Add("prestazioni", stringBuilder.ToString());
                    else values.Add("id_prestazione", stringBuilder.ToString());
                    var content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(values), System.Text.Encoding.UTF8, "application/json");
                    var result = await client.PostAsync(Settings.Indirizzo(string.Format(url)), content);
                    risultato = await result.Content.ReadAsStringAsync();
                }
            }
            catch (System.Net.WebException wex)
            {
                error = wex;
            }
            catch (System.Net.Http.HttpRequestException hex)
            {
                error = hex;
            }
            catch (Exception ex)
            {
                error = ex;
            }
            IsWaiting = false;

            // On failure the device vibrates and the failure is logged as an analytics event
            // before the exception is rethrown or null is returned.
            if (error != null)
            {
                Analytics.TrackEvent("Prenota | LeggiPrePos2 | KO", null);
                Vibration.Vibrate();
                if (error is System.Net.WebException || error is System.Net.Http.HttpRequestException || error is TimeoutException) throw error;
                return null;
            }
            else
            {
                return JsonConvert.DeserializeObject<ObservableCollection<PostazionePrestazione>>(risultato);
            }
        }

        /// <summary>
        /// Same lookup as LeggiPrePos, but for a single service ID, and the result is cached for a
        /// day. The key has the same "LeggiPrePos|" prefix, so a single selection of ID 5 in
        /// LeggiPrePos and a call here with 5 read and write the same entry.
        /// </summary>
        private async Task<ObservableCollection<PostazionePrestazione>> LeggiPrePosPacchetto(int id_Prestazione)

        {
            Analytics.TrackEvent("Prenota | LeggiPrePosPacchetto", null);

            var key = "LeggiPrePos|" + id_Prestazione;
            ObservableCollection<PostazionePrestazione> listaPrestazioniPostazioniDaVisualizzare = new ObservableCollection<PostazionePrestazione>();
            if (Connectivity.NetworkAccess != NetworkAccess.Internet && MonkeyCache.FileStore.Barrel.Current.Exists(key))
                return MonkeyCache.FileStore.Barrel.Current.Get<ObservableCollection<PostazionePrestazione>>(key);
            if (!MonkeyCache.FileStore.Barrel.Current.IsExpired(key) && MonkeyCache.FileStore.Barrel.Current.Exists(key))
                return MonkeyCache.FileStore.Barrel.Current.Get<ObservableCollection<PostazionePrestazione>>(key);

            var esito = await Policy
            .Handle<System.Net.WebException>()
            .Or<System.Net.Http.HttpRequestException>()
            .Or<TimeoutException>()
            .WaitAndRetryAsync(retryCount: 5, sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
            .ExecuteAndCaptureAsync(async () =>
            {
                return await LeggiPrePosPacchetto2(id_Prestazione);
            });
            // When every retry has failed, the user is told before null is returned. The null then
            // skips the workstation prompt for this service in the callers.
            if (esito.Outcome == OutcomeType.Failure) await Application.Current.MainPage.DisplayAlert("Leggi Postazioni per Prestazione", "Ci sono stati dei problemi nella creazione dell'elenco, riprova per favore", "OK");
            listaPrestazioniPostazioniDaVisualizzare = esito.Result;
            if (listaPrestazioniPostazioniDaVisualizzare != null)
                MonkeyCache.FileStore.Barrel.Current.Add(key, listaPrestazioniPostazioniDaVisualizzare, TimeSpan.FromDays(1));
            return listaPrestazioniPostazioniDaVisualizzare;
        }

        /// <summary>
        /// Posts a single "id_prestazione" value to the same function as LeggiPrePos2. Network
        /// exceptions are rethrown for the retry policy.
        /// </summary>
        private async Task<ObservableCollection<PostazionePrestazione>> LeggiPrePosPacchetto2(int id_Prestazione)
        {
            Analytics.TrackEvent("Prenota | LeggiPrePosPacchetto2", null);



            IsWaiting = true;
            Exception error = null;
            string risultato = "";
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    string url = "";
                    url = "https://functions.example/api/ListaPostazioniPerPrestazione";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTION_KEY_LISTA_POSTAZIONI>");
                                       Dictionary<string, string> values = new Dictionary<string, string>();
                    var pre = ElencoPrestazioniScelte[0];
                    values.Add("id_prestazione", id_Prestazione.ToString());
                    var content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(values), System.Text.Encoding.UTF8, "application/json");
                    var result = await client.PostAsync(Settings.Indirizzo(string.Format(url)), content);
                    risultato = await result.Content.ReadAsStringAsync();

                }
            }
            catch (System.Net.WebException wex)
            {
                error = wex;

            }
            catch (System.Net.Http.HttpRequestException hex)
            {
                error = hex;

            }
            catch (Exception ex)
            {
                error = ex;

            }
            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("Prenota | LeggiPrePosPacchetto2 | KO", null);
            Vibration.Vibrate();
                // Only errors that are not network errors reach this alert, so the user sees one
                // message per final failure and none on each retry.
                if (error is System.Net.WebException || error is System.Net.Http.HttpRequestException || error is TimeoutException) throw error;
                await Application.Current.MainPage.DisplayAlert("Leggi Postazioni per Prestazione", "Ci sono stati dei problemi nella creazione dell'elenco, riprova per favore", "OK");
                return null;
            }
            else
            {
                return JsonConvert.DeserializeObject<ObservableCollection<PostazionePrestazione>>(risultato);
            }
        }


        /// <summary>
        /// Removes the cached group list for this barber, so that CreateList rebuilds the filters
        /// from fresh data instead of the Barrel copy.
        /// </summary>
        public void GoRefresh()
        {
            IsRefreshing = true;

            Analytics.TrackEvent("Barbiere | Prenota | Refresh", null);
            var key = "ListaGruppiPrestazioni|" + App.ID_Barbiere;
            MonkeyCache.FileStore.Barrel.Current.Empty(key);
            CreateList();
            IsRefreshing = false;
        }

        /// <summary>
        /// Moves the highlight from the old chip to the tapped one using the ColoreVM resource,
        /// then re-applies the view. With no groups loaded it sorts by the chip's label. With
        /// groups it filters by the chip's group ID.
        /// </summary>
        private void SceltaOrdinamentoEffettuata(Ordinamento paramData)
        {
            Analytics.TrackEvent("Prenota | SegmentChanged", null);
            // Runs before OrdinamentoSelezionato is reassigned. When the same chip is passed
            // again, as CreateList does, it is first cleared and then highlighted again.
            OrdinamentoSelezionato.ColorePeriodo = Color.White;
            OrdinamentoSelezionato.ColoreSfera = Color.Transparent;
            OrdinamentoSelezionato.IsActive = false;
            OrdinamentoSelezionato = paramData;
            paramData.ColoreSfera = (System.Drawing.Color)(Color)Application.Current.Resources["ColoreVM"];
            paramData.ColorePeriodo = (System.Drawing.Color)(Color)Application.Current.Resources["ColoreVM"];
            paramData.IsActive = true;
            if (_listaGruppi == null)
            {
                Ordina(paramData);
            }
            else if (_listaGruppi.Count == 0)
            {
                Ordina(paramData);
            }
            else
            {
                Filtra();
            }
        }

        /// <summary>
        /// Rebuilds the visible list from the full list, ordered by NProg. A positive chip ID keeps
        /// only that group's services. The "TUTTO" chip has ID 0, so it shows everything.
        /// </summary>
        private void Filtra()
        {
            Analytics.TrackEvent("ListinoPrestazioni | Ordina ", null);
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
        /// Re-sorts the current visible list by the chip's label. The labels are compared as
        /// literal Italian and English strings, so the AppResources texts used for the chips must
        /// match one of these cases. Any other label leaves the list as it is.
        /// </summary>
        private void Ordina(Ordinamento paramData)
        {
            Analytics.TrackEvent("Prenota | Ordina ", null);
            if (ListaDaVisualizzare != null)
            {
                switch (paramData.descrizione)
                {
                    case "Normale":
                    case "Regular":
                        ListaDaVisualizzare = new ObservableCollection<Prestazione>(ListaDaVisualizzare.OrderBy(item => item.NProg).ThenBy(item => item.Descrizione));
                        break;
                    case "Più recente":
                    case "Most recent":
                        // Most recently booked first. Ties, for example services never booked,
                        // fall back to alphabetical order.
                        ListaDaVisualizzare = new ObservableCollection<Prestazione>(ListaDaVisualizzare.OrderByDescending(item => item.DataUltimaPrenotazione).ThenBy(item => item.Descrizione));
                        break;
                    case "Più usato":
                    case "Most used":
                        // Highest Numero first, with ties ordered by description.
                        ListaDaVisualizzare = new ObservableCollection<Prestazione>(ListaDaVisualizzare.OrderByDescending(item => item.Numero).ThenBy(item => item.Descrizione));
                        break;
                }

            }
        }

        /// <summary>
        /// Loads the bookable services and prepares the chips and the visible list. If any service
        /// has a Gruppo other than "" (null counts too), the group chips are built from
        /// LeggiGruppiPrestazioni. Otherwise sort chips are offered only when some service has
        /// Numero above 1. A null or empty result shows the "empty price list" alert and hides the
        /// chips.
        /// </summary>
        public async Task CreateList()
        {
            Analytics.TrackEvent("Prenota | CreateList", null);
            // Read first because LeggiPrestazioni2 adds "conpostazioni" to the request only when
            // multi-selection is on.
            _multiSelezione =  await LeggiInformazioniMancanti.LeggiMultiSelezione();
            IsWaiting = true;
            _listadavisualizzareCompleta = await LeggiPrestazioni(0);
            IsWaiting = false;
            if (_listadavisualizzareCompleta != null)
            {
                if (_listadavisualizzareCompleta.Count > 0)
                {
                    ListaOrdinamenti.Clear();
                    if (_listadavisualizzareCompleta.FirstOrDefault(s => s.Gruppo != "") != null)
                    {
                        _listaGruppi = new ObservableCollection<GruppoPrestazione>();
                        // Set before the group request so that the page already shows the items
                        // while the groups load.
                        ListaDaVisualizzare = new ObservableCollection<Prestazione>(_listadavisualizzareCompleta.OrderBy(item => item.NProg));
                        IsWaiting = true;
                        _listaGruppi = await LeggiInformazioniMancanti.LeggiGruppiPrestazioni(App.ID_Barbiere);
                        IsWaiting = false;
                        if (_listaGruppi != null)
                        {
                            if(_listaGruppi.Count > 0)
                            { 
                                ListaOrdinamenti = new ObservableCollection<Ordinamento>();
                            foreach (var x in _listaGruppi)
                            {
                           
                                    // Each group becomes a chip carrying the group's ID, which is
                                    // what Filtra compares with ID_GruppoPrestazione.
                                    ListaOrdinamenti.Add(new Ordinamento
                                    {
                                        Descrizione = x.Descrizione,
                                        ID = x.ID,
                                        NProg = x.NProg,
                                        ColoreSfera = System.Drawing.Color.Transparent,
                                        ColorePeriodo = System.Drawing.Color.White,
                                        IsActive = false,
                                        Opacity = 0.5f
                                    }); 
                                 }
                                // The catch-all chip goes at index 0 with ID 0 and NProg -1.
                                // Selecting it right away runs Filtra with ID 0, so the first view
                                // is the whole list ordered by NProg.
                                ListaOrdinamenti.Insert(0, new Ordinamento
                                {
                                    ID = 0,
                                    Descrizione = "TUTTO",
                                    NProg = -1,
                                    ColoreSfera = System.Drawing.Color.Transparent,
                                    ColorePeriodo = System.Drawing.Color.White,
                                    IsActive = false,
                                    Opacity = 0.5f
                                });
                                IsVisibleOrdinamento = true;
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
                        ListaDaVisualizzare = new ObservableCollection<Prestazione>(_listadavisualizzareCompleta.OrderBy(item => item.NProg).ThenBy(item => item.Descrizione));

                        // Max is safe here because the enclosing branch requires at least one
                        // item. Example: if every Numero is 0 or 1, usage order would change
                        // little, so no chips are shown.
                        if (ListaDaVisualizzare.Max(s => s.Numero) > 1)
                        {
                            ListaOrdinamenti.Add(new Ordinamento
                            {
                                descrizione = AppResources.Normale,
                                ColoreSfera = System.Drawing.Color.Transparent,
                                ColorePeriodo = System.Drawing.Color.White,
                                IsActive = false,
                                Opacity = 0.5f
                            });
                            ListaOrdinamenti.Add(new Ordinamento
                            {
                                descrizione = AppResources.PiuRecente,
                                ColoreSfera = System.Drawing.Color.Transparent,
                                ColorePeriodo = System.Drawing.Color.White,
                                IsActive = false,
                                Opacity = 0.5f
                            });
                            ListaOrdinamenti.Add(new Ordinamento
                            {
                                descrizione = AppResources.PiuUsato,
                                ColoreSfera = System.Drawing.Color.Transparent,
                                ColorePeriodo = System.Drawing.Color.White,
                                IsActive = false,
                                Opacity = 0.5f
                            });
                            IsVisibleOrdinamento = true;
                            // Index 2 is the "most used" chip. With no groups loaded,
                            // SceltaOrdinamentoEffettuata routes it to Ordina, which re-sorts by
                            // Numero descending.
                            OrdinamentoSelezionato = ListaOrdinamenti[2];
                            SceltaOrdinamentoEffettuata(OrdinamentoSelezionato);
                        }
                        else
                        {
                            IsVisibleOrdinamento = false;
                        }
                    }

                    // Recurring bookings cannot contain packages, so packages are removed from the
                    // view and each tap books one service.
                    if (_periodica)
                    {
                        ListaDaVisualizzare = new ObservableCollection<Prestazione>(ListaDaVisualizzare.Where(item => item.Pacchetto == false));
                        // All is used only to visit every item. The lambda returns true so the
                        // whole list is walked, and each text colour is reset to white, which is
                        // the colour of an unselected item.
                        ListaDaVisualizzare.All(c => { c.ColoreTesto = Color.White; return true; });
                        _multiSelezione = false;
                        IsVisibleAvanti = false;
                    }
                    else
                    {
                        ListaDaVisualizzare.All(c => { c.ColoreTesto = Color.White; return true; });
                        // In either branch the confirm button stays hidden until SceltaEffettuata
                        // selects something.
                        if (_multiSelezione)
                        {
                            IsVisibleAvanti = false;
                        }
                        else
                        {
                            IsVisibleAvanti = false;
                        }
                    }
                }
                else
                {
                    IsVisibleOrdinamento = false;
                Vibration.Vibrate();
                    await Application.Current.MainPage.DisplayAlert(
                AppResources.Listino,
                AppResources.NessunaVoceListino,
                AppResources.AlertOK);
                }
            }
            else
            {
                IsVisibleOrdinamento = false;
            Vibration.Vibrate();
                await Application.Current.MainPage.DisplayAlert(
                AppResources.Listino,
                AppResources.NessunaVoceListino,
                AppResources.AlertOK);
            }
        }

        /// <summary>
        /// Wraps LeggiPrestazioni2 in the same retry policy as the other reads: up to five retries
        /// on network errors, waiting 2, 4, 8, 16 and 32 seconds. After the last failure the
        /// captured Result is null. Pass 0 for the full list for the current client, or a service
        /// ID to fetch that one service.
        /// </summary>
        public async Task<ObservableCollection<Prestazione>> LeggiPrestazioni(int id_PrestazioneSingola)
        {
            Analytics.TrackEvent("Prenota | LeggiPrestazioni", null);

            ObservableCollection<Prestazione> _result = new ObservableCollection<Prestazione>();

            _result = (await Policy
            .Handle<System.Net.WebException>()
            .Or<System.Net.Http.HttpRequestException>()
            .Or<TimeoutException>()
            .WaitAndRetryAsync(retryCount: 5, sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
            .ExecuteAndCaptureAsync(async () =>
            {
                return await LeggiPrestazioni2(id_PrestazioneSingola);
            })).Result;
            return _result;
        }
        public async Task<ObservableCollection<Prestazione>> LeggiPrestazioni2(int id_PrestazioneSingola)
        {
            Exception error = null;
            string risultato = "";
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    var url = "https://functions.example/api/ListaPrestazioni";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTION_KEY_LISTA_PRESTAZIONI>");
                    Dictionary<string, string> values = new Dictionary<string, string>();
                    // The full-list request asks for this client's bookable services with their
                    // component rows (Righe). The single-service request goes by barber and
                    // includes services for internal use, so package rows can be resolved even
                    // when they are not in the visible list.
                    if (id_PrestazioneSingola == 0)
                    {
                        values.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                        values.Add("soloprenotabili", "1");
                        values.Add("conrighe", "1");
                    }
                    else
                    {
                        values.Add("id", id_PrestazioneSingola.ToString());
                        values.Add("id_barbiere", App.ID_Barbiere.ToString());
                        values.Add("ancheusointerno", "1");
                    }
                    if(_multiSelezione)
                        values.Add("conpostazioni", "1");
                    var content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(values), System.Text.Encoding.UTF8, "application/json");
                    var result = await client.PostAsync(Settings.Indirizzo(string.Format(url)), content);
                    risultato = await result.Content.ReadAsStringAsync();
                }
            }
            catch (System.Net.WebException wex)
            {
                error = wex;
            }
            catch (System.Net.Http.HttpRequestException hex)
            {
                error = hex;
            }
            catch (Exception ex)
            {
                error = ex;
            }
            if (error != null)
            {
                Analytics.TrackEvent("Prenota | CreateList | KO", null);
           Vibration.Vibrate();
                // Network errors are rethrown so LeggiPrestazioni retries them. Any other failure
                // returns null, which CreateList turns into the empty-list alert.
                if (error is System.Net.WebException || error is System.Net.Http.HttpRequestException || error is TimeoutException) throw error;
                return null;
            }
            else
            {
                return JsonConvert.DeserializeObject<ObservableCollection<Prestazione>>(risultato);
            }
        }
        /// <summary>
        /// Handles a tap on a service. In multi-selection mode, ordinary services are toggled in
        /// and out of ElencoPrestazioniScelte and the confirm text is updated. Every other case
        /// books at once: for a package each component row is resolved with a workstation, for a
        /// single service the flow goes to VaiAlProssimoStep. A fiscal code may be asked for first.
        /// </summary>
        public async void SceltaEffettuata(Prestazione paramData)
        {
            Analytics.TrackEvent("Prenota | SceltaEffettuata", null);
            prestazioneScelta = paramData;
            bool SelezionaMultipla = false;
            if (_multiSelezione)
            {
                if (!paramData.Pacchetto)
                {
                    SelezionaMultipla = true;
                }
                else
                {
                    // A package can be booked only on its own. If nothing is selected yet it goes
                    // through the single-booking path. If other services are already selected, the
                    // tap is refused with an alert.
                    if (ElencoPrestazioniScelte.Count == 0)
                    {
                        SelezionaMultipla = false;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Pacchetto in MultiSelezione",
                "Non è possibile prenotare questa prestazione con altre, scegline un'altra per favore", "OK");
                        return;
                    }
                }

            }
            else
            {
                SelezionaMultipla = false;
            }

            if (SelezionaMultipla)
            {
                // Attivo shows whether the item is selected. LeggiPrePos2 counts it to choose
                // between the "prestazioni" and "id_prestazione" request fields.
                paramData.Attivo = !paramData.Attivo;
                if (paramData.Attivo)
                {
                    Color colorBorder = (Color)Application.Current.Resources["PrimaryColor"];
                    paramData.ColoreTesto = colorBorder;
                }
                else
                {
                    paramData.ColoreTesto = Color.White;
                }
                // Membership is checked by ID, so a second tap on the same item removes it and a
                // first tap adds it.
                if (ElencoPrestazioniScelte.FirstOrDefault(s => s.ID == paramData.ID) == null)
                    ElencoPrestazioniScelte.Add(paramData);
                else
                    ElencoPrestazioniScelte.Remove(paramData);

                int quantePrestazioniScelte = ElencoPrestazioniScelte.Count();
                if (quantePrestazioniScelte > 0)
                {
                    IsVisibleAvanti = true;

                    // Totals for the confirm button. Example: 30 and 15 minutes at 20 and 12.5
                    // give a detail like "2 <Scelte> <Per> <SimboloEuro> 32.50 / 00:45", with the
                    // decimal separator depending on the current culture.
                    var totminuti = ElencoPrestazioniScelte.Sum(c => c.NMinuti);
                    TimeSpan ts = new TimeSpan(0, totminuti, 0);
                    var totprezzo = ElencoPrestazioniScelte.Sum(c => c.Prezzo);
                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.Append(AppResources.StringBuilderAvanti);
                    StringBuilder stringBuilderDettaglio = new StringBuilder();
                    stringBuilderDettaglio.Append(quantePrestazioniScelte.ToString() + " ");
                    if (quantePrestazioniScelte == 1)
                    {
                        stringBuilderDettaglio.Append(AppResources.Scelta);
                    }
                    else
                    {
                        stringBuilderDettaglio.Append(AppResources.Scelte);
                    }
                    // "hh" formats the TimeSpan hours component, so only totals under 24 hours
                    // print in full.
                    stringBuilderDettaglio.Append(" " + AppResources.Per + " " + string.Format(AppResources.SimboloEuro + " {0:N2}", totprezzo) + " / " + string.Format("{0:hh\\:mm}", ts));
                    TestoAvanti = stringBuilder.ToString();
                    TestoAvantiDettaglio = stringBuilderDettaglio.ToString();

                }
                else
                {
                    // The last item was deselected, so the confirm button is hidden and its texts
                    // are cleared.
                    TestoAvanti = "";
                    TestoAvantiDettaglio = "";
                    IsVisibleAvanti = false;
                }
            }
            else
            {
                bool OKCF;
                // The fiscal code is required only when LeggiFEBarbiere returns true. The stored
                // code is checked first, and the prompt appears only if that check fails.
                if (await LeggiInformazioniMancanti.LeggiFEBarbiere(App.ID_Barbiere))
                {
                    OKCF = false;
                    IsWaiting = true;
                    var tempCF = await LeggiInformazioniMancanti.LeggiCodiceFiscale();
                    CodiceFiscale = tempCF;
                    IsWaiting = false;
                    if (!CheckCodiceFiscale.VerificaCodiceFiscale(CodiceFiscale))
                    {
                        // Loops until a valid code is entered, which is then saved with
                        // ScriviCodiceFiscale, or until the prompt is cancelled. Pressing OK with
                        // blank text matches neither branch, so the prompt simply repeats.
                        while (OKCF == false)
                        {
                            var result = await UserDialogs.Instance.PromptAsync(new Acr.UserDialogs.PromptConfig
                            {
                                InputType = Acr.UserDialogs.InputType.Default,
                                OkText = AppResources.Avanti,
                                CancelText = AppResources.Annulla,
                                Message = AppResources.InserisciCodiceFiscale,
                                Title = AppResources.CodiceFiscaleObbligatorioPrenotazione, Text = string.Empty
                            });
                            if (result.Ok && !string.IsNullOrWhiteSpace(result.Text))
                            {
                                CodiceFiscale = result.Text.ToUpper();
                                //qui controllo il codice fiscale
                                if (!CheckCodiceFiscale.VerificaCodiceFiscale(CodiceFiscale))
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.CodiceFiscaleObbligatorio,
                                                      AppResources.CodiceFiscaleValido,
                                                      AppResources.AlertOK);
                                    OKCF = false;
                                    continue;
                                }
                                else
                                {
                                    OKCF = true;
                                    LeggiInformazioniMancanti.ScriviCodiceFiscale(CodiceFiscale).Await();
                                }
                            }
                            else if (result.Ok == false)
                            {
                                // Cancelling shows a warning and ends the loop. The code after the
                                // loop still books the service.
                                await Application.Current.MainPage.DisplayAlert(AppResources.CodiceFiscaleObbligatorio,
                                                  AppResources.CodiceFiscaleValidoPrimaDellaConferma,
                                                  AppResources.AlertOK);
                                OKCF = true;
                            }
                        }
                    }
                }

                // A direct booking replaces any earlier selection, so the next page receives only
                // this service or the package's rows.
                ElencoPrestazioniScelte.Clear();
                if (paramData.Pacchetto == false)
                {
                    ElencoPrestazioniScelte.Add(paramData);

                    // The step counter is reset to 0 before the chosen service is written into the
                    // first step, and then moved to 1, which is the slot VaiAlProssimoStep fills
                    // next.
                    App.NStepPrenotazione = 0;
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = paramData.Descrizione;
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
                    App.NStepPrenotazione++;

                    VaiAlProssimoStep();
                }
                else
                {
                    // A package is shown in the first step by its own name. Its component rows,
                    // not the package itself, go into ElencoPrestazioniScelte.
                    ListaStepsDaVisualizzare[0].Descrizione = paramData.Descrizione;
                    ListaStepsDaVisualizzare[0].Opacity = 0.5f;
                    App.NStepPrenotazione++;
                    OKCF = false;
                    // OKCF is reused from here on to mean "the user cancelled".
                    // ChiediPerOgniRigaPostazione set to false lets one workstation choice carry
                    // over to later rows that can use the same workstation.
                    var ChiediPerOgniRigaPostazione = paramData.ChiediPerOgniRigaPostazione;
                    int PrimaSceltaPostazione = 0;
                    var listaPP = new ObservableCollection<Postazione>();

                    // Each row is a signed integer. A positive value is a service ID, a negative
                    // value is a pause in minutes, and 0 is skipped.
                    foreach (int id_prestazioneRiga in paramData.Righe)
                    {
                        if (id_prestazioneRiga > 0)
                        {
                            // Rows are looked up in the visible list first. Only a miss costs a
                            // network call, through LeggiPrestazioni with the row's ID.
                            Prestazione prestazioneDaInserireDaRiga = ListaDaVisualizzare.FirstOrDefault(s => s.ID == id_prestazioneRiga);
                            if (prestazioneDaInserireDaRiga == null)
                            {
                                ObservableCollection<Prestazione> _listaRighePerPrestazioniPacchetto = new ObservableCollection<Prestazione>();

                                _listaRighePerPrestazioniPacchetto = await LeggiPrestazioni(id_prestazioneRiga);
                                prestazioneDaInserireDaRiga = _listaRighePerPrestazioniPacchetto?.FirstOrDefault(s => s.ID == id_prestazioneRiga);
                            }
                            if (prestazioneDaInserireDaRiga != null)
                            {
                                ElencoPrestazioniScelte.Add(prestazioneDaInserireDaRiga);
                                var listaPrePos = await LeggiPrePosPacchetto(prestazioneDaInserireDaRiga.ID);
                                if (listaPrePos != null)
                                {
                                    // The workstation step is needed only when more than one
                                    // workstation is returned. Only entries with Attivo set are
                                    // offered, and a missing description falls back to the
                                    // Postazione text.
                                    if (listaPrePos.Count > 1)
                                    {
                                        listaPP = new ObservableCollection<Postazione>();
                                        foreach (var n in listaPrePos)
                            {
                                            if (n.Attivo == true)
                                            {
                                                if (n.Descrizione == null)
                                                {
                                                    n.Descrizione = n.Postazione;
                                                }
                                                Postazione d = new Postazione
                                                {
                                                    ID = n.ID_Postazione,
                                                    Descrizione = n.Descrizione,
                                                    Colore = n.Colore,
                                                    ColoreDescrizione = Color.White,
                                                    ColoreBoxView = Color.White
                                                };
                                                listaPP.Add(d);
                                            }
                                        }
                                        // With exactly one active workstation it is assigned
                                        // without asking, and it becomes the carry-over choice if
                                        // none was made yet.
                                        if(listaPP.Count == 1)
                                        {
                                            prestazioneDaInserireDaRiga.ID_PostazionePerRiga = listaPP[0].ID;
                                            if (PrimaSceltaPostazione == 0)
                                            {
                                                PrimaSceltaPostazione = listaPP[0].ID;
                                            }
                                        }
                                        else
                                        {
                                            // Example with ChiediPerOgniRigaPostazione false and
                                            // an earlier choice of ID 4: if 4 is among this row's
                                            // workstations, no sheet is shown and the row's
                                            // ID_PostazionePerRiga is left as it is. If 4 is
                                            // missing, the user is asked.
                                            var sceltaOpostazione = false;
                                            if (ChiediPerOgniRigaPostazione == false)
                                            {
                                                if (PrimaSceltaPostazione > 0)
                                                {
                                                    if (listaPP.FirstOrDefault(s => s.ID == PrimaSceltaPostazione) == null)
                                                    {
                                                        sceltaOpostazione = true;
                                                    }
                                                    else
                                                    {
                                                        sceltaOpostazione = false;
                                                    }
                                                }
                                            }

                                            if (ChiediPerOgniRigaPostazione == true || PrimaSceltaPostazione == 0 || ChiediPerOgniRigaPostazione == false && PrimaSceltaPostazione > 0 && sceltaOpostazione)
                                            {
                                                string[] arrayPostazioni = new string[listaPP.Count];
                                                for (int i = 0; i < listaPP.Count; i++)
                                                {
                                                    arrayPostazioni[i] = listaPP[i].Descrizione;
                                                }
                                                // The sheet lists workstation descriptions and has a
                                                // cancel button labelled "Annulla". Picking that
                                                // button returns that text, which is how
                                                // cancellation is detected below.
                                                var actionResult = await UserDialogs.Instance.ActionSheetAsync("Scegli la postazione per " + prestazioneDaInserireDaRiga.Descrizione, "Annulla",
                                                                            null, null, arrayPostazioni);
                                                // Cancelling stops processing the remaining rows and
                                                // blocks navigation through OKCF.
                                                if (actionResult == "Annulla")
                                                {
                                                    OKCF = true;
                                                    break;
                                                }
                                                else
                                                {
                                                    // The choice is mapped back by description, so
                                                    // workstation descriptions must be distinct for the
                                                    // right ID to be stored.
                                                    var result = listaPP.FirstOrDefault(s => s.Descrizione == actionResult);

                                                    if (result != null)
                                                    {
                                                        prestazioneDaInserireDaRiga.ID_PostazionePerRiga = result.ID;
                                                        PrimaSceltaPostazione = result.ID;

                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                        else if (id_prestazioneRiga < 0)
                        {
                            // A pause becomes a placeholder service. Example: row -15 gives ID
                            // -15, NMinuti 15 and the description "Pausa 15 min".
                            ElencoPrestazioniScelte.Add(new Prestazione
                            {
                                Descrizione = "Pausa " + (id_prestazioneRiga * -1).ToString() + " min",
                                ID = id_prestazioneRiga,

                                NMinuti = id_prestazioneRiga * -1
                            });
                        }
                    }
                    if (OKCF == false)
                    {
                        if (ElencoPrestazioniScelte.Count > 0)
                        {
                            // The package ID is stored on the first row so the later pages can
                            // tell these rows came from a package.
                            ElencoPrestazioniScelte[0].ID_PrestazionePacchetto = paramData.ID;
                        }
                        NavigationParameters c = new NavigationParameters();
                        c.Add("Prestazioni", ElencoPrestazioniScelte);
                        c.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                        c.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                        // listaPP is the active-workstation list built for the last row that had
                        // more than one workstation, or an empty list if there was none.
                        c.Add("elencoPP", listaPP);
                        c.Add("step", ListaStepsDaVisualizzare);
                        c.Add("periodica", _periodica);
                        await _navigationService.NavigateAsync("PrenotaData", c);
                    }
                }
            }
        }

        /// <summary>
        /// Confirms a multi-selection. With more than one service, each one gets its workstation:
        /// assigned automatically when only one is active, otherwise chosen from a sheet. The flow
        /// then goes straight to PrenotaData. With exactly one service it follows the
        /// single-booking path through VaiAlProssimoStep, and with none it shows a warning.
        /// </summary>
        private async void GoAvanti()
        {
            if (ElencoPrestazioniScelte.Count > 1)
            {

                var CicloInterrotto = false;
                var listaPP = new ObservableCollection<Postazione>();

                // Unlike the package path, each service is asked about separately and an earlier
                // choice is never carried over.
                foreach (var prestazioneDaInserireDaRiga in ElencoPrestazioniScelte)
                {
                    var listaPrePos = await LeggiPrePosPacchetto(prestazioneDaInserireDaRiga.ID);
                if (listaPrePos != null)
                    {
                        if (listaPrePos.Count > 1)
                        {
                            listaPP = new ObservableCollection<Postazione>();
                            foreach (var n in listaPrePos)
                            {
                                if (n.Attivo == true)
                                {
                                    if (n.Descrizione == null)
                                    {
                                        n.Descrizione = n.Postazione;
                                    }
                                    Postazione d = new Postazione
                                    {
                                        ID = n.ID_Postazione,
                                        Descrizione = n.Descrizione,
                                        Colore = n.Colore,
                                        ColoreDescrizione = Color.White,
                                        ColoreBoxView = Color.White
                                    };
                                    listaPP.Add(d);
                                }
                            }
                            if (listaPP.Count == 1)
                            {
                                prestazioneDaInserireDaRiga.ID_PostazionePerRiga = listaPP[0].ID;
                            }
                            else
                            {
                                string[] arrayPostazioni = new string[listaPP.Count];
                                for (int i = 0; i < listaPP.Count; i++)
                                {
                                    arrayPostazioni[i] = listaPP[i].Descrizione;
                                }
                                var actionResult = await UserDialogs.Instance.ActionSheetAsync("Scegli la postazione per " + prestazioneDaInserireDaRiga.Descrizione, "Annulla",
                                                            null, null, arrayPostazioni);
                                // Cancelling any sheet stops the loop, and CicloInterrotto
                                // prevents navigation, so no partial selection is sent on.
                                if (actionResult == "Annulla")
                                {
                                    CicloInterrotto = true;
                                    break;
                                }
                                else
                                {
                                    {
                                        var result = listaPP.FirstOrDefault(s => s.Descrizione == actionResult);

                                        if (result != null)
                                        {
                                            prestazioneDaInserireDaRiga.ID_PostazionePerRiga = result.ID;

                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (CicloInterrotto == false)
                {
                    string nomeprestazione = "";

                    if (ElencoPrestazioniScelte.Count == 1)
                    {
                        nomeprestazione = ElencoPrestazioniScelte[0].Descrizione;
                    }
                    else
                    {
                        nomeprestazione = "Varie";
                    }

                    // The first step is labelled with the summary name, and the counter then
                    // points at step 1 for the next page.
                    App.NStepPrenotazione = 0;
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = nomeprestazione;
                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
                    App.NStepPrenotazione++;

                    NavigationParameters c = new NavigationParameters();
                    c.Add("Prestazioni", ElencoPrestazioniScelte);
                    c.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                    c.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                    c.Add("elencoPP", listaPP);
                    c.Add("step", ListaStepsDaVisualizzare);
                    c.Add("periodica", _periodica);
                    await _navigationService.NavigateAsync("PrenotaData", c);
                }
            }
            else if (ElencoPrestazioniScelte.Count == 1)
            {
                // A single confirmed service is handled the same way as a direct tap on an
                // ordinary service.
                App.NStepPrenotazione = 0;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = ElencoPrestazioniScelte[0].Descrizione;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
                App.NStepPrenotazione++;
                VaiAlProssimoStep();
            }
            else if (ElencoPrestazioniScelte.Count == 0)
            {
                await Application.Current.MainPage.DisplayAlert(
               AppResources.Avviso,
                AppResources.AlmenoUnaPrestazionePerProseguire,
                AppResources.AlertOK);
            }
        }

        /// <summary>
        /// Returns the barber's "choose workstation" setting as the raw response text, which
        /// VaiAlProssimoStep compares with "True". It is cached for 7 days and read from a stale
        /// cache when offline. After retries fail, the result is "", which counts as not "True".
        /// </summary>
        private async Task<string> ChiediSceltaPostazioneBarbiere()
        {
            Analytics.TrackEvent("Prenota | ChiediSceltaPostazioneBarbiere", null);
            var key = "ChiediSceltaPostazioneBarbiere|" + App.ID_Barbiere;
            string risultato = "";
            if (Connectivity.NetworkAccess != NetworkAccess.Internet && MonkeyCache.FileStore.Barrel.Current.Exists(key))
                return MonkeyCache.FileStore.Barrel.Current.Get<string>(key);
            if (!MonkeyCache.FileStore.Barrel.Current.IsExpired(key) && MonkeyCache.FileStore.Barrel.Current.Exists(key))
                return MonkeyCache.FileStore.Barrel.Current.Get<string>(key);

            risultato = (await Policy
            .Handle<System.Net.WebException>()
            .Or<System.Net.Http.HttpRequestException>()
            .Or<TimeoutException>()
            .WaitAndRetryAsync(retryCount: 5, sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
            .ExecuteAndCaptureAsync(async () =>
            {
                return await ChiediSceltaPostazioneBarbiere2();
            })).Result ?? "";

            // An empty answer is not cached, so a failed read does not block later attempts for a
            // week.
            if (!string.IsNullOrEmpty(risultato))
                MonkeyCache.FileStore.Barrel.Current.Add(key, risultato, TimeSpan.FromDays(7));
            return risultato;
        }
        /// <summary>
        /// Posts the barber ID and returns the response body unchanged. Network exceptions are
        /// rethrown for the retry policy, and other errors give "".
        /// </summary>
        private async Task<string> ChiediSceltaPostazioneBarbiere2()
        {
            Analytics.TrackEvent("Prenota | ChiediSceltaPostazioneBarbiere", null);
            IsWaiting = true;
            string risultato = "";
            Exception error = null;
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    var url = "https://functions.example/api/LeggiBarbiereSceltaPostazione";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTION_KEY_SCELTA_POSTAZIONE>");
                    Dictionary<string, string> values = new Dictionary<string, string>();
                    values.Add("id", App.ID_Barbiere.ToString());
                    var content = new System.Net.Http.StringContent(JsonConvert.SerializeObject(values), System.Text.Encoding.UTF8, "application/json");
                    var result = await client.PostAsync(Settings.Indirizzo(string.Format(url)), content);
                    risultato = await result.Content.ReadAsStringAsync();
                }
            }
            catch (System.Net.WebException wex)
            {
                error = wex;
            }
            catch (System.Net.Http.HttpRequestException hex)
            {
                error = hex;
            }
            catch (Exception ex)
            {
                error = ex;
            }
            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("Prenota | ChiediSceltaPostazioneBarbiere | KO", null);
                if (error is System.Net.WebException || error is System.Net.Http.HttpRequestException || error is TimeoutException) throw error;
                return "";
            }
            else
                return risultato;
        }

        /// <summary>
        /// Refreshes the stored slot length through LeggiInformazioniMancanti, then copies the
        /// value from Settings into the field.
        /// </summary>
        private async Task LeggiNMinutiFasciaOraria()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaGiorno | LeggiNMinutiFasciaOraria", null);

            await LeggiInformazioniMancanti.LeggiNMinutiFasciaOraria();
            _nMinutiFasciaOraria = Settings.NMinutiFasciaOraria;
        }

        /// <summary>
        /// Chooses the page after the services. In non-recurring mode, order "COQU" loads the
        /// workstation list into App.ElencoPostazioni and goes to PrenotaQuando. Otherwise the
        /// barber setting decides whether a workstation step comes first. If it does, one
        /// workstation is picked automatically, or a picker page is opened. Without it the flow
        /// goes to PrenotaData, or to PrenotazionePeriodicaGiorno when recurring.
        /// </summary>
        private async Task VaiAlProssimoStep()
        {
            if (App.OrdinePrenotazione == "COQU" && _periodica == false)
            {
                IsWaiting = true;
                App.ElencoPostazioni = await LeggiInformazioniMancanti.CreaListaPostazioni();
                IsWaiting = false;
                Show();

                NavigationParameters c = new NavigationParameters();
                c.Add("Prestazioni", ElencoPrestazioniScelte);
                c.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                c.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                c.Add("step", ListaStepsDaVisualizzare);

                await _navigationService.NavigateAsync("PrenotaQuando", c);
            }
            else
            {
                var SceltaPostazioneBarbiere = await ChiediSceltaPostazioneBarbiere();
                if (SceltaPostazioneBarbiere == "True")
                {

                    // A fifth step for the workstation is added only once. The bar keeps it when
                    // this method runs again.
                    if (ListaStepsDaVisualizzare.Count == 4)
                    {
                        ListaStepsDaVisualizzare.Add(new Step
                        {
                            Descrizione = "",
                            IsActive = false,
                            Colore = System.Drawing.Color.White,
                            Opacity = 0.5f
                        }
                            );
                    }

                    var listaPP = new ObservableCollection<Postazione>();


                    var listaPrePos = await LeggiPrePos();
                    if (listaPrePos != null)
                    {
                        if (listaPrePos.Count > 1)
                        {
                            // When the list is null, empty or has no active entries, none of these
                            // branches navigates, and the page stays where it is.
                            if (listaPrePos.Count(n => n.Attivo == true) > 0)
                            {
                                foreach (var n in listaPrePos)
                                {
                                    if (n.Attivo == true)
                                    {
                                        if (n.Descrizione == null)
                                        {
                                            n.Descrizione = n.Postazione;
                                        }
                                        Postazione p = new Postazione
                                        {
                                            ID = n.ID_Postazione,
                                            Descrizione = n.Descrizione,
                                            Colore = n.Colore,
                                            ColoreDescrizione = Color.White,
                                            ColoreBoxView = Color.White
                                        };
                                        listaPP.Add(p);
                                    }
                                }
                                // A single active workstation fills the current step, which is
                                // index 1 after SceltaEffettuata or GoAvanti. The counter then
                                // moves on, so the next page fills the step after it.
                                if (listaPP.Count == 1)
                                {
                                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = listaPP[0].Descrizione;
                                    ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (System.Drawing.Color)(Color)Application.Current.Resources["PrimaryColor"];
                                    App.NStepPrenotazione++;

                                    Postazione p = new Postazione();
                                    p.ID = listaPP[0].ID;
                                    p.Descrizione = listaPP[0].Descrizione;
                                    p.Colore = listaPP[0].Colore;

                                    NavigationParameters c = new NavigationParameters();
                                    c.Add("Prestazioni", ElencoPrestazioniScelte);
                                    c.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                                    c.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                                    c.Add("Postazione", p);
                                    c.Add("step", ListaStepsDaVisualizzare);
                                    c.Add("TornaA", "Prenota");
                                    if (_periodica == false)
                                    {
                                        await _navigationService.NavigateAsync("PrenotaData", c);
                                    }
                                    else
                                    {
                                        await _navigationService.NavigateAsync("PrenotazionePeriodicaGiorno", c);
                                    }
                                }
                                else
                                {
                                    // Several workstations are available, so the user must choose
                                    // on a picker page that receives the active list as
                                    // "elencoPP". Parameter keys are matched as spelled, and this
                                    // set uses "Periodica" while the other sets use "periodica".
                                    NavigationParameters parameters = new NavigationParameters();
                                    parameters.Add("Prestazioni", ElencoPrestazioniScelte);
                                    parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                                    parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                                    parameters.Add("TornaA", "Prenota");
                                    parameters.Add("step", ListaStepsDaVisualizzare);
                                    parameters.Add("Periodica", _periodica);
                                    parameters.Add("elencoPP", listaPP);
                                    // An empty order or "COCHQUOR" opens the picker: the photo
                                    // version when LeggiSceltaPostazioneConFotoBarbiere returns
                                    // true, otherwise the plain one. With "COQUCHOR" the list is
                                    // only passed on to the date page. Any other order value leads
                                    // to no navigation here.
                                    if (App.OrdinePrenotazione == "" || App.OrdinePrenotazione == "COCHQUOR")
                                    {
                                        parameters.Add("titolo", "Scegli");
                                        SceltaPostazioneConFoto = await LeggiInformazioniMancanti.LeggiSceltaPostazioneConFotoBarbiere();
                                        if (SceltaPostazioneConFoto)
                                        {
                                            parameters.Add("SceltaPostazioneConFoto", SceltaPostazioneConFoto);
                                            await _navigationService.NavigateAsync("PrenotaSceltaPostazioneConFoto", parameters);
                                        }
                                        else
                                        {
                                            await _navigationService.NavigateAsync("PrenotaSceltaPostazione", parameters);
                                        }
                                    }
                                    //nel caso in cui l'ordine sia prima la quando e poi il chi NON serve chiedere
                                    else if (App.OrdinePrenotazione == "COQUCHOR")
                                    {
                                        if (_periodica == false)
                                        {
                                            await _navigationService.NavigateAsync("PrenotaData", parameters);
                                        }
                                        else
                                        {
                                            await _navigationService.NavigateAsync("PrenotazionePeriodicaGiorno", parameters);
                                        }
                                    }

                                }
                            }
                        }
                        else if (listaPrePos.Count == 1)
                        {
                            // A single workstation is used even without checking Attivo. Its ID
                            // comes from ID_Postazione, not from the link record's own ID.
                            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = listaPrePos[0].Descrizione;
                            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (System.Drawing.Color)(Color)Application.Current.Resources["PrimaryColor"];
                            App.NStepPrenotazione++;

                            Postazione p = new Postazione();
                            p.ID = listaPrePos[0].ID_Postazione;
                            p.Descrizione = listaPrePos[0].Descrizione;
                            p.Colore = listaPrePos[0].Colore;

                            NavigationParameters c = new NavigationParameters();
                            c.Add("Prestazioni", ElencoPrestazioniScelte);
                            c.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                            c.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                            c.Add("Postazione", p);
                            c.Add("TornaA", "Prenota");
                            c.Add("step", ListaStepsDaVisualizzare);
                            if (_periodica == false)
                            {
                                await _navigationService.NavigateAsync("PrenotaData", c);
                            }
                            else
                            {
                                await _navigationService.NavigateAsync("PrenotazionePeriodicaGiorno", c);
                            }

                        }
                    }
                }
                else
                {
                    // The barber does not ask for a workstation, so a fifth step added by an
                    // earlier run is removed, which brings the bar back to four steps.
                    if (ListaStepsDaVisualizzare.Count != 4)
                    {
                        ListaStepsDaVisualizzare.RemoveAt(4);
                    }
                    NavigationParameters c = new NavigationParameters();
                    c.Add("Prestazioni", ElencoPrestazioniScelte);
                    c.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                    c.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                    c.Add("TornaA", "Prenota");
                    c.Add("step", ListaStepsDaVisualizzare);
                    if (_periodica == false)
                    {
                        await _navigationService.NavigateAsync("PrenotaData", c);
                    }
                    else
                    {
                        await _navigationService.NavigateAsync("PrenotazionePeriodicaGiorno", c);
                    }
                }

            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Without a client ID the page cannot book, so it goes back. Otherwise it stores the
        /// client, recurring flag and name, resets the first step, loads the list and the booking
        /// order, and then handles an optional "id_prestazione" deep link as if that service had
        /// been tapped.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                //borro le eventuali scelte già fatte
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
                if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
                    _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
                // The flag keeps its previous value when the parameter is absent. It is false only
                // after construction.
                if (parameters.ContainsKey("Periodica"))
                {
                    _periodica = (bool)parameters["Periodica"];
                }
                if(_periodica)
                {
                    await LeggiNMinutiFasciaOraria();
                }
                // _multiSelezione still holds the value from the previous CreateList here, which
                // is false on first entry. So earlier multi-selections survive a return to this
                // page only when multi-selection was on.
                if (_multiSelezione == false)
                    ElencoPrestazioniScelte.Clear();
                // The first step becomes the active one again with PrimaryColor, full opacity and
                // no label, ready for the new choice.
                App.NStepPrenotazione = 0;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (System.Drawing.Color)(Color)Application.Current.Resources["PrimaryColor"];
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
                await CreateList();
                // Read after CreateList and before any deep-link booking, because
                // VaiAlProssimoStep branches on App.OrdinePrenotazione.
                App.OrdinePrenotazione = await LeggiInformazioniMancanti.LeggiOrdinePrenotazione();
                // A deep link books the service at once, but only if PossoPrenotare allows it and
                // the ID is found in the loaded list. Otherwise nothing is selected.
                if (parameters.ContainsKey("id_prestazione"))
                {
                    IsWaiting = true;
                    bool PossoPrenotare = await LeggiInformazioniMancanti.PossoPrenotare();
                    IsWaiting = false;
                    if (PossoPrenotare)
                    {
                        int _tempID_Prestazione = 0;
                        _tempID_Prestazione = (int)parameters["id_prestazione"];

                        var p = ListaDaVisualizzare?.FirstOrDefault(x => x.ID == _tempID_Prestazione);
                        if (p != null)
                        {
                            SceltaEffettuata(p);
                        }
                    }
                }
                Hide();
            }
            else
            {
                _navigationService.GoBackAsync();
            }
        }

        /// <summary>
        /// Passes a fixed "un attimo..." message to the platform loader.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Show("un attimo...");
        }
        /// <summary>
        /// Closes the platform loader. InitializeAsync calls it once setup is done, which also
        /// covers a loader opened by VaiAlProssimoStep.
        /// </summary>
        public void Hide()
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Hide();
        }

    }
}
