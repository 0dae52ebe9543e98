/*
 * Loads the client's messages from the server whenever the tab becomes active and marks the ones
 * already read using ids kept in Preferences. It shows them newest first, and opening one marks it
 * read, saves the id lists and shows it in an alert. A notification id passed at navigation is
 * opened after the next load and then forgotten.
 */
using Evdevio.Helpers;
using Evdevio.Models;
using Evdevio.Resources;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Prism.Navigation;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evdevio.ViewModels
{
    // The tab of Profilo with the shop's messages to the client; a push "NotificaPush" opens it on its message (id_notifica).
    public class ProfiloMessaggiViewModel : ChildBaseViewModel, IInitialize
    {
        INavigationService _navigationService;

        private string _vaiA;

        /// <summary>
        /// The id of a message to open after the next load; 0 means none.
        /// </summary>
        private int _idNotifica;

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        /// <summary>
        /// Each read builds a new command, and Await starts the work without blocking and routes
        /// its errors to the default handler.
        /// </summary>
        public DelegateCommand RefreshCommand => new DelegateCommand(() => LeggiMessaggi().Await());

        public DelegateCommand<Messaggio> SelectItemCommand => new DelegateCommand<Messaggio>(m => ApriMessaggio(m).Await());

        bool _iswaiting;
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }

        private ObservableCollection<Messaggio> _listaDaVisualizzare = new ObservableCollection<Messaggio>();
        public ObservableCollection<Messaggio> ListaDaVisualizzare
        {
            get { return _listaDaVisualizzare; }
            set { SetProperty(ref _listaDaVisualizzare, value); }
        }

        public ProfiloMessaggiViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // The list reloads on every activation rather than once, and Destroy removes this
            // handler. IsActiveChanged also fires on deactivation, which HandleIsActiveTrue
            // ignores.
            this.IsActiveChanged += HandleIsActiveTrue;
        }

        public void Initialize(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("VaiA"))
            {
                _vaiA = parameters["VaiA"].ToString();
            }
            if (parameters.ContainsKey("id_notifica"))
            {
                _idNotifica = Convert.ToInt32(parameters["id_notifica"]);
            }
        }

        private void HandleIsActiveTrue(object sender, EventArgs e)
        {
            if (IsActive)
                LeggiMessaggi().Await();
        }

        public override void Destroy()
        {
            this.IsActiveChanged -= HandleIsActiveTrue;
        }

        async Task LeggiMessaggi()
        {
            Analytics.TrackEvent("ProfiloMessaggi | LeggiMessaggi");
            // Without internet it only shows an alert and returns, leaving the list and IsWaiting
            // as they were.
            if (!NetworkCheck.IsInternet())
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Internet, AppResources.AlertMsgInternet, AppResources.AlertOK);
                return;
            }

            IsWaiting = true;

            string risultato = "";
            Exception error = null;

            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    string URI = "https://functions.example/api/ListaMessaggi";
                    client.DefaultRequestHeaders.Add("x-functions-key", "<functions-key>");

                    var values = new Dictionary<string, string>();
                    // The body is a JSON object with the key "id" and the client id as a string.
                    values.Add("id", App.ID_Cliente.ToString());

                    var json = JsonConvert.SerializeObject(values);
                    var content = new System.Net.Http.StringContent(json, System.Text.Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(Settings.Indirizzo(String.Format(URI)), content);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            // IsWaiting is cleared before the error check, so the indicator also stops when the
            // request fails.
            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("ProfiloMessaggi | LeggiMessaggi | KO");
                // On failure the device vibrates and the previous list stays as it was.
                Vibration.Vibrate();
                return;
            }

            // A JSON null body gives null, which is replaced by an empty list; each Letto is then
            // set from the stored read ids.
            var messaggi = JsonConvert.DeserializeObject<List<Messaggio>>(risultato) ?? new List<Messaggio>();
            var letti = ElencoMessaggiLetti();
            foreach (var messaggio in messaggi)
            {
                messaggio.Letto = letti.Contains(messaggio.ID);
            }
            // The list is replaced with a new collection, so SetProperty notifies the binding.
            ListaDaVisualizzare = new ObservableCollection<Messaggio>(messaggi.OrderByDescending(m => m.DataOra));
            // The lists are saved right after loading, so new messages count as unread before any
            // is opened.
            ScriviElenchiMessaggi();

            var daAprire = ListaDaVisualizzare.FirstOrDefault(m => m.ID == _idNotifica);
            // _idNotifica is reset before opening, so a later refresh does not reopen the same
            // message; an id that is not in the list is dropped as well.
            _idNotifica = 0;
            if (daAprire != null)
            {
                await ApriMessaggio(daAprire);
            }
        }

        async Task ApriMessaggio(Messaggio messaggio)
        {
            Analytics.TrackEvent("ProfiloMessaggi | ApriMessaggio");
            messaggio.Letto = true;
            // The lists are saved before the alert is awaited, so the message is stored as read as
            // soon as it is chosen.
            ScriviElenchiMessaggi();
            await Application.Current.MainPage.DisplayAlert(messaggio.Titolo, messaggio.Testo, AppResources.AlertOK);
        }

        // The ids of the messages read and not yet read, as MainPageViewModel reads them for the red dot on "Profilo".
        void ScriviElenchiMessaggi()
        {
            // Union keeps ids read earlier even when they are gone from the server list, and it
            // drops duplicates. For example, stored "3|5" plus read ids 5 and 8 gives "3|5|8".
            var letti = ElencoMessaggiLetti().Union(ListaDaVisualizzare.Where(m => m.Letto).Select(m => m.ID));
            Preferences.Set("ElencoMessaggiLetti", string.Join("|", letti));
            // This list is rewritten in full each time, so it holds only the unread messages of
            // the current list.
            Preferences.Set("ElencoMessaggiNonLetti", string.Join("|", ListaDaVisualizzare.Where(m => !m.Letto).Select(m => m.ID)));
        }

        static List<int> ElencoMessaggiLetti()
        {
            // An empty or missing entry gives an empty list, and RemoveEmptyEntries skips empty
            // parts such as the one in "3||5".
            return Preferences.Get("ElencoMessaggiLetti", "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
        }

        public void GoBack()
        {
            App._profiloTapped = false;
            if (String.IsNullOrEmpty(_vaiA))
            {
                // Navigation runs through Await, so GoBack returns at once and navigation errors
                // go to the default handler.
                _navigationService.NavigateAsync("MainPage").Await();
            }
            else
                _navigationService.NavigateAsync(_vaiA).Await();
        }
    }
}
