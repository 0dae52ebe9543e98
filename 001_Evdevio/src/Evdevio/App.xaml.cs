/*
 * Starts a Xamarin.Forms Prism app: it registers its pages for navigation, applies
 * platform-specific top margins, reloads stored identifiers and picks the first page from them. It
 * keeps app-wide state in public static fields that any page can read or change, such as the cart,
 * the current identifiers and layout strings. Firebase push callbacks are attached after the first
 * navigation. A refreshed token is stored in preferences and posted to a server through
 * AddDeviceUser, and an opened notification is routed to a page by its action key. Incoming app
 * links and a back-button exit check are handled here too.
 */
using System;
using System.Net.Http;
using System.Text;
using Evdevio.Helpers;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MonkeyCache.FileStore;
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Essentials;
using Evdevio.Views;
using System.Collections.Generic;
using Prism.Unity;
using Syncfusion.Licensing;
using FFImageLoading.Config;
using Evdevio.Models;
using Evdevio.Resources;
using Xamarin.Toolkit.Effects;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Acr.UserDialogs;
using System.Net.NetworkInformation;
using Microsoft.AppCenter.Analytics;
using Evdevio.DependencyService;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter;
using Newtonsoft.Json;
using FFImageLoading.Svg.Forms;

namespace Evdevio
{
    public partial class App : PrismApplication
    {

        /// <summary>
        /// True when the visible navigation is at its root, so going back would leave the app. A
        /// bare ContentPage always counts as root. A NavigationPage showing a TabbedPage checks the
        /// selected tab's stack. Any other NavigationPage checks its own stack. A TabbedPage at the
        /// root checks its selected tab. Any other shape returns false. For example, a
        /// NavigationPage whose stack is [MainPage, Prenota] has a count of 2, so the result is
        /// false.
        /// </summary>
        public bool PromptToConfirmExit
        {
            get
            {
                var confirmExit = false;

                if (MainPage is ContentPage)
                {
                    confirmExit = true;

                }
                else
                {
                    if (MainPage is NavigationPage page)
                    {
                        // If the TabbedPage's selected tab is not a NavigationPage, this condition
                        // is false and the outer NavigationPage's own stack decides instead.
                        if (page.CurrentPage is Xamarin.Forms.TabbedPage tabbedPage && tabbedPage.CurrentPage is NavigationPage tabNavigationPage)
                        {
                            if (tabNavigationPage.Navigation.NavigationStack.Count <= 1)
                            {
                                confirmExit = true;
                            }
                        }
                        else if (page.Navigation.NavigationStack.Count <= 1)
                        {
                            confirmExit = true;
                        }

                    }
                    else
                    {
                        if (MainPage is Xamarin.Forms.TabbedPage TabbedPage && TabbedPage.CurrentPage is NavigationPage currentNavigationPage)
                        {

                            if (currentNavigationPage.Navigation.NavigationStack.Count <= 1)
                            {
                                confirmExit = true;

                            }


                        }
                    }

                }

                return confirmExit;
            }
        }
        /// <summary>
        /// Passes a null initializer, so no platform-specific container registrations are made.
        /// </summary>
        public App() : this(null)
        {
        }

        public App(IPlatformInitializer initializer):base(initializer)
        {
            // Resolved through DependencyService, so each platform must register an
            // IStatusBarStyleManager. This runs at construction, before OnInitialized.
            Xamarin.Forms.DependencyService.Get<IStatusBarStyleManager>().SetColoredStatusBar("#000000");
        }

        /// <summary>
        /// Stays null until PopolaColori runs inside OnInitialized.
        /// </summary>
        public static List<string> TuttiIColori;

        /// <summary>
        /// Static so cart lines survive page changes. Because it is observable, bound views update
        /// when lines are added or removed.
        /// </summary>
        public static ObservableCollection<RigaCarrello> ListaRigheCarrello = new ObservableCollection<RigaCarrello>();
        public static NuovoOrdine nuovoOrdine = new NuovoOrdine();

