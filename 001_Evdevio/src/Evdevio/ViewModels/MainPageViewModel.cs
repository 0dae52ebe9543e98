using Acr.UserDialogs;
using Azure.Storage.Blobs;
using Evdevio.DependencyService;
using Evdevio.Helpers;
using Evdevio.Models;
using Evdevio.Resources;
using FFImageLoading;
using FFImageLoading.Cache;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Evdevio.ViewModels
{
    public class MainPageViewModel : ViewModelBase, IInitialize, ILoaderInterface
    {
        #region variables
        private INavigationService _navigationService;
        private IUserDialogs _userDialogs;

        private DelegateCommand<MenuDrawer> _selVoceMenuCommand;
        private ObservableCollection<MenuDrawer> _vociMenuDrawer;
        private bool _isEnabled1;
        private bool _isEnable2;
        private bool _isEnabled3;
        private bool _isEnabled4;
        private bool _bachecaNotificaActive;
        private bool _profiloNotificaActive;
        private bool _messaggioClientiFermo;
        private bool _isSlide;
        private bool _opacityMainPageForDrawerIsActive;
        private bool _isVisibleTutorialSocials;
        private bool _isVisibleGalleriaFoto;
        private bool _isVisibleMessaggioMarquee;
        private bool _iswaiting;
        private bool _isVisibleMiePrenotazioni;
        private bool _isVisiblePrenota;
        private bool _isVisibleNextBooking;
        private bool _isVisibleFotoProfilo;
        private bool _isVisibleDateNextBooking;
        private bool _isVisibleRating;
        private bool _isVisibleFacebook;
        private bool _isVisibleInstagram;
        private DateTimeOffset _prossimaPrenotazioneDataOra;
        private String _iconaPrenotazioneSingola;
        private string _sfondo;
        private string _nomeCliente;
        private string _prossimaPrenotazionePrestazione;
        private string _saluto;
        private string _margineAbout;
        private string _margineTitolo;
        private string _margineBack;
        private string _barbiere;
        private string _prossimaPrenotazioneOggiDomani;
        private string _bachecaOnLine;
        private int _defaultWidth;
        private int _defaultHeight;
        private int _tutorialLarghezza;
        private int _microFontSize;
        private int _ratingRow;
        private int _altezzaDrawer;
        private ImageSource _imageSourceFotoProfilo;
        private ImageSource _prossimaPrenotazioneImmagine;
        private ObservableCollection<PosizioneBarraCliente> _listaPosizioni;
        private string _icona1;
        private string _icona2;
        private string _icona3;
        private string _icona4;
        private string _testo1;
        private string _testo2;
        private string _testo3;
        private string _testo4;
        private string _msgMarquee;
        private string _iconaNotifica1;
        private string _iconaNotifica2;
        private string _iconaNotifica3;
        private string _iconaNotifica4;
        private string _iconaNotificaBacheca1;
        private string _iconaNotificaBacheca2;
        private string _iconaNotificaBacheca3;
        private string _iconaNotificaBacheca4;
        // Dichiarazione funzione rating
        private static IRatingService RS
        {
            get { return Xamarin.Forms.DependencyService.Get<IRatingService>(); }
        }

        //Apertura slide menu
        public DelegateCommand SlideOpenCommand
        {
            get { return new DelegateCommand(SlideOpen); }
        }
        //Chiusura slide menu
        public DelegateCommand SlideCloseCommand
        {
            get { return new DelegateCommand(CloseMenu); }
        }
        public DelegateCommand ChiudiPopupSocialsCommand
        {
            get { return new DelegateCommand(ClosePopupSocials); }
        }

        public DelegateCommand ShowDialogCommand { get; set; }

        /// <summary>
        /// Invoca il comando per aprire una scheda specifica.
        /// </summary>
        /// <value>The select voce menu command.</value>
        public DelegateCommand<MenuDrawer> SelectVoceMenuCommand
        {
            get
            {
                return _selVoceMenuCommand ?? (_selVoceMenuCommand = new DelegateCommand<MenuDrawer>(SceltaVoceMenuEffettuata));
            }
        }
        public DelegateCommand GalleriaCommand
        {
            get { return new DelegateCommand(VaiInGalleria); }
        }
        public DelegateCommand RatingCommand
        {
            get { return new DelegateCommand(GoRating); }
        }
        public DelegateCommand InstagramCommand
        {
            get { return new DelegateCommand(GoInstagram); }
        }
        public DelegateCommand FacebookCommand
        {
            get { return new DelegateCommand(GoFacebook); }
        }
        public DelegateCommand BackCommand
        {
            get { return new DelegateCommand(GoBack); }
        }

        public DelegateCommand NuovaPrenotazioneCommand
        {
            get { return new DelegateCommand(NuovaPrenotazione); }
        }
        public DelegateCommand MiePrenotazioniCommand
        {
            get { return new DelegateCommand(MiePrenotazioni); }
        }
        public DelegateCommand RefreshCommand
        {
            get { return new DelegateCommand(GoRefresh); }
        }

        public DelegateCommand Command1
        {
            get { return new DelegateCommand(GoComando1); }
        }
        public DelegateCommand Command2
        {
            get { return new DelegateCommand(GoComando2); }
        }
        public DelegateCommand Command3
        {
            get { return new DelegateCommand(GoComando3); }
        }
        public DelegateCommand Command4
        {
            get { return new DelegateCommand(GoComando4); }
        }


        public bool IsEnabled1
        {
            get => _isEnabled1;
            set => SetProperty(ref _isEnabled1, value);
        }
        public bool IsEnabled2
        {
            get => _isEnable2;
            set => SetProperty(ref _isEnable2, value);
        }
        public bool IsEnabled3
        {
            get => _isEnabled3;
            set => SetProperty(ref _isEnabled3, value);
        }
        public bool IsEnabled4
        {
            get => _isEnabled4;
            set => SetProperty(ref _isEnabled4, value);
        }
        public bool BachecaNotificaActive
        {
            get => _bachecaNotificaActive;
            set => SetProperty(ref _bachecaNotificaActive, value);
        }
        public string IconaNotificaBacheca1
        {
            get => _iconaNotificaBacheca1;
            set => SetProperty(ref _iconaNotificaBacheca1, value);
        }
        public string IconaNotificaBacheca2
        {
            get => _iconaNotificaBacheca2;
            set => SetProperty(ref _iconaNotificaBacheca2, value);
        }
        public string IconaNotificaBacheca3
        {
            get => _iconaNotificaBacheca3;
            set => SetProperty(ref _iconaNotificaBacheca3, value);
        }
        public string IconaNotificaBacheca4
        {
            get => _iconaNotificaBacheca4;
            set => SetProperty(ref _iconaNotificaBacheca4, value);
        }
        public bool ProfiloNotificaActive
        {
            get => _profiloNotificaActive;
            set => SetProperty(ref _profiloNotificaActive, value);
        }
        public string IconaNotifica1
        {
            get => _iconaNotifica1;
            set => SetProperty(ref _iconaNotifica1, value);
        }
        public string IconaNotifica2
        {
            get => _iconaNotifica2;
            set => SetProperty(ref _iconaNotifica2, value);
        }
        public string IconaNotifica3
        {
            get => _iconaNotifica3;
            set => SetProperty(ref _iconaNotifica3, value);
        }
        public string IconaNotifica4
        {
            get => _iconaNotifica4;
            set => SetProperty(ref _iconaNotifica4, value);
        }
        public bool OpacityMainPageForDrawerIsActive
        {
            get => _opacityMainPageForDrawerIsActive;
            set => SetProperty(ref _opacityMainPageForDrawerIsActive, value);
        }
        public bool IsSlide
        {
            get => _isSlide;
            set => SetProperty(ref _isSlide, value);
        }
        public int DefaultHeight
        {
            get => _defaultHeight;
            set => SetProperty(ref _defaultHeight, value);
        }
        public int DefaultWidth
        {
            get => _defaultWidth;
            set => SetProperty(ref _defaultWidth, value);
        }
        public string Testo1
        {
            get => _testo1;
            set => SetProperty(ref _testo1, value);
        }
        public string Testo2
        {
            get => _testo2;
            set => SetProperty(ref _testo2, value);
        }
        public string Testo3
        {
            get => _testo3;
            set => SetProperty(ref _testo3, value);
        }
        public string Testo4
        {
            get => _testo4;
            set => SetProperty(ref _testo4, value);
        }
        public int AltezzaDrawer
        {
            get => _altezzaDrawer;
            set => SetProperty(ref _altezzaDrawer, value);
        }
        public int TutorialLarghezza
        {
            get => _tutorialLarghezza;
            set => SetProperty(ref _tutorialLarghezza, value);
        }
        public bool IsVisibleTutorialSocials
        {
            get => _isVisibleTutorialSocials;
            set => SetProperty(ref _isVisibleTutorialSocials, value);
        }
        public string Icona1
        {
            get => _icona1;
            set => SetProperty(ref _icona1, value);
        }
        public string Icona2
        {
            get => _icona2;
            set => SetProperty(ref _icona2, value);
        }
        public string Icona3
        {
            get => _icona3;
            set => SetProperty(ref _icona3, value);
        }
        public string Icona4
        {
            get => _icona4;
            set => SetProperty(ref _icona4, value);
        }
        public string IconaPrenotazioneSingola
        {
            get => _iconaPrenotazioneSingola;
            set => SetProperty(ref _iconaPrenotazioneSingola, value);
        }
        public ObservableCollection<MenuDrawer> VociMenuDrawer
        {
            get => _vociMenuDrawer;
            set => SetProperty(ref _vociMenuDrawer, value);
        }
        public bool IsVisibleGalleriaFoto
        {
            get => _isVisibleGalleriaFoto;
            set => SetProperty(ref _isVisibleGalleriaFoto, value);
        }
        public bool MessaggioClientiFermo
        {
            get => _messaggioClientiFermo;
            set => SetProperty(ref _messaggioClientiFermo, value);
        }
        public string MsgMarquee
        {
            get => _msgMarquee;
            set => SetProperty(ref _msgMarquee, value);
        }
        public bool IsVisibleMessaggioMarquee
        {
            get => _isVisibleMessaggioMarquee;
            set => SetProperty(ref _isVisibleMessaggioMarquee, value);
        }
        public int RatingRow
        {
            get => _ratingRow;
            set => SetProperty(ref _ratingRow, value);
        }
        public int MicroFontSize
        {
            get => _microFontSize;
            set => SetProperty(ref _microFontSize, value);
        }
        public bool IsVisibleRating
        {
            get => _isVisibleRating;
            set => SetProperty(ref _isVisibleRating, value);
        }
        public bool IsVisibleFacebook
        {
            get => _isVisibleFacebook;
            set => SetProperty(ref _isVisibleFacebook, value);
        }
        public bool IsVisibleInstagram
        {
            get => _isVisibleInstagram;
            set => SetProperty(ref _isVisibleInstagram, value);
        }
        public string ProssimaPrenotazioneOggiDomani
        {
            get => _prossimaPrenotazioneOggiDomani;
            set => SetProperty(ref _prossimaPrenotazioneOggiDomani, value);
        }
        public bool IsVisibleDateNextBooking
        {
            get => _isVisibleDateNextBooking;
            set => SetProperty(ref _isVisibleDateNextBooking, value);
        }
        public ImageSource ProssimaPrenotazioneImmagine
        {
            get => _prossimaPrenotazioneImmagine;
            set => SetProperty(ref _prossimaPrenotazioneImmagine, value);
        }
        public ImageSource FotoProfilo
        {
            get => _imageSourceFotoProfilo;
            set => SetProperty(ref _imageSourceFotoProfilo, value);
        }
        public bool IsVisibleFotoProfilo
        {
            get => _isVisibleFotoProfilo;
            set => SetProperty(ref _isVisibleFotoProfilo, value);
        }
        public string Barbiere
        {
            get => _barbiere;
            set => SetProperty(ref _barbiere, value);
        }
        public string MargineAbout
        {
            get => _margineAbout;
            set => SetProperty(ref _margineAbout, value);
        }
        public string MargineTitolo
        {
            get => _margineTitolo;
            set => SetProperty(ref _margineTitolo, value);
        }
        public string MargineBack
        {
            get => _margineBack;
            set => SetProperty(ref _margineBack, value);
        }
        public string Saluto
        {
            get => _saluto;
            set => SetProperty(ref _saluto, value);
        }
        public bool IsWaiting
        {
            get => _iswaiting;
            set => SetProperty(ref _iswaiting, value);
        }
        public bool IsVisibleNextBooking
        {
            get => _isVisibleNextBooking;
            set => SetProperty(ref _isVisibleNextBooking, value);
        }
        public DateTimeOffset ProssimaPrenotazioneDataOra
        {
            get => _prossimaPrenotazioneDataOra;
            set => SetProperty(ref _prossimaPrenotazioneDataOra, value);
        }
        public string Sfondo
        {
            get => _sfondo;
            set => SetProperty(ref _sfondo, value);
        }
        public string ProssimaPrenotazionePrestazione
        {
            get => _prossimaPrenotazionePrestazione;
            set => SetProperty(ref _prossimaPrenotazionePrestazione, value);
        }
        public string NomeCliente
        {
            get => _nomeCliente;
            set => SetProperty(ref _nomeCliente, value);
        }
        public bool IsVisibleMiePrenotazioni
        {
            get => _isVisibleMiePrenotazioni;
            set => SetProperty(ref _isVisibleMiePrenotazioni, value);
        }
        public bool IsVisiblePrenota
        {
            get => _isVisiblePrenota;
            set => SetProperty(ref _isVisiblePrenota, value);
        }
        static List<PrenotazioneInChiaro> ListaPrenotazioniPrima = new List<PrenotazioneInChiaro>();
        #endregion

        public MainPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;

            DefaultHeight = App.HeightDevice;
            DefaultWidth = App.WidthDevice;
            IsSlide = false;
            IsVisibleTutorialSocials = false;
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var width = (int)mainDisplayInfo.Width;
            var density = mainDisplayInfo.Density;
            var width2 = width / density;
            TutorialLarghezza = (int)width2 - 40;
            if (DateTime.Now.Second % 2 != 0)
            {
                Saluto = " " + AppResources.Benvenuto + " ";
            }
            else
            {
                Saluto = AppResources.Ciao;
            }
            IsVisibleMiePrenotazioni = false;
            MargineBack = App.MarginTopLeft;
            MargineTitolo = App.MarginTopCenter;
            MargineAbout = App.MarginTopRight;
            IsVisibleInstagram = false;
            IsVisibleFacebook = false;
            Barbiere = Settings.NomeBarbiere;
            IconaPrenotazioneSingola = "resource://Evdevio.Resources.plus.svg";
            MicroFontSize = App.MicroFontSize;
        }
        private async Task LeggiMessaggioMarquee()
        {
            var msg = await MessaggioMarquee();
            if (string.IsNullOrEmpty(msg))
            {
                IsVisibleMessaggioMarquee = false;
            }
            else
            {
                IsVisibleMessaggioMarquee = true;
                MsgMarquee = msg.ToUpper();
            }
        }
        private async Task<string> MessaggioMarquee()
        {
            IsWaiting = true;
            var risultato = "";
            Exception error = null;
            try
            {
                using var client = new HttpClient();
                var azureFunctionUrl = "https://functions.example/api/LeggiBarbiereMessaggioClienti";
                client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTION_KEY");
                var post = new Dictionary<string, string>
                {
                    { "id", App.ID_Barbiere.ToString() }
                };
                var json = JsonConvert.SerializeObject(post);
                var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await client.PostAsync(Settings.Indirizzo(string.Format(azureFunctionUrl)), stringContent);
                risultato = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                error = ex;
            }
            IsWaiting = false;
            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | PossoPrenotare | KO");
                Vibration.Vibrate();
                return "";
            }
            return risultato;
        }
        private void SlideOpen()
        {
            if (IsSlide)
            {
                IsSlide = false;
                OpacityMainPageForDrawerIsActive = false;
            }
            else
            {
                IsSlide = true;
                OpacityMainPageForDrawerIsActive = true;
            }
        }
        private void CloseMenu()
        {
            IsSlide = false;
            OpacityMainPageForDrawerIsActive = false;
        }
        public void GoComando1()
        {
            EseguiAzione(_listaPosizioni[0].Azione);
        }
        public void GoComando2()
        {
            EseguiAzione(_listaPosizioni[1].Azione);
        }
        public void GoComando3()
        {
            EseguiAzione(_listaPosizioni[2].Azione);
        }
        public void GoComando4()
        {
            EseguiAzione(_listaPosizioni[3].Azione);
        }



        private async Task EseguiAzione(string Azione)
        {
            IsWaiting = true;
            switch (Azione)
            {
                case "Miei Ordini":
                case "My Orders":
                case "Mes commandes":
                    if (!App.DaAggiornare)
                    {
                        MieiOrdini();
                    }
                    CloseMenu();
                    break;
                case "Mie Prenotazioni":
                case "My Reservations":
                case "Mes réservations":
                    if (!App.DaAggiornare)
                    {
                        MiePrenotazioni();
                    }
                    CloseMenu();
                    break;
                case "Listino":
                case "List":
                case "Catalogue":
                    if (!App.DaAggiornare)
                    {
                        Listino();
                    }
                    CloseMenu();
                    break;
                case "Social":
                    if (!App.DaAggiornare)
                    {
                        ApriPopupSocials();
                    }
                    CloseMenu();
                    break;
                case "Profilo":
                case "Profile":
                case "Profil":
                    if (!App.DaAggiornare)
                    {
                        Profilo();
                    }
                    CloseMenu();
                    break;
                case "Periodica":
                case "Periodic Booking":
                case "Périodique":
                    if (!App.DaAggiornare)
                    {
                        PrenotazionePeriodica();
                    }
                    CloseMenu();
                    break;
                case "ChatBot":
                    if (!App.DaAggiornare)
                    {
                        GoChatBot();
                    }
                    CloseMenu();
                    break;
                case "e-commerce":
                case "commerce électronique":
                    if (!App.DaAggiornare)
                    {
                        ECommerce();
                    }
                    CloseMenu();
                    break;
                case "Aggiorna":
                case "Update":
                case "mettre à jour":
                    GoRefresh();
                    CloseMenu();
                    break;
                case "Cambia lingua":
                case "Change Language":
                case "Changer de langue":
                    if (!App.DaAggiornare)
                    {
                        GoCambiaLingua();
                    }
                    CloseMenu();
                    break;
                case "Bacheca":
                case "Notice Board":
                case "Tableau d'affichage":
                    if (!App.DaAggiornare)
                    {
                        GoBacheca();
                    }
                    CloseMenu();
                    break;
            }
            IsWaiting = false;
        }
        /// <summary>
        /// Metodo di selezione di una voce del menu.
        /// Viene passato un oggetto, il quale è la voce del menu stesso.
        /// </summary>
        /// <param name="paramData">Parameter data.</param>
        private async void SceltaVoceMenuEffettuata(MenuDrawer paramData)
        {
            IsWaiting = true;
            await EseguiAzione(paramData.Descrizione);
            IsWaiting = false;
        }
        private void ApriPopupSocials()
        {
            IsVisibleTutorialSocials = true;
        }
        private void ClosePopupSocials()
        {
            IsVisibleTutorialSocials = false;
        }
        public async void ECommerce()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | ECommerce");
            var risultato = await LeggiInformazioniMancanti.LeggiEcommerceBarbiere(App.ID_Barbiere);
            if (risultato == true)
            {
                var parameters = new NavigationParameters
                {
                    { "id_barbiere", App.ID_Barbiere },
                    { "nomebarbiere", Settings.NomeBarbiere },
                    { "id_cliente", App.ID_Cliente },
                    { "DaMenu", true },
                };
                await Task.Delay(200);
                IsWaiting = true;
                await _navigationService.NavigateAsync("ListinoArticoli", parameters);
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.ECommerce, AppResources.ECommerceMsg, AppResources.AlertOK);
            }
        }
        public async void GoBacheca()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | Bacheca");
            var Scelto = new PosizioneBarraCliente();
            Scelto = _listaPosizioni.FirstOrDefault(s => s.Azione == "Bacheca");
            if (Scelto != null)
            {
                BachecaNotificaActive = false;
                await ScriviAzioniNellePosizioni();
            }
            _navigationService.NavigateAsync("Bacheca");
        }
        public void GoCambiaLingua()
        {
            _navigationService.NavigateAsync("ChangeLanguage");
        }
        public async void GoChatBot()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | ChatBot");
            CreaListaPrenotazioniPrima().Await(HandleError);
            await Task.Delay(200);
            IsWaiting = true;
            await _navigationService.NavigateAsync("ChatBot");
        }
        public void GoRating()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | Rating");
            var key = "LeggiProssimoR|" + App.ID_Cliente.ToString();
            Barrel.Current.Empty(key);
            _navigationService.NavigateAsync("RatingPrenotazione");
        }
        public void GoRefresh()
        {
            Barrel.Current.EmptyAll();
            ImageService.Instance.InvalidateCacheAsync(CacheType.All);
            ScriviLeggiDatiLocali.ScriviBacheca("");
            BachecaNotificaActive = false;
            LeggiDatiIniziali();
        }
        public async void GoInstagram()
        {
            if (Settings.Instagram != "")
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    var supported = await Launcher.CanOpenAsync("instagram://");
                    if (supported)
                    {
                        await Launcher.OpenAsync("instagram://user?username=" + Settings.Instagram.Trim());
                    }
                    else
                    {
                        await Launcher.OpenAsync(new Uri("https://www.instagram.com/" + Settings.Instagram.Trim()));
                    }

                }
                else if (Device.RuntimePlatform == "Android")
                {
                    Launcher.OpenAsync(new Uri("instagram://user?username=" + Settings.Instagram.Trim()));
                }
            }
        }
        public async void GoFacebook()
        {
            if (Settings.Facebook != "")
            {
                var uri = "fb://page/" + Settings.Facebook;
                var supported = await Launcher.CanOpenAsync("fb://");
                if (supported)
                {
                    await Launcher.OpenAsync(new Uri(uri));
                }
                else
                {
                    Launcher.OpenAsync(new Uri("https://www.facebook.com/" + Settings.Facebook));
                }
            }
        }
        public void GoBack()
        {
            NavigationParameters PassaParametri = new NavigationParameters
            {
                { "refresh", true }
            };
            _navigationService.NavigateAsync("/FirstPage", PassaParametri);
        }
        public void VaiInGalleria()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | MiePrenotazioni");
            _navigationService.NavigateAsync("Galleria");
        }
        public async void MiePrenotazioni()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | MiePrenotazioni");
            var parameters = new NavigationParameters
                {
                    { "IsVisiblePrenota", IsVisiblePrenota },
                };

            await Task.Delay(200);
            IsWaiting = true;
            await _navigationService.NavigateAsync("GestionePrenotazioni", parameters);
        }
        public async void MieiOrdini()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | MieOrdini");
            await Task.Delay(200);
            IsWaiting = true;
            await _navigationService.NavigateAsync("GestioneDocumenti");
        }
        public async void NuovaPrenotazione()
        {
            if (!App.DaAggiornare)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | NuovaPrenotazione");
                //per il problema del rinnovo settato e impostato app paypal non è stata rinnovata (ora ho ereditato dalla vecchia app)
                if (Device.RuntimePlatform == "Android")
                {
                    if (Settings.PayPalID.Length == 80)
                    {
                        if (Settings.PayPalID == Settings.PayPalIDInPartenza &&
                            Settings.NomeBarbiere == Settings.NomeBarbiereInPartenza)
                        {
                        }
                        else
                        {
                            if (Settings.PayPalIDInPartenza == "")
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.PagamentoPayPal, AppResources.PagamentoPayPalMsg, AppResources.AlertOK);
                            }
                        }
                    }
                }
                var PossoPrenotare = await LeggiInformazioniMancanti.PossoPrenotare();
                if (PossoPrenotare == true)
                {
                    if (NomeCliente == null)
                    {
                        var Cliente = await LeggiInformazioniMancanti.LeggiDatiCliente();
                        if (Cliente != null)
                        {
                            NomeCliente = " " + Cliente.Descrizione + " ";
                        }
                    }
                    var parameters = new NavigationParameters
                {
                    { "ID_ClienteCheStaPrenotando", App.ID_Cliente },
                    { "Nome_ClienteCheStaPrenotando", NomeCliente },
                    { "Periodica", false },
                };
                    IsWaiting = true;
                    await Task.Delay(200);
                    await _navigationService.NavigateAsync("Prenota", parameters);
                }
                else
                {
                    IsVisiblePrenota = false;
                    await Application.Current.MainPage.DisplayAlert(AppResources.NuovaPrenotazione, AppResources.NuovaPrenotazioneMsg, AppResources.AlertOK);
                }
            }
        }
        public async void Listino()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | Listino");
            var parameters = new NavigationParameters
            {
                { "id_barbiere", App.ID_BarbiereAppPersonalizzata },
                { "nomebarbiere", Settings.NomeBarbiere },
                { "id_cliente", App.ID_Cliente },
                { "SonoInMainPage", true },
            };

            Show("un attimo...");
            await Task.Delay(200);
            await _navigationService.NavigateAsync("ListinoPrestazioni", parameters);
        }
        public async void PrenotazionePeriodica()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | PrenotazionePeriodica");
            var risultato = await PossoPrenotarePeriodica();
            if (risultato == true)
            {
                var parameters = new NavigationParameters
                {
                    { "ID_ClienteCheStaPrenotando", App.ID_Cliente },
                    { "Nome_ClienteCheStaPrenotando", NomeCliente },
                    { "Periodica", true },
                };
                IsWaiting = true;
                await _navigationService.NavigateAsync("Prenota", parameters);
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.NuovaPrenotazionePeriodica, AppResources.NuovaPrenotazionePeriodicaMsg, AppResources.AlertOK);
            }
        }
        private async Task ContaLeggiProssimePrenotazioni()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | ContaLeggiProssimePrenotazioni");
            var risultato = await ContaProssimePrenotazioni();
            if (risultato > 0)
            {
                IsVisibleMiePrenotazioni = true;
            }
            else
            {
                IsVisibleMiePrenotazioni = false;
            }
        }
        public async Task<int> ContaProssimePrenotazioni()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | LeggiProssimePrenotazioni");
            var key = "ContaProssimePrenotazioni|" + App.ID_Cliente.ToString();
            int risultato = 0;
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                if (Barrel.Current.Exists(key))
                {
                    return Barrel.Current.Get<int>(key);
                }
            }

            if ((!Barrel.Current.IsExpired(key)) && (Barrel.Current.Exists(key)))
            {
                return Barrel.Current.Get<int>(key);
            }

            var esito = await Policy.Handle<System.Net.WebException>()
                               .Or<HttpRequestException>()
                               .Or<TimeoutException>()
                               .WaitAndRetryAsync(5,
                                       retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                               ).ExecuteAndCaptureAsync(async () =>
                               {
                                   return await ContaProssimePrenotazioni2();
                               });
            risultato = esito.Result;
            IsWaiting = false;
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();
            if (esito.Outcome == OutcomeType.Successful) Barrel.Current.Add(key: key, data: risultato, expireIn: TimeSpan.FromDays(7));
            return risultato;
        }
        public async Task<int> ContaProssimePrenotazioni2()
        {
            IsWaiting = true;
            var result = 0;
            Exception error = null;
            var risultato = "";
            try
            {
                using var client = new HttpClient();
                var azureFunctionUrl = "https://functions.example/api/ContaPrenotazioniCliente";
                client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTION_KEY");
                var post = new Dictionary<string, string>
                {
                    { "id", App.ID_Cliente.ToString() }
                };
                var json = JsonConvert.SerializeObject(post);
                var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await client.PostAsync(Settings.Indirizzo(string.Format(azureFunctionUrl)), stringContent);
                risultato = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }
            IsWaiting = false;
            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | ContaLeggiProssimePrenotazioni | KO");
                Vibration.Vibrate();
                return 0;
            }
            int.TryParse(risultato, out result);
            return result;
        }
        private async Task LeggiPossoPrenotare()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | LeggiPossoPrenotare");
            IsWaiting = true;
            var risultato = await LeggiInformazioniMancanti.PossoPrenotare();
            IsWaiting = false;
            IsVisiblePrenota = risultato;
        }
        private async Task LeggiPossoPrenotarePeriodica()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | LeggiPossoPrenotarePeriodica");
            if (IsVisiblePrenota == true)
            {
                await PossoPrenotarePeriodica();
            }
        }
        public async Task<bool> PossoPrenotarePeriodica()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | PossoPrenotarePeriodica");
            var esito = await Policy.Handle<System.Net.WebException>()
                               .Or<HttpRequestException>()
                               .Or<TimeoutException>()
                               .WaitAndRetryAsync(5,
                                       retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                               ).ExecuteAndCaptureAsync(async () =>
                               {
                                   return await PossoPrenotarePeriodica2();
                               });
            IsWaiting = false;
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();
            return esito.Result;
        }
        public async Task<bool> PossoPrenotarePeriodica2()
        {
            IsWaiting = true;
            var Posso = false;
            Exception error = null;
            try
            {
                using var client = new HttpClient();
                var azureFunctionUrl = "https://functions.example/api/PossoPrenotareMultipla";
                client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTION_KEY");
                var post = new Dictionary<string, string>
                {
                    { "id_cliente", App.ID_Cliente.ToString() }
                };
                var json = JsonConvert.SerializeObject(post);
                var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await client.PostAsync(Settings.Indirizzo(string.Format(azureFunctionUrl)), stringContent);
                var risultato = await response.Content.ReadAsStringAsync();
                bool.TryParse(risultato, out Posso);
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }
            IsWaiting = false;
            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | PossoPrenotarePeriodica | KO");
                Vibration.Vibrate();
                return false;
            }
            return Posso;
        }
        private async Task LeggiProssimaPrenotazione()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | LeggiProssimaPrenotazione");
            List<PrenotazioneInChiaro> Leggi = new List<PrenotazioneInChiaro>();
            Leggi = await LeggiProssima();
            if (Leggi != null)
            {
                if (Leggi.Count > 0)
                {
                    IsVisibleNextBooking = true;
                    ProssimaPrenotazioneDataOra = Leggi[0].DataOra;
                    ProssimaPrenotazionePrestazione = Leggi[0].Prestazione;
                    ProssimaPrenotazioneImmagine = Leggi[0].Immagine;
                    // Se la data della prossima prenotazione è Oggi o Domani non metto il Giorno scritto per esteso nello stesso pannello
                    if (ProssimaPrenotazioneDataOra.Date == DateTime.Now.Date || ProssimaPrenotazioneDataOra.Date == DateTime.Now.Date.AddDays(1))
                    {
                        IsVisibleDateNextBooking = false;
                        //Devo dire se è oggi o domani
                        if (ProssimaPrenotazioneDataOra.Date == DateTime.Now.Date)
                        {
                            ProssimaPrenotazioneOggiDomani = AppResources.Oggi;
                        }
                        else if (ProssimaPrenotazioneDataOra.Date == DateTime.Now.Date.AddDays(1))
                        {
                            ProssimaPrenotazioneOggiDomani = AppResources.Domani;
                        }
                    }
                    else
                    {
                        IsVisibleDateNextBooking = true;
                    }
                }
                else
                {
                    IsVisibleNextBooking = false;
                }
            }
            else
            {
                IsVisibleNextBooking = false;
            }
        }
        public async Task<List<PrenotazioneInChiaro>> LeggiProssima()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | LeggiProssima");
            var key = "LeggiProssima|" + App.ID_Cliente.ToString();
            List<PrenotazioneInChiaro> risultato = new List<PrenotazioneInChiaro>();

            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                if (Barrel.Current.Exists(key))
                {
                    return Barrel.Current.Get<List<PrenotazioneInChiaro>>(key);
                }
            }
            if ((!Barrel.Current.IsExpired(key)) && (Barrel.Current.Exists(key)))
            {
                return Barrel.Current.Get<List<PrenotazioneInChiaro>>(key);
            }

            var esito = await Policy.Handle<System.Net.WebException>()
                                .Or<HttpRequestException>()
                                .Or<TimeoutException>()
                                .WaitAndRetryAsync(5,
                                        retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                                ).ExecuteAndCaptureAsync(async () =>
                                {
                                    return await LeggiProssima2();
                                });
            risultato = esito.Result;
            IsWaiting = false;
            if (esito.Outcome == OutcomeType.Failure)
            {
                Vibration.Vibrate();
                return risultato;
            }
            if (risultato != null)
            {
                if (risultato.Count > 0)
                {
                    TimeSpan durataScadenza = risultato[0].DataOra - DateTime.Now;
                    Barrel.Current.Add(key: key, data: risultato, expireIn: durataScadenza);
                }
                else
                {
                    Barrel.Current.Add(key: key, data: risultato, expireIn: TimeSpan.FromDays(1));
                }
            }
            else
            {
                Barrel.Current.Add(key: key, data: risultato, expireIn: TimeSpan.FromDays(1));
            }

            return risultato;
        }
        public async Task<List<PrenotazioneInChiaro>> LeggiProssima2()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | LeggiProssima2");
            IsWaiting = true;
            Exception error = null;
            var risultato = "";
            try
            {
                using var client = new HttpClient();
                var azureFunctionUrl = "https://functions.example/api/ProssimaPrenotazioneCliente";
                client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTION_KEY");
                var post = new Dictionary<string, string>
                {
                    { "id_cliente", App.ID_Cliente.ToString() },
                    { "giorno", DateTime.Now.Day.ToString() },
                    { "mese",DateTime.Now.Month.ToString() },
                    { "anno", DateTime.Now.Year.ToString() },
                    { "ora", DateTime.Now.Hour.ToString() },
                    { "minuti", DateTime.Now.Minute.ToString() },
                    { "senzarating", "" },
                };
                var json = JsonConvert.SerializeObject(post);
                var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await client.PostAsync(Settings.Indirizzo(string.Format(azureFunctionUrl)), stringContent);
                risultato = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }
            IsWaiting = false;
            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | LeggiProssima2 | KO");
                Vibration.Vibrate();
                return null;
            }
            return JsonConvert.DeserializeObject<List<PrenotazioneInChiaro>>(risultato);
        }
        private async Task LeggiProssimoRating()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | LeggiProssimoRating");
            List<PrenotazioneInChiaro> Lista = new List<PrenotazioneInChiaro>();
            Lista = await LeggiProssimoR();
            if (Lista != null)
            {
                if (Lista.Count > 0)
                {
                    if (Lista[0].DataOra.AddHours(1) < DateTime.Now)
                    {
                        await LeggiInformazioniMancanti.LeggiRatingBarbiere();
                        if (Settings.RatingBarbiere == true)
                        {
                            IsVisibleRating = true;
                        }
                        else
                        {
                            IsVisibleRating = false;
                        }
                    }
                    else
                    {
                        IsVisibleRating = false;
                    }
                }
                else
                {
                    IsVisibleRating = false;
                }
            }
            else
            {
                IsVisibleRating = false;
            }
        }
        public async Task<List<PrenotazioneInChiaro>> LeggiProssimoR()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | LeggiProssimoR");
            var key = "LeggiProssimoR|" + App.ID_Cliente.ToString();
            List<PrenotazioneInChiaro> risultato = new List<PrenotazioneInChiaro>();

            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                if (Barrel.Current.Exists(key))
                {
                    return Barrel.Current.Get<List<PrenotazioneInChiaro>>(key);
                }
            }

            if ((!Barrel.Current.IsExpired(key)) && (Barrel.Current.Exists(key)))
            {
                return Barrel.Current.Get<List<PrenotazioneInChiaro>>(key);
            }

            var esito = await Policy.Handle<System.Net.WebException>()
                               .Or<HttpRequestException>()
                               .Or<TimeoutException>()
                               .WaitAndRetryAsync(5,
                                       retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                               ).ExecuteAndCaptureAsync(async () =>
                               {
                                   return await LeggiProssimoR2();
                               });
            risultato = esito.Result;
            IsWaiting = false;
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            if (esito.Outcome == OutcomeType.Successful) Barrel.Current.Add(key: key, data: risultato, expireIn: TimeSpan.FromHours(1));
            return risultato;
        }
        public async Task<List<PrenotazioneInChiaro>> LeggiProssimoR2()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | LeggiProssimoR2");
            IsWaiting = true;
            Exception error = null;
            var risultato = "";
            try
            {
                using var client = new HttpClient();
                var azureFunctionUrl = "https://functions.example/api/ProssimaPrenotazioneCliente";
                client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTION_KEY");
                var post = new Dictionary<string, string>
                {
                    { "id_cliente", App.ID_Cliente.ToString() },
                    { "giorno", DateTime.Now.Day.ToString() },
                    { "mese",DateTime.Now.Month.ToString() },
                    { "anno", DateTime.Now.Year.ToString() },
                    { "ora", DateTime.Now.Hour.ToString() },
                    { "minuti", DateTime.Now.Minute.ToString() },
                    { "senzarating", "X" },
                };
                var json = JsonConvert.SerializeObject(post);
                var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await client.PostAsync(Settings.Indirizzo(string.Format(azureFunctionUrl)), stringContent);
                risultato = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }
            IsWaiting = false;
            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | LeggiProssimoR2 | KO");
                Vibration.Vibrate();
                return null;
            }
            return JsonConvert.DeserializeObject<List<PrenotazioneInChiaro>>(risultato);
        }
        public async void Profilo()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | Profilo");
            IsWaiting = true;
            if (!App._profiloTapped)
            {
                App._profiloTapped = !App._profiloTapped;
                var Scelto = new PosizioneBarraCliente();
                Scelto = _listaPosizioni.FirstOrDefault(s => s.Azione == "Profilo");
                if (ProfiloNotificaActive)
                {
                    Show("un attimo...");
                    await Task.Delay(200);
                    await _navigationService.NavigateAsync("Profilo?selectedTab=ProfiloMessaggi",
                        new NavigationParameters
                        {
                            { "VaiA", "/MainPage" }
                        });
                }
                else
                {
                    Show("un attimo...");
                    await Task.Delay(200);
                    await _navigationService.NavigateAsync("Profilo",
                        new NavigationParameters
                        {
                            { "VaiA", "/MainPage" }
                        });
                }
            }
        }
        private async Task ChiediSAS(string TipoAccesso)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | ChiediSAS");
            if (NetworkCheck.IsInternet())
            {
                IsWaiting = true;
                Exception error = null;
                var risultato = "";
                try
                {
                    using var client = new HttpClient();
                    var azureFunctionUrl = "https://functions.example/api/ChiediSAS";
                    client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTION_KEY");
                    var post = new Dictionary<string, string>
                    {
                        { "tipo", TipoAccesso },
                    };
                    var json = JsonConvert.SerializeObject(post);
                    var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(azureFunctionUrl)), stringContent);
                    risultato = response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : "";
                }
                catch (Exception ex) when (!(ex is System.Net.WebException || ex is HttpRequestException || ex is TimeoutException))
                {
                    error = ex;
                }
                IsWaiting = false;
                if (error != null)
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | ChiediSAS | KO");
                }
                else
                {
                    if (risultato.Length > 2)
                    {
                        App.StorageConnection = risultato;
                    }
                }
            }
        }
        private async Task LeggiDatiIniziali()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | LeggiDati");
            IsWaiting = false;

            await CreateListPosizioni();
            var elencoMessaggiNonLetti = Preferences.Get("ElencoMessaggiNonLetti", "");
            bool CambiaIconaProfilo = false;
            if (elencoMessaggiNonLetti.Length == 0)
            {
                var LeggiIdNotifica = 0;
                LeggiIdNotifica = await LeggiInformazioniMancanti.LeggiUltimoIDNotifica();
                if (LeggiIdNotifica > 0)
                {
                    var elencoMessaggiLetti = Preferences.Get("ElencoMessaggiLetti", "");
                    if (elencoMessaggiLetti == "")
                    {
                        CambiaIconaProfilo = true;
                    }
                    else
                    {
                        if (!elencoMessaggiLetti.Contains(LeggiIdNotifica.ToString()))
                        {
                            CambiaIconaProfilo = true;
                        }
                    }
                }
            }
            else
            {
                CambiaIconaProfilo = true;
            }
            if (CambiaIconaProfilo)
            {
                var Scelto = new PosizioneBarraCliente();
                Scelto = _listaPosizioni.FirstOrDefault(s => s.Azione == "Profilo");
                ProfiloNotificaActive = true;
                await ScriviAzioniNellePosizioni();
            }
            //Chiedo Rating se un mese dall'ultima volta
            if (Settings.DataUltimoAppRating == "")
            {
                Settings.DataUltimoAppRating = DateTime.Now.Date.ToShortDateString();
            }
            Settings.NUtilizzi += 1;
            DateTime DataConvertita;
            DateTime.TryParse(Settings.DataUltimoAppRating, out DataConvertita);
            if (Settings.NUtilizzi > 5)
            {
                if (DataConvertita.AddMonths(1) < DateTime.Now.Date)
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | LeggiDati | Chiedi Rating");
                    Settings.DataUltimoAppRating = DateTime.Now.Date.AddDays(1).ToShortDateString();
                    var conRating = await Application.Current.MainPage.DisplayAlert(AppResources.RecensioneApp, AppResources.RecensioneAppMsg, AppResources.Si, AppResources.PiuTardi);
                    if (conRating)
                    {
                        if (Device.RuntimePlatform == "iOS")
                        {
                            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | LeggiDati | Chiedi Rating | iOS");
                            RS.ShowRatingPrompt();
                        }
                        else
                        {
                            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | LeggiDati | Chiedi Rating | Android");
                            Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=it.example.evdevio"));
                        }
                    }
                }
            }
            LeggiSfondo();
            if (App.ID_Cliente == 0)
            {
                await _navigationService.NavigateAsync("/Welcome");
            }
            else
            {
                Cliente QuestoCliente = new Cliente();
                QuestoCliente = await LeggiInformazioniMancanti.LeggiDatiCliente();
                if (QuestoCliente != null)
                {
                    NomeCliente = " " + QuestoCliente.Descrizione + " ";
                    App.NomeCliente = NomeCliente;
                    if (QuestoCliente.Bloccato == true)
                    {
                        IsVisiblePrenota = false;
                    }
                    else
                    {
                        IsVisiblePrenota = true;
                    }
                    IsVisibleMiePrenotazioni = false;
                    var attivitaInParallelo = new List<Task>();
                    attivitaInParallelo.Add(ContaLeggiProssimePrenotazioni());
                    attivitaInParallelo.Add(LeggiProssimaPrenotazione());
                    attivitaInParallelo.Add(LeggiProssimoRating());
                    attivitaInParallelo.Add(LeggiPossoPrenotare());
                    attivitaInParallelo.Add(LeggiPossoPrenotarePeriodica());
                    attivitaInParallelo.Add(LeggiMessaggioMarquee());
                    await Task.WhenAll(attivitaInParallelo);
                    var Scelto = new PosizioneBarraCliente();
                    Scelto = _listaPosizioni.FirstOrDefault(s => s.Azione == "Bacheca");
                    if (Scelto != null)
                    {

                        BachecaNotificaActive = false;
                        _bachecaOnLine = await LeggiInformazioniMancanti.LeggiBacheca();
                        if (_bachecaOnLine == null)
                        {
                            _bachecaOnLine = "";
                        }
                        var _bachecaOnDevice = await ScriviLeggiDatiLocali.LeggiBacheca();
                        if (_bachecaOnLine != _bachecaOnDevice)
                        {
                            BachecaNotificaActive = true;
                            ScriviLeggiDatiLocali.ScriviBacheca(_bachecaOnLine);
                            await ScriviLeggiDatiLocali.LeggiBacheca();
                        }
                        await ScriviAzioniNellePosizioni();
                    }

                    var ConGalleriaFoto = await LeggiInformazioniMancanti.LeggiConGalleriaFotoBarbiere();
                    IsVisibleGalleriaFoto = ConGalleriaFoto;
                    //X evitare l'uscita dell'avviso che la barra dei social non c'è
                    if (Settings.NomeBarbiere == "")
                    {
                        IsWaiting = true;
                        await LeggiInformazioniMancanti.LeggiNomeBarbiere();
                        IsWaiting = false;
                    }
                    IsWaiting = true;
                    await LeggiInformazioniMancanti.LeggiSocialBarbiere();
                    if (Settings.Instagram != "")
                    {
                        IsVisibleInstagram = true;
                    }
                    else
                    {
                        IsVisibleInstagram = false;
                    }
                    if (Settings.Facebook != "")
                    {
                        IsVisibleFacebook = true;
                    }
                    else
                    {
                        IsVisibleFacebook = false;
                    }
                    if (IsVisibleGalleriaFoto == false && IsVisibleInstagram == false && IsVisibleFacebook == false)
                    {
                        var ScelSocial = new PosizioneBarraCliente();
                        ScelSocial = _listaPosizioni.FirstOrDefault(s => s.Azione == "Social");
                        if (ScelSocial != null)
                        {
                            _listaPosizioni.Remove(ScelSocial);
                            await ScriviAzioniNellePosizioni();
                        }
                    }
                    IsWaiting = false;
                    //Carichiamo la foto del profilo se la trova
                    if (AzureStorage.CheckBlob(App.GUID_ClienteNeutro + "-Foto.jpg"))
                    {
                        FotoProfilo = Settings.Indirizzo("https://storage.example/barbershop/" + App.GUID_ClienteNeutro + "-Foto.jpg");
                        IsVisibleFotoProfilo = true;
                    }
                    else
                    {
                        IsVisibleFotoProfilo = false;
                    }
                    await LeggiBuonCompleanno();
                }
            }
            if (App.TokenFCM != "")
            {
                await ModificaClienteNeutro(App.TokenFCM);
            }
            await LeggiVersioneMinima();
        }

        private async void LeggiSfondo()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | LeggiSfondo");
            var AppPeronalizzata = await LeggiInformazioniMancanti.LeggiAppPersonalizzata();
            if (AppPeronalizzata == true)
            {
                Sfondo = await ChiediSfondoAppPersonalizzata();
            }
            else
            {
                Sfondo = await ChiediSfondo();
            }
            if (Sfondo == "")
            {
                Sfondo = "sfondo05.jpg";
            }
        }

        private async Task<string> ChiediSfondoAppPersonalizzata()
        {
            if (App.SfondiAppPersonalizzata.Count == 0)
            {
                await LeggiInformazioniMancanti.ChiediSAS("R");
                if (!string.IsNullOrEmpty(App.StorageConnection))
                {
                    BlobContainerClient container = new BlobContainerClient(new Uri(App.StorageConnection));
                    string nomefoto = "";
                    //Se il GUID_Barbiere non è impostato lo rileggo
                    var DaScaricare = false;
                    if (string.IsNullOrEmpty(App.GUID_Barbiere))
                    {
                        DaScaricare = true;
                    }
                    else
                    {
                        if (App.GUID_Barbiere == "" || App.GUID_Barbiere == "0")
                        {
                            DaScaricare = true;
                        }
                    }
                    if (DaScaricare)
                    {
                        if (App.ID_Barbiere != App.ID_BarbiereAppPersonalizzata)
                        {
                            App.ID_Barbiere = App.ID_BarbiereAppPersonalizzata;
                            ScriviLeggiDatiLocali.ScriviID_Barbiere(App.ID_BarbiereAppPersonalizzata);
                        }
                        App.GUID_Barbiere = await LeggiInformazioniMancanti.LeggiGUIDBarbiere();
                        ScriviLeggiDatiLocali.ScriviGUID_Barbiere(App.GUID_Barbiere);
                    }

                    for (int index = 0; index < App.NMaxFotoGalleria; index++)
                    {
                        Models.PrestazioneFoto NuovaFoto = new Models.PrestazioneFoto();
                        nomefoto = App.GUID_Barbiere + "-SfondoAP-" + index.ToString("00") + ".jpg";
                        var isBlobExist = await container.GetBlobClient(nomefoto).ExistsAsync();
                        if (isBlobExist)
                        {
                            App.SfondiAppPersonalizzata.Add(Settings.Indirizzo("https://storage.example/barbershop/" + nomefoto));
                        }

                    }
                }
            }
            if (App.SfondiAppPersonalizzata.Count == 0)
            {
                return "";
            }
            else
            {
                Random rnd = new Random();
                int NumeroFoto = rnd.Next(0, App.SfondiAppPersonalizzata.Count);
                try
                {
                    return App.SfondiAppPersonalizzata[NumeroFoto];
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }
        private async Task<string> ChiediSfondo()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | ChiediSfondo");
            var key = "Sfondo|" + App.ID_Barbiere.ToString();
            string risultato = "";

            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                if (Barrel.Current.Exists(key))
                {
                    return Barrel.Current.Get<string>(key);
                }
            }

            if ((!Barrel.Current.IsExpired(key)) && (Barrel.Current.Exists(key)))
            {
                return Barrel.Current.Get<string>(key);
            }

            var esito = await Policy.Handle<System.Net.WebException>()
                               .Or<HttpRequestException>()
                               .Or<TimeoutException>()
                               .WaitAndRetryAsync(5,
                                       retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                               ).ExecuteAndCaptureAsync(async () =>
                               {
                                   return await ChiediSfondo2();
                               });
            risultato = esito.Result ?? "";
            IsWaiting = false;

            if (esito.Outcome == OutcomeType.Successful) Barrel.Current.Add(key: key, data: risultato, expireIn: TimeSpan.FromDays(7));
            return risultato;
        }
        private async Task<string> ChiediSfondo2()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | ChiediSfondo2");
            var risultato = "";
            App.StorageConnection = "";
            await ChiediSAS("R");
            if (AzureStorage.CheckBlob(App.GUID_Barbiere + "-Sfondo.jpg"))
            {
                risultato = Settings.Indirizzo("https://storage.example/barbershop/" + App.GUID_Barbiere + "-Sfondo.jpg");
            }
            return risultato;
        }
        private async Task ModificaClienteNeutro(string token)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | ModificaClienteNeutro(ScriviTokenFCM)");
            if (NetworkCheck.IsInternet())
            {
                Exception error = null;
                try
                {
                    using var client = new HttpClient();
                    var azureFunctionUrl = "https://functions.example/api/ModificaClienteNeutro";
                    client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTION_KEY");
                    var post = new Dictionary<string, string>
                    {
                        { "id", App.ID_ClienteNeutro.ToString() },
                        { "tokenFCM", token },
                    };
                    var json = JsonConvert.SerializeObject(post);
                    var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(azureFunctionUrl)), stringContent);
                    var risultato = await response.Content.ReadAsStringAsync();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                if (error != null)
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | ModificaClienteNeutro(ScriviTokenFCM | KO)");
                }
            }
        }
        private async Task LeggiBuonCompleanno()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | LeggiBuonCompleanno");
            var Risultato = await BuonCompleanno();
            if (Risultato != "")
            {
                var pezzi = Risultato.Split('|');
                var attiva = false;
                if (pezzi.Length > 0)
                {
                    bool.TryParse(pezzi[0], out attiva);
                }
                var anno = 0;
                var mese = 0;
                var giorno = 0;
                if (pezzi.Length > 1)
                {
                    int.TryParse(pezzi[1], out giorno);
                }
                if (pezzi.Length > 2)
                {
                    int.TryParse(pezzi[2], out mese);
                }
                if (pezzi.Length > 3)
                {
                    int.TryParse(pezzi[3], out anno);
                }

                if (attiva == true && anno < 1920)
                {
                    var msg = "";
                    if (Settings.NUtilizzi % 5 == 0)
                    {
                        msg = AppResources.AlertDataCompleannoMsg + Environment.NewLine;
                        msg += AppResources.Vuoi;
                        var WelcomeTrue = await Application.Current.MainPage.DisplayAlert(AppResources.PromoBuonCompleanno, msg, AppResources.Certo, AppResources.PiuTardi);
                        if (WelcomeTrue)
                        {
                            await _navigationService.NavigateAsync("Profilo");
                        }
                    }
                }
            }
        }
        public async Task<string> BuonCompleanno()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | BuonCompleanno");
            var key = "BuonCompleannoAttivo|" + App.ID_Cliente.ToString();
            string risultato = "";
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                if (Barrel.Current.Exists(key))
                {
                    return Barrel.Current.Get<string>(key);
                }
            }
            if ((!Barrel.Current.IsExpired(key)) && (Barrel.Current.Exists(key)))
            {
                return Barrel.Current.Get<string>(key);
            }

            var esito = await Policy.Handle<System.Net.WebException>()
                                .Or<HttpRequestException>()
                                .Or<TimeoutException>()
                                .WaitAndRetryAsync(5,
                                        retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                                ).ExecuteAndCaptureAsync(async () =>
                                {
                                    return await BuonCompleanno2();
                                });
            risultato = esito.Result ?? "";
            IsWaiting = false;
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            if (esito.Outcome == OutcomeType.Successful) Barrel.Current.Add(key: key, data: risultato, expireIn: TimeSpan.FromDays(7));
            return risultato;
        }
        public async Task<string> BuonCompleanno2()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | BuonCompleanno2");
            IsWaiting = true;
            var risultato = "";
            Exception error = null;
            try
            {
                using var client = new HttpClient();
                var azureFunctionUrl = "https://functions.example/api/LeggiBuonCompleannoEDataNascitaCliente";
                client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTION_KEY");
                var post = new Dictionary<string, string>
                {
                    { "id", App.ID_Cliente.ToString() }
                };
                var json = JsonConvert.SerializeObject(post);
                var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await client.PostAsync(Settings.Indirizzo(string.Format(azureFunctionUrl)), stringContent);
                risultato = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }
            IsWaiting = false;
            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | BuonCompleanno2");
                Vibration.Vibrate();
                return "";
            }
            return risultato;
        }
        public async Task CreaListaPrenotazioniPrima()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ClienteMenu | CreateList");
            ListaPrenotazioniPrima = await LeggiPrenotazioni();
        }
        public async Task CreaListaPrenotazioniDopo()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ClienteMenu | CreateList");
            //Svuoto la cache e rileggo
            var key = "ListaPrenotazioni|" + App.ID_Cliente.ToString();
            Barrel.Current.Empty(key);
            List<PrenotazioneInChiaro> ListaPrenotazioniDopo = new List<PrenotazioneInChiaro>();
            ListaPrenotazioniDopo = await LeggiPrenotazioni();
            if (ListaPrenotazioniPrima.Count != ListaPrenotazioniDopo.Count)
            {
                //Prendo la prenotazione nuova
                PrenotazioneInChiaro PrenotazioneTarget = null;
                foreach (var item in ListaPrenotazioniDopo)
                {
                    var Posizione = ListaPrenotazioniPrima.FirstOrDefault(x => x.ID == item.ID);
                    if (Posizione == null)
                    {
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Menu | NuovaPrenotazione da ChatBot");
                        //Ho trovato la nuova
                        PrenotazioneTarget = item;
                        break;
                    }
                }
                if (PrenotazioneTarget != null)
                {
                    var keyProssima = "LeggiProssima|" + App.ID_Cliente.ToString();
                    Barrel.Current.Empty(keyProssima);
                    var keyLista = "ListaPrenotazioni|" + App.ID_Cliente.ToString();
                    Barrel.Current.Empty(keyLista);
                    var keyConta = "ContaProssimePrenotazioni|" + App.ID_Cliente.ToString();
                    Barrel.Current.Empty(keyConta);
                    var MetodoParametri = new NavigationParameters
                    {
                        { "Scheda", PrenotazioneTarget },
                    };
                    await _navigationService.NavigateAsync("DettaglioPrenotazione", MetodoParametri);
                }
            }
        }
        private async Task<List<PrenotazioneInChiaro>> LeggiPrenotazioni()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ClienteMenu | LeggiPrenotazioni");
            var key = "ListaPrenotazioni|" + App.ID_Cliente.ToString();
            List<PrenotazioneInChiaro> risultato = new List<PrenotazioneInChiaro>();

            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                if (Barrel.Current.Exists(key))
                {
                    return Barrel.Current.Get<List<PrenotazioneInChiaro>>(key);
                }
            }
            if ((!Barrel.Current.IsExpired(key)) && (Barrel.Current.Exists(key)))
            {
                return Barrel.Current.Get<List<PrenotazioneInChiaro>>(key);
            }

            var esito = await Policy.Handle<System.Net.WebException>()
                                .Or<HttpRequestException>()
                                .Or<TimeoutException>()
                                .WaitAndRetryAsync(5,
                                        retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                                ).ExecuteAndCaptureAsync(async () =>
                                {
                                    return await LeggiPrenotazioni2();
                                });
            risultato = esito.Result;
            IsWaiting = false;
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            if (esito.Outcome == OutcomeType.Successful) Barrel.Current.Add(key: key, data: risultato, expireIn: TimeSpan.FromDays(7));
            return risultato;
        }
        private async Task<List<PrenotazioneInChiaro>> LeggiPrenotazioni2()
        {
            IsWaiting = true;
            Exception error = null;
            var risultato = "";
            try
            {
                DateTime Partenza = DateTime.Now;
                DateTime Arrivo = Partenza.AddYears(1);
                using var client = new HttpClient();
                var azureFunctionUrl = "https://functions.example/api/ListaPrenotazioni";
                client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTION_KEY");
                var post = new Dictionary<string, string>
                {
                    { "id_cliente", App.ID_Cliente.ToString() },
                    { "iniziogiorno", Partenza.Day.ToString() },
                    { "iniziomese", Partenza.Month.ToString() },
                    { "inizioanno", Partenza.Year.ToString() },
                    { "finegiorno", Arrivo.Day.ToString() },
                    { "finemese", Arrivo.Month.ToString() },
                    { "fineanno", Arrivo.Year.ToString() },
                };
                var json = JsonConvert.SerializeObject(post);
                var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await client.PostAsync(Settings.Indirizzo(string.Format(azureFunctionUrl)), stringContent);
                risultato = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }
            IsWaiting = false;
            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ClienteMenu | CreateList | KO");
                Vibration.Vibrate();
                return null;
            }
            return JsonConvert.DeserializeObject<List<PrenotazioneInChiaro>>(risultato);
        }
        public async Task CreateListPosizioni()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("MainPage | CreateListPosizioni");
            _listaPosizioni = await LeggiPosizioni();
            if (_listaPosizioni != null)
            {
                if (_listaPosizioni.Count > 0)
                {
                    await ScriviAzioniNellePosizioni();
                }
                else
                {
                    Vibration.Vibrate();
                }
            }
            else
            {
                Vibration.Vibrate();
            }
        }
        private async Task ScriviAzioniNellePosizioni()
        {
            Icona1 = "";
            Icona2 = "";
            Icona3 = "";
            Icona4 = "";
            Testo1 = "";
            Testo2 = "";
            Testo3 = "";
            Testo4 = "";
            IsEnabled1 = false;
            IsEnabled2 = false;
            IsEnabled3 = false;
            IsEnabled4 = false;
            IconaNotifica1 = "";
            IconaNotifica2 = "";
            IconaNotifica3 = "";
            IconaNotifica4 = "";
            IconaNotificaBacheca1 = "";
            IconaNotificaBacheca2 = "";
            IconaNotificaBacheca3 = "";
            IconaNotificaBacheca4 = "";
            if (_listaPosizioni.Count > 0)
            {
                Icona1 = "resource://Evdevio.Resources." + _listaPosizioni[0].Immagine;
                Testo1 = _listaPosizioni[0].Azione;
                IsEnabled1 = true;
                if (Testo1 == "Profilo")
                {
                    IconaNotifica1 = "resource://Evdevio.Resources.redpoint.svg";
                }
                if (Testo1 == "Bacheca")
                {
                    IconaNotificaBacheca1 = "resource://Evdevio.Resources.redpoint.svg";
                }
            }
            if (_listaPosizioni.Count > 1)
            {
                Icona2 = "resource://Evdevio.Resources." + _listaPosizioni[1].Immagine;
                Testo2 = _listaPosizioni[1].Azione;
                IsEnabled2 = true;
                if (Testo2 == "Profilo")
                {
                    IconaNotifica2 = "resource://Evdevio.Resources.redpoint.svg";
                }
                if (Testo2 == "Bacheca")
                {
                    IconaNotificaBacheca2 = "resource://Evdevio.Resources.redpoint.svg";
                }
            }
            if (_listaPosizioni.Count > 2)
            {
                Icona3 = "resource://Evdevio.Resources." + _listaPosizioni[2].Immagine;
                Testo3 = _listaPosizioni[2].Azione;
                IsEnabled3 = true;
                if (Testo3 == "Profilo")
                {
                    IconaNotifica3 = "resource://Evdevio.Resources.redpoint.svg";
                }
                if (Testo3 == "Bacheca")
                {
                    IconaNotificaBacheca3 = "resource://Evdevio.Resources.redpoint.svg";
                }
            }
            if (_listaPosizioni.Count > 3)
            {
                Icona4 = "resource://Evdevio.Resources." + _listaPosizioni[3].Immagine;
                Testo4 = _listaPosizioni[3].Azione;
                IsEnabled4 = true;
                if (Testo4 == "Profilo")
                {
                    IconaNotifica4 = "resource://Evdevio.Resources.redpoint.svg";
                }
                if (Testo4 == "Bacheca")
                {
                    IconaNotificaBacheca4 = "resource://Evdevio.Resources.redpoint.svg";
                }
            }
            VociMenuDrawer = new ObservableCollection<MenuDrawer>();
            for (int index = 4; index < _listaPosizioni.Count; index++)
            {
                VociMenuDrawer.Add(new MenuDrawer
                {
                    Descrizione = _listaPosizioni[index].Azione,
                    Icona = "resource://Evdevio.Resources." + _listaPosizioni[index].Immagine,
                    LineaColorata = string.Format("{0}", (Color)Application.Current.Resources["ColoreVM"])
                });
            }
            VociMenuDrawer.Add(new MenuDrawer
            {
                Descrizione = AppResources.Aggiorna,
                Icona = "resource://Evdevio.Resources.refresh.svg",
            });
            AltezzaDrawer = VociMenuDrawer.Count() * 50;
        }
        public async Task<ObservableCollection<PosizioneBarraCliente>> LeggiPosizioni()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GestionePosizioneBarraCliente | LeggiPrestazioni");
            var key = "ListaPosizioniBarra|" + App.ID_Barbiere.ToString();
            ObservableCollection<Models.PosizioneBarraCliente> risultato = new ObservableCollection<Models.PosizioneBarraCliente>();

            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                if (Barrel.Current.Exists(key))
                {
                    return Barrel.Current.Get<ObservableCollection<Models.PosizioneBarraCliente>>(key);
                }
            }
            if ((!Barrel.Current.IsExpired(key)) && (Barrel.Current.Exists(key)))
            {
                return Barrel.Current.Get<ObservableCollection<Models.PosizioneBarraCliente>>(key);
            }

            var esito = await Policy.Handle<System.Net.WebException>()
                                .Or<HttpRequestException>()
                                .Or<TimeoutException>()
                                .WaitAndRetryAsync(5,
                                        retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                                ).ExecuteAndCaptureAsync(async () =>
                                {
                                    return await LeggiPosizioni2();
                                });
            risultato = esito.Result;
            IsWaiting = false;
            if (esito.Outcome == OutcomeType.Failure)
            {
                Vibration.Vibrate();
                await Application.Current.MainPage.DisplayAlert(AppResources.ElencoPosizioni, AppResources.ElencoPosizioniMsg, AppResources.AlertOK);
            }

            if (risultato == null)
            {
                return new ObservableCollection<Models.PosizioneBarraCliente>();
            }
            Barrel.Current.Add(key: key, data: risultato, expireIn: TimeSpan.FromDays(1));
            return risultato;
        }
        private async Task<ObservableCollection<Models.PosizioneBarraCliente>> LeggiPosizioni2()
        {
            IsWaiting = true;
            Exception error = null;
            var risultato = "";
            try
            {
                using var client = new HttpClient();
                var azureFunctionUrl = "https://functions.example/api/LeggiPosizioniBarraCliente";
                client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTION_KEY");
                var post = new Dictionary<string, string>
                {
                    { "id", App.ID_Barbiere.ToString() }
                };
                var json = JsonConvert.SerializeObject(post);
                var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await client.PostAsync(Settings.Indirizzo(string.Format(azureFunctionUrl)), stringContent);
                risultato = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }
            IsWaiting = false;
            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("GestionePosizioneBarraCliente | CreateList2 | KO");
                Vibration.Vibrate();
                await Application.Current.MainPage.DisplayAlert(AppResources.ElencoPosizioni, AppResources.ElencoPosizioniMsg, AppResources.AlertOK);
                return null;
            }
            return JsonConvert.DeserializeObject<ObservableCollection<Models.PosizioneBarraCliente>>(risultato);
        }
        private async Task LeggiVersioneMinima()
        {
            var risultato = await LeggiVersioneMinima1();
            if (risultato.Contains("|"))
            {
                var wrkarray = risultato.Split('|');
                var posizione = 0;
                var wrknumero = 0;
                var MinVersionIos = 0;
                var MinVersionAndroid = 0;
                var StringaMinima = 0;
                var VersioneIosStore = "";
                var VersioneAndroidStore = "";
                var Store = "";
                if (wrkarray.Length > posizione)
                {
                    int.TryParse(wrkarray[posizione], out wrknumero);
                    MinVersionIos = wrknumero;
                    posizione++;
                }
                if (wrkarray.Length > posizione)
                {
                    int.TryParse(wrkarray[posizione], out wrknumero);
                    MinVersionAndroid = wrknumero;
                    posizione++;
                }
                if (wrkarray.Length > posizione)
                {
                    VersioneAndroidStore = wrkarray[posizione];
                    posizione++;
                }
                if (wrkarray.Length > posizione)
                {
                    VersioneIosStore = wrkarray[posizione];
                    posizione++;
                }
                if (Device.RuntimePlatform == "iOS")
                {
                    int.TryParse(AppInfo.VersionString, out wrknumero);
                    StringaMinima = MinVersionIos;
                    Store = VersioneIosStore;
                }
                else if (Device.RuntimePlatform == "Android")
                {
                    int.TryParse(AppInfo.BuildString, out wrknumero);
                    StringaMinima = MinVersionAndroid;
                    Store = VersioneAndroidStore;
                }
                if (wrknumero < StringaMinima)
                {
                    App.DaAggiornare = true;
                    Vibration.Vibrate();
                    await Application.Current.MainPage.DisplayAlert("Versione non più supportata", "Questa versione dell'app non è più usabile, per favore aggiornala.", "OK");
                    Launcher.OpenAsync(new Uri(Store));
                }
                else
                {
                    App.DaAggiornare = false;
                }
            }
        }
        private async Task<string> LeggiVersioneMinima1()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("LeggiVersioneMinima1");
            var key = "LeggiVersioneMinima";
            string risultato = "";

            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                if (Barrel.Current.Exists(key))
                {
                    return Barrel.Current.Get<string>(key);
                }
            }
            if ((!Barrel.Current.IsExpired(key)) && (Barrel.Current.Exists(key)))
            {
                return Barrel.Current.Get<string>(key);
            }

            var esito = await Policy.Handle<System.Net.WebException>()
                        .Or<HttpRequestException>()
                        .Or<TimeoutException>()
                        .WaitAndRetryAsync(5,
                                retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                        ).ExecuteAndCaptureAsync(async () =>
                        {
                            return await LeggiVersioneMinima2();
                        });
            risultato = esito.Result ?? "";
            if (esito.Outcome == OutcomeType.Failure) Vibration.Vibrate();

            if (esito.Outcome == OutcomeType.Successful) Barrel.Current.Add(key: key, data: risultato, expireIn: TimeSpan.FromDays(1));
            return risultato;
        }
        private async Task<string> LeggiVersioneMinima2()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("LeggiVersioneMinima2");
            var risultato = "";
            Exception error = null;
            try
            {
                using var client = new HttpClient();
                var azureFunctionUrl = "https://functions.example/api/LeggiMinVersionApp";
                client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTION_KEY");
                var post = new Dictionary<string, string>();
                if (App.ID_BarbiereAppPersonalizzata > 0)
                {
                    post.Add("id", App.ID_BarbiereAppPersonalizzata.ToString());
                }
                else
                {
                    post.Add("bundleid", AppInfo.PackageName);
                }
                var json = JsonConvert.SerializeObject(post);
                var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await client.PostAsync(Settings.Indirizzo(string.Format(azureFunctionUrl)), stringContent);
                risultato = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }
            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("LeggiVersioneMinima2 | KO");
                Vibration.Vibrate();
                return "";
            }
            return risultato;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }
        public async void Initialize(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("Azione"))
            {
                if (parameters["Azione"].ToString() == "RitornoDaChatBot")
                {
                    await LeggiDatiIniziali();
                    CreaListaPrenotazioniDopo().Await(HandleError);
                }
            }
            else
            {
                await LeggiDatiIniziali();
                App.IsPushNotificationEnabled = Xamarin.Forms.DependencyService.Get<INotificationsInterface>().registeredForNotifications();
                if (!App.IsPushNotificationEnabled)
                {
                    if (App.ContinueWithoutNotification)
                    {
                        return;
                    }
                    App.ContinueWithoutNotification = false;
                    _navigationService.NavigateAsync("PopUpAttivaNotifiche");
                }
                else
                {
                    return;
                }
            }
            IsWaiting = false;
        }
        public void Show(string title = "un attimo...")
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Show("un attimo...");
        }
        public void Hide()
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Hide();
        }
        void HandleError(Exception ex)
        {
        }
    }
}
