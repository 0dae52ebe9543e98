/*
 * Builds the booking confirmation page in code, binding its controls by property name to the view
 * model, which must be the BindingContext for web view navigation to work.
 */
using Evdevio.ViewModels;
using Prism.Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaConferma : ContentPage
    {
        private Switch SwitchNotifica;
        private Switch SwitchCalendario;
        private Switch SwitchPrimaNotificaCalendario;
        private Switch SwitchSecondaNotificaCalendario;

        public PrenotaConferma()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Notes and action buttons are enabled only while the view model's TimerIsActive is true.
        /// </summary>
        private void InitializeComponent()
        {
            // Countdown that holds the chosen slot
            var timerFrame = new Frame { HasShadow = false };
            timerFrame.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.TimerIsActive));
            timerFrame.SetBinding(Frame.BorderColorProperty, nameof(PrenotaConfermaViewModel.TimerTextColor));

            var clockIcon = new Image();
            clockIcon.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.IsVisibleClockBlack));

            var clockIconBlack = new Image();
            clockIconBlack.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.IsVisibleClockBlack));

            var timerLabel = new Label { VerticalOptions = LayoutOptions.Center };
            timerLabel.SetBinding(Label.TextColorProperty, nameof(PrenotaConfermaViewModel.ColoreTestoTimer));
            timerLabel.SetBinding(Label.TextProperty, nameof(PrenotaConfermaViewModel.Time));

            timerFrame.Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { clockIcon, clockIconBlack, timerLabel }
            };

            // Booking steps
            var steps = new CollectionView
            {
                ItemsLayout = LinearItemsLayout.Horizontal,
                HeightRequest = 60
            };
            steps.SetBinding(ItemsView.ItemsSourceProperty, nameof(PrenotaConfermaViewModel.ListaStepsDaVisualizzare));

            // Booking summary
            var immagine = new Image { Aspect = Aspect.AspectFill, HeightRequest = 150 };
            immagine.SetBinding(Image.SourceProperty, nameof(PrenotaConfermaViewModel.Immagine));

            var prestazione = new Label { FontAttributes = FontAttributes.Bold };
            prestazione.SetBinding(Label.TextProperty, nameof(PrenotaConfermaViewModel.PrestazioneScelta));

            var postazione = new Label();
            postazione.SetBinding(Label.TextProperty, nameof(PrenotaConfermaViewModel.Postazione));
            var postazioneLayout = new StackLayout { Children = { postazione } };
            postazioneLayout.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.IsVisiblePostazione));

            var data = new Label();
            data.SetBinding(Label.TextProperty, nameof(PrenotaConfermaViewModel.DataVisualizzata));

            var dataCorpo = new Label();
            dataCorpo.SetBinding(Label.TextProperty, nameof(PrenotaConfermaViewModel.DataVisualizzataCorpo));

            var ora = new Label();
            ora.SetBinding(Label.TextProperty, nameof(PrenotaConfermaViewModel.Ora));

            // Reminder notification
            SwitchNotifica = new Switch();
            SwitchNotifica.SetBinding(Switch.IsToggledProperty, nameof(PrenotaConfermaViewModel.AttivaNotifica));

            var minutiNotifica = new Entry { Keyboard = Keyboard.Numeric };
            minutiNotifica.SetBinding(Entry.TextProperty, nameof(PrenotaConfermaViewModel.NMinutiNotifica));

            var notificaLayout = new StackLayout { Children = { SwitchNotifica, minutiNotifica } };
            notificaLayout.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.IsVisibleNotifica));

            // Calendar entry
            SwitchCalendario = new Switch();
            SwitchCalendario.SetBinding(Switch.IsToggledProperty, nameof(PrenotaConfermaViewModel.AttivaCalendario));

            var nomeCalendario = new Label();
            nomeCalendario.SetBinding(Label.TextProperty, nameof(PrenotaConfermaViewModel.NomeCalendarioScelto));
            var calendarioTap = new TapGestureRecognizer();
            calendarioTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(PrenotaConfermaViewModel.CalendarioCommand));
            nomeCalendario.GestureRecognizers.Add(calendarioTap);

            SwitchPrimaNotificaCalendario = new Switch();
            SwitchPrimaNotificaCalendario.SetBinding(Switch.IsToggledProperty, nameof(PrenotaConfermaViewModel.AttivaPrimaNotificaCalendario));

            var minutiPrimaNotifica = new Entry { Keyboard = Keyboard.Numeric };
            minutiPrimaNotifica.SetBinding(Entry.TextProperty, nameof(PrenotaConfermaViewModel.NMinutiPrimaNotificaCalendario));

            SwitchSecondaNotificaCalendario = new Switch();
            SwitchSecondaNotificaCalendario.SetBinding(Switch.IsToggledProperty, nameof(PrenotaConfermaViewModel.AttivaSecondaNotificaCalendario));

            var minutiSecondaNotifica = new Entry { Keyboard = Keyboard.Numeric };
            minutiSecondaNotifica.SetBinding(Entry.TextProperty, nameof(PrenotaConfermaViewModel.NMinutiSecondaNotificaCalendario));

            var calendarioLayout = new StackLayout
            {
                Children =
                {
                    SwitchCalendario,
                    nomeCalendario,
                    SwitchPrimaNotificaCalendario,
                    minutiPrimaNotifica,
                    SwitchSecondaNotificaCalendario,
                    minutiSecondaNotifica
                }
            };
            calendarioLayout.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.IsVisibleCalendario));

            // Notes and actions
            var note = new Editor { AutoSize = EditorAutoSizeOption.TextChanges };
            note.SetBinding(Editor.TextProperty, nameof(PrenotaConfermaViewModel.Note));

            var conferma = new Button();
            conferma.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.IsVisibleConferma));
            conferma.SetBinding(Button.CommandProperty, nameof(PrenotaConfermaViewModel.ConfermaCommand));

            var confermaEPaga = new Button();
            confermaEPaga.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.IsVisibleConfermaEPaga));
            confermaEPaga.SetBinding(Button.CommandProperty, nameof(PrenotaConfermaViewModel.ConfermaEPagaCommand));

            var annulla = new Button();
            annulla.SetBinding(Button.CommandProperty, nameof(PrenotaConfermaViewModel.AnnullaCommand));

            var azioniLayout = new StackLayout { Children = { note, conferma, confermaEPaga, annulla } };

            // The PayPal checkout of "Conferma e paga": the page it sends the browser back to tells how the payment went
            var pagamento = new WebView();
            pagamento.SetBinding(WebView.SourceProperty, nameof(PrenotaConfermaViewModel.TestoHtmlWebViewSource));
            pagamento.SetBinding(IsVisibleProperty, nameof(PrenotaConfermaViewModel.IsVisibleWebView));
            pagamento.Navigating += (s, e) => ((PrenotaConfermaViewModel)BindingContext).NavigatingCommand.Execute(e.Url);
            azioniLayout.SetBinding(IsEnabledProperty, nameof(PrenotaConfermaViewModel.TimerIsActive));

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(16),
                    Children =
                    {
                        timerFrame,
                        steps,
                        immagine,
                        prestazione,
                        postazioneLayout,
                        data,
                        dataCorpo,
                        ora,
                        notificaLayout,
                        calendarioLayout,
                        azioniLayout,
                        pagamento
                    }
                }
            };
        }
    }
}