        /// <summary>
        /// Zero means no value has been loaded. OnInitialized routes on ID_Cliente &gt; 0 and
        /// compares ID_Barbiere with ID_BarbiereAppPersonalizzata.
        /// </summary>
        public static int ID_Barbiere = 0;
        public static int ID_Cliente = 0;
        public static string GUID_Barbiere;
        public static string GUID_ClienteNeutro;
        public static int GUIDBarbierePerPdf = 0;
        public static int GUIDClienteNeutroPerPdf = 0;
        public static int ID_ClienteNeutro = 0;
        public static string TipoAccount;
        public static string StorageConnection;
        public static string BarbiereIndirizzo;
        public static string Token;
        public static string TokenFCM;
        public static string NomeCliente;
        public static string TipoPagamento;
        /// <summary>
        /// Each value is four pipe-separated numbers, set per platform in OnInitialized. On any
        /// platform other than iOS or Android they stay null.
        /// </summary>
        public static string MarginTopLeft;
        public static string MarginTopCenter;
        public static string MarginTopRight;
        public static int ID_ArticoloAggiunto;
        public static int QuantitaAggiunta;
        public static bool _profiloTapped;
        public static List<string> SfondiAppPersonalizzata = new List<string>();
        /// <summary>
        /// These caps are only declared here. Nothing in this class enforces them.
        /// </summary>
        public static int NMaxFotoPrestazione = 10;
        public static int NMaxFotoGalleria = 20;


        public static int MicroFontSize;
        public static bool IsPushNotificationEnabled;
        public static bool ContinueWithoutNotification;
        public static bool SonoUscitoPerAndareInSettings;
        public static string OrdinePrenotazione;
        public static int NStepPrenotazione;

        public static ObservableCollection<Postazione> ElencoPostazioni;

        public static string LinguaUtilizzata;
        public static bool SceltaFotoInCorso;
        public static bool DaAggiornare;
        public static string LastFCMMessage;
        public static string TipoProfessionista;

        public static int WidthDevice;
        public static int HeightDevice;
        
        /// <summary>
        /// Both delegates start as null, so a caller must check for null before invoking them.
        /// </summary>
        public static Func<bool> IsJailBroken = null;
        public static Func<IEnumerable<string>> JailBreaks = null;

        /// <summary>
        /// Read once when the type is initialized, so a later change of resource culture does not
        /// update these strings.
        /// </summary>
        public static string ConfermiUscita = AppResources.ConfermaLUscita;
        public static string ConfermiUscitaMsg = AppResources.ConfermaUscitaMsg;
        public static string Si = AppResources.Si;
        public static string No = AppResources.No;

        /// <summary>
        /// Used both in the cache application id and as the identifier that sends a known client
        /// straight to MainPage.
        /// </summary>
        public static int ID_BarbiereAppPersonalizzata = 271;

