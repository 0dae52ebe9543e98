/*
 * Builds the booking page's layout entirely in code, with each control bound by property name to a
 * view model that the page expects as its binding context. A five-row grid stacks a back button, a
 * horizontal steps list, a horizontal sort list, a pull-to-refresh list and a tappable "next"
 * panel. An activity indicator is overlaid on top of that grid. No binding sets its own source, so
 * the bindings only resolve once BindingContext is assigned.
 */
using Evdevio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evdevio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Prenota : ContentPage
    {
        public Prenota()
        {
            var backButton = new Button();
            // nameof only supplies the string path; the binding looks the property up on whatever
            // object is the BindingContext at run time, and renaming the view model property keeps
            // this path in step.
            backButton.SetBinding(Button.CommandProperty, nameof(PrenotaViewModel.BackCommand));

            var listaSteps = new CollectionView
            {
                ItemsLayout = LinearItemsLayout.Horizontal
            };
            listaSteps.SetBinding(ItemsView.ItemsSourceProperty, nameof(PrenotaViewModel.ListaStepsDaVisualizzare));

            var listaOrdinamenti = new CollectionView
            {
                ItemsLayout = LinearItemsLayout.Horizontal
            };
            listaOrdinamenti.SetBinding(VisualElement.IsVisibleProperty, nameof(PrenotaViewModel.IsVisibleOrdinamento));
            listaOrdinamenti.SetBinding(ItemsView.ItemsSourceProperty, nameof(PrenotaViewModel.ListaOrdinamenti));

            var listaPrestazioni = new CollectionView();
            listaPrestazioni.SetBinding(ItemsView.ItemsSourceProperty, nameof(PrenotaViewModel.ListaDaVisualizzare));

            var refreshView = new RefreshView
            {
                Content = listaPrestazioni
            };
            // TwoWay lets the pull gesture set IsRefreshing to true in the view model, and lets
            // the view model set it back to false to stop the spinner.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(PrenotaViewModel.IsRefreshing), BindingMode.TwoWay);
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(PrenotaViewModel.RefreshCommand));

            var testoAvanti = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            testoAvanti.SetBinding(Label.TextProperty, nameof(PrenotaViewModel.TestoAvanti));

            var testoAvantiDettaglio = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center
            };
            testoAvantiDettaglio.SetBinding(Label.TextProperty, nameof(PrenotaViewModel.TestoAvantiDettaglio));

            var avantiTap = new TapGestureRecognizer();
            // The command sits on the whole panel, so a tap on either label or on the padding runs
            // AvantiCommand.
            avantiTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(PrenotaViewModel.AvantiCommand));

            var avanti = new StackLayout
            {
                Padding = new Thickness(10),
                Children = { testoAvanti, testoAvantiDettaglio }
            };
            avanti.SetBinding(VisualElement.IsVisibleProperty, nameof(PrenotaViewModel.IsVisibleAvanti));
            avanti.GestureRecognizers.Add(avantiTap);

            var contenuto = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            contenuto.Children.Add(backButton, 0, 0);
            contenuto.Children.Add(listaSteps, 0, 1);
            contenuto.Children.Add(listaOrdinamenti, 0, 2);
            contenuto.Children.Add(refreshView, 0, 3);
            contenuto.Children.Add(avanti, 0, 4);

            var attesa = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            attesa.SetBinding(ActivityIndicator.IsRunningProperty, nameof(PrenotaViewModel.IsWaiting));
            // The same flag drives both properties, so the indicator is hidden whenever it is not
            // spinning.
            attesa.SetBinding(VisualElement.IsVisibleProperty, nameof(PrenotaViewModel.IsWaiting));

            // With no rows or columns defined, both children share one cell, and attesa, added
            // last, is drawn over contenuto.
            var root = new Grid();
            root.Children.Add(contenuto);
            root.Children.Add(attesa);

            Content = root;
        }
    }
}
