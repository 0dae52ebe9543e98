/*
 * Backs a booking detail page where the user picks how to be reminded of a booking.
 * InitializeAsync takes the booking from the "Scheda" navigation parameter, checks calendar
 * permission, loads the writable device calendars through LeggiCalendari and fills the reminder
 * fields from Settings. Conferma then schedules local notifications, writes a calendar event
 * through ScriviEventoNelCalendario, offers an app rating prompt and navigates back. _prenotazione
 * and _id_Prenotazione are set only in InitializeAsync, so Conferma needs it to have run with a
 * booking. The reminder minutes and the chosen calendar name are written back to Settings, so the
 * next booking starts from the last values used.
 */
using Evdevio.DependencyService;
using Evdevio.Helpers;
using Evdevio.Models;
using Evdevio.Resources;
using MonkeyCache.FileStore;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using Plugin.LocalNotifications;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Device = Xamarin.Forms.Device;
using Application = Xamarin.Forms.Application;
using ImageSource = Xamarin.Forms.ImageSource;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using Xamarin.Forms;
using Xamarin.Essentials;
using Microsoft.AppCenter.Analytics;

namespace Evdevio.ViewModels
{
    /// <summary>
    /// Prism calls InitializeAsync with the navigation parameters before the page is used, and
    /// BindableBase's SetProperty raises change notifications for the bound properties below.
    /// </summary>
    public class DettaglioPrenotazioneViewModel : BindableBase, IInitializeAsync
    {
        /// <summary>
        /// Supplied by Prism through the constructor and used for every backward navigation in this
        /// class.
        /// </summary>
        INavigationService _navigationService;

        /// <summary>
        /// Booking being shown, taken from the "Scheda" parameter; it stays null if that parameter
        /// is missing.
        /// </summary>
        PrenotazioneInChiaro _prenotazione = null;
        /// <summary>
        /// Writable calendars found by LeggiCalendari; ScriviEventoNelCalendario searches it by
        /// name to find the target calendar.
        /// </summary>
        List<Calendar> _elencoCalendari = new List<Calendar>();
        /// <summary>
        /// Names of the calendars in _elencoCalendari, in the same order, so a name's position
        /// matches its calendar's index.
        /// </summary>
        public List<string> _elencoNomiCalendari;

        string _nomeCalendarioScelto;
        private string _note;
        bool _isWaiting = false;

        bool _isVisibleCalendario;
        bool _isVisibleNotifica;


        /// <summary>
        /// Resolved from the Xamarin.Forms DependencyService on every access instead of being
        /// cached.
        /// </summary>
        private static ILocalNotificationService NotificationCenter
        {
            get { return Xamarin.Forms.DependencyService.Get<ILocalNotificationService>(); }
        }

        /// <summary>
        /// Resolved on each access; Conferma uses it only on iOS to show the native rating prompt.
        /// </summary>
        private static IRatingService RS
        {
            get { return Xamarin.Forms.DependencyService.Get<IRatingService>(); }
        }

        public DettaglioPrenotazioneViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Each read of the property builds a new DelegateCommand bound to the same method.
        /// </summary>
        public DelegateCommand AnnullaCommand => new DelegateCommand(DoAnnullaCommand);

        public void DoAnnullaCommand()
        {
            _navigationService.GoBackAsync();
        }

        public DelegateCommand CalendarioCommand => new DelegateCommand(GoCalendario);

        public void GoCalendario()
        {
        }

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }


        /// <summary>
        /// Sets IsVisibleCalendario to false when calendars can't be used: permission refused, no
        /// writable calendar, or any exception. When it succeeds, it fills the calendar lists and
        /// preselects a calendar.
        /// </summary>
        private async Task LeggiCalendari()
        {

            Analytics.TrackEvent($"DettaglioPrenotazione | LeggiCalendari");
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CalendarPermission>();
                // Permission is requested only when it isn't already granted, so users who granted
                // it earlier see no prompt.
                if (status != PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Calendar);

                    status = await CrossPermissions.Current.RequestPermissionAsync<CalendarPermission>();
                }