        /// <summary>
        /// Runs as async void, so exceptions are not returned to the caller. The order is:
        /// licensing and flags, XAML, display metrics, cache, stored data, theme, first navigation,
        /// then push handlers.
        /// </summary>
        protected override async void OnInitialized()
        {
            // Registered first so it happens before any Syncfusion control is created.
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            // Set before InitializeComponent and before any page is built, so XAML that uses these
            // experimental features can load.
            Device.SetFlags(new string[] { "AppTheme_Experimental", "Shapes_Experimental", "Brush_Experimental" });
            InitializeComponent();


            var displayInfo = DeviceDisplay.MainDisplayInfo;
            // Xamarin.Essentials reports these in physical pixels. The cast to int truncates any
            // fraction.
            WidthDevice = (int)displayInfo.Width;
            HeightDevice = (int)displayInfo.Height;
            var density = displayInfo.Density;


            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            VersionTracking.Track();
            // Gives the cache its own application id; with the current value this is
            // "BarberShop271". EmptyExpired then drops entries whose expiry has passed.
            Barrel.ApplicationId = "BarberShop" + App.ID_BarbiereAppPersonalizzata.ToString();
            Barrel.Current.EmptyExpired();
            PopolaColori();

          


            // Whatever this reads, TipoAccount is set to "C" on the next line.
            await ScriviLeggiDatiLocali.LeggiTipoAccount();
            TipoAccount = "C";

            if (Device.RuntimePlatform == "iOS")
            {
                string myDeviceModel = Xamarin.Essentials.DeviceInfo.Model;

                // These listed model identifiers get larger top offsets (40, or 35 for the
                // centre). Every other iOS model gets 20.
                if (myDeviceModel == "iPhone10,3" || myDeviceModel == "iPhone10,6" ||
                    myDeviceModel == "iPhone11,2" || myDeviceModel == "iPhone11,4" ||
                    myDeviceModel == "iPhone11,6" || myDeviceModel == "iPhone11,8" || myDeviceModel == "iPhone12,1" || myDeviceModel == "iPhone12,3" || myDeviceModel == "iPhone12,5")
                {
                    App.MarginTopLeft = "10|40|0|0";
                    App.MarginTopCenter = "5|35|0|0";
                    App.MarginTopRight = "0|40|10|0";
                }
                else
                {
                    App.MarginTopLeft = "10|20|0|0";
                    App.MarginTopCenter = "5|20|0|0";
                    App.MarginTopRight = "0|20|10|0";
                }
            }
            else if (Device.RuntimePlatform == "Android")
            {
                App.MarginTopLeft = "10|15|0|0";
                App.MarginTopCenter = "0|15|0|0";
                App.MarginTopRight = "0|15|10|0";
            }


            // Falls back to 10 when LabelFontSize has never been stored.
            App.MicroFontSize = Preferences.Get("LabelFontSize", 10);

            // The six reads start together and are awaited as a group, so the theme and the
            // routing below run only after all of them finish. If any read throws, WhenAll
            // rethrows and the rest of OnInitialized is skipped.
            List<Task> datiTask = new List<Task>();

		
            datiTask.Add(ScriviLeggiDatiLocali.LeggiID_Cliente());

            datiTask.Add(ScriviLeggiDatiLocali.LeggiID_ClienteNeutro());
            datiTask.Add(ScriviLeggiDatiLocali.LeggiID_Barbiere());

            datiTask.Add(ScriviLeggiDatiLocali.LeggiGUID_Barbiere());
            datiTask.Add(ScriviLeggiDatiLocali.LeggiGUID_ClienteNeutro());

            datiTask.Add(ScriviLeggiDatiLocali.LeggiTipoProfessionista());

            await Task.WhenAll(datiTask);

         



            // Applied after the stored values are loaded and before the first page is pushed.
            Tema.ApplicaTema();

            // Routing, for example: ID_Cliente 5 with ID_Barbiere 271 goes to MainPage. ID_Cliente
            // 5 with any other ID_Barbiere goes to FirstPage with refresh=true. ID_Cliente 0 goes
            // to FirstPage with no parameters. The leading "/" replaces the whole navigation
            // stack.
            if (ID_Cliente > 0)
            {
                if (ID_Barbiere == ID_BarbiereAppPersonalizzata)
                {
                    AppCenter.SetUserId("C" + ID_Cliente.ToString());

                    
                    // The key defaults to true, so the first launch with a known client clears the
                    // whole cache once. After that the flag is false and the cache is left alone.
                    if (Xamarin.Essentials.Preferences.Get("firstimecache", true))
                    {
                        Xamarin.Essentials.Preferences.Set("firstimecache", false);
                        Barrel.Current.EmptyAll();
                    }

                    await NavigationService.NavigateAsync("/MainPage");
                }
                else
                {
                    var parameters = new NavigationParameters();

                    parameters.Add("refresh", true);

                    await NavigationService.NavigateAsync("/FirstPage", parameters);
                }
            }
            else
            {
                await NavigationService.NavigateAsync("/FirstPage");
            }


            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
            {
                // Tokens are ignored until ID_ClienteNeutro is positive. A new token is stored and
                // sent. An unchanged token is sent only if TokenFCMInviato is still false, and
                // that flag is set by AddDeviceUser when the server replies "OK".
                if (ID_ClienteNeutro > 0)
                {
                    string memorizzaToken = Xamarin.Essentials.Preferences.Get("TokenFCM", "");

                    if (memorizzaToken != p.Token)
                    {
                        //Dati diversi
                        //Memorizza token locale
                        TokenFCM = p.Token;
                        Xamarin.Essentials.Preferences.Set("TokenFCM", TokenFCM);
                        //Invia al server
                        AddDeviceUser(p.Token).Await();
                    }
                    else
                    {
                        //Uguali
                        TokenFCM = memorizzaToken;
                        //Invia se non l'ho ancora fatto
                        if (!Xamarin.Essentials.Preferences.Get("TokenFCMInviato", false))
                        {
                            //Invia al server
                            AddDeviceUser(p.Token).Await();
                        }
                    }
                }
            };

            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
           {



           };

            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
            {




                // Deduplicates by message id, so opening the same notification twice navigates
                // only once. LastFCMMessage lives only in memory, so it resets when the process
                // restarts. Notifications without that key are ignored.
                if (p.Data.ContainsKey("google.message_id") && LastFCMMessage != p.Data["google.message_id"].ToString())
                {
                    LastFCMMessage = p.Data["google.message_id"].ToString();

                    // The action name comes from the "custumaction" data key. Actions that match
                    // no case below do nothing.
                    var azione = p.Data["custumaction"].ToString();

                    switch (azione)
                    {
                        case "Test":

                            NavigationService.NavigateAsync("About");
                            break;

                        case "NuovaPrenotazione":

                            // Opens the booking page for the current client as a non-periodic
                            // booking, but only when the id parsed from the data is positive.
                            int id_prest = Convert.ToInt32(p.Data["id_prestazione"]);
                            //Vai a nuova prenotazione
                            if (id_prest > 0)
                            {
                                var parameters = new NavigationParameters();
                                parameters.Add("ID_ClienteCheStaPrenotando", ID_Cliente);
                                parameters.Add("Nome_ClienteCheStaPrenotando", NomeCliente);
                                parameters.Add("Periodica", false);
                                parameters.Add("id_prestazione", id_prest);
                                NavigationService.NavigateAsync("Prenota", parameters);
                            }
                            break;
                        case "NotificaPush":
                            //Vai a profilo o messaggio
                            int id_notifica = Convert.ToInt32(p.Data["id_notifica"]);
                            if (id_notifica > 0)
                            {
                                var parameters = new NavigationParameters();
                                parameters.Add("id_notifica", id_notifica);
                                // The query string selects the ProfiloMessaggi tab inside Profilo.
                                // The path has no leading "/", so the page is pushed onto the
                                // current stack.
                                NavigationService.NavigateAsync("Profilo?selectedTab=ProfiloMessaggi", parameters);
                            }
                            break;
                    }
                }


            };



        }

