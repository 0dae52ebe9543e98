/*
 * Backs the about screen. The constructor sets all displayed data at once: a display name chosen
 * from App.TipoProfessionista, a version label built from AppInfo, a fixed team collection, and a
 * credits list that gets extra entries on Android. After that, the commands do one of two things.
 * Most open an external app, page or mail composer through Xamarin.Essentials Launcher, and most
 * of those log an App Center Analytics event first. BackCommand instead returns through the
 * injected Prism navigation service. Initialize runs when Prism navigates to the page and only
 * clears IsWaiting. DoToken is the one path that changes shown data later, by overwriting
 * Versione.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.AppCenter.Analytics;
using Evdevio.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evdevio.ViewModels
{
    /// <summary>
    /// Implements IInitialize, so Prism passes the navigation parameters to Initialize. Initialize
    /// ignores those parameters.
    /// </summary>
    public class AboutViewModel : BindableBase, IInitialize
    {
        private List<Credits> _creditsToDisplay;
        private INavigationService _navigationService;
        private ObservableCollection<Persona> _personeInAzienda;
        /// <summary>
        /// These two fields are static, so every AboutViewModel instance shares them. Each new
        /// instance overwrites the version in its constructor, and overwrites the name unless the
        /// professional code hits the default case.
        /// </summary>
        private static string _versione;
        private static string _nomeAppPerProfessionista;
        /// <summary>
        /// Initialize sets this to false, and nothing in this class ever sets it to true.
        /// </summary>
        private bool _iswaiting;
        private bool _isVisibleSito;

        #region Prism commands ------------------------------------------
        /// <summary>
        /// Every command property here is expression-bodied, so each read creates a new
        /// DelegateCommand. The view keeps whichever instance it read when it bound.
        /// </summary>
        public DelegateCommand TokenCommand =>
           new DelegateCommand(DoToken);

        public DelegateCommand InstagramCommand =>
        new DelegateCommand(GoInstagram);

        public DelegateCommand FacebookCommand =>
            new DelegateCommand(GoFacebook);

        public DelegateCommand BackCommand =>
           new DelegateCommand(GoBack);

        public DelegateCommand SitoCommand =>
           new DelegateCommand(GoSito);

        public DelegateCommand EmailCommand =>
           new DelegateCommand(GoEmail);
        #endregion

        #region BindableBase -----------------------------
        /// <summary>
        /// SetProperty raises PropertyChanged only when the value actually changes. Because the
        /// backing field is static, a value left by an earlier instance can already be equal.
        /// </summary>
        public string NomeAppPerProfessionista
        {
            get => _nomeAppPerProfessionista;
            set => SetProperty(ref _nomeAppPerProfessionista, value);
        }

        public ObservableCollection<Persona> PersoneInAzienda
        {
            get => _personeInAzienda;
            set => SetProperty(ref _personeInAzienda, value);
        }

        public bool IsVisibleSito
        {
            get => _isVisibleSito;
            set => SetProperty(ref _isVisibleSito, value);
        }

        public bool IsWaiting
        {
            get => _iswaiting;
            set => SetProperty(ref _iswaiting, value);
        }

        /// <summary>
        /// Backed by the static _versione. A value set through one instance, such as the token
        /// written by DoToken, is what other instances read until a constructor resets it.
        /// </summary>
        public string Versione
        {
            get => _versione;
            set => SetProperty(ref _versione, value);
        }

        /// <summary>
        /// This is a plain List, so Add calls after assignment raise no change notification. Every
        /// Add happens before the constructor returns, so all entries are in place before any
        /// binding can read them.
        /// </summary>
        public List<Credits> CreditsToDisplay
        {
            get => _creditsToDisplay;
            set => SetProperty(ref _creditsToDisplay, value);
        }

        #endregion

        #region Constructor -----------------------------------
        /// <summary>
        /// Reads App.TipoProfessionista only once, at construction. A later change to that code
        /// does not update the displayed name.
        /// </summary>
        public AboutViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            NomeApplicazionePerProfessionista(); // fa partire metodo
            // For example, a VersionString of 1.4 and a BuildString of 27 give "ver 1.4 (27)".
            Versione = "ver " + AppInfo.VersionString + " (" + AppInfo.BuildString + ")"; // Versione e Build

            // Fills a local collection and assigns it once at the end, so the view sees one
            // PropertyChanged for PersoneInAzienda with all seven members already present.
            ObservableCollection<Persona> per = new ObservableCollection<Persona>();
            per.Add(new Persona() { Image = "anna.png", Nome = "Anna", Lavoro = "CEO" });
            per.Add(new Persona() { Image = "bruno.png", Nome = "Bruno", Lavoro = "Sales Manager" });
            per.Add(new Persona() { Image = "carla.png", Nome = "Carla", Lavoro = "Web Developer" });
            per.Add(new Persona() { Image = "dario.png", Nome = "Dario", Lavoro = "Marketing Specialist" });
            per.Add(new Persona() { Image = "elena.png", Nome = "Elena", Lavoro = "Graphics Designer" });
            per.Add(new Persona() { Image = "fabio.png", Nome = "Fabio", Lavoro = "Junior Developer" });
            per.Add(new Persona() { Image = "gina.png", Nome = "Gina", Lavoro = "Developer" });
            PersoneInAzienda = per;

            // Entries keep their insertion order. The same Object value can appear several times
            // with different names, and nothing sorts the list or removes duplicates.
            CreditsToDisplay = new List<Credits>();
            CreditsToDisplay.Add(new Credits() { Object = "Icona", Name = "Ugo Ferri" });
            CreditsToDisplay.Add(new Credits() { Object = "Beta tester", Name = "Piero, Sandro" });
            CreditsToDisplay.Add(new Credits() { Object = "ChatBot", Name = "Tito Bassi" });
            CreditsToDisplay.Add(new Credits() { Object = "Absence", Name = "Sam Walker, GB" });
            CreditsToDisplay.Add(new Credits() { Object = "Add event", Name = "Iconsphere" });
            CreditsToDisplay.Add(new Credits() { Object = "Back", Name = "Ravi Mehta" });
            CreditsToDisplay.Add(new Credits() { Object = "Birthday Cake", Name = "i cons, US" });
            CreditsToDisplay.Add(new Credits() { Object = "Camera", Name = "Iconfellow, GB" });
            CreditsToDisplay.Add(new Credits() { Object = "Cart", Name = "Icon Lauk, ID" });
            CreditsToDisplay.Add(new Credits() { Object = "Chatbot", Name = "Louis Martin, FR" });
            CreditsToDisplay.Add(new Credits() { Object = "Check", Name = "Cahaya Malam, ID" });
            CreditsToDisplay.Add(new Credits() { Object = "Check", Name = "Pixeljo, ID" });
            CreditsToDisplay.Add(new Credits() { Object = "Close", Name = "Icon Depot, IN" });
            CreditsToDisplay.Add(new Credits() { Object = "Documents", Name = "Ivan Petrov, RU" });
            CreditsToDisplay.Add(new Credits() { Object = "Down", Name = "Oleg Smirnov, RU" });
            CreditsToDisplay.Add(new Credits() { Object = "Down2", Name = "Louis Martin, FR" });
            CreditsToDisplay.Add(new Credits() { Object = "Enter", Name = "Nguyễn Văn An, VN" });
            CreditsToDisplay.Add(new Credits() { Object = "Exit", Name = "Erik Olsen, US" });
            CreditsToDisplay.Add(new Credits() { Object = "FaceID", Name = "Min Ji Park, KR" });
            CreditsToDisplay.Add(new Credits() { Object = "Friends", Name = "Arun" });
            CreditsToDisplay.Add(new Credits() { Object = "Garbage", Name = "Ruby Hart" });
            CreditsToDisplay.Add(new Credits() { Object = "Graph", Name = " Vectorstall, PK" });
            CreditsToDisplay.Add(new Credits() { Object = "Graph", Name = "Glyphon " });
            CreditsToDisplay.Add(new Credits() { Object = "Graph", Name = "Mason" });
            CreditsToDisplay.Add(new Credits() { Object = "Graph", Name = "Pieter De Smet, BE" });
            CreditsToDisplay.Add(new Credits() { Object = "Graph", Name = "Lintas, ID" });
            CreditsToDisplay.Add(new Credits() { Object = "Greeting", Name = "Creative Stall, PK" });
            CreditsToDisplay.Add(new Credits() { Object = "Help", Name = "Trident" });
            CreditsToDisplay.Add(new Credits() { Object = "Image", Name = "John Carter, US" });
            CreditsToDisplay.Add(new Credits() { Object = "Info", Name = "Frank, US" });
            CreditsToDisplay.Add(new Credits() { Object = "Key", Name = "Eagle Eye" });
            CreditsToDisplay.Add(new Credits() { Object = "List Numbered", Name = "Jonas Weber, DE" });
            CreditsToDisplay.Add(new Credits() { Object = "List", Name = "Louis Martin, FR" });
            CreditsToDisplay.Add(new Credits() { Object = "List2", Name = "Pavel Orlov, RU" });
            CreditsToDisplay.Add(new Credits() { Object = "Lock", Name = "Руслан Волков, RU" });
            CreditsToDisplay.Add(new Credits() { Object = "Megaphone", Name = "Dirk Hoffmann, DE" });
            CreditsToDisplay.Add(new Credits() { Object = "Mobile", Name = "Sari, ID" });
            CreditsToDisplay.Add(new Credits() { Object = "Money", Name = "Karim Rahman, BD" });
            CreditsToDisplay.Add(new Credits() { Object = "Note", Name = "Rose Alice Design" });
            CreditsToDisplay.Add(new Credits() { Object = "Notification", Name = "Juraj Novak, SK" });
            CreditsToDisplay.Add(new Credits() { Object = "Password", Name = "Pablo Gomez, ES" });
            CreditsToDisplay.Add(new Credits() { Object = "Plus", Name = "Vikram K P, IN" });
            CreditsToDisplay.Add(new Credits() { Object = "Profile", Name = "Humantech, ID" });
            CreditsToDisplay.Add(new Credits() { Object = "QRcode", Name = "Budi Santoso, ID" });
            CreditsToDisplay.Add(new Credits() { Object = "Rating", Name = "Boris Lavin" });
            CreditsToDisplay.Add(new Credits() { Object = "Refresh", Name = "Nodrift" });
            CreditsToDisplay.Add(new Credits() { Object = "Sale", Name = "Three Six Five" });
            CreditsToDisplay.Add(new Credits() { Object = "Salon chair", Name = "Vectors Market" });
            CreditsToDisplay.Add(new Credits() { Object = "Scissors", Name = "Freepik" });
            CreditsToDisplay.Add(new Credits() { Object = "Send", Name = "Owen Price" });
            CreditsToDisplay.Add(new Credits() { Object = "Settings", Name = "Owen Price" });
            CreditsToDisplay.Add(new Credits() { Object = "Settings", Name = "Omar Said" });
            CreditsToDisplay.Add(new Credits() { Object = "Settings", Name = "Focus" });
            CreditsToDisplay.Add(new Credits() { Object = "Share", Name = "Artem Belov, RU" });
            CreditsToDisplay.Add(new Credits() { Object = "SMS", Name = "Luka Zupan" });
            CreditsToDisplay.Add(new Credits() { Object = "Star", Name = "Ibrandify, PK" });
            CreditsToDisplay.Add(new Credits() { Object = "Tag", Name = "By Xicons.co, IT" });
            CreditsToDisplay.Add(new Credits() { Object = "Team", Name = "Tom Hill, GB" });
            CreditsToDisplay.Add(new Credits() { Object = "Time", Name = "Maya R., US" });
            CreditsToDisplay.Add(new Credits() { Object = "Tips", Name = "Louis Martin, FR" });
            CreditsToDisplay.Add(new Credits() { Object = "TouchID", Name = "Kevin Tan" });
            CreditsToDisplay.Add(new Credits() { Object = "User", Name = "Jade Moss, US" });
            CreditsToDisplay.Add(new Credits() { Object = "User2", Name = "Lars Lindqvist, SE" });

            // Compares against the platform name string. On any other platform the three entries
            // below are left out, so the list has three fewer items.
            if (Device.RuntimePlatform == "Android")
            {
                // Vediamo se sono SU ANDROID
                CreditsToDisplay.Add(new Credits() { Object = "PayPal", Name = "@paydev_one" });
                CreditsToDisplay.Add(new Credits() { Object = "PayPal", Name = "@paydev_two" });
                CreditsToDisplay.Add(new Credits() { Object = "PayPal", Name = "@paydev_three" });
            }
        }
        #endregion

        #region Metodi -----------------------------------------
        /// <summary>
        /// Maps the two-letter professional code to one of three display names, with several codes
        /// sharing a name. A null or unknown code falls to default and sets nothing, so the shared
        /// static field keeps its previous value, or null if none was ever set.
        /// </summary>
        private void NomeApplicazionePerProfessionista()
        {
            switch (App.TipoProfessionista)
            {
                case "BA":
                    NomeAppPerProfessionista = "BARBERSHOP APP";
                    break;

                case "PA":
                case "ES":
                case "NA":
                case "BC":
                    NomeAppPerProfessionista = "PERMEAPP.IT";
                    break;

                case "RI":
                case "AL":
                    NomeAppPerProfessionista = "MANAGELY.APP";
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Replaces the version label with App.TokenFCM, which also affects other instances because
        /// the field is static. The label keeps showing the token until a new instance is
        /// constructed.
        /// </summary>
        public void DoToken()
        {
            Versione = App.TokenFCM;
        }

        private void GoFacebook()
        {
            // First tries the app's custom URI scheme. The web address in the catch is used only
            // when this call throws.
            try
            {
                Launcher.OpenAsync(new Uri("fb://page/salonpage/"));
            }
            catch (Exception)
            {
                // Se non azzecca il link, apre il link in safari
                Launcher.OpenAsync(new Uri("https://www.facebook.com/salonpage/"));
            }
        }

        /// <summary>
        /// Link Instagram
        /// </summary>
        public void GoInstagram()
        {
            // The event is logged before any launch attempt, so it is recorded even when opening
            // the app throws.
            Analytics.TrackEvent("About | GoInstagram");
            // Follows the same app-scheme-first, web-fallback pattern as GoFacebook.
            var instagramUrl = "instagram://user?username=salon_profile";
            try
            {
                Launcher.OpenAsync(new Uri(instagramUrl));
            }
            catch (Exception)
            {
                // Se non azzecca il link, apre il link in safari
                Launcher.OpenAsync(new Uri("https://www.instagram.com/salon_profile/"));
            }
        }

        private void GoBack()
        {
            // The GoBackAsync task is not awaited, so the command returns immediately and the
            // navigation result is ignored.
            _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Apre il sito
        /// </summary>
        public void GoSito()
        {
            // Logs the event before launching, as GoInstagram does. The address opens in the
            // device's default browser.
            Analytics.TrackEvent("About | GoSito");
            Launcher.OpenAsync(new Uri("https://www.salon-site.example/"));
        }

        /// <summary>
        /// Link Email 
        /// </summary>
        public void GoEmail()
        {
            // A mailto URI makes the platform open a mail composer with the recipient already
            // filled in.
            Analytics.TrackEvent("About | GoEmail");
            Launcher.OpenAsync(new Uri("mailto:info@salon-site.example"));
        }
        #endregion

        #region INavigation -----------------------------------------
        /// <summary>
        /// Does nothing, so leaving the page does not clear or change any of this view model's
        /// data.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// The navigation parameters are not read; the only effect is clearing IsWaiting.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            IsWaiting = false;
        }
        #endregion
    }
}
