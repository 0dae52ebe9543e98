/*
 * Runs the date step of a multi-step booking flow. Initialize reads the navigation parameters,
 * marks the current step as active, and fills ListaGiorni with day choices, either from a tagged
 * string returned by a server endpoint or by asking the server about each day in turn. Picking an
 * entry through SelectItemCommand either opens a date-picker popup or goes to GoNext, which checks
 * the date against the last bookable date and moves on to the page that App.OrdinePrenotazione
 * selects. The step list passed between pages is indexed by App.NStepPrenotazione, which GoNext
 * increments and GoBack decrements.
 */
using Acr.UserDialogs;
using Evdevio.Helpers;
using Evdevio.Models;
using Evdevio.Resources;
using Evdevio.Views;
using MonkeyCache;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Evdevio.ViewModels
{
    /// <summary>
    /// Implements ILoaderInterface by forwarding Show and Hide to the implementation that
    /// DependencyService resolves, so other code can treat this view model as a loader.
    /// </summary>
    public class PrenotaDataViewModel : BindableBase, IInitialize, ILoaderInterface
    {
        INavigationService _navigationService;
        DelegateCommand<Giorno> _selItemCommand;
        bool _iswaiting;
        bool _sceltaPostazioneConFoto = false;
        DateTime _firstDate; // quando esiste una prestazione con più passaggi (es. colore + taglio), dobbiamo prendere la prima disponibilità in ordine di tempo per la prestazione/postazione e farla diventare la prima data sperata
        /// <summary>
        /// Comes from the "ID_ClienteCheStaPrenotando" parameter and stays 0 if that parameter is
        /// absent; it is sent to the server as id_cliente.
        /// </summary>
        int _ID_ClienteCheStaPrenotando;
        string _ultimaDisponibilita;
        string _Nome_ClienteCheStaPrenotando;
        /// <summary>
        /// The page name GoBack navigates to. It is null until Initialize reads "TornaA", and
        /// GoNext passes it on to the next page unchanged.
        /// </summary>
        string _tornaA;
        Prestazione _prestazioneDaPrenotazione;
        /// <summary>
        /// Replaced in Initialize by the collection passed in "Prestazioni"; Initialize leaves the
        /// page when it is empty, so later code can read element 0 and join the IDs.
        /// </summary>
        ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        Postazione postazioneScelta; // se il cliente sceglie una prestazione ed una postazione, la postazione va passata alle pagine successive
        /// <summary>
        /// Starts as an empty collection, so the null checks below are false only when a null was
        /// passed as "elencoPP".
        /// </summary>
        ObservableCollection<Postazione> elencoPP = new ObservableCollection<Postazione>();
        ObservableCollection<Step> _listaStepsDaVisualizzare;
        ObservableCollection<Giorno> _listaGiorni;

        /// <summary>
        /// A new command is built on every read, unlike SelectItemCommand, which is created once
        /// and cached.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand<Giorno> SelectItemCommand
        => _selItemCommand ?? (_selItemCommand = new DelegateCommand<Giorno>(SceltaEffettuata));

        /// <summary>
        /// Not used on this page; it is read from the parameters and handed on to every page this
        /// one navigates to.
        /// </summary>
        public bool SceltaPostazioneConFoto
        {
            get { return _sceltaPostazioneConFoto; }
            set { SetProperty(ref _sceltaPostazioneConFoto, value); }
        }

        public ObservableCollection<Giorno> ListaGiorni

        {
            get { return _listaGiorni; }
            set
            {
                SetProperty(ref _listaGiorni, value);
            }
        }
        public ObservableCollection<Step> ListaStepsDaVisualizzare

        {
            get { return _listaStepsDaVisualizzare; }
            set
            {
                SetProperty(ref _listaStepsDaVisualizzare, value);
            }
        }
        /// <summary>
        /// True only while LeggiDateDisponibili2 is waiting for the HTTP reply; it is reset after
        /// the reply or a caught error.
        /// </summary>
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set
            {
                SetProperty(ref _iswaiting, value);
            }
        }
        /// <summary>
        /// Text of the "you can book until" label, built from the last bookable date in long format
        /// with the day name and month name.
        /// </summary>
        public string UltimaDisponibilita
        {
            get { return _ultimaDisponibilita; }
            set { SetProperty(ref _ultimaDisponibilita, value); }
        }
        // we must inject the navigation interface and assign it to the property that it's created for this function
        public PrenotaDataViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Created here so ChiediDateDisponibili and the simplified loader can clear it and add
            // to it without a null check.
            ListaGiorni = new ObservableCollection<Giorno>();

        }

        /// <summary>
        /// The picked entry is told apart by its text: an entry whose Descrizione equals the
        /// localized "choose another date" label opens the popup, and any other entry carries its
        /// own Data into GoNext.
        /// </summary>
        private async void SceltaEffettuata(Giorno paramData)
        {
            if (paramData.Descrizione == AppResources.ScegliUnAltraData)
            {
                NavigationParameters nav = new NavigationParameters();
                nav.Add("Prestazioni", ElencoPrestazioni);
                if (postazioneScelta != null)
                {
                    nav.Add("Postazione", postazioneScelta);
                }
                nav.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                nav.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                nav.Add("step", ListaStepsDaVisualizzare);
                nav.Add("SceltaPostazioneConFoto", SceltaPostazioneConFoto);

                // Reads the last bookable date before navigating, so the popup gets its range as
                // MinDate (today) and MaxDate (this value) and does not need to load it.
                DateTime dataUltimaDisponibilita = await LeggiInformazioniMancanti.LeggiDataUltimaDisponibilita(""); // imposta data ultima disponibilità

                nav.Add("MinDate", DateTime.Today);
                nav.Add("MaxDate", dataUltimaDisponibilita); // glielo passo, così la pagina carica più velocemente
                if (elencoPP != null)
                {
                    nav.Add("Periodica", false);
                    nav.Add("elencoPP", elencoPP);
                }
                // Tells the popup to come back here on cancel and to go to PrenotaOra once a date
                // is picked.
                nav.Add("TornaA", "PrenotaData");
                nav.Add("VaiA", "PrenotaOra");
                Show("un attimo...");

                _navigationService.NavigateAsync("PopUpSceltaData", nav).Await();




            }
            else
            {
                GoNext(paramData.Data, paramData.Descrizione);
            }
        }

        /// <summary>
        /// Resets the current step's badge (white, half opacity, empty text) before decrementing
        /// the counter, so the previous page finds the counter on its own step.
        /// </summary>
        public void GoBack()
        {
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (System.Drawing.Color)Color.White;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5F;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";

            App.NStepPrenotazione--;

            NavigationParameters nav = new NavigationParameters();
            nav.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            nav.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            nav.Add("step", ListaStepsDaVisualizzare);
            nav.Add("Prestazioni", ElencoPrestazioni);
            nav.Add("SceltaPostazioneConFoto", SceltaPostazioneConFoto);


            // nav2 is the same object as nav, not a copy, so both names add to one parameter set.
            NavigationParameters nav2 = nav;
            if (elencoPP != null)
            {
                // non è periodica, ma è per riselezionare la prestazione dalla cronologia, nelle pagine successive devo mostrare tutto l'elenco
                nav2.Add("Periodica", false);
                nav2.Add("elencoPP", elencoPP);
            }

            // With no "TornaA" parameter, going back defaults to the "Prenota" page.
            if (_tornaA == null) _tornaA = "Prenota";

            _navigationService.NavigateAsync(_tornaA, nav2);
        }

        /// <summary>
        /// Compares the date with the last bookable date. If it is valid, it writes the step label,
        /// advances the step counter and builds the parameters, then navigates according to
        /// App.OrdinePrenotazione.
        /// </summary>
        public async void GoNext(DateTime _bookingDate, string Descrizione)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaData | GoNext");

            Show("un attimo...");

            DateTime dataUltimaDisponibilita = await LeggiInformazioniMancanti.LeggiDataUltimaDisponibilita(""); // imposta data ultima disponibilità

            // Only the date parts are compared. A date one day past the last availability shows
            // the alert and keeps the page, and the step counter is left unchanged.
            if (_bookingDate.Date > dataUltimaDisponibilita.Date)
            {
                Vibration.Vibrate();

                Hide();
                await App.Current.MainPage.DisplayAlert(AppResources.VerificaDati, AppResources.DataNonMaggioreDallUltimaDisponibile, AppResources.AlertOK);
            }
            else
            {
                string descr = Descrizione;

                // A label that contains a space, such as the long-format first-date entry, is
                // shortened to day/month for the step badge; a label with no space is kept as it
                // is.
                if (descr.Contains(" ")) descr = _bookingDate.ToString("dd/MM");
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = descr;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5F;

                // Incremented after the current step is labelled, so the code below and the next
                // page work on the following step.
                App.NStepPrenotazione++;


                NavigationParameters nav = new NavigationParameters();
                nav.Add("Prestazioni", ElencoPrestazioni);
                nav.Add("Data", _bookingDate);
                nav.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                nav.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                nav.Add("step", ListaStepsDaVisualizzare);
                nav.Add("TornaA", _tornaA);
                nav.Add("SceltaPostazioneConFoto", SceltaPostazioneConFoto);

                if (postazioneScelta != null)
                {
                    nav.Add("Postazione", postazioneScelta);
                }
                if (elencoPP != null)
                {
                    nav.Add("elencoPP", elencoPP);
                }

                Show("un attimo...");

                // An empty value or "COCHQUOR" goes straight to the time page, and "COQUCHOR" goes
                // through the station choice first. Other values do not navigate.
                if (App.OrdinePrenotazione == "" || App.OrdinePrenotazione == "COCHQUOR")
                {
                    await _navigationService.NavigateAsync("PrenotaOra", nav);
                }
                else if (App.OrdinePrenotazione == "COQUCHOR")
                {
                    // With exactly one station, the station step is filled in here (index already
                    // advanced), and a fresh Postazione copy with its ID, description and colour
                    // is passed on, so the selection page is skipped.
                    if (elencoPP.Count == 1) // una sola postazione, sono prenotazioni periodiche che devono essere fatte alla stessa ora e quindi passale di seguito
                    {
                        ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = elencoPP[0].Descrizione;
                        ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (System.Drawing.Color)(Color)Application.Current.Resources["PrimaryColor"];

                        Postazione pos = new Postazione();
                        pos.ID = elencoPP[0].ID;
                        pos.Descrizione = elencoPP[0].Descrizione;
                        pos.Colore = elencoPP[0].Colore;
                        nav.Add("Postazione", pos);


                        Show("un attimo...");


                        await _navigationService.NavigateAsync("PrenotaOra", nav);
                    } else
                    {
                        // With several stations, the list is passed to the selection page along
                        // with the title text "Scegli".
                        nav.Add("elencoPP", elencoPP);
                        nav.Add("titolo", "Scegli");

                        await _navigationService.NavigateAsync("PrenotaSceltaPostazione", nav);
                    }
                }
            }
        }

        /// <summary>
        /// Expects a string of bracketed tokens: [Today], [Tomorrow] and [DayAfterTomorrow] add
        /// fixed entries; [FirstDate|...] adds one dated entry; [Suggested|...] flags entries
        /// already added; [LastDate|d|m|y] sets and caches the last bookable date.
        /// </summary>
        async Task ChiediDateDisponibili()
        {

            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaData | ChiediDateDisponibili");

            if (ListaGiorni.Count > 0) ListaGiorni.Clear();

            string sdate = await LeggiDateDisponibili();

            // An empty string comes back after retries run out or a non-transient error occurs. In
            // that case the list stays empty, without even the "choose another date" entry, and
            // UltimaDisponibilita is left untouched.
            if (sdate != "")
            {
                // Data uses DateTime.Now, so these entries carry the current time of day as well
                // as the date.
                if (sdate.Contains("[Today]")) ListaGiorni.Add(new Giorno() { Descrizione = AppResources.Oggi, Data = DateTime.Now, ColoreDescrizione = Color.White, ColoreBoxView = Color.White });
                if (sdate.Contains("[Tomorrow]")) ListaGiorni.Add(new Giorno() { Descrizione = AppResources.Domani, Data = DateTime.Now.AddDays(1), ColoreDescrizione = Color.White, ColoreBoxView = Color.White });
                if (sdate.Contains("[DayAfterTomorrow]")) ListaGiorni.Add(new Giorno() { Descrizione = AppResources.DopoDomaniDiffFormattato, Data = DateTime.Now.AddDays(2), ColoreDescrizione = Color.White, ColoreBoxView = Color.White });

                if (sdate.Contains("[FirstDate|"))
                {

                    int annoTrovato = 0;
                    int meseTrovato = 0;
                    int giornoTrovato = 0;

                    // The fixed offsets assume the string starts with "[FirstDate|" (11
                    // characters): a four-digit year at 11, then after one separator a two-digit
                    // month at 16, then after another a two-digit day at 19.
                    int.TryParse(sdate.Substring(11, 4), out annoTrovato);
                    int.TryParse(sdate.Substring(16, 2), out meseTrovato);
                    int.TryParse(sdate.Substring(19, 2), out giornoTrovato);

                    // A failed parse leaves 0, so a token at another position or with other field
                    // widths adds no entry instead of a wrong one.
                    if (annoTrovato > 0 && meseTrovato > 0 && giornoTrovato > 0)
                    {
                        DateTime dataPrimaDisponibilita = new DateTime(annoTrovato, meseTrovato, giornoTrovato);

                        _firstDate = dataPrimaDisponibilita; // quando esiste una prestazione con più passaggi (es. colore + taglio), dobbiamo prendere la prima disponibilità in ordine di tempo per la prestazione/postazione e farla diventare la prima data sperata


                        // "{0:D}" is the culture's long date pattern. Its text usually contains
                        // spaces, which GoNext turns into the short day/month form.
                        ListaGiorni.Add(new Giorno() { Descrizione = string.Format("{0:D}", _firstDate), Data = _firstDate, ColoreDescrizione = Color.White, ColoreBoxView = Color.White });
                    }
                }

                // Added after all dated entries, so it is last before any flags are set. It has no
                // Data, so it keeps DateTime's default value.
                ListaGiorni.Add(new Giorno() { Descrizione = AppResources.ScegliUnAltraData, ColoreDescrizione = Color.White, ColoreBoxView = Color.White });


                // Flags are matched by "|Name]" suffixes, so "|Tomorrow]" does not match inside
                // "|DayAfterTomorrow]". Entries are found by their localized text and are flagged
                // only if their own token added them above.
                if (sdate.Contains("[Suggested|"))
                {
                    if (sdate.Contains("|DayAfterTomorrow]"))
                    {
                        var ggg = ListaGiorni.FirstOrDefault(x => x.Descrizione == AppResources.DopoDomaniDiffFormattato);
                        if (ggg != null)
                            ggg.Suggerito = true;
                    }

                    if (sdate.Contains("|Tomorrow]"))
                    {
                        var ggg = ListaGiorni.FirstOrDefault(x => x.Descrizione == AppResources.Domani);
                        if (ggg != null)
                            ggg.Suggerito = true;
                    }

                    if (sdate.Contains("|Today]"))
                    {
                        var ggg = ListaGiorni.FirstOrDefault(x => x.Descrizione == AppResources.Oggi);
                        if (ggg != null)
                            ggg.Suggerito = true;
                    }

                }

                // Starting value for the label; a [LastDate|...] token below overrides it.
                DateTime nDataUltimaDisponibilita = await LeggiInformazioniMancanti.LeggiDataUltimaDisponibilita(""); // imposta data ultima disponibilità

                if (sdate.Contains("[LastDate|"))
                {
                    int nPos = 0;
                    int chiusuraPos = 0;

                    string sIniziale = "[LastDate|";

                    nPos = sdate.IndexOf(sIniziale);

                    if (nPos > -1)
                    {
                        chiusuraPos = sdate.IndexOf("]", nPos + 1);

                        if (nPos > -1)
                        {
                            string[] valori;
                            // Takes the text between "[LastDate|" and the next "]" and splits it
                            // on '|'. The order is day, month, year, the reverse of the FirstDate
                            // token.
                            valori = sdate.Substring(nPos + sIniziale.Length, chiusuraPos - nPos - sIniziale.Length).Split('|');

                            int annoTrovato = 0;
                            int meseTrovato = 0;
                            int giornoTrovato = 0;

                            // For example, content "15|6|<year>" splits into three parts, giving
                            // day 15 and month 6, with the year from the third part.
                            if (valori.Length > 0) int.TryParse(valori[0], out giornoTrovato);
                            if (valori.Length > 0) int.TryParse(valori[1], out meseTrovato);
                            if (valori.Length > 1) int.TryParse(valori[2], out annoTrovato);

                            nDataUltimaDisponibilita = new DateTime(annoTrovato, meseTrovato, giornoTrovato);


                            // imposta data ultima disponibilità
                            string sKey;

                            sKey = "LeggiDataUltimaDisponibile" + "|" +
                                    "B" + App.ID_Barbiere + "|";

                            // Caches the date for seven days under a key built from the barber ID.
                            // The stored text is year|month|day, the reverse of the token's order.
                            Barrel.Current.Add(key: sKey, data: annoTrovato.ToString() + "|" + meseTrovato.ToString() + "|" + giornoTrovato.ToString(), expireIn: TimeSpan.FromDays(7));
                        }
                    }
                }

                // In the simplified path this text is built from literal Italian instead of
                // AppResources.
                UltimaDisponibilita = AppResources.PuoiPrenotareFinoA + " " + nDataUltimaDisponibilita.ToString("ddd dd MMMM yyyy");
            }

        }
        /// <summary>
        /// Polly retries only on WebException, HttpRequestException and TimeoutException, up to 5
        /// times, waiting 2^attempt seconds: 2, 4, 8, 16 and 32, so 62 seconds over six attempts.
        /// Whatever still fails ends in the catch and returns "".
        /// </summary>
        async Task<string> LeggiDateDisponibili()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaData | LeggiDateDisponibili");

            int retryCount = 5;
            try
            {
                return await Policy.Handle<System.Net.WebException>()
                                   .Or<HttpRequestException>()
                                   .Or<TimeoutException>().WaitAndRetryAsync(retryCount, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))).ExecuteAsync(async () =>
                                   {
                                       return await LeggiDateDisponibili2();
                                   });
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Posts JSON with id_cliente, the pipe-joined service IDs, the optional id_postazione and
        /// the client's current moment, and returns the raw reply text.
        /// </summary>
        async Task<string> LeggiDateDisponibili2()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaData | LeggiDateDisponibili2");

            IsWaiting = true;

            string sresult = "";

            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    string url = "https://booking-functions.example/api/ChiediDateDisponibili";

                    client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTIONS_KEY");

                    var values = new Dictionary<string, string>();

                    values.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());

                    var sb = new StringBuilder();

                    // Joins the service IDs with a trailing pipe; for example, IDs 4 and 9 give
                    // "4|9|", and the next line trims that to "4|9".
                    ElencoPrestazioni.Select(s => new { s.ID}).ToList().ForEach(s => { sb.Append(s.ID + "|"); });

                    // Needs at least one service, otherwise Remove gets a start index of -1.
                    // Initialize leaves the page before this is reached when the list is empty.
                    sb.Remove(sb.Length - 1, 1); // elimina ultimo carattere |
                    values.Add("prestazioni", sb.ToString());
                    
                    if (postazioneScelta != null)
                    {
                        values.Add("id_postazione", postazioneScelta.ID.ToString());

                    }

                    // invia anche la data e l'ora corrente del cliente, in modo che il server possa eliminarle dalla lista da suggerire
                    sb.Clear();
                    // Sends year|month|day|hour|minute without zero padding; 9:05 on any day ends
                    // in "9|5".
                    sb.Append(DateTime.Today.Year.ToString() + "|");
                    sb.Append(DateTime.Today.Month.ToString() + "|");
                    sb.Append(DateTime.Today.Day.ToString() + "|");
                    sb.Append(DateTime.Now.Hour.ToString() + "|");
                    sb.Append(DateTime.Now.Minute.ToString());

                    values.Add("momentoattuale", sb.ToString());

                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(Settings.Indirizzo(string.Format(url)), content);
                    // A non-success status throws HttpRequestException, which the catch stores and
                    // the code below rethrows so that Polly retries.
                    response.EnsureSuccessStatusCode();

                    sresult = await response.Content.ReadAsStringAsync();

                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            IsWaiting = false;

            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaData | ChiediDateDisponibili | KO");

                Vibration.Vibrate();
                // Rethrows only the transient kinds the retry policy handles; any other error
                // becomes an empty result with no retry.
                if (error is HttpRequestException || error is System.Net.WebException || error is TimeoutException) throw error;
                return "";
            }
            else
            {
                return sresult;
            }
        }
        /// <summary>
        /// Walks forward one day at a time from today up to the last bookable date, asking
        /// ContaDisponibilita about each day. It stops after three available days or when the
        /// network drops, then appends the "choose another date" entry.
        /// </summary>
        async Task ChiediDateDisponibiliSemplificata()
        {
            DateTime giornoRiferimento = DateTime.Today;

            int nGiorniInseriti = 0;
            DateTime dataUltimaDisponibilita = await LeggiInformazioniMancanti.LeggiDataUltimaDisponibilita(""); // imposta data ultima disponibilità
            for (int i = 0; giornoRiferimento <= dataUltimaDisponibilita.Date; i++)
            {
                if (await ContaDisponibilita(giornoRiferimento))
                {
                    // Only today, tomorrow and the day after get entries, but later available days
                    // still count toward the three. For example, if only tomorrow and day 5 have
                    // slots, one entry is added and the walk continues to a third available day.
                    if (giornoRiferimento == DateTime.Today.AddDays(2))
                    {
                        ListaGiorni.Add(new Giorno() { Descrizione = "Dopo Domani", Data = DateTime.Now.AddDays(2), ColoreDescrizione = Color.White, ColoreBoxView = Color.White });
                    }
                    if (giornoRiferimento == DateTime.Today.AddDays(1))
                    {
                        ListaGiorni.Add(new Giorno() { Descrizione = "Domani", Data = DateTime.Now.AddDays(1), ColoreDescrizione = Color.White, ColoreBoxView = Color.White });
                    }
                    if (giornoRiferimento == DateTime.Today)
                    {
                        ListaGiorni.Add(new Giorno() { Descrizione = "Oggi", Data = DateTime.Now, ColoreDescrizione = Color.White, ColoreBoxView = Color.White });
                    }
                    nGiorniInseriti++;
                }

                // Advances before the checks, so the limit of three and the network test apply
                // after each day has been handled.
                giornoRiferimento = giornoRiferimento.AddDays(1);
                if (nGiorniInseriti >= 3) break;
                if (!NetworkCheck.IsInternet()) break;
            }

            // scelta personalizzata
            ListaGiorni.Add(new Giorno() { Descrizione = "Scegli un'altra data", ColoreDescrizione = Color.White, ColoreBoxView = Color.White });

            UltimaDisponibilita = "Puoi prenotare fino a " + dataUltimaDisponibilita.ToString("ddd dd MMMM yyyy");

        }

        /// <summary>
        /// Posts the barber ID and the day, month and year, then reads the reply as a
        /// booking-availability count; the day counts as available only when the count is above
        /// zero.
        /// </summary>
        async Task<bool> ContaDisponibilita(DateTime giorno)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaData | ContaDisponibilita");


            // When offline, it shows an alert and returns false for that day; the caller's network
            // check then ends its loop.
            if (NetworkCheck.IsInternet())
            {
              
                int nPrenotazioni = 0;
                Exception error = null;
                try
                {
                    using (var client = new HttpClient())
                    {
                        string url = "https://booking-functions.example/api/ContaDisponibilita";

                        client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTIONS_KEY");

                        var values = new Dictionary<string, string>();

                        values.Add("id", App.ID_Barbiere.ToString());
                        values.Add("iniziogiorno", giorno.Day.ToString());
                        values.Add("iniziomese", giorno.Month.ToString());
                        values.Add("inizioanno", giorno.Year.ToString());

                        var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");
                        var response = await client.PostAsync(Settings.Indirizzo(string.Format(url)), content);

                        // The status code is not checked, and a reply that does not parse as an
                        // integer leaves 0, which reads as no availability.
                        Int32.TryParse(await response.Content.ReadAsStringAsync(), out nPrenotazioni);
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }

                if (error != null)
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaData | ContaDisponibilita | KO");

                    Vibration.Vibrate();
                    // Errors here are not retried. The day is treated as unavailable after the
                    // device vibrates.
                    return false;
                }
                else
                {
                    return (nPrenotazioni > 0);
                }
            }
            else
            {
                await App.Current.MainPage.DisplayAlert("Internet", "Occorre essere connessi ad internet per poter ricevere le informazioni, abilita i dati o la WiFi per favore", "OK");
                return false;
            }
        }

        // Prism Nav
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Reads the parameters in order: the optional ones first, then the required non-empty
        /// services list. Without that list it hides the loader and goes back. It then activates
        /// the current step and starts the loading path without awaiting it, so it returns before
        /// the list is filled.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("SceltaPostazioneConFoto")) SceltaPostazioneConFoto = (bool)parameters["SceltaPostazioneConFoto"];
            if (parameters.ContainsKey("TornaA")) _tornaA = parameters["TornaA"].ToString();
            if (parameters.ContainsKey("step")) ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            if (parameters.ContainsKey("elencoPP")) elencoPP = (ObservableCollection<Postazione>)parameters["elencoPP"];

            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];

                if (ElencoPrestazioni.Count == 0)
                {
                    this.Hide();
                    _navigationService.GoBackAsync();
                    return;
                }
            }
            else
            {
                this.Hide();
                _navigationService.GoBackAsync();
                return;
            }
            // A missing client ID starts a back navigation, but setup continues with ID 0.
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando")) _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            else
            {
                _navigationService.GoBackAsync();
            }
            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando")) _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            if (parameters.ContainsKey("Postazione")) postazioneScelta = (Postazione)parameters["Postazione"];

            // Needs "step" to have been passed and to contain index App.NStepPrenotazione; the
            // active step gets the primary colour, full opacity and an empty label.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (System.Drawing.Color)(Color)Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1.0F;

            this.Hide();

            // A positive ID_PostazionePerRiga on the first service selects the per-day probing
            // path; otherwise the single tagged-string request is used.
            if (ElencoPrestazioni[0].ID_PostazionePerRiga > 0)
                ChiediDateDisponibiliSemplificata();
            else
                ChiediDateDisponibili();

        }

        /// <summary>
        /// The title argument is not passed on; the resolved loader is shown with the fixed waiting
        /// text.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Show("un attimo...");
        }

        public void Hide()
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Hide();
        }
    }
}