        /// <summary>
        /// Every page name used in NavigateAsync must be registered here. By default the registered
        /// name is the class name, which is how "Prenota", "Profilo" and "About" resolve.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<FirstPage>();
            containerRegistry.RegisterForNavigation<CondizioniGenerali>();
            containerRegistry.RegisterForNavigation<Privacy>();
            containerRegistry.RegisterForNavigation<MainPage>();
            containerRegistry.RegisterForNavigation<PopUpAttivaNotifiche>();
            containerRegistry.RegisterForNavigation<Welcome>();
            containerRegistry.RegisterForNavigation<GestionePrenotazioni>();
            containerRegistry.RegisterForNavigation<ChatBot>();
            containerRegistry.RegisterForNavigation<DettaglioPrenotazione>();
            containerRegistry.RegisterForNavigation<RatingPrenotazione>();
            containerRegistry.RegisterForNavigation<PopUpCalendari>();
            containerRegistry.RegisterForNavigation<Prenota>();
            containerRegistry.RegisterForNavigation<PrenotaSceltaPostazione>();
            containerRegistry.RegisterForNavigation<PrenotaSceltaPostazioneConFoto>();
            containerRegistry.RegisterForNavigation<PrenotaData>();
            containerRegistry.RegisterForNavigation<PopUpSceltaData>();
            containerRegistry.RegisterForNavigation<PrenotaOra>();
            containerRegistry.RegisterForNavigation<PrenotaConferma>();
            containerRegistry.RegisterForNavigation<ListinoPrestazioni>();
            containerRegistry.RegisterForNavigation<DettaglioPrestazione>();
            containerRegistry.RegisterForNavigation<Bacheca>();
            containerRegistry.RegisterForNavigation<Galleria>();
            containerRegistry.RegisterForNavigation<ChangeLanguage>();
            containerRegistry.RegisterForNavigation<FeedBack>();
            containerRegistry.RegisterForNavigation<About>();
            containerRegistry.RegisterForNavigation<Profilo>();
            containerRegistry.RegisterForNavigation<ProfiloDati>();
            containerRegistry.RegisterForNavigation<ProfiloMessaggi>();
            containerRegistry.RegisterForNavigation<ListinoArticoli>();
            containerRegistry.RegisterForNavigation<DettaglioArticolo>();
            containerRegistry.RegisterForNavigation<Carrello>();
            containerRegistry.RegisterForNavigation<ProfiloFE>();
            containerRegistry.RegisterForNavigation<ProfiloDestinatario>();
            containerRegistry.RegisterForNavigation<FineOrdine>();
            containerRegistry.RegisterForNavigation<ArticoloSuggerito>();
            containerRegistry.RegisterForNavigation<GestioneDocumenti>();
            containerRegistry.RegisterForNavigation<DettaglioDocumento>();
            containerRegistry.RegisterForNavigation<MieiDocumenti>();
            containerRegistry.RegisterForNavigation<PrenotazionePeriodicaGiorno>();
            containerRegistry.RegisterForNavigation<PrenotazionePeriodicaOra>();
            containerRegistry.RegisterForNavigation<DateRange>();
            containerRegistry.RegisterForNavigation<PrenotazionePeriodicaConferma>();
            containerRegistry.RegisterForNavigation<PrenotaQuando>();
            containerRegistry.RegisterForNavigation<PopUpSeSiLibera>();
        }

