/*
 * Runs the login, registration and password-recovery screen of a client app. Bindable properties
 * hold the phone prefix, number, password, name fields and consent flags, and commands send taps
 * to validation methods. Login, registration and recovery each check the input locally, showing
 * one alert per failed rule, then post a JSON body with HttpClient and read the reply as plain
 * text. Login and registration wrap their posts in a Polly retry policy, and the inner methods
 * rethrow only network-type exceptions, so only those are retried. A successful login parses a
 * pipe-separated reply, stores credentials and ids locally, may associate the client with the
 * app's barber, then navigates; InitializeAsync picks the default prefix and decides whether the
 * Touch/Face ID button shows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Net;
using System.Net.Http;

using Evdevio.Models;
using Prism.Navigation;
using Prism.Commands;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Net.Http.Headers;
using Acr.UserDialogs;
using Evdevio.Resources;
using Evdevio.Helpers;
using Polly;
using Plugin.Fingerprint.Abstractions;
using Plugin.Fingerprint;
using Prism.Mvvm;

namespace Evdevio.ViewModels
{
    /// <summary>
    /// Implements Prism's IInitializeAsync, so InitializeAsync receives the navigation parameters
    /// when the page is reached. Each setter goes through BindableBase.SetProperty, which stores
    /// the value and raises PropertyChanged only when the new value differs from the old one.
    /// </summary>
    public class FirstPageViewModel : BindableBase, IInitializeAsync
    {
        /// <summary>
        /// Nothing in this class assigns the shake commands; validation runs them to flag the field
        /// at fault. ShakeCommandC is called without a null check, so it must be assigned before
        /// any phone-number or prefix check fails. The other shake commands are called through ?.
        /// and may stay null.
        /// </summary>
        public ICommand ShakeCommandCognome { get; set; }
        public ICommand ShakeCommandNome { get; set; }
        public ICommand ShakeCommandP { get; set; }
        public ICommand ShakeCommandD { get; set; }
        public ICommand ShakeCommandER { get; set; }
        public ICommand ShakeCommandC { get; set; }
        /// <summary>
        /// Each expression-bodied getter builds a new DelegateCommand on every read. Each one wraps
        /// a synchronous method; the asynchronous work is started inside those methods.
        /// </summary>
        public DelegateCommand LoginCommand => new DelegateCommand(Entra);
        public DelegateCommand RecuperaPasswordCommand => new DelegateCommand(RecuperaPassword);
        public DelegateCommand IDCommand => new DelegateCommand(GoID);
        public DelegateCommand CondizioniGeneraliCommand => new DelegateCommand(GoCondizioniGenerali);
        public DelegateCommand PrivacyCommand => new DelegateCommand(GoPrivacy);
        public DelegateCommand RegistraCommand => new DelegateCommand(Registra);
        public DelegateCommand ElencoBarbieriCommand => new DelegateCommand(GoElencoBarbieri);
        /// <summary>
        /// Injected through the constructor and used for every page change. Names starting with '/'
        /// navigate absolutely and reset the navigation stack; plain names push a page onto it.
        /// </summary>
        INavigationService _navigationService;
        bool _condizioniGenerali;
        bool _privacy;
        bool _iswaiting;
        bool _isVisibleTouchFaceID;
        string _prefisso;
        string _password;
        string _descrizione;
        string _nCellulare;
        string _testoFaceID;
        string _nome;
        string _cognome;
        ImageSource _imageSourceImmagine;
        Color _thumbColore;
        Color _fontColoreDisattivo;
        Color _fontColoreAttivo;
        Color _coloreBackgroundelementi;
        Color _coloreFirstPage;
        /// <summary>
        /// Options for the prefix picker. InitializeAsync sets Prefisso to one of these same
        /// strings, chosen by app language.
        /// </summary>
        ObservableCollection<string> _listaPrefissi;

        public ObservableCollection<string> ListaPrefissi
        {
            get => _listaPrefissi;
            set => SetProperty(ref _listaPrefissi, value);
        }

        public string Prefisso
        {
            get => _prefisso;
            set => SetProperty(ref _prefisso, value);
        }

        public string Nome
        {
            get => _nome;
            set => SetProperty(ref _nome, value);
        }

        public string Cognome
        {
            get => _cognome;
            set => SetProperty(ref _cognome, value);
        }

        public Color FontColoreDisattivo
        {
            get => _fontColoreDisattivo;
            set => SetProperty(ref _fontColoreDisattivo, value);
        }

        public Color ThumbColore
        {
            get => _thumbColore;
            set => SetProperty(ref _thumbColore, value);
        }

        public Color FontColoreAttivo
        {
            get => _fontColoreAttivo;
            set => SetProperty(ref _fontColoreAttivo, value);
        }

        public Color ColoreBackgroundelementi
        {
            get => _coloreBackgroundelementi;
            set => SetProperty(ref _coloreBackgroundelementi, value);
        }

        public Color ColoreFirstPage
        {
            get => _coloreFirstPage;
            set => SetProperty(ref _coloreFirstPage, value);
        }

        /// <summary>
        /// Starts as a combined label and is replaced by InitializeAsync with FaceID or TouchID
        /// once stored credentials are found.
        /// </summary>
        public string TestoFaceID
        {
            get => _testoFaceID;
            set => SetProperty(ref _testoFaceID, value);
        }

        public ImageSource Immagine
        {
            get => _imageSourceImmagine;
            set => SetProperty(ref _imageSourceImmagine, value);
        }

        /// <summary>
        /// Set to true right before each HTTP call and back to false after it. Login2 and
        /// CreaClienteN2 reset it on every attempt. AssociaBarbiereCliente2 leaves it true when a
        /// network exception escapes, and AssociaBarbiereCliente clears it at the end.
        /// </summary>
        public bool IsWaiting
        {
            get => _iswaiting;
            set => SetProperty(ref _iswaiting, value);
        }

        /// <summary>
        /// InitializeAsync shows the biometric button only when the sensor is available and both a
        /// number and a password are stored.
        /// </summary>
        public bool IsVisibleTouchFaceID
        {
            get => _isVisibleTouchFaceID;
            set => SetProperty(ref _isVisibleTouchFaceID, value);
        }

        /// <summary>
        /// Login needs exactly six digits here. GoID fills it from local storage, and a successful
        /// login writes it back there.
        /// </summary>
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public string Descrizione
        {
            get => _descrizione;
            set => SetProperty(ref _descrizione, value);
        }

        /// <summary>
        /// Phone number without prefix. Login and registration accept exactly 9 or 10 digits, while
        /// recovery only requires at least 9 digits before contacting the server.
        /// </summary>
        public string NCellulare
        {
            get => _nCellulare;
            set => SetProperty(ref _nCellulare, value);
        }

        /// <summary>
        /// Registration proceeds only when this and Privacy are both true; each unchecked flag
        /// shows its own alert.
        /// </summary>
        public bool CondizioniGenerali
        {
            get => _condizioniGenerali;
            set => SetProperty(ref _condizioniGenerali, value);
        }

        public bool Privacy
        {
            get => _privacy;
            set => SetProperty(ref _privacy, value);
        }

        /// <summary>
        /// Every text field starts as the empty string rather than null, so later checks see ""
        /// until a binding, a navigation parameter or stored data assigns something else.
        /// InitializeAsync later overrides Prefisso and the biometric label.
        /// </summary>
        public FirstPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            ListaPrefissi = new ObservableCollection<string>
            {
                "+39",
                "+44",
                "+33"
            };

            Password = "";
            Descrizione = "";
            Prefisso = "";
            NCellulare = "";
            Cognome = "";
            Nome = "";
            CondizioniGenerali = false;
            Privacy = false;
            TestoFaceID = "Touch/Face ID";
            ColoreFirstPage = Color.FromHex("#051A1F");
            ColoreBackgroundelementi = Color.FromHex("#2B3339");
            FontColoreAttivo = Color.FromHex("#BCBCBC");
            // Looked up in the application resources under the key ColoreVM. This needs
            // Application.Current to exist when the view model is built, and the cast needs that
            // entry to hold a Color.
            ThumbColore = (Color)Xamarin.Forms.Application.Current.Resources["ColoreVM"];
        }

        /// <summary>
        /// Appends a space and the stored barber name to the localized welcome text only when the
        /// name is set. For example, a name "X" gives the welcome text followed by " X"; a null or
        /// empty name returns the welcome text unchanged.
        /// </summary>
        public string GetPersonalizedMessage()
        {
            return string.IsNullOrEmpty(Settings.NomeBarbiere) ? AppResources.Benvenuto : AppResources.Benvenuto + " " + Settings.NomeBarbiere;
        }

        /// <summary>
        /// Opens ListinoPrestazioni for the app's own barber id, with a _sonoInFirstPage parameter
        /// set to true. The navigation task is started but not awaited.
        /// </summary>
        public void GoElencoBarbieri()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("FirstPage | GoElencoBarbieri");
            NavigationParameters parametri = new NavigationParameters();
            parametri.Add("id_barbiere", App.ID_BarbiereAppPersonalizzata);
            parametri.Add("_sonoInFirstPage", true);
            _navigationService.NavigateAsync("ListinoPrestazioni", parametri);
        }

        /// <summary>
        /// Relative navigation pushes the conditions page on top of this one, so the user can come
        /// back with the form still filled.
        /// </summary>
        public void GoCondizioniGenerali()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("FirstPage | GoCondizioniGenerali");
            _navigationService.NavigateAsync("CondizioniGenerali");
        }

        public void GoPrivacy()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("FirstPage | GoPrivacy");
            _navigationService.NavigateAsync("Privacy");
        }

        /// <summary>
        /// async void because a DelegateCommand calls it directly; its exceptions cannot be awaited
        /// by any caller. After the fingerprint plugin authenticates, it loads the stored number
        /// and password and runs the same login as the button, which checks those values again.
        /// </summary>
        public async void GoID()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Login | GoID");
            var request = new AuthenticationRequestConfiguration("Touch/Face ID", AppResources.AlertTouchIdFaceMessage);
            var result = await CrossFingerprint.Current.AuthenticateAsync(request);
            if (result.Authenticated)
            {
                // Stored values come back null when nothing was saved. They are turned into "" so
                // the emptiness test below and FaiLogin's checks always work on strings.
                NCellulare = await ScriviLeggiDatiLocali.LeggiNCellulare();
                Password = await ScriviLeggiDatiLocali.LeggiPassword();
                if (NCellulare == null)
                {
                    NCellulare = "";
                }
                if (Password == null)
                {
                    Password = "";
                }
                // The login is skipped only when both values are empty. If just one is stored,
                // Entra still runs and its own validation reports the missing field.
                if (NCellulare == "" && Password == "")
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.AlertLoginClienteWithTouch, AppResources.AlertMsgLoginClienteWithTouch, AppResources.AlertOK);
                    return;
                }
                Entra();
            }
            else
            {
                // Any result that is not authenticated, including a cancel by the user, shows the
                // same invalid-authentication alert.
                await Application.Current.MainPage.DisplayAlert(AppResources.AlertLoginClienteWithTouch, AppResources.AlertMsgInvalidAuth, AppResources.AlertOK);
            }
        }

        /// <summary>
        /// Synchronous entry point for the command. The task from Recupera goes to the project's
        /// Await helper instead of being awaited here.
        /// </summary>
        public void RecuperaPassword()
        {
            Recupera().Await();
        }

        /// <summary>
        /// Recovery runs in three stages. First come local checks on NCellulare. Then a counter
        /// kept in Settings sends the user to a support email once the limit is passed. Last comes
        /// a server call, which first asks for a reply email when the number is already confirmed.
        /// Each failed check shows its own alert, so a short non-numeric number shows two alerts
        /// before stopping.
        /// </summary>
        async Task Recupera()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Login | RecuperaPassword");
            bool daContinuare = true;
            if (NCellulare == null)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.AlertRecuperaPassword, AppResources.AlertMsgCellularePresente, AppResources.AlertOK);
                ShakeCommandP?.Execute(null);
                daContinuare = false;
            }
            else
            {
                // Length is bounded only from below here: 9 or more digits pass, so an 11-digit
                // number goes on to the counter and the server request.
                if (NCellulare.Length < 9)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.AlertRecuperaPassword, AppResources.AlertMsgCifreCellulare, AppResources.AlertOK);
                    ShakeCommandC.Execute(null);
                    daContinuare = false;
                }
                if (!NCellulare.All(char.IsDigit))
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.AlertRecuperaPassword, AppResources.AlertMsgSoloCifreCellulare, AppResources.AlertOK);
                    ShakeCommandC.Execute(null);
                    daContinuare = false;
                }
            }
            //limite richieste password
            if (daContinuare)
            {
                // The counter rises before the network check, so offline attempts and failed
                // requests still count. When it was 3, this call makes it 4, and the support-email
                // path runs instead of a server request. Every later call takes that path too,
                // because nothing in this class lowers the counter.
                Settings.NumeroRichiestePassword++;
                if (Settings.NumeroRichiestePassword > 3)
                {

                    // Answering No ends recovery with no request and no email.
                    if (!await Application.Current.MainPage.DisplayAlert(AppResources.AlertRecuperaPassword, AppResources.AlertRichiesteMassimeRaggiunte, AppResources.Si, AppResources.No))
                    {
                        return;
                    }
                    // The email body puts the prefix and number between two localized fragments
                    // with no separator. For example, "+39" and "123456789" appear as
                    // "+39123456789".
                    List<string> lista = new List<string>();
                    lista.Add("assistenza@supporto.example");
                    // Failures to open the mail composer are swallowed, including platforms
                    // without email support, and the method returns either way.
                    try
                    {
                        await Email.ComposeAsync(new EmailMessage
                        {
                            Subject = AppResources.RecuperoPasswordCliente,
                            Body = AppResources.PrimoMsgRecuperoPassword + Prefisso + NCellulare + AppResources.SecondoMsgRecuperoPassword,
                            To = lista
                        });
                    }
                    catch (FeatureNotSupportedException)//non supporta l'invio di email
                    {

                    }
                    catch (Exception)
                    {
                    }
                    return;
                }

                // Without a connection, only the internet alert is shown and no request is made.
                if (NetworkCheck.IsInternet())
                {
                    // Repeats the earlier rule of at least nine digits only, so any longer
                    // all-digit number is also sent.
                    if (NCellulare.Length > 8 && NCellulare.All(char.IsDigit)) //se il cellulare è da 9 o 10 cifre...
                    {
                        string email = "";
                        bool inviamail = false;
                        IsWaiting = true;
                        // Only a result equal to true leads to the email prompt. Any other result
                        // sends the request without an email, and the success alert then mentions
                        // SMS.
                        var resultCellulareConfermato = await LeggiInformazioniMancanti.LeggiNCellulareConfermato(NCellulare);
                        IsWaiting = false;
                        if (resultCellulareConfermato == true)
                        {
                            // Asks for a reply address. If the user cancels or leaves it blank,
                            // inviamail stays false and nothing is sent, with no message. An
                            // address rejected by Utility.IsValidEmail shows the validation alert
                            // and also sends nothing.
                            var resultMail = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync(new Acr.UserDialogs.PromptConfig()
                            {
                                InputType = Acr.UserDialogs.InputType.Email,
                                OkText = AppResources.MsgRecupera,
                                CancelText = AppResources.MsgAnnulla,
                                IsCancellable = true,
                                Message = AppResources.MsgRecuperaLungo,
                                Title = AppResources.RecuperoPasswordCliente,
                                Text = ""
                            });
                            if (resultMail.Ok)
                            {
                                if (!string.IsNullOrWhiteSpace(resultMail.Text))
                                {
                                    email = resultMail.Text;
                                    if (Utility.IsValidEmail(email))
                                    {
                                        inviamail = true;
                                    }
                                    else
                                    {
                                        await Application.Current.MainPage.DisplayAlert(AppResources.AlertRecuperaPassword, AppResources.MsgValidazioneEmail, AppResources.AlertOK);
                                    }
                                }
                            }
                        }
                        else
                        {
                            inviamail = true;
                        }
                        if (inviamail)
                        {
                            // Unlike login and registration, this post has no retry policy. Any
                            // exception, network or not, shows the internet alert once and counts
                            // a KO event.
                            IsWaiting = true;
                            Exception errore = null;
                            string risultato = "";
                            try
                            {
                                using (var client = new HttpClient())
                                {
                                    var Uri = new Uri(string.Format(Constants.InviaPasswordCliente));
                                    client.DefaultRequestHeaders.Add("x-functions-key", "<INVIA_PASSWORD_FUNCTION_KEY>");

                                    // Sends the prefix, the number and a fixed app name.
                                    // emailrisposta is added only when an address was collected,
                                    // so an unconfirmed number is posted without it.
                                    var values = new Dictionary<string, string>
                                    {
                                       { "prefissoncellulare", Prefisso},
                                       { "ncellulare", NCellulare},
                                       { "nomeapp", "BarberShop" }
                                    };
                                    if (!string.IsNullOrEmpty(email))
                                    {
                                        values.Add("emailrisposta", email);
                                    }
                                    var jsonBody = Newtonsoft.Json.JsonConvert.SerializeObject(values);
                                    var content = new StringContent(jsonBody, Encoding.UTF8, "application/json");

                                    HttpResponseMessage response = await client.PostAsync(Uri, content);
                                    risultato = await response.Content.ReadAsStringAsync();
                                }
                            }
                            catch (Exception ex)
                            {
                                errore = ex;
                                //gestione connessione assente, request timed out
                            }
                            IsWaiting = false;
                            if (errore != null)
                            {
                                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Login | RecuperaPassword | KO");
                                await Application.Current.MainPage.DisplayAlert(AppResources.Internet, AppResources.AlertMsgInternet, AppResources.AlertOK);
                            }
                            else
                            {
                                // Success is a substring test on the reply text, whatever the HTTP
                                // status. The message shown depends on whether an email was
                                // collected, not on the content of the reply.
                                if (risultato.Contains("OK"))
                                {
                                    if (!string.IsNullOrEmpty(email))
                                    {
                                        await Application.Current.MainPage.DisplayAlert(AppResources.RecuperoPasswordCliente, AppResources.AlertMsgRecuperoPswConEmail, AppResources.AlertOK);
                                    }
                                    else
                                    {
                                        await Application.Current.MainPage.DisplayAlert(AppResources.RecuperoPasswordCliente, AppResources.AlertMsgRecuperoPswConSms, AppResources.AlertOK);
                                    }
                                }
                                else //se il risultato è "NON VALIDO"
                                {
                                    // Any reply without OK counts as an invalid number: the device
                                    // vibrates and the same invalid-number alert appears.
                                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Login | RecuperaPassword | NON VALIDO");
                                    Xamarin.Essentials.Vibration.Vibrate();
                                    await Application.Current.MainPage.DisplayAlert(AppResources.RecuperoPasswordCliente, AppResources.AlertMsgCellulareValido, AppResources.AlertOK);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached only by a number that failed the earlier checks, since
                        // daContinuare would otherwise be false. This branch therefore acts as a
                        // second guard.
                        await Application.Current.MainPage.DisplayAlert(AppResources.RecuperoPasswordCliente, AppResources.AlertMsgCellulareValido, AppResources.AlertOK);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Internet, AppResources.AlertMsgInternet, AppResources.AlertOK);
                }
            }
        }

        /// <summary>
        /// Synchronous entry point for the login command and for GoID. The task from FaiLogin goes
        /// to the project's Await helper.
        /// </summary>
        public void Entra()
        {
            FaiLogin().Await();
        }

        /// <summary>
        /// Checks the number and password, posts the login, and on an OK reply parses the fields
        /// and stores credentials and ids. It then opens the main page or reloads this one. Every
        /// check runs even after an earlier one fails, so several alerts can appear in turn before
        /// it returns.
        /// </summary>
        async Task FaiLogin()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Login | FaiLogin");
            bool daContinuare = true;
            if (string.IsNullOrEmpty(NCellulare))
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.AlertLoginClienteWithTouch, AppResources.AlertMsgCellularePresente, AppResources.AlertOK);
                ShakeCommandC.Execute(null);
                daContinuare = false;
            }
            else
            {
                // Exactly 9 or 10 characters: "12345678" (8) fails here, while "1234567890"
                // passes. The digit check below runs too, so "12345678a" fails both length and
                // digits.
                if (NCellulare.Length != 10 && NCellulare.Length != 9)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.AlertLoginClienteWithTouch, AppResources.AlertMsgCifreCellulare, AppResources.AlertOK);
                    ShakeCommandC.Execute(null);
                    daContinuare = false;
                }
                if (!NCellulare.All(char.IsDigit))
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.AlertLoginClienteWithTouch, AppResources.AlertMsgSoloCifreCellulare, AppResources.AlertOK);
                    ShakeCommandC.Execute(null);
                    daContinuare = false;
                }
            }
            if (string.IsNullOrEmpty(Password))
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.AlertLoginClienteWithTouch, AppResources.AlertPassword, AppResources.AlertOK);
                ShakeCommandP?.Execute(null);
                daContinuare = false;
            }
            else
            {
                // The password must be exactly six digits. "12345" and "1234567" fail the length
                // check, and "12a456" fails the digit check.
                if (Password.Length != 6)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.AlertLoginClienteWithTouch, AppResources.AlertPasswordNCifre, AppResources.AlertOK);
                    ShakeCommandP?.Execute(null);
                    daContinuare = false;
                }
                if (!Password.All(char.IsDigit))
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.AlertLoginClienteWithTouch, AppResources.AlertPasswordSoloNumeri, AppResources.AlertOK);
                    ShakeCommandP?.Execute(null);
                    daContinuare = false;
                }
            }
            if (!daContinuare)
            {
                return;
            }
            // Login returns "" both when retries run out and after a non-network error, so an
            // empty reply always leads to the internet alert here.
            string risultato = await Login();
            if (risultato == "")
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Internet, AppResources.AlertMsgInternet, AppResources.AlertOK);
                return;
            }
            // Only replies containing OK reach the parser; any other text is shown to the user as
            // it is. The reply is split on '|', with element 0 as the status token, and fields are
            // read in fixed order from index 1. A missing field keeps its default. For example,
            // "OK|12|34|1|7|Name" gives ID_ClienteNeutro 12, ID_Cliente 34, Associato 1,
            // ID_Barbiere 7 and NomeBarbiere "Name", and leaves the GUIDs, referral and PayPal id
            // empty.
            if (risultato.Contains("OK"))
            {
                string[] risultatodiviso = risultato.Split('|');
                int i = 1;
                int ID_ClienteNeutro = 0;
                int Associato = 0;
                int ID_Barbiere = 0;
                int ID_Cliente = 0;
                string NomeBarbiere = "";
                string GUID_ClienteNeutro = "";
                string GUID_Barbiere = "";
                string referral = "";
                string ID_PayPal = "";
                if (risultatodiviso.Length > i)
                {
                    // TryParse leaves 0 when the field is not numeric, the same result as a
                    // missing field.
                    Int32.TryParse(risultatodiviso[i], out ID_ClienteNeutro);
                    i++;
                }
                if (risultatodiviso.Length > i)
                {
                    Int32.TryParse(risultatodiviso[i], out ID_Cliente);
                    i++;
                }
                if (risultatodiviso.Length > i)
                {
                    Int32.TryParse(risultatodiviso[i], out Associato);
                    i++;
                }
                if (risultatodiviso.Length > i)
                {
                    Int32.TryParse(risultatodiviso[i], out ID_Barbiere);
                    i++;
                }
                if (risultatodiviso.Length > i)
                {
                    NomeBarbiere = risultatodiviso[i];
                    i++;
                }
                if (risultatodiviso.Length > i)
                {
                    GUID_ClienteNeutro = risultatodiviso[i];
                    i++;
                }
                if (risultatodiviso.Length > i)
                {
                    GUID_Barbiere = risultatodiviso[i];
                    i++;
                }
                if (risultatodiviso.Length > i)
                {
                    referral = risultatodiviso[i];
                    i++;
                }
                if (risultatodiviso.Length > i)
                {
                    ID_PayPal = risultatodiviso[i];
                    i++;
                }
                // The neutral client id, account type, number and password are saved before the
                // association step. A later GoID can therefore reuse these credentials even if
                // association fails.
                await ScriviLeggiDatiLocali.ScriviID_ClienteNeutro(ID_ClienteNeutro);
                await ScriviLeggiDatiLocali.ScriviGUID_ClienteNeutro(GUID_ClienteNeutro);
                await ScriviLeggiDatiLocali.ScriviTipoAccount("C");
                await ScriviLeggiDatiLocali.ScriviNCellulare(NCellulare);
                await ScriviLeggiDatiLocali.ScriviPassword(Password);
                Settings.Referral = referral;
                //controllo se il cliente è registrato con il Barbiere che ha installato l'app
                if (ID_Barbiere != App.ID_BarbiereAppPersonalizzata)
                {
                    // AssociaBarbiereCliente sends the shared App.ID_ClienteNeutro value, not the
                    // local variable parsed above. It returns "" after retries run out, which
                    // fails the OK test and keeps the values from the login reply.
                    string risultatoassociabarbiere = await AssociaBarbiereCliente(App.ID_BarbiereAppPersonalizzata);    //registarzione di un nuovo cliente come cliente del Barbiere che ha scaricato la nao
                    if (risultatoassociabarbiere.Contains("OK"))                                    //il risultato ok è 'OK_(iD_Cliente)'
                    {
                        // For example, "OK_58" gives "58" from index 3 and ID_Cliente 58; a
                        // non-numeric tail sets ID_Cliente to 0.
                        Int32.TryParse(risultatoassociabarbiere.Substring(3), out ID_Cliente);     //metto nalla variabile ID_cliente l'id passato all'ok
                        GUID_Barbiere = await LeggiInformazioniMancanti.LeggiGUIDBarbiere();
                        ID_Barbiere = App.ID_BarbiereAppPersonalizzata;
                        Associato = 1;
                        // Awaited for its effect on Settings.NomeBarbiere, which the next line
                        // reads back.
                        await LeggiInformazioniMancanti.LeggiNomeBarbiere();
                        NomeBarbiere = Settings.NomeBarbiere;
                    }
                }
                // Only an associated client reaches the main page, through an absolute navigation
                // that resets the stack, after the barber and client ids are stored. Otherwise
                // FirstPage is pushed with refresh as its only parameter, so InitializeAsync there
                // gets no number.
                if (Associato == 1)
                {
                    await ScriviLeggiDatiLocali.ScriviID_Barbiere(ID_Barbiere);
                    await ScriviLeggiDatiLocali.ScriviGUID_Barbiere(GUID_Barbiere);
                    //scrivo anche se viene assegnato un nuovo cliente
                    await ScriviLeggiDatiLocali.ScriviID_Cliente(ID_Cliente);
                    await ScriviLeggiDatiLocali.ScriviPayPalID(ID_PayPal);
                    Settings.NomeBarbiere = NomeBarbiere;
                    await _navigationService.NavigateAsync("/MainPage");
                }
                else
                {
                    NavigationParameters Parametri = new NavigationParameters();
                    Parametri.Add("refresh", true);
                    await _navigationService.NavigateAsync("FirstPage", Parametri);
                }
            }
            else
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Login | Login | NON VALIDO");
                Xamarin.Essentials.Vibration.Vibrate();
                await Application.Current.MainPage.DisplayAlert(AppResources.AlertLoginClienteWithTouch, risultato, AppResources.AlertOK);
            }
        }

        /// <summary>
        /// Retries network-type exceptions up to five times after the first attempt, waiting
        /// 2^attempt seconds: 2, 4, 8, 16 and 32 s, or 62 s in total. ExecuteAndCaptureAsync turns
        /// the final failure into an Outcome instead of throwing. The alert is then shown here, and
        /// the null Result becomes "".
        /// </summary>
        async Task<string> AssociaBarbiereCliente(int id_barbiere)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Login | AssociaBarbiereCliente");
            var retryPolicy = Policy
            .Handle<WebException>()
            .Or<HttpRequestException>()
            .Or<TimeoutException>()
            .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            var esito = await retryPolicy.ExecuteAndCaptureAsync(async () => await AssociaBarbiereCliente2(id_barbiere));
            // Reset here because a network exception leaves AssociaBarbiereCliente2 before its own
            // reset, so the flag stays true through the retry waits.
            IsWaiting = false;
            if (esito.Outcome == OutcomeType.Failure) await Application.Current.MainPage.DisplayAlert(AppResources.AssociaCliente, AppResources.AssociaClienteMsg, AppResources.AlertOK);
            return esito.Result ?? "";
        }

        /// <summary>
        /// The when filter lets network-type exceptions escape so the policy can retry them. Any
        /// other exception is caught, shown with the association alert and turned into "" without a
        /// retry.
        /// </summary>
        async Task<string> AssociaBarbiereCliente2(int id_barbiere)
        {
            IsWaiting = true;
            Exception errore = null;
            string risultato = "";
            try
            {
                using (var client = new HttpClient())
                {
                    // string.Format puts an empty string into any {0} placeholder in the
                    // configured address.
                    var Uri = new Uri(string.Format(Constants.AssociaBarbiereCliente, string.Empty));
                    client.DefaultRequestHeaders.Add("x-functions-key", "<ASSOCIA_BARBIERE_FUNCTION_KEY>");
                    var values = new Dictionary<string, string>
                    {
                       { "id_clienteneutro", App.ID_ClienteNeutro.ToString()},
                       { "id_barbiere", id_barbiere.ToString()}
                    };
                    var jsonBody = Newtonsoft.Json.JsonConvert.SerializeObject(values);
                    var content = new StringContent(jsonBody, Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(Uri, content);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                errore = ex;
            }
            IsWaiting = false;
            if (errore != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Login2 | AssociaBarbiereCliente2 | KO");
                await Application.Current.MainPage.DisplayAlert(AppResources.AssociaCliente, AppResources.AssociaClienteMsg, AppResources.AlertOK);
                return "";
            }
            return risultato;
        }

        /// <summary>
        /// Same retry schedule as AssociaBarbiereCliente, but ExecuteAsync rethrows after the last
        /// attempt. The catch turns that, or any other exception, into "", which FaiLogin reads as
        /// a connection problem.
        /// </summary>
        async Task<string> Login()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Login | Login");
            var retryPolicy = Policy
            .Handle<WebException>()
            .Or<HttpRequestException>()
            .Or<TimeoutException>()
            .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            try
            {
                return await retryPolicy.ExecuteAsync(async () => await Login2());
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Catches everything so IsWaiting is always reset, then rethrows only network-type
        /// exceptions for the policy; other errors become "". A non-success HTTP status does not
        /// throw from PostAsync, so its body is returned and judged by FaiLogin's OK test.
        /// </summary>
        async Task<string> Login2()
        {
            IsWaiting = true;
            Exception errore = null;
            string risultato = "";
            try
            {
                using (var client = new HttpClient())
                {
                    var Uri = new Uri(string.Format(Constants.LoginCliente, string.Empty));
                    client.DefaultRequestHeaders.Add("x-functions-key", "<LOGIN_CLIENTE_FUNCTION_KEY>");
                    // The app's barber id goes along with the credentials, and the password is
                    // sent in the JSON body exactly as entered.
                    var values = new Dictionary<string, string>
                    {
                       { "prefissoncellulare", Prefisso},
                       { "password", Password},
                       { "ncellulare", NCellulare},
                       { "nomeapp", "BarberShop" },
                       { "id_barbiere", App.ID_BarbiereAppPersonalizzata.ToString() }
                    };
                    var jsonBody = Newtonsoft.Json.JsonConvert.SerializeObject(values);
                    var content = new StringContent(jsonBody, Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(Uri, content);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                errore = ex;
            }
            IsWaiting = false;
            if (errore != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Login2 | Login | KO");
                if (errore is WebException || errore is HttpRequestException || errore is TimeoutException)
                {
                    throw errore;
                }
                return "";
            }
            return risultato;
        }

        /// <summary>
        /// Synchronous entry point for the registration command; the task from InizioRegistrazione
        /// goes to the project's Await helper.
        /// </summary>
        public void Registra()
        {
            InizioRegistrazione().Await();
        }

        /// <summary>
        /// Checks every field in turn and trims the names and the number along the way. If any
        /// check fails, it stops only after all of them have run. On success it creates the neutral
        /// client and restarts at FirstPage with the prefix and number, which InitializeAsync puts
        /// back into the form.
        /// </summary>
        async Task InizioRegistrazione()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("FirstPage | ScriviDati");
            bool daContinuare = true;
            if (string.IsNullOrEmpty(Cognome))
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.DescrizioneNecessaria, AppResources.AlertOK);
                ShakeCommandCognome?.Execute(null);
                daContinuare = false;
            }
            else
            {
                // Writing the trimmed value back goes through the setter, so the bound entry shows
                // the trimmed text.
                Cognome = Cognome.Trim();
            }
            if (string.IsNullOrEmpty(Nome))
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.DescrizioneNecessaria, AppResources.AlertOK);
                ShakeCommandNome?.Execute(null);
                daContinuare = false;
            }
            else
            {
                Nome = Nome.Trim();
            }
            // The display name joins the trimmed parts and is capped at 50 characters. A
            // 30-character first name and a 25-character surname make 56 characters, cut to the
            // first 50. The Trim below then removes a trailing space left by the cut or by an
            // empty part.
            Descrizione = Nome + " " + Cognome;
            if (Descrizione.Length > 50)
            {
                Descrizione = Descrizione.Substring(0, 50);
            }
            if (Descrizione == null)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.DescrizioneNecessaria, AppResources.AlertOK);
                ShakeCommandD?.Execute(null);
                daContinuare = false;
            }
            else
            {
                Descrizione = Descrizione.Trim();
                // With both names empty the join gives " ", which trims to "" and shows this alert
                // on top of the two name alerts.
                if (Descrizione.Length == 0)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.DescrizioneNecessaria, AppResources.AlertOK);
                    ShakeCommandD?.Execute(null);
                    daContinuare = false;
                }
            }
            if (NCellulare == null)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.AlertMsgCellularePresente, AppResources.Registrazione);
                ShakeCommandC.Execute(null);
                daContinuare = false;
            }
            else
            {
                // Trimmed before the length test, so spaces around the number do not count: "
                // 123456789 " passes as nine digits.
                NCellulare = NCellulare.Trim();
                if (NCellulare.Length != 10 && NCellulare.Length != 9)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.AlertMsgCifreCellulare, AppResources.AlertOK);
                    ShakeCommandC.Execute(null);
                    daContinuare = false;
                }
                if (!NCellulare.All(char.IsDigit))
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.AlertMsgSoloCifreCellulare, AppResources.AlertOK);
                    ShakeCommandC.Execute(null);
                    daContinuare = false;
                }
            }
            // Only null is rejected. An empty prefix passes, for example when the app language is
            // not it, en or fr and no parameter supplied one.
            if (Prefisso == null)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.AlertMsgPrefissoPresente, AppResources.Registrazione);
                ShakeCommandC.Execute(null);
                daContinuare = false;
            }
            if (!CondizioniGenerali)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.AccettaCondizioniGenerali, AppResources.AlertOK);
                daContinuare = false;
            }
            if (!Privacy)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.AccettaPrivacy, AppResources.AlertOK);
                daContinuare = false;
            }
            if (!daContinuare)
            {
                return;
            }
            //prima procedo a creare il clienteneutro
            string risultatocreaclienteneutro = await CreaClienteN();
            // CreaClienteN returns "" when retries run out or on other failures, and that leads to
            // the internet alert. A non-empty reply without OK is shown to the user as it is.
            if (risultatocreaclienteneutro != "")
            {
                if (risultatocreaclienteneutro.Contains("OK"))
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.RegistrazioneVerifica, AppResources.AlertOK);
                    NavigationParameters Parametri = new NavigationParameters();
                    Parametri.Add("prefissoncellulare", Prefisso);
                    Parametri.Add("NCellulare", NCellulare);
                    // The absolute navigation resets the stack; the new FirstPage reads NCellulare
                    // and prefissoncellulare in InitializeAsync.
                    await _navigationService.NavigateAsync("/FirstPage", Parametri);
                }
                else //se il risultato è "NON VALIDO"
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("FirstPage | ScriviDati | NON VALIDO");
                    Xamarin.Essentials.Vibration.Vibrate();
                    await Application.Current.MainPage.DisplayAlert(AppResources.Registrazione, risultatocreaclienteneutro, AppResources.AlertOK);
                }
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Internet, AppResources.AlertMsgInternet, AppResources.AlertOK);
            }
        }

        /// <summary>
        /// Same retry schedule as Login: up to five retries with 2, 4, 8, 16 and 32 s waits, then
        /// "" once the last failure is caught.
        /// </summary>
        async Task<string> CreaClienteN()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Registra | CreaClienteN");
            var retryPolicy = Policy
            .Handle<WebException>()
            .Or<HttpRequestException>()
            .Or<TimeoutException>()
            .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            try
            {
                return await retryPolicy.ExecuteAsync(async () => await CreaClienteN2());
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Same catch-and-rethrow scheme as Login2. Descrizione is the combined name built by
        /// InizioRegistrazione, so this runs only after that step has set it.
        /// </summary>
        async Task<string> CreaClienteN2()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Registra | CreaClienteN2");
            IsWaiting = true;
            Exception errore = null;
            string risultato = "";
            try
            {
                using (var client = new HttpClient())
                {
                    var Uri = new Uri(string.Format(Constants.CreaClienteNeutro));
                    client.DefaultRequestHeaders.Add("x-functions-key", "<CREA_CLIENTE_NEUTRO_FUNCTION_KEY>");

                    var values = new Dictionary<string, string>
                    {
                        { "prefissoncellulare", Prefisso},
                        { "ncellulare", NCellulare},
                        { "descrizione", Descrizione},
                        { "nomeapp", "BarberShop" }
                    };
                    // The barber id and the visualizzancellulare flag are sent only when the app's
                    // barber id is positive. With 0 or less, the client is created without them.
                    if (App.ID_BarbiereAppPersonalizzata > 0)
                    {
                        values.Add("id_barbiere", App.ID_BarbiereAppPersonalizzata.ToString());
                        values.Add("visualizzancellulare", "X");
                    }
                    var jsonBody = Newtonsoft.Json.JsonConvert.SerializeObject(values);
                    var content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(Uri, content);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                errore = ex;
            }
            IsWaiting = false;
            if (errore != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Registra | CreaClienteN2 | KO");
                if (errore is WebException || errore is HttpRequestException || errore is TimeoutException)
                {
                    throw errore;
                }
                return "";
            }
            return risultato;
        }

        /// <summary>
        /// Accepts a string only if MailAddress parses it and its Address equals the whole input. A
        /// form with a display name and the address in angle brackets is therefore rejected,
        /// because Address holds only the bracketed part. Any parse exception, including one for
        /// null or empty input, returns false.
        /// </summary>
        bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Runs each time this page is reached. It shows the biometric button by default, hides it
        /// when a number was passed, and sets the prefix from the parameters or the app language.
        /// It then decides visibility again from sensor availability and stored credentials, which
        /// can show the button even when a number was passed.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            IsWaiting = false;
            IsVisibleTouchFaceID = true;
            if (parameters.ContainsKey("NCellulare"))
            {
                NCellulare = (string)parameters["NCellulare"];
                IsVisibleTouchFaceID = false;
            }
            // A passed prefix wins. Otherwise it, en and fr map to +39, +44 and +33, and any other
            // language leaves Prefisso unchanged.
            if (parameters.ContainsKey("prefissoncellulare"))
            {
                Prefisso = (string)parameters["prefissoncellulare"];
            }
            else if (App.LinguaUtilizzata == "it")
            {
                Prefisso = "+39";
            }
            else if (App.LinguaUtilizzata == "en")
            {
                Prefisso = "+44";
            }
            else if (App.LinguaUtilizzata == "fr")
            {
                Prefisso = "+33";
            }
            // When biometric authentication is unavailable, the button is hidden whatever
            // credentials are stored.
            var availability = await CrossFingerprint.Current.IsAvailableAsync(true);
            if (!availability)
            {
                //no touch
                IsVisibleTouchFaceID = false;
            }
            else
            {
                string NCellularetemp = "";
                string Passwordtemp = "";
                NCellularetemp = await ScriviLeggiDatiLocali.LeggiNCellulare();
                Passwordtemp = await ScriviLeggiDatiLocali.LeggiPassword();
                // Missing stored values come back null and are turned into "" so the test below
                // compares strings only.
                if (NCellularetemp == null)
                {
                    NCellularetemp = "";
                }
                if (Passwordtemp == null)
                {
                    Passwordtemp = "";
                }
                // The button shows only when both the stored number and the password are
                // non-empty; if either is missing it is hidden.
                if (NCellularetemp != "" && Passwordtemp != "")
                {
                    IsVisibleTouchFaceID = true;
                    bool isiphonex = false;
                    // On iOS, DeviceInfo.Model is compared with a fixed list of model identifiers.
                    // A match sets the label to FaceID; any other device, including every non-iOS
                    // one, gets TouchID. Both branches set the same image.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        string iosVersion = DeviceInfo.Model;
                        if (iosVersion == "iPhone10,3" || iosVersion == "iPhone10,6" || iosVersion == "iPhone11,2" || iosVersion == "iPhone11,4" || iosVersion == "iPhone11,6" || iosVersion == "iPhone11,8")
                        {
                            isiphonex = true;
                        }
                    }
                    if (isiphonex == true)
                    {
                        Immagine = "resource://Evdevio.Resources.touch.svg";
                        TestoFaceID = "FaceID";
                    }
                    else
                    {
                        Immagine = "resource://Evdevio.Resources.touch.svg";
                        TestoFaceID = "TouchID";
                    }
                }
                else
                {
                    IsVisibleTouchFaceID = false;
                }
            }
        }
    }
}
