/*
 * Backs a product price-list page. It downloads the articles for one barber from a web API with
 * retries and keeps the full result in a private collection. From that collection it builds the
 * bound ListaDaVisualizzare, using the search text, the sort field and direction, and an
 * on-sale-only switch. Arriving from the menu or the first page stores the ids, starts the load
 * and empties the shared cart in App.ListaRigheCarrello; returning with an added article id turns
 * it into a cart line and updates the badge count. FiltraEOrdina only reads
 * ListaDaVisualizzareCompleta, so it shows results only after a download has filled it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System.Linq;
using Evdevio.Models;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net;
using Prism.Services;
using Acr.UserDialogs;
using Xamarin.Forms;
using System.Diagnostics.Tracing;
using Microsoft.AppCenter.Analytics;
using Evdevio.Views;
using Evdevio.Resources;
using Xamarin.Essentials;
using Polly;

namespace Evdevio.ViewModels
{
    /// <summary>
    /// Implements INavigatedAware so Prism calls OnNavigatedTo with the parameters of each
    /// navigation into the page, and ILoaderInterface by forwarding Show and Hide to the platform
    /// loader.
    /// </summary>
    public class ListinoArticoliViewModel : BindableBase, INavigatedAware, Helpers.ILoaderInterface
    {
        /// <summary>
        /// Backing field for FiltroCommand, created on first read and reused afterwards so the view
        /// keeps one command instance.
        /// </summary>
        private DelegateCommand<string> _testofiltro;
        private INavigationService _navigationService;
        private IPageDialogService _dialogService;

        #region Command

        /// <summary>
        /// Unlike FiltroCommand and SelectItemCommand, this and the other parameterless commands
        /// return a new DelegateCommand on every read; each wraps the same method, so behaviour
        /// does not depend on which instance the view holds.
        /// </summary>
        public DelegateCommand CarrelloCommand
        {
            get { return new DelegateCommand(GoCarrello); }
        }

        public DelegateCommand FilterCommand
        {
            get { return new DelegateCommand(DoFilter); }
        }

        public DelegateCommand OnSaleCommand
        {
            get { return new DelegateCommand(DoOnSale); }
        }

        public DelegateCommand<string> FiltroCommand
        {
            get
            {
                return _testofiltro ?? (_testofiltro = new DelegateCommand<string>(FiltraEOrdina));
            }
        }
        public DelegateCommand BackCommand
        {
            get { return new DelegateCommand(GoBack); }
        }

        public DelegateCommand RefreshCommand
        {
            get { return new DelegateCommand(GoRefresh); }
        }

        private DelegateCommand<Articolo> _selItemCommand;
        public DelegateCommand<Articolo> SelectItemCommand => _selItemCommand ??
                   (_selItemCommand = new DelegateCommand<Articolo>(SceltaEffettuata));

        #endregion

        private bool _isVisibleSearchBarForiOS;
        /// <summary>
        /// Set once in the constructor from the running platform; true only on iOS.
        /// </summary>
        public bool IsVisibleSearchBarForiOS
        {
            get
            {
                return _isVisibleSearchBarForiOS;
            }
            set
            {
                base.SetProperty(ref _isVisibleSearchBarForiOS, value);
            }
        }

        private string _ordinamentoSelected;
        private string _nomebarbiere;
        private int _id_barbiere;
        private int _id_cliente;

        private bool _activeECommerceDaMainPage;

        private bool _isVisibleCarrello;
        /// <summary>
        /// Shown when the page is entered from the menu and hidden when entered from the first
        /// page; see OnNavigatedTo.
        /// </summary>
        public bool IsVisibleCarrello
        {
            get
            {
                return _isVisibleCarrello;
            }
            set
            {
                base.SetProperty(ref _isVisibleCarrello, value);
            }
        }

        private bool _noSelezione;
        /// <summary>
        /// When true, SceltaEffettuata shows a registration alert instead of opening the article
        /// detail; OnNavigatedTo sets it true only for the first-page entry.
        /// </summary>
        public bool NoSelezione
        {
            get
            {
                return _noSelezione;
            }
            set
            {

                base.SetProperty(ref _noSelezione, value);
            }
        }

        private bool _isRefreshing;
        /// <summary>
        /// Raised and cleared around each HTTP attempt in LeggiArticoli2, so with retries it
        /// toggles once per attempt.
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { base.SetProperty(ref _isRefreshing, value); }
        }

        private bool _iswaiting;

        private bool _isVisibleOrdinamento;
        /// <summary>
        /// Controls the cart-count badge: shown only when a returning navigation leaves at least
        /// one cart line, hidden on a fresh entry or when ResetImgCarrello is passed.
        /// </summary>
        public bool IsVisibleNRighe
        {
            get { return _isVisibleNRighe; }
            set { base.SetProperty(ref _isVisibleNRighe, value); }
        }

        private int _nRigheCarrello;
        /// <summary>
        /// Counts cart lines, not quantities: adding the same article twice gives 2 even if each
        /// quantity is 5.
        /// </summary>
        public int NRigheCarrello
        {
            get { return _nRigheCarrello; }
            set { base.SetProperty(ref _nRigheCarrello, value); }
        }

        /// <summary>
        /// True when the final list, after the on-sale step, has no items; set at the end of every
        /// FiltraEOrdina run.
        /// </summary>
        public bool IsEmptyList
        {
            get { return _isEmptyList; }
            set { base.SetProperty(ref _isEmptyList, value); }
        }

        /// <summary>
        /// True means all products are listed; false makes FiltraEOrdina keep only items with
        /// InOfferta set. Starts true and is flipped by DoOnSale.
        /// </summary>
        public bool OnSaleIsVisible
        {
            get { return _onSaleIsVisible; }
            set { base.SetProperty(ref _onSaleIsVisible, value); }
        }

        /// <summary>
        /// Matched as a substring of Descrizione ignoring case; null or empty text skips the text
        /// filter.
        /// </summary>
        public string TestoRicerca
        {
            get { return _testoricerca; }
            set { base.SetProperty(ref _testoricerca, value); }
        }

        public bool IsVisibleOrdinamento
        {
            get { return _isVisibleOrdinamento; }
            set { base.SetProperty(ref _isVisibleOrdinamento, value); }
        }

        public string OrdinamentoSelected
        {
            get { return _ordinamentoSelected; }
            set { base.SetProperty(ref _ordinamentoSelected, value); }
        }

        public string NomeBarbiere
        {
            get { return _nomebarbiere; }
            set { base.SetProperty(ref _nomebarbiere, value); }
        }

        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { base.SetProperty(ref _iswaiting, value); }
        }

        private ObservableCollection<Articolo> _listadavisualizzare;
        /// <summary>
        /// Filtered and sorted list bound to the view; FiltraEOrdina replaces the whole collection
        /// each time, so the view is notified through SetProperty rather than through collection
        /// change events.
        /// </summary>
        public ObservableCollection<Articolo> ListaDaVisualizzare
        {
            get { return _listadavisualizzare; }
            set
            {
                base.SetProperty(ref _listadavisualizzare, value);
            }
        }

        /// <summary>
        /// Full result of the last download. Every filter starts from it, and returning navigations
        /// read article details from it when adding a cart line. CreateList replaces it with a new
        /// instance rather than clearing it.
        /// </summary>
        private ObservableCollection<Articolo> ListaDaVisualizzareCompleta = new ObservableCollection<Articolo>();

        /// <summary>
        /// Sort field, Descrizione or Prezzo; an empty value keeps download order, and any other
        /// value matches no switch case, so ListaDaVisualizzare keeps its previous content until
        /// the on-sale step.
        /// </summary>
        string _sort;
        /// <summary>
        /// Page name used by GoBack, set to FirstPage or MainPage by the entry navigation.
        /// </summary>
        string _tornaA;

        bool _isVisibleSearchbar;
        bool OnNavigatedToActive;
        bool _onSaleIsVisible;
        string _testoricerca;
        bool _sortOrderAscending;
        bool _isEmptyList;
        bool _isVisibleSearchbarAndriod;
        private bool _isVisibleEcommerce;
        private bool _isVisibleNRighe;

        /// <summary>
        /// Defaults are sort by Descrizione ascending with all products shown; within this class
        /// only the constructor assigns _sort and _sortOrderAscending.
        /// </summary>
        public ListinoArticoliViewModel(INavigationService navigationService, IPageDialogService dialogService)
        {
            _navigationService = navigationService;

            // Compares the string form of DeviceInfo.Platform, so every platform other than iOS
            // gets false.
            if (DeviceInfo.Platform.ToString() == "iOS")
            {
                IsVisibleSearchBarForiOS = true;
            }
            else
            {
                IsVisibleSearchBarForiOS = false;
            }


            _dialogService = dialogService;

            OrdinamentoSelected = "0";
            _sortOrderAscending = true;
            _sort = "Descrizione";
            OnSaleIsVisible = true;
        }

        public void GoCarrello()
        {
            Analytics.TrackEvent("ListinoArticoli | GoCarrello ");

            try
            {
                // An empty shared cart only produces an alert; navigation to the cart needs at
                // least one line.
                if (App.ListaRigheCarrello.Count == 0)
                {
                    _dialogService.DisplayAlertAsync(AppResources.ECommerce, AppResources.CarrelloVuoto, AppResources.AlertOK);
                }
                else
                {
                    var gestoreparameter = new NavigationParameters();
                    gestoreparameter.Add("id_barbiere", _id_barbiere);
                    gestoreparameter.Add("id_cliente", _id_cliente);
                    gestoreparameter.Add("nomebarbiere", NomeBarbiere);

                    // Same reset of the shared last-added id and quantity as in SceltaEffettuata,
                    // so both ways out of this page leave them at zero.
                    App.ID_ArticoloAggiunto = 0;
                    App.QuantitaAggiunta = 0;

                    // Shows the platform loader through Show before the navigation starts.
                    Show("un attimo...");
                    _navigationService.NavigateAsync("Carrello", gestoreparameter);
                }
            }
            catch
            {
                _dialogService.DisplayAlertAsync("Catch Block", "Something went wrong.", "OK");
            }
        }

        /// <summary>
        /// Reapplies the current search text, sort and on-sale state to the full list without
        /// downloading again.
        /// </summary>
        public void DoFilter()
        {
            Analytics.TrackEvent("ListinoArticoli | DoFilter ");
            FiltraEOrdina("");
        }

        /// <summary>
        /// The toast names the state after the toggle: false means only offers are shown, so it
        /// says ProdottiInOfferta, while true says TuttiIProdotti. The list is then rebuilt from
        /// the full collection.
        /// </summary>
        public void DoOnSale()
        {
            Analytics.TrackEvent("ListinoArticoli | OnSale ");
            OnSaleIsVisible = !OnSaleIsVisible;
            if (!OnSaleIsVisible)
                Toast(AppResources.ProdottiInOfferta);
            else
                Toast(AppResources.TuttiIProdotti);
            FiltraEOrdina("");
        }

        /// <summary>
        /// One-second toast with black text on the ColoreVM application resource; the cast requires
        /// that resource to be a Color.
        /// </summary>
        static void Toast(string Testo)
        {
            var options = new ToastConfig(Testo);
            options.SetDuration(1000);
            options.MessageTextColor = Color.Black;
            options.SetBackgroundColor((Color)Application.Current.Resources["ColoreVM"]);
            UserDialogs.Instance.Toast(options);

        }

        /// <summary>
        /// Downloads again through CreateList, which rebuilds the view list only when at least one
        /// article comes back.
        /// </summary>
        public async void GoRefresh()
        {
            Analytics.TrackEvent("ListinoArticoli | Refresh");
            CreateList();

        }

        /// <summary>
        /// The leading slash makes Prism navigate by absolute URI, replacing the navigation stack
        /// with the page stored in _tornaA.
        /// </summary>
        void GoBack()
        {
            _navigationService.NavigateAsync("/" + _tornaA);
        }

        /// <summary>
        /// Passes the chosen article together with both the filtered and the full lists to
        /// DettaglioArticolo.
        /// </summary>
        private void SceltaEffettuata(Articolo paramData)
        {
            Analytics.TrackEvent("ListinoArticoli | SceltaEffettuata");

            if (!NoSelezione)
            {
                var gestoreparameter = new NavigationParameters();
                gestoreparameter.Add("Scheda", paramData);
                gestoreparameter.Add("ListaDaVisualizzare", ListaDaVisualizzare);
                gestoreparameter.Add("ListaDaVisualizzareCompleta", ListaDaVisualizzareCompleta);

                App.ID_ArticoloAggiunto = 0;
                App.QuantitaAggiunta = 0;
                _navigationService.NavigateAsync("DettaglioArticolo", gestoreparameter);
            }
            else
                Application.Current.MainPage.DisplayAlert(AppResources.Registra, AppResources.OrdineMsg, AppResources.AlertOK);
        }

        #region CRUD

        /// <summary>
        /// LeggiArticoli returns null when every retry fails or a non-network error occurs, and
        /// that null becomes an empty collection here. With zero articles FiltraEOrdina is skipped,
        /// so ListaDaVisualizzare and IsEmptyList keep their values from before the reload.
        /// </summary>
        public async Task CreateList()
        {
            Analytics.TrackEvent("ListinoArticoli | CreateList");

            ListaDaVisualizzareCompleta = await LeggiArticoli() ?? new ObservableCollection<Articolo>();


            if (ListaDaVisualizzareCompleta.Count > 0)
            {
                FiltraEOrdina("");
            }
        }

        /// <summary>
        /// Builds ListaDaVisualizzare in up to three steps: an optional text filter on Descrizione,
        /// an ordering chosen by _sort and _sortOrderAscending, and an on-sale filter applied last
        /// to the sorted result. Example: full list Shampoo 8, Gel 5, Cera 6, text "e", Prezzo
        /// ascending, offers only, with Gel on sale: the text filter leaves Gel and Cera, sorting
        /// gives Gel then Cera, and the offer step leaves Gel.
        /// </summary>
        private void FiltraEOrdina(string paramData)
        {
            Analytics.TrackEvent("GestioneClienti | FiltraEOrdina ");

            IsWaiting = true;

            // A non-empty search text keeps only items whose Descrizione contains it, regardless
            // of case.
            if (!string.IsNullOrEmpty(TestoRicerca))
            {
                // With no sort field, matches keep the order of the downloaded list.
                if (_sort == "")
                {
                    ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta.Where(item => item.Descrizione.IndexOf(TestoRicerca, StringComparison.OrdinalIgnoreCase) >= 0));
                    foreach (var item in ListaDaVisualizzare)
                    {
                        // Only an exactly empty Immagine hides the activity indicator; a null
                        // value leaves it visible. Every branch below repeats this rule.
                        if (item.Immagine == "")
                            item.IsVisibleActivityIndicator = false;
                        else
                            item.IsVisibleActivityIndicator = true;
                    }
                }
                else
                {
                    if (_sortOrderAscending)
                    {
                        switch (_sort)
                        {
                            case "Descrizione":
                                // Ordinal case-insensitive match, then ordering by Descrizione
                                // with the default string comparer.
                                ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta.Where(item => item.Descrizione.IndexOf(TestoRicerca, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(item => item.Descrizione));
                                foreach (var item in ListaDaVisualizzare)
                                {
                                    if (item.Immagine == "")
                                        item.IsVisibleActivityIndicator = false;
                                    else
                                        item.IsVisibleActivityIndicator = true;
                                }
                                break;
                            case "Prezzo":
                                // Orders by PrezzoVendita, the regular price, including for items
                                // that are on sale.
                                ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta.Where(item => item.Descrizione.ToLower().Contains(TestoRicerca.ToLower())).OrderBy(item => item.PrezzoVendita));
                                foreach (var item in ListaDaVisualizzare)
                                {
                                    if (item.Immagine == "")
                                        item.IsVisibleActivityIndicator = false;
                                    else
                                        item.IsVisibleActivityIndicator = true;
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Descending direction uses the same filters with OrderByDescending on the
                        // same keys.
                        switch (_sort)
                        {
                            case "Descrizione":
                                ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta.Where(item => item.Descrizione.ToLower().Contains(TestoRicerca.ToLower())).OrderByDescending(item => item.Descrizione));
                                foreach (var item in ListaDaVisualizzare)
                                {
                                    if (item.Immagine == "")
                                        item.IsVisibleActivityIndicator = false;
                                    else
                                        item.IsVisibleActivityIndicator = true;
                                }
                                break;
                            case "Prezzo":
                                ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta.Where(item => item.Descrizione.ToLower().Contains(TestoRicerca.ToLower())).OrderByDescending(item => item.PrezzoVendita));
                                foreach (var item in ListaDaVisualizzare)
                                {
                                    if (item.Immagine == "")
                                        item.IsVisibleActivityIndicator = false;
                                    else
                                        item.IsVisibleActivityIndicator = true;
                                }
                                break;
                        }
                    }
                }
            }
            else
            {
                // Without search text the whole list is used; with no sort field it is copied into
                // a new collection in download order.
                if (_sort == "")
                {
                    ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta);
                    foreach (var item in ListaDaVisualizzare)
                    {
                        if (item.Immagine == "")
                            item.IsVisibleActivityIndicator = false;
                        else
                            item.IsVisibleActivityIndicator = true;
                    }
                }
                else
                {
                    if (_sortOrderAscending)
                    {
                        switch (_sort)
                        {
                            case "Descrizione":
                                ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta.OrderBy(item => item.Descrizione));
                                foreach (var item in ListaDaVisualizzare)
                                {
                                    if (item.Immagine == "")
                                        item.IsVisibleActivityIndicator = false;
                                    else
                                        item.IsVisibleActivityIndicator = true;
                                }
                                break;
                            case "Prezzo":
                                ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta.OrderBy(item => item.PrezzoVendita));
                                foreach (var item in ListaDaVisualizzare)
                                {
                                    if (item.Immagine == "")
                                        item.IsVisibleActivityIndicator = false;
                                    else
                                        item.IsVisibleActivityIndicator = true;
                                }
                                break;
                        }
                    }
                    else
                    {
                        switch (_sort)
                        {
                            case "Descrizione":
                                ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta.OrderByDescending(item => item.Descrizione));
                                foreach (var item in ListaDaVisualizzare)
                                {
                                    if (item.Immagine == "")
                                        item.IsVisibleActivityIndicator = false;
                                    else
                                        item.IsVisibleActivityIndicator = true;
                                }
                                break;
                            case "Prezzo":
                                ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzareCompleta.OrderByDescending(item => item.PrezzoVendita));
                                foreach (var item in ListaDaVisualizzare)
                                {
                                    if (item.Immagine == "")
                                        item.IsVisibleActivityIndicator = false;
                                    else
                                        item.IsVisibleActivityIndicator = true;
                                }
                                break;
                        }
                    }
                }
            }

            // Runs on the already sorted list, so the chosen order is kept; it creates another
            // collection and sets the indicator again.
            if (!OnSaleIsVisible)
            {
                ListaDaVisualizzare = new ObservableCollection<Articolo>(ListaDaVisualizzare.Where(item => item.InOfferta == true));
                foreach (var item in ListaDaVisualizzare)
                {
                    if (item.Immagine == "")
                        item.IsVisibleActivityIndicator = false;
                    else
                        item.IsVisibleActivityIndicator = true;
                }
            }

            // Sets the empty state from the final count, after the on-sale step.
            if (ListaDaVisualizzare.Count > 0)
                IsEmptyList = false;
            else
                IsEmptyList = true;

            IsWaiting = false;
        }

        /// <summary>
        /// Wraps LeggiArticoli2 in a Polly retry policy for WebException, HttpRequestException and
        /// TimeoutException. Up to five retries follow the first attempt, waiting 2^n seconds
        /// before retry n: 2, 4, 8, 16 and 32 seconds, about 62 seconds of waiting in total.
        /// </summary>
        public async Task<ObservableCollection<Articolo>> LeggiArticoli()
        {
            Analytics.TrackEvent("ListinoArticoli | LeggiPrestazioni");

            ObservableCollection<Articolo> _risultato = new ObservableCollection<Articolo>();

            // Retry Logic
            var retryPolicy = Policy.Handle<WebException>()
                                    .Or<HttpRequestException>()
                                    .Or<TimeoutException>()
                                    .WaitAndRetryAsync(
                                        retryCount: 5,
                                        sleepDurationProvider: retryAttempt =>
                                        {
                                            // retryAttempt starts at 1, so the first wait is 2
                                            // seconds.
                                            return TimeSpan.FromSeconds(Math.Pow(2, retryAttempt));
                                        }
                            );

            // ExecuteAndCaptureAsync reports the outcome instead of throwing, so after a final
            // failure Result is the default, null, which CreateList turns into an empty list.
            _risultato = (await retryPolicy.ExecuteAndCaptureAsync(async () =>
            {
                return await LeggiArticoli2();

            })).Result;

            return _risultato;
        }

        /// <summary>
        /// Posts the barber id with the ecommerce flag as JSON and deserializes the reply into
        /// articles. Network-type exceptions are rethrown so the policy in LeggiArticoli retries;
        /// any other exception in the request ends with null and no retry.
        /// </summary>
        private async Task<ObservableCollection<Articolo>> LeggiArticoli2()
        {
            // The busy flags are raised for each attempt and lowered below whether or not the
            // request failed.
            IsRefreshing = true;
            IsWaiting = true;

            // Holding the exception in a local lets the flags be reset before the error is
            // handled.
            Exception error = null;
            string risultato = "";

            try
            {
                using (var client = new HttpClient() { })
                {
                    string myUri = "https://articoli-api.example/api/ListaArticoli";

                    client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTIONS_KEY>");
                    // Values are sent as strings: id 12 becomes
                    // {"id_barbiere":"12","ecommerce":"1"}.
                    var parametri = new Dictionary<string, string> { { "id_barbiere", _id_barbiere.ToString() }, { "ecommerce", "1" } };
                    var content = new StringContent(JsonConvert.SerializeObject(parametri), Encoding.UTF8, "application/json");

                    // string.Format with no arguments returns the text unchanged;
                    // Helpers.Settings.Indirizzo receives that text before the post.
                    var stream = await client.PostAsync(Helpers.Settings.Indirizzo(string.Format(myUri)), content);
                    // Only exceptions mark an attempt as failed; the body is read for any status
                    // code.
                    risultato = await stream.Content.ReadAsStringAsync();

                }
            }
            catch (Exception ex)
            {
                error = ex;
            }


            IsWaiting = false;
            IsRefreshing = false;

            if (error != null)
            {
                // Tracking and vibration happen on every failing attempt, including each one that
                // is retried.
                Analytics.TrackEvent("ListinoArticoli | CreateList | KO");
                Vibration.Vibrate();
                // ExceptionDispatchInfo rethrows the original exception with its stack trace, so
                // Polly matches it against the handled types and retries.
                if (error is HttpRequestException || error is WebException || error is TimeoutException)
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
                // Errors of any other type end here with null and are not retried.
                return null;
            }
            else
            {
                // A JSON error here is outside the handled types, so it is not retried;
                // ExecuteAndCaptureAsync captures it and LeggiArticoli yields null.
                return JsonConvert.DeserializeObject<ObservableCollection<Articolo>>(risultato);
            }
        }

        #endregion

        /// <summary>
        /// Nothing is saved or released when leaving the page.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Forwards to the platform ILoaderInterface resolved from DependencyService, always with
        /// the same fixed text.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            Xamarin.Forms.DependencyService.Get<Helpers.ILoaderInterface>().Show("un attimo...");
        }

        /// <summary>
        /// Hides the same platform loader.
        /// </summary>
        public void Hide()
        {
            Xamarin.Forms.DependencyService.Get<Helpers.ILoaderInterface>().Hide();
        }

        /// <summary>
        /// Handles arrivals in this order. The badge keys ResetImgCarrello and
        /// ListaDaVisualizzareCount apply to any navigation. An entry from the menu or the first
        /// page sets the mode and starts a new load. Otherwise, a returning navigation carrying
        /// ID_ArticoloAggiunto adds one cart line.
        /// </summary>
        void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("ResetImgCarrello"))
            {
                IsVisibleNRighe = false;
            }

            if (parameters.ContainsKey("ListaDaVisualizzareCount"))
            {
                NRigheCarrello = parameters.GetValue<int>("ListaDaVisualizzareCount");
            }

            // When both keys are present, DaFirstPage wins.
            if (parameters.ContainsKey("DaMenu") || parameters.ContainsKey("DaFirstPage"))
            {
                if (parameters.ContainsKey("DaFirstPage"))
                {
                    NoSelezione = true;
                    _tornaA = "FirstPage";
                    IsVisibleCarrello = false;
                }
                else
                {
                    NoSelezione = false;
                    _tornaA = "MainPage";
                    IsVisibleCarrello = true;
                }

                /* Parametri per ListinoArticoli
                ** id_cliente
                ** id_barbiere
                */

                if (parameters.ContainsKey("id_barbiere"))
                    _id_barbiere = (int)parameters["id_barbiere"];
                // These casts need the values to be boxed ints; a missing key leaves the earlier
                // id or name in place.
                if (parameters.ContainsKey("id_cliente"))
                    _id_cliente = (int)parameters["id_cliente"];
                if (parameters.ContainsKey("nomebarbiere"))
                    NomeBarbiere = parameters["nomebarbiere"].ToString();

                // CreateList is started without awaiting, so the lines below run without waiting
                // for the download.
                CreateList();

                // A fresh entry empties the shared cart in App, dropping lines from a previous
                // visit.
                App.ListaRigheCarrello.Clear();
                IsVisibleNRighe = false;
            }
            else if (parameters.ContainsKey("ID_ArticoloAggiunto"))
            {
                // Builds a cart line from the article id and quantity carried by the navigation;
                // both must be positive to be added.
                RigaCarrello _temp = new RigaCarrello();
                if (parameters.ContainsKey("ID_ArticoloAggiunto"))
                    _temp.ID_Articolo = (int)parameters["ID_ArticoloAggiunto"];

                if (parameters.ContainsKey("QuantitaAggiunta"))
                    _temp.Quantita = (int)parameters["QuantitaAggiunta"];

                // A zero or negative id or quantity adds nothing, but the badge is still refreshed
                // below.
                if ((_temp.ID_Articolo > 0) && (_temp.Quantita > 0))
                {
                    // Details come from the full list, not the filtered one, so an article hidden
                    // by the current search can still be added; an id that is not found adds
                    // nothing.
                    var x = ListaDaVisualizzareCompleta.FirstOrDefault(j => j.ID == _temp.ID_Articolo);
                    if (x != null)
                    {
                        _temp.Descrizione = x.Descrizione;
                        _temp.Immagine = x.Immagine;
                        // Uses the offer price when InOfferta is set: quantity 3 at an offer price
                        // of 4.50 gives Importo 13.50.
                        if (x.InOfferta)
                            _temp.Prezzo = x.PrezzoVenditaInOfferta;
                        else
                            _temp.Prezzo = x.PrezzoVendita;

                        _temp.Importo = _temp.Prezzo * _temp.Quantita;

                        // Each addition appends a new line, so adding the same article again gives
                        // two lines rather than a larger quantity.
                        App.ListaRigheCarrello.Add(_temp);
                    }
                }

                // The badge shows the number of lines in the shared cart and is hidden when the
                // cart is empty.
                if (App.ListaRigheCarrello.Count > 0)
                {
                    IsVisibleNRighe = true;
                    NRigheCarrello = App.ListaRigheCarrello.Count;
                }
                else
                {
                    IsVisibleNRighe = false;
                }

            }

        }
    }

}