        protected override void OnStart()
        {
            // Starts AppCenter analytics and crash reporting, so the Analytics.TrackEvent calls in
            // AddDeviceUser have a running service to report to.
            Microsoft.AppCenter.AppCenter.Start("android=YOUR_ANDROID_APPCENTER_SECRET;" +
                                                    "ios=YOUR_IOS_APPCENTER_SECRET",
                    typeof(Microsoft.AppCenter.Analytics.Analytics),typeof(Microsoft.AppCenter.Crashes.Crashes));
            VersionTracking.Track();

        }

        /// <summary>
        /// Restarts AppCenter and version tracking, and clears ContinueWithoutNotification on every
        /// resume.
        /// </summary>
        protected override void OnResume()
        {
            Microsoft.AppCenter.AppCenter.Start("android=YOUR_ANDROID_APPCENTER_SECRET;" +
                                                    "ios=YOUR_IOS_APPCENTER_SECRET",
                    typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
            VersionTracking.Track();

            ContinueWithoutNotification = false;

            // When SonoUscitoPerAndareInSettings is set, the whole start-up runs again. That
            // repeats the stored-data reads and the navigation that replaces the stack.
            if (SonoUscitoPerAndareInSettings)
            {
                OnInitialized();
            }
        }


        

        /// <summary>
        /// Builds a list of fifteen colour strings in a fixed order and stores it in TuttiIColori.
        /// </summary>
        private void PopolaColori()
        {
            List<string> colori = new List<string>();
            colori.Add("#f44336");
            colori.Add("#e91e63");
            colori.Add("#9c27b0");
            colori.Add("#673ab7");
            colori.Add("#2196f3");
            colori.Add("#03a9f4");
            colori.Add("#00bcd4");
            colori.Add("#009688");
            colori.Add("#4caf50");
            colori.Add("#8bc34a");
            colori.Add("#cddc39");
            colori.Add("#ffeb3b");
            colori.Add("#ffc107");
            colori.Add("#ff9800");
            colori.Add("#ff5722");

            TuttiIColori = colori;
        }



        /// <summary>
        /// Static so any page can call it. The toast shows the given text in black on a fixed
        /// background for 10000 ms, which is 10 seconds.
        /// </summary>
        public static void ShowToastNotification(string Testo)
        {
            var toast = new ToastConfig(Testo);
            toast.SetDuration(10000);
            toast.MessageTextColor = Xamarin.Forms.Color.Black;
            toast.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#C19556"));
            UserDialogs.Instance.Toast(toast);


        }

        /// <summary>
        /// Handles only links whose host ends with the expected domain and whose path has exactly
        /// three segments. For example, path "/BS/hello&amp;world" splits into "/", "BS/" and
        /// "hello&amp;world", which gives type "BS" and shows an alert reading "hello world". Links
        /// of any other type are opened externally.
        /// </summary>
        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            if (uri.Host.EndsWith("barbershop-link.example", StringComparison.OrdinalIgnoreCase) && uri.Segments != null && uri.Segments.Length == 3)
            {
                string type = uri.Segments[1].Replace("/", "");
                string msg = uri.Segments[2];
                if (type == "BS")
                {
                    if (!string.IsNullOrEmpty(msg))
                        Device.BeginInvokeOnMainThread(async delegate
                        {
                            await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert("BS", msg.Replace("&", " "), "ok");
                        });
                }
                else
                    Xamarin.Forms.Device.OpenUri(uri);
            }
        }