                if (status == PermissionStatus.Granted)
                {
                    try
                    {
                        var calendars = await CrossCalendars.Current.GetCalendarsAsync();

                        // The list is cleared and then replaced by a new one filtered to calendars
                        // that accept new events, because read-only calendars can't receive the
                        // booking.
                        _elencoCalendari.Clear();
                        _elencoCalendari = new List<Calendar>(calendars.Where(item => item.CanEditEvents));
                        ElencoNomiCalendari = new List<string>();
                        foreach (Calendar element in _elencoCalendari)
                        {
                            ElencoNomiCalendari.Add(element.Name);
                        }
                        // No writable calendar means the calendar section is hidden, and
                        // NomeCalendarioScelto stays unset.
                        if (_elencoCalendari.Count == 0)
                        {
                            IsVisibleCalendario = false;
                        }
                        else if (_elencoCalendari.Count == 1)
                        {
                            NomeCalendarioScelto = _elencoCalendari[0].Name;
                        }
                        else
                        {
                            // Looks for the calendar saved by an earlier confirmation. Example:
                            // calendars "Casa", "Lavoro" with Settings.NomeCalendario "Lavoro" end
                            // with a = 1 and trovato true. With no match, or an empty saved name,
                            // the first calendar is chosen.
                            bool trovato = false;
                            int a = 0;
                            if(Settings.NomeCalendario != "")
                            {
                                foreach (Calendar element in _elencoCalendari)
                                {
                                    if (element.Name == Settings.NomeCalendario)
                                    {
                                        trovato = true;
                                        break;
                                    }
                                    a++;
                                }
                            }
                            if (trovato)
                            {
                                NomeCalendarioScelto = _elencoCalendari[a].Name;
                            }
                            else
                            {
                                NomeCalendarioScelto = _elencoCalendari[0].Name;
                            }
                        }

                    }
                    catch (FeatureNotSupportedException fnsEx)
                    {
                        IsVisibleCalendario = false;
                    }
                    catch (FeatureNotEnabledException fneEx)
                    {
                        IsVisibleCalendario = false;
                    }
                    catch (PermissionException pEx)
                    {
                        IsVisibleCalendario = false;
                    }
                    catch (Exception ex)
                    {
                        IsVisibleCalendario = false;
                    }
                }
                else if (status != PermissionStatus.Unknown)
                {
                    IsVisibleCalendario = false;
                }
            }
            catch (Exception ex)
            {
                IsVisibleCalendario = false;
            }


        }

        /// <summary>
        /// Whether to schedule a local notification before the booking; InitializeAsync turns it
        /// on.
        /// </summary>
        private bool _attivaNotifica = false;
        public bool AttivaNotifica
        {
            get { return _attivaNotifica; }
            set { SetProperty(ref _attivaNotifica, value); }
        }

        /// <summary>
        /// Minutes before the booking's start for the local notification; zero or less means
        /// Conferma schedules none.
        /// </summary>
        private int _nMinutiNotifica = 0;
        public int NMinutiNotifica
        {
            get { return _nMinutiNotifica; }
            set { SetProperty(ref _nMinutiNotifica, value); }
        }

        /// <summary>
        /// Whether Conferma writes the booking into the chosen calendar.
        /// </summary>
        private bool _attivaCalendario = false;
        public bool AttivaCalendario
        {
            get { return _attivaCalendario; }
            set { SetProperty(ref _attivaCalendario, value); }
        }


        /// <summary>
        /// Enables the first reminder on the calendar event; it is used only with a positive minute
        /// count.
        /// </summary>
        private bool _attivaPrimaNotificaCalendario = false;
        public bool AttivaPrimaNotificaCalendario
        {
            get { return _attivaPrimaNotificaCalendario; }
            set { SetProperty(ref _attivaPrimaNotificaCalendario, value); }
        }


        private int _nMinutiPrimaNotificaCalendario = 0;
        public int NMinutiPrimaNotificaCalendario
        {
            get { return _nMinutiPrimaNotificaCalendario; }
            set { SetProperty(ref _nMinutiPrimaNotificaCalendario, value); }
        }


        /// <summary>
        /// Enables the second reminder on the calendar event; it has the same positive-minutes rule
        /// as the first.
        /// </summary>
        private bool _attivaSecondaNotificaCalendario = false;
        public bool AttivaSecondaNotificaCalendario
        {
            get { return _attivaSecondaNotificaCalendario; }
            set { SetProperty(ref _attivaSecondaNotificaCalendario, value); }
        }

        private int _nMinutiSecondaNotificaCalendario = 0;
        public int NMinutiSecondaNotificaCalendario
        {
            get { return _nMinutiSecondaNotificaCalendario; }
            set { SetProperty(ref _nMinutiSecondaNotificaCalendario, value); }
        }

        private ImageSource _imageSourceImmagine;

        public ImageSource Immagine
        {
            get { return _imageSourceImmagine; }
            set { SetProperty(ref _imageSourceImmagine, value); }
        }

        public string Note
        {
            get
            {
                return _note;
            }
            set
            {
                SetProperty(ref _note, value);
            }
        }

        /// <summary>
        /// Booking ID, reused as the local notification id and as the Barrel cache key.
        /// </summary>
        private int _id_Prenotazione = 0;

        public DelegateCommand ConfermaCommand => new DelegateCommand(Conferma);

        /// <summary>
        /// Runs as async void from the command, so exceptions here aren't returned to the caller.
        /// The navigation back happens only after the rating dialog is closed.
        /// </summary>
        public async void Conferma()
        {
            Analytics.TrackEvent($"DettaglioPrenotazione | Conferma");
            if(AttivaNotifica && NMinutiNotifica > 0)
            {
                // Saved so the next booking starts with the same lead time.
                Settings.NMinutiAvviso = NMinutiNotifica;
                string NotificaTitolo = AppResources.Prenotazione + " " + Settings.NomeBarbiere;
                string NotificaCorpo = AppResources.Tra + " " + _nMinutiNotifica.ToString() + " min. " + Settings.NomeBarbiere + AppResources.TiAspettaPer + " " + _prenotazione.Prestazione;
                // Drops the seconds before subtracting the lead time. Example: DataOra 10:30:45
                // with 15 minutes gives a notification at 10:15:00.
                DateTime dataoraNotifica = new DateTime(_prenotazione.DataOra.Year, _prenotazione.DataOra.Month, _prenotazione.DataOra.Day, _prenotazione.DataOra.Hour, _prenotazione.DataOra.Minute, 0);
                CrossLocalNotifications.Current.Show(NotificaTitolo, NotificaCorpo, _id_Prenotazione, dataoraNotifica.AddMinutes(-_nMinutiNotifica));
            }

            // Awaited before Settings.RatingBarbiere is read, so that flag reflects what this call
            // loads.
            await LeggiInformazioniMancanti.LeggiRatingBarbiere();
            if(Settings.RatingBarbiere)
            {
                string NotificaTitolo = AppResources.VerificaPrestazione;
                string NotificaCorpo = AppResources.VuoiValutare + " " + _prenotazione.Prestazione + AppResources.AppenaEffettuataDa + " " + Settings.NomeBarbiere + "?";
                // Scheduled 30 minutes after the booking ends, with seconds dropped. Example:
                // DataOraFine 11:00:20 gives 11:30:00. The negated booking ID keeps it apart from
                // the pre-booking notification, which uses the positive ID.
                DateTime dataoraNotifica = new DateTime(_prenotazione.DataOraFine.Year, _prenotazione.DataOraFine.Month, _prenotazione.DataOraFine.Day, _prenotazione.DataOraFine.Hour, _prenotazione.DataOraFine.Minute, 0);
                CrossLocalNotifications.Current.Show(NotificaTitolo, NotificaCorpo, _id_Prenotazione * (-1), dataoraNotifica.AddMinutes(30));
            }

            // An empty calendar name skips the calendar write. This covers LeggiCalendari having
            // found no writable calendar.
            if (AttivaCalendario && NomeCalendarioScelto != "")
            {
                ScriviEventoNelCalendario();
            }

            // DisplayAlert returns true when the user picks the accept button
            // (AppResources.Certo).
            if (await Application.Current.MainPage.DisplayAlert(AppResources.RecensioneApp, AppResources.ValutazioneApp, AppResources.Certo, AppResources.PiuTardi))
            {

                // iOS uses the platform rating service; every other platform opens the store page
                // through the Launcher.
                if (Device.RuntimePlatform == "iOS")
                {
                    Analytics.TrackEvent($"PrenotaConferma | Conferma | Chiedi Rating | iOS");
                    RS.ShowRatingPrompt();
                }
                else
                {
                    Analytics.TrackEvent($"PrenotaConferma | Conferma | Chiedi Rating | Android");
                    Launcher.OpenAsync(new Uri("https://play.google.com/store/apps/details?id=com.example.barbershop")).Await();
                }
            }

            await _navigationService.GoBackAsync();

        }

        /// <summary>
        /// Builds the event from the booking times and the reminder settings, writes it to the
        /// calendar named by NomeCalendarioScelto, and caches the event's external ID for the
        /// booking. IsWaiting is true while this runs.
        /// </summary>
        private async Task ScriviEventoNelCalendario()
        {
            Analytics.TrackEvent($"PrenotaConferma | ScriviEventoNelCalendario");
            if (NomeCalendarioScelto != "")
            {
                IsWaiting = true;
                // Both times are rebuilt without seconds, as Conferma does for its notifications.
                DateTime _tempDataOra = new DateTime(_prenotazione.DataOra.Year, _prenotazione.DataOra.Month, _prenotazione.DataOra.Day, _prenotazione.DataOra.Hour, _prenotazione.DataOra.Minute, 0);
                DateTime _tempDataOraFine = new DateTime(_prenotazione.DataOraFine.Year, _prenotazione.DataOraFine.Month, _prenotazione.DataOraFine.Day, _prenotazione.DataOraFine.Hour, _prenotazione.DataOraFine.Minute, 0);
                List<CalendarEventReminder> temp = new List<CalendarEventReminder>();

                // A reminder is added only when it is enabled with a positive minute count, and
                // only then are its minutes saved to Settings.
                var calendarReminder1 = new CalendarEventReminder();
                if(AttivaPrimaNotificaCalendario && NMinutiPrimaNotificaCalendario > 0)
                {
                    calendarReminder1.TimeBefore = new TimeSpan(0, NMinutiPrimaNotificaCalendario, 0);
                    temp.Add(calendarReminder1);
                    Settings.NMinutiPrimoAvvisoCalendario = NMinutiPrimaNotificaCalendario;
                }

                var calendarReminder2 = new CalendarEventReminder();
                if(AttivaSecondaNotificaCalendario && NMinutiSecondaNotificaCalendario > 0)
                {
                    calendarReminder2.TimeBefore = new TimeSpan(0, NMinutiSecondaNotificaCalendario, 0);
                    temp.Add(calendarReminder2);
                    Settings.NMinutiSecondoAvvisoCalendario = NMinutiSecondaNotificaCalendario;
                }

                var calendarEvent = new CalendarEvent
                {
                    Name = _prenotazione.Prestazione + " da " + Settings.NomeBarbiere,
                    Start = _tempDataOra,
                    End = _tempDataOraFine,
                    Location = App.BarbiereIndirizzo,
                };

                // Reminders is set only when at least one reminder was built; with none, the
                // property keeps the event's default.
                if (temp.Count > 0)
                {
                    calendarEvent.Reminders = temp;
                }

                // Matches the chosen name against _elencoCalendari to find the calendar object. If
                // no name matches, nothing is written, but IsWaiting is still reset.
                bool trovato = false;
                int a = 0;
                foreach (Calendar element in _elencoCalendari)
                {
                    if (NomeCalendarioScelto == element.Name)
                    {
                        trovato = true;
                        break;
                    }
                    a++;
                }

                if(trovato)
                {
                    // Saved before writing so LeggiCalendari preselects this calendar on the next
                    // booking.
                    Settings.NomeCalendario = NomeCalendarioScelto;

                    await CrossCalendars.Current.AddOrUpdateEventAsync(_elencoCalendari[a], calendarEvent);

                    // The ID is read from the same event object after the call, so the code
                    // depends on AddOrUpdateEventAsync filling in ExternalID. An empty or null
                    // value skips the cache.
                    string id = calendarEvent.ExternalID;
                    if (id != null && id != "")
                    {
                        PrenotazioneInCalendario pr = new PrenotazioneInCalendario
                        {
                            NomeCalendario = Settings.NomeCalendario,
                            ID_PrenotazioneInCalendario = calendarEvent.ExternalID,
                            ID_Prenotazione = _id_Prenotazione,
                        };

                        // Sets how long the cache entry lives, in whole days plus one. Example: an
                        // event 3 days and 5 hours away gives Days = 3, so the entry expires in 4
                        // days.
                        int tempoEvento = (_tempDataOra - DateTime.Now).Days + 1;


                        // Keyed by the booking ID as a string, linking the booking to its calendar
                        // event and calendar name.
                        Barrel.Current.Add(key: _id_Prenotazione.ToString(), data: pr, expireIn: TimeSpan.FromDays(tempoEvento));
                    }
                }

                IsWaiting = false;
            }
        }



        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Name of the calendar to write to; it is set by LeggiCalendari and compared against
        /// _elencoCalendari names when writing.
        /// </summary>
        public string NomeCalendarioScelto
        {
            get 
            { 
                return _nomeCalendarioScelto; 
            }
            set 
            { 
                SetProperty(ref _nomeCalendarioScelto, value); 
            }
        }

        /// <summary>
        /// Starts true in InitializeAsync, and LeggiCalendari turns it off when calendars can't be
        /// used.
        /// </summary>
        public bool IsVisibleCalendario
        {
            get
            {
                return _isVisibleCalendario;
            }
            set
            {
                SetProperty(ref _isVisibleCalendario, value);
            }
        }

        public bool IsVisibleNotifica
        {
            get
            {
                return _isVisibleNotifica;
            }
            set
            {
                SetProperty(ref _isVisibleNotifica, value);
            }
        }

        /// <summary>
        /// Replaced as a whole list by LeggiCalendari, so SetProperty sees a new reference and
        /// notifies the view.
        /// </summary>
        public List<string> ElencoNomiCalendari
        {
            get
            {
                return _elencoNomiCalendari;
            }
            set
            {
                SetProperty(ref _elencoNomiCalendari, value);
            }
        }

        /// <summary>
        /// True only while ScriviEventoNelCalendario builds and writes the event.
        /// </summary>
        public bool IsWaiting
        {
            get
            {
                return _isWaiting;
            }
            set
            {
                SetProperty(ref _isWaiting, value);
            }
        }

        /// <summary>
        /// Without a "Scheda" parameter the page navigates straight back and no field is
        /// initialized. With one, visibility is set to true before LeggiCalendari, so that call can
        /// switch the calendar section off.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("Scheda"))
            {
                _prenotazione = (PrenotazioneInChiaro)parameters["Scheda"];
                _id_Prenotazione = _prenotazione.ID;
                IsVisibleCalendario = true;
                IsVisibleNotifica = true;

                await LeggiCalendari();


                //settaggio per le notifiche
                AttivaNotifica = true;
                // The stored lead time is loaded after the toggle, so the view shows the last
                // value confirmed through Conferma.
                NMinutiNotifica = Settings.NMinutiAvviso;


                //settaggi per il calendario
                AttivaCalendario = true;

                AttivaPrimaNotificaCalendario = true;
                // Both calendar reminder lengths come from the values ScriviEventoNelCalendario
                // saved on an earlier confirmation.
                NMinutiPrimaNotificaCalendario = Settings.NMinutiPrimoAvvisoCalendario;

                AttivaSecondaNotificaCalendario = true;
                NMinutiSecondaNotificaCalendario = Settings.NMinutiSecondoAvvisoCalendario;

            }
            else
            {
                await _navigationService.GoBackAsync();
            }
        }


    }
}
