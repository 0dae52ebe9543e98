/*
 * Builds the page's form in code, binding each control by property name to the page's
 * BindingContext.
 */
using Xamarin.Forms;

namespace Evdevio.Views
{
    public partial class ProfiloDestinatario : ContentPage
    {
        public ProfiloDestinatario()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both children share one grid cell, so the busy indicator overlays the form.
        /// </summary>
        private void InitializeComponent()
        {
            var backTap = new TapGestureRecognizer();
            backTap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");

            var backArea = new ContentView
            {
                Content = new Label { Text = "<", VerticalOptions = LayoutOptions.Center }
            };
            backArea.GestureRecognizers.Add(backTap);

            var backButton = new Button { Text = "Indietro" };
            backButton.SetBinding(Button.CommandProperty, "BackCommand");

            var confermaBar = new StackLayout { Orientation = StackOrientation.Horizontal };
            confermaBar.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleConferma");

            var aboutButton = new Button { Text = "Info" };
            aboutButton.SetBinding(Button.CommandProperty, "AboutCommand");
            aboutButton.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleConferma");

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { backArea, backButton, confermaBar, aboutButton }
            };

            var destinatarioEntry = new Entry();
            destinatarioEntry.SetBinding(Entry.TextProperty, "Destinatario");

            var indirizzoEntry = new Entry();
            indirizzoEntry.SetBinding(Entry.TextProperty, "DestinatarioIndirizzo");

            var comuneEntry = new Entry();
            comuneEntry.SetBinding(Entry.TextProperty, "DestinatarioComune");

            var capEntry = new Entry { Keyboard = Keyboard.Numeric };
            capEntry.SetBinding(Entry.TextProperty, "DestinatarioCAP");

            var provinciaEntry = new Entry();
            provinciaEntry.SetBinding(Entry.TextProperty, "DestinatarioProvincia");

            var pagamentoPicker = new Picker();
            pagamentoPicker.SetBinding(Picker.ItemsSourceProperty, "ListaPagamentoMerce");
            pagamentoPicker.SetBinding(Picker.SelectedItemProperty, "PagamentoMerceSelezionato", BindingMode.TwoWay);

            var saveButton = new Button { Text = "Salva" };
            saveButton.SetBinding(Button.CommandProperty, "SaveCommand");

            var waitingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            waitingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsWaiting");
            waitingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsWaiting");

            var body = new StackLayout
            {
                Padding = new Thickness(10),
                Children =
                {
                    header,
                    destinatarioEntry,
                    indirizzoEntry,
                    comuneEntry,
                    capEntry,
                    provinciaEntry,
                    pagamentoPicker,
                    saveButton
                }
            };

            var grid = new Grid();
            grid.Children.Add(new ScrollView { Content = body });
            grid.Children.Add(waitingIndicator);

            Content = grid;
        }
    }
}