        /// <summary>
        /// Posts the client id and device token as JSON, with a function key header. Only a body of
        /// exactly "OK" sets TokenFCMInviato, which stops later unchanged tokens from being resent.
        /// Every outcome, including no connection and caught exceptions, is reported as an
        /// analytics event rather than thrown.
        /// </summary>
        private async Task AddDeviceUser(string deviceID)
        {

            Analytics.TrackEvent("App.xaml.cs | AddDeviceUser");

            if (NetworkCheck.IsInternet())
            {
                Exception error = null;
                string risultato = "";
                try
                {
                    using (var client = new HttpClient())
                    {
                        string baseUrl = "https://functions.example/api/AddDeviceUser";

                        client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTION_KEY");

                        var myContent = new Dictionary<string, string>
                        {
                            { "id", App.ID_ClienteNeutro.ToString() },
                            { "device", deviceID }
                        };

                        var content = new StringContent(JsonConvert.SerializeObject(myContent), Encoding.UTF8, "application/json");

                        HttpResponseMessage response = await client.PostAsync(Settings.Indirizzo(string.Format(baseUrl)), content);
                        // The body is read whatever the status code, and only the exact text "OK"
                        // below counts as success.
                        risultato = await response.Content.ReadAsStringAsync(); //ATTENZIONE, varia in base al codice di risposta!!!
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }



                if (error != null)
                {
                    var properties = new Dictionary<string, string>
                        {
                            { "risultato", "Ci sono stati dei problemi con il collegamento, riprova per favore" }
                        };
                    Analytics.TrackEvent("App.xaml.cs | AddDeviceUser | KO",properties);
                }
                else
                {
                    if (risultato == "OK")
                    {
                        //Ho inserito il token
                        Xamarin.Essentials.Preferences.Set("TokenFCMInviato", true);
                        var properties = new Dictionary<string, string>
                        {
                            { "risultato", "Operazione riuscita" }
                        };
                        Analytics.TrackEvent("App.xaml.cs | AddDeviceUser | OK", properties);
                    }
                    else
                    {
                        var properties = new Dictionary<string, string>
                        {
                            { "risultato", "Ci sono stati dei problemi con l'inserimento, riprova per favore" }
                        };
                        Analytics.TrackEvent("App.xaml.cs | AddDeviceUser | KO", properties);
                    }
                }
            }
            else
            {
                var properties = new Dictionary<string, string>
                        {
                            { "risultato", "Internet non c'è" }
                        };
                Analytics.TrackEvent("App.xaml.cs | AddDeviceUser | KO", properties);
            }



        }


    }
}
